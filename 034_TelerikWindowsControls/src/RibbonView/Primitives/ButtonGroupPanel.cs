/*
 * Lays out its children in one horizontal row, left to right in child order, each centred
 * vertically. Measuring sums the children's desired widths and takes the tallest desired height.
 * Arranging places each child at its DesiredSize, so it relies on the measure pass having run
 * first.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Telerik.Windows.Controls.RibbonView.Primitives
{
    public class ButtonGroupPanel : Panel
    {
        [Obsolete("This property will be removed. Set the RadButtonGroupItem BorderBrush property instead.", false)]
        public static readonly DependencyProperty DividerDarkBrushProperty = DependencyProperty.Register(
            "DividerDarkBrush", 
            typeof(Brush), 
            typeof(ButtonGroupPanel),
            new PropertyMetadata((PropertyChangedCallback)null));

        [Obsolete("This property will be removed. Set the RadButtonGroupItem BorderBrush property instead.", false)]
        public static readonly DependencyProperty DividerLightBrushProperty = DependencyProperty.Register(
            "DividerLightBrush",
            typeof(Brush),
            typeof(ButtonGroupPanel),
            new PropertyMetadata((PropertyChangedCallback)null)); 

        [Obsolete("This property will be removed. Set the RadButtonGroupItem BorderBrush property instead.", false)]
        public Brush DividerDarkBrush
        {
            get
            {
                return (Brush)this.GetValue(DividerDarkBrushProperty);
            }
            set
            {
                this.SetValue(DividerDarkBrushProperty, value);
            }
        }

        [Obsolete("This property will be removed. Set the RadButtonGroupItem BorderBrush property instead.", false)]
        public Brush DividerLightBrush
        {
            get
            {
                return (Brush)this.GetValue(DividerLightBrushProperty);
            }
            set
            {
                this.SetValue(DividerLightBrushProperty, value);
            }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            Size size = new Size(0, 0);
            // Every child is measured against the whole available size rather than the width left
            // after earlier siblings, so the total width can exceed availableSize.Width. Example:
            // children desiring 20x10 and 30x16 give 50x16.
            foreach (UIElement element in Children)
            {
                element.Measure(availableSize);
                size.Width += element.DesiredSize.Width;
                size.Height = Math.Max(size.Height, element.DesiredSize.Height);
            }

            return size;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            double offset = 0;
            foreach (UIElement child in Children)
            {
                // Centres the child in the final height. With a final height of 16, the 20x10
                // child gets y = 3 at x = 0 and the 30x16 child gets y = 0 at x = 20. A child
                // taller than the final height gets a negative offset.
                double yOffset = (finalSize.Height - child.DesiredSize.Height) / 2.0;
                Rect rect = new Rect(offset, yOffset, child.DesiredSize.Width, child.DesiredSize.Height);
                child.Arrange(rect);
                offset += child.DesiredSize.Width;
            }

            // Reports the whole final size even when the children's widths add up to less.
            return finalSize;
        }
    }
}
