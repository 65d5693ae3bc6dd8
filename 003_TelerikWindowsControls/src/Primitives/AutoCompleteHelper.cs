/*
 * Drives an autocomplete control through an IAutocompleteInteraction by pairing a selection-mode
 * object and an autocomplete-mode object, each built from an enum and rebuilt whenever that enum
 * changes. Text typed by the user arrives from the text source and runs Populate. Populate filters
 * the items, stores the results on the interaction, drops a highlight that is no longer in the
 * results, and then opens or closes the drop-down. When the highlighted index changes, the helper
 * moves the list control's selected item to match. When the selection changes, the helper clears
 * the filtered items and copies the selected item back to the interaction. The selection mode must
 * exist before the autocomplete mode, because each new autocomplete mode is handed the current
 * selection mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls.Primitives;

namespace Telerik.Windows.Controls.Primitives
{
    /// <summary>
    /// Owns the current SelectionMode and AutoCompleteMode and their event subscriptions, and
    /// disposes the old object each time one is replaced.
    /// </summary>
    internal class AutoCompleteHelper
    {
        /// <summary>
        /// Source of the selected items, filtered items and drop-down state, and the gate that can
        /// cancel population; it must be set before InitializeSelectionMode runs, because that
        /// method reads from it.
        /// </summary>
        private IAutocompleteInteraction autoCompleteObject;
        private ListControl listControl;
        /// <summary>
        /// Called again on every Populate, so each filter pass sees the current item list.
        /// </summary>
        private Func<System.Collections.IList> getItems;
        private string textSearchPath;
        /// <summary>
        /// Stays null until UpdateTextSource is called, so both modes start without a text source.
        /// </summary>
        private ITextSource textSource;
        private TextSearchMode textSearchMode;
        private AutoCompleteSelectionMode selectionModeEnum;
        private AutoCompleteMode autoCompleteModeEnum;

        /// <summary>
        /// Initializes a new instance of the <see cref="AutoCompleteHelper" /> class.
        /// </summary>
        /// <param name="autocompleteInteraction">The autocomplete interaction.</param>
        /// <param name="getItems">The get items.</param>
        /// <param name="textSearchPath">The text search path.</param>
        /// <param name="textSearchMode">The text search mode.</param>
        /// <param name="selectionMode">The selection mode.</param>
        /// <param name="autoCompleteMode">The automatic complete mode.</param>
        /// <param name="filteringBehavior">The filtering behavior.</param>
        public AutoCompleteHelper(IAutocompleteInteraction autocompleteInteraction, Func<System.Collections.IList> getItems, string textSearchPath, TextSearchMode textSearchMode, AutoCompleteSelectionMode selectionMode, AutoCompleteMode autoCompleteMode, IFilteringBehavior filteringBehavior)
        {
            this.autoCompleteObject = autocompleteInteraction;
            this.getItems = getItems;
            this.textSearchPath = textSearchPath;
            this.textSearchMode = textSearchMode;
            this.autoCompleteModeEnum = autoCompleteMode;
            this.selectionModeEnum = selectionMode;
            this.FilteringBehavior = filteringBehavior;

            // This order is required: GetAutoCompleteMode assigns this.SelectionMode to the new
            // mode, so the selection mode has to be built first.
            this.InitializeSelectionMode();
            this.InitializeAutoCompleteMode();
        }

        /// <summary>
        /// Re-raised from OnSelectionModeSelectionChanged with the selection mode's original sender
        /// and arguments.
        /// </summary>
        public event System.Windows.Controls.SelectionChangedEventHandler SelectionChanged;

        /// <summary>
        /// Gets the filtering behavior that filters the items.
        /// </summary>
        /// <value>The filtering behavior.</value>
        public IFilteringBehavior FilteringBehavior { get; set; }

        /// <summary>
        /// Gets the autocompletemode.
        /// </summary>
        /// <value>The automatic complete mode.</value>
        public AutoCompleteModeBase AutoCompleteMode { get; set; }

        /// <summary>
        /// Gets the selection mode.
        /// </summary>
        /// <value>The selection mode.</value>
        public SelectionModeBase SelectionMode { get; set; }

        /// <summary>
        /// Gets or sets the selected item.
        /// </summary>
        /// <value>The selected item.</value>
        public object SelectedItem
        {
            get
            {
                return this.SelectionMode.SelectedItem;
            }
            set
            {
                // The != here compares object references, so a different instance that is equal by
                // value is still added to the selection.
                if (this.SelectionMode.SelectedItem != value)
                {
                    this.SelectionMode.AddToSelection(value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the selected items.
        /// </summary>
        /// <value>The selected items.</value>
        public System.Collections.IEnumerable SelectedItems
        {
            get
            {
                return this.SelectionMode.SelectedItems;
            }
            set
            {
                // Any value that is not an IList reaches the selection mode as null.
                this.SelectionMode.SelectedItems = value as System.Collections.IList;
            }
        }

        /// <summary>
        /// Write-only property; the value goes straight to the autocomplete mode and does not touch
        /// the list control, unlike HighlightItem.
        /// </summary>
        public int HighlightedIndex
        {
            set
            {
                this.AutoCompleteMode.HighlightedIndex = value;
            }
        }

        /// <summary>
        /// Handles key down from the UI.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>Returns true if the Key is handled and false in other cases.</returns>
        public bool HandleKeyDown(Key key)
        {
            bool isHandled = this.AutoCompleteMode.HandleKeyDown(key);
            return isHandled;
        }

        public void Populate(string text)
        {
            // If OnPopulating returns false, population is cancelled and the filtered items,
            // highlight and drop-down state stay as they were.
            if (!autoCompleteObject.OnPopulating(text))
            {
                return;
            }

            // When the interaction has no selected items, an empty sequence is passed instead, so
            // the filter never receives null.
            var selectedItems = autoCompleteObject.SelectedItems != null ? autoCompleteObject.SelectedItems.OfType<object>() : Enumerable.Empty<object>().ToList();
            var results = FilteringBehavior.FindMatchingItems(text, getItems(), selectedItems, textSearchPath, textSearchMode);
            autoCompleteObject.FilteredItems = results;
            AutoCompleteMode.ItemsCount = results.Count();

            // The stale highlight is cleared before the drop-down state is recomputed, and
            // OnPopulated runs only after both steps.
            InvalidateHighlightedItem(results);
            InvalidateIsDropDownOpen();

            autoCompleteObject.OnPopulated(text);
        }

        public void SaveLastTextSelectionStartAndLength()
        {
            this.AutoCompleteMode.SaveLastTextSelectionStartAndLength();
        }

        public void UpdateTextSearchPath(string path)
        {
            this.textSearchPath = path;
            // Both modes are given the same path so that their text lookups stay in step with the
            // helper's field.
            this.SelectionMode.TextSearchPath = this.textSearchPath;
            this.AutoCompleteMode.TextSearchPath = this.textSearchPath;
        }

        public void UpdateTextSearchMode(TextSearchMode mode)
        {
            // The mode is only stored here and takes effect on the next Populate call.
            this.textSearchMode = mode;
        }

        public void UpdateSelectionMode(AutoCompleteSelectionMode mode)
        {
            this.selectionModeEnum = mode;
            this.InitializeSelectionMode();
            // The autocomplete mode keeps its old instance, so the new selection mode is handed to
            // it explicitly.
            this.AutoCompleteMode.SelectionMode = this.SelectionMode;
        }

        public void UpdateTextSource(ITextSource source)
        {
            if (this.textSource != null)
            {
                this.textSource.TextChangedByUserInteraction -= this.OnTextSourceTextChangedByUserInteraction;
            }

            this.textSource = source;
            this.textSource.TextChangedByUserInteraction += this.OnTextSourceTextChangedByUserInteraction;
            this.SelectionMode.TextSource = this.textSource;
            this.AutoCompleteMode.TextSource = this.textSource;
        }

        public void UpdateListControl(ListControl control)
        {
            this.listControl = control;
        }

        public void UpdateAutoCompleteMode(AutoCompleteMode mode)
        {
            this.autoCompleteModeEnum = mode;

            // On the first call, made from the constructor, there is no mode yet to unsubscribe
            // from or dispose.
            if (this.AutoCompleteMode != null)
            {
                this.AutoCompleteMode.HighlightedIndexChanged -= this.OnAutoCompleteModeHighlightedIndexChanged;
                this.AutoCompleteMode.DropDownClosed -= this.OnAutoCompleteModeDropDownClosed;
                this.AutoCompleteMode.Dispose();
            }

            // The enum must be Suggest, SuggestAppend or Append; for any other value
            // GetAutoCompleteMode would dereference a null mode.
            this.AutoCompleteMode = this.GetAutoCompleteMode();
            this.AutoCompleteMode.HighlightedIndexChanged += this.OnAutoCompleteModeHighlightedIndexChanged;
            this.AutoCompleteMode.DropDownClosed += this.OnAutoCompleteModeDropDownClosed;
            this.AutoCompleteMode.SelectionMode = this.SelectionMode;
            this.AutoCompleteMode.TextSource = this.textSource;
        }

        public void CloseDropDown(bool selectHighlightedItem)
        {
            if (selectHighlightedItem)
            {
                // The highlighted item is committed to the selection before the drop-down is
                // closed.
                this.AutoCompleteMode.AddToSelection();
            }

            this.autoCompleteObject.IsDropDownOpen = false;
        }

        public void HighlightItem(int itemIndex)
        {
            if (this.listControl != null)
            {
                if (itemIndex >= 0 && itemIndex < this.listControl.Items.Count)
                {
                    this.listControl.SelectedItem = this.listControl.Items[itemIndex];
                }
                else
                {
                    this.listControl.SelectedItem = null;
                }

                // The highlighted item is set to whatever the list control actually selected, so
                // it is null whenever the index is out of range.
                this.AutoCompleteMode.HighlightedItem = this.listControl.SelectedItem;
            }

            this.AutoCompleteMode.HighlightedIndex = itemIndex;
        }

        public string GetSearchText()
        {
            string searchText = this.SelectionMode.GetSearchText();
            return searchText;
        }

        /// <summary>
        /// Removes the item from selection
        /// </summary>
        public void RemoveFromSelection(object item)
        {
            this.SelectionMode.RemoveFromSelection(item);
        }

        private void OnTextSourceTextChangedByUserInteraction(object sender, EventArgs e)
        {
            string text = this.SelectionMode.GetSearchText();
            this.Populate(text);
        }

        private void OnAutoCompleteModeHighlightedIndexChanged(object sender, EventArgs e)
        {
            // Keeps the list control's visual selection in line with keyboard navigation done
            // inside the autocomplete mode.
            this.HighlightItem(this.AutoCompleteMode.HighlightedIndex);
        }

        private void OnAutoCompleteModeDropDownClosed(object sender, EventArgs e)
        {
            // With the filtered items emptied, InvalidateIsDropDownOpen always sets IsDropDownOpen
            // to false.
            this.autoCompleteObject.FilteredItems = Enumerable.Empty<object>();
            this.InvalidateIsDropDownOpen();
        }

        private void InvalidateIsDropDownOpen()
        {
            // The drop-down opens only if there is at least one filtered item and the autocomplete
            // mode agrees; otherwise it is forced closed.
            bool hasItems = this.autoCompleteObject.FilteredItems.OfType<object>().Any();

            if (hasItems)
            {
                this.autoCompleteObject.IsDropDownOpen = this.AutoCompleteMode.ShouldOpenDropDown();
            }
            else
            {
                this.autoCompleteObject.IsDropDownOpen = false;
            }
        }

        private void InvalidateHighlightedItem(IEnumerable<object> filteredItems)
        {
            // Uses reference equality; if the highlighted item is missing from the new results,
            // passing -1 clears the highlight in both the list and the mode.
            if (!filteredItems.Any(x => x == AutoCompleteMode.HighlightedItem))
            {
                HighlightItem(-1);
            }
        }

        private void InitializeSelectionMode()
        {
            // SelectionMode is null on the first call, which comes from the constructor.
            if (this.SelectionMode != null)
            {
                this.SelectionMode.SelectionChanged -= this.OnSelectionModeSelectionChanged;
                this.SelectionMode.Dispose();
            }

            this.SelectionMode = this.GetSelectionMode();
            this.SelectionMode.SelectionChanged += this.OnSelectionModeSelectionChanged;
            this.SelectionMode.TextSearchPath = this.textSearchPath;
            this.SelectionMode.TextSource = this.textSource;
            // The selection currently held by the interaction carries over into the new mode; a
            // value that is not an IList becomes null.
            this.SelectionMode.SelectedItems = this.autoCompleteObject.GetSelectedItems() as System.Collections.IList;
            this.SelectionMode.InitializeSelectedItemsCollectionIfRequired = this.autoCompleteObject.InitializeSelectedItemsCollectionIfRequired;

            this.ChangeSelectionMode();
        }

        private void ChangeSelectionMode()
        {
            if (this.selectionModeEnum == AutoCompleteSelectionMode.Multiple && this.SelectionMode.TextSource != null && this.SelectionMode.TextSource != null)
            {
                // Switching to multiple selection empties the typed text.
                this.SelectionMode.TextSource.Text = string.Empty;
            }

            if (this.selectionModeEnum == AutoCompleteSelectionMode.Single && this.autoCompleteObject.SelectedItem != null)
            {
                if (this.SelectionMode.SelectedItems != null)
                {
                    // Going through the SelectedItem setter calls AddToSelection on the new single
                    // mode, so the first previously selected item becomes the selection.
                    this.SelectedItem = this.SelectionMode.SelectedItems.OfType<object>().FirstOrDefault();
                }

                if (this.SelectionMode.TextSource != null)
                {
                    // The text box then shows the text taken from that item through the search
                    // path.
                    this.SelectionMode.TextSource.Text = this.SelectionMode.GetTextFromItem(this.SelectedItem);
                }
            }
        }

        private void InitializeAutoCompleteMode()
        {
            this.UpdateAutoCompleteMode(this.autoCompleteModeEnum);
        }

        private SelectionModeBase GetSelectionMode()
        {
            switch (this.selectionModeEnum)
            {
                case AutoCompleteSelectionMode.Single:
                    return new SingleSelectionMode();
                case AutoCompleteSelectionMode.Multiple:
                    return new BoxesSelectionMode();
            }

            return null;
        }

        private AutoCompleteModeBase GetAutoCompleteMode()
        {
            AutoCompleteModeBase mode = null;

            switch (this.autoCompleteModeEnum)
            {
                case Primitives.AutoCompleteMode.Suggest:
                    // SuggestMode is not given the path here; it receives one only when
                    // UpdateTextSearchPath runs.
                    mode = new SuggestMode();
                    break;

                case Primitives.AutoCompleteMode.SuggestAppend:
                    mode = new SuggestAppendMode { TextSearchPath = this.textSearchPath };
                    break;

                case Primitives.AutoCompleteMode.Append:
                    mode = new AppendMode { TextSearchPath = this.textSearchPath };
                    break;
            }

            mode.SelectionMode = this.SelectionMode;
            return mode;
        }

        private void OnSelectionModeSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Clearing the filtered items before InvalidateIsDropDownOpen runs means every
            // selection change closes the drop-down.
            this.autoCompleteObject.FilteredItems = Enumerable.Empty<object>();
            this.autoCompleteObject.SelectedItem = this.SelectionMode.SelectedItem;
            
            this.InvalidateIsDropDownOpen();
            if (this.SelectionChanged != null)
            {
                this.SelectionChanged(sender, e);
            }
        }
    }
}
