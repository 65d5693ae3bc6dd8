/*
 * A base for ribbon panels that provides an ItemSpacing property, default 3, whose change
 * re-measures the panel, and an AvailableWidth taken from the nearest RibbonScrollViewer ancestor.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.Controls.RibbonView.Primitives
{
    public class RibbonPanelBase : Panel
    {
        public static readonly DependencyProperty ItemSpacingProperty =
            DependencyProperty.Register("ItemSpacing", typeof (double), typeof (RibbonPanelBase),
                                        new PropertyMetadata(3d, OnItemSpacingChanged));

        private RibbonScrollViewer parentScrollViewer;

        [Category("Layout")]
        public double ItemSpacing
        {
            get { return (double) this.GetValue(ItemSpacingProperty); }
            set { this.SetValue(ItemSpacingProperty, value); }
        }

        internal double AvailableWidth
        {
            get
            {
                // The ancestor is cached once found; until then, each read searches again.
                if (this.parentScrollViewer == null)
                {
                    this.parentScrollViewer = this.ParentOfType<RibbonScrollViewer>();
                }

                if (this.parentScrollViewer != null)
                {
                    return this.parentScrollViewer.AvailableWidth;
                }

                // Without a scroll viewer ancestor the width is 0, which RibbonGroupsPanel treats
                // as no limit and RibbonTabStripPanel uses as its measure width.
                return 0d;
            }
        }

        private static void OnItemSpacingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((RibbonPanelBase) d).InvalidateMeasure();
        }
    }
}
