namespace Telerik.Windows.Controls
{
    using System.Collections.ObjectModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using Telerik.Windows.Controls.GridView;

    /// <summary>
    /// Allows grouping of columns into multilevel headers.
    /// </summary>
    [ContentProperty("ChildGroups")]
    public class GridViewColumnGroup : System.Windows.DependencyObject
    {
        /// <summary>
        /// Identifies the <see cref="Header"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(GridViewColumnGroup), new PropertyMetadata(null));

        /// <summary>
        /// Identifies the <see cref="HeaderTemplate"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty HeaderTemplateProperty = DependencyProperty.Register("HeaderTemplate", typeof(DataTemplate), typeof(GridViewColumnGroup), new PropertyMetadata(GridViewDataControl.FixMemoryLeakOnDataTemplateChanged));

        /// <summary>
        /// Identifies the <see cref="HeaderStyle"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty HeaderStyleProperty = DependencyPropertyExtensions.Register("HeaderStyle", typeof(Style), typeof(GridViewColumnGroup), new PropertyMetadata());

        /// <summary>
        /// Created once in the constructor and exposed without a setter, so XAML content and code
        /// always add to this same instance.
        /// </summary>
        private ObservableCollection<GridViewColumnGroup> childGroups;

        /// <summary>
        /// Initializes a new instance of the <see cref="GridViewColumnGroup" /> class.
        /// </summary>
        public GridViewColumnGroup()
        {
            // Because ChildGroups is the content property, nested groups declared in XAML are
            // added here; nesting them builds the multi-level header tree.
            childGroups = new ObservableCollection<GridViewColumnGroup>();
        }

        /// <summary>
        /// Gets or sets the object that represents the header of the column group.
        /// The header may belong to the parent of the group.
        /// </summary>
        public object Header
        {
            // Header is typed as object, so any value, including a UI element, can be shown;
            // HeaderTemplate then decides how it is rendered.
            get { return this.GetValue(HeaderProperty); }
            set { this.SetValue(HeaderProperty, value); }
        }

        /// <summary>
        /// Gets or sets the name of the group.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets the collection of child groups.
        /// </summary>
        public ObservableCollection<GridViewColumnGroup> ChildGroups
        {
            // Returns the live collection; callers mutate it in place rather than replacing it.
            get { return this.childGroups; }
        }

        /// <summary>
        /// Gets or sets the content template of the header of the GridViewColumnGroup.
        /// </summary>
        public DataTemplate HeaderTemplate
        {
            // Changes to this property run the grid's template-changed callback registered in the
            // metadata above.
            get { return (DataTemplate)this.GetValue(HeaderTemplateProperty); }
            set { this.SetValue(HeaderTemplateProperty, value); }
        }

        /// <summary>
        /// Gets or sets the Style of the GridViewColumnGroup's header.
        /// </summary>
        public Style HeaderStyle
        {
            get { return (Style)this.GetValue(HeaderStyleProperty); }
            set { this.SetValue(HeaderStyleProperty, value); }
        }
    }
}
