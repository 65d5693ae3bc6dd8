/*
 * Holds the state and keyboard handling shared by the auto-complete modes: the text source, the
 * selection mode, and the highlighted item and index. Assigning TextSource moves the event
 * subscriptions from the old source to the new one, and each text source event is forwarded to a
 * hook that a derived mode implements. HandleKeyDown turns Return and Tab into a commit of the
 * highlighted item, Escape into closing the drop-down, the arrow keys into highlight moves through
 * the virtual HighlightIndex, and Back into HandleBackKey. Setting SelectionMode also adopts its
 * TextSource, so that selection mode's TextSource should be set first.
 */
namespace Telerik.Windows.Controls
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using Telerik.Windows.Controls.Primitives;

    //// NOTE: Owner knows how to open drop-down and set correct items to it.
    internal abstract class AutoCompleteModeBase : IDisposable
    {
        private ITextSource textSource;

        private SelectionModeBase selectionMode;

        private object highlightedItem;

        /// <summary>
        /// -1 means no item is highlighted; CloseDropDown returns to this value.
        /// </summary>
        private int highlightedIndex = -1;

        private string textSearchPath;

        private EventHandler dropDownClosed;
        private EventHandler highlightedIndexChanged;

        public AutoCompleteModeBase()
        {
        }

        public event EventHandler DropDownClosed
        {
            add
            {
                this.dropDownClosed += value;
            }

            remove
            {
                this.dropDownClosed -= value;
            }
        }

        public event EventHandler HighlightedIndexChanged
        {
            add
            {
                this.highlightedIndexChanged += value;
            }

            remove
            {
                this.highlightedIndexChanged -= value;
            }
        }

        public virtual object HighlightedItem
        {
            get
            {
                return this.highlightedItem;
            }

            set
            {
                this.highlightedItem = value;
            }
        }

        /// <summary>
        /// Set from outside; the HighlightIndex overrides in derived modes wrap against it.
        /// </summary>
        public int ItemsCount { get; set; }

        public virtual int HighlightedIndex
        {
            get
            {
                return this.highlightedIndex;
            }

            set
            {
                // The event is raised only when the index actually changes.
                if (this.HighlightedIndex != value)
                {
                    this.highlightedIndex = value;

                    if (this.highlightedIndexChanged != null)
                    {
                        this.highlightedIndexChanged(this, new EventArgs());
                    }
                }
            }
        }

        public ITextSource TextSource
        {
            get
            {
                return this.textSource;
            }

            set
            {
                // Unsubscribing before subscribing keeps one subscription per source, even when
                // the same source is assigned again.
                if (this.textSource != null)
                {
                    this.textSource.PreviewTextChangedByUserInteraction -= this.OnTextSourcePreviewTextChangedByUserInteraction;
                    this.textSource.TextChangedByUserInteraction -= this.OnTextSourceTextChangedByUserInteraction;
                    this.textSource.SelectionChanged -= this.OnTextSourceSelectionChanged;
                }

                this.textSource = value;

                if (this.textSource != null)
                {
                    this.textSource.PreviewTextChangedByUserInteraction += this.OnTextSourcePreviewTextChangedByUserInteraction;
                    this.textSource.TextChangedByUserInteraction += this.OnTextSourceTextChangedByUserInteraction;
                    this.textSource.SelectionChanged += this.OnTextSourceSelectionChanged;
                }
            }
        }

        public SelectionModeBase SelectionMode
        {
            get
            {
                return this.selectionMode;
            }

            set
            {
                if (this.selectionMode != value)
                {
                    this.selectionMode = value;
                    // The text source is taken from the selection mode so both objects edit the
                    // same text.
                    this.TextSource = this.selectionMode.TextSource;
                }
            }
        }

        public virtual string TextSearchPath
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
                }
            }
        }

        /// <summary>
        /// Read by HandleBackKey and filled only through SaveLastTextSelectionStartAndLength.
        /// </summary>
        internal int PreviousTextSourceSelectionStart { get; set; }

        internal int PreviousTextSourceSelectionLength { get; set; }

        public abstract bool ShouldOpenDropDown();

        /// <summary>
        /// Detaches from the text source events by going through the TextSource setter.
        /// </summary>
        public void Dispose()
        {
            this.TextSource = null;
        }

        public virtual bool HandleKeyDown(Key key)
        {
            // Returns true when the key was consumed. Escape, Down, Up and Back always are, Return
            // and Tab only when an item was committed, and any other key is not.
            bool result = false;

            switch (key)
            {
                case Key.Return:
                    result = this.AddToSelection();
                    break;
                case Key.Tab:
                    result = this.AddToSelection();
                    break;
                case Key.Escape:
                    this.CloseDropDown();
                    result = true;
                    break;
                case Key.Down:
                    this.HighlightNextItem();
                    result = true;
                    break;
                case Key.Up:
                    this.HighlightPreviousItem();
                    result = true;
                    break;
                case Key.Back:
                    this.HandleBackKey();
                    result = true;
                    break;
            }

            return result;
        }

        public virtual bool AddToSelection()
        {
            bool wasItemAdded = false;

            // Nothing is committed without a highlighted item, yet the drop-down is still closed
            // and false is returned.
            if (this.HighlightedItem != null)
            {
                this.SelectionMode.AddToSelection(this.HighlightedItem);
                wasItemAdded = true;
            }

            this.CloseDropDown();
            return wasItemAdded;
        }

        internal void SaveLastTextSelectionStartAndLength()
        {
            this.PreviousTextSourceSelectionStart = this.TextSource.SelectionStart;
            this.PreviousTextSourceSelectionLength = this.TextSource.SelectionLength;
        }

        protected abstract void OnTextSourcePreviewTextChangedByUserInteraction();

        protected abstract void OnTextSourceTextChangedByUserInteraction(TextChangedByUserInteractionEventArgs e);

        protected virtual void OnTextSourceSelectionChanged()
        {
        }

        protected virtual void HighlightIndex(int value)
        {
            this.HighlightedIndex = value;
        }

        protected virtual void HandleBackKey()
        {
            // Backspace removes the last selected item only when the saved caret was at position 0
            // with no text selected.
            if (this.PreviousTextSourceSelectionStart == 0 &&
                this.PreviousTextSourceSelectionLength == 0 &&
                this.SelectionMode.SelectedItems != null)
            {
                // OfType<object> lets LINQ run over the non-generic IList.
                var lastSelectedItem = this.SelectionMode.SelectedItems.OfType<object>().LastOrDefault();

                this.SelectionMode.RemoveFromSelection(lastSelectedItem);
            }
        }

        private void HighlightNextItem()
        {
            // Goes through the virtual HighlightIndex so each mode applies its own wrapping.
            this.HighlightIndex(this.HighlightedIndex + 1);
        }

        private void HighlightPreviousItem()
        {
            this.HighlightIndex(this.HighlightedIndex - 1);
        }

        private void CloseDropDown()
        {
            // Listeners run while the old index is still set. The reset to -1 afterwards raises
            // HighlightedIndexChanged if the index was not already -1.
            if (this.dropDownClosed != null)
            {
                this.dropDownClosed(this, new EventArgs());
            }

            this.HighlightedIndex = -1;
        }

        /// <summary>
        /// These three handlers only adapt the event signatures to the hooks that derived modes
        /// override.
        /// </summary>
        private void OnTextSourceTextChangedByUserInteraction(object sender, TextChangedByUserInteractionEventArgs e)
        {
            this.OnTextSourceTextChangedByUserInteraction(e);
        }

        private void OnTextSourcePreviewTextChangedByUserInteraction(object sender, CancelEventArgs e)
        {
            this.OnTextSourcePreviewTextChangedByUserInteraction();
        }

        private void OnTextSourceSelectionChanged(object sender, EventArgs e)
        {
            this.OnTextSourceSelectionChanged();
        }
    }
}
