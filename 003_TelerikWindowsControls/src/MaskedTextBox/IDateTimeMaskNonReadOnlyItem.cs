using System;
namespace Telerik.Windows.Controls.MaskedTextBox
{
    /// <summary>
    /// This class contains the methods that need to be implemented by all (date and time) mask items that can be edited.
    /// </summary>
    internal interface IDateTimeMaskNonReadOnlyItem
    {
        /// <summary>
        /// Creates an editor item.
        /// </summary>
        IDateTimeMaskItemEditorBase SetAssociatedEditor(DateTime editedDateTime);

        /// <summary>
        /// Returns a new DateTime with this item's part set to result.
        /// </summary>
        DateTime SetItem(int result, DateTime editedDateTime);
    }
}
