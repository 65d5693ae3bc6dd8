namespace Telerik.Windows.Controls.TreeMap
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Selects the correct <see cref="DataTemplate"/> for 
    /// group data item.
    /// </summary>
    public sealed class DefaultGroupTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Gets or sets the template which will be used as a group 
        /// template if item that the data context of given container is 
        /// not a leaf of the data hierarchy.
        /// </summary>
        public HierarchicalDataTemplate GroupTemplate { get; set; }

        /// <summary>
        /// Gets or sets the template which will be used as a leaf 
        /// node template if item that the data context of given container 
        /// is a leaf of the data hierarchy.
        /// </summary>
        public DataTemplate LeafTemplate { get; set; }

        /// <summary>
        /// Selects group template if item that the data context of given container is not 
        /// a leaf of the data hierarchy, otherwise base template is selected.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="container">The container.</param>
        /// <returns>
        /// The <see cref="T:System.Windows.DataTemplate"/> instance that corresponds to the <see cref="T:System.Object"/>
        /// that was passed to the <see cref="M:System.Windows.Controls.DataTemplateSelector.SelectTemplate(System.Object)"/> method.
        /// </returns>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            TreeMapData treeMapData = item as TreeMapData;
            if (treeMapData == null)
            {
                // Items that are not TreeMapData are handled by the base selector.
                return base.SelectTemplate(item, container);
            }

            // Group versus leaf depends only on HasChildren. A group with no children gets
            // LeafTemplate.
            if (treeMapData.HasChildren)
            {
                return this.GroupTemplate;
            }

            // When LeafTemplate is unset this returns null.
            return this.LeafTemplate;
        }
    }

    /// <summary>
    /// Selects the template by searching the type name of <see cref="TreeMapData"/>.
    /// </summary>
    public sealed class DefaultTypeTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultTypeTemplateSelector"/> class.
        /// </summary>
        public DefaultTypeTemplateSelector()
        {
            this.TemplateTable = new Dictionary<string, DataTemplate>();
        }

        /// <summary>
        /// Gets the table containing registered data templates for specific type definitions.
        /// </summary>
        public Dictionary<string, DataTemplate> TemplateTable { get; private set; }

        /// <summary>
        /// Gets or sets the default template which will be applied
        /// to every data item with no registered template.
        /// </summary>
        public DataTemplate DefaultTemplate { get; set; }

        /// <summary>
        /// Selects the template by searching for type name in the <see cref="TemplateTable"/> which corresponds to the <see cref="TreeMapData"/>'s type.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="container">The container.</param>
        /// <returns>
        /// The <see cref="T:System.Windows.DataTemplate"/> instance that corresponds to the <see cref="T:System.Object"/>.
        /// </returns>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            TreeMapData treeMapData = item as TreeMapData;
            if (treeMapData == null)
            {
                return base.SelectTemplate(item, container);
            }

            // The lookup key is the short type name without namespace, so two types with the same
            // name in different namespaces share one template. A null DataItem throws here.
            string searchKey = treeMapData.DataItem.GetType().Name;
            // Keys are compared exactly, case included, against TargetTypeName.
            if (this.TemplateTable.ContainsKey(searchKey))
            {
                return this.TemplateTable[searchKey];
            }

            // Types with no entry get DefaultTemplate, which may be null.
            return this.DefaultTemplate;
        }
    }
}
