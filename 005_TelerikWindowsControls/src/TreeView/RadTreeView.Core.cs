/*
 * Connects the tree view to its template's scroll viewer, a touch controller and an
 * item-to-container cache. OnApplyTemplate looks up PART_ScrollViewer; the scroll properties and
 * scroll methods go through that part and fall back to zero, or to no action, while it is missing.
 * Each template application drops the previous touch registration and, when the part exists,
 * registers the tree again with a single tree-view touch handler. Preparing a container adds its
 * item to the cache, and clearing the container removes it.
 */
namespace Telerik.Windows.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using Telerik.Windows.Input.Touch;

    /// <summary>
    /// The tree view's template parts, item containers, scrolling and theme.
    /// </summary>
    [TemplatePart(Name = "PART_ScrollViewer", Type = typeof(ScrollViewer))]
    public partial class RadTreeView
    {
        /// <summary>
        /// This cache maps each data item to its prepared container; entries are added in
        /// PrepareContainerForItemOverride and removed in ClearContainerForItemOverride.
        /// </summary>
        private readonly InternalGeneratedItemCache generatedItemCache = new InternalGeneratedItemCache();

        private TouchHandlersController touchController;

        /// <summary>
        /// Gets the scroll viewer of the template (part PART_ScrollViewer).
        /// </summary>
        internal ScrollViewer ScrollViewer { get; private set; }

        double IScrollingInfo.ExtentWidth
        {
            // Each scroll property reads 0 while there is no scroll viewer, for example before the
            // template is applied or when the template lacks the part.
            get { return this.ScrollViewer != null ? this.ScrollViewer.ExtentWidth : 0d; }
        }

        double IScrollingInfo.ExtentHeight
        {
            get { return this.ScrollViewer != null ? this.ScrollViewer.ExtentHeight : 0d; }
        }

        double IScrollingInfo.ViewportWidth
        {
            get { return this.ScrollViewer != null ? this.ScrollViewer.ViewportWidth : 0d; }
        }

        double IScrollingInfo.ViewportHeight
        {
            get { return this.ScrollViewer != null ? this.ScrollViewer.ViewportHeight : 0d; }
        }

        double IScrollingInfo.HorizontalOffset
        {
            get { return this.ScrollViewer != null ? this.ScrollViewer.HorizontalOffset : 0d; }
        }

        double IScrollingInfo.VerticalOffset
        {
            get { return this.ScrollViewer != null ? this.ScrollViewer.VerticalOffset : 0d; }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            this.ScrollViewer = this.GetTemplateChild("PART_ScrollViewer") as ScrollViewer;

            // The registration from the previous template is undone first, so reapplying a
            // template does not leave an old registration in place.
            if (this.touchController != null)
            {
                this.touchController.UnregisterTouchableElement();
                this.touchController = null;
            }

            if (this.ScrollViewer != null)
            {
                // The default touch handler is replaced, so touch swipes scroll the tree.
                TouchableTreeView touchableTreeView = new TouchableTreeView(this);
                this.touchController = TouchManager.RegisterTouchableElement(touchableTreeView);
                // Clearing the handlers before adding this one leaves the tree view handler as the
                // only touch handler.
                this.touchController.Handlers.Clear();
                this.touchController.Handlers.Add(new TreeViewTouchHandler(this.touchController, touchableTreeView));
            }
        }

        Point IScrollingInfo.TransformFromDropTargetToViewPort(Point positionInDropTarget)
        {
            // Without a scroll viewer, the point is returned unchanged.
            return this.ScrollViewer != null ? this.TranslatePoint(positionInDropTarget, this.ScrollViewer) : positionInDropTarget;
        }

        void IScrollingServiceCore.ScrollHorizontal(double offsetX)
        {
            if (this.ScrollViewer != null)
            {
                this.ScrollViewer.ScrollToHorizontalOffset(offsetX);
            }
        }

        void IScrollingServiceCore.ScrollVertical(double offsetY)
        {
            if (this.ScrollViewer != null)
            {
                this.ScrollViewer.ScrollToVerticalOffset(offsetY);
            }
        }

        void IThemable.ResetTheme()
        {
            StyleManager.SetDefaultStyleKey(this, typeof(RadTreeView));
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // The default style key is set when the tree view is initialized, and set again when
            // the theme is reset.
            StyleManager.SetDefaultStyleKey(this, typeof(RadTreeView));
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new RadTreeViewItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is RadTreeViewItem;
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            StyleManager.SetThemeFromParent(element, this);
            // For containers made by the two overrides above, the element is a RadTreeViewItem, so
            // the cache stores the actual container.
            this.generatedItemCache.AddEntry(item, element as RadTreeViewItem);
        }

        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            base.ClearContainerForItemOverride(element, item);
            this.generatedItemCache.RemoveEntry(item);
        }
    }
}
