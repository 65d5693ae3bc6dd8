/*
 * Exposes the editor's suggested action sets to other components through a MEF export. The
 * constructor receives the suggested-actions service by import, and each call to
 * GetSuggestedActionSets forwards straight to it with no cancellation.
 */
using System.Collections.Concurrent;
using System.ComponentModel.Composition;
using System.Threading;
using Microsoft.CodeAnalysis.Options;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;
using Telerik.JustCode.Common.Roslyn;

namespace Telerik.JustCode.QuickFixes.Roslyn
{
    [Export(typeof(IQuickFixesService))]
    [PartMetadata(JustCodeCreationTimeMetadata.JustCodeCreationMetadataName, JustCodeCreationTimeMetadata.Late)]
    internal class QuickFixesService : ForegroundThreadAffinitizedObject, IQuickFixesService
    {
        private readonly object instanceLock = new object();
        private readonly ISuggestedActionsService suggestedActionsService;

        /// <summary>
        /// Passing false to the base constructor is the only threading setup here. The imported
        /// service is stored once in a readonly field.
        /// </summary>
        [ImportingConstructor]
        public QuickFixesService(ISuggestedActionsService suggestedActionsService)
            : base(false)
        {
            this.suggestedActionsService = suggestedActionsService;
        }

        public SuggestedActionSet[] GetSuggestedActionSets()
        {
            return this.suggestedActionsService.GetSuggestedActionSets(CancellationToken.None);
        }
    }
}
