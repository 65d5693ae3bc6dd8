using System.Text;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using Telerik.Windows.Controls;

namespace Telerik.Windows.Automation.Peers
{
    /// <summary>
    /// Automation peer for <see cref="Tile"/>.
    /// </summary>
    public class TileAutomationPeer : FrameworkElementAutomationPeer, ISelectionItemProvider
    {
        /// <summary>
        /// Initializes a new instance of the TileAutomationPeer class. 
        /// </summary>
        /// <param name="owner">Tile owner of the TileAutomationPeer</param>
        public TileAutomationPeer(Tile owner) : base(owner)
        {
        }

        /// <summary>
        /// Gets whether the element is selected.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                if (OwningTile != null)
                {
                    return OwningTile.IsSelected;
                }
                return false;
            }
        }

        /// <summary>
        /// Gets the object associated with this automation peer.
        /// </summary>
        public IRawElementProviderSimple SelectionContainer
        {
            get
            {
                // The peer reports itself as its own selection container.
                return this.ProviderFromPeer(this);
            }
        }

        internal Tile OwningTile
        {
            get
            {
                return this.Owner as Telerik.Windows.Controls.Tile;
            }
        }
        
        /// <summary>
        /// Gets the control type for the element associated with the UI Automation peer.
        /// </summary>
        /// <returns>System.Windows.Automation.Peers.AutomationControlType.ListItem</returns>
        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.ListItem;
        }

        /// <summary>
        /// Gets the name of the class for the owner of this TileAutomationPeer.
        /// </summary>
        /// <returns>The name of the class for the owner of this TileAutomationPeer.</returns>
        protected override string GetClassNameCore()
        {
            return typeof(Tile).Name;
        }

        /// <summary>
        /// Gets the text that describes the element for the automation client applications.
        /// </summary>
        /// <returns>The text that describes the element for the automation client applications.</returns>
        protected override string GetHelpTextCore()
        {
            return typeof(Tile).Name;
        }

        /// <summary>
        /// Gets the string that uniquely identifies the owner of this TileAutomationPeer.
        /// </summary>
        /// <returns>The string that uniquely identifies the owner of this TileAutomationPeer.</returns>
        protected override string GetAutomationIdCore()
        {
            // The automation id captured on the tile is preferred; otherwise one is built from the
            // content, so tiles with equal content share an id.
            if (this.OwningTile != null && !string.IsNullOrEmpty(this.OwningTile.CachedAutomationId))
            {
                return this.OwningTile.CachedAutomationId;
            }
            if (this.OwningTile != null)
            {
                // Content is formatted through its ToString, and a null Content gives just "Tile".
                return string.Format("Tile{0}", this.OwningTile.Content);
            }
            return string.Empty;
        }

        /// <summary>
        /// Gets the value that represents the state of a Tile.
        /// </summary>
        /// <returns>The value that represents the state of a Tile.</returns>
        protected override string GetItemStatusCore()
        {
            if (this.OwningTile != null)
            {
                StringBuilder itemStatusBuilder = new StringBuilder();

                // Status fields are joined with "!#": content, display index, selection, tile
                // type, then the base control status; readers that split on it depend on this
                // order.
                itemStatusBuilder.Append(string.Format("{0}!#", this.OwningTile.Content != null ? this.OwningTile.Content.ToString() : string.Empty)); 
                itemStatusBuilder.Append(string.Format("{0}!#", this.OwningTile.DisplayIndex.HasValue ? this.OwningTile.DisplayIndex.ToString() : string.Empty));
                itemStatusBuilder.Append(string.Format("{0}!#", this.OwningTile.IsSelected.ToString()));
                itemStatusBuilder.Append(string.Format("{0}!#", this.OwningTile.TileType.ToString()));
                itemStatusBuilder.Append(this.OwningTile.GetBaseControlItemStatus());
                return itemStatusBuilder.ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns the object that supports the specified control pattern of the element that is associated with this automation peer.
        /// </summary>
        /// <param name="patternInterface">Specifies the control pattern.</param>
        /// <returns>System.Windows.Automation.Peers.PatternInterface</returns>
        public override object GetPattern(PatternInterface patternInterface)
        {
            if (patternInterface == PatternInterface.SelectionItem)
            {
                // The peer itself implements the selection item pattern.
                return this;
            }
            else
            {
                return base.GetPattern(patternInterface);
            }
        }

        /// <summary>
        /// <para>Add element to selection.</para>
        /// <para>Part of the ISelectionItemProvider implementation</para>
        /// </summary>
        public void AddToSelection()
        {
            if (this.OwningTile != null)
            {
                // Only sets the flag; the list's selection is synced through the tile's selection
                // handling.
                this.OwningTile.IsSelected = true;
            }
        }

        /// <summary>
        /// <para>Remove element to selection.</para>
        /// <para>Part of the ISelectionItemProvider implementation</para>
        /// </summary>
        public void RemoveFromSelection()
        {
            if (this.OwningTile != null)
            {
                this.OwningTile.IsSelected = false;
            }
        }

        /// <summary>
        /// <para>Select an element.</para>
        /// <para>Part of the ISelectionItemProvider implementation</para>
        /// </summary>
        public void Select()
        {
            if (this.OwningTile != null)
            {
                // Same as AddToSelection; other tiles are not cleared here.
                this.OwningTile.IsSelected = true;
            }
        }
    }
}
