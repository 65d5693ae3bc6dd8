/*
 * Opens the drop-down and only moves the highlight as the user types, without rewriting the text.
 * Typing highlights the first item and deleting clears the highlight.
 */
namespace Telerik.Windows.Controls
{
    using Telerik.Windows.Controls.Primitives;

    using System;

    //// NOTE: In this scenario PreviewTextChange will not be called.
    internal class SuggestMode : AutoCompleteModeBase
    {
        public override bool ShouldOpenDropDown()
        {
            return true;
        }

        protected override void OnTextSourcePreviewTextChangedByUserInteraction()
        {
        }

        protected override void OnTextSourceTextChangedByUserInteraction(TextChangedByUserInteractionEventArgs e)
        {
            // A deletion means the new text is a prefix of the old one and the old caret was at or
            // past its end.
            bool isTextDeleted = e.OldText.StartsWith(this.TextSource.Text) && !(e.OldSelectionStart < this.TextSource.Text.Length);

            this.HighlightedIndex = isTextDeleted ? -1 : 0;
        }

        /// <summary>
        /// Wraps both ways. With ItemsCount 3, Down from 2 lands on 0, and Up from 0, asking for
        /// -1, lands on 2.
        /// </summary>
        protected override void HighlightIndex(int value)
        {
            if (this.HighlightedIndex != value)
            {
                if (value < this.ItemsCount && value >= 0)
                {
                    this.HighlightedIndex = value;
                }
                else
                {
                    if (value >= this.ItemsCount)
                    {
                        this.HighlightedIndex = 0;
                    }
                    else
                    {
                        this.HighlightedIndex = this.ItemsCount - 1;
                    }
                }
            }
        }

        private void HighlightNextItem()
        {
            this.HighlightIndex(this.HighlightedIndex + 1);
        }

        private void HighlightPreviousItem()
        {
            this.HighlightIndex(this.HighlightedIndex - 1);
        }
    }
}
