/*
 * Provides the shared keyboard and text handling for autocomplete modes. Setting SelectionMode
 * adopts that mode's text source. The TextSource setter moves three text-change subscriptions from
 * the old source to the new one and forwards them to overridable hooks. HandleKeyDown maps Enter
 * and Tab to committing the highlighted item, Escape to closing the drop down, Up and Down to
 * moving the highlight through HighlightIndex, and Backspace to HandleBackKey. Property setters
 * raise their change events only when the value differs, and Dispose detaches from the text
 * source.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Telerik.Windows.Controls.Primitives;

namespace Telerik.Windows.Controls {
    internal abstract class AutoCompleteModeBase : IDisposable {
        private Telerik.Windows.Controls.Primitives.ITextSource textSource;
        private SelectionModeBase selectionMode;
        private int highlightedIndex = -1;
        private object highlightedItem;
        private string textSearchPath;

        /// <summary>
        /// Occurs when the drop down is closed.
        /// </summary>
        public event EventHandler DropDownClosed;

        public event EventHandler HighlightedIndexChanged;

        public event EventHandler TextSearchPathChanged;

        public event EventHandler HighlightedItemChanged;

        /// <summary>
        /// HighlightedItemChanged lets subclasses rewrite the text when the highlight moves;
        /// assigning the same item raises nothing.
        /// </summary>
        public object HighlightedItem {
            get {
                return this.highlightedItem;
            }
            set {
                if (this.HighlightedItem != value) {
                    this.highlightedItem = value;

                    if (this.HighlightedItemChanged != null) {
                        this.HighlightedItemChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Number of current suggestions, set from outside; HighlightIndex overrides use it as the
        /// wrap bound.
        /// </summary>
        public int ItemsCount { get; set; }

        /// <summary>
        /// -1 means nothing is highlighted; it is the initial value and the value after the drop
        /// down closes.
        /// </summary>
        public int HighlightedIndex {
            get {
                return this.highlightedIndex;
            }
            set {
                if (this.HighlightedIndex != value) {
                    this.highlightedIndex = value;

                    if (this.HighlightedIndexChanged != null) {
                        this.HighlightedIndexChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        public Telerik.Windows.Controls.Primitives.ITextSource TextSource {
            get {
                return this.textSource;
            }
            // Unsubscribing from the previous source first stops a replaced source from still
            // driving this mode.
            set {
                if (this.textSource != null) {
                    this.textSource.PreviewTextChangedByUserInteraction -= this.OnTextSourcePreviewTextChangedByUserInteraction;
                    this.textSource.TextChangedByUserInteraction -= this.OnTextSourceTextChangedByUserInteraction;
                    this.textSource.SelectionChanged -= this.OnTextSourceSelectionChanged;
                }

                this.textSource = value;

                if (this.textSource != null) {
                    this.textSource.PreviewTextChangedByUserInteraction += this.OnTextSourcePreviewTextChangedByUserInteraction;
                    this.textSource.TextChangedByUserInteraction += this.OnTextSourceTextChangedByUserInteraction;
                    this.textSource.SelectionChanged += this.OnTextSourceSelectionChanged;
                }
            }
        }

        public SelectionModeBase SelectionMode {
            get {
                return this.selectionMode;
            }
            set {
                if (this.selectionMode != value) {
                    this.selectionMode = value;
                    // The selection mode's text source is read once, at assignment; a later change
                    // to it is not picked up here.
                    this.TextSource = selectionMode.TextSource;
                }
            }
        }

        public string TextSearchPath {
            get {
                return this.textSearchPath;
            }
            set {
                if (this.textSearchPath != value) {
                    this.textSearchPath = value;

                    if (this.TextSearchPathChanged != null) {
                        this.TextSearchPathChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        public abstract bool ShouldOpenDropDown();

        /// <summary>
        /// Caret position and selection length recorded by SaveLastTextSelectionStartAndLength;
        /// HandleBackKey reads them to tell whether Backspace was pressed at position 0 with
        /// nothing selected.
        /// </summary>
        internal int PreviousTextSourceSelectionStart { get; set; }

        internal int PreviousTextSourceSelectionLength { get; set; }
        
        protected abstract void OnTextSourcePreviewTextChangedByUserInteraction();

        protected abstract void OnTextSourceTextChangedByUserInteraction(TextChangedByUserInteractionEventArgs e);

        public void Dispose() {
            this.TextSource = null;
        }

        /// <summary>
        /// Returns true when the key was consumed. Enter and Tab count only if an item was
        /// committed, Escape, Up, Down and Backspace always count, and other keys never do.
        /// </summary>
        public virtual bool HandleKeyDown(Key key) {
            bool handled = false;

            switch (key) {
                case Key.Enter:
                    handled = this.AddToSelection();
                    break;
                case Key.Tab:
                    handled = this.AddToSelection();
                    break;
                case Key.Escape:
                    this.CloseDropDown();
                    handled = true;
                    break;
                case Key.Down:
                    this.HighlightNextItem();
                    handled = true;
                    break;
                case Key.Up:
                    this.HighlightPreviousItem();
                    handled = true;
                    break;
                case Key.Back:
                    this.HandleBackKey();
                    handled = true;
                    break;
                default:
                    
                    break;
            }

            return handled;
        }

        /// <summary>
        /// Commits the highlighted item if there is one, then closes the drop down either way.
        /// </summary>
        public virtual bool AddToSelection() {
            bool handled = false;

            if (this.HighlightedItem != null) {
                this.SelectionMode.AddToSelection(this.HighlightedItem);

                handled = true;
            }

            this.CloseDropDown();

            return handled;
        }

        internal void SaveLastTextSelectionStartAndLength() {
            this.PreviousTextSourceSelectionStart = TextSource.SelectionStart;
            this.PreviousTextSourceSelectionLength = TextSource.SelectionLength;
        }

        protected virtual void OnTextSourceSelectionChanged() {
        }

        protected virtual void HighlightIndex(int value) {
            this.HighlightedIndex = value;
        }

        protected virtual void HandleBackKey() {
            // Only when the saved caret was at 0 with no selection does Backspace remove the last
            // selected item. LastOrDefault yields null for an empty list, and that null is passed
            // on to RemoveFromSelection.
            if (this.PreviousTextSourceSelectionStart == 0 &&
                this.PreviousTextSourceSelectionLength == 0 &&
                this.SelectionMode.SelectedItems != null) {

                object lastSelectedItem = this.SelectionMode.SelectedItems.OfType<object>().LastOrDefault();
                this.SelectionMode.RemoveFromSelection(lastSelectedItem);
            }
        }

        private void HighlightNextItem() {
            this.HighlightIndex(this.HighlightedIndex + 1);
        }

        private void HighlightPreviousItem() {
            this.HighlightIndex(this.HighlightedIndex - 1);
        }

        /// <summary>
        /// Subscribers run before the highlight resets to -1, so AppendModeBase clears
        /// HighlightedItem first.
        /// </summary>
        private void CloseDropDown() {
            if (this.DropDownClosed != null) {
                this.DropDownClosed(this, new EventArgs());
            }

            this.HighlightedIndex = -1;
        }
        
        /// <summary>
        /// These private handlers adapt the text source's event signatures to the parameterless or
        /// args-only hooks that subclasses override.
        /// </summary>
        private void OnTextSourceTextChangedByUserInteraction(object sender, TextChangedByUserInteractionEventArgs e) {
            this.OnTextSourceTextChangedByUserInteraction(e);
        }

        private void OnTextSourcePreviewTextChangedByUserInteraction(object sender, System.ComponentModel.CancelEventArgs e) {
            this.OnTextSourcePreviewTextChangedByUserInteraction();
        }

        private void OnTextSourceSelectionChanged(object sender, EventArgs e) {
            this.OnTextSourceSelectionChanged();
        }
    }
}
