using System;
using System.Windows;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Arguments of the <c>ParseDateTime</c> event.
    /// </summary>
    public class ParseDateTimeEventArgs : RadRoutedEventArgs
    {
        /// <summary>
        /// Creates a new instance of the <see cref="ParseDateTimeEventArgs"/> class. 
        /// </summary>
        public ParseDateTimeEventArgs(RoutedEvent routedEvent, string text, DateTime previousValue, DateTime? result, bool isSuccessful)
            : base(routedEvent)
        {
            // Only Result and IsParsingSuccessful have public setters. A ParseDateTime handler can
            // replace the outcome, while the text and previous value stay fixed.
            this.TextToParse = text;
            this.PreviousValue = previousValue;
            // Result is nullable, so it can be cleared independently of IsParsingSuccessful.
            this.Result = result;
            this.IsParsingSuccessful = isSuccessful;
        }

        /// <summary>
        /// Gets the String representation that should be parsed.
        /// </summary>
        public string TextToParse { get; private set; }

        /// <summary>
        /// Gets the DateTime that was previously contained in the DateTimePicker.
        /// </summary>
        public DateTime PreviousValue { get; private set; }

        /// <summary>
        /// Gets or sets the Result of the parsing. Parsing of the Date part was successful if the Value is null or parsed DateTime otherwise.
        /// </summary>
        public DateTime? Result { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the parsing was successful.
        /// </summary>
        public bool IsParsingSuccessful { get; set; }

    }
}
