/*
 * Base for the ways selected items are held and shown. It owns the text source shared with the
 * autocomplete mode, the selected items list, and a retriever built from TextSearchPath for
 * reading item text. Subclasses implement adding, removing and the search text, and call
 * RaiseSelectionChanged to report changes through the control's SelectionChanged routed event.
 */
using System;
using System.Collections;
using System.Windows.Controls;
using Telerik.Windows.Controls.Primitives;

namespace Telerik.Windows.Controls {
    internal abstract class SelectionModeBase : IDisposable {
        private Telerik.Windows.Controls.Primitives.ITextSource textSource;
        private string textSearchPath;
        private IValueRetriever textRetriever;
        private IList selectedItems;
        
        public event SelectionChangedEventHandler SelectionChanged;

        public event EventHandler TextSourceChanged;

        /// <summary>
        /// Invoked on every read of SelectedItems so the owner can create the list lazily; it must
        /// be set before the first read, and Dispose clears it.
        /// </summary>
        public Action InitializeSelectedItemsCollectionIfRequired { get; set; }

        public IList SelectedItems {
            get {
                this.InitializeSelectedItemsCollectionIfRequired();
                return this.selectedItems;
            }
            set {
                if (this.selectedItems != value) {
                    this.selectedItems = value;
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
                    // The retriever is rebuilt only when the path changes, so GetTextFromItem
                    // needs TextSearchPath to have been set at least once.
                    this.textRetriever = new ValueRetriever(this.TextSearchPath);
                }
            }
        }

        public Telerik.Windows.Controls.Primitives.ITextSource TextSource {
            get {
                return this.textSource;
            }
            set {
                if (this.textSource != value) {
                    this.textSource = value;

                    if (this.TextSourceChanged != null) {
                        this.TextSourceChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// The selected item.
        /// </summary>
        public abstract object SelectedItem { get; }

        /// <summary>
        /// Returns an empty string, not null, when the retrieved value is null.
        /// </summary>
        public string GetTextFromItem(object item) {
            string text = string.Empty;
            object value = this.textRetriever.GetValue(item);
            if (value != null) {
                text = value.ToString();
            }

            return text;
        }

        public abstract void AddToSelection(object item);

        public abstract bool RemoveFromSelection(object item);

        /// <summary>
        /// Text kept before the typed portion; it is empty here, and append modes put it in front
        /// of the completions they write.
        /// </summary>
        public virtual string GetPreviousText() {
          return string.Empty;
        }

        public abstract string GetSearchText();

        public void RaiseSelectionChanged(object[] removedItems, object[] addedItems) {
            if (this.SelectionChanged != null) {
                this.SelectionChanged(
                    this, new SelectionChangedEventArgs(
                        RadAutoCompleteBox.SelectionChangedEvent, removedItems, addedItems));
            }
        }

        public void Dispose() {
            this.TextSource = null;
            this.InitializeSelectedItemsCollectionIfRequired = null;
        }
    }
}
