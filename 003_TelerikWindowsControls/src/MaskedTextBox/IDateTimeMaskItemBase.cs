using System;
namespace Telerik.Windows.Controls.MaskedTextBox
{
    internal interface IDateTimeMaskItemBase
    {
        /// <summary>
        /// Returns a boolean that determines if the item can be edited.
        /// </summary>
        bool CanEdit { get; }

        /// <summary>
        /// Returns this item's text for the given date and time.
        /// </summary>
        string DateParser(DateTime formattedDateTime);
    }
}
