/*
 * Offers one code action that adds readonly to a field flagged under the analyzer's diagnostic id.
 * It locates the field declaration at the diagnostic span and offers nothing when readonly is
 * already present. Otherwise it returns an action that swaps the node in the syntax root for the
 * helper's rewritten field and yields the changed document.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Composition;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CodeActions;
using Microsoft.CodeAnalysis.CodeFixes;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;
using Telerik.JustCode.CommonLanguageModel;
using System.Threading;
using Telerik.JustCode.Refactoring.Roslyn;

namespace Telerik.JustCode.RoslynCSharpWarnings.FieldCanBeMadeReadonly
{
    [ExportCodeFixProvider(LanguageNames.CSharp)]
    internal class FieldCanBeMadeReadonlyCodeFixProvider : Common.Roslyn.JustCodeFixProvider
    {
        private const string Title = "Make field declaration 'readonly'";

        public override System.Collections.Immutable.ImmutableArray<string> FixableDiagnosticIds
        {
            get { return ImmutableArray.Create(FieldCanBeMadeReadonlyAnalyzer.DiagnosticId); }
        }

        protected override async Task<IEnumerable<CodeAction>> GetCodeFixAsync(Document document, TextSpan span, Diagnostic diagnostic, System.Threading.CancellationToken cancellationToken)
        {
            var root = await document.GetSyntaxRootAsync(cancellationToken).ConfigureAwait(false);
            // The cast expects the span to be exactly the field declaration, as the analyzer
            // reports it, and throws if FindNode returns any other node type.
            var fieldDeclaration = (FieldDeclarationSyntax)root.FindNode(span, false, false);

            // A field that already carries readonly gets no action, so the fix appears only where
            // the modifier is missing.
            if (fieldDeclaration.Modifiers.Any(SyntaxKind.ReadOnlyKeyword))
            {
                return Enumerable.Empty<CodeAction>();
            }

            return new[] { CodeAction.Create(Title,
                (token) =>
                {
                    // This runs only when the action is applied. The new root is built from the
                    // root and node captured above, and the document is returned synchronously
                    // through Task.FromResult.
                    root = root.ReplaceNode(fieldDeclaration, CSharpReadonlyFieldsHelper.MakeFieldReadonly(fieldDeclaration));
                    return Task.FromResult(document.WithSyntaxRoot(root));
                }) };
        }
    }
}
