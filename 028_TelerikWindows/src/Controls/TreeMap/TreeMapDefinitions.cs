namespace Telerik.Windows.Controls.TreeMap
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using Telerik.Windows.Data;

    /// <summary>
    /// Tells which tree map items a mapping or a layout strategy is for.
    /// </summary>
    public abstract class MarkerBase
    {
    }

    /// <summary>
    /// Marks the items of one source type (by short type name); the empty name marks the root.
    /// </summary>
    public class NodeMarker : MarkerBase
    {
        public NodeMarker(string typeName)
        {
            this.TypeName = typeName ?? string.Empty;
        }

        public string TypeName { get; private set; }

        public static NodeMarker CreateRootItemMarker()
        {
            return new NodeMarker(string.Empty);
        }
    }

    /// <summary>
    /// Marks the pivot map items of one group level: 0 for the root, 1 for the top groups, and -1
    /// (level not set) for the leaves.
    /// </summary>
    public class GroupMarker : MarkerBase
    {
        private GroupMarker(int groupLevel, bool isGroupLevelSet)
        {
            this.GroupLevel = groupLevel;
            this.IsGroupLevelSet = isGroupLevelSet;
        }

        public int GroupLevel { get; private set; }

        public bool IsGroupLevelSet { get; private set; }

        public static GroupMarker CreateRootGroupMarker()
        {
            return new GroupMarker(0, true);
        }

        public static GroupMarker CreateGroupMarker(int groupLevel)
        {
            return new GroupMarker(groupLevel, true);
        }

        public static GroupMarker CreateLeafGroupMarker()
        {
            return new GroupMarker(-1, false);
        }
    }

    /// <summary>
    /// Something applied to the tree map items its marker selects.
    /// </summary>
    public abstract class MappingBase : DependencyObject
    {
        public MarkerBase Marker { get; set; }
    }

    /// <summary>
    /// A mapping that sets something on each item it selects.
    /// </summary>
    public abstract class ObjectMappingBase : MappingBase
    {
        protected internal abstract void Apply(RadTreeMapItem item);
    }

    /// <summary>
    /// Gives the selected items a style.
    /// </summary>
    public class StyleMapping : ObjectMappingBase
    {
        public static readonly DependencyProperty ItemStyleProperty = DependencyProperty.Register("ItemStyle", typeof(Style), typeof(StyleMapping), new PropertyMetadata(null));

        public Style ItemStyle
        {
            get { return (Style)this.GetValue(ItemStyleProperty); }
            set { this.SetValue(ItemStyleProperty, value); }
        }

        protected internal override void Apply(RadTreeMapItem item)
        {
            if (this.ItemStyle != null)
            {
                item.Style = this.ItemStyle;
            }
        }
    }

    public class ObjectMappingCollection : ObservableCollection<ObjectMappingBase>
    {
    }

    /// <summary>
    /// Says which tree map items its marker selects.
    /// </summary>
    public abstract class DataMappingSelector
    {
        public abstract bool IsDataMappingEligible(MappingBase mapping, RadTreeMapItem item);
    }

    /// <summary>
    /// Describes the nodes made from the source objects of one type: where their value, label,
    /// tooltip and children are read, and how they look and lay out their children.
    /// </summary>
    public class TypeDefinition : INotifyPropertyChanged
    {
        private string targetTypeName;
        private string valuePath;
        private string labelPath;
        private string toolTipPath;
        private string childrenPath;
        private DataTemplate itemTemplate;
        private Style itemStyle;
        private LayoutStrategyBase layoutStrategy;

        public TypeDefinition()
        {
            this.Mappings = new ObjectMappingCollection();
            this.Mappings.CollectionChanged += (s, e) => this.MarkMappings();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string TargetTypeName
        {
            get { return this.targetTypeName; }
            set { this.targetTypeName = value; this.MarkMappings(); this.OnPropertyChanged("SelectDescriptors"); }
        }

        public string ValuePath
        {
            get { return this.valuePath; }
            set { this.valuePath = value; this.OnPropertyChanged("SelectDescriptors"); }
        }

        public string LabelPath
        {
            get { return this.labelPath; }
            set { this.labelPath = value; this.OnPropertyChanged("SelectDescriptors"); }
        }

        public string ToolTipPath
        {
            get { return this.toolTipPath; }
            set { this.toolTipPath = value; this.OnPropertyChanged("SelectDescriptors"); }
        }

        public string ChildrenPath
        {
            get { return this.childrenPath; }
            set { this.childrenPath = value; this.OnPropertyChanged("SelectDescriptors"); }
        }

        public DataTemplate ItemTemplate
        {
            get { return this.itemTemplate; }
            set { this.itemTemplate = value; this.OnPropertyChanged("ItemTemplate"); }
        }

        public Style ItemStyle
        {
            get
            {
                return this.itemStyle;
            }

            set
            {
                this.itemStyle = value;
                this.StyleMapping = value == null ? null : new StyleMapping { ItemStyle = value };
                this.MarkMappings();
                this.OnPropertyChanged("ItemStyle");
            }
        }

        public LayoutStrategyBase LayoutStrategy
        {
            get { return this.layoutStrategy; }
            set { this.layoutStrategy = value; this.MarkMappings(); this.OnPropertyChanged("LayoutStrategy"); }
        }

        public ObjectMappingCollection Mappings { get; private set; }

        public StyleMapping StyleMapping { get; private set; }

        /// <summary>
        /// Gets the descriptors that project an object of the target type into a node.
        /// </summary>
        public IEnumerable<SelectDescriptor> SelectDescriptors
        {
            get
            {
                var descriptors = new List<SelectDescriptor>();
                if (!string.IsNullOrEmpty(this.ValuePath))
                {
                    descriptors.Add(new SelectDescriptor { SourceTypeName = this.TargetTypeName, SourcePath = this.ValuePath, TargetProperty = "Value" });
                }

                if (!string.IsNullOrEmpty(this.LabelPath))
                {
                    descriptors.Add(new SelectDescriptor { SourceTypeName = this.TargetTypeName, SourcePath = this.LabelPath, TargetProperty = "Label" });
                }

                if (!string.IsNullOrEmpty(this.ToolTipPath))
                {
                    descriptors.Add(new SelectDescriptor { SourceTypeName = this.TargetTypeName, SourcePath = this.ToolTipPath, TargetProperty = "ToolTip" });
                }

                if (!string.IsNullOrEmpty(this.ChildrenPath))
                {
                    descriptors.Add(new HierarchySelectDescriptor { SourceTypeName = this.TargetTypeName, SourcePath = this.ChildrenPath });
                }

                return descriptors;
            }
        }

        private void MarkMappings()
        {
            foreach (MappingBase mapping in this.Mappings.Cast<MappingBase>().Concat(new MappingBase[] { this.StyleMapping, this.LayoutStrategy }).Where(m => m != null))
            {
                mapping.Marker = new NodeMarker(this.TargetTypeName);
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            var handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    public class TypeDefinitionCollection : ObservableCollection<TypeDefinition>
    {
    }

    /// <summary>
    /// One grouping level of the pivot map: the member the flat data is grouped by, and how the
    /// groups of this level look and lay out their children.
    /// </summary>
    public class GroupDefinition : INotifyPropertyChanged
    {
        private int groupLevel;
        private Style itemStyle;
        private LayoutStrategyBase layoutStrategy;

        public GroupDefinition()
        {
            this.Mappings = new ObjectMappingCollection();
            this.Mappings.CollectionChanged += (s, e) => this.MarkMappings();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets or sets the member to group by; it sets <see cref="GroupDescriptor"/>.
        /// </summary>
        public string Member
        {
            get { return this.GroupDescriptor == null ? null : this.GroupDescriptor.Member; }
            set { this.GroupDescriptor = string.IsNullOrEmpty(value) ? null : new GroupDescriptor { Member = value }; }
        }

        public GroupDescriptor GroupDescriptor { get; set; }

        /// <summary>
        /// Gets or sets the level of this definition, 1 for the first; the pivot map sets it.
        /// </summary>
        public int GroupLevel
        {
            get { return this.groupLevel; }
            set { this.groupLevel = value; this.MarkMappings(); }
        }

        public Style ItemStyle
        {
            get { return this.itemStyle; }
            set { this.itemStyle = value; this.StyleMapping = value == null ? null : new StyleMapping { ItemStyle = value }; }
        }

        public StyleMapping StyleMapping { get; private set; }

        public LayoutStrategyBase LayoutStrategy
        {
            get
            {
                return this.layoutStrategy;
            }

            set
            {
                this.layoutStrategy = value;
                this.MarkMappings();
                var handler = this.PropertyChanged;
                if (handler != null)
                {
                    handler(this, new PropertyChangedEventArgs("LayoutStrategy"));
                }
            }
        }

        public ObjectMappingCollection Mappings { get; private set; }

        private void MarkMappings()
        {
            foreach (MappingBase mapping in this.Mappings.Cast<MappingBase>().Concat(new MappingBase[] { this.LayoutStrategy }).Where(m => m != null))
            {
                mapping.Marker = GroupMarker.CreateGroupMarker(this.groupLevel);
            }
        }
    }

    public class GroupDefinitionCollection : ObservableCollection<GroupDefinition>
    {
    }

    /// <summary>
    /// Lays the children of the items its marker selects out in a rectangle, each child getting
    /// an area in proportion to its value.
    /// </summary>
    public abstract class LayoutStrategyBase : MappingBase
    {
        /// <summary>
        /// Returns one rectangle per value, in the order of the values.
        /// </summary>
        public abstract IList<Rect> Layout(IList<double> values, Rect bounds);
    }

    /// <summary>
    /// The squarified layout: children, largest first, are stacked in rows along the shorter side
    /// while that keeps the rectangles closer to squares.
    /// </summary>
    public class SquarifiedStrategy : LayoutStrategyBase
    {
        public override IList<Rect> Layout(IList<double> values, Rect bounds)
        {
            var rects = new Rect[values.Count];
            double total = values.Sum(v => Math.Max(0, v));
            if (total <= 0 || bounds.Width <= 0 || bounds.Height <= 0)
            {
                return rects;
            }

            double scale = bounds.Width * bounds.Height / total;
            var order = Enumerable.Range(0, values.Count).OrderByDescending(i => values[i]).ToList();
            Rect free = bounds;
            int start = 0;
            while (start < order.Count)
            {
                double side = Math.Min(free.Width, free.Height);
                int end = start + 1;
                double worst = Worst(order, values, start, end, side, scale);
                while (end < order.Count)
                {
                    double next = Worst(order, values, start, end + 1, side, scale);
                    if (next > worst)
                    {
                        break;
                    }

                    worst = next;
                    end++;
                }

                double rowArea = 0;
                for (int i = start; i < end; i++)
                {
                    rowArea += Math.Max(0, values[order[i]]) * scale;
                }

                double thickness = side > 0 ? rowArea / side : 0;
                double position = 0;
                bool alongWidth = free.Width >= free.Height;
                for (int i = start; i < end; i++)
                {
                    double length = thickness > 0 ? Math.Max(0, values[order[i]]) * scale / thickness : 0;
                    rects[order[i]] = alongWidth
                        ? new Rect(free.X, free.Y + position, thickness, length)
                        : new Rect(free.X + position, free.Y, length, thickness);
                    position += length;
                }

                free = alongWidth
                    ? new Rect(free.X + thickness, free.Y, Math.Max(0, free.Width - thickness), free.Height)
                    : new Rect(free.X, free.Y + thickness, free.Width, Math.Max(0, free.Height - thickness));
                start = end;
            }

            return rects;
        }

        private static double Worst(IList<int> order, IList<double> values, int start, int end, double side, double scale)
        {
            double sum = 0;
            double max = 0;
            double min = double.MaxValue;
            for (int i = start; i < end; i++)
            {
                double area = Math.Max(0, values[order[i]]) * scale;
                sum += area;
                max = Math.Max(max, area);
                min = Math.Min(min, area);
            }

            if (sum <= 0 || min <= 0)
            {
                return double.MaxValue;
            }

            double side2 = side * side;
            double sum2 = sum * sum;
            return Math.Max(side2 * max / sum2, sum2 / (side2 * min));
        }
    }
}
