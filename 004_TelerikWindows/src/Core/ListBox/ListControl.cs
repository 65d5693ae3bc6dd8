/*
 * Holds the selection rules shared by the library's list controls and the helper object that
 * applies them. ListControl maps SelectionMode onto the base selector's CanSelectMultipleItems
 * flag. Each control creates one ListSelectionHelper. Clicks and keyboard moves go through that
 * helper, which picks SelectedItems or SelectedItem to match that flag. The control owns the
 * helper, and the helper reads and writes the owner's selection and HighlightedIndex.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Telerik.Windows.Controls.Primitives;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// A selector whose selection follows <see cref="SelectionMode"/> and is changed by its
    /// <see cref="SelectionHelper"/> on user interaction.
    /// </summary>
    public abstract class ListControl : MultiSelector
    {
        /// <summary>
        /// Defaults to Single, which matches the false CanSelectMultipleItems set in the
        /// constructor; every later change goes through OnSelectionModeChanged.
        /// </summary>
        public static readonly DependencyProperty SelectionModeProperty =
            DependencyProperty.Register("SelectionMode", typeof(SelectionMode), typeof(ListControl), new PropertyMetadata(SelectionMode.Single, OnSelectionModeChanged));

        public static readonly DependencyProperty HighlightedIndexProperty =
            DependencyProperty.Register("HighlightedIndex", typeof(int), typeof(ListControl), new PropertyMetadata(-1));

        protected ListControl()
        {
            // The helper is created once and kept for the control's lifetime; items reach it
            // through their parent list.
            this.SelectionHelper = new ListSelectionHelper(this);
            this.CanSelectMultipleItems = false;
        }

        public SelectionMode SelectionMode
        {
            get { return (SelectionMode)this.GetValue(SelectionModeProperty); }
            set { this.SetValue(SelectionModeProperty, value); }
        }

        /// <summary>
        /// Gets or sets the index of the item the keyboard is on (-1 for none).
        /// </summary>
        public int HighlightedIndex
        {
            get { return (int)this.GetValue(HighlightedIndexProperty); }
            set { this.SetValue(HighlightedIndexProperty, value); }
        }

        internal ListSelectionHelper SelectionHelper { get; private set; }

        /// <summary>
        /// True for Multiple and Extended modes; callers use it to choose between SelectedItems and
        /// SelectedItem, since MultiSelector only lets SelectedItems be edited when multiple
        /// selection is on.
        /// </summary>
        internal bool IsMultipleSelection
        {
            get { return this.CanSelectMultipleItems; }
        }

        /// <summary>
        /// Tells whether the user may change the selection now.
        /// </summary>
        protected virtual bool CanPerformSelection()
        {
            return this.IsEnabled;
        }

        /// <summary>
        /// Lets the helper, which is outside the class hierarchy, reach the protected virtual
        /// check.
        /// </summary>
        internal bool CanPerformSelectionInternal()
        {
            return this.CanPerformSelection();
        }

        private static void OnSelectionModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (ListControl)d;
            // Multiple and Extended both allow several selected items; only Single turns it off.
            control.CanSelectMultipleItems = (SelectionMode)e.NewValue != SelectionMode.Single;
        }
    }

    /// <summary>
    /// Changes a <see cref="ListControl"/>'s selection as the user or automation asks.
    /// </summary>
    internal class ListSelectionHelper
    {
        private readonly ListControl owner;

        public ListSelectionHelper(ListControl owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Selects exactly the items of the given containers.
        /// </summary>
        public void SelectItems(IEnumerable containers)
        {
            // ItemFromContainer gives UnsetValue for anything that is not a generated container,
            // so such entries are dropped, as are nulls through ItemOf.
            var items = containers.Cast<DependencyObject>().Select(this.ItemOf).Where(i => i != DependencyProperty.UnsetValue).ToList();
            if (this.owner.IsMultipleSelection)
            {
                this.owner.SelectedItems.Clear();
                foreach (object item in items)
                {
                    this.owner.SelectedItems.Add(item);
                }
            }
            else
            {
                // In single mode the last matching item wins; an empty input gives null, which
                // clears the selection.
                this.owner.SelectedItem = items.LastOrDefault();
            }
        }

        public void ClearSelection()
        {
            if (this.owner.IsMultipleSelection)
            {
                this.owner.UnselectAll();
            }
            else
            {
                this.owner.SelectedItem = null;
            }
        }

        /// <summary>
        /// A click on a container: Single selects it; Multiple toggles it; Extended toggles it with
        /// Ctrl held, else selects it alone.
        /// </summary>
        public void UpdateSelectionOnUserInteraction(DependencyObject container, SelectionMouseState state)
        {
            // A disabled list, or a subclass veto through CanPerformSelection, ignores the
            // interaction entirely, including the highlight update.
            if (!this.owner.CanPerformSelectionInternal())
            {
                return;
            }

            object item = this.ItemOf(container);
            if (item == DependencyProperty.UnsetValue)
            {
                return;
            }

            // Keeps keyboard navigation starting from the clicked item; IndexOf gives -1 when the
            // item is not in Items.
            this.owner.HighlightedIndex = this.owner.Items.IndexOf(item);
            // Toggling only happens in the multi-select modes, so the SelectedItems edits below
            // never run while CanSelectMultipleItems is false.
            bool toggle = this.owner.SelectionMode == SelectionMode.Multiple
                || (this.owner.SelectionMode == SelectionMode.Extended && (Keyboard.Modifiers & ModifierKeys.Control) != 0);
            if (!toggle)
            {
                if (this.owner.IsMultipleSelection)
                {
                    this.owner.SelectedItems.Clear();
                    this.owner.SelectedItems.Add(item);
                }
                else
                {
                    this.owner.SelectedItem = item;
                }

                return;
            }

            if (this.owner.SelectedItems.Contains(item))
            {
                this.owner.SelectedItems.Remove(item);
            }
            else
            {
                this.owner.SelectedItems.Add(item);
            }
        }

        private object ItemOf(DependencyObject container)
        {
            // A null container is treated like a non-container, so callers need only one
            // UnsetValue check.
            if (container == null)
            {
                return DependencyProperty.UnsetValue;
            }

            return this.owner.ItemContainerGenerator.ItemFromContainer(container);
        }
    }
}
