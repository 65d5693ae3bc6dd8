using System.ComponentModel;
using System.Windows;
using System.Windows.Data;

namespace Telerik.Windows.Controls.Sparklines
{
    /// <summary>
    /// ColumnsContainer.
    /// </summary>
    public class ColumnsContainer : IndicatorsContainerBase<Column, ColumnsPanel>
    {
        #region Fields

        /// <summary>
        /// Identifies the ColumnLayoutMode dependency property.
        /// </summary>
        public static readonly DependencyProperty ColumnLayoutModeProperty
            = DependencyProperty.Register("ColumnLayoutMode", typeof(ColumnLayoutMode), typeof(ColumnsContainer), new PropertyMetadata());

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ColumnsContainer"/> class.
        /// </summary>
        public ColumnsContainer()
            : base()
        {
            // The panel's layout mode is bound to this container's property so that setting it on
            // the container reaches the panel.
            var binding = new Binding("ColumnLayoutMode");
            binding.Source = this;
            this.HostPanel.SetBinding(ColumnsPanel.ColumnLayoutModeProperty, binding);
        }

        #endregion Constructors 

        #region Public Properties

        /// <summary>
        /// Gets or sets a value indicating how adjacent columns are positioned.
        /// </summary>
        [Description("Gets or sets the ColumnLayoutMode")]
        public ColumnLayoutMode ColumnLayoutMode
        {
            get { return (ColumnLayoutMode)this.GetValue(ColumnLayoutModeProperty); }
            set { this.SetValue(ColumnLayoutModeProperty, value); }
        }

        /// <summary>
        /// Gets a value indicating the ColumnsPanel.
        /// </summary>
        internal ColumnsPanel ColumnsPanel
        {
            get
            {
                return this.HostPanel;
            }
        }

        #endregion Public Properties
    }
}
