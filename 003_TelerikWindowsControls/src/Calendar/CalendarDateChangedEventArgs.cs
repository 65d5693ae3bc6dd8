using System;
using System.Runtime.CompilerServices;
using System.Windows;

namespace Telerik.Windows.Controls.Calendar
{
    /// <summary>
    /// Event args used when the SelectedDate property changed.
    /// </summary>
    public class CalendarDateChangedEventArgs : RadRoutedEventArgs
    {
        /// <summary>
        /// The constructor is internal, so only the library creates these args. Either date may be
        /// null.
        /// </summary>
        internal CalendarDateChangedEventArgs(RoutedEvent routedEvent, object source, DateTime? removedDate, DateTime? addedDate)
            : base(routedEvent, source)
        {
            this.RemovedDate = removedDate;
            this.AddedDate = addedDate;
        }

        /// <summary>
        /// The value of the property after the changed.
        /// </summary>
        public DateTime? AddedDate { get; private set; }

        /// <summary>
        /// The value of the property before the changed.
        /// </summary>
        public DateTime? RemovedDate { get; private set; }
    }
}
