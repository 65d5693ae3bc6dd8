/*
 * Builds the visual pieces of the data bars: a generic items control, a stacked-bar segment and a
 * brush collection. The items control puts one element per source item directly onto its only
 * panel. It rebuilds every container when ItemsSource is replaced or its collection raises a
 * change, then calls OnItemsChanged so a subclass can set up the new children. On a Grid panel
 * each item's absolute numeric value becomes its star column width. The segment draws its own bar
 * when it has no template.
 */
namespace Telerik.Windows.Controls.DataBars
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    /// <summary>
    /// A light items control: one <typeparamref name="TItem"/> per source item, with the item as
    /// its DataContext, hosted straight on a <typeparamref name="TPanel"/>. On a Grid host each
    /// item takes a star column sized by its numeric value.
    /// </summary>
    public abstract class FastItemsControl<TItem, TPanel> : Control
        where TItem : FrameworkElement, new()
        where TPanel : Panel, new()
    {
        /// <summary>
        /// The change callback moves the collection subscription and rebuilds the items.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(FastItemsControl<TItem, TPanel>), new PropertyMetadata(null, OnItemsSourceChanged));

        /// <summary>
        /// Created once per control and never replaced. It is the control's only visual child.
        /// </summary>
        private readonly TPanel panel = new TPanel();

        protected FastItemsControl()
        {
            // The panel is added as a visual child directly, with no template.
            this.AddVisualChild(this.panel);
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)this.GetValue(ItemsSourceProperty); }
            set { this.SetValue(ItemsSourceProperty, value); }
        }

        protected UIElementCollection Children
        {
            get { return this.panel.Children; }
        }

        /// <summary>
        /// Must agree with GetVisualChild; only index 0 (the panel) exists.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            if (index != 0)
            {
                throw new ArgumentOutOfRangeException("index");
            }

            return this.panel;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            // The control is exactly as large as its panel wants to be.
            this.panel.Measure(constraint);
            return this.panel.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            this.panel.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }

        /// <summary>
        /// Called after the items were rebuilt.
        /// </summary>
        protected virtual void OnItemsChanged()
        {
        }

        private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (FastItemsControl<TItem, TPanel>)d;
            var oldSource = e.OldValue as INotifyCollectionChanged;
            if (oldSource != null)
            {
                // Unsubscribing the old collection stops its later changes from rebuilding this
                // control.
                oldSource.CollectionChanged -= control.OnSourceCollectionChanged;
            }

            var newSource = e.NewValue as INotifyCollectionChanged;
            if (newSource != null)
            {
                newSource.CollectionChanged += control.OnSourceCollectionChanged;
            }

            // A source that raises no change events is still shown once here, but later edits to
            // it are not seen.
            control.Rebuild();
        }

        private void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Every kind of change (add, remove, move, reset) leads to a full rebuild, not an
            // update in place.
            this.Rebuild();
        }

        private void Rebuild()
        {
            // Columns are cleared along with the children, so indexes restart at 0 and match the
            // new items.
            this.panel.Children.Clear();
            Grid grid = this.panel as Grid;
            if (grid != null)
            {
                grid.ColumnDefinitions.Clear();
            }

            if (this.ItemsSource != null)
            {
                foreach (object item in this.ItemsSource)
                {
                    TItem container = new TItem { DataContext = item };
                    if (grid != null)
                    {
                        // Items that are not numbers, and all strings, get a weight of 1.
                        double value = 1;
                        if (item is IConvertible && !(item is string))
                        {
                            // The weight is the absolute value, so negative items still take
                            // space. For the source [3, -1, "x"] the columns are 3*, 1* and 1*,
                            // which is 60%, 20% and 20% of the width. An item of 0 gets a 0*
                            // column and no width.
                            value = Math.Abs(Convert.ToDouble(item, CultureInfo.InvariantCulture));
                        }

                        // The column index is read before the column is added, so the item goes
                        // into the column added next.
                        Grid.SetColumn(container, grid.ColumnDefinitions.Count);
                        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(value, GridUnitType.Star) });
                    }

                    this.panel.Children.Add(container);
                }
            }

            // Runs after every rebuild, including one that leaves no children because the source
            // is null.
            this.OnItemsChanged();
        }
    }

    /// <summary>
    /// One segment of a stacked bar; its value is its DataContext.
    /// </summary>
    public class StackedBarItem : Control
    {
        /// <summary>
        /// The bar properties are marked AffectsRender, so changing any of them redraws the segment
        /// through OnRender.
        /// </summary>
        public static readonly DependencyProperty BarHeightPercentProperty = DependencyProperty.Register("BarHeightPercent", typeof(double), typeof(StackedBarItem), new FrameworkPropertyMetadata(1d, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty BarBrushProperty = DependencyProperty.Register("BarBrush", typeof(Brush), typeof(StackedBarItem), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty BarBorderBrushProperty = DependencyProperty.Register("BarBorderBrush", typeof(Brush), typeof(StackedBarItem), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty BarBorderThicknessProperty = DependencyProperty.Register("BarBorderThickness", typeof(double), typeof(StackedBarItem), new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// Not AffectsRender; the callback sets the ToolTip instead.
        /// </summary>
        public static readonly DependencyProperty ShowToolTipProperty = DependencyProperty.Register("ShowToolTip", typeof(bool), typeof(StackedBarItem), new PropertyMetadata(false, OnShowToolTipChanged));
        /// <summary>
        /// The callback copies this value into the element's own Style.
        /// </summary>
        public static readonly DependencyProperty BarStyleProperty = DependencyProperty.Register("BarStyle", typeof(Style), typeof(StackedBarItem), new PropertyMetadata(null, OnBarStyleChanged));

        public double BarHeightPercent
        {
            get { return (double)this.GetValue(BarHeightPercentProperty); }
            set { this.SetValue(BarHeightPercentProperty, value); }
        }

        public Brush BarBrush
        {
            get { return (Brush)this.GetValue(BarBrushProperty); }
            set { this.SetValue(BarBrushProperty, value); }
        }

        public Brush BarBorderBrush
        {
            get { return (Brush)this.GetValue(BarBorderBrushProperty); }
            set { this.SetValue(BarBorderBrushProperty, value); }
        }

        public double BarBorderThickness
        {
            get { return (double)this.GetValue(BarBorderThicknessProperty); }
            set { this.SetValue(BarBorderThicknessProperty, value); }
        }

        public bool ShowToolTip
        {
            get { return (bool)this.GetValue(ShowToolTipProperty); }
            set { this.SetValue(ShowToolTipProperty, value); }
        }

        public Style BarStyle
        {
            get { return (Style)this.GetValue(BarStyleProperty); }
            set { this.SetValue(BarStyleProperty, value); }
        }

        /// <summary>
        /// Without a template the segment draws itself: a bar of BarHeightPercent of the height,
        /// centred vertically.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            // With a template the template draws the bar; the code below only runs without one.
            if (this.Template != null)
            {
                return;
            }

            // BarHeightPercent is clamped to the range 0 to 1. With a height of 20 and a value of
            // 0.6 the bar is 12 high, and its top is at (20 − 12) / 2 = 4. A value of 1.5 fills
            // the whole height.
            double height = this.RenderSize.Height * Math.Max(0, Math.Min(1, this.BarHeightPercent));
            double top = (this.RenderSize.Height - height) / 2;
            // No border is drawn unless there is a brush and a positive thickness.
            Pen pen = this.BarBorderBrush != null && this.BarBorderThickness > 0 ? new Pen(this.BarBorderBrush, this.BarBorderThickness) : null;
            drawingContext.DrawRectangle(this.BarBrush, pen, new Rect(0, top, this.RenderSize.Width, height));
        }

        private static void OnShowToolTipChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var item = (StackedBarItem)d;
            // The tooltip gets the DataContext, the segment's value, at the moment the flag turns
            // on. Turning the flag off clears it.
            item.ToolTip = (bool)e.NewValue ? item.DataContext : null;
        }

        private static void OnBarStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var item = (StackedBarItem)d;
            // A null BarStyle also clears Style.
            item.Style = e.NewValue as Style;
        }
    }

    /// <summary>
    /// Brushes handed out by index to the segments.
    /// </summary>
    public class BrushCollection : ObservableCollection<Brush>
    {
    }
}
