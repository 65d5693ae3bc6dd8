using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Media;
using Telerik.Windows.Automation.Peers;
using Telerik.Windows.Controls.Legend;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// RadLegend is a UI control for displaying a collection of legend markers and legend labels.
    /// </summary>
    [TelerikToolboxCategory("Visualization")]
    public class RadLegend : Control
    {
        /// <summary>
        /// Identifies the <see cref="ItemsPanel"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ItemsPanelProperty =
            DependencyProperty.Register(
                "ItemsPanel",
                typeof(ItemsPanelTemplate),
                typeof(RadLegend),
                new PropertyMetadata());

        /// <summary>
        /// Identifies the <see cref="ItemTemplate"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ItemTemplateProperty =
            DependencyProperty.Register(
                "ItemTemplate",
                typeof(DataTemplate),
                typeof(RadLegend),
                new PropertyMetadata());
        /// <summary>
        /// Identifies the <see cref="Items"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ItemsProperty =
            DependencyProperty.Register(
                "Items",
                typeof(LegendItemCollection),
                typeof(RadLegend),
                new PropertyMetadata(ItemsChanged));

        /// <summary>
        /// Identifies the <see cref="DefaultMarkerGeometry"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty DefaultMarkerGeometryProperty =
            DependencyProperty.Register(
                "DefaultMarkerGeometry",
                typeof(Geometry),
                typeof(RadLegend),
                new PropertyMetadata());

        /// <summary>
        /// Identifies the <see cref="HoverMode"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty HoverModeProperty =
            DependencyProperty.Register(
                "HoverMode",
                typeof(LegendHoverMode),
                typeof(RadLegend),
                new PropertyMetadata());

        /// <summary>
        /// Initializes static members of the RadLegend class.
        /// </summary>
        static RadLegend()
        {
            // Makes the theme style, and with it the template, be looked up by the RadLegend type
            // rather than Control.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(RadLegend), new FrameworkPropertyMetadata(typeof(RadLegend)));
        }

        /// <summary>
        /// Gets or sets the items panel that will be used for the legend presenter to display data.
        /// </summary>
        [System.ComponentModel.Description("Represents the items panel that will be used for the legend presenter to display data.")]
        public ItemsPanelTemplate ItemsPanel
        {
            get
            {
                return (ItemsPanelTemplate)this.GetValue(ItemsPanelProperty);
            }
            set
            {
                this.SetValue(ItemsPanelProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the DataTemplate used to display each legend item.
        /// </summary>
        [System.ComponentModel.Description("Gets or sets the DataTemplate used to display each legend item.")]
        public DataTemplate ItemTemplate
        {
            get
            {
                return (DataTemplate)this.GetValue(ItemTemplateProperty);
            }
            set
            {
                this.SetValue(ItemTemplateProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the legend items that will be displayed.
        /// </summary>
        [System.ComponentModel.Description("Gets or sets the legend items that will be displayed.")]
        public LegendItemCollection Items
        {
            get
            {
                return (LegendItemCollection)this.GetValue(ItemsProperty);
            }
            set
            {
                this.SetValue(ItemsProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the default Geometry for the markers.
        /// </summary>
        [System.ComponentModel.Description("Gets or sets the default Geometry for the markers.")]
        public Geometry DefaultMarkerGeometry
        {
            get
            {
                return (Geometry)this.GetValue(DefaultMarkerGeometryProperty);
            }
            set
            {
                this.SetValue(DefaultMarkerGeometryProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the hover mode.
        /// </summary>
        [System.ComponentModel.Description("Gets or sets the hover mode.")]
        public LegendHoverMode HoverMode
        {
            get
            {
                return (LegendHoverMode)this.GetValue(HoverModeProperty);
            }
            set
            {
                this.SetValue(HoverModeProperty, value);
            }
        }

        /// <summary>
        /// When overridden in a derived class, returns class-specific 
        /// <see cref="T:System.Windows.Automation.Peers.AutomationPeer"/> subclass to represent the object.
        /// </summary>
        /// <returns>
        /// The class-specific subclass of <see cref="T:System.Windows.Automation.Peers.AutomationPeer"/>.
        /// </returns>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new RadLegendAutomationPeer(this);
        }

        /// <summary>
        /// When overridden in a derived class, measures the size in layout required
        /// for child elements and determines a size for the <see cref="T:System.Windows.FrameworkElement"/>-derived
        /// class.
        /// </summary>
        /// <param name="availableSize">The available size that parent elements can give to child elements.</param>
        /// <returns>
        /// The size that is required for the control to lay out its own content
        /// (but might not be the final size that the control will be assigned to use
        /// from the layout system). The implementation of <see cref="M:System.Windows.FrameworkElement.MeasureOverride(System.Windows.Size)"/>
        /// for <see cref="RadLegend"/> uses measurement logic that is 
        /// particular to <see cref="RadLegend"/>.
        /// </returns>
        /// <remarks>
        /// For best performance, do not call <see cref="M:System.Windows.UIElement.Measure(System.Windows.Size)"/> on any child element from within
        /// <see cref="M:System.Windows.FrameworkElement.MeasureOverride(System.Windows.Size)"/>. If you need to obtain <see cref="T:System.Windows.UIElement"/> measurements
        /// in order to calculate <see cref="RadLegend"/>'s size, place child elements
        /// in a <see cref="T:System.Windows.Controls.Grid"/> and call its <see cref="M:System.Windows.Controls.Grid.Measure(System.Windows.Size)"/> method,
        /// which returns the measurements in <see cref="P:System.Windows.Controls.Grid.DesiredSize" />.
        /// </remarks>
        protected override Size MeasureOverride(Size availableSize)
        {
            base.MeasureOverride(Size.Empty);

            // The result of the Size.Empty pass is discarded; the returned size always comes from
            // the pass with the real available size.
            return base.MeasureOverride(availableSize);
        }

        /// <summary>
        /// Moves the hover and collection subscriptions from the old collection to the new one when
        /// Items is reassigned or cleared.
        /// </summary>
        private static void ItemsChanged(DependencyObject target, DependencyPropertyChangedEventArgs args)
        {
            RadLegend legend = (RadLegend)target;
            legend.OnItemsChanged(args.OldValue as LegendItemCollection, args.NewValue as LegendItemCollection);
        }

        /// <summary>
        /// Highlighted only in HighlightItem mode for the hovered item, Faded only in
        /// FadeOtherItems mode for the items not hovered, Normal otherwise, including when nothing
        /// is hovered. Example, items A, B, C with B hovered: FadeOtherItems gives Faded, Normal,
        /// Faded; HighlightItem gives Normal, Highlighted, Normal.
        /// </summary>
        private static string GetVisualStateName(LegendItem item, bool isAtLeastOneItemHovered, LegendHoverMode hoverMode)
        {
            const string HighlightedStateName = "Highlighted";
            const string FadedStateName = "Faded";
            const string NormalStateName = "Normal";

            if (hoverMode == LegendHoverMode.HighlightItem && item.IsHovered && isAtLeastOneItemHovered)
            {
                return HighlightedStateName;
            }
            else if (hoverMode == LegendHoverMode.FadeOtherItems && !item.IsHovered && isAtLeastOneItemHovered)
            {
                return FadedStateName;
            }

            return NormalStateName;
        }

        private void OnItemsChanged(LegendItemCollection oldItems, LegendItemCollection newItems)
        {
            // Detaching first means a replaced collection no longer drives this legend's states;
            // null on either side is allowed.
            if (oldItems != null)
            {
                oldItems.CollectionChanged -= this.Items_CollectionChanged;
                oldItems.ItemChanged -= this.Items_ItemChanged;
            }

            if (newItems != null)
            {
                newItems.CollectionChanged += this.Items_CollectionChanged;
                newItems.ItemChanged += this.Items_ItemChanged;
            }
        }

        private void Items_ItemChanged(object sender, LegendItemChangedEventArgs e)
        {
            // Only hover changes matter. Assigning VisualState also raises ItemChanged, and this
            // filter keeps that from starting another update.
            if (e.PropertyName == LegendItem.IsHoveredPropertyName)
            {
                this.UpdateItemsVisualStates();
            }
        }

        /// <summary>
        /// Adding, removing or resetting can change whether any item is hovered, so every state is
        /// recomputed.
        /// </summary>
        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.UpdateItemsVisualStates();
        }

        private void UpdateItemsVisualStates()
        {
            // Every item's state depends on whether any item is hovered, so this is settled before
            // the loop. An empty collection yields false and the loop does nothing.
            bool isAtLeastOneItemHovered = this.Items.Any(nfo => nfo.IsHovered);
            // HoverMode is read once so all items in one pass use the same mode.
            LegendHoverMode mode = this.HoverMode;
            foreach (LegendItem item in this.Items)
            {
                item.VisualState = GetVisualStateName(item, isAtLeastOneItemHovered, mode);
            }
        }
    }
}
