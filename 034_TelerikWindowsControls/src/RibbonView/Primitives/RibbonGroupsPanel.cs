/*
 * Places RadRibbonGroup children in a row and fits them to the width given by the parent scroll
 * viewer by switching one group's Variant per layout pass. Measuring records each group's width
 * for its current variant in GroupSizePerVariant, and arranging compares the summed widths with
 * AvailableWidth. When the row is too wide, it moves one group to a larger Variant, pushes the old
 * one onto variantStack, invalidates measure and returns without arranging. When there is room, it
 * undoes only the most recent change, and only if the old width would fit. Repeated passes
 * therefore shrink or grow the row step by step, and unloading restores every stacked variant.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Telerik.Windows.Controls.RibbonView.Primitives
{
    public class RibbonGroupsPanel : RibbonPanelBase
    {
        const double DefaultSpacing = 2;

        /// <summary>
        /// Each entry pairs a group with its Variant before a change; the last change pushed is the
        /// first one undone.
        /// </summary>
        readonly Stack<KeyValuePair<RadRibbonGroup, RibbonGroupVariant>> variantStack = new Stack<KeyValuePair<RadRibbonGroup, RibbonGroupVariant>>();

        static RibbonGroupsPanel()
        {
            ItemSpacingProperty.OverrideMetadata(typeof(RibbonGroupsPanel), new PropertyMetadata(DefaultSpacing, OnItemSpacingChanged)); 
        }

        public RibbonGroupsPanel()
        {
            this.Unloaded += this.RibbonGroupsPanel_Unloaded;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            var groups = this.Children.OfType<RadRibbonGroup>();

            double maxHeight = 0.0;
            foreach (var group in groups)
            {
                group.Measure(availableSize);

                // Stores the width at the current variant so GetCurrentWidth and the restore check
                // can look it up later.
                group.GroupSizePerVariant[group.Variant] = group.DesiredSize.Width;
                maxHeight = System.Math.Max(maxHeight, group.DesiredSize.Height);
            }

            // With no groups, GetCurrentWidth returns minus ItemSpacing, hence the clamp to 0.
            return new Size(System.Math.Max(0, this.GetCurrentWidth(groups)), maxHeight);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            var groups = this.Children.OfType<RadRibbonGroup>();
            var totalWidthRequested = this.GetCurrentWidth(groups);
            var availableWidth = this.AvailableWidth;

            // Unbounded or zero available width, which includes having no scroll viewer ancestor,
            // skips resizing and only arranges.
            if (!double.IsInfinity(availableWidth) && this.AvailableWidth > 0)
            {
                var availableForGroups = availableWidth;
                if (availableForGroups < totalWidthRequested)
                {
                    // Candidates are the variants of visible groups, last group first, ordered by
                    // descending Priority and then by ascending Variant; the sort is stable, so
                    // ties keep that group order.
                    var variants = groups
                        .Where(g => g.Visibility != System.Windows.Visibility.Collapsed)
                        .Reverse()
                        .SelectMany(g => g.Variants)
                        .OrderByDescending(v => v.Priority)
                        .ThenBy(v => v.Variant);

                    var variantsEnumerator = variants.GetEnumerator();
                    while (this.AvailableWidth < totalWidthRequested && variantsEnumerator.MoveNext())
                    {
                        var groupVariant = variantsEnumerator.Current;
                        var group = groupVariant.Group;
                        // Only a move to a larger Variant counts; equal or smaller ones are passed
                        // over.
                        if (groupVariant.Variant > group.Variant)
                        {
                            this.SetVariant(group, groupVariant);
                            this.InvalidateMeasure();

                            return finalSize;
                        }
                    }
                }
                else if (this.variantStack.Count > 0)
                {
                    var lastVariantChange = this.variantStack.Peek();
                    var group = lastVariantChange.Key;
                    var oldVariant = lastVariantChange.Value;

                    var currentVariantWidth = group.GroupSizePerVariant[group.Variant];
                    var oldVariantWidth = group.GroupSizePerVariant[oldVariant];

                    // For example, with 500 requested, a current width of 80 and an old width of
                    // 150, the change is undone only when more than 570 is available.
                    if (availableForGroups > totalWidthRequested + oldVariantWidth - currentVariantWidth)
                    {
                        this.variantStack.Pop();
                        // The variant is set directly rather than through SetVariant, so no new
                        // entry is pushed.
                        group.Variant = oldVariant;

                        this.InvalidateMeasure();

                        return finalSize;
                    }
                }
            }

            double xposition = 0;
            foreach (var group in groups)
            {
                var groupWidth = group.DesiredSize.Width;
                group.Arrange(new Rect(xposition, 0, groupWidth, finalSize.Height));

                if (groupWidth > 0)
                {
                    xposition += groupWidth + this.ItemSpacing;
                }
            }

            return finalSize;
        }

        private static void OnItemSpacingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((RibbonPanelBase)d).InvalidateMeasure(); 
        }

        double GetCurrentWidth(IEnumerable<RadRibbonGroup> groups)
        {
            // Adds spacing after each group and then removes one: widths 100, 120 and 90 with
            // spacing 2 give 314.
            return groups.Sum(i => i.GroupSizePerVariant[i.Variant] + this.ItemSpacing) - this.ItemSpacing;
        }

        void SetVariant(RadRibbonGroup group, GroupVariant groupVariant)
        {
            this.variantStack.Push(new KeyValuePair<RadRibbonGroup, RibbonGroupVariant>(group, group.Variant));
            group.Variant = groupVariant.Variant;
        }

        private void RibbonGroupsPanel_Unloaded(object sender, RoutedEventArgs e)
        {
            this.RestoreDefaultGroupVariants();
        }

        private void RestoreDefaultGroupVariants()
        {
            if (this.variantStack != null)
            {
                while (this.variantStack.Count > 0)
                {
                    var item = this.variantStack.Pop();
                    var radRibbonGroup = item.Key;
                    var ribbonGroupVariant = item.Value;
                    radRibbonGroup.Variant = ribbonGroupVariant;
                }
            }
        }
    }
}
