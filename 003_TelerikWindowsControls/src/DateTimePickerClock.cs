using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Represents a control that displays a list of <see cref="TimeSpan"/> values.
    /// </summary>
    public class DateTimePickerClock : RadClock
    {
        /// <summary>
        /// Creates a new instance of the <see cref="DateTimePickerClock"/> class.
        /// </summary>
        public DateTimePickerClock()
        {
            // This is registered with handledEventsToo. Mouse-down inside the clock is always
            // marked handled, even if already handled, so ordinary handlers further up don't
            // react.
            this.AddHandler(DateTimePickerClock.MouseLeftButtonDownEvent, new MouseButtonEventHandler((s, e) => { e.Handled = true; }), true);
        }

        /// <summary>
        /// Generates the items source of the underlying <see cref="RadClock"/> presenter.
        /// </summary>
        protected override System.Collections.IEnumerable GenerateItemsSource()
        {
            // A null source or one that is not TimeSpan values falls back to the base generator.
            if (this.ItemsSource == null || !(this.ItemsSource is IEnumerable<TimeSpan>))
            {
                return base.GenerateItemsSource();
            }

            IEnumerable<TimeSpan> items = this.ItemsSource as IEnumerable<TimeSpan>;
            // StartTime and EndTime are both inclusive bounds.
            return items.Where(t => t <= EndTime && t >= StartTime);
        }
    }
}
