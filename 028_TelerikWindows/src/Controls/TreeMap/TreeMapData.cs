namespace Telerik.Windows.Controls.TreeMap
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using Telerik.Windows.Controls.Primitives;
    using Telerik.Windows.Data;

    /// <summary>
    /// One node of a tree map: the source object it stands for, its value (the area it gets),
    /// its label and tooltip, and its children.
    /// </summary>
    public abstract class TreeMapData : INotifyPropertyChanged
    {
        private double value;
        private string label;
        private object toolTip;
        private object toolTipTemplate;

        public event PropertyChangedEventHandler PropertyChanged;

        public object DataItem { get; protected set; }

        public double Value
        {
            get { return this.value; }
            protected set { this.value = value; this.OnPropertyChanged("Value"); }
        }

        public string Label
        {
            get { return this.label; }
            protected set { this.label = value; this.OnPropertyChanged("Label"); }
        }

        public object ToolTip
        {
            get { return this.toolTip; }
            protected set { this.toolTip = value; this.OnPropertyChanged("ToolTip"); }
        }

        /// <summary>
        /// Gets the tooltip template; it is held untyped so the node loads without the WPF
        /// framework.
        /// </summary>
        public DataTemplate ToolTipTemplate
        {
            get { return (DataTemplate)this.toolTipTemplate; }
            protected set { this.toolTipTemplate = value; }
        }

        internal object ToolTipTemplateValue
        {
            get { return this.toolTipTemplate; }
            set { this.toolTipTemplate = value; }
        }

        public abstract IEnumerable<TreeMapData> Children { get; }

        public bool HasChildren
        {
            get { return this.Children != null && this.Children.Any(); }
        }

        public override string ToString()
        {
            return this.Label ?? (this.DataItem == null ? string.Empty : this.DataItem.ToString());
        }

        internal static object ReadPath(object item, string path)
        {
            return item == null || string.IsNullOrEmpty(path) ? null : new ValueRetriever(path).GetValue(item);
        }

        internal static double ReadDouble(object item, string path)
        {
            object value = ReadPath(item, path);
            return value is IConvertible && !(value is string) ? Convert.ToDouble(value, CultureInfo.InvariantCulture) : 0;
        }

        internal static string Format(object value, string format)
        {
            if (value == null)
            {
                return null;
            }

            return string.IsNullOrEmpty(format) ? Convert.ToString(value, CultureInfo.CurrentCulture) : string.Format(CultureInfo.CurrentCulture, format, value);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            var handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    /// <summary>
    /// A node of the pivot map: a group of the flat data (its value the sum of ValuePath over the
    /// group's items, its children the subgroups or the items) or a single item.
    /// </summary>
    public class GroupData : TreeMapData
    {
        private readonly string valuePath;
        private readonly ObservableCollection<TreeMapData> children = new ObservableCollection<TreeMapData>();
        private string labelPath;
        private string labelFormat;
        private string toolTipPath;
        private string toolTipFormat;
        private IGroup group;

        public GroupData(IGroup group, string valuePath)
        {
            this.valuePath = valuePath;
            this.GroupLevel = group == null ? 0 : group.Level;
            this.Group = group;
        }

        public GroupData(object item, string valuePath, int groupLevel)
        {
            this.valuePath = valuePath;
            this.GroupLevel = groupLevel;
            if (item is IGroup)
            {
                this.Group = (IGroup)item;
            }
            else
            {
                this.DataItem = item;
                this.Value = ReadDouble(item, valuePath);
            }
        }

        /// <summary>
        /// Gets the group level: 0 for the root and for plain items, 1 for a top group.
        /// </summary>
        public int GroupLevel { get; private set; }

        /// <summary>
        /// Gets or sets the group this node stands for; setting it rebuilds the children.
        /// </summary>
        public IGroup Group
        {
            get
            {
                return this.group;
            }

            set
            {
                this.group = value;
                this.DataItem = value;
                this.Rebuild();
            }
        }

        public override IEnumerable<TreeMapData> Children
        {
            get { return this.children; }
        }

        internal ObservableCollection<TreeMapData> GetChildrenIntern()
        {
            return this.children;
        }

        /// <summary>
        /// Sets how labels and tooltips are read, for this node and all below it.
        /// </summary>
        public void ConfigureItem(string labelPath, string labelFormat, string toolTipPath, string toolTipFormat, DataTemplate toolTipTemplate)
        {
            this.ConfigureItemCore(labelPath, labelFormat, toolTipPath, toolTipFormat, toolTipTemplate);
        }

        /// <summary>
        /// The template travels untyped here, so building the tree loads no WPF framework type.
        /// </summary>
        private void ConfigureItemCore(string labelPath, string labelFormat, string toolTipPath, string toolTipFormat, object toolTipTemplate)
        {
            this.labelPath = labelPath;
            this.labelFormat = labelFormat;
            this.toolTipPath = toolTipPath;
            this.toolTipFormat = toolTipFormat;
            this.ToolTipTemplateValue = toolTipTemplate;
            object source = this.group != null ? this.group.Key : this.DataItem;
            this.Label = this.group != null ? Format(this.group.Key, labelFormat) : Format(ReadPath(source, labelPath) ?? source, labelFormat);
            this.ToolTip = this.group != null ? Format(this.group.Key, toolTipFormat) : Format(ReadPath(source, toolTipPath), toolTipFormat);
            foreach (GroupData child in this.children.OfType<GroupData>())
            {
                child.ConfigureItemCore(labelPath, labelFormat, toolTipPath, toolTipFormat, toolTipTemplate);
            }
        }

        public void ClearChildren()
        {
            foreach (GroupData child in this.children.OfType<GroupData>())
            {
                child.Clear();
            }

            this.children.Clear();
        }

        public void Clear()
        {
            this.ClearChildren();
            this.group = null;
            this.DataItem = null;
        }

        private void Rebuild()
        {
            this.ClearChildren();
            if (this.group == null)
            {
                return;
            }

            IEnumerable<object> members = this.group.HasSubgroups ? this.group.Subgroups.Cast<object>() : this.group.Items;
            foreach (object member in members)
            {
                IGroup subgroup = member as IGroup;
                var child = new GroupData(member, this.valuePath, subgroup != null ? subgroup.Level : 0);
                child.ConfigureItemCore(this.labelPath, this.labelFormat, this.toolTipPath, this.toolTipFormat, this.ToolTipTemplateValue);
                this.children.Add(child);
            }

            this.Value = this.children.Sum(c => c.Value);
        }
    }

    /// <summary>
    /// A node of the tree map projected from a source object by the select descriptors of its
    /// type: each descriptor copies a value of the object into a property of the node, and a
    /// hierarchy descriptor projects the object's children.
    /// </summary>
    public class HierarchicalData : TreeMapData
    {
        private readonly List<TreeMapData> children = new List<TreeMapData>();

        public override IEnumerable<TreeMapData> Children
        {
            get { return this.children; }
        }

        internal static HierarchicalData Project(object item, SelectDescriptorCollection descriptors)
        {
            var data = new HierarchicalData { DataItem = item };
            string typeName = item == null ? string.Empty : item.GetType().Name;
            foreach (SelectDescriptor descriptor in descriptors.Where(d => d.SourceTypeName == typeName))
            {
                descriptor.Apply(item, data);
            }

            return data;
        }

        internal void SetValue(string targetProperty, object value)
        {
            switch (targetProperty)
            {
                case "Value":
                    this.Value = value is IConvertible && !(value is string) ? Convert.ToDouble(value, CultureInfo.InvariantCulture) : 0;
                    break;
                case "Label":
                    this.Label = value == null ? null : Convert.ToString(value, CultureInfo.CurrentCulture);
                    break;
                case "ToolTip":
                    this.ToolTip = value;
                    break;
            }
        }

        internal void SetChildren(IEnumerable<HierarchicalData> items)
        {
            this.children.Clear();
            this.children.AddRange(items);
            if (this.Value == 0)
            {
                this.Value = this.children.Sum(c => c.Value);
            }
        }
    }

    /// <summary>
    /// Copies the value at <see cref="SourcePath"/> of a source object of type
    /// <see cref="SourceTypeName"/> into the node property <see cref="TargetProperty"/>
    /// (Value, Label or ToolTip), formatted by <see cref="Format"/> when set.
    /// </summary>
    public class SelectDescriptor
    {
        public string SourceTypeName { get; set; }

        public string SourcePath { get; set; }

        public string TargetProperty { get; set; }

        public string Format { get; set; }

        internal virtual void Apply(object item, HierarchicalData data)
        {
            object value = TreeMapData.ReadPath(item, this.SourcePath);
            data.SetValue(this.TargetProperty, string.IsNullOrEmpty(this.Format) ? value : TreeMapData.Format(value, this.Format));
        }
    }

    /// <summary>
    /// Projects the collection at <see cref="SelectDescriptor.SourcePath"/> into the node's
    /// children, with <see cref="SelectDescriptors"/>.
    /// </summary>
    public class HierarchySelectDescriptor : SelectDescriptor
    {
        public SelectDescriptorCollection SelectDescriptors { get; set; }

        internal override void Apply(object item, HierarchicalData data)
        {
            IEnumerable items = TreeMapData.ReadPath(item, this.SourcePath) as IEnumerable;
            if (items != null && this.SelectDescriptors != null)
            {
                data.SetChildren(items.Cast<object>().Select(child => HierarchicalData.Project(child, this.SelectDescriptors)).ToList());
            }
        }
    }

    /// <summary>
    /// The select descriptors of a tree map, and the node type they project into.
    /// </summary>
    public class SelectDescriptorCollection : RadObservableCollection<SelectDescriptor>
    {
        public Type ProjectedType { get; set; }
    }

    /// <summary>
    /// The tree map's view of its items source: each source object projected into a
    /// <see cref="HierarchicalData"/> node; it follows the source's changes.
    /// </summary>
    public class HierarchicalDataCollectionView : ObservableCollection<TreeMapData>
    {
        private readonly IEnumerable source;
        private SelectDescriptorCollection selectDescriptors = new SelectDescriptorCollection();

        public HierarchicalDataCollectionView(IEnumerable source)
        {
            this.source = source;
            var notifying = source as INotifyCollectionChanged;
            if (notifying != null)
            {
                notifying.CollectionChanged += (s, e) => this.Reload();
            }

            this.Reload();
        }

        public SelectDescriptorCollection SelectDescriptors
        {
            get
            {
                return this.selectDescriptors;
            }

            set
            {
                this.selectDescriptors = value ?? new SelectDescriptorCollection();
                this.Reload();
            }
        }

        private void Reload()
        {
            this.Clear();
            foreach (object item in this.source)
            {
                this.Add(HierarchicalData.Project(item, this.selectDescriptors));
            }
        }
    }
}
