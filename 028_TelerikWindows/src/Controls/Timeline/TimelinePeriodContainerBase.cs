using System;
using Telerik.Windows.Controls.TimeBar;

namespace Telerik.Windows.Controls.Timeline
{
    /// <summary>
    /// Represents a container that Holds TimelinePeriodControl instances.	
    /// </summary>
    [Obsolete("This class is obsolete and will be removed. Use TimeIntervalContainerBase instead.")]
    public abstract class TimelinePeriodContainerBase : TimeIntervalContainerBase
    {
        /// <summary>
        /// Initializes a new instance of the TimelinePeriodContainerBase class.
        /// </summary>
        protected TimelinePeriodContainerBase()
        {
        }
    }
}
