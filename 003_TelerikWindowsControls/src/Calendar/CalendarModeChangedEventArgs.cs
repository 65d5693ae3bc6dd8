using System.Windows;

namespace Telerik.Windows.Controls.Calendar
{
    /// <summary>
    /// Contains arguments for the <see cref="RadCalendar.ModeChanged"/> event.
    /// </summary>
    public class CalendarModeChangedEventArgs : RadRoutedEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CalendarModeChangedEventArgs"/> class.
        /// </summary>
        /// <param name="routedEvent">The event being raised.</param>
        /// <param name="source">The source element.</param>
        /// <param name="oldMode">The old mode.</param>
        /// <param name="newMode">The new mode.</param>
        public CalendarModeChangedEventArgs(RoutedEvent routedEvent, object source, DisplayMode oldMode, DisplayMode newMode)
            : base(routedEvent, source)
        {
            // Both modes are set once here. The private setters keep them read-only for handlers.
            this.OldMode = oldMode;
            this.NewMode = newMode;
        }

        /// <summary>
        /// Gets the new mode.
        /// </summary>
        /// <value>The new mode.</value>
        public DisplayMode NewMode { get; private set; }

        /// <summary>
        /// Gets the old mode.
        /// </summary>
        /// <value>The old mode.</value>
        public DisplayMode OldMode { get; private set; }
    }
}
