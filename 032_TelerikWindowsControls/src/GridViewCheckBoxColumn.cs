namespace Telerik.Windows.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Input;
    using Telerik.Windows.Controls.GridView;
    using Telerik.Windows.Input.Touch;
    using Telerik.Windows.Touch.Behaviors;
    using System.Linq;

    /// <summary>
    /// Represents a <see cref="GridViewBoundColumnBase"/> 
    /// that allows you to configure the default CheckBox style for data cells in the Commit and Cancel state and for cells in the Edit Mode.
    /// </summary>
    public class GridViewCheckBoxColumn : GridViewBoundColumnBase
    {
        /// <summary>
        /// Identifies the <see cref="IsThreeState"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsThreeStateProperty = DependencyProperty.Register("IsThreeState", typeof(bool), typeof(GridViewCheckBoxColumn), new PropertyMetadata(false));

        /// <summary>
        /// Identifies the <see cref="AutoSelectOnEdit"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty AutoSelectOnEditProperty = DependencyProperty.Register("AutoSelectOnEdit", typeof(bool), typeof(GridViewCheckBoxColumn), new PropertyMetadata(false));
        private GridViewDataControl ownerGrid;
        private bool beginEditWithKeyboard;

        /// <summary>
        /// Initializes a new instance of the <see cref="GridViewCheckBoxColumn" /> class.
        /// </summary>
        public GridViewCheckBoxColumn()
        {
            this.EditTriggers = GridViewEditTriggers.Default;
        }

        /// <summary>
	    /// Gets or sets a value indicating whether a CheckBox column allows three-state values: checked, unchecked and indeterminate.
	    /// </summary>
        public bool IsThreeState
        {
            get { return (bool)this.GetValue(IsThreeStateProperty); }
            set { this.SetValue(IsThreeStateProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the check box toggles its value when the cell enters edit mode.
        /// </summary>
        public bool AutoSelectOnEdit
        {
            get { return (bool)this.GetValue(AutoSelectOnEditProperty); }
            set { this.SetValue(AutoSelectOnEditProperty, value); }
        }

        /// <summary>
        /// Gets or sets the grid that owns this column.
        /// </summary>
        public GridViewDataControl OwnerGrid
        {
            get { return this.ownerGrid; }
            set
            {
                // A null value is ignored, so once set the owner is never cleared; removing before
                // adding keeps one KeyDown handler even if the same grid is assigned again.
                if (this.ownerGrid != value && value != null)
                {
                    this.ownerGrid = value;
                    this.ownerGrid.KeyDown -= this.OwnerGrid_KeyDown;
                    this.ownerGrid.KeyDown += this.OwnerGrid_KeyDown;
                }
            }
        }

        /// <summary>
        /// Creates the element shown in the cell when it is not in edit mode.
        /// </summary>
        public override FrameworkElement CreateCellElement(GridViewCell cell, object dataItem)
        {
            GridViewCheckBox checkBox = null;
            if (cell.Content != null)
            {
                checkBox = cell.Content as GridViewCheckBox;
            }

            // A check box already in the cell is reused, so theme and hit-test settings are
            // applied only when a new one is made.
            if (checkBox == null)
            {
                checkBox = new GridViewCheckBox();
                if (cell.ParentDataControl != null)
                {
                    GridViewBoundColumnBase.SetTheme(checkBox, cell);
                }

                // The display box ignores hit testing so clicks reach the cell and start edit mode
                // instead of flipping the value outside an edit.
                checkBox.IsHitTestVisible = false;
            }

            if (this.DataMemberBinding != null)
            {
                if (this.ShouldUseBinding)
                {
                    this.SetBindingIfNeeded(checkBox, GridViewCheckBox.IsCheckedProperty);
                }
                else
                {
                    object content = this.GetCellContent(dataItem);
                    // Non-boolean content becomes null, which the check box shows as
                    // indeterminate.
                    checkBox.IsChecked = content as bool?;
                }
            }

            TouchManager.SetIsTouchHitTestVisible(checkBox, false);
            // Wires the space-key handler to the grid the first time a cell is created.
            this.OwnerGrid = this.DataControl;
            return FrameworkElementExtensions.RemoveErrorTemplate(checkBox);
        }

        /// <summary>
        /// Creates the element shown in the cell when it is in edit mode.
        /// </summary>
        public override FrameworkElement CreateCellEditElement(GridViewCell cell, object dataItem)
        {
            CheckBox checkBox = new CheckBox();
            checkBox.IsThreeState = this.IsThreeState;
            checkBox.Margin = new Thickness(3, 0, 3, 0);
            TouchInteraction.SetBehavior(checkBox, new CheckBoxTouchInputBehavior());

            // The binding is attached only when a non-null path exists, so a column without one
            // edits an unbound box.
            if (this.DataMemberBinding != null && this.DataMemberBinding.Path != null && this.DataMemberBinding.Path.Path != null)
            {
                ConfigureCheckBox(checkBox, this, true);
                // Marks IsChecked as the property the edit commits through the cell's bound value.
                this.BindingTarget = ToggleButton.IsCheckedProperty;
            }

            if (cell.ParentDataControl != null)
            {
                if (this.EditorStyle != null)
                {
                    checkBox.Style = this.EditorStyle;
                }
                else
                {
                    GridViewBoundColumnBase.SetTheme(checkBox, cell);
                }
            }

            return checkBox;
        }

        /// <summary>
        /// Prepares the cell for edit and toggles the check box when configured to do so.
        /// </summary>
        protected internal override object PrepareCellForEdit(FrameworkElement editingElement, RoutedEventArgs editingEventArgs)
        {
            object result = base.PrepareCellForEdit(editingElement, editingEventArgs);
            CheckBox checkBox = editingElement as CheckBox;
            if (checkBox != null)
            {
                // Toggle only for edits started by space, mouse or tap; edits started some other
                // way keep the stored value.
                if (this.beginEditWithKeyboard || editingEventArgs is MouseButtonEventArgs || this.DataControl.IsTapInside)
                {
                    if (this.AutoSelectOnEdit)
                    {
                        // A null (indeterminate) value becomes false rather than true, so an
                        // auto-toggle never lands in the third state even when IsThreeState is
                        // set.
                        checkBox.IsChecked = checkBox.IsChecked.HasValue ? !checkBox.IsChecked.Value : false;
                        // The keyboard flag is cleared only after a toggle, so a space-started
                        // edit without AutoSelectOnEdit leaves it set for the next edit.
                        this.beginEditWithKeyboard = false;
                    }
                }
            }

            return result;
        }

        private static void ConfigureCheckBox(CheckBox checkBox, GridViewBoundColumnBase dataColumn, bool isEditable)
        {
            // Tab stops stay on cells, not on the inner check box.
            checkBox.IsTabStop = false;
            checkBox.SetBinding(ToggleButton.IsCheckedProperty, CreateValueBinding(dataColumn.DataMemberBinding, dataColumn.GetEffectiveValidationMode(), isEditable));
        }

        private static Binding CreateValueBinding(Binding dataMemberBinding, GridViewValidationMode effectiveValidationMode, bool isEditable)
        {
            Binding binding = null;
            if (isEditable)
            {
                binding = GridView.BindingExtensions.CloneBindingForEdit(dataMemberBinding, effectiveValidationMode);
            }
            else
            {
                binding = GridView.BindingExtensions.CloneBinding(dataMemberBinding, effectiveValidationMode);
            }

            return binding;
        }

        private void OwnerGrid_KeyDown(object sender, KeyEventArgs e)
        {
            // Only react when the current cell belongs to this column, since each column of this
            // type registers its own handler on the grid.
            if (e.Key == Key.Space && this.OwnerGrid.CurrentCell != null && this.OwnerGrid.CurrentCell.Column == this)
            {
                GridViewCell cell = e.OriginalSource as GridViewCell;
                if (cell != null)
                {
                    if (cell.IsInEditMode)
                    {
                        CheckBox checkBox = cell.ChildrenOfType<CheckBox>().FirstOrDefault();
                        if (checkBox != null)
                        {
                            // Same toggle rule as auto-select: indeterminate becomes false.
                            checkBox.IsChecked = checkBox.IsChecked.HasValue ? !checkBox.IsChecked.Value : false;
                        }
                    }
                    else
                    {
                        // Set before BeginEdit so PrepareCellForEdit sees the edit as
                        // keyboard-started and can toggle.
                        this.beginEditWithKeyboard = true;
                        cell.BeginEdit();
                    }

                    // Handled only when the event came from a cell, so the grid does not also
                    // process the space key.
                    e.Handled = true;
                }
            }
        }
    }
}
