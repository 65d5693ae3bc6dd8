using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace Telerik.Windows.Controls.Timeline
{
    /// <summary>
    /// Represents a Timeline element that can visualize a data item.
    /// </summary>
    public class TimelineItemControl : TimelineItemControlBase
    {
        static TimelineItemControl()
        {
            // Both the WPF default style key and the StyleManager key point at this type so themes
            // find its style.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(TimelineItemControl), new FrameworkPropertyMetadata(typeof(TimelineItemControl)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TimelineItemControl"/> class.
        /// </summary>
        public TimelineItemControl()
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
            StyleManager.SetDefaultStyleKey(this, typeof(TimelineItemControl));
        }
    }
}
