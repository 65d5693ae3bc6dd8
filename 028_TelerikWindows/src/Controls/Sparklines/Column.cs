using System;
using System.ComponentModel;
using System.Windows;

namespace Telerik.Windows.Controls.Sparklines
{
    /// <summary>
    /// Represents a visual columns control for presenting spark Column data points.
    /// </summary>
    public class Column : SparklineItemBase
    {
        #region Constructors

        static Column()
        {
            // Columns resolve their own default style instead of inheriting the one from
            // SparklineItemBase.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(Column), new FrameworkPropertyMetadata(typeof(Column)));
        }

        /// <summary>
        /// Initializes a new instance of the Column class
        /// </summary>
        public Column()
        {
        }

        #endregion Constructors

        #region Protected Methods

        /// <summary>
        /// Raises the Initialized event. This method is invoked whenever IsInitialized is set to true internally.
        /// </summary>
        [Description("Raises the E:System.Windows.FrameworkElement.Initialized event. This method is invoked whenever P:System.Windows.FrameworkElement.IsInitialized is set to true internally.")]
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // Setting the key again after initialization lets StyleManager themes find the Column
            // style as well.
            StyleManager.SetDefaultStyleKey(this, typeof(Column));
        }

        #endregion Protected Methods
    }
}
