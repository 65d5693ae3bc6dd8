using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls.Primitives;
using Telerik.Windows.Input;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Represents a control that allows the user to select a date value.
    /// </summary>
    [TelerikToolboxCategory("Input")]
    [Themable]
	public class RadDatePicker : RadDateTimePicker, IThemable
	{
		/// <summary>
        /// Creates a new instance of the <see cref="RadDatePicker"/> class.
        /// </summary>
        public RadDatePicker()
        {
            // The calendar display starts on the first day of the current month, whatever the day
            // today is.
            this.DisplayDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            this.InputMode = InputMode.DatePicker;
        }
	}
}
