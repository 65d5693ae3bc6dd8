/*
 * Shows one data cell of a grid row and switches it between display and edit. A row calls Prepare
 * to attach the cell to a column and item, which fills in the display element, validity and grid
 * line. A click, F2, typed text or BeginEdit all start editing through the internal BeginEdit,
 * which needs the grid to start a row edit, puts the column's editor in a presenter and focuses it
 * once loaded. Enter and Escape hand commit and cancel back to the grid.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Telerik.Windows.Controls.GridView
{
    /// <summary>
    /// Holds the editor of a cell in edit mode.
    /// </summary>
    public class GridViewEditorPresenter : ContentPresenter
    {
        public bool IsContentValid { get; set; }
    }

    /// <summary>
    /// A data cell: shows the column's cell element, or its edit element in edit mode.
    /// </summary>
    public class GridViewCell : ContentControl
    {
        /// <summary>
        /// Defaults to true, and the callback runs only on a change, so a new cell reaches the
        /// Invalid state only after its first false, and returns to Valid after the next true.
        /// </summary>
        public static readonly DependencyProperty IsValidProperty =
            DependencyProperty.Register("IsValid", typeof(bool), typeof(GridViewCell), new PropertyMetadata(true, OnIsValidChanged));

        /// <summary>
        /// The tooltip as it was at Prepare; error tooltips replace it and RestoreOriginalToolTip
        /// puts it back.
        /// </summary>
        private object originalToolTip;
        /// <summary>
        /// Prepare and BeginEdit write this field directly, which skips the setter's visual state
        /// change and presenter clearing.
        /// </summary>
        private bool isInEditMode;

        static GridViewCell()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(GridViewCell), new FrameworkPropertyMetadata(typeof(GridViewCell)));
        }

        public GridViewColumn Column { get; private set; }

        public GridViewBoundColumnBase DataColumn
        {
            get { return this.Column as GridViewBoundColumnBase; }
        }

        public GridViewRowItem ParentRow { get; private set; }

        public GridViewDataControl ParentDataControl
        {
            get { return this.ParentRow != null ? this.ParentRow.GridViewDataControl : null; }
        }

        public bool IsInEditMode
        {
            get
            {
                return this.isInEditMode;
            }

            set
            {
                this.isInEditMode = value;
                // Leaving edit mode drops the presenter, so GetEditingElement then returns null;
                // Content is not reset here and still holds the old presenter until
                // UpdateCellValue runs.
                if (!value)
                {
                    this.EditorPresenter = null;
                }

                GridVisualStates.GoToState(this, true, value ? "Edited" : "Display");
            }
        }

        public GridViewEditorPresenter EditorPresenter { get; private set; }

        public bool IsValid
        {
            get { return (bool)this.GetValue(IsValidProperty); }
            set { this.SetValue(IsValidProperty, value); }
        }

        public IEnumerable Errors { get; set; }

        /// <summary>
        /// Set when the edited value passed validation and was written to the item.
        /// </summary>
        internal bool ValidationPassed { get; set; }

        internal void Prepare(GridViewRowItem row, GridViewColumn column, object item)
        {
            // Row, column and item are set first because UpdateCellValue, UpdateIsValidState and
            // UpdateGridLines all read them; UpdateGridLines finds the grid through ParentRow.
            this.ParentRow = row;
            this.Column = column;
            this.DataContext = item;
            this.isInEditMode = false;
            this.EditorPresenter = null;
            this.originalToolTip = this.ToolTip;
            column.ApplyWidth(this);
            this.UpdateCellValue();
            this.UpdateIsValidState();
            this.UpdateGridLines();
        }

        /// <summary>
        /// Shows the column's display element for the item.
        /// </summary>
        public void UpdateCellValue()
        {
            if (this.Column != null)
            {
                this.Content = this.Column.CreateCellElement(this, this.DataContext);
            }
        }

        /// <summary>
        /// With in-view validation, the cell is invalid while the item reports errors for its property.
        /// </summary>
        internal void UpdateIsValidState()
        {
            // Without a bound column, or with InViewMode missing from the effective mode,
            // validity, errors and tooltip keep whatever they last held.
            if (this.DataColumn == null || !this.DataColumn.GetEffectiveValidationMode().IsGridViewValidationModeSet(GridViewValidationMode.InViewMode))
            {
                return;
            }

            // Materialised once so the count, the Errors list and the tooltip come from the same
            // pass; two errors "A" and "B" give IsValid false and a tooltip of A and B on separate
            // lines.
            var errors = this.GetDataErrors().ToList();
            this.IsValid = errors.Count == 0;
            this.Errors = errors.Count == 0 ? null : errors;
            if (errors.Count > 0)
            {
                ToolTipService.SetToolTip(this, string.Join(Environment.NewLine, errors.ToArray()));
            }
            else
            {
                this.RestoreOriginalToolTip();
            }
        }

        internal IEnumerable<string> GetDataErrors()
        {
            if (this.DataColumn == null)
            {
                return Enumerable.Empty<string>();
            }

            return GridViewBoundColumnBase.GetDataErrorValidationErrors(this.DataContext, this.DataColumn.GetDataMemberName());
        }

        public FrameworkElement GetEditingElement()
        {
            return this.EditorPresenter != null ? this.EditorPresenter.Content as FrameworkElement : null;
        }

        internal void RestoreOriginalToolTip()
        {
            ToolTipService.SetToolTip(this, this.originalToolTip);
        }

        internal void RaiseCellEditEndedEvent(GridViewEditAction editAction)
        {
            this.RaiseEvent(new GridViewCellEditEndedEventArgs(this, editAction, GridViewDataControl.CellEditEndedEvent));
        }

        /// <summary>
        /// Draws the vertical grid line right of the cell when the grid shows vertical lines.
        /// </summary>
        internal void UpdateGridLines()
        {
            var grid = this.ParentDataControl;
            if (grid == null)
            {
                return;
            }

            // Only Vertical and Both draw a line, and only on the right edge; the brush is set
            // either way.
            bool vertical = grid.GridLinesVisibility == GridLinesVisibility.Vertical || grid.GridLinesVisibility == GridLinesVisibility.Both;
            this.BorderBrush = grid.VerticalGridLinesBrush;
            this.BorderThickness = vertical ? new Thickness(0, 0, 1, 0) : new Thickness(0);
        }

        /// <summary>
        /// Puts the cell in edit mode.
        /// </summary>
        public void BeginEdit()
        {
            // With no event arguments, BeginEdit passes an empty RoutedEventArgs to the column and
            // no typed text to the editor, so a provided editor selects all its content.
            this.BeginEdit(null);
        }

        /// <summary>
        /// Starts the row edit if needed, shows the column's edit element and focuses it. An element whose type
        /// carries <see cref="GridViewEditorProviderAttribute"/> is driven through its <see cref="IGridViewEditor"/>:
        /// focused, then given the typed text or fully selected.
        /// </summary>
        internal bool BeginEdit(RoutedEventArgs editingEventArgs)
        {
            var grid = this.ParentDataControl;
            var row = this.ParentRow as GridViewRow;
            // Any failed guard returns false before anything changes, which the key and text
            // handlers use as their Handled value.
            if (this.IsInEditMode || grid == null || row == null || this.DataColumn == null || !this.DataColumn.CanEdit(this.DataContext))
            {
                return false;
            }

            // The row edit must start before the cell's editor is made; if the grid refuses, the
            // cell stays in display mode.
            if (!grid.BeginRowEdit(row))
            {
                return false;
            }

            FrameworkElement editor = this.DataColumn.CreateCellEditElement(this, this.DataContext);
            if (editor == null)
            {
                return false;
            }

            // The presenter replaces the display element as Content; ValidationPassed is cleared
            // so an earlier edit's success does not carry over.
            this.EditorPresenter = new GridViewEditorPresenter { Content = editor, IsContentValid = true };
            this.isInEditMode = true;
            this.ValidationPassed = false;
            this.Content = this.EditorPresenter;
            grid.CurrentCell = this;
            GridVisualStates.GoToState(this, true, "Edited");

            this.DataColumn.PrepareCellForEdit(editor, editingEventArgs ?? new RoutedEventArgs());

            // WPF focuses only an element in the visual tree: the editor is focused once the cell shows it.
            var textArgs = editingEventArgs as TextCompositionEventArgs;
            // Declared before it is assigned so the lambda can remove itself: focusing happens on
            // the first Loaded only.
            RoutedEventHandler onLoaded = null;
            onLoaded = (s, e) =>
            {
                editor.Loaded -= onLoaded;
                this.FocusEditor(editor, textArgs);
            };
            editor.Loaded += onLoaded;
            return true;
        }

        private void FocusEditor(FrameworkElement editor, TextCompositionEventArgs textArgs)
        {
            // The attribute is looked up on the editor's runtime type, inherited ones included,
            // and its EditorType is built with the editor as the single constructor argument; a
            // result that is not an IGridViewEditor falls back to plain focusing.
            var provider = editor.GetType().GetCustomAttributes(typeof(GridViewEditorProviderAttribute), true).OfType<GridViewEditorProviderAttribute>().FirstOrDefault();
            IGridViewEditor gridViewEditor = provider != null ? Activator.CreateInstance(provider.EditorType, editor) as IGridViewEditor : null;
            if (gridViewEditor == null)
            {
                // Plain path: only a TextBox receives typed text, with the caret placed after it;
                // other editors are just focused.
                editor.Focus();
                var textBox = editor as TextBox;
                if (textBox != null && textArgs != null && !string.IsNullOrEmpty(textArgs.Text))
                {
                    // The typed character was handled by the cell: it replaces the text.
                    textBox.Text = textArgs.Text;
                    textBox.CaretIndex = textBox.Text.Length;
                }

                return;
            }

            gridViewEditor.FocusEditor();
            // Typed text replaces the editor's content with the caret at its end; otherwise the
            // whole content is selected.
            if (textArgs != null && !string.IsNullOrEmpty(textArgs.Text))
            {
                gridViewEditor.SetText(textArgs.Text);
                gridViewEditor.MoveCaretToEnd();
            }
            else
            {
                gridViewEditor.SelectAll();
            }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            var grid = this.ParentDataControl;
            if (grid != null && this.DataColumn != null && !this.IsInEditMode)
            {
                this.Focus();
                // Read before CurrentCell is set: with only CurrentCellClick enabled, the first
                // click makes the cell current and a second click on it starts the edit.
                bool wasCurrent = grid.CurrentCell == this;
                grid.CurrentCell = this;
                var triggers = this.DataColumn.EditTriggers;
                if ((triggers & GridViewEditTriggers.CellClick) == GridViewEditTriggers.CellClick ||
                    (wasCurrent && (triggers & GridViewEditTriggers.CurrentCellClick) == GridViewEditTriggers.CurrentCellClick))
                {
                    this.BeginEdit(e);
                }
            }

            base.OnMouseLeftButtonDown(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            var grid = this.ParentDataControl;
            if (grid != null)
            {
                if (e.Key == Key.F2 && !this.IsInEditMode && this.DataColumn != null && (this.DataColumn.EditTriggers & GridViewEditTriggers.F2) == GridViewEditTriggers.F2)
                {
                    // Handled only when an edit actually began, so a refused F2 keeps routing up
                    // the tree.
                    e.Handled = this.BeginEdit(e);
                }
                else if (e.Key == Key.Enter && this.IsInEditMode)
                {
                    e.Handled = grid.CommitEdit();
                }
                else if (e.Key == Key.Escape && this.IsInEditMode)
                {
                    // Escape cancels only the cell unit and is always marked handled.
                    grid.CancelEdit(GridViewEditingUnit.Cell);
                    e.Handled = true;
                }
            }

            base.OnKeyDown(e);
        }

        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            // Whitespace-only input does not start an edit; the event goes to BeginEdit so its
            // text can be put into the editor once it loads.
            if (!this.IsInEditMode && this.DataColumn != null && (this.DataColumn.EditTriggers & GridViewEditTriggers.TextInput) == GridViewEditTriggers.TextInput && !string.IsNullOrWhiteSpace(e.Text))
            {
                e.Handled = this.BeginEdit(e);
            }

            base.OnTextInput(e);
        }

        private static void OnIsValidChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GridVisualStates.GoToState((GridViewCell)d, true, (bool)e.NewValue ? "Valid" : "Invalid");
        }
    }
}
