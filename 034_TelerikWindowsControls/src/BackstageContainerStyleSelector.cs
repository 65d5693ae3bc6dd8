namespace Telerik.Windows.Controls
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;

	/// <summary>
    /// Defines custom style for specific Type.
	/// </summary>
	[ContentProperty("ContainerStyle")]
    public class BackstageContainerStyle
    {
		/// <summary>
		/// Gets or sets the name of the type.
		/// </summary>
		/// <value>The name of the type.</value>
        public string TypeName
        {
            get;
            set;
        }

		/// <summary>
		/// Gets or sets the container style.
		/// </summary>
		/// <value>The container style.</value>
        public Style ContainerStyle
        {
            get;
            set;
        }
    }

	/// <summary>
    /// Defines style for specific Type.
	/// </summary>
	[ContentProperty("ContainerStyles")]
    public class BackstageContainerStyleSelector : StyleSelector
    {
		/// <summary>
		/// Initializes a new instance of the <see cref="BackstageContainerStyleSelector"/> class.
		/// </summary>
        public BackstageContainerStyleSelector()
        {
            // Starts empty, so items added in markup fill this list as the content property.
            this.ContainerStyles = new List<BackstageContainerStyle>();
        }

        /// <summary>
        /// Gets the container styles.
        /// </summary>
        /// <value>The container styles.</value>
        public IList ContainerStyles { get; private set; }

		/// <summary>
		/// Selects the style for the specified item.
		/// </summary>
		/// <param name="item">The item.</param>
		/// <param name="container">The container.</param>
        public override Style SelectStyle(object item, System.Windows.DependencyObject container)
        {           
            Style style = null;
            RadRibbonBackstageItem viewItem = container as RadRibbonBackstageItem;
            // Only group separators get a style; every other container gets null, which leaves it
            // the default.
            if (viewItem != null && viewItem.IsGroupSeparator)
            {
                // The first entry is always used, and its TypeName is never checked.
                style = (this.ContainerStyles[0] as BackstageContainerStyle).ContainerStyle;
            }

            return style;
        }
    }
}
