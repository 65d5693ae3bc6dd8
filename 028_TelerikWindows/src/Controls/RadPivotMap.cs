/*
 * Builds a tree map from a flat items source that is grouped by an ordered list of group
 * definitions. Items given through ItemsSource go into DataItems, whose group descriptors come
 * from the definitions, with ValuePath pushed into each descriptor's first aggregate; Rebind then
 * turns either the grouped root or the flat item list into TreeMapData and hands it to
 * SetDataView. The definitions' mappings and style mappings, the leaf mappings and LeafItemStyle
 * are merged into one list for SetMappings, each tagged with a GroupMarker for the root, for
 * definition level i + 1, or for leaves. Rebind does nothing until the control is initialized, so
 * EndInit performs the first real build, and later changes to definitions or ValuePath rebuild the
 * descriptors and then rebind.
 */
namespace Telerik.Windows.Controls
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Windows;
    using System.Windows.Automation.Peers;
    using System.Windows.Controls;
    using System.Windows.Data;
    using Telerik.Windows.Automation.Peers;
    using Telerik.Windows.Controls;
    using Telerik.Windows.Controls.TreeMap;
    using Telerik.Windows.Controls.TreeMap.Primitives;
    using Telerik.Windows.Data;

    /// <summary>
    /// <para>
    /// Represents a powerful and configurable tree map which can visualize a tree of hierarchical data. 
    /// The appearance of all sub-tree maps could be generated automatically within the layout, passing through 
    /// all data objects inside the data source and creating an custom rows, columns or direction layout.
    /// Each sub-tree map is actually an visual element that holds its own set of child elements and requires 
    /// the minimum height or width specified by the layout strategy.
    /// </para>
    /// </summary>
    [TelerikToolboxCategory("Visualization")]
    public sealed class RadPivotMap : RadTreeMapBase
    {
        /// <summary>
        /// Identifies the <see cref="LeafMappings"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty LeafMappingsProperty;            

        /// <summary>
        /// Identifies the <see cref="GroupDefinitions"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty GroupDefinitionsProperty = DependencyProperty
                                 .Register("GroupDefinitions", typeof(GroupDefinitionCollection), typeof(RadPivotMap), new PropertyMetadata(OnGroupDefinitionsChanged));

        /// <summary>
        /// Identifies the <see cref="ValuePath"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ValuePathProperty = DependencyProperty
                                    .Register("ValuePath", typeof(string), typeof(RadPivotMap), new PropertyMetadata(string.Empty, OnValuePathChanged));


        /// <summary>
        /// Identifies the <see cref="GroupTemplate"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty GroupTemplateProperty = DependencyProperty
                                   .Register("GroupTemplate", typeof(HierarchicalDataTemplate), typeof(RadPivotMap), new PropertyMetadata(OnGroupTemplateChanged));
        
        /// <summary>
        /// Identifies the <see cref="LeafTemplate"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty LeafTemplateProperty = DependencyProperty
                                  .Register("LeafTemplate", typeof(DataTemplate), typeof(RadPivotMap), new PropertyMetadata(OnLeafTemplateChanged));

        /// <summary>
        /// Identifies the <see cref="LabelPath"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty LabelPathProperty = DependencyProperty
                      .Register("LabelPath", typeof(string), typeof(RadPivotMap), new PropertyMetadata());

        /// <summary>
        /// Identifies the <see cref="LabelFormat"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty LabelFormatProperty = DependencyProperty
                       .Register("LabelFormat", typeof(string), typeof(RadPivotMap), new PropertyMetadata());
        
        /// <summary>
        /// Identifies the <see cref="ToolTipPath"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ToolTipPathProperty = DependencyProperty
                      .Register("ToolTipPath", typeof(string), typeof(RadPivotMap), new PropertyMetadata());

        /// <summary>
        /// Identifies the <see cref="ToolTipFormat"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ToolTipFormatProperty = DependencyProperty
                       .Register("ToolTipFormat", typeof(string), typeof(RadPivotMap), new PropertyMetadata());

        /// <summary>
        /// Identifies the <see cref="ToolTipTemplate"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ToolTipTemplateProperty = DependencyProperty
                       .Register("ToolTipTemplate", typeof(DataTemplate), typeof(RadPivotMap), new PropertyMetadata());

        /// <summary>
        /// Identifies the <see cref="LeafItemStyle"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty LeafItemStyleProperty = DependencyProperty
                       .Register("LeafItemStyle", typeof(Style), typeof(RadPivotMap), new PropertyMetadata());


        /// <summary>
        /// Read-only key for LeafMappings, so only this class can assign the collection; the
        /// constructor assigns it once and callers only add or remove items.
        /// </summary>
        private static readonly DependencyPropertyKey LeafMappingsPropertyKey =
            DependencyPropertyExtensions.RegisterReadOnly("LeafMappings", typeof(ObjectMappingCollection), typeof(RadPivotMap), new PropertyMetadata());

        /// <summary>
        /// Initializes static members of the <see cref="RadPivotMap"/> class.
        /// </summary>
        static RadPivotMap()
        {
            // Points the default style key at this type, so the theme style defined for
            // RadPivotMap is used rather than the base class's style.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(RadPivotMap), new FrameworkPropertyMetadata(typeof(RadPivotMap)));
            // Assigned here rather than in a field initializer because static initializers run in
            // textual order, and the key field is declared after LeafMappingsProperty; by the time
            // the static constructor body runs, the key exists.
            LeafMappingsProperty = LeafMappingsPropertyKey.DependencyProperty;            
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RadPivotMap"/> class.
        /// </summary>
        public RadPivotMap()
        {
            // The order of these steps matters: DataItems must exist before GroupDefinitions is
            // set, because that assignment raises OnGroupDefinitionsChanged, which clears
            // DataItems' group descriptors and calls Rebind.
            TelerikLicense.Verify(this);
            this.DataMappingSelector = new GroupDataMappingSelector();
            // The selector captures the current GroupTemplate and LeafTemplate values; later
            // changes to either reach it through OnGroupTemplateChanged and OnLeafTemplateChanged.
            this.ItemTemplateSelector = CreateDefaultTemplateSelector();
            var leafMappings = new ObjectMappingCollection();
            // The handler is attached before the collection is published, so leaf mappings added
            // at any later time get the leaf marker and trigger a mapping resync.
            leafMappings.CollectionChanged += this.OnLeafMappingsCollectionChanged;
            this.SetValue(LeafMappingsPropertyKey, leafMappings);
            this.DataItems = new Telerik.Windows.Data.DataItemCollection();
            this.DataItems.CollectionChanged += this.OnDataItemsCollectionChanged;
            // Setting a fresh collection runs the full definition sync (levels, mappings, layout
            // strategies, descriptors), so the control starts with a consistent but empty
            // grouping.
            this.GroupDefinitions = new GroupDefinitionCollection();
        }

        /// <summary>
        /// Gets or sets the group definitions.
        /// </summary>
        [System.ComponentModel.Description("Gets or sets the group definitions.")]
        public GroupDefinitionCollection GroupDefinitions
        {
            get
            {
                return (GroupDefinitionCollection)this.GetValue(GroupDefinitionsProperty);
            }

            set
            {
                this.SetValue(GroupDefinitionsProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the value path.
        /// </summary>
        [System.ComponentModel.Description("Gets or sets the value path.")]
        public string ValuePath
        {
            get
            {
                return (string)this.GetValue(ValuePathProperty);
            }

            set
            {
                this.SetValue(ValuePathProperty, value);
            }
        }
        
        /// <summary>
        /// Gets the leaf value mappings.
        /// </summary>
        [System.ComponentModel.Description("Gets the leaf value mappings.")]
        public ObjectMappingCollection LeafMappings
        {
            get
            {
                return (ObjectMappingCollection)this.GetValue(LeafMappingsProperty);
            }
        }

        /// <summary>
        /// Gets or sets the group template.
        /// </summary>
        [System.ComponentModel.Description("Gets or sets the group template.")]
        public HierarchicalDataTemplate GroupTemplate
        {
            get
            {
                return (HierarchicalDataTemplate)this.GetValue(GroupTemplateProperty);
            }

            set
            {
                this.SetValue(GroupTemplateProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the leaf template.
        /// </summary>
        [System.ComponentModel.Description("Gets or sets the leaf template.")]
        public DataTemplate LeafTemplate
        {
            get
            {
                return (DataTemplate)this.GetValue(LeafTemplateProperty);
            }

            set
            {
                this.SetValue(LeafTemplateProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the label path.
        /// </summary>
        [System.ComponentModel.Description("Gets or sets the label path.")]
        public string LabelPath
        {
            get
            {
                return (string)this.GetValue(LabelPathProperty);
            }

            set
            {
                this.SetValue(LabelPathProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the label format.
        /// </summary>
        [System.ComponentModel.Description("Gets or sets the label format.")]
        public string LabelFormat
        {
            get
            {
                return (string)this.GetValue(LabelFormatProperty);
            }

            set
            {
                this.SetValue(LabelFormatProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the tool tip path.
        /// </summary>
        [System.ComponentModel.Description("Gets or sets the tool tip path.")]
        public string ToolTipPath
        {
            get
            {
                return (string)this.GetValue(ToolTipPathProperty);
            }

            set
            {
                this.SetValue(ToolTipPathProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the tool tip format.
        /// </summary>
        [System.ComponentModel.Description("Gets or sets the tool tip format.")]
        public string ToolTipFormat
        {
            get
            {
                return (string)this.GetValue(ToolTipFormatProperty);
            }

            set
            {
                this.SetValue(ToolTipFormatProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the tool tip template.
        /// </summary>
        [System.ComponentModel.Description("Gets or sets the tool tip template.")]
        public DataTemplate ToolTipTemplate
        {
            get
            {
                return (DataTemplate)this.GetValue(ToolTipTemplateProperty);
            }

            set
            {
                this.SetValue(ToolTipTemplateProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the style for the leaf items.
        /// </summary>
        [System.ComponentModel.Description("Gets or sets the style for the leaf items.")]
        public Style LeafItemStyle
        {
            get
            {
                return (Style)this.GetValue(LeafItemStyleProperty);
            }

            set
            {
                this.SetValue(LeafItemStyleProperty, value);
            }
        }

        #region Support for DataGridSource

        /// <summary>
        /// Root of the grouped hierarchy built by ProcessGroupedData; it stays null for flat data,
        /// is cleared and dropped on every Rebind, and is reattached to the collection view on a
        /// Reset of ungrouped items.
        /// </summary>
        private GroupData RootGroup
        {
            get;
            set;
        }

        /// <summary>
        /// This method is called when initialization ends.
        /// </summary>
        public override void EndInit()
        {
            // The base call runs first because Rebind returns early until IsInitialized is true,
            // which WPF sets during EndInit; this makes EndInit the point where the first data
            // view is built.
            base.EndInit();
            this.Rebind();
        }

        /// <summary>
        /// Returns the layout strategies of the definitions in definition order and skips
        /// definitions without one; with no GroupDefinitions it returns an empty list. The query is
        /// deferred, so it reads the collection when enumerated, not when this method is called.
        /// </summary>
        internal override IEnumerable<LayoutStrategyBase> GetDefinitionLayoutStrategies()
        {
            IEnumerable<LayoutStrategyBase> layoutStrategies = new List<LayoutStrategyBase>();
            if (this.GroupDefinitions != null)
            {
                layoutStrategies =
                    from definition in this.GroupDefinitions
                    where definition.LayoutStrategy != null
                    select definition.LayoutStrategy;
            }

            return layoutStrategies;
        }
        #endregion

        /// <summary>
        /// Returns a RadPivotMapAutomationPeer for use by the Silverlight automation infrastructure.
        /// </summary>
        /// <returns>An appropriate RadPivotMapAutomationPeer for the RadPivotMap.</returns>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new RadPivotMapAutomationPeer(this);
        }

        /// <summary>
        /// <para>
        /// Called when the data property has been changed. Inside this
        /// method the element set the <see cref="IDataSource"/> with
        /// new data source.</para>
        /// </summary>
        /// <param name="oldData">The old old value of data.</param>
        /// <param name="newData">The new value of data.</param>
        protected override void OnItemsSourceChanged(IEnumerable oldData, IEnumerable newData)
        {
            // A null source clears DataItems instead of passing null on, and the view is always
            // rebuilt afterwards, so the map empties when the source is removed.
            base.OnItemsSourceChanged(oldData, newData);
            if (newData != null)
            {
                this.DataItems.SetItemsSource(newData);
            }
            else
            {
                this.DataItems.ClearItemsSource();
            }

            this.Rebind();
        }

        /// <summary>
        /// <para>
        /// Called when the layout strategy has been changed.
        /// </para>
        /// </summary>
        /// <param name="sender">The sender object. Should be the <see cref="RadTreeMap"/>.</param>
        /// <param name="newValue">The new layout strategy.</param>
        protected override void OnLayoutStrategyChanged(object sender, LayoutStrategyBase newValue)
        {
            // Tags a non-null strategy with the root group marker before resynchronizing; a null
            // value only triggers the resynchronization. OnDefinitionPropertyChanged also calls
            // this method, passing a definition's strategy.
            if (newValue != null)
            {
                newValue.Marker = GroupMarker.CreateRootGroupMarker();
            }

            this.SynchronizeLayoutStrategies();
        }

        private static void OnGroupTemplateChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            RadPivotMap map = sender as RadPivotMap;
            // Templates are forwarded only while ItemTemplateSelector is still a
            // DefaultGroupTemplateSelector; once a different selector is assigned, GroupTemplate
            // and LeafTemplate changes have no effect on it.
            DefaultGroupTemplateSelector selector = map.ItemTemplateSelector as DefaultGroupTemplateSelector;
            if (selector != null)
            {
                selector.GroupTemplate = e.NewValue as HierarchicalDataTemplate;
            }
        }

        /// <summary>
        /// Same pattern as OnGroupTemplateChanged, but forwards the value into the selector's
        /// LeafTemplate.
        /// </summary>
        private static void OnLeafTemplateChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            RadPivotMap map = sender as RadPivotMap;
            DefaultGroupTemplateSelector selector = map.ItemTemplateSelector as DefaultGroupTemplateSelector;
            if (selector != null)
            {
                selector.LeafTemplate = e.NewValue as DataTemplate;
            }
        }

        private static void OnGroupDefinitionsChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // Returns when the same collection instance is assigned again, so handlers are not
            // attached twice.
            if (e.OldValue == e.NewValue)
            {
                return;
            }

            GroupDefinitionCollection oldDefinitions = e.OldValue as GroupDefinitionCollection;
            GroupDefinitionCollection newDefinitions = e.NewValue as GroupDefinitionCollection;
            RadPivotMap map = sender as RadPivotMap;
            if (oldDefinitions != null)
            {
                // The collection-level handler is moved from the old collection to the new one,
                // while SynchronizeGroupDefinitions moves the per-definition handlers for every
                // item in both collections.
                oldDefinitions.CollectionChanged -= map.OnGroupDefinitionsCollectionChanged;
            }

            if (newDefinitions != null)
            {
                newDefinitions.CollectionChanged += map.OnGroupDefinitionsCollectionChanged;
            }

            map.SynchronizeGroupDefinitions(oldDefinitions, newDefinitions);
        }

        private static void OnValuePathChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            RadPivotMap chart = sender as RadPivotMap;
            // Descriptors are cleared and rebuilt because AddGroupDescriptors writes ValuePath
            // into each descriptor's aggregate as SourceField, and clearing first prevents the
            // same descriptors from being added twice.
            chart.DataItems.GroupDescriptors.Clear();
            chart.AddGroupDescriptors();
            chart.Rebind();
        }

        /// <summary>
        /// Drops any previous hierarchy and builds a new data view from DataItems. It is a no-op
        /// before initialization, so the many callers that run during construction or XAML loading
        /// cost nothing until EndInit.
        /// </summary>
        private void Rebind()
        {
            if (!this.IsInitialized)
            {
                return;
            }

            if (this.RootGroup != null)
            {
                // The old root group is cleared before it is released, so its children do not
                // remain attached to the previous grouping.
                this.RootGroup.Clear();
                this.RootGroup = null;
            }

            var data = this.ProcessData(this.DataItems);
            this.SetDataView(data);
        }

        /// <summary>
        /// Rebuilds the full mapping list from scratch on every call, in this order: leaf mappings,
        /// each definition's mappings, definition style mappings, then the LeafItemStyle mapping.
        /// SetMappings always receives the complete set, never a partial update.
        /// </summary>
        private void SynchronizeMappings()
        {
            IEnumerable<ObjectMappingBase> allMappings = this.LeafMappings;
            if (this.GroupDefinitions != null)
            {
                var definitionMappings =
                                from definition in this.GroupDefinitions
                                from mapping in definition.Mappings
                                select mapping;
                allMappings = allMappings.Concat(definitionMappings);
            }

            // SynchronizeStyleMappings also stamps each style with its level marker, so markers
            // stay correct after definitions are reordered.
            var styleMappings = this.SynchronizeStyleMappings();

            var leafStyleMapping = this.CreateLeafStyleMapping();
            if (leafStyleMapping != null)
            {
                styleMappings.Add(leafStyleMapping);
            }

            var aggregatedMappings = allMappings.Concat(styleMappings);

            this.SetMappings(aggregatedMappings);
        }

        /// <summary>
        /// The definition at index i gets a marker of level i + 1, which matches the GroupLevel
        /// that SynchronizeGroupDefinitions assigns. For example, with three definitions where only
        /// the second has a style, one mapping is returned, marked level 2.
        /// </summary>
        private List<ObjectMappingBase> SynchronizeStyleMappings()
        {
            var styleMappings = new List<ObjectMappingBase>();
            if (this.GroupDefinitions != null)
            {
                for (int i = 0; i < this.GroupDefinitions.Count; i++)
                {
                    var style = this.GroupDefinitions[i].StyleMapping;
                    if (style != null)
                    {
                        style.Marker = GroupMarker.CreateGroupMarker(i + 1);
                        styleMappings.Add(style);
                    }
                }
            }
            return styleMappings;
        }

        /// <summary>
        /// Returns null when no LeafItemStyle is set. Otherwise it wraps the style in a new
        /// StyleMapping with the leaf marker, created anew on each sync, so a changed style is
        /// picked up the next time mappings are synchronized.
        /// </summary>
        private StyleMapping CreateLeafStyleMapping()
        {
            if (this.LeafItemStyle == null)
            {
                return null;
            }
            return new StyleMapping { ItemStyle = this.LeafItemStyle, Marker = GroupMarker.CreateLeafGroupMarker() };
        }

        /// <summary>
        /// Moves the per-definition handlers from old items to new items, renumbers every
        /// definition's GroupLevel from its position, then redoes mappings, layout strategies,
        /// descriptors and the data view in that order. For example, after the first of three
        /// definitions is removed, the remaining two become levels 1 and 2.
        /// </summary>
        private void SynchronizeGroupDefinitions(IEnumerable<GroupDefinition> oldItems, IEnumerable<GroupDefinition> newItems)
        {
            if (oldItems != null)
            {
                foreach (GroupDefinition item in oldItems)
                {
                    item.Mappings.CollectionChanged -= this.OnMappingsCollectionChanged;
                    item.PropertyChanged -= this.OnDefinitionPropertyChanged;
                }
            }

            if (newItems != null)
            {
                foreach (GroupDefinition item in newItems)
                {
                    item.Mappings.CollectionChanged += this.OnMappingsCollectionChanged;
                    item.PropertyChanged += this.OnDefinitionPropertyChanged;
                }
            }

            if (this.GroupDefinitions != null)
            {
                // Levels are taken from the whole current collection, not only from newItems,
                // because an insert or removal shifts the position of every later definition.
                for (int i = 0; i < this.GroupDefinitions.Count; i++)
                {
                    var item = this.GroupDefinitions[i];
                    item.GroupLevel = i + 1;
                }
            }

            this.SynchronizeMappings();
            this.SynchronizeLayoutStrategies();
            // Descriptors are cleared before they are re-added, so each sync leaves exactly one
            // descriptor per definition that has one.
            this.DataItems.GroupDescriptors.Clear();
            this.AddGroupDescriptors();
            this.Rebind();
        }

        /// <summary>
        /// Turns each definition's GroupDescriptor into a DataItems group descriptor, skipping null
        /// ones, and keeps definition order so grouping depth follows definition order. When
        /// ValuePath is empty, the descriptors are added without touching their aggregates.
        /// </summary>
        private void AddGroupDescriptors()
        {
            if (this.GroupDefinitions == null)
            {
                return;
            }

            // The query is deferred and is enumerated twice, by the loop and by AddRange, but both
            // passes yield the same descriptor objects, so changes made in the loop carry through.
            var descriptors = from definition in this.GroupDefinitions
                              select definition.GroupDescriptor into descriptor
                              where descriptor != null
                              select descriptor;

            
            if (!string.IsNullOrEmpty(this.ValuePath))
            {
                foreach (var item in descriptors)
                {
                    // A SumFunction is added only when the descriptor has no aggregates at all.
                    // For example, with ValuePath "Sales", an empty descriptor ends up summing the
                    // Sales field, while a descriptor that already has aggregates keeps them and
                    // only its first one is repointed.
                    if (item.AggregateFunctions.Count < 1)
                    {
                        item.AggregateFunctions.Add(new SumFunction());
                    }

                    // A first aggregate that is not an EnumerableSelectorAggregateFunction has no
                    // field to point, so it is left as it is.
                    EnumerableSelectorAggregateFunction function = item.AggregateFunctions[0] as EnumerableSelectorAggregateFunction;
                    if (function != null)
                    {
                        function.SourceField = this.ValuePath;
                    }
                }
            }
            this.DataItems.GroupDescriptors.AddRange(descriptors.Cast<IGroupDescriptor>());
        }

        private void OnGroupDefinitionsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Turns the event's untyped item lists into typed sequences, using null when a list is
            // absent (a Reset, for example, carries none), which SynchronizeGroupDefinitions
            // treats as nothing to unsubscribe or subscribe.
            IEnumerable<GroupDefinition> oldItems = e.OldItems != null ? e.OldItems.Cast<GroupDefinition>() : null;
            IEnumerable<GroupDefinition> newItems = e.NewItems != null ? e.NewItems.Cast<GroupDefinition>() : null;
            this.SynchronizeGroupDefinitions(oldItems, newItems);
        }

        private void OnMappingsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any change to any definition's Mappings rebuilds the merged mapping list, not only
            // the changed entries.
            this.SynchronizeMappings();
        }

        private void OnLeafMappingsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only added items are marked; the marker is set before SynchronizeMappings, so the
            // merged list already carries leaf markers. Removed items simply drop out of the
            // rebuilt list.
            if (e.NewItems != null)
            {
                foreach (ObjectMappingBase item in e.NewItems)
                {
                    item.Marker = GroupMarker.CreateLeafGroupMarker();
                }
            }

            this.SynchronizeMappings();
        }


        private void OnDefinitionPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            GroupDefinition definition = sender as GroupDefinition;
            // Any property change on a definition, not only a change of LayoutStrategy,
            // resynchronizes layout strategies through OnLayoutStrategyChanged.
            this.OnLayoutStrategyChanged(definition, definition.LayoutStrategy);
        }


        /// <summary>
        /// Patches the existing data view in place for source changes while DataItems has no
        /// groups, then asks the root panel to measure again so tile sizes are recomputed. Grouped
        /// data is not patched here.
        /// </summary>
        private void OnDataItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // DataView is null until the first Rebind, so there is nothing to patch before then.
            if (this.DataView == null)
            {
                return;
            }

            if (this.DataItems.Groups == null || this.DataItems.Groups.Count == 0)
            {
                // The cast relies on flat views being the ObservableCollection created by
                // ProcessFlatData. The Add, Remove and Replace cases each read only the first item
                // in the event's item lists.
                var equivalent = this.DataView as IList<TreeMapData>;
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        equivalent.Add(this.CreateTreeMapData(e.NewItems[0]));
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        // Finds the first tile whose DataItem is the removed source object and
                        // removes that tile from the view.
                        equivalent.Remove(equivalent.Where(c => c.DataItem == e.OldItems[0]).First());
                        break;
                    case NotifyCollectionChangedAction.Replace:
                        equivalent[e.NewStartingIndex] = this.CreateTreeMapData(e.NewItems[0]);
                        break;
                    case NotifyCollectionChangedAction.Reset:
                        // RootGroup can be non-null here even though the group count is zero; it
                        // is emptied and pointed at the collection view's current root group
                        // instead of the flat list being cleared.
                        if (this.RootGroup != null)
                        {
                            this.RootGroup.ClearChildren();
                            this.RootGroup.Group = this.DataItems.CollectionView.RootQCVGGroup;
                        }
                        else
                        {
                            equivalent.Clear();
                        }
                        break;
                }
            }

            if (this.RootItem != null)
            {
                // Runs whether or not the view was patched, so size changes in grouped data are
                // also reflected in the layout.
                var panel = ItemsControlExtensions.GetItemsPanel(this.RootItem);
                if (panel != null)
                {
                    panel.InvalidateMeasure();
                }
            }
        }

        private IEnumerable<TreeMapData> ProcessData(DataItemCollection originalData)
        {
            // A non-null Groups selects the hierarchical path, even when it is empty;
            // OnDataItemsCollectionChanged treats an empty Groups as flat.
            if (originalData.Groups != null)
            {
                return this.ProcessGroupedData(originalData);
            }

            return this.ProcessFlatData(originalData);
        }

        private IEnumerable<TreeMapData> ProcessFlatData(DataItemCollection originalData)
        {
            var result = from object p in originalData.Cast<object>()
                         select this.CreateTreeMapData(p);
            // Copied into an ObservableCollection so the view is a mutable IList that
            // OnDataItemsCollectionChanged can patch and whose changes are raised to observers.
            return new System.Collections.ObjectModel.ObservableCollection<TreeMapData>(result);
        }

        private IEnumerable<TreeMapData> ProcessGroupedData(DataItemCollection originalData)
        {
            // The root GroupData wraps the collection view's root group and is kept in RootGroup
            // for later clearing; only its children are returned, so the root itself is not shown
            // as a tile.
            var rootData = new GroupData(originalData.CollectionView.RootQCVGGroup, this.ValuePath);
            rootData.ConfigureItem(this.LabelPath, this.LabelFormat, this.ToolTipPath, this.ToolTipFormat, this.ToolTipTemplate);
            this.RootGroup = rootData;
            return rootData.GetChildrenIntern();
        }

        private TreeMapData CreateTreeMapData(object item)
        {
            // Each flat item becomes one GroupData that carries the item, ValuePath and the same
            // label and tooltip settings as grouped nodes, so both paths display items the same
            // way.
            var result = new GroupData(item, this.ValuePath, 0);
            result.ConfigureItem(this.LabelPath, this.LabelFormat, this.ToolTipPath, this.ToolTipFormat, this.ToolTipTemplate);
            return result;
        }

        private DataTemplateSelector CreateDefaultTemplateSelector()
        {
            // Created with whatever templates are set at construction time; afterwards the
            // property-changed callbacks keep this selector in sync.
            var selector = new DefaultGroupTemplateSelector
            {
                GroupTemplate = this.GroupTemplate,
                LeafTemplate = this.LeafTemplate,
            };
            return selector;
        }
    }
}
