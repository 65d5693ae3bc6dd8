namespace Telerik.Windows.Controls
{
    using System.Windows;

    /// <summary>
    /// How the tab items are aligned along the tab strip.
    /// </summary>
    public enum TabStripAlign
    {
        Left,
        Center,
        Right,
        Justify
    }

    /// <summary>
    /// What the tab strip does when its tabs do not fit.
    /// </summary>
    public enum TabOverflowMode
    {
        Scroll,
        Wrap
    }

    /// <summary>
    /// The step in which the tab strip scrolls.
    /// </summary>
    public enum TabControlScrollMode
    {
        Item,
        Viewport,
        Pixel
    }

    /// <summary>
    /// When the drop-down with the list of tabs is shown.
    /// </summary>
    public enum TabControlDropDownDisplayMode
    {
        Collapsed,
        Visible,
        WhenNeeded
    }

    /// <summary>
    /// Arguments of the tab control's drop-down opened and closed events.
    /// </summary>
    public class DropDownEventArgs : RadRoutedEventArgs
    {
        public DropDownEventArgs(RoutedEvent routedEvent, object source)
            : base(routedEvent, source)
        {
        }
    }

    /// <summary>
    /// Handles the tab control's drop-down opened and closed events.
    /// </summary>
    public delegate void DropDownEventHandler(object sender, DropDownEventArgs e);
}

namespace Telerik.Windows.Controls.TabControl
{
    using System.Windows.Controls;

    /// <summary>
    /// A container of a tab control's item.
    /// </summary>
    public interface IRadTabItem
    {
        /// <summary>
        /// Gets the control that is the container.
        /// </summary>
        Control Control { get; }
    }
}
