/*
 * Builds the tree map's visual tree from nested RadTreeMapItem containers. A RadTreeMapBase
 * creates a root item that shows its data view; every item then makes RadTreeMapItem containers
 * for its children and passes down the owner, the template selector, the child nodes and the
 * tooltip, then asks the owner to apply eligible mappings. Each item's TreeMapPanel reads every
 * child's Value from its TreeMapData DataContext and asks the owner for that item's layout
 * strategy. SetMappings and SynchronizeLayoutStrategies replace the owner's lists, then refresh
 * the items or panel that are already built.
 */
namespace Telerik.Windows.Controls.TreeMap
{
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// One rectangle of a tree map: its header shows its node, and its children are laid out
    /// inside it by the layout strategy chosen for it.
    /// </summary>
    public class RadTreeMapItem : HeaderedItemsControl
    {
        static RadTreeMapItem()
        {
            // Points the default style key at this type, so the theme's style for RadTreeMapItem
            // applies instead of the HeaderedItemsControl style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadTreeMapItem), new FrameworkPropertyMetadata(typeof(RadTreeMapItem)));
        }

        /// <summary>
        /// Gets the tree map this item belongs to.
        /// </summary>
        public RadTreeMapBase Owner { get; internal set; }

        protected override DependencyObject GetContainerForItemOverride()
        {
            // Every generated child container is again a RadTreeMapItem, so the same preparation
            // repeats at each depth of the tree.
            return new RadTreeMapItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            // An item that is already a RadTreeMapItem is shown as it is, without a new wrapper.
            return item is RadTreeMapItem;
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            RadTreeMapItem child = element as RadTreeMapItem;
            // Elements that are not RadTreeMapItem get only the base preparation.
            if (child == null)
            {
                return;
            }

            // The owner is handed down one level at a time; without it, nested items would get no
            // mappings and no layout strategy.
            child.Owner = this.Owner;
            // A child's own template or selector takes priority; it inherits the parent's selector
            // only when both are unset.
            if (child.ItemTemplate == null && child.ItemTemplateSelector == null)
            {
                child.ItemTemplateSelector = this.ItemTemplateSelector;
            }

            TreeMapData data = item as TreeMapData;
            if (data != null)
            {
                // An explicitly set ItemsSource is never replaced, and leaf nodes get no source.
                if (child.ItemsSource == null && data.HasChildren)
                {
                    child.ItemsSource = data.Children;
                }

                if (data.ToolTip != null)
                {
                    // With no template the raw tooltip value is used; with a template it is
                    // wrapped in a ContentControl so the template renders it.
                    child.ToolTip = data.ToolTipTemplate == null ? data.ToolTip : new ContentControl { Content = data.ToolTip, ContentTemplate = data.ToolTipTemplate };
                }
            }

            if (this.Owner != null)
            {
                // Mappings run last, so they see the child with its owner, selector and children
                // already set.
                this.Owner.ApplyMappings(child);
            }
        }
    }
}

namespace Telerik.Windows.Controls.TreeMap.Primitives
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// The items panel of a tree map item: its children get areas in proportion to their values,
    /// as the item's layout strategy cuts them.
    /// </summary>
    public class TreeMapPanel : Panel
    {
        /// <summary>
        /// One shared instance serves every panel that finds no strategy.
        /// </summary>
        private static readonly LayoutStrategyBase DefaultStrategy = new SquarifiedStrategy();

        protected override Size MeasureOverride(Size availableSize)
        {
            // An infinite size (for example inside a ScrollViewer) becomes 0, so the layout always
            // gets a finite rectangle; that clamped size is also the size this panel asks for.
            Size size = new Size(double.IsInfinity(availableSize.Width) ? 0 : availableSize.Width, double.IsInfinity(availableSize.Height) ? 0 : availableSize.Height);
            // The rectangles are used in the same order as InternalChildren, one per child value.
            IList<Rect> rects = this.Layout(size);
            for (int i = 0; i < this.InternalChildren.Count; i++)
            {
                this.InternalChildren[i].Measure(rects[i].Size);
            }

            return size;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // The layout is worked out again at the final size, and each child is placed in its
            // own rectangle.
            IList<Rect> rects = this.Layout(finalSize);
            for (int i = 0; i < this.InternalChildren.Count; i++)
            {
                this.InternalChildren[i].Arrange(rects[i]);
            }

            return finalSize;
        }

        private IList<Rect> Layout(Size size)
        {
            // A child whose DataContext is not a TreeMapData counts as value 0.
            var values = this.InternalChildren.Cast<UIElement>().Select(child =>
            {
                var element = child as FrameworkElement;
                var data = element == null ? null : element.DataContext as TreeMapData;
                return data == null ? 0 : data.Value;
            }).ToList();

            // The strategy is looked up for the RadTreeMapItem that hosts this panel, so each
            // level can use a different cut.
            RadTreeMapItem owner = ItemsControl.GetItemsOwner(this) as RadTreeMapItem;
            LayoutStrategyBase strategy = owner != null && owner.Owner != null ? owner.Owner.GetLayoutStrategy(owner) : null;
            return (strategy ?? DefaultStrategy).Layout(values, new Rect(size));
        }
    }
}

namespace Telerik.Windows.Controls
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using Telerik.Windows.Controls.TreeMap;
    using Telerik.Windows.Data;

    /// <summary>
    /// Base of the tree map controls: it shows its data view as the children of a root
    /// <see cref="RadTreeMapItem"/>, applies the mappings its selector finds eligible to each
    /// item, and chooses each item's layout strategy the same way.
    /// </summary>
    public abstract class RadTreeMapBase : ItemsControl
    {
        /// <summary>
        /// A change only raises OnLayoutStrategyChanged; the strategy list is rebuilt only by
        /// SynchronizeLayoutStrategies.
        /// </summary>
        public static readonly DependencyProperty LayoutStrategyProperty =
            DependencyProperty.Register("LayoutStrategy", typeof(LayoutStrategyBase), typeof(RadTreeMapBase), new PropertyMetadata(null, OnLayoutStrategyPropertyChanged));

        private List<ObjectMappingBase> mappings = new List<ObjectMappingBase>();
        private List<LayoutStrategyBase> layoutStrategies = new List<LayoutStrategyBase>();

        protected RadTreeMapBase()
        {
            // The root is created here with this control as its owner, so every container below it
            // inherits the owner.
            this.RootItem = new RadTreeMapItem { Owner = this };
            // The binding keeps the root's selector in step with this control's
            // ItemTemplateSelector.
            this.RootItem.SetBinding(ItemsControl.ItemTemplateSelectorProperty, new Binding("ItemTemplateSelector") { Source = this });
        }

        public LayoutStrategyBase LayoutStrategy
        {
            get { return (LayoutStrategyBase)this.GetValue(LayoutStrategyProperty); }
            set { this.SetValue(LayoutStrategyProperty, value); }
        }

        public DataMappingSelector DataMappingSelector { get; set; }

        /// <summary>
        /// Gets the nodes shown at the top level.
        /// </summary>
        public IEnumerable DataView { get; private set; }

        /// <summary>
        /// Gets the item that holds the top-level nodes; the template shows it.
        /// </summary>
        public RadTreeMapItem RootItem { get; private set; }

        internal DataItemCollection DataItems { get; set; }

        internal void SetDataView(IEnumerable dataView)
        {
            this.DataView = dataView;
            this.RootItem.ItemsSource = dataView;
        }

        internal void SetMappings(IEnumerable<ObjectMappingBase> newMappings)
        {
            // A null argument gives an empty list; ToList takes a snapshot, so later changes to
            // the source sequence are not seen.
            this.mappings = newMappings == null ? new List<ObjectMappingBase>() : newMappings.ToList();
            // Items that already exist get the new mappings here; items created later get them in
            // PrepareContainerForItemOverride.
            foreach (RadTreeMapItem item in this.RootItem.ChildrenOfType<RadTreeMapItem>())
            {
                this.ApplyMappings(item);
            }
        }

        /// <summary>
        /// Collects the layout strategies of the definitions and of the control itself.
        /// </summary>
        internal void SynchronizeLayoutStrategies()
        {
            // The definition strategies come first and the control's own strategy last; because
            // GetLayoutStrategy takes the first eligible one, definition strategies win.
            var strategies = this.GetDefinitionLayoutStrategies().ToList();
            if (this.LayoutStrategy != null)
            {
                strategies.Add(this.LayoutStrategy);
            }

            this.layoutStrategies = strategies;
            // Only the root's panel is invalidated, so that layout runs again with the new list.
            var panel = this.RootItem.GetItemsPanel();
            if (panel != null)
            {
                panel.InvalidateMeasure();
            }
        }

        internal virtual IEnumerable<LayoutStrategyBase> GetDefinitionLayoutStrategies()
        {
            return Enumerable.Empty<LayoutStrategyBase>();
        }

        internal void ApplyMappings(RadTreeMapItem item)
        {
            DataMappingSelector selector = this.DataMappingSelector;
            if (selector == null)
            {
                return;
            }

            // Mappings that are null or have no Marker are skipped; each eligible mapping is
            // applied in list order, so a later one can overwrite what an earlier one set.
            foreach (ObjectMappingBase mapping in this.mappings.Where(m => m != null && m.Marker != null))
            {
                if (selector.IsDataMappingEligible(mapping, item))
                {
                    mapping.Apply(item);
                }
            }
        }

        internal LayoutStrategyBase GetLayoutStrategy(RadTreeMapItem item)
        {
            DataMappingSelector selector = this.DataMappingSelector;
            // Returns null when there is no selector or no eligible strategy, and TreeMapPanel
            // then uses its default.
            return selector == null ? null : this.layoutStrategies.FirstOrDefault(s => s.Marker != null && selector.IsDataMappingEligible(s, item));
        }

        protected virtual void OnLayoutStrategyChanged(object sender, LayoutStrategyBase newValue)
        {
        }

        private static void OnLayoutStrategyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadTreeMapBase map = (RadTreeMapBase)d;
            // A new value that is not a LayoutStrategyBase is passed on as null.
            map.OnLayoutStrategyChanged(map, e.NewValue as LayoutStrategyBase);
        }
    }
}
