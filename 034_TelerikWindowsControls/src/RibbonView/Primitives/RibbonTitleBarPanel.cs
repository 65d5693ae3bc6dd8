/*
 * Lays out the ribbon title bar from children tagged with the attached Element property: the first
 * quick access toolbar, window title and contextual groups panel found. Other children are neither
 * measured nor arranged. The toolbar sits at the left edge, and the groups panel sits at the
 * position reported by the nearest RadRibbonView. The title is centered on the full width unless
 * that start lies left of the groups panel's right edge. In that case it moves into the gap
 * between the toolbar and the groups panel, or into the space right of the panel, and is cut to
 * the larger gap when neither fits.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.Controls.RibbonView.Primitives
{
    public class RibbonTitleBarPanel : Panel
    {
        public static readonly DependencyProperty ElementProperty =
            DependencyProperty.RegisterAttached("Element", typeof (RibbonTitleBarElement), typeof (RibbonTitleBarPanel),
                                                null);

        public static RibbonTitleBarElement GetElement(DependencyObject obj)
        {
            return (RibbonTitleBarElement) obj.GetValue(ElementProperty);
        }

        public static void SetElement(DependencyObject obj, RibbonTitleBarElement value)
        {
            obj.SetValue(ElementProperty, value);
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            var children = this.Children.OfType<UIElement>();
            var quickAccessToolBarPresenter =
                children.FirstOrDefault(c => GetElement(c) == RibbonTitleBarElement.QuickAccessToolBar);

            var windowTitlePresenter = children.FirstOrDefault(c => GetElement(c) == RibbonTitleBarElement.WindowTitle);
            var contextualGroupsPanel =
                children.FirstOrDefault(c => GetElement(c) == RibbonTitleBarElement.ContextualGroupsPanel);

            double maxHeight = 0;

            if (contextualGroupsPanel != null)
            {
                var pos = this.GetContextualTabsPosition();
                // The groups panel gets only the width to the right of its start position, never a
                // negative width.
                contextualGroupsPanel.Measure(new Size(System.Math.Max(0, availableSize.Width - pos), availableSize.Height));
                maxHeight = System.Math.Max(maxHeight, contextualGroupsPanel.DesiredSize.Height);
            }

            if (quickAccessToolBarPresenter != null)
            {
                // The toolbar and the title are each measured against the full size, not against
                // what the others leave.
                quickAccessToolBarPresenter.Measure(availableSize);
                maxHeight = System.Math.Max(maxHeight, quickAccessToolBarPresenter.DesiredSize.Height);
            }

            if (windowTitlePresenter != null)
            {
                windowTitlePresenter.Measure(availableSize);
                maxHeight = System.Math.Max(maxHeight, windowTitlePresenter.DesiredSize.Height);
            }

            // Reports the full width when it is bounded and 0 otherwise, so the panel never asks
            // for unbounded width.
            var desiredWidth =
                double.IsNaN(availableSize.Width) || double.IsInfinity(availableSize.Width) ? 0 : availableSize.Width;
            return new Size(desiredWidth, maxHeight);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            var width = finalSize.Width;
            var children = this.Children.OfType<UIElement>();
            var quickAccessToolBarPresenter =
                children.FirstOrDefault(c => GetElement(c) == RibbonTitleBarElement.QuickAccessToolBar);

            var windowTitlePresenter = children.FirstOrDefault(c => GetElement(c) == RibbonTitleBarElement.WindowTitle);
            var contextualGroupsPanel =
                children.FirstOrDefault(c => GetElement(c) == RibbonTitleBarElement.ContextualGroupsPanel);

            // With no groups panel, this zero-width rect sits at the right edge, so the gap to its
            // left runs the full width.
            var rightRect = new Rect(finalSize.Width, 0, 0, 0);
            if (contextualGroupsPanel != null)
            {
                var pos = this.GetContextualTabsPosition();
                rightRect = new Rect(pos, 0, contextualGroupsPanel.DesiredSize.Width, finalSize.Height);
                contextualGroupsPanel.Arrange(rightRect);
            }

            double quickAccessToolBarWidth = 0;

            if (quickAccessToolBarPresenter != null)
            {
                quickAccessToolBarWidth = quickAccessToolBarPresenter.DesiredSize.Width;
                quickAccessToolBarPresenter.Arrange(new Rect(0, 0, quickAccessToolBarWidth, finalSize.Height));
            }

            if (windowTitlePresenter != null)
            {
                var desiredWidth = windowTitlePresenter.DesiredSize.Width;
                var x = (width - desiredWidth) / 2;
                var titleWidth = desiredWidth;

                // Without a groups panel, x never passes the right edge; for width 800, toolbar
                // 100 and title 200, the title starts at 350, centered between the toolbar and the
                // edge rather than at 300.
                if (x <= rightRect.Right)
                {
                    var rightTopCorner = (width + desiredWidth) / 2;
                    var www = rightRect.Left - quickAccessToolBarWidth;

                    if (rightTopCorner < rightRect.Left)
                    {
                        x = quickAccessToolBarWidth + (www - titleWidth) / 2;
                    }
                    else
                    {
                        // This is the space to the right of the groups panel.
                        var specialPlace = width - rightRect.Right;
                        var hasEnoughSpace = www - desiredWidth >= 0;
                        var hasSpecialEnoughSpace = specialPlace - desiredWidth >= 0;

                        // For example, with width 1000, toolbar 150, a groups panel from 300 to
                        // 700 and a title of 300, the left gap is 150 and the right gap is 300, so
                        // the title starts at 700.
                        if (hasEnoughSpace)
                        {
                            x = quickAccessToolBarWidth + (www - titleWidth) / 2;
                        }
                        else if (hasSpecialEnoughSpace)
                        {
                            x = rightRect.Right;
                        }
                        else if (www >= specialPlace)
                        {
                            // Neither gap fits, so the title is cut to the larger one, with ties
                            // going left.
                            titleWidth = www;
                            x = quickAccessToolBarWidth;
                        }
                        else
                        {
                            titleWidth = specialPlace;
                            x = rightRect.Right;
                        }
                    }
                }

                // x is floored and kept to the right of the toolbar; the width is clamped at 0
                // because a gap goes negative when the groups panel starts left of the toolbar's
                // end.
                windowTitlePresenter.Arrange(new Rect(System.Math.Max(System.Math.Floor(x), quickAccessToolBarWidth), 0, System.Math.Max(0, titleWidth), finalSize.Height));
            }

            return finalSize;
        }

        private double GetContextualTabsPosition()
        {
            // The view is looked up on each call; the result is 0 without a RadRibbonView
            // ancestor.
            var view = this.ParentOfType<RadRibbonView>();
            if (view != null)
            {
                return view.GetContextualTabsPosition();
            }

            return 0;
        }
    }
}
