using System;
using System.ComponentModel;
using System.Globalization;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// A date time picker that lets users select or input a time only.
    /// </summary>
    [TelerikToolboxCategoryAttribute(ToolboxCategoryAttribute.Input)]
    [Themable]
    public class RadTimePicker : RadDateTimePicker
    {
        /// <summary>
        /// Creates a new instance of the <see cref="RadTimePicker"/> control.
        /// </summary>
        public RadTimePicker()
            : base()
        {
            // Set in the constructor, so time-only mode is the default; later assignments can
            // still change it.
            this.InputMode = InputMode.TimePicker;
            this.DateTimeWatermarkContent = LocalizationManager.GetString("EnterTime");
        }
    }

    /// <summary>
    /// Converts strings to <see cref="TimeSpan"/> values.
    /// </summary>
    public class TimeSpanConverter : TypeConverter
    {
        /// <summary>
        /// Returns whether the source type can be converted.
        /// </summary>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string);
        }

        /// <summary>
        /// Converts the string to a <see cref="TimeSpan"/>.
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // Parses with TimeSpan.Parse, ignoring the culture argument. Text that is not a valid
            // time span throws FormatException.
            return TimeSpan.Parse((string)value);
        }
    }
}
