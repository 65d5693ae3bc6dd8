using System;
using Telerik.Windows.Controls.TimeBar;

namespace Telerik.Windows.Controls.Timeline
{
    /// <summary>
    /// Represents a control visualizing a TimelinePeriod instance.
    /// </summary>
    [Obsolete("This class is obsolete and will be removed. Use TimeIntervalControlBase instead.")]
    public abstract class TimelinePeriodControlBase : TimeIntervalControlBase
    {
        /// <summary>
        /// Initializes a new instance of the TimelinePeriodControlBase class.
        /// </summary>
        protected TimelinePeriodControlBase()
        {
        }       
    }
}
