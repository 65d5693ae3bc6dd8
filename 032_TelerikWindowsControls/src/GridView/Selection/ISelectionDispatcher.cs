/*
 * Declares a contract that turns user input on a grid cell or row into a selection change,
 * restricted by the allowed modification options passed in.
 */
namespace Telerik.Windows.Controls.GridView.Selection
{
    internal interface ISelectionDispatcher
    {
        bool ShouldToggleSelection { get; }

        void HandleSelectionForCellInput(GridViewCell cell, Telerik.Windows.Data.Selection.SelectionModificationOptions allowedModifications);
        void HandleSelectionForRowInput(GridViewRow row, Telerik.Windows.Data.Selection.SelectionModificationOptions allowedModifications);
    }
}
