/*
 * Places RadRibbonTab children in a row and squeezes them when their natural widths exceed
 * AvailableWidth. Measuring measures each tab at that width, keeps tabs already narrower than
 * MinTabWidth as they are, and scales the rest proportionally into what remains without going
 * below MinTabWidth. A contextual tab whose group is not fixed size instead gets an equal share of
 * that group's desired width. The shares are cached in contextualGroups, rebuilt on each measure
 * and read again by arrange. Hidden contextual tabs are measured and arranged but take no
 * horizontal space.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Telerik.Windows.Controls.RibbonView.Primitives
{
    public class RibbonTabStripPanel : RibbonPanelBase
    {
        public static readonly DependencyProperty MinTabWidthProperty =
            DependencyProperty.Register("MinTabWidth", typeof(double), typeof(RibbonTabStripPanel), new PropertyMetadata(45d));

        /// <summary>
        /// Maps each contextual group name to the width each tab of that group gets; 0 means no
        /// share.
        /// </summary>
        private Dictionary<string, double> contextualGroups;
        private RadRibbonView ribbonView;

        public double MinTabWidth
        {
            get { return (double)this.GetValue(MinTabWidthProperty); }
            set { this.SetValue(MinTabWidthProperty, value); }
        }

        private RadRibbonView RibbonView
        {
            get
            {
                if (this.ribbonView == null)
                {
                    var view = this.ParentOfType<RadRibbonView>();
                    if (view != null)
                    {
                        this.ribbonView = view;
                    }
                }

                return this.ribbonView;
            }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            var width = this.AvailableWidth;
            double maxHeight = 0;

            // Tabs are measured against AvailableWidth, not the width passed in.
            availableSize = new Size(width, availableSize.Height);

            foreach (RadRibbonTab tab in this.Children.OfType<RadRibbonTab>())
            {
                tab.Measure(availableSize);
                maxHeight = System.Math.Max(maxHeight, tab.DesiredSize.Height);
            }

            // Keeps non-contextual tabs plus contextual tabs whose IsContextualTabVisible is true;
            // null counts as hidden.
            var desiredTabs = this.Children.OfType<RadRibbonTab>().Where(i => IsContextualTabVisible(i));
            var sizesLessMinValues = desiredTabs.Where(t => t.DesiredSize.Width < this.MinTabWidth);
            var totalSizesLessMinValues = sizesLessMinValues.Sum(i => i.DesiredSize.Width);
            var desiredSizeExceptMin = desiredTabs.Except(sizesLessMinValues);
            var totalDesiredSizeExceptForMin = desiredSizeExceptMin.Sum(i => i.DesiredSize.Width);
            width -= totalSizesLessMinValues;
            // For example, width 200 with tabs of 30, 50 and 400 and a MinTabWidth of 45 leaves
            // 170 for 450, a scale of about 0.378.
            var scale = width / totalDesiredSizeExceptForMin;

            double totalDesiredWidth = totalSizesLessMinValues;

            this.contextualGroups = new Dictionary<string, double>();
            if (totalDesiredSizeExceptForMin > width)
            {
                // Tabs are handled smallest first: in the example the 50 tab scales to 18.9, is
                // raised to 45, and the scale becomes 125 / 400, so the 400 tab gets 125 and the
                // row totals 200.
                foreach (RadRibbonTab ribbonTab in desiredSizeExceptMin.OrderBy(i => i.DesiredSize.Width))
                {
                    double contextualGroupChildWidth = 0;
                    if (ribbonTab.IsContextualTab)
                    {
                        var groupName = ribbonTab.ContextualGroupName;
                        contextualGroupChildWidth = this.GetContextualGroupChildWidth(groupName);
                        if (contextualGroupChildWidth > 0)
                        {
                            // A contextual tab adds its group share to the total, not its new
                            // desired width.
                            ribbonTab.Measure(new Size(System.Math.Floor(contextualGroupChildWidth), availableSize.Height));
                            totalDesiredWidth += contextualGroupChildWidth;
                            continue;
                        }
                    }

                    var height = ribbonTab.DesiredSize.Width * scale;
                    if (height < this.MinTabWidth)
                    {
                        height = this.MinTabWidth;
                        width -= height;
                        totalDesiredSizeExceptForMin -= ribbonTab.DesiredSize.Width;
                        scale = width / totalDesiredSizeExceptForMin;
                    }

                    // The width is floored to whole pixels; the total adds the measured desired
                    // width, which can differ from the target.
                    ribbonTab.Measure(new Size(System.Math.Floor(height), availableSize.Height));
                    totalDesiredWidth += ribbonTab.DesiredSize.Width;
                }
            }
            else
            {
                // Everything fits, so natural widths are used.
                totalDesiredWidth += desiredSizeExceptMin.Sum(i => i.DesiredSize.Width);
            }

            return new Size(totalDesiredWidth, maxHeight);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            double xposition = 0;
            foreach (RadRibbonTab ribbonTab in this.Children.OfType<RadRibbonTab>())
            {
                var width = ribbonTab.DesiredSize.Width;

                if (ribbonTab.IsContextualTab)
                {
                    var groupName = ribbonTab.ContextualGroupName;
                    // Falls back to the desired width when the group exists but gives no share, as
                    // with a fixed-size group.
                    width = this.GetContextualGroupChildWidth(groupName);
                    if (width == 0 && this.RibbonView.ContextualGroups.FirstOrDefault(x => x.Name == groupName) != null)
                    {
                        width = ribbonTab.DesiredSize.Width;
                    }
                }

                ribbonTab.Arrange(new Rect(xposition, 0, width, finalSize.Height));
                // A hidden contextual tab is still arranged at the current position but does not
                // advance it.
                if (IsContextualTabVisible(ribbonTab))
                {
                    xposition += width;
                }
            }

            return finalSize;
        }

        private static bool IsContextualTabVisible(RadRibbonTab ribbonTab)
        {
            if (ribbonTab.IsContextualTab)
            {
                return ribbonTab.IsContextualTabVisible ?? false;
            }

            return true;
        }

        private double GetContextualGroupChildWidth(string contextualGroupName)
        {
            double contextualGroupWidth = 0;
            if (this.contextualGroups.TryGetValue(contextualGroupName, out contextualGroupWidth))
            {
                return contextualGroupWidth;
            }

            if (this.RibbonView != null)
            {
                var contextualGroup = this.RibbonView.ContextualGroups.Where(x => x.Name == contextualGroupName).FirstOrDefault();
                var tabs = this.RibbonView.GetContextualTabs(contextualGroupName).ToList();
                if (contextualGroup != null && !contextualGroup.IsFixedSize)
                {
                    // For example, a group 240 wide with 3 tabs gives each tab 80.
                    contextualGroupWidth = contextualGroup.DesiredSize.Width / tabs.Count;
                }
            }

            // Zero is cached too, so fixed-size or unknown groups are looked up only once per
            // measure.
            this.contextualGroups[contextualGroupName] = contextualGroupWidth;
            return contextualGroupWidth;
        }
    }
}
