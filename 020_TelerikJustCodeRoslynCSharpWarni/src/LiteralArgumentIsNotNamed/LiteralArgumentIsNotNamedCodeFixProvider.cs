/*
 * Offers a "Use named argument" fix for the JustCode literal-argument diagnostic, rewriting a call
 * so that arguments from the flagged one onward carry parameter names. GetCodeFixAsync first
 * checks the editor selection and the last seen cancellation token. It then builds a deferred code
 * action that finds the argument, resolves the called method and rebuilds the argument list. The
 * new list replaces the old one in the invocation, object creation or this/base constructor
 * initializer. Arguments that fill a params parameter in expanded form are folded into one named
 * array creation, while a single array passed in normal form is just named.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CodeActions;
using Microsoft.CodeAnalysis.CodeFixes;
using Microsoft.CodeAnalysis.Formatting;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Formatting;
using Microsoft.CodeAnalysis.Text;
using System.Collections.Immutable;
using System.Composition;
using Telerik.JustCode.Common.Roslyn;

namespace Telerik.JustCode.RoslynCSharpWarnings.LiteralArgumentIsNotNamed
{
    /// <summary>
    /// Exported through MEF as a shared C# fix provider, so one instance and its
    /// lastCancellationToken field serve every request.
    /// </summary>
    [ExportCodeFixProvider("C#", Name = Identifier), Shared]
    internal class LiteralArgumentIsNotNamedCodeFixProvider : Telerik.JustCode.Common.Roslyn.JustCodeFixProvider
    {
        private const string Identifier = "LiteralArgumentIsNotNamedCodeFixProvider";
        private const string Description = "Use named argument";
        /// <summary>
        /// Token of the latest request that passed the selection check; a later request carrying
        /// the same token gets no fix.
        /// </summary>
        private System.Threading.CancellationToken lastCancellationToken;
        /// <summary>
        /// Put before the array type of a built params array so the text reads "new T[]" instead of
        /// running the keyword into the type name.
        /// </summary>
        private readonly SyntaxTrivia singleSpace = SyntaxFactory.SyntaxTrivia(SyntaxKind.WhitespaceTrivia, " ");

        /// <summary>
        /// Set by MEF composition; ShouldGetCodeFix calls it on every request.
        /// </summary>
        [Import]
        public Telerik.JustCode.Common.Roslyn.SelectionContextService SelectionContextService { get; private set; }

        public override ImmutableArray<string> FixableDiagnosticIds
        {
            get
            {
                return ImmutableArray.Create("JustCode_LiteralArgumentIsNotNamedDiagnostic");
            }
        }

        protected async override Task<IEnumerable<CodeAction>> GetCodeFixAsync(Document document, TextSpan span, Diagnostic diagnostics, CancellationToken cancellationToken)
        {
            if (!this.ShouldGetCodeFix(document, span, cancellationToken))
            {
                return Enumerable.Empty<CodeAction>();
            }

            // The rewrite runs only when the action is applied, and it uses the action's own token
            // rather than the one passed here.
            var codeAction = CodeAction.Create(Description, async token =>
            {
                var root = await document.GetSyntaxRootAsync(token).ConfigureAwait(false);

                var arg = root.FindNode(span) as ArgumentSyntax;
                if (arg != null)
                {
                    // An argument's parent is its argument list, whose parent is the node that
                    // owns the call.
                    var invocation = arg.Parent.Parent;

                    ArgumentListSyntax newArguments = null;
                    // Any other owner, such as an element access, leaves newArguments null and the
                    // action returns null.
                    switch (invocation.Kind())
                    {
                        case SyntaxKind.InvocationExpression:
                        case SyntaxKind.ObjectCreationExpression:
                        case SyntaxKind.ThisConstructorInitializer:
                        case SyntaxKind.BaseConstructorInitializer:
                            newArguments = await GetArgumentList(document, invocation, arg, token).ConfigureAwait(false);
                            break;
                    }

                    if (newArguments != null)
                    {
                        var newInvocation = this.GetInvocationWithNewArguments(invocation, newArguments);

                        // The replacement works on the original root because invocation was found
                        // in that same tree.
                        var editedRoot = root.ReplaceNode(invocation, newInvocation);                        
                        return document.WithSyntaxRoot(editedRoot);
                    }                    
                }

                return null;
            });

            return new[] { codeAction };
        }

        private bool ShouldGetCodeFix(Document document, TextSpan span, System.Threading.CancellationToken cancellationToken)
        {
            bool shouldGetFix = false;
            shouldGetFix = this.SelectionContextService.CurrentEditorSelectionIntersectsWith(document, span);
            if (shouldGetFix)
            {
                // Repeated requests sharing one token are cut off here, so each token yields the
                // action at most once.
                if (cancellationToken == this.lastCancellationToken)
                {
                    return false;
                }

                this.lastCancellationToken = cancellationToken;
            }

            return shouldGetFix;
        }

        private SyntaxNode GetInvocationWithNewArguments(SyntaxNode invocation, ArgumentListSyntax newArguments)
        {
            switch (invocation.Kind())
            {
                case SyntaxKind.InvocationExpression:
                    var inv = (InvocationExpressionSyntax)invocation;
                    return inv.WithArgumentList(newArguments);
                case SyntaxKind.ObjectCreationExpression:
                    var objectCreation = (ObjectCreationExpressionSyntax)invocation;
                    return objectCreation.WithArgumentList(newArguments);
                case SyntaxKind.ThisConstructorInitializer:
                case SyntaxKind.BaseConstructorInitializer:
                    var ctorInitializer = (ConstructorInitializerSyntax)invocation;
                    return ctorInitializer.WithArgumentList(newArguments);                
                default:
                    // The code action filters on these same four kinds before calling, so this
                    // branch is not reached from there.
                    throw new System.InvalidOperationException(string.Format("Unexpected: invalid invocation expression of type '{0}'", invocation.Kind()));
            }
        }

        private async Task<ArgumentListSyntax> GetArgumentList(Document document, SyntaxNode invocation, ArgumentSyntax argument, System.Threading.CancellationToken cancellationToken)
        {
            var semanticModel = await document.GetSemanticModelAsync(cancellationToken).ConfigureAwait(false);
            var symbol = semanticModel.GetSymbolInfo(invocation).Symbol as IMethodSymbol;
            if (symbol != null)
            {
                var argumentList = (ArgumentListSyntax)argument.Parent;
                var lastParameterIndex = symbol.Parameters.Length - 1;
                // The start index is capped at the last parameter, so for a two-parameter method
                // any value above 1 becomes 1.
                var firstNamedArgument = Math.Min(argument.GetOrdinal(), lastParameterIndex);
                // A single array (or null) passed for the params parameter binds in normal form and
                // is named as it stands.
                var lastArgument = argumentList.Arguments.LastOrDefault();
                // Normal form needs a params last parameter, as many arguments as parameters, an
                // unnamed last argument and a converted type equal to the params array type; M(1,
                // new[] {2, 3}) against M(int a, params int[] r) passes all four.
                var paramsInNormalForm = lastParameterIndex >= 0 && symbol.Parameters[lastParameterIndex].IsParams
                    && argumentList.Arguments.Count == symbol.Parameters.Length && !lastArgument.IsNamedArgument()
                    && symbol.Parameters[lastParameterIndex].Type.Equals(semanticModel.GetTypeInfo(lastArgument.Expression, cancellationToken).ConvertedType);

                var newArguments = new List<ArgumentSyntax>();
                newArguments.AddRange(argumentList.Arguments.Take(firstNamedArgument));
                // In normal form, the argument at offset k from the start takes the name of
                // parameter firstNamedArgument + k, and arguments already named stay as they are.
                newArguments.AddRange(paramsInNormalForm
                    ? argumentList.Arguments.Skip(firstNamedArgument).Select((a, k) => a.IsNamedArgument() ? a : this.UseNamedArgument(argumentList, symbol.Parameters[firstNamedArgument + k]))
                    : this.GetNamedArguments(argumentList, symbol, firstNamedArgument, lastParameterIndex, cancellationToken));
                var newArgumentList = argumentList.WithArguments(SyntaxFactory.SeparatedList(newArguments));
                
                // The rebuilt list is formatted with the workspace's options to fix spacing around
                // the new names.
                return (ArgumentListSyntax) Formatter.Format(newArgumentList, document.Project.Solution.Workspace, cancellationToken: cancellationToken);
            }

            // Reached when the call does not resolve to a method symbol, for example when overload
            // resolution is ambiguous.
            return null;
        }

        private IEnumerable<ArgumentSyntax> GetNamedArguments(ArgumentListSyntax argumentList, IMethodSymbol symbol, int firstNamedArgument, int lastParameterIndex, CancellationToken cancellationToken)
        {
            var count = argumentList.Arguments.Count;
            var seenParams = false;

            for (int i = firstNamedArgument; i < count; i++)
            {
                cancellationToken.ThrowIfCancellationRequested();

                // Positions past the last parameter are valid only after the params parameter has
                // taken the rest of the arguments into its array.
                if (i > lastParameterIndex)
                {
                    if (seenParams)
                    {
                        yield break;
                    }

                    throw new System.InvalidOperationException("Unexpected: unresolved member invocation");
                }
                var arg = argumentList.Arguments[i];
                // Arguments that already have a name are copied unchanged.
                if (arg.IsNamedArgument())
                {
                    yield return arg;
                    continue;
                }

                var parameter = symbol.Parameters[i];
                if (parameter.IsParams)
                {
                    seenParams = true;
                    // For M(int a, params int[] r) called as M(1, 2, 3) from index 0, this yields
                    // a: 1, then r: new int[] {2, 3}, and index 2 then exceeds 1 and ends the
                    // loop.
                    yield return this.UseNamedArgumentForParamsParameter(argumentList, parameter);
                }
                else
                {
                    yield return this.UseNamedArgument(argumentList, parameter);
                }
            }
        }

        private ArgumentSyntax UseNamedArgument(ArgumentListSyntax argumentsList, IParameterSymbol parameter)
        {
            var nameColon = SyntaxFactory.NameColon(parameter.Name);
            // The argument is picked by the parameter's ordinal, which matches the loop position
            // only while arguments and parameters line up one to one.
            return argumentsList.Arguments[parameter.Ordinal].WithNameColon(nameColon);
        }

        private ArgumentSyntax UseNamedArgumentForParamsParameter(ArgumentListSyntax argumentsList, IParameterSymbol paramsParameter)
        {
            // Gathers the expressions of every argument from the params parameter's position to
            // the end of the list.
            var items = SyntaxFactory.SeparatedList<ExpressionSyntax>(argumentsList.Arguments.Skip(paramsParameter.Ordinal).Select(arg => arg.Expression));
            var initExpression = SyntaxFactory.InitializerExpression(SyntaxKind.ArrayInitializerExpression, items);
            // The array type is rebuilt from the symbol's display string, such as int[].
            var type = SyntaxFactory.ParseTypeName(paramsParameter.Type.ToDisplayString()).WithLeadingTrivia(singleSpace);
            var arrayCreationExpression = SyntaxFactory.ObjectCreationExpression(type, null, initExpression);

            var nameColon = SyntaxFactory.NameColon(paramsParameter.Name);
            // A None token means the argument gets no ref, out or in keyword.
            return SyntaxFactory.Argument(nameColon, SyntaxFactory.Token(SyntaxKind.None), arrayCreationExpression);
        }
    }
}
