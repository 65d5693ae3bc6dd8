/*
 * Fills the text source with the full text of the highlighted item while keeping what the user
 * typed, and selects the appended remainder so the next keystroke replaces it. The preview hook
 * captures the typed text as searchText, and the completion is written after each user text
 * change. Changing HighlightedItem rewrites the text again. Closing the drop-down clears the
 * highlighted item, which restores the typed text, and committing an item resets searchText.
 */
namespace Telerik.Windows.Controls
{
    using System;
    using System.Windows;

    using Telerik.Windows.Controls.Primitives;

    internal class AppendModeBase : AutoCompleteModeBase
    {
        /// <summary>
        /// Built only in InitializeTextRetriver, so TextSearchPath must be assigned before any item
        /// text is read.
        /// </summary>
        private IValueRetriever textRetriever;

        private string textSearchPath;
        private string searchText = string.Empty;

        public AppendModeBase()
        {
            this.DropDownClosed += this.OnDropDownClosed;
        }

        public override string TextSearchPath
        {
            get
            {
                return this.textSearchPath;
            }

            set
            {
                if (this.textSearchPath != value)
                {
                    this.textSearchPath = value;

                    this.InitializeTextRetriver();
                }
            }
        }

        public override object HighlightedItem
        {
            get
            {
                return base.HighlightedItem;
            }

            // Only a real change rewrites the text source; assigning the same item does nothing.
            set
            {
                if (this.HighlightedItem != value)
                {
                    base.HighlightedItem = value;

                    this.HandleHighlightedItemChanged(value);
                }
            }
        }

        public override bool AddToSelection()
        {
            // Clears the remembered query before committing, so the next completion starts from
            // fresh input.
            this.searchText = string.Empty;
            return base.AddToSelection();
        }

        public override bool ShouldOpenDropDown()
        {
            return true;
        }

        protected override void OnTextSourcePreviewTextChangedByUserInteraction()
        {
            this.searchText = this.SelectionMode.GetSearchText();
        }

        protected override void OnTextSourceTextChangedByUserInteraction(TextChangedByUserInteractionEventArgs e)
        {
            // Counts as a deletion when the new text is a prefix of the old one and the old caret
            // was at or past the new end. For example, old "appl", new "app" and old caret 4 give
            // true.
            bool isTextDeleted = e.OldText.StartsWith(this.TextSource.Text) && !(e.OldSelectionStart < this.TextSource.Text.Length);

            if (this.HighlightedItem != null && !isTextDeleted)
            {
                var highlightedText = this.textRetriever.GetValue(this.HighlightedItem).ToString();

                // With empty previous text, searchText "ap" and highlighted "apple", this yields
                // text "apple" with SelectionStart 2 and SelectionLength 3.
                if (highlightedText.StartsWith(this.searchText) && !string.IsNullOrEmpty(this.searchText))
                {
                    string textToAppend = this.SelectionMode.GetPreviousText();

                    this.TextSource.Text = string.Format("{0}{1}", textToAppend, highlightedText);

                    this.TextSource.SelectionStart = textToAppend.Length + this.searchText.Length;
                    this.TextSource.SelectionLength = highlightedText.Length - this.searchText.Length;
                }
            }

            // After a deletion nothing is highlighted; after typing, the first item is.
            this.HighlightedIndex = isTextDeleted ? -1 : 0;
        }

        protected override void HandleBackKey()
        {
            // Drops the selected auto-appended part and moves the caret to the end before the base
            // decides whether to remove the last selected item.
            this.TextSource.Text = this.TextSource.Text.Remove(this.TextSource.SelectionStart, this.TextSource.SelectionLength);

            this.TextSource.SelectionStart = this.TextSource.Text.Length;
            this.TextSource.SelectionLength = 0;

            base.HandleBackKey();
        }

        private void OnDropDownClosed(object sender, EventArgs e)
        {
            this.HighlightedItem = null;
        }

        private void InitializeTextRetriver()
        {
            this.textRetriever = new ValueRetriever(this.TextSearchPath);
        }

        private void HandleHighlightedItemChanged(object item)
        {
            string text = string.Empty;
            string textToAppend = this.SelectionMode.GetPreviousText();

            if (item != null)
            {
                text = this.textRetriever.GetValue(item).ToString();
            }
            else
            {
                // With no item, the text falls back to what the user typed.
                text = this.searchText;
            }

            this.TextSource.Text = string.Format("{0}{1}", textToAppend, text);
            this.TextSource.SelectionStart = textToAppend.Length + this.searchText.Length;

            int subtractResult = text.Length - this.searchText.Length;
            // Clamped at zero when the item text is shorter than searchText; with searchText "ap"
            // and a null item the length is 0.
            this.TextSource.SelectionLength = subtractResult >= 0 ? subtractResult : 0;
        }
    }
}
