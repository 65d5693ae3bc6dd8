using System.Threading;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Telerik.JustCode.CodeStyleSettings.General;

namespace Telerik.JustCode.Refactoring.Roslyn
{
    /// <summary>
    /// What a local declaration should become: <see cref="Implicitly"/> typed (var) or
    /// <see cref="Explicitly"/> typed; the fix asks for a conversion with the last two values.
    /// </summary>
    internal enum MisusedDeclarationKind
    {
        None,
        Explicitly,
        Implicitly,
        UseImplicitlyTypedVariable,
        UseExplicitlyTypedVariable
    }

    /// <summary>Checks local declarations against the use-var style and converts them between var and an explicit type.</summary>
    internal static class ArrangeImplicitExplicitVariableDeclarationHelper
    {
        /// <summary>
        /// Implicitly: an explicit type that should be var (style Always, or OnlyIfObvious with a
        /// new, cast or as initializer); Explicitly: a var whose initializer does not show its type
        /// under OnlyIfObvious. The declaration's type syntax comes out for the diagnostic.
        /// </summary>
        public static MisusedDeclarationKind TryGetMisusedVariableDeclarationTypeSyntax(LocalDeclarationStatementSyntax localDeclaration, SemanticModel model, UseImplicitlyTypedVariableBehavior behavior, out TypeSyntax typeSyntax)
        {
            var declaration = localDeclaration.Declaration;
            typeSyntax = declaration.Type;
            if (localDeclaration.IsConst || GetInitializerType(declaration, model, CancellationToken.None) == null)
            {
                return MisusedDeclarationKind.None;
            }

            bool obvious = IsObvious(declaration.Variables[0].Initializer.Value);
            if (declaration.Type.IsVar)
            {
                return behavior == UseImplicitlyTypedVariableBehavior.OnlyIfObvious && !obvious ? MisusedDeclarationKind.Explicitly : MisusedDeclarationKind.None;
            }

            var declaredType = model.GetTypeInfo(declaration.Type).Type;
            var initializerType = model.GetTypeInfo(declaration.Variables[0].Initializer.Value).Type;
            if (declaredType == null || !declaredType.Equals(initializerType))
            {
                return MisusedDeclarationKind.None;
            }

            return behavior == UseImplicitlyTypedVariableBehavior.Always || obvious ? MisusedDeclarationKind.Implicitly : MisusedDeclarationKind.None;
        }

        /// <summary>var, or the shortest name of the variable's type at its place; null when the declaration cannot be converted.</summary>
        public static TypeSyntax ArrangeVariableDeclarationTypeSyntax(VariableDeclarationSyntax declaration, SemanticModel model, MisusedDeclarationKind kind, CancellationToken cancellationToken)
        {
            var type = GetInitializerType(declaration, model, cancellationToken);
            if (type == null)
            {
                return null;
            }

            TypeSyntax result;
            if (kind == MisusedDeclarationKind.UseImplicitlyTypedVariable)
            {
                result = SyntaxFactory.IdentifierName("var");
            }
            else
            {
                var declared = model.GetTypeInfo(declaration.Type, cancellationToken).Type;
                result = SyntaxFactory.ParseTypeName((declared ?? type).ToMinimalDisplayString(model, declaration.SpanStart));
            }

            return result.WithTriviaFrom(declaration.Type);
        }

        /// <summary>The initializer's type when the declaration has one declarator with a typed initializer, else null.</summary>
        private static ITypeSymbol GetInitializerType(VariableDeclarationSyntax declaration, SemanticModel model, CancellationToken cancellationToken)
        {
            if (declaration.Variables.Count != 1 || declaration.Variables[0].Initializer == null)
            {
                return null;
            }

            var value = declaration.Variables[0].Initializer.Value;
            if (value is AnonymousFunctionExpressionSyntax || value.IsKind(SyntaxKind.ArrayInitializerExpression))
            {
                return null;
            }

            var type = model.GetTypeInfo(value, cancellationToken).Type;
            if (type == null || type.IsAnonymousType || type.TypeKind == TypeKind.Error)
            {
                return null;
            }

            return type;
        }

        private static bool IsObvious(ExpressionSyntax value)
        {
            return value is ObjectCreationExpressionSyntax || value is ArrayCreationExpressionSyntax || value is CastExpressionSyntax || value.IsKind(SyntaxKind.AsExpression);
        }
    }
}
