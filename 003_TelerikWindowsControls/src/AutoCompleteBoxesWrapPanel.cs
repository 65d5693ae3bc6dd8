using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Custom implementation of <see cref="RadWrapPanel"/>, 
    /// used to layout <see cref="RadAutoCompleteBox"/> items in multiple selection mode.
    /// </summary>
    public class AutoCompleteBoxesWrapPanel : RadWrapPanel
    {
        /// <summary>
        /// Positions a specified child in a parent Panel.
        /// </summary>
        /// <param name="element">Specifies the child in a parent Panel that is being arranged.</param>
        /// <param name="finalRect">A <see cref="T:System.Windows.Rect"/> structure that represents the final rectangle within which specified element must be arranged relative to its parent Panel.</param>
        /// <param name="finalSize">A <see cref="T:System.Windows.Size"/> structure that represents the final size of element.</param>
        protected override void ArrangeElement(UIElement element, Rect finalRect, Size finalSize)
        {
            // The last child is stretched to fill the rest of its row, so the trailing element,
            // such as the text input, takes the width left after the boxes.
            if (element.Equals(this.Children[this.Children.Count - 1]))
            {
                // For a finalSize width of 300 and an X of 120, the last child gets a width of
                // 180.
                finalRect.Width = finalSize.Width - finalRect.X;
            }
            
            base.ArrangeElement(element, finalRect, finalSize);
        }
    }
}
