using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using Telerik.Windows.Controls;

namespace Telerik.Windows.Automation.Peers
{
    /// <summary>
    /// Represents the automation peer of Telerik.Windows.Controls.Tile.
    /// </summary>
    public class TileAutomationPeer : FrameworkElementAutomationPeer, ISelectionItemProvider
    {
        /// <summary>
        /// Initializes a new instance of the TileAutomationPeer class.
        /// </summary>
        /// <param name="owner">The owner.</param>
        public TileAutomationPeer(Telerik.Windows.Controls.Tile owner)
            : base(owner)
        {
        }

        #region ISelectionItemProvider
        /// <summary>
        /// Gets a value that indicates whether this item is selected.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                // False when the owner is not a Tile.
                return this.OwningTile != null && this.OwningTile.IsSelected;
            }
        }

        /// <summary>
        /// Gets the UI Automation provider that implements
        /// <see cref="T:System.Windows.Automation.Provider.ISelectionProvider"/> and acts as the container
        /// for the calling object.
        /// </summary>
        public IRawElementProviderSimple SelectionContainer
        {
            get
            {
                // Returns this peer's own provider rather than a parent's as the selection
                // container.
                return ProviderFromPeer(this);
            }
        }

        internal Telerik.Windows.Controls.Tile OwningTile
        {
            get
            {
                return this.Owner as Telerik.Windows.Controls.Tile;
            }
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Gets the control type for the element that is associated with the UI Automation peer.
        /// </summary>
        /// <returns>
        /// The <see cref="F:System.Windows.Automation.Peers.AutomationControlType.ListItem"/> enumeration value.
        /// </returns>
        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.ListItem;
        }

        /// <summary>
        /// Called by GetClassName, this method is responsible for 
        /// returning the class name of the element that is associated with
        /// this AutomationPeer.
        /// </summary>
        /// <returns></returns>
        protected override string GetClassNameCore()
        {
            return typeof(Telerik.Windows.Controls.Tile).Name;
        }

        /// <summary>
        /// Gets the string that describes the functionality of the tile that is associated with this peer.
        /// </summary>
        protected override string GetHelpTextCore()
        {
            return typeof(Telerik.Windows.Controls.Tile).Name;
        }

        /// <summary>
        /// Gets the control pattern that is associated with the specified <see cref="T:System.Windows.Automation.Peers.PatternInterface"/>.
        /// </summary>
        /// <returns>The object that supports the specified pattern, or null if unsupported.</returns>
        /// <param name="patternInterface">A value from the <see cref="T:System.Windows.Automation.Peers.PatternInterface"/> enumeration.</param>
        public override object GetPattern(PatternInterface patternInterface)
        {
            if (patternInterface == PatternInterface.SelectionItem)
            {
                return this;
            }

            return base.GetPattern(patternInterface);
        }

        /// <summary>
        /// Gets the tile's automation id.
        /// </summary>
        protected override string GetAutomationIdCore()
        {
            // A cached automation id takes priority; otherwise the id is built from the content,
            // so tiles with equal content share an id.
            if (this.OwningTile != null && !string.IsNullOrEmpty(this.OwningTile.CachedAutomationId))
            {
                return this.OwningTile.CachedAutomationId;
            }
            else if (this.OwningTile != null)
            {
                return string.Format("Tile{0}", this.OwningTile.Content);
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the current status summary of the tile. Containes the tile content, selection state, index and readonly state.
        /// </summary>
        protected override string GetItemStatusCore()
        {
            if (this.OwningTile != null)
            {
                StringBuilder sb = new StringBuilder();
                // Fields are separated by "!#" in the order content, display index, selection,
                // tile type, then base status; consumers that parse it rely on this order.
                sb.Append(string.Format("{0}!#", this.OwningTile.Content != null ? this.OwningTile.Content.ToString() : string.Empty));
                sb.Append(string.Format("{0}!#", this.OwningTile.DisplayIndex.HasValue ? this.OwningTile.DisplayIndex.ToString() : string.Empty));
                sb.Append(string.Format("{0}!#", this.OwningTile.IsSelected.ToString()));
                sb.Append(string.Format("{0}!#", this.OwningTile.TileType.ToString()));
                sb.Append(this.OwningTile.GetBaseControlItemStatus());

                return sb.ToString();
            }
            else
            {
                return string.Empty;
            }
        }
        #endregion

        #region ISelectionItemProvider Members

        /// <summary>
        /// Adds the current element to the collection of selected items.
        /// </summary>
        public void AddToSelection()
        {
            if (this.OwningTile != null)
            {
                this.OwningTile.IsSelected = true;
            }
        }

        /// <summary>
        /// Removes the current element from the collection of selected items.
        /// </summary>
        public void RemoveFromSelection()
        {
            if (this.OwningTile != null)
            {
                this.OwningTile.IsSelected = false;
            }
        }

        /// <summary>
        /// Clears any selected items in the container and then selects the current element.
        /// </summary>
        public void Select()
        {
            // Sets only this tile's IsSelected; other tiles are not cleared here.
            if (this.OwningTile != null)
            {
                this.OwningTile.IsSelected = true;
            }
        }

        #endregion
    }
}
