/*
 * Lays out the visible children in rows, two normally or three when compressed. It tries every
 * place to cut the child sequence into contiguous rows and keeps the cut whose widest row is
 * narrowest. MeasureOverride does this search and records each child's row in the private
 * ItemLineIndex attached property, and ArrangeOverride reads those row numbers back, so arranging
 * depends on the last measure. Every walk over the items goes through PanelItems, which skips
 * collapsed children and, while compressed, follows the order from CompressedItemsOrder instead of
 * the Children order. SetVariant and CompressedThreshold switch compression through
 * UpdateCompressedState, and a change of IsCompressed forces a new measure.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using Telerik.Windows;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Represents a custom panel that arranges its items in two rows, or in three rows when compressed,
    /// choosing the split that needs the smallest width. The order of the items is preserved.
    /// </summary>
    public class RadOrderedWrapPanel : Panel, IVariantControl
    {
        /// <summary>
        /// Used as the row gap when no parent RadRibbonView is found, and as the default value of
        /// the RowSpacing attached property.
        /// </summary>
        private const int DefaultRowSpacing = 7;
        /// <summary>
        /// Whenever the string changes, CompressedItemsOrderTypeConverter turns it into
        /// CompressedItemsIndexes; the default empty string raises no callback, so the empty array
        /// set in the constructor stays in use until a value is assigned.
        /// </summary>
        public static readonly DependencyProperty CompressedItemsOrderProperty = DependencyProperty.Register("CompressedItemsOrder", typeof(string), typeof(RadOrderedWrapPanel), new PropertyMetadata(string.Empty, new PropertyChangedCallback(RadOrderedWrapPanel.OnCompressedItemsOrderChanged)));

        /// <summary>
        /// Changing the threshold re-evaluates IsCompressed against the group variant last passed
        /// to SetVariant.
        /// </summary>
        public static readonly DependencyProperty CompressedThresholdProperty = DependencyProperty.Register("CompressedThreshold", typeof(CollapseThreshold), typeof(RadOrderedWrapPanel), new PropertyMetadata(CollapseThreshold.WhenGroupIsMedium, new PropertyChangedCallback(RadOrderedWrapPanel.OnCompressedThresholdChanged)));

        /// <summary>
        /// Set only from UpdateCompressedState through the private setter; a change invalidates
        /// measure, because the row count, the row gap and the item order all depend on it.
        /// </summary>
        public static readonly DependencyProperty IsCompressedProperty = DependencyProperty.Register("IsCompressed", typeof(bool), typeof(RadOrderedWrapPanel), new PropertyMetadata(false, new PropertyChangedCallback(RadOrderedWrapPanel.OnIsCompressedChanged)));

        /// <summary>
        /// Horizontal gap between neighbouring items of one row, used both when row widths are
        /// measured and when items are placed.
        /// </summary>
        public static readonly DependencyProperty ItemSpacingProperty = DependencyProperty.Register("ItemSpacing", typeof(double), typeof(RadOrderedWrapPanel), new PropertyMetadata(3.0));

        /// <summary>
        /// Identifies the RowSpacing attached dependency property. 
        /// </summary>
        public static readonly DependencyProperty RowSpacingProperty = DependencyPropertyExtensions.RegisterAttached
            ("RowSpacing", typeof(int), typeof(RadOrderedWrapPanel), new PropertyMetadata(DefaultRowSpacing));

        /// <summary>
        /// Holds the row (0, 1 or 2) chosen for a child by the last measure pass and read by
        /// ArrangeOverride, GetLineWidth and GetLineHeight; children that PanelItems never reaches
        /// keep whatever value they had.
        /// </summary>
        private static readonly DependencyProperty ItemLineIndexProperty = DependencyProperty.RegisterAttached("ItemLineIndex", typeof(int), typeof(RadOrderedWrapPanel), new PropertyMetadata(0));

        /// <summary>
        /// Last variant passed to SetVariant; before any call it holds default(RibbonGroupVariant).
        /// </summary>
        private RibbonGroupVariant groupVariant;

        /// <summary>
        /// Cached the first time the RowSpacing getter finds an ancestor ribbon view, and kept from
        /// then on.
        /// </summary>
        private RadRibbonView parentRibbonView;

        /// <summary>
        /// Child indexes in the order they are laid out while compressed; an empty array means the
        /// plain Children order is used.
        /// </summary>
        private int[] compressedItemsIndexes;

        /// <summary>
        /// Initializes a new instance of the <see cref="RadOrderedWrapPanel"/> class.
        /// </summary>
        public RadOrderedWrapPanel()
        {
            // Starts as an empty array, so the enumerator falls back to the Children order until
            // an order string is set.
            this.compressedItemsIndexes = new int[0];

            base.VerticalAlignment = VerticalAlignment.Center;
        }

        /// <summary>
        /// Gets or sets the threshold at which the panel will be compressed.
        /// </summary>
        /// <value>The compressed threshold.</value>
        [Category("Ribbon Resizing")]
        public CollapseThreshold CompressedThreshold
        {
            get
            {
                return (CollapseThreshold)base.GetValue(RadOrderedWrapPanel.CompressedThresholdProperty);
            }
            set
            {
                base.SetValue(RadOrderedWrapPanel.CompressedThresholdProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the specified order of collapsed items.
        /// </summary>
        /// <value>The collapsed items order.</value>
        [Category("Ribbon Resizing")]
        public string CompressedItemsOrder
        {
            get
            {
                return (string)base.GetValue(RadOrderedWrapPanel.CompressedItemsOrderProperty);
            }
            set
            {
                base.SetValue(RadOrderedWrapPanel.CompressedItemsOrderProperty, value);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is compressed.
        /// </summary>
        /// <value><c>true</c> if this instance is compressed; otherwise, <c>false</c>.</value>
        public bool IsCompressed
        {
            get
            {
                return (bool)base.GetValue(RadOrderedWrapPanel.IsCompressedProperty);
            }
            private set
            {
                base.SetValue(RadOrderedWrapPanel.IsCompressedProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the space between two adjacent items in a line.
        /// </summary>
        [Category("Layout")]
        public double ItemSpacing
        {
            get
            {
                return (double)base.GetValue(RadOrderedWrapPanel.ItemSpacingProperty);
            }
            set
            {
                base.SetValue(RadOrderedWrapPanel.ItemSpacingProperty, value);
            }
        }

        /// <summary>
        /// Reads the RowSpacing attached value from the nearest RadRibbonView ancestor, so one
        /// setting on the ribbon applies to all its panels. The ancestor lookup is repeated on
        /// every read until one is found; with no ancestor the gap is 7.
        /// </summary>
        private int RowSpacing
        {
            get
            {
                if (this.parentRibbonView == null)
                {
                    this.parentRibbonView = this.ParentOfType<RadRibbonView>();
                }

                if (this.parentRibbonView == null)
                {
                    return DefaultRowSpacing;
                }

                return RadOrderedWrapPanel.GetRowSpacing(this.parentRibbonView);
            }
        }

        /// <summary>
        /// Each read creates a fresh enumerator, which lets every foreach start from the first
        /// item; the returned object is also its own enumerator, so each value should be enumerated
        /// only once.
        /// </summary>
        private IEnumerable PanelItems
        {
            get
            {
                return new OrderedWrapPanelCollection(this);
            }
        }

        /// <summary>
        /// The setter invalidates measure only while compressed, because the order is ignored
        /// otherwise; turning compression on later triggers a measure through
        /// OnIsCompressedChanged.
        /// </summary>
        private int[] CompressedItemsIndexes
        {
            get
            {
                return this.compressedItemsIndexes;
            }
            set
            {
                this.compressedItemsIndexes = value;

                if (this.IsCompressed)
                {
                    this.InvalidateMeasure();
                }
            }
        }

        /// <summary>
        /// Gets the space between two lines of panel items.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns>The space between 2 lines of panel items.</returns>
        public static int GetRowSpacing(DependencyObject obj)
        {
            return (int)obj.GetValue(RowSpacingProperty);
        }

        /// <summary>
        /// Sets the space between the rows.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <param name="value">The value.</param>
        public static void SetRowSpacing(DependencyObject obj, int value)
        {
            obj.SetValue(RowSpacingProperty, value);
        }

        /// <summary>
        /// Sets the variant to the wrap panel.
        /// </summary>
        /// <param name="variant">The variant.</param>
        public void SetVariant(RibbonGroupVariant variant)
        {
            // The variant is stored before UpdateCompressedState runs, because that method reads
            // it.
            this.groupVariant = variant;

            this.UpdateCompressedState();
        }

        /// <summary>
        /// When implemented in a derived class, returns class-specific <see cref="T:System.Windows.Automation.Peers.AutomationPeer"/>
        /// subclass to return when <see cref="M:System.Windows.Automation.Peers.AutomationPeer.GetPattern(System.Windows.Automation.Peers.PatternInterface)"/>
        /// is invoked.
        /// </summary>
        /// <returns>
        /// The class-specific subclass that is used for the
        /// <see cref="T:System.Windows.Automation.Peers.AutomationPeer"/>.
        /// </returns>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new FrameworkElementAutomationPeer(this);
        }

        /// <summary>
        /// Arranges and sizes the content of a <see cref="T:System.Windows.Controls.Panel"/> element. 
        /// </summary>
        /// <param name="finalSize">The <see cref="T:System.Windows.Size"/> that this object should use to arrange
        /// itself and its children.</param>
        /// <returns>The <see cref="T:System.Windows.Size"/> that represents the arranged size of this
        /// <see cref="T:System.Windows.Controls.Panel"/> element and its child elements. </returns>
        protected override Size ArrangeOverride(Size finalSize)
        {
            double top = 0;

            // Compressed rows are stacked with no gap, which matches the measured height: there
            // the three row heights are summed without spacing.
            double rowSpacing = this.IsCompressed ? 0 : this.RowSpacing;
            int rows = this.IsCompressed ? 3 : 2;

            // Each row takes two passes over the items: first its tallest item sets the row
            // height, then its items are placed left to right at their desired sizes, each aligned
            // to the row's top.
            for (int i = 0; i < rows; i++)
            {
                double height = 0;

                foreach (UIElement element in this.PanelItems)
                {
                    if (GetLineIndex(element) == i)
                    {
                        height = Math.Max(height, element.DesiredSize.Height);
                    }
                }

                double left = 0;

                foreach (UIElement element in this.PanelItems)
                {
                    if (GetLineIndex(element) == i)
                    {
                        element.Arrange(new Rect(left, top, element.DesiredSize.Width, element.DesiredSize.Height));
                        left += element.DesiredSize.Width + this.ItemSpacing;
                    }
                }

                // For example, a first row of height 22 with a gap of 7 puts the second row at top
                // 29.
                top += height + rowSpacing;
            }

            // Returns the offered size unchanged, not the extent of the arranged rows.
            return finalSize;
        }

        /// <summary>
        /// Measures the child elements of a <see cref="T:System.Windows.Controls.Panel"/> in anticipation of arranging them during the
        /// <see cref="M:System.Windows.Controls.Panel.ArrangeOverride(System.Windows.Size)"/> pass.
        /// </summary>
        /// <param name="availableSize">An upper limit <see cref="T:System.Windows.Size"/> that should not be exceeded.</param>
        /// <returns>
        /// A <see cref="T:System.Windows.Size"/> value that represents the size required for this 
        /// <see cref="T:System.Windows.Controls.Panel"/> to position all its child content.
        /// </returns>
        protected override Size MeasureOverride(Size availableSize)
        {
            int itemsCount = 0;

            // Every child is measured, collapsed ones included, but only visible ones are counted;
            // that count bounds the candidate cut positions below.
            foreach (UIElement element in this.Children)
            {
                element.Measure(availableSize);

                if (element.Visibility != System.Windows.Visibility.Collapsed)
                {
                    itemsCount++;
                }
            }

            double newWidth = double.MaxValue;
            int minArrangementIndex = -1;

            // Tries every cut pair (i, j) with 0 <= i < j <= count - 2, so each of the three rows
            // gets at least one item, and keeps the pair whose widest row is smallest; on equal
            // widths the first pair tried wins because the comparison is strict.
            if (this.IsCompressed)
            {
                // With fewer than three visible items no pair is tried and the pair stays (0, 0):
                // item 0 goes on the first row and the rest go on the third.
                int[] indexes = new int[2];
                minArrangementIndex = 0;
                for (; minArrangementIndex < itemsCount - 2; minArrangementIndex++)
                {
                    int j = minArrangementIndex + 1;
                    while (j < itemsCount - 1)
                    {
                        this.UpdateItemsLineNumberCompressed(minArrangementIndex, j);

                        double width = Math.Max(Math.Max(this.GetLineWidth(0), this.GetLineWidth(1)), this.GetLineWidth(2));

                        if (width < newWidth)
                        {
                            newWidth = width;
                            indexes[0] = minArrangementIndex;
                            indexes[1] = j;
                        }

                        j++;
                    }
                }

                // The search leaves the row numbers of the last pair it tried, so the best pair is
                // applied again before sizes are read and before arrange uses them.
                this.UpdateItemsLineNumberCompressed(indexes[0], indexes[1]);

                double measureWidth = Math.Max(Math.Max(this.GetLineWidth(0), this.GetLineWidth(1)), this.GetLineWidth(2));
                double height = this.GetLineHeight(0) + this.GetLineHeight(1) + this.GetLineHeight(2);

                return new Size(measureWidth, height);
            }
            else
            {
                // Tries every cut i from 0 to count - 2, putting items 0..i on the first row and
                // the rest on the second. With widths 40, 30 and 50 and spacing 3, i = 0 gives
                // rows of 40 and 83 and i = 1 gives rows of 73 and 50, so i = 1 is kept and the
                // width is 73.
                for (int i = 0; i < itemsCount - 1; i++)
                {
                    this.UpdateItemsLineNumberNotCompressed(i);

                    double width = Math.Max(this.GetLineWidth(0), this.GetLineWidth(1));
                    if (width < newWidth)
                    {
                        newWidth = width;
                        minArrangementIndex = i;
                    }
                }

                // With one visible item or none the index stays -1, so every item goes on the
                // second row and the first row has zero width and height.
                this.UpdateItemsLineNumberNotCompressed(minArrangementIndex);

                // The row gap is added once, between the two rows.
                return new Size(Math.Max(this.GetLineWidth(0), this.GetLineWidth(1)), this.GetLineHeight(0) + this.GetLineHeight(1) + this.RowSpacing);
            }
        }

        private static void OnIsCompressedChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            RadOrderedWrapPanel panel = (RadOrderedWrapPanel)d;

            panel.InvalidateMeasure();
        }

        private static void OnCompressedThresholdChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            var panel = (RadOrderedWrapPanel)d;
            panel.UpdateCompressedState();
        }

        private static void OnCompressedItemsOrderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var panel = (RadOrderedWrapPanel)d;
            var converter = new CompressedItemsOrderTypeConverter();

            // The converter result replaces the whole order, and the setter then triggers a new
            // measure if the panel is compressed.
            panel.CompressedItemsIndexes = (int[])converter.ConvertFrom(panel.CompressedItemsOrder);
        }

        private static void SetLineIndex(UIElement element, int lineNumber)
        {
            element.SetValue(ItemLineIndexProperty, lineNumber);
        }

        private static int GetLineIndex(UIElement element)
        {
            return (int)element.GetValue(ItemLineIndexProperty);
        }

        /// <summary>
        /// Returns the tallest desired height among the items currently assigned to the row; an
        /// empty row gives 0.
        /// </summary>
        private double GetLineHeight(int lineNumber)
        {
            double height = 0;

            foreach (UIElement element in this.PanelItems)
            {
                if (GetLineIndex(element) == lineNumber)
                {
                    height = Math.Max(height, element.DesiredSize.Height);
                }
            }

            return height;
        }

        /// <summary>
        /// The medium threshold compresses for both Medium and Small variants, the small threshold
        /// only for Small; any other threshold value leaves the panel uncompressed.
        /// </summary>
        private void UpdateCompressedState()
        {
            var smallGroupVariant = this.groupVariant == RibbonGroupVariant.Small;
            var mediumGroupVariant = this.groupVariant == RibbonGroupVariant.Medium || smallGroupVariant;

            var compressWhenSmallGroups = this.CompressedThreshold == CollapseThreshold.WhenGroupIsSmall;
            var compressWhenMediumGroups = this.CompressedThreshold == CollapseThreshold.WhenGroupIsMedium;

            this.IsCompressed = (compressWhenMediumGroups && mediumGroupVariant == true) || (compressWhenSmallGroups && smallGroupVariant);
        }

        /// <summary>
        /// Sums the desired widths on the row and adds one ItemSpacing per gap, so three items of
        /// 20 with spacing 3 give 66; an empty row gives 0 rather than a negative spacing.
        /// </summary>
        private double GetLineWidth(int lineNumber)
        {
            double width = 0;

            int elementsOnLine = 0;

            foreach (UIElement element in this.PanelItems)
            {
                if (GetLineIndex(element) == lineNumber)
                {
                    width += element.DesiredSize.Width;
                    elementsOnLine++;
                }
            }

            if (elementsOnLine != 0)
            {
                width += this.ItemSpacing * (elementsOnLine - 1);
            }

            return width;
        }

        /// <summary>
        /// Counts positions in PanelItems order, so collapsed children are skipped and take no
        /// position.
        /// </summary>
        private void UpdateItemsLineNumberNotCompressed(int firstIndexOnSecondRow)
        {
            int index = 0;
            foreach (UIElement element in this.PanelItems)
            {
                SetLineIndex(element, index <= firstIndexOnSecondRow ? 0 : 1);

                index++;
            }
        }

        /// <summary>
        /// Positions up to line2MinIndex go to row 0, positions up to line3MinIndex go to row 1 and
        /// the rest go to row 2; with (1, 3) and six items the rows get positions 0-1, 2-3 and 4-5.
        /// </summary>
        private void UpdateItemsLineNumberCompressed(int line2MinIndex, int line3MinIndex)
        {
            int index = 0;
            foreach (UIElement element in this.PanelItems)
            {
                if (index <= line2MinIndex)
                {
                    SetLineIndex(element, 0);
                }
                else if (index <= line3MinIndex)
                {
                    SetLineIndex(element, 1);
                }
                else
                {
                    SetLineIndex(element, 2);
                }

                index++;
            }
        }

        /// <summary>
        /// Enumerates the visible children in layout order, acting as both the enumerable and its
        /// single-use enumerator.
        /// </summary>
        private class OrderedWrapPanelCollection : IEnumerator, IEnumerable
        {
            private UIElement currentElement;

            /// <summary>
            /// Position in the source sequence; -1 before the first MoveNext.
            /// </summary>
            private int currentIndex = -1;

            private RadOrderedWrapPanel panel;

            public OrderedWrapPanelCollection(RadOrderedWrapPanel panel)
            {
                this.panel = panel;
            }

            public object Current
            {
                get
                {
                    return this.currentElement;
                }
            }

            public IEnumerator GetEnumerator()
            {
                return this;
            }

            /// <summary>
            /// Walks the compressed order array when the panel is compressed and the array is
            /// non-empty, otherwise walks Children, and loops past collapsed children.
            /// </summary>
            public bool MoveNext()
            {
                UIElement child;

                do
                {
                    this.currentIndex++;
                    child = null;

                    if (this.panel.IsCompressed && this.panel.CompressedItemsIndexes != null && this.panel.CompressedItemsIndexes.Length > 0)
                    {
                        if (this.currentIndex >= 0 && this.currentIndex < this.panel.CompressedItemsIndexes.Length)
                        {
                            // An entry outside the Children range leaves child null, which ends
                            // the enumeration at that entry rather than skipping it.
                            if (this.panel.CompressedItemsIndexes[this.currentIndex] >= 0 && this.panel.CompressedItemsIndexes[this.currentIndex] < this.panel.Children.Count)
                            {
                                child = this.panel.Children[this.panel.CompressedItemsIndexes[this.currentIndex]];
                            }
                        }
                    }
                    else
                    {
                        if (this.currentIndex >= 0 && this.currentIndex < this.panel.Children.Count)
                        {
                            child = this.panel.Children[this.currentIndex];
                        }
                    }

                    // Running past the end of the source sequence also ends here; Current keeps
                    // the last element returned.
                    if (child == null)
                    {
                        return false;
                    }
                }
                while (child.Visibility == Visibility.Collapsed);

                this.currentElement = child;
                return true;
            }

            /// <summary>
            /// Rewinds so the next MoveNext starts again from the first item.
            /// </summary>
            public void Reset()
            {
                this.currentIndex = -1;
            }
        }
    }
}
