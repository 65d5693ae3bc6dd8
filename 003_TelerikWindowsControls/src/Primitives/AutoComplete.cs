using System.Collections;

namespace Telerik.Windows.Controls.Primitives
{
    /// <summary>
    /// Specifies how the auto complete behaves.
    /// </summary>
    public enum AutoCompleteMode
    {
        /// <summary>
        /// Suggest shows a drop down, Append completes the text inline, SuggestAppend does both.
        /// </summary>
        Suggest,
        Append,
        SuggestAppend
    }

    /// <summary>
    /// Specifies how many items can be selected.
    /// </summary>
    public enum AutoCompleteSelectionMode
    {
        Single,
        Multiple
    }

    internal interface IAutocompleteInteraction
    {
        IEnumerable FilteredItems { get; set; }

        string SearchText { get; }

        bool IsDropDownOpen { get; set; }

        object SelectedItem { get; set; }

        IEnumerable SelectedItems { get; set; }

        /// <summary>
        /// The returned bool may be used to cancel population.
        /// </summary>
        bool OnPopulating(string text);

        void OnPopulated(string text);

        /// <summary>
        /// Creates the SelectedItems collection only when needed.
        /// </summary>
        void InitializeSelectedItemsCollectionIfRequired();

        IEnumerable GetSelectedItems();
    }
}
