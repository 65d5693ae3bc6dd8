/*
 * Default selection tool: it forwards pointer input to the base mouse tool while active, puts an
 * editable hit item into edit mode on double click, and clears the selection on a release over
 * empty space or on Escape.
 */
using System.Windows.Input;

namespace Telerik.Windows.Diagrams.Core
{
    internal class PointerTool : PrimaryMouseTool
    {
        internal const string ToolName = "Pointer Tool";

        public PointerTool()
            : base(ToolName)
        {
            this.Cursor = DiagramCursors.Pointer;
        }

        public override bool MouseDown(PointerArgs e)
        {
            if (!this.IsActive)
            {
                return false;
            }
            bool result = base.MouseDown(e);
            return result;
        }

        public override bool MouseDoubleClick(PointerArgs e)
        {
            if (!this.IsActive)
            {
                return false;
            }

            // Runs the press handling first, then enters edit mode only if both the graph and the
            // hit item allow editing.
            this.MouseDown(e);

            if (this.HitItem != null && this.Graph.IsEditable && this.HitItem.IsEditable)
            {
                this.HitItem.IsInEditMode = true;
                return true;
            }

            return false;
        }

        public override bool MouseMove(PointerArgs e)
        {
            if (!this.IsActive)
            {
                return false;
            }
            base.MouseMove(e);
            // Reports the move as unhandled whatever the base returns.
            return false;
        }

        public override bool MouseUp(PointerArgs e)
        {
            // Checked before the base handler runs: a release with no hit item, after a press the
            // tool service still reports, clears the selection.
            if (this.IsActive && this.HitItem == null && this.ToolService.IsMouseDown)
            {
                this.SelectionService.ClearSelection();
            }
            return base.MouseUp(e);
        }

        public override bool KeyDown(KeyArgs key)
        {
            // The base handler always runs first; Escape then clears a non-empty selection and
            // overrides its result.
            bool result = base.KeyDown(key);

            if (this.IsActive && key.Key == Key.Escape && this.SelectionService.SelectedItemsCount != 0)
            {
                this.SelectionService.ClearSelection();
                return true;
            }

            return result;
        }
    }
}
