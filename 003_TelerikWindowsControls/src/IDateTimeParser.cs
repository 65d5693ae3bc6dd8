/*
 * Declares an internal contract that turns text into a DateTime using a format info and a picker
 * format.
 */
using System;
using System.Globalization;

namespace Telerik.Windows.Controls
{
    internal interface IDateTimeParser
    {
        DateTimeFormatInfo DateTimeFormat { get; set; }

        DateTimePickerFormat Format { get; set; }

        bool TryParse(string value, out DateTime result, DateTime current);
    }
}
