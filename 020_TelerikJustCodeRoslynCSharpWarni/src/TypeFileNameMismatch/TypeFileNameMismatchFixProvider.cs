/*
 * Offers a file rename for diagnostics under the analyzer's general mismatch id, which covers
 * top-level types and top-level delegates. GetCodeFixAsync switches on the diagnostic id, and for
 * that id GetCodeActionForTypeFileNameMismatch builds a RenameFileCodeAction. The action names the
 * file after the flagged identifier, keeping the original extension and directory. No action is
 * produced for the inner-type or delegate ids, or when a file with the target name already exists.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Composition;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CodeActions;
using Microsoft.CodeAnalysis.CodeFixes;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Text;
using Telerik.JustCode.Common.Roslyn;
using System.IO;

namespace Telerik.JustCode.RoslynCSharpWarnings.TypeFileNameMismatch
{
    /// <summary>
    /// [Shared] lets composition reuse one instance across requests. The provider holds no per-call
    /// fields.
    /// </summary>
    [ExportCodeFixProvider("C#", Name = nameof(TypeFileNameMismatchFixProvider))]
	[Shared]
    internal class TypeFileNameMismatchFixProvider : JustCodeFixProvider
    {
        public const string Identifier = nameof(TypeFileNameMismatchFixProvider);

        public override ImmutableArray<string> FixableDiagnosticIds
        {
            get
            {
                // The inner-type and delegate ids are listed here too, but only the first id
                // reaches a case in GetCodeFixAsync. The other two end with an empty list.
                return ImmutableArray.Create(TypeFileNameMismatchAnalyzer.TypeFileNameMismatchDiagnosticId, TypeFileNameMismatchAnalyzer.InnerTypeFileNameMismatchDiagnosticId, TypeFileNameMismatchAnalyzer.DelegateTypeFileNameMismatchDiagnosticId);
            }
        }

        protected override async Task<IEnumerable<CodeAction>> GetCodeFixAsync(Document document, TextSpan span, Diagnostic diagnostic, CancellationToken cancellationToken)
        {
            List<CodeAction> actions = new List<CodeAction>();
            CodeAction changeTypeNameAction = null;
            switch (diagnostic.Id)
            {
                case TypeFileNameMismatchAnalyzer.TypeFileNameMismatchDiagnosticId:
                    changeTypeNameAction = await GetCodeActionForTypeFileNameMismatch(diagnostic, document);
                    break;
            }

            if (changeTypeNameAction != null)
            {
                actions.Add(changeTypeNameAction);
            }
            return actions;
        }

        private async Task<CodeAction> GetCodeActionForTypeFileNameMismatch(Diagnostic diagnostic, Document document)
        {
            var root = await document.GetSyntaxRootAsync();
            // The analyzer places each diagnostic on the declaration's identifier token, so the
            // token found at the span start is expected to be that identifier. Any other token
            // kind yields no action.
            var referenceNode = root.FindToken(diagnostic.Location.SourceSpan.Start);
            var isType = referenceNode.Kind() == SyntaxKind.IdentifierToken;
            if (!isType)
            {
                return null;
            }

            var fileExtension = Path.GetExtension(document.FilePath);
            // For example, class Widget flagged in Helpers.cs gives Widget.cs in the same
            // directory as Helpers.cs.
            var newFileName = referenceNode.Text + fileExtension;
            var combinedFilePath = Path.Combine(Path.GetDirectoryName(document.FilePath), newFileName);
            // Returning null when the target exists leaves GetCodeFixAsync with an empty list,
            // instead of offering a rename onto an existing file.
            if (File.Exists(combinedFilePath))
            {
                return null;
            }
            return new RenameFileCodeAction(document.FilePath, document.Project.FilePath, newFileName);
        }
    }
}
