/*
 * Provides the base for the selection strategies: it holds the selected-items list, the shared
 * text source and a text retriever built from TextSearchPath. Derived modes decide how items are
 * added, removed and turned into search text.
 */
namespace Telerik.Windows.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using Telerik.Windows.Controls.Primitives;

    //// The selection mode is implemented by the owner.
    internal abstract class SelectionModeBase : IDisposable
    {
        private string textSearchPath;
        private IValueRetriever textRetriever;
        private System.Collections.IList selectedItems;

        public abstract event SelectionChangedEventHandler SelectionChanged;

        public abstract object SelectedItem { get; }

        public abstract void AddToSelection(object item);

        public abstract bool RemoveFromSelection(object item);

        public abstract string GetSearchText();

        /// <summary>
        /// Invoked on every read of SelectedItems so the owner can create the list lazily. It must
        /// be set before the first read, and Dispose clears it.
        /// </summary>
        public Action InitializeSelectedItemsCollectionIfRequired { get; set; }

        public System.Collections.IList SelectedItems
        {
            get
            {
                this.InitializeSelectedItemsCollectionIfRequired();
                return this.selectedItems;
            }

            set
            {
                if (this.selectedItems != value)
                {
                    this.selectedItems = value;
                }
            }
        }

        public string TextSearchPath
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
                    // Rebuilt only when the path changes, so GetTextFromItem needs TextSearchPath
                    // to have been assigned.
                    this.textRetriever = new ValueRetriever(this.TextSearchPath);
                }
            }
        }

        public virtual ITextSource TextSource { get; set; }

        public string GetTextFromItem(object item)
        {
            // A null value from the retriever yields an empty string.
            string result = string.Empty;
            object valueObject = this.textRetriever.GetValue(item);

            if (valueObject != null)
            {
                result = valueObject.ToString();
            }

            return result;
        }

        /// <summary>
        /// Returns the text kept ahead of the current query; AppendModeBase puts it in front of the
        /// completed item text.
        /// </summary>
        public virtual string GetPreviousText()
        {
            return string.Empty;
        }

        public void Dispose()
        {
            this.TextSource = null;
            this.InitializeSelectedItemsCollectionIfRequired = null;
        }
    }
}
