/*
 * Automation peers that expose the colour selector, the colour palette with its items, and the
 * rating items to UI Automation clients, each reporting a fixed class name and, where overridden,
 * a control type. The palette item peer also implements the Invoke pattern. Invoking it maps the
 * item's container back to its data item through the palette's container generator and makes that
 * item the palette's selection. It reports the colour's string form as its name.
 */
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using Telerik.Windows.Controls;

namespace Telerik.Windows.Automation.Peers
{
    /// <summary>
    /// UI automation peer of a <see cref="RadColorSelector"/>.
    /// </summary>
    public class RadColorSelectorAutomationPeer : FrameworkElementAutomationPeer
    {
        public RadColorSelectorAutomationPeer(RadColorSelector owner)
            : base(owner)
        {
        }

        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            // Reported as Custom, so clients tell this control apart by the class name below.
            return AutomationControlType.Custom;
        }

        protected override string GetClassNameCore()
        {
            return "RadColorSelector";
        }
    }

    /// <summary>
    /// UI automation peer of a <see cref="RadColorPaletteView"/>: a list of colours.
    /// </summary>
    public class RadColorPaletteViewAutomationPeer : RadListBoxAutomationPeer
    {
        public RadColorPaletteViewAutomationPeer(RadColorPaletteView owner)
            : base(owner)
        {
        }

        protected override string GetClassNameCore()
        {
            return "RadColorPaletteView";
        }
    }

    /// <summary>
    /// UI automation peer of a <see cref="RadColorPaletteViewItem"/>: its name is its colour; invoking
    /// it selects it in its palette.
    /// </summary>
    public class RadColorPaletteViewItemAutomationPeer : FrameworkElementAutomationPeer, IInvokeProvider
    {
        /// <summary>
        /// The palette whose selection Invoke changes; it may be null, and Invoke then does
        /// nothing.
        /// </summary>
        private readonly RadColorPaletteView paletteView;

        public RadColorPaletteViewItemAutomationPeer(RadColorPaletteViewItem owner, RadColorPaletteView paletteView)
            : base(owner)
        {
            this.paletteView = paletteView;
        }

        public void Invoke()
        {
            var item = (RadColorPaletteViewItem)this.Owner;
            if (this.paletteView != null)
            {
                // SelectedItem holds data items, not containers, so ItemFromContainer turns the
                // visual container back into the item it was generated for.
                this.paletteView.SelectedItem = this.paletteView.ItemContainerGenerator.ItemFromContainer(item);
            }
        }

        public override object GetPattern(PatternInterface patternInterface)
        {
            // This peer answers only the Invoke pattern itself; every other pattern request falls
            // through to the base peer.
            return patternInterface == PatternInterface.Invoke ? this : base.GetPattern(patternInterface);
        }

        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.ListItem;
        }

        protected override string GetNameCore()
        {
            // The name is the colour's string form, so a screen reader hears a colour value; for
            // example, opaque red reads as #FFFF0000.
            return ((RadColorPaletteViewItem)this.Owner).Color.ToString();
        }

        protected override string GetClassNameCore()
        {
            return "RadColorPaletteViewItem";
        }
    }

    /// <summary>
    /// UI automation peer of a <see cref="RadRatingItem"/>.
    /// </summary>
    public class RadRatingItemAutomationPeer : FrameworkElementAutomationPeer
    {
        public RadRatingItemAutomationPeer(RadRatingItem owner)
            : base(owner)
        {
        }

        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            // Each rating item is reported as a ListItem, the same control type the palette items
            // use.
            return AutomationControlType.ListItem;
        }

        protected override string GetClassNameCore()
        {
            return "RadRatingItem";
        }
    }
}
