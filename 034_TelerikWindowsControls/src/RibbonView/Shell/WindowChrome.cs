using System.Windows;

namespace Telerik.Windows.Controls.RibbonView.Shell
{
    /// <summary>
    /// The chrome of the ribbon window: the caption, resize border and glass frame of a window
    /// drawn by its own template. It is net48's own <see cref="System.Windows.Shell.WindowChrome"/>
    /// (its WindowChrome and IsHitTestVisibleInChrome attached properties included) under the name
    /// the ribbon window and its theme dictionaries use.
    /// </summary>
    public class WindowChrome : System.Windows.Shell.WindowChrome
    {
        protected override Freezable CreateInstanceCore()
        {
            return new WindowChrome();
        }
    }
}
