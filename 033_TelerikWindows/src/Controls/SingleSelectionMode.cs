/*
 * Holds at most one selected item and mirrors it into a text source. Selecting an item writes the
 * item's text into the source, puts the caret at the end, makes SelectedItems hold just that item,
 * and raises SelectionChanged. When the user edits the text, the source's preview event clears the
 * selection through RemoveFromSelection. While an item is selected, GetSearchText returns empty
 * instead of the typed text.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls.Primitives;

namespace Telerik.Windows.Controls
{
    internal class SingleSelectionMode : SelectionModeBase, IDisposable
    {
        private object selectedItem;

        public SingleSelectionMode()
        {
        }

        public override event SelectionChangedEventHandler SelectionChanged;

        public override ITextSource TextSource
        {
            get
            {
                return base.TextSource;
            }

            set
            {
                // Detaches from the old source first, so edits there no longer clear this
                // selection.
                if (this.TextSource != null)
                {
                    this.TextSource.PreviewTextChangedByUserInteraction -= this.OnTextSourcePreviewTextChangedByUserInteraction;
                }

                if (value != null)
                {
                    base.TextSource = value;
                    this.TextSource.PreviewTextChangedByUserInteraction += this.OnTextSourcePreviewTextChangedByUserInteraction;
                }

                // Pushes the selected item's text into the new source.
                if (value != null && this.SelectedItem != null)
                {
                    this.TextSource.Text = this.GetTextFromItem(this.SelectedItem);
                }
            }
        }

        public override object SelectedItem
        {
            get
            {
                return this.selectedItem;
            }
        }

        public override void AddToSelection(object item)
        {
            // This is a reference comparison on object, so selecting the current item again
            // changes nothing and raises no event.
            if (item != this.selectedItem)
            {
                if (this.TextSource != null)
                {
                    this.TextSource.Text = this.GetTextFromItem(item);
                    // Moves the caret to the end of the new text with nothing highlighted.
                    this.TextSource.SelectionStart = this.TextSource.Text.Length;
                    this.TextSource.SelectionLength = 0;
                }

                var oldValue = this.selectedItem;
                var newValue = item;
                this.selectedItem = item;

                // Keeps SelectedItems in step with selectedItem: it ends empty when item is null,
                // or holds one element.
                this.SelectedItems.Clear();
                if (this.SelectedItem != null)
                {
                    this.SelectedItems.Add(this.SelectedItem);
                }

                if (this.SelectionChanged != null)
                {
                    this.OnSelectionChanged(newValue, oldValue);
                }
            }
        }


        /// <summary>
        /// Returns true only when item is the current non-null selection; any other item, or null,
        /// leaves the state untouched.
        /// </summary>
        public override bool RemoveFromSelection(object item)
        {
            bool result = false;
            if (this.SelectedItem == item && item != null)
            {
                result = true;
                var oldValue = this.SelectedItem;
                object newValue = null;
                this.selectedItem = null;
                if (this.SelectedItems != null)
                {
                    this.SelectedItems.Clear();
                }
                // Reports the old item as removed with nothing added; the overload checks for
                // subscribers itself.
                this.OnSelectionChanged(newValue, oldValue);
            }

            return result;
        }

        /// <summary>
        /// While an item is selected the text came from that item, so there is nothing typed to
        /// search; this reads TextSource, which must be set.
        /// </summary>
        public override string GetSearchText()
        {
            return this.SelectedItem == null ? this.TextSource.Text : string.Empty;
        }

        /// <summary>
        /// Gives the selected item's display text, or empty when nothing is selected.
        /// </summary>
        public override string GetPreviousText()
        {
            string result = string.Empty;
            if (this.SelectedItem != null)
            {
                result = this.GetTextFromItem(this.SelectedItem);
            }

            return result;
        }

        /// <summary>
        /// Any user edit drops the current selection; the cancel arguments are not used.
        /// </summary>
        private void OnTextSourcePreviewTextChangedByUserInteraction(object sender, CancelEventArgs e)
        {
            this.ClearSelectedItem();
        }

        private void OnSelectionChanged(object newItem, object oldItem)
        {
            if (this.SelectionChanged != null)
            {
                // Selecting A when nothing was selected gives added [A] and removed []; clearing A
                // gives added [] and removed [A].
                object[] newItems = newItem != null ? new object[] { newItem } : new object[] { };
                object[] oldItems = oldItem != null ? new object[] { oldItem } : new object[] { };

                this.SelectionChanged(this, new SelectionChangedEventArgs(RadAutoCompleteBox.SelectionChangedEvent, oldItems, newItems));
            }
        }

        /// <summary>
        /// Raises the event with prebuilt args and, unlike the other overload, does not check for
        /// subscribers first.
        /// </summary>
        private void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            this.SelectionChanged(this, e);
        }

        /// <summary>
        /// Passing the current item always matches in RemoveFromSelection, so this clears any
        /// non-null selection and raises the event.
        /// </summary>
        private void ClearSelectedItem()
        {
            this.RemoveFromSelection(this.SelectedItem);
        }
    }
}
