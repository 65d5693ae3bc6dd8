using System;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using Telerik.Windows.Controls.RibbonView;

namespace Telerik.Windows.Controls
{
    ///<summary>
    ///Represents a panel that arranges ribbon buttons in columns.
    ///</summary>
    public class RadCollapsiblePanel : Panel
    {
        /// <summary>
        /// Identifies the SmallButtonsPerColumn attached property.
        /// </summary>
        public static readonly DependencyProperty SmallButtonsPerColumnProperty =
            DependencyPropertyExtensions.RegisterAttached("SmallButtonsPerColumn",
            typeof(int), typeof(RadCollapsiblePanel), new PropertyMetadata(3));

        /// <summary>
        /// Identifies the ItemSpacing attached property.
        /// </summary>
        public static readonly DependencyProperty ItemSpacingProperty =
            DependencyPropertyExtensions.RegisterAttached("ItemSpacing",
            typeof(int), typeof(RadCollapsiblePanel), new PropertyMetadata(0));

        /// <summary>
        /// Gets the spacing between the items in a column
        /// </summary>
        public static int GetItemSpacing(DependencyObject obj)
        {
            return (int)obj.GetValue(ItemSpacingProperty);
        }

        /// <summary>
        /// Sets the spacing between the items in a column
        /// </summary>
        public static void SetItemSpacing(DependencyObject obj, int value)
        {
            obj.SetValue(ItemSpacingProperty, value);
        }

        /// <summary>
        /// Gets the number of small ribbon buttons displayed in one column.
        /// </summary>
        public static int GetSmallButtonsPerColumn(DependencyObject obj)
        {
            return (int)obj.GetValue(SmallButtonsPerColumnProperty);
        }

        /// <summary>
        /// Sets the number of small ribbon buttons displayed in one column.
        /// </summary>
        public static void SetSmallButtonsPerColumn(DependencyObject obj, int value)
        {
            obj.SetValue(SmallButtonsPerColumnProperty, value);
        }

        /// <summary>
        /// Fallback column capacity, used only when no RadRibbonView ancestor is found.
        /// </summary>
        private const int ButtonsPerColumn = 3;

        /// <summary>
        /// The parent RadRibbonView control.
        /// </summary>
        private RadRibbonView parentRibbonView;

        private int SmallButtonsPerColumn
        {
            get
            {
                // The ancestor lookup is cached after it first succeeds. While no ancestor exists,
                // the tree is walked again on every read.
                if (this.parentRibbonView == null)
                {
                    this.parentRibbonView = this.ParentOfType<RadRibbonView>();
                }
                if (this.parentRibbonView == null)
                    return ButtonsPerColumn;

                return GetSmallButtonsPerColumn(this.parentRibbonView);
            }
        }

        private int ItemSpacing
        {
            get
            {
                if (this.parentRibbonView == null)
                {
                    this.parentRibbonView = this.ParentOfType<RadRibbonView>();
                }
                // The fallback spacing is 3, while the attached property's default on a found
                // ribbon is 0.
                if (this.parentRibbonView == null)
                    return 3;

                return GetItemSpacing(this.parentRibbonView);
            }
        }

        /// <summary>
        /// When overridden in a derived class, measures the size in layout required for child elements and determines a size for the**FrameworkElement**-derived class.
        /// </summary>
        /// <param name="availableSize">The available size that parent elements can give to the child elements.</param>
        /// <returns>
        /// The size that this element determines it needs during layout, based on its calculations of child element sizes.
        /// </returns>
        protected override System.Windows.Size MeasureOverride(System.Windows.Size availableSize)
        {
            // Under infinite height, large buttons alone set the column height. If there are none,
            // totalHeight stays infinite and columns break only on the item count.
            double workingHeight = double.IsInfinity(availableSize.Height) ? 0 : availableSize.Height;

            //determine the minimum height to accommodate the large ribbon buttons
            foreach (UIElement child in this.Children)
            {
                child.Measure(availableSize);

                IRibbonButton ribbonButton = child as IRibbonButton;
                if (ribbonButton != null && ribbonButton.CurrentSize == ButtonSize.Large)
                {
                    workingHeight = Math.Max(workingHeight, child.DesiredSize.Height);
                }
            }

            //measure the columns
            double totalHeight = workingHeight > 0 ? workingHeight : availableSize.Height;
            double desiredHeight = 0;
            double columnHeight = 0;
            double columnX = 0;
            double currentColumnWidth = 0;
            double itemHeight;

            int currentColumnItemIndex = 0;
            foreach (UIElement child in this.Children)
            {
                itemHeight = child.DesiredSize.Height;

                //HACK: expand the current large button to fit in the available space
                IRibbonButton ribbonButton = child as IRibbonButton;

                if (ribbonButton != null && ribbonButton.CurrentSize == ButtonSize.Large)
                {
                    // A large button is treated as tall as the whole working height, so it always
                    // fills a column by itself.
                    itemHeight = workingHeight;
                }

                //determine if the row is complete
                if (currentColumnItemIndex >= this.SmallButtonsPerColumn ||
                    columnHeight + itemHeight > totalHeight)
                {
                    //create a new column
                    columnX += currentColumnWidth;

                    currentColumnItemIndex = 0;
                    currentColumnWidth = 0;
                    columnHeight = 0;
                }

                currentColumnItemIndex++;
                currentColumnWidth = Math.Max(currentColumnWidth, child.DesiredSize.Width);
                columnHeight += itemHeight + this.ItemSpacing;

                //the height required to show all children
                desiredHeight = Math.Max(desiredHeight, columnHeight - this.ItemSpacing);
            }

            // The desired width is the sum of the finished columns plus the width of the open last
            // column.
            return new Size(columnX + currentColumnWidth, desiredHeight);
        }

        /// <summary>
        /// When overridden in a derived class, positions child elements and determines a size for a**FrameworkElement** derived class.
        /// </summary>
        /// <param name="finalSize">The final area within the parent that this object should use to arrange itself and its children.</param>
        /// <returns>
        /// The actual size that is used after the element is arranged in layout.
        /// </returns>
        protected override System.Windows.Size ArrangeOverride(System.Windows.Size finalSize)
        {
            // The height is clamped to the measured desired height so that columns wrap the same
            // way they did in MeasureOverride.
            double totalHeight = finalSize.Height > this.DesiredSize.Height ? this.DesiredSize.Height : finalSize.Height;
            double columnX = 0;
            double columnY = 0;
            double currentColumnWidth = 0;
            int currentColumnItemIndex = 0;

            foreach (UIElement child in this.Children)
            {
                double itemHeight = child.DesiredSize.Height;

                //HACK: expand the current large button to fit in the available space
                IRibbonButton ribbonButton = child as IRibbonButton;

                if (ribbonButton != null && ribbonButton.CurrentSize == ButtonSize.Large)
                {
                    // The height here is totalHeight, not the measure pass's workingHeight. The
                    // two agree only when the desired height equals the working height.
                    itemHeight = totalHeight;
                }

                //determine if a new column is needed
                if (currentColumnItemIndex >= this.SmallButtonsPerColumn ||
                    columnY + itemHeight > totalHeight)
                {
                    //create a new column
                    currentColumnItemIndex = 0;
                    columnX = columnX + currentColumnWidth;
                    columnY = 0;
                    currentColumnWidth = 0;
                }

                // Each child keeps its own desired width rather than the column width, so narrower
                // items are left-aligned within the column.
                child.Arrange(new Rect(columnX, columnY, child.DesiredSize.Width, itemHeight));

                currentColumnItemIndex++;
                currentColumnWidth = Math.Max(currentColumnWidth, child.DesiredSize.Width);
                columnY += itemHeight + this.ItemSpacing;
            }

            // The full offered width is reported even though the columns may be narrower.
            return new Size(finalSize.Width, totalHeight);
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new FrameworkElementAutomationPeer(this);
        }
    }
}
