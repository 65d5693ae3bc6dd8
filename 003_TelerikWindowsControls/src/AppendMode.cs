/*
 * Implements append-style autocomplete. As the user types, the text of the highlighted suggestion
 * is written into the text source after any previous text. The part beyond what was typed is left
 * selected, so further typing replaces it. The search text is captured just before each user edit
 * and used after the edit to decide whether to complete. Changing TextSearchPath rebuilds the
 * retriever that reads item text, and changing the highlighted item rewrites the text the same
 * way. AppendMode differs from the shared base only in never opening the drop down and in wrapping
 * highlight navigation.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls.Primitives;

namespace Telerik.Windows.Controls {
    internal class AppendModeBase : AutoCompleteModeBase {
        /// <summary>
        /// Text the user had typed, captured just before each user edit; reset to empty once an
        /// item is added to the selection.
        /// </summary>
        private string searchText = string.Empty;
        /// <summary>
        /// Reads an item's text along TextSearchPath; it is only assigned when TextSearchPath
        /// changes, so it stays null until a path is set.
        /// </summary>
        private IValueRetriever textRetriever;

        public AppendModeBase() {
            this.DropDownClosed += this.OnDropDownClosed;
            this.TextSearchPathChanged += this.OnTextSearchPathChanged;
            this.HighlightedItemChanged += this.OnHighlightedItemChanged;
        }

        public override bool AddToSelection() {
            this.searchText = string.Empty;

            return base.AddToSelection();
        }
        
        public override bool ShouldOpenDropDown() {
            return true;
        }

        protected override void OnTextSourcePreviewTextChangedByUserInteraction() {
            this.searchText = this.SelectionMode.GetSearchText();
        }

        protected override void OnTextSourceTextChangedByUserInteraction(TextChangedByUserInteractionEventArgs e) {
            // Text counts as removed when the new text is a prefix of the old one and the old
            // caret was at or past the new end. For example, old "Lond" with caret 4 and new "Lon"
            // is a deletion, so nothing is completed and the highlight clears to -1.
            bool isTextRemoved = e.OldText.StartsWith(this.TextSource.Text)
                                && !(e.OldSelectionStart < this.TextSource.Text.Length);

            if (this.HighlightedItem != null && !isTextRemoved) {
                string value = this.textRetriever.GetValue(this.HighlightedItem).ToString();
                // Completes only when the highlighted text starts with the non-empty typed text.
                // For example, typed "Lo" with item "London" and empty previous text gives
                // "London" with SelectionStart 2 and SelectionLength 4, so "ndon" is selected.
                if (value.StartsWith(this.searchText) && !string.IsNullOrEmpty(this.searchText)) {
                    string prevValue = this.SelectionMode.GetPreviousText();
                    this.TextSource.Text = string.Format("{0}{1}", prevValue, value);
                    this.TextSource.SelectionStart = prevValue.Length + this.searchText.Length;
                    this.TextSource.SelectionLength = value.Length - this.searchText.Length;
                }
            }

            this.HighlightedIndex = isTextRemoved ? -1 : 0;
        }

        protected override void HandleBackKey() {
            // Backspace first deletes the selected completion part and moves the caret to the end,
            // then lets the base decide whether to remove the last selected item.
            this.TextSource.Text = this.TextSource.Text.Remove(
                                        this.TextSource.SelectionStart,
                                        this.TextSource.SelectionLength);

            this.TextSource.SelectionStart = this.TextSource.Text.Length;
            this.TextSource.SelectionLength = 0;

            base.HandleBackKey();
        }

        private void OnDropDownClosed(object sender, EventArgs e) {
            this.HighlightedItem = null;
        }

        private void OnTextSearchPathChanged(object sender, EventArgs e) {
            this.InitializeTextRetriver();
        }

        private void OnHighlightedItemChanged(object sender, EventArgs e) {
            this.HandleHighlightedItemChanged(this.HighlightedItem);
        }

        private void InitializeTextRetriver() {
            this.textRetriever = new ValueRetriever(this.TextSearchPath);
        }
        
        private void HandleHighlightedItemChanged(object item) {
            string value = string.Empty;
            string prevValue = this.SelectionMode.GetPreviousText();
            if (item != null) {
                value = this.textRetriever.GetValue(item).ToString();
            } else {
                value = this.searchText;
            }
            
            this.TextSource.Text = string.Format("{0}{1}", prevValue, value);
            // With no highlighted item the typed text is restored. The length is clamped at zero
            // because the item text can be shorter than the search text.
            this.TextSource.SelectionStart = prevValue.Length + this.searchText.Length;
            int selectionLength = value.Length - this.searchText.Length;
            this.TextSource.SelectionLength = selectionLength >= 0 ? selectionLength : 0;
        }
    }

    internal class AppendMode : AppendModeBase {
        public override bool ShouldOpenDropDown() {
            return false;
        }

        /// <summary>
        /// Wraps around. Past the last item goes to 0, and below 0 goes to the last item; with 3
        /// items, Up from 0 asks for -1 and gets 2.
        /// </summary>
        protected override void HighlightIndex(int value) {
            if (this.HighlightedIndex != value) {
                if (value < this.ItemsCount && value >= 0) {
                    this.HighlightedIndex = value;
                } else if (value >= this.ItemsCount) {
                    this.HighlightedIndex = 0;
                } else if (value <= -1) {
                    this.HighlightedIndex = this.ItemsCount - 1;
                }
            }
        }
    }
}
