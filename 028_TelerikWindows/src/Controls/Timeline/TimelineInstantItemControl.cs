using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace Telerik.Windows.Controls.Timeline
{
    /// <summary>
    /// Represents a TimelineItemControl that renders as an icon without end point.
    /// </summary>
    public class TimelineInstantItemControl : TimelineItemControlBase
    {
        static TimelineInstantItemControl()
        {
            // Both the WPF default style key and the StyleManager key point at this type so themes
            // style instant items on their own.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(TimelineInstantItemControl), new FrameworkPropertyMetadata(typeof(TimelineInstantItemControl)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TimelineInstantItemControl"/> class.
        /// </summary>
        public TimelineInstantItemControl()
            : base()
        {
        }

        /// <summary>
        /// Overrides the behavior for Silverlight/WPF
        /// </summary>
        [Description("Raises the E:System.Windows.FrameworkElement.Initialized event. This method is invoked whenever P:System.Windows.FrameworkElement.IsInitialized is set to true internally.")]
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            StyleManager.SetDefaultStyleKey(this, typeof(TimelineInstantItemControl));
        }
    }
}
