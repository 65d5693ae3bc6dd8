using System;
using System.ComponentModel;
using System.Windows;

namespace Telerik.Windows.Controls.Sparklines
{
	/// <summary>
	/// Represents an item hosted in <see cref="IndicatorsContainer"/>.
	/// </summary>
    public class IndicatorItem : SparklineItemBase
    {
        static IndicatorItem()
        {
            // Points the default style lookup at this type instead of the base class.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IndicatorItem), new FrameworkPropertyMetadata(typeof(IndicatorItem)));
        }

		/// <summary>
		/// Initializes a new instance of the <see cref="IndicatorItem"/> class.
		/// </summary>
        public IndicatorItem()
        {
        }

		/// <summary>
		/// Raises the <see cref="FrameworkElement.Initialized"/> event. This method is invoked whenever <see cref="FrameworkElement.IsInitialized"/> is set to true internally.
		/// </summary>
        [Description("Raises the E:System.Windows.FrameworkElement.Initialized event. This method is invoked whenever P:System.Windows.FrameworkElement.IsInitialized is set to true internally.")]
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // StyleManager's default style key is set after base initialization so themes resolve
            // the style by this type.
            StyleManager.SetDefaultStyleKey(this, typeof(IndicatorItem));
        }
    }
}
