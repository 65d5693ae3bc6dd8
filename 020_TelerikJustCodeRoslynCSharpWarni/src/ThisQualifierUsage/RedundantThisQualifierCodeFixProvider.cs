/*
 * Offers a single code action that removes a `this.` qualifier flagged by
 * RedundantThisQualifierDiagnosticAnalyzer. It finds the `this` expression at the diagnostic span,
 * and the action replaces the enclosing member access with the unqualified form built by
 * CSharpArrangeThisQualifierHelper. When the span does not land on a `this` expression, no action
 * is offered.
 */
using System;
using System.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CodeActions;
using Microsoft.CodeAnalysis.CodeFixes;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;

using Telerik.JustCode.Refactoring.Roslyn;
using Telerik.JustCode.Common.Roslyn;

namespace Telerik.JustCode.RoslynCSharpWarnings.ThisQualifierUsage
{
    [ExportCodeFixProvider("C#", Name = Identifier), Shared]
    internal class RedundantThisQualifierCodeFixProvider : JustCodeFixProvider
    {
        internal const string Identifier = "RedundantThisQualifierCodeFixProvider";
        internal const string Title = "Remove this qualifier";

        public override System.Collections.Immutable.ImmutableArray<string> FixableDiagnosticIds
        {
            get
            {
                return System.Collections.Immutable.ImmutableArray.Create(RedundantThisQualifierDiagnosticAnalyzer.RedundantThisRule.Id);
            }
        }

        protected override async Task<System.Collections.Generic.IEnumerable<CodeAction>> GetCodeFixAsync(Document document, TextSpan span, Diagnostic diagnostic, System.Threading.CancellationToken cancellationToken)
        {
            var root = await document.GetSyntaxRootAsync(cancellationToken).ConfigureAwait(false);
            // The analyzer reports on the Expression part of the member access, so the span
            // normally resolves to the `this` node itself.
            var thisExpression = root.FindNode(span);
            // Any other node at the span yields no fix.
            if (thisExpression != null && thisExpression.IsKind(SyntaxKind.ThisExpression))
            {
                return new[]
                {
                    CodeAction.Create(
                        Title,
                        token =>
                            {
                                // The rewrite runs on the thread pool; the token given to Task.Run
                                // only keeps the work from starting if cancellation has already
                                // been requested.
                                return Task.Run(() =>
                                    {
                                        // The cast relies on the diagnostic coming from the
                                        // analyzer, which only inspects
                                        // SimpleMemberAccessExpression nodes, so the parent of
                                        // `this` is a member access; any other parent throws
                                        // InvalidCastException.
                                        var expression = (MemberAccessExpressionSyntax)thisExpression.Parent;
                                        var unqualifiedExpression = CSharpArrangeThisQualifierHelper.RemoveThisQualifier(expression);
                                        // The root was captured before the action was created, so
                                        // the replacement is made in that snapshot and a new
                                        // Document is returned.
                                        return document.WithSyntaxRoot(root.ReplaceNode(expression, unqualifiedExpression));
                                    }, token);
                            })
                };
            }

            return Enumerable.Empty<CodeAction>();
        }
    }
}
