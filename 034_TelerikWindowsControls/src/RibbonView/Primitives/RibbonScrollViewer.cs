/*
 * Scrolls its content horizontally by moving it with a TranslateTransform set to minus Offset.
 * Left and right RepeatButtons are shown only when there is more content in that direction.
 * MeasureOverride records the viewport width and the content's extent width, then adjusts Offset.
 * Every change to Offset, whether from measuring or from a button click, runs UpdateScroll and
 * raises the internal OffsetChanged event. The buttons, the content presenter and the button panel
 * are template parts, and each use of them allows for a missing part.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Telerik.Windows.Controls.RibbonView.Primitives
{
    /// <summary>
    /// Represents a custom Ribbon's RibbonScrollViewer.
    /// </summary>
    [Themable]
    public class RibbonScrollViewer : ContentControl, IThemable
    {
        public static readonly DependencyProperty OffsetProperty = DependencyProperty.Register(
            "Offset", typeof(double), typeof(RibbonScrollViewer), new PropertyMetadata(0.0, OnOffsetChanged));
        
        /// <summary>
        /// Pixels scrolled per button Click; a RepeatButton keeps raising Click while it is held
        /// down.
        /// </summary>
        private const double ScrollingOffset = 16;
        /// <summary>
        /// Added to the available width when measuring content, so the content can report a desired
        /// width larger than the viewport.
        /// </summary>
        private const int Infinity = 10000;
        private ContentPresenter contentElement;
        private RepeatButton leftScrollButton;
        private RepeatButton rightScrollButton;
        private Panel buttonsGrid;
        /// <summary>
        /// Width last used as the viewport; it is updated only when the ButtonsGrid part exists.
        /// </summary>
        private double viewportWidth;
        /// <summary>
        /// Content desired width from the last measure; a change resets Offset to 0.
        /// </summary>
        private double extentWidth;

        static RibbonScrollViewer()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(RibbonScrollViewer), new FrameworkPropertyMetadata(typeof(RibbonScrollViewer)));
        }

        public RibbonScrollViewer()
        {
        }

        /// <summary>
        /// Raised after UpdateScroll whenever the Offset property value changes.
        /// </summary>
        internal event EventHandler OffsetChanged;

        public double Offset
        {
            get
            {
                return (double)this.GetValue(OffsetProperty);
            }
            set
            {
                this.SetValue(OffsetProperty, value);
            }
        }

        internal double AvailableWidth { get; set; }

        /// <summary>
        /// Invoked whenever the control template is applied.
        /// </summary>
        public override void OnApplyTemplate()
        {
            this.contentElement = this.GetTemplateChild("Content") as ContentPresenter;
            this.buttonsGrid = this.GetTemplateChild("ButtonsGrid") as Panel;
            // Handlers are removed from the previous buttons before the new parts are looked up,
            // so applying a template again neither leaves handlers on old buttons nor attaches
            // them twice.
            if (this.leftScrollButton != null)
            {
                this.leftScrollButton.Click -= this.OnLeftScrollButtonClick;
            }

            this.leftScrollButton = this.GetTemplateChild("LeftScrollButtonElement") as RepeatButton;
            if (this.leftScrollButton != null)
            {
                this.leftScrollButton.Click += this.OnLeftScrollButtonClick;
            }

            if (this.rightScrollButton != null)
            {
                this.rightScrollButton.Click -= this.OnRightScrollButtonClick;
            }

            this.rightScrollButton = this.GetTemplateChild("RightScrollButtonElement") as RepeatButton;
            if (this.rightScrollButton != null)
            {
                this.rightScrollButton.Click += this.OnRightScrollButtonClick;
            }

            base.OnApplyTemplate();
        }

        public void ResetTheme()
        {
            StyleManager.SetDefaultStyleKey(this, typeof(RibbonScrollViewer));
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            StyleManager.SetDefaultStyleKey(this, typeof(RibbonScrollViewer));
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            this.AvailableWidth = availableSize.Width;
            // The base result, measured with the widened width, is what gets returned, so the
            // desired width may exceed availableSize.Width.
            Size result = base.MeasureOverride(new Size(availableSize.Width + Infinity, availableSize.Height));
            Size extentSize;
            extentSize = new Size();
            if (this.contentElement != null)
            {
                extentSize = this.contentElement.DesiredSize;
            }
            // An unconstrained width is replaced by the content's size, which makes the viewport
            // as wide as the content.
            if (Double.IsInfinity(availableSize.Width))
            {
                availableSize = extentSize;
            }
            // When the viewport grows, Offset shrinks by the growth, with a floor of 0. Example: a
            // viewport of 300 widened to 350 with Offset 40 gives a delta of -50 and a new Offset
            // of 0.
            double offsetDelta = this.viewportWidth - availableSize.Width;
            if (offsetDelta < 0)
            {
                this.Offset = Math.Max(0, this.Offset + offsetDelta);
            }
            if (this.buttonsGrid != null)
            {
                this.buttonsGrid.Width = this.viewportWidth = availableSize.Width;
            }
            // Any change in content width discards the scroll position and overrides the
            // adjustment above.
            if (this.extentWidth != extentSize.Width)
            {
                this.Offset = 0;
            }
            this.extentWidth = extentSize.Width;
            this.UpdateScroll();

            return result;
        }

        private static void OnOffsetChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            RibbonScrollViewer item = obj as RibbonScrollViewer;
            if (item != null)
            {
                item.UpdateScroll();
                if (item.OffsetChanged != null)
                {
                    item.OffsetChanged(item, EventArgs.Empty);
                }
            }
        }

        private void OnLeftScrollButtonClick(object sender, RoutedEventArgs e)
        {
            this.ScrollBack(ScrollingOffset);
        }

        private void OnRightScrollButtonClick(object sender, RoutedEventArgs e)
        {
            this.ScrollForward(ScrollingOffset);
        }

        private void UpdateButtonsVisibility()
        {
            if (this.leftScrollButton != null)
            {
                this.leftScrollButton.Visibility = this.CanScrollBack() ? Visibility.Visible : Visibility.Collapsed;
            }
            if (this.rightScrollButton != null)
            {
                this.rightScrollButton.Visibility = this.CanScrollForward() ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private bool CanScrollForward()
        {
            return this.Offset + this.viewportWidth < this.extentWidth;
        }

        private bool CanScrollBack()
        {
            return this.Offset > 0;
        }

        private void ScrollForward(double delta)
        {
            // Forward scrolling stops where the content's right end meets the viewport's right
            // edge. Example: with extent 500, viewport 300 and Offset 190, the new Offset is
            // min(206, 200) = 200. CanScrollForward is then false and the right button collapses.
            this.Offset = Math.Min(this.Offset + delta, this.extentWidth - this.viewportWidth);
        }

        private void ScrollBack(double delta)
        {
            this.Offset = Math.Max(0, this.Offset - delta);
        }

        private void UpdateScroll()
        {
            // Button visibility is refreshed first, even when the content part is missing. A new
            // transform is then assigned on each update.
            this.UpdateButtonsVisibility();
            var transform = new TranslateTransform();
            transform.X = -this.Offset;
            if (this.contentElement != null)
            {
                this.contentElement.RenderTransform = transform;
            }
        }
    }
}
