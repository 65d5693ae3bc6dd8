/*
 * Gives the default pointer behavior: selecting on click and switching to the dragging, panning,
 * rectangle selection, resizing or rotation tool based on the pointer and modifier keys. A move
 * with the button down over an item selects it together with its group siblings if needed and
 * hands off to the dragging tool. Other moves go to ActivateSecondaryTools, which picks a tool
 * from button state, Control and adorner handle positions. MouseUp toggles or sets the selection
 * per SelectionMode and Control, then releases capture and clears HitItem.
 */
namespace Telerik.Windows.Diagrams.Core
{
    using System.Linq;

    using System.Collections.Generic;

    internal abstract class PrimaryMouseTool : PrimaryMouseToolBase
    {
        protected PrimaryMouseTool(string name)
            : base(name)
        {
        }

        private IGroupService GroupService
        {
            get { return this.ServiceLocator.GroupService; }
        }

        private IAdornerService AdornerService
        {
            get { return this.ServiceLocator.AdornerService; }
        }

        public override bool MouseMove(PointerArgs e)
        {
            bool handled = base.MouseMove(e);
            if (this.ToolService.IsMouseDown && this.HitItem != null)
            {
                SelectionMode selectionMode = this.Graph.SelectionMode;
                if (selectionMode != SelectionMode.None)
                {
                    if (!this.HitItem.IsSelected)
                    {
                        // SimpleControl never adds; Multiple always adds; other modes add only
                        // with Control, so Extended with Control adds while Extended alone
                        // replaces.
                        bool addToExistingSelection = selectionMode != SelectionMode.SimpleControl && (this.ToolService.IsControlDown || selectionMode == SelectionMode.Multiple);
                        this.SelectWithGroups(addToExistingSelection);
                    }

                    // Any on an empty selection is false, so this yields true and dragging is
                    // allowed.
                    bool draggingEnabled = !this.SelectionService.SelectedItems.Any(d => !d.IsDraggingEnabled);
                    if (draggingEnabled)
                    {
                        this.ToolService.ActivateTool(DraggingTool.ToolName);
                        // Returns false right after switching to the dragging tool.
                        return false;
                    }
                }
            }

            if (this.IsActive)
            {
                this.ActivateSecondaryTools(e);
            }

            return handled;
        }

        public override bool MouseUp(PointerArgs e)
        {
            bool handled = base.MouseUp(e);
            if (this.IsActive)
            {
                if (this.HitItem != null && this.Graph.SelectionMode != SelectionMode.None)
                {
                    // Clicking an already selected item in an adding mode removes it from the
                    // selection.
                    if (this.HitItem.IsSelected &&
                        this.Graph.SelectionMode != SelectionMode.SimpleControl &&
                        (this.ToolService.IsControlDown || this.Graph.SelectionMode == SelectionMode.Multiple))
                    {
                        this.SelectionService.DeselectItem(this.HitItem);
                    }
                    else
                    {
                        // Extended adds only with Control and Multiple always adds; otherwise the
                        // selection is replaced by the item and its group siblings.
                        bool multipleSelect = (this.Graph.SelectionMode == SelectionMode.Extended && this.ToolService.IsControlDown)
                                              || this.Graph.SelectionMode == SelectionMode.Multiple;
                        this.SelectWithGroups(multipleSelect);
                    }
                }
            }

            // Capture is released and HitItem cleared even when the tool is not active.
            this.Graph.IsMouseCaptured = false;
            this.HitItem = null;
            return handled;
        }

        protected virtual void ActivateSecondaryTools(PointerArgs e)
        {
            if (this.ToolService.IsMouseDown)
            {
                // Control with panning enabled takes precedence, whether or not an item was hit.
                if (this.Graph.IsPanEnabled && this.ToolService.IsControlDown)
                {
                    this.ToolService.ActivateTool(PanningTool.ToolName);
                }
                else if (this.HitItem == null && this.Graph.SelectionMode != SelectionMode.SimpleControl && this.Graph.SelectionMode != SelectionMode.None)
                {
                    this.ToolService.ActivateTool(RectangleSelectionTool.ToolName);
                }
            }
            else if (this.SelectionService.SelectedItemsCount > 0)
            {
                // A single selected connection has no resize or rotation handles, so no tool is
                // chosen.
                var connection = this.SelectionService.SelectedItems.FirstOrDefault() as IConnection;
                if (connection != null && this.SelectionService.IsSingleSelected(connection))
                {
                    return;
                }
                
                var selectedItems = this.SelectionService.SelectedItems.OfType<IShape>();
                bool canManipulate = selectedItems.Any() && !selectedItems.Any(d => !d.IsManipulationAdornerVisible || !d.IsResizingEnabled);
                bool canRotate = selectedItems.Any() && !selectedItems.Any(d => !d.IsManipulationAdornerVisible || !d.IsRotationEnabled);
                // Handles are checked in order rotation, bottom-right, top-left, top-right,
                // bottom-left, and the first allowed match wins; if the rotation point is hit but
                // rotation is not allowed, the corners are still checked.
                if (this.AdornerService.RotationPoint().AroundPoint(e.TransformedPoint, DiagramConstants.RotationHitTestRadius))
                {
                    if (canRotate)
                    {
                        this.ToolService.ActivateTool(ManipulationTool.ToolNameRotation);
                        return;
                    }
                }

                if (this.AdornerService.BottomRight().AroundPoint(e.TransformedPoint, this.AdornerService.ResizeActivationRadius))
                {
                    if (canManipulate)
                    {
                        this.ToolService.ActivateTool(ManipulationTool.ToolNameSENW);
                        return;
                    }
                }

                if (this.AdornerService.TopLeft().AroundPoint(e.TransformedPoint, this.AdornerService.ResizeActivationRadius))
                {
                    if (canManipulate)
                    {
                        this.ToolService.ActivateTool(ManipulationTool.ToolNameNWSE);
                        return;
                    }
                }
                
                if (this.AdornerService.TopRight().AroundPoint(e.TransformedPoint, this.AdornerService.ResizeActivationRadius))
                {
                    if (canManipulate)
                    {
                        this.ToolService.ActivateTool(ManipulationTool.ToolNameNESW);
                        return;
                    }
                }

                if (this.AdornerService.BottomLeft().AroundPoint(e.TransformedPoint, this.AdornerService.ResizeActivationRadius))
                {
                    if (canManipulate)
                    {
                        this.ToolService.ActivateTool(ManipulationTool.ToolNameSWNE);
                    }
                }
            }
        }

        private void SelectWithGroups(bool addToExistingSelection)
        {
            // Union adds the hit item to its group siblings without duplicating it.
            IEnumerable<IDiagramItem> groupSiblings = this.GroupService.GetItemSiblings(this.HitItem, addToExistingSelection).Union(new[] { this.HitItem });
            this.SelectionService.SelectItems(groupSiblings, addToExistingSelection);
        }
    }
}
