namespace Telerik.Windows.Controls
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Automation.Peers;
    using System.Windows.Controls;
    using Telerik.Windows.Controls.TreeMap;
    using Telerik.Windows.Data;

    /// <summary>
    /// Represents a control that visualizes hierarchical data.
    /// </summary>
    [TelerikToolboxCategory("Visualization")]
    public sealed class RadTreeMap : RadTreeMapBase
    {
        /// <summary>
        /// Identifies the <see cref="TypeDefinitions"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TypeDefinitionsProperty =
            DependencyProperty.Register("TypeDefinitions", typeof(TypeDefinitionCollection), typeof(RadTreeMap), new PropertyMetadata(OnTypeDefinitionsChanged));

        /// <summary>
        /// Identifies the <see cref="DefaultItemTemplate"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty DefaultItemTemplateProperty =
            DependencyProperty.Register("DefaultItemTemplate", typeof(DataTemplate), typeof(RadTreeMap), new PropertyMetadata(OnDefaultItemTemplateChanged));

        /// <summary>
        /// Initializes static members of the <see cref="RadTreeMap" /> class.
        /// </summary>
        static RadTreeMap()
        {
            // Without this override the control would keep the style key of its base class and
            // would not pick up the default template registered for RadTreeMap.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadTreeMap), new FrameworkPropertyMetadata(typeof(RadTreeMap)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RadTreeMap" /> class.
        /// </summary>
        public RadTreeMap()
        {
            // The license check runs first, so a failed check stops construction before any
            // collection or selector is created.
            TelerikLicense.Verify(this);
            // The mapping selector compares each mapping's marker with the type name of the item's
            // data object, which is how per-type mappings get applied.
            this.DataMappingSelector = new HierarchicalDataMappingSelector();
            // Setting a new collection here raises the TypeDefinitions change callback, which
            // subscribes to the collection and synchronizes everything. Rebind does nothing at
            // this point because the control is not initialized yet.
            this.TypeDefinitions = new TypeDefinitionCollection();
            // DefaultItemTemplate and the per-type ItemTemplate values take effect only while this
            // selector stays a DefaultTypeTemplateSelector. If it is replaced by another selector,
            // both are silently ignored.
            this.ItemTemplateSelector = new DefaultTypeTemplateSelector();
        }

        /// <summary>
        /// Gets or sets the type definitions.
        /// </summary>
        [Description("Gets or sets the type definitions.")]
        public TypeDefinitionCollection TypeDefinitions
        {
            get
            {
                return (TypeDefinitionCollection)this.GetValue(RadTreeMap.TypeDefinitionsProperty);
            }
            set
            {
                this.SetValue(RadTreeMap.TypeDefinitionsProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the default item template.
        /// </summary>
        [Description("Gets or sets the default item template.")]
        public DataTemplate DefaultItemTemplate
        {
            get
            {
                return (DataTemplate)this.GetValue(RadTreeMap.DefaultItemTemplateProperty);
            }
            set
            {
                this.SetValue(RadTreeMap.DefaultItemTemplateProperty, value);
            }
        }

        /// <summary>
        /// Handles all initialization tasks. Bindings, loading state, etc.
        /// </summary>
        public override void EndInit()
        {
            // Rebind returns early until IsInitialized is true, so the base call must come first.
            // After it, this first rebind picks up ItemsSource and TypeDefinitions set in XAML.
            base.EndInit();
            this.Rebind();
        }

        internal override IEnumerable<LayoutStrategyBase> GetDefinitionLayoutStrategies()
        {
            // With no type definitions this returns an empty sequence, never null.
            IEnumerable<LayoutStrategyBase> layoutStrategies = new List<LayoutStrategyBase>();
            if (this.TypeDefinitions != null)
            {
                // Get all type definitions with custom layout strategies
                layoutStrategies = this.TypeDefinitions.Where(definition => definition.LayoutStrategy != null).Select(definition => definition.LayoutStrategy);
            }
            return layoutStrategies;
        }

        /// <summary>
        /// Returns class-specific <see cref="T:System.Windows.Automation.Peers.AutomationPeer" /> subclass to associate with the <see cref="T:Telerik.Windows.Controls.RadTreeMap" />.
        /// </summary>
        /// <returns>
        /// An instance of a <see cref="T:Telerik.Windows.Automation.Peers.RadTreeMapAutomationPeer" />.
        /// </returns>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new Telerik.Windows.Automation.Peers.RadTreeMapAutomationPeer(this);
        }

        /// <summary>
        /// Handles the ItemsSource changed event.
        /// </summary>
        /// <param name="oldData">The old data.</param>
        /// <param name="newData">The new data.</param>
        protected override void OnItemsSourceChanged(IEnumerable oldData, IEnumerable newData)
        {
            base.OnItemsSourceChanged(oldData, newData);
            // The base handler runs first, so any state it updates is in place before the view is
            // rebuilt from ItemsSource.
            this.Rebind();
        }

        /// <summary>
        /// Called when the layout strategy changes.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="newValue">The new value.</param>
        protected override void OnLayoutStrategyChanged(object sender, LayoutStrategyBase newValue)
        {
            // If there is a new layout strategy, apply a root item marker
            if (newValue != null)
            {
                // The root marker tags this strategy as the one for root items, keeping it apart
                // from the per-type strategies in the type definitions.
                newValue.Marker = NodeMarker.CreateRootItemMarker();
            }
            // This runs even when the new strategy is null, so a cleared strategy is removed as
            // well.
            this.SynchronizeLayoutStrategies();
        }

        /// <summary>
        /// Called when the value of the <see cref="TypeDefinitions" /> property changes.
        /// </summary>
        /// <param name="sender">The object that contains the changed property.</param>
        /// <param name="e">Holds a reference to the old and the new value of the property.</param>
        private static void OnTypeDefinitionsChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // Assigning the same collection again must not detach and reattach handlers or trigger
            // another rebind.
            if (e.OldValue == e.NewValue)
            {
                return;
            }

            var oldCollection = e.OldValue as TypeDefinitionCollection;
            var newCollection = e.NewValue as TypeDefinitionCollection;
            var treeMap = sender as RadTreeMap;

            // Handlers are moved from the old collection to the new one, so edits to a replaced
            // collection no longer affect this control.
            if (oldCollection != null)
            {
                treeMap.DetachTypeDefinitionCollectionChanged(oldCollection);
            }

            if (newCollection != null)
            {
                treeMap.AttachTypeDefinitionCollectionChanged(newCollection);
            }

            // The definitions themselves are handled the same way: old items lose their handlers
            // and new items gain them, followed by a full resync and rebind.
            treeMap.SynchronizeTypeDefinitions(oldCollection, newCollection);
        }

        /// <summary>
        /// Called when the value of the <see cref="DefaultItemTemplate"/> property changes
        /// </summary>
        /// <param name="sender">The object that contains the changed property.</param>
        /// <param name="e">Holds a reference to the old and the new value of the property.</param>
        private static void OnDefaultItemTemplateChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var treeMap = sender as RadTreeMap;
            var selector = treeMap.ItemTemplateSelector as DefaultTypeTemplateSelector;
            if (selector != null)
            {
                // A template that is not a HierarchicalDataTemplate becomes null here, so the
                // selector falls back to no default template. The value is copied into the
                // selector at this point; if ItemTemplateSelector is replaced later, the new
                // selector does not receive it.
                selector.DefaultTemplate = e.NewValue as HierarchicalDataTemplate;
            }
        }

        /// <summary>
        /// Rebinds the data visualization with the new data source.
        /// </summary>
        private void Rebind()
        {
            // Calls made before EndInit are ignored. EndInit performs the first real rebind.
            if (!this.IsInitialized)
            {
                return;
            }

            // When ItemsSource is null the data view is set to null, which clears the chart.
            IEnumerable data = this.ProcessData(this.ItemsSource);
            this.SetDataView(data);
        }

        /// <summary>
        /// Processes the supplied data source to a data view including all
        /// relevant selection descriptors.
        /// </summary>
        /// <param name="originalData">The original data.</param>
        /// <returns>The collection view of the supplied data source.</returns>
        private IEnumerable ProcessData(IEnumerable originalData)
        {
            if (originalData == null)
            {
                return null;
            }

            var view = new HierarchicalDataCollectionView(originalData);

            // Set the relevant select descriptors for the view
            SelectDescriptorCollection selectDescriptors = new SelectDescriptorCollection();
            selectDescriptors.ProjectedType = typeof(HierarchicalData);
            // The query is lazy, so it is enumerated twice: once by AddRange and once by the loop
            // below. Both passes read the same definitions.
            var descriptors = (this.TypeDefinitions ?? new TypeDefinitionCollection()).SelectMany(typeDefinition => typeDefinition.SelectDescriptors);
            selectDescriptors.AddRange(descriptors);

            // Use the same collection instance as SelectDescriptors for all hierarchical select descriptors
            foreach (var selectDescriptor in descriptors.OfType<HierarchySelectDescriptor>())
            {
                // Every hierarchy descriptor gets the full combined collection, so nested levels
                // use the same projections as the root. For example, with two definitions, both
                // child levels see the descriptors of both types.
                selectDescriptor.SelectDescriptors = selectDescriptors;
            }

            view.SelectDescriptors = selectDescriptors;

            return view;
        }

        private void SynchronizeMappings()
        {
            // Without type definitions, null mappings are passed on.
            IEnumerable<ObjectMappingBase> mappings = null;
            if (this.TypeDefinitions != null)
            {
                var definitionMappings = this.TypeDefinitions.SelectMany(definition => definition.Mappings);
                var styleMappings = this.TypeDefinitions.Where(definition => definition.StyleMapping != null)
                                                        .Select(definition => definition.StyleMapping)
                                                        .Cast<ObjectMappingBase>();
                // Style mappings come after the definition mappings in the combined list.
                mappings = definitionMappings.Concat(styleMappings);
            }

            this.SetMappings(mappings);
        }

        private void SynchronizeItemTemplates()
        {
            DefaultTypeTemplateSelector templateSelector = this.ItemTemplateSelector as DefaultTypeTemplateSelector;
            if (templateSelector != null)
            {
                // The table is rebuilt from scratch, so templates from removed definitions do not
                // remain.
                templateSelector.TemplateTable.Clear();
                if (this.TypeDefinitions != null)
                {
                    foreach (TypeDefinition typeDefinition in this.TypeDefinitions.Where(definition => definition.ItemTemplate != null))
                    {
                        // Dictionary.Add throws when two definitions with templates share a
                        // TargetTypeName.
                        templateSelector.TemplateTable.Add(typeDefinition.TargetTypeName, typeDefinition.ItemTemplate);
                    }
                }
            }
        }

        private void OnTypeDefinitionsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Reset events carry no OldItems, so after a Clear the old definitions keep their
            // handlers.
            var oldItems = e.OldItems != null ? e.OldItems.Cast<TypeDefinition>() : null;
            var newItems = e.NewItems != null ? e.NewItems.Cast<TypeDefinition>() : null;

            this.SynchronizeTypeDefinitions(oldItems, newItems);
        }

        private void SynchronizeTypeDefinitions(IEnumerable<TypeDefinition> oldItems, IEnumerable<TypeDefinition> newItems)
        {
            if (oldItems != null)
            {
                foreach (var item in oldItems)
                {
                    // Unsubscribing from both the definition and its Mappings collection stops a
                    // removed definition from triggering resyncs.
                    item.PropertyChanged -= this.DefinitionPropertyChanged;
                    item.Mappings.CollectionChanged -= this.OnTypeDefinitionMappingsCollectionChanged;
                }
            }

            if (newItems != null)
            {
                foreach (var item in newItems)
                {
                    item.PropertyChanged += this.DefinitionPropertyChanged;
                    item.Mappings.CollectionChanged += this.OnTypeDefinitionMappingsCollectionChanged;
                }
            }

            // Layout strategies are synchronized before mappings, which matches the order used
            // when a definition's LayoutStrategy changes.
            this.SynchronizeLayoutStrategies();
            this.SynchronizeMappings();
            this.SynchronizeItemTemplates();
            this.Rebind();
        }

        private void OnTypeDefinitionMappingsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.SynchronizeMappings();
        }

        private void DefinitionPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Each property resyncs only what depends on it. Any property not listed here has no
            // effect on this control.
            if (e.PropertyName == "LayoutStrategy")
            {
                this.SynchronizeLayoutStrategies();
                this.SynchronizeMappings();
            }
            else if (e.PropertyName == "ItemStyle")
            {
                this.SynchronizeMappings();
            }
            else if (e.PropertyName == "ItemTemplate")
            {
                this.SynchronizeItemTemplates();
            }
            else if (e.PropertyName == "SelectDescriptors")
            {
                // Select descriptors are read only by ProcessData, so a full rebind is needed for
                // a change to show up.
                this.Rebind();
            }
        }

        private void AttachTypeDefinitionCollectionChanged(INotifyCollectionChanged collection)
        {
            collection.CollectionChanged += this.OnTypeDefinitionsCollectionChanged;
        }

        private void DetachTypeDefinitionCollectionChanged(INotifyCollectionChanged collection)
        {
            collection.CollectionChanged -= this.OnTypeDefinitionsCollectionChanged;
        }
    }
}
