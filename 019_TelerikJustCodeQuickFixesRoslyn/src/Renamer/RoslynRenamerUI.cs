/*
 * Handles the "Rename" UI action. It first checks that the editor's current selection is exactly
 * the one the action was requested for, and only then runs Visual Studio's standard rename command
 * through the command service. Any exception raised along the way is logged rather than thrown, so
 * a failed rename does not reach the caller.
 */
using System;
using System.ComponentModel.Composition;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio;
using Telerik.JustCode.Common;
using Telerik.JustCode.Common.Roslyn.UIActions;
using Telerik.JustCode.CommonLanguageModel;
using Telerik.JustCode.Services;
using Telerik.JustCode.UserInterface;

namespace Telerik.JustCode.QuickFixes.Roslyn.Renamer
{
    [PartMetadata(JustCodeCreationTimeMetadata.JustCodeCreationMetadataName, JustCodeCreationTimeMetadata.Late)]
    [ExportUIActionService("Rename")]
    public class RoslynRenamerUI : IUIActionService
    {
        private const int RenameCommandId = (int)VSConstants.VSStd2KCmdID.RENAME;
        /// <summary>
        /// Command group GUID of the VSStd2KCmdID enumeration. Together with RenameCommandId, it
        /// identifies the rename command passed to ExecuteCommand.
        /// </summary>
        private static readonly Guid vsStd2KCmdIdGuid = typeof(VSConstants.VSStd2KCmdID).GUID;

        [Import]
        public IEditorService EditorService { get; set; }
        [Import]
        public ISelectionContextService SelectionContextService { get; set; }
        [Import]
        public ICommandService CommandService { get; set; }

        public void Initialize()
        {
        }

        public void Execute(EditorSelection editorSelection)
        {
            try
            {
                var currentSelection = this.SelectionContextService.GetCurrentSelection();
                FilePath filePath;
                int position;
                // If the selection has moved, or is not an editor selection, the request is stale
                // and nothing is executed.
                if (!this.VerifyEditorSelection(editorSelection, currentSelection, out filePath, out position))
                {
                    return;
                }

                this.CommandService.ExecuteCommand(vsStd2KCmdIdGuid, RenameCommandId);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        private bool VerifyEditorSelection(EditorSelection queriedSelection, SelectionContext currentSelection, out FilePath filePath, out int position)
        {
            CodeSpan queriedSpan;
            int length;
            // Fails when the current selection is not a text range in an editor. Otherwise the
            // file, offset and length must all equal those of the queried selection.
            if (!currentSelection.IsEditorSelection(out filePath, out queriedSpan, out position, out length))
            {
                return false;
            }
            if (filePath != queriedSelection.FilePath || position != queriedSelection.Offset || length != queriedSelection.Length)
            {
                return false;
            }

            return true;
        }
    }
}
