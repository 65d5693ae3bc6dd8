/*
 * Shows a RadRibbonBackstage as the single logical and visual child of an adorner laid over
 * another element, pushed down by a fixed top offset. The constructor links the backstage as a
 * child. MeasureOverride gives it the adorned width and the height left below the offset, and
 * ArrangeOverride places it there. The Unloaded handler unlinks it, since a WPF element can have
 * only one logical and one visual parent.
 */
namespace Telerik.Windows.Controls.RibbonView
{
    using System.Windows;
    using System.Windows.Documents;
    using System.Windows.Media;

    internal class BackstageAdorner : Adorner
    {
        private RadRibbonBackstage backstage;
        /// <summary>
        /// Distance from the top of the adorned element to where the backstage starts; both layout
        /// passes subtract it from the available height.
        /// </summary>
        private double topOffset;

        public BackstageAdorner(FrameworkElement adornedElement, RadRibbonBackstage backstage, double topOffset)
            : base(adornedElement)
        {
            this.backstage = backstage;
            this.topOffset = topOffset;
            try
            {
                this.AddLogicalChild(this.backstage);
                this.AddVisualChild(this.backstage);
            }
            catch { }
            this.Unloaded += new RoutedEventHandler(OnUnloaded);
        }

        /// <summary>
        /// Must agree with GetVisualChild, which returns the backstage for any index, so the
        /// backstage is the one child WPF walks when rendering and hit testing.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get
            {
                return 1;
            }
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            if (this.backstage.ParentRibbonView != null)
            {
                if (this.backstage.ParentRibbonView.BackstageClippingElement != null)
                {
                    // Starts one pixel above the offset and spans two pixels more than the height
                    // left below it; for example, offset 50 and a clipping element 400 high give y
                    // 49 and height 352.
                    this.backstage.Arrange(new Rect(0, this.topOffset - 1, this.backstage.ParentRibbonView.ActualWidth, this.backstage.ParentRibbonView.BackstageClippingElement.ActualHeight - this.topOffset + 2));
                }
                else
                {
                    // Clamped at zero because a Rect with a negative height throws.
                    double modifiedHeight = (finalSize.Height - this.topOffset + 2) > 0 ? finalSize.Height - this.topOffset + 2 : 0;
                    this.backstage.Arrange(new Rect(0, this.topOffset - 1, this.backstage.ParentRibbonView.ActualWidth, modifiedHeight));
                }
            }
            else
            {
                this.backstage.Arrange(new Rect(0, this.topOffset - 1, finalSize.Width + 1, finalSize.Height - this.topOffset + 2));
            }

            return finalSize;
        }

        protected override Visual GetVisualChild(int index)
        {
            return this.backstage;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            double height = 0;
            if (this.backstage.ParentRibbonView != null && this.backstage.ParentRibbonView.BackstageClippingElement != null)
            {
                height = this.backstage.ParentRibbonView.BackstageClippingElement.ActualHeight - this.topOffset > 0 ? this.backstage.ParentRibbonView.BackstageClippingElement.ActualHeight - this.topOffset : 0;
            }
            else
            {
                height = this.AdornedElement.RenderSize.Height - this.topOffset > 0 ? this.AdornedElement.RenderSize.Height - this.topOffset : 0;
            }
            this.backstage.Measure(new Size(this.AdornedElement.RenderSize.Width, height));

            return this.AdornedElement.RenderSize;
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.RemoveLogicalChild(this.backstage);
                this.RemoveVisualChild(this.backstage);
            }
            catch { }
        }
    }
}
