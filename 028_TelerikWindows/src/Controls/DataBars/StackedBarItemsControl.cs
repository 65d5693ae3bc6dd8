/*
 * Spreads the control's bar settings onto each StackedBarItem child, one child per index. Height
 * percent, border thickness, tooltip visibility and style reach the children through bindings
 * whose source is this control, so later changes to those values flow through without more code.
 * Brushes are different: they are copied onto each child, chosen by cycling through BarBrushes and
 * BarBorderBrushes by child index. Copied brushes do not follow later changes. So the control
 * listens both for the brush properties being replaced and for edits inside the current
 * collections, and recopies every child's brush in either case.
 */
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Data;

using Telerik.Windows.Controls.Sparklines;
using System.Windows.Threading;

namespace Telerik.Windows.Controls.DataBars
{
    public class StackedBarItemsControl : FastItemsControl<StackedBarItem, Grid>
    {
        /// <summary>
        /// These four properties are registered without a change callback, so children pick them up
        /// only through the bindings set in OnItemsChanged.
        /// </summary>
        public static readonly DependencyProperty BarHeightPercentProperty = DependencyProperty.Register("BarHeightPercent", typeof(double), typeof(StackedBarItemsControl), new PropertyMetadata());
        /// <summary>
        /// BarBrushes and BarBorderBrushes have change callbacks because their values are copied
        /// onto the children rather than bound.
        /// </summary>
        public static readonly DependencyProperty BarBrushesProperty = DependencyProperty.Register("BarBrushes",
            typeof(BrushCollection),
            typeof(StackedBarItemsControl),
            new PropertyMetadata(StackedBarItemsControl.BarBrushesPropertyChanged));
        public static readonly DependencyProperty BarBorderBrushesProperty = DependencyProperty.Register("BarBorderBrushes",
            typeof(BrushCollection),
            typeof(StackedBarItemsControl),
            new PropertyMetadata(StackedBarItemsControl.BarBorderBrushesPropertyChanged));
        public static readonly DependencyProperty BarBorderThicknessProperty = DependencyProperty.Register("BarBorderThickness", typeof(double), typeof(StackedBarItemsControl), new PropertyMetadata());
        public static readonly DependencyProperty BarStyleProperty = DependencyProperty.Register("BarStyle", typeof(Style), typeof(StackedBarItemsControl), new PropertyMetadata());
        public static readonly DependencyProperty ShowToolTipsProperty = DependencyProperty.Register("ShowToolTips", typeof(bool), typeof(StackedBarItemsControl), new PropertyMetadata());

        /// <summary>
        /// These are the binding paths used in OnItemsChanged. Each must match the name registered
        /// for the matching dependency property above, or the binding finds no property on this
        /// control.
        /// </summary>
        private const string BarHeightPercentPropertyName = "BarHeightPercent";
        private const string BarBorderThicknessPropertyName = "BarBorderThickness";
        private const string ShowToolTipsPropertyName = "ShowToolTips";
        private const string BarStylePropertyName = "BarStyle";

        /// <summary>
        /// Gets or sets the height percent of the bars.
        /// </summary>
        public double BarHeightPercent
        {
            get
            {
                return (double)this.GetValue(StackedBarItemsControl.BarHeightPercentProperty);
            }
            set
            {
                this.SetValue(StackedBarItemsControl.BarHeightPercentProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the brushes of the bars.
        /// </summary>
        public BrushCollection BarBrushes
        {
            get
            {
                return (BrushCollection)this.GetValue(StackedBarItemsControl.BarBrushesProperty);
            }
            set
            {
                this.SetValue(StackedBarItemsControl.BarBrushesProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the brushes of the bars' borders.
        /// </summary>
        public BrushCollection BarBorderBrushes
        {
            get
            {
                return (BrushCollection)this.GetValue(StackedBarItemsControl.BarBorderBrushesProperty);
            }
            set
            {
                this.SetValue(StackedBarItemsControl.BarBorderBrushesProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the border thickness of the bars.
        /// </summary>
        public double BarBorderThickness
        {
            get
            {
                return (double)this.GetValue(StackedBarItemsControl.BarBorderThicknessProperty);
            }
            set
            {
                this.SetValue(StackedBarItemsControl.BarBorderThicknessProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the style of the bars.
        /// </summary>
        public Style BarStyle
        {
            get
            {
                return (Style)this.GetValue(StackedBarItemsControl.BarStyleProperty);
            }
            set
            {
                this.SetValue(StackedBarItemsControl.BarStyleProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets whether tooltips should be shown.
        /// </summary>
        public bool ShowToolTips
        {
            get
            {
                return (bool)this.GetValue(StackedBarItemsControl.ShowToolTipsProperty);
            }
            set
            {
                this.SetValue(StackedBarItemsControl.ShowToolTipsProperty, value);
            }
        }

        /// <summary>
        /// Visits every child by position. Children that are not StackedBarItem are skipped but
        /// still use up an index, so brush cycling follows position in Children rather than the
        /// count of bar items.
        /// </summary>
        protected override void OnItemsChanged()
        {
            for (int i = 0; i < this.Children.Count; i++)
            {
                StackedBarItem item = this.Children[i] as StackedBarItem;
                if (item != null)
                {
                    // Setting Source to this control makes the item track BarHeightPercent from
                    // now on, not just copy its current value.
                    item.SetBinding(StackedBarItem.BarHeightPercentProperty, new Binding(StackedBarItemsControl.BarHeightPercentPropertyName) { Source = this });
                    // Brushes are assigned here rather than bound, and UpdateBarBrushes and
                    // UpdateBarBorderBrushes keep them current afterwards.
                    item.BarBrush = this.GetCorrespondingBrush(i);
                    item.BarBorderBrush = this.GetCorrespondingBorderBrush(i);
                    item.SetBinding(StackedBarItem.BarBorderThicknessProperty, new Binding(StackedBarItemsControl.BarBorderThicknessPropertyName) { Source = this });
                    item.SetBinding(StackedBarItem.ShowToolTipProperty, new Binding(StackedBarItemsControl.ShowToolTipsPropertyName) { Source = this });
                    item.SetBinding(StackedBarItem.BarStyleProperty, new Binding(StackedBarItemsControl.BarStylePropertyName) { Source = this });
                }
            }
        }

        private static void BarBrushesPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            (sender as StackedBarItemsControl).OnBarBrushesPropertyChanged(e);
        }

        private static void BarBorderBrushesPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            (sender as StackedBarItemsControl).OnBarBorderBrushesPropertyChanged(e);
        }

        /// <summary>
        /// Moves the collection-changed subscription from the old collection to the new one, so
        /// edits to a replaced collection no longer recolour these bars, then recolours every child
        /// at once. Null is accepted on either side, and a null new value leaves every bar brush
        /// null.
        /// </summary>
        private void OnBarBrushesPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            BrushCollection oldColl = e.OldValue as BrushCollection;
            if (oldColl != null)
            {
                oldColl.CollectionChanged -= this.BarBrushesCollectionChanged;
            }

            BrushCollection newColl = e.NewValue as BrushCollection;
            if (newColl != null)
            {
                newColl.CollectionChanged += this.BarBrushesCollectionChanged;
            }

            this.UpdateBarBrushes();
        }

        /// <summary>
        /// Follows the same pattern as OnBarBrushesPropertyChanged, but for the border brushes and
        /// their own handler.
        /// </summary>
        private void OnBarBorderBrushesPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            BrushCollection oldColl = e.OldValue as BrushCollection;
            if (oldColl != null)
            {
                oldColl.CollectionChanged -= this.BarBorderBrushesCollectionChanged;
            }

            BrushCollection newColl = e.NewValue as BrushCollection;
            if (newColl != null)
            {
                newColl.CollectionChanged += this.BarBorderBrushesCollectionChanged;
            }

            this.UpdateBarBorderBrushes();
        }

        /// <summary>
        /// Any add, remove, replace or reset in the current collection recolours all children,
        /// whichever entries changed.
        /// </summary>
        private void BarBrushesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.UpdateBarBrushes();
        }

        private void BarBorderBrushesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.UpdateBarBorderBrushes();
        }

        /// <summary>
        /// Reassigns only the fill brush of each StackedBarItem child and leaves the bound values
        /// alone.
        /// </summary>
        private void UpdateBarBrushes()
        {
            for (int i = 0; i < this.Children.Count; i++)
            {
                StackedBarItem item = this.Children[i] as StackedBarItem;
                if (item != null)
                {
                    item.BarBrush = this.GetCorrespondingBrush(i);
                }
            }
        }

        private void UpdateBarBorderBrushes()
        {
            for (int i = 0; i < this.Children.Count; i++)
            {
                StackedBarItem item = this.Children[i] as StackedBarItem;
                if (item != null)
                {
                    item.BarBorderBrush = this.GetCorrespondingBorderBrush(i);
                }
            }
        }

        /// <summary>
        /// Returns null when there are no brushes, and otherwise wraps the index around the
        /// collection. With three brushes, item 4 gives 4 % 3 = 1, the second brush, so items 0, 3
        /// and 6 share the first.
        /// </summary>
        private Brush GetCorrespondingBrush(int itemIndex)
        {
            if (this.BarBrushes == null || this.BarBrushes.Count == 0)
            {
                return null;
            }

            return this.BarBrushes[itemIndex % this.BarBrushes.Count];
        }

        /// <summary>
        /// Applies the same null and wrap-around rules to BarBorderBrushes.
        /// </summary>
        private Brush GetCorrespondingBorderBrush(int itemIndex)
        {
            if (this.BarBorderBrushes == null || this.BarBorderBrushes.Count == 0)
            {
                return null;
            }

            return this.BarBorderBrushes[itemIndex % this.BarBorderBrushes.Count];
        }
    }
}
