/*
 * Suggest mode opens the drop down and moves the highlight through suggestions without writing any
 * text into the input.
 */
using System;
using System.Windows;
using Telerik.Windows.Controls.Primitives;

namespace Telerik.Windows.Controls {
    internal class SuggestMode : AutoCompleteModeBase {
        public SuggestMode() {
        }

        public override bool ShouldOpenDropDown() {
            return true;
        }

        protected override void OnTextSourcePreviewTextChangedByUserInteraction() {
        }

        protected override void OnTextSourceTextChangedByUserInteraction(TextChangedByUserInteractionEventArgs e) {
            // Same deletion test as append mode: typing highlights the first suggestion, and
            // deleting clears the highlight to -1.
            bool isTextRemoved = e.OldText.StartsWith(this.TextSource.Text)
                                && !(e.OldSelectionStart < this.TextSource.Text.Length);

            this.HighlightedIndex = isTextRemoved ? -1 : 0;
        }

        /// <summary>
        /// Wraps using ItemsCount: values at or past the end go to 0 and negative values go to the
        /// last item. With 4 items, Up from 0 gives 3.
        /// </summary>
        protected override void HighlightIndex(int value) {
            if (HighlightedIndex != value) {
                if (value < this.ItemsCount && value >= 0) {
                    this.HighlightedIndex = value;
                } else if (value >= this.ItemsCount) {
                    this.HighlightedIndex = 0;
                } else {
                    this.HighlightedIndex = this.ItemsCount - 1;
                }
            }
        }

        private void HighlightNextItem() {
            this.HighlightIndex(this.HighlightedIndex + 1);
        }

        private void HighlightPreviousItem() {
            this.HighlightIndex(this.HighlightedIndex - 1);
        }
    }
}
