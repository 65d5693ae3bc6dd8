using System.Collections;
using System.Windows;

namespace Telerik.Windows.Controls.Internal
{
    /// <summary>
    /// The items panel as the keyboard helpers see it.
    /// </summary>
    internal interface IPanelHelper
    {
        IList Children { get; }

        double Width { get; }

        double Height { get; }

        Size DesiredSizeAt(int index);

        Rect GetLayoutSlot(FrameworkElement item);
    }

    /// <summary>
    /// Page-up/page-down targets and scroll offsets for one kind of items panel.
    /// </summary>
    internal interface IPanelKeyboardHelper
    {
        IPanelHelper PanelHelper { get; set; }

        int GetPageUpIndex(int fromIndex);

        int GetPageDownIndex(int fromIndex);

        Point GetOffsets(int index);

        double GetVerticalOffsetForTouch();

        double GetHorizontalOffsetForTouch();
    }
}
