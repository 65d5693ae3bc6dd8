using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace Telerik.Windows.Automation.Peers
{
    /// <summary>
    /// Defines the AutomationPeer for the RadTileList
    /// </summary>
    public class RadTileListAutomationPeer : FrameworkElementAutomationPeer
    {
        /// <summary>
        /// Initializes a new instance of the RadTileListAutomationPeer class.
        /// </summary>
        /// <param name="owner">The owner.</param>
        public RadTileListAutomationPeer(RadTileList owner)
            : base(owner)
        {
        }

        /// <summary>
        /// Gets the owning RadTileList
        /// </summary>
        internal RadTileList OwningTileList
        {
            get { return this.Owner as RadTileList; }
        }

        /// <summary>
        /// Gets the AutomationControlType
        /// </summary>
        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.List;
        }

        /// <summary>
        /// Gets the class name
        /// </summary>
        protected override string GetClassNameCore()
        {
            return typeof(RadTileList).Name;
        }

        /// <summary>
        /// Gets the name of the owner
        /// </summary>
        protected override string GetNameCore()
        {
            return (this.Owner as RadTileList).Name;
        }

        /// <summary>
        /// Custom help text
        /// </summary>
        /// <returns>The name of the control</returns>
        protected override string GetHelpTextCore()
        {
            return typeof(RadTileList).Name;
        }

        /// <summary>
        /// Custom Children Core
        /// </summary>
        /// <returns>A list of tile AutomationPeers</returns>
        protected override List<AutomationPeer> GetChildrenCore()
        {
            // With no owner the peer reports no children instead of failing.
            if (OwningTileList == null)
            {
                return new List<AutomationPeer>();
            }

            // Peers are built for every Tile in the visual tree, which includes nested tiles, and
            // not only for the direct item containers.
            IEnumerable<Control> tiles =
                OwningTileList.ChildrenOfType<Control>().Where(child => child is Tile);

            return tiles.Select(child => CreatePeerForElement(child)).ToList();
        }

        /// <summary>
        /// Gets the item status
        /// </summary>
        protected override string GetItemStatusCore()
        {
            if (OwningTileList != null)
            {
                var result = new StringBuilder();
                // Status is a flat string of fields, each ending in "!#", in a fixed order:
                // CanUserSelect, PanoramaBackground, SelectedIndex, SelectedItem,
                // TilePlaceHolderSide, then the base control status. Readers split on that marker,
                // so the order and marker must stay as they are.
                result.Append(string.Format("{0}!#", OwningTileList.CanUserSelect.ToString()));
                // A null value is written as an empty field, so the number of fields stays the
                // same.
                result.Append(string.Format("{0}!#", OwningTileList.PanoramaBackground != null ? OwningTileList.PanoramaBackground.ToString() : string.Empty));
                result.Append(string.Format("{0}!#", OwningTileList.SelectedIndex.ToString()));
                result.Append(string.Format("{0}!#", OwningTileList.SelectedItem != null ? OwningTileList.SelectedItem.ToString() : string.Empty));
                result.Append(string.Format("{0}!#", OwningTileList.TilePlaceHolderSide.ToString()));
                result.Append(OwningTileList.GetBaseControlItemStatus());

                return result.ToString();
            }

            return string.Empty;
        }
    }
}
