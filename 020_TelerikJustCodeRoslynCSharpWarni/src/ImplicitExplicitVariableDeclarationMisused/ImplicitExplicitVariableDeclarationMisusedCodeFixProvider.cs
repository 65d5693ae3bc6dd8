/*
 * Offers a code fix for two diagnostics about local variable declarations, switching the declared
 * type between 'var' and an explicit type. GetCodeFixAsync maps the diagnostic id to a kind and a
 * title, loads the syntax root, and asks CanFix whether the diagnosed node sits directly in a
 * variable declaration whose first declarator has an initializer. The resulting action loads the
 * semantic model only when it runs. GetNewDocument then finds the same node in the captured root,
 * asks ArrangeImplicitExplicitVariableDeclarationHelper for a replacement type and swaps it in.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Composition;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CodeActions;
using Microsoft.CodeAnalysis.CodeFixes;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;
using Telerik.JustCode.Common.Roslyn;
using Telerik.JustCode.Refactoring.Roslyn;

namespace Telerik.JustCode.RoslynCSharpWarnings.ImplicitExplicitVariableDeclarationMisused
{
    [ExportCodeFixProvider("C#", Name = "ImplicitExplicitVariableDeclarationMisusedCodeFixProvider")]
    [Shared]
    internal class ImplicitExplicitVariableDeclarationMisusedCodeFixProvider : JustCodeFixProvider
    {
        private const string Identifier = "ImplicitExplicitVariableDeclarationMisusedCodeFixProvider";

        private const string UseImplicitlyTypedLocalVariable = "Use 'var'";
        private const string UseExplicitlyTypedLocalVariable = "Use explicitly typed local variable";

        /// <summary>
        /// These two ids must match the cases in GetCodeFixAsync, because any other id reaching
        /// that switch throws.
        /// </summary>
        public override ImmutableArray<string> FixableDiagnosticIds
        {
            get
            {
                return ImmutableArray.Create(
                    "JustCode_ImplicitTypedVariableDeclarationMisused",
                    "JustCode_ExplicitTypedVariableDeclarationMisused");
            }
        }

        protected override async Task<IEnumerable<CodeAction>> GetCodeFixAsync(
            Document document,
            TextSpan span,
            Diagnostic diagnostic,
            CancellationToken cancellationToken)
        {
            CodeAction codeAction;

            string title;

            MisusedDeclarationKind kind;

            // The kind chosen here goes to the helper, and the title becomes the action's display
            // text.
            switch (diagnostic.Id)
            {
                case "JustCode_ImplicitTypedVariableDeclarationMisused":
                    kind = MisusedDeclarationKind.UseImplicitlyTypedVariable;
                    title = UseImplicitlyTypedLocalVariable;
                    break;
                case "JustCode_ExplicitTypedVariableDeclarationMisused":
                    kind = MisusedDeclarationKind.UseExplicitlyTypedVariable;
                    title = UseExplicitlyTypedLocalVariable;
                    break;
                default:
                    string error = string.Format(
                        "Unexpected exception: diagnostic with id {0} can not be processed by ImplicitExplicitVariableDeclarationMisusedCodeFixProvider",
                        diagnostic.Id);
                    throw new InvalidOperationException(error);
            }

            var root = await document
                .GetSyntaxRootAsync(cancellationToken)
                .ConfigureAwait(false);

            // The diagnostic must overlap the span the fix was requested for. Otherwise no action
            // is offered.
            if (diagnostic.Location.SourceSpan.IntersectsWith(span) && this.CanFix(root, diagnostic))
            {
                // The root captured here is the one from when the fix was offered, so the
                // replacement is applied to that tree. The semantic model is fetched with the
                // action's own token.
                codeAction = CodeAction.Create(
                    title,
                    async token =>
                    {
                        var semanticModel = await document.GetSemanticModelAsync(token).ConfigureAwait(false);
                        return this.GetNewDocument(document, semanticModel, diagnostic, root, kind, token);
                    });
            }
            else
            {
                return ImmutableArray<CodeAction>.Empty;
            }

            return new[] { codeAction };
        }

        private bool CanFix(SyntaxNode root, Diagnostic diagnostic)
        {
            // The node covering the diagnostic span must be a direct child of a variable
            // declaration, such as its type, for the fix to apply.
            var node = root.FindNode(diagnostic.Location.SourceSpan);

            if (node.Parent.Kind() != SyntaxKind.VariableDeclaration)
            {
                return false;
            }

            VariableDeclarationSyntax variableDeclaration = (VariableDeclarationSyntax)node.Parent;
            // Only the first declarator is checked, so `int a = 1, b;` passes while `int a;` does
            // not.
            var initializer = variableDeclaration.Variables[0].Initializer;
            return !(initializer == null || initializer.IsMissing || initializer.Value == null
                || initializer.Value.IsMissing);
        }

        private Document GetNewDocument(
            Document document,
            SemanticModel semanticModel,
            Diagnostic diagnostic,
            SyntaxNode root,
            MisusedDeclarationKind kind,
            CancellationToken cancellationToken)
        {
            // The node is looked up again in the same root, repeating the parent check that CanFix
            // made.
            var node = root.FindNode(diagnostic.Location.SourceSpan);

            if (node.Parent.Kind() != SyntaxKind.VariableDeclaration)
            {
                return null;
            }

            var variableDeclaration = (VariableDeclarationSyntax)node.Parent;

            // The whole type node is replaced, whether it is `var` or a written type name.
            TypeSyntax oldTypeSyntax = variableDeclaration.Type;

            TypeSyntax newTypeSyntax = ArrangeImplicitExplicitVariableDeclarationHelper.ArrangeVariableDeclarationTypeSyntax(variableDeclaration, semanticModel, kind, cancellationToken);

            // When the helper produces no type, no document is returned.
            if (newTypeSyntax == null)
            {
                return null;
            }

            return document.WithSyntaxRoot(root.ReplaceNode(oldTypeSyntax, newTypeSyntax));
        }

        /// <summary>
        /// Resolves the initializer's type and prints it as briefly as names visible at the given
        /// position allow, then parses that text back into a type node. For example,
        /// List&lt;int&gt; is printed when System.Collections.Generic is imported. Returns null
        /// when the initializer has no type.
        /// </summary>
        private TypeSyntax GetExplicitTypeName(SemanticModel semanticModel, VariableDeclarationSyntax variableDeclaration, int positionToPalce, CancellationToken cancellationToken)
        {
            var value = variableDeclaration.Variables[0].Initializer.Value;

            var typeInfo = semanticModel.GetTypeInfo(value, cancellationToken);

            var type = typeInfo.Type;

            if (type == null)
            {
                return null;
            }

            var typeName = type.ToMinimalDisplayString(semanticModel, positionToPalce);

            return SyntaxFactory.ParseTypeName(typeName);
        }
    }
}
