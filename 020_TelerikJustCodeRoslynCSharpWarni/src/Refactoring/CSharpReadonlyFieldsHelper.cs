/*
 * Decides whether a field declaration may get the readonly modifier and adds it. CanBeMadeReadonly
 * first screens the declaration's modifiers and its declarators' symbols. It then binds every
 * identifier matching a declared name in each partial declaration of the containing type. A write,
 * found by IsWritten, blocks readonly unless IsInConstructorOrInitializerOf places it in a
 * suitable constructor or field initializer. MakeFieldReadonly edits only the modifier list and
 * leaves the declarators unchanged.
 */
using System.Linq;
using System.Threading;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Telerik.JustCode.CommonLanguageModel.Abstraction;

namespace Telerik.JustCode.Refactoring.Roslyn
{
    /// <summary>Tells whether a field can take the readonly modifier, and adds it.</summary>
    internal static class CSharpReadonlyFieldsHelper
    {
        /// <summary>
        /// True for a private, non-const, non-volatile field of a class or struct, not yet readonly,
        /// that is written only in a constructor or an initializer of its own type (static ones for
        /// a static field); every partial declaration of the type is searched.
        /// </summary>
        public static bool CanBeMadeReadonly(FieldDeclarationSyntax field, SemanticModel model, IRoslynService roslynService, CancellationToken cancellationToken)
        {
            // These modifiers are checked on syntax alone, before any binding.
            if (field.Modifiers.Any(SyntaxKind.ReadOnlyKeyword) || field.Modifiers.Any(SyntaxKind.ConstKeyword) || field.Modifiers.Any(SyntaxKind.VolatileKeyword))
            {
                return false;
            }

            // Readonly applies to the whole declaration, so in private int a, b; both a and b must
            // qualify.
            var fields = field.Declaration.Variables.Select(v => model.GetDeclaredSymbol(v, cancellationToken) as IFieldSymbol).ToList();
            if (fields.Count == 0 || fields.Any(f => f == null || f.DeclaredAccessibility != Accessibility.Private))
            {
                return false;
            }

            // All declarators of one declaration share the containing type, so the first one
            // stands for all.
            var type = fields[0].ContainingType;
            if (type.TypeKind != TypeKind.Class && type.TypeKind != TypeKind.Struct)
            {
                return false;
            }

            foreach (var reference in type.DeclaringSyntaxReferences)
            {
                var declaration = reference.GetSyntax(cancellationToken);
                // The given model is reused for its own tree, and each other partial file gets a
                // model from the same compilation.
                var declarationModel = declaration.SyntaxTree == model.SyntaxTree ? model : model.Compilation.GetSemanticModel(declaration.SyntaxTree);
                foreach (var name in declaration.DescendantNodes().OfType<IdentifierNameSyntax>())
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    // The textual name filter skips binding for identifiers that cannot refer to
                    // these fields.
                    if (!fields.Any(f => f.Name == name.Identifier.ValueText))
                    {
                        continue;
                    }

                    var symbol = declarationModel.GetSymbolInfo(name, cancellationToken).Symbol as IFieldSymbol;
                    // Comparing symbols rules out locals, parameters and other members that share
                    // a field's name.
                    if (symbol == null || !fields.Contains(symbol))
                    {
                        continue;
                    }

                    // Reads never matter; one write outside a suitable constructor or initializer
                    // is enough to refuse.
                    if (IsWritten(name, symbol) && !IsInConstructorOrInitializerOf(name, symbol, declarationModel, cancellationToken))
                    {
                        return false;
                    }
                }
            }

            // A field that is never written also passes.
            return true;
        }

        /// <summary>Adds readonly after the accessibility and static modifiers, keeping the trivia.</summary>
        public static FieldDeclarationSyntax MakeFieldReadonly(FieldDeclarationSyntax field)
        {
            var modifiers = field.Modifiers;
            int index = 0;
            // index ends just after the last accessibility or static modifier, wherever it stands:
            // private static int x gives 2, and new private int x also gives 2.
            for (int i = 0; i < modifiers.Count; i++)
            {
                switch (modifiers[i].Kind())
                {
                    case SyntaxKind.PublicKeyword:
                    case SyntaxKind.PrivateKeyword:
                    case SyntaxKind.ProtectedKeyword:
                    case SyntaxKind.InternalKeyword:
                    case SyntaxKind.StaticKeyword:
                        index = i + 1;
                        break;
                }
            }

            var readonlyToken = SyntaxFactory.Token(SyntaxKind.ReadOnlyKeyword).WithTrailingTrivia(SyntaxFactory.Space);
            // With no accessibility or static modifier, readonly goes first, before any other
            // modifier or the type.
            if (index == 0)
            {
                // The new first token takes over the declaration's leading trivia.
                var first = field.GetFirstToken();
                readonlyToken = readonlyToken.WithLeadingTrivia(first.LeadingTrivia);
                // ReplaceToken returns a new node, so the modifiers are read again from it before
                // the insert.
                field = field.ReplaceToken(first, first.WithLeadingTrivia());
                modifiers = field.Modifiers;
            }

            // The trailing space keeps readonly apart from the token after it.
            return field.WithModifiers(modifiers.Insert(index, readonlyToken));
        }

        /// <summary>Assigned, incremented, passed by ref or out; a member of a struct field written counts as the field written.</summary>
        private static bool IsWritten(ExpressionSyntax name, IFieldSymbol field)
        {
            ExpressionSyntax expression = name;
            var memberAccess = expression.Parent as MemberAccessExpressionSyntax;
            // For this.x the walk starts from the whole member access, so its parent is what
            // decides.
            if (memberAccess != null && memberAccess.Name == expression)
            {
                expression = memberAccess;
            }

            while (true)
            {
                var parent = expression.Parent;
                var assignment = parent as AssignmentExpressionSyntax;
                if (assignment != null)
                {
                    // Compound assignments are assignments too, so x += 1 counts as a write, while
                    // x on the right side does not.
                    return assignment.Left == expression;
                }

                // Only ++ and -- in prefix form write; operators such as -x or !x only read.
                if (parent is PrefixUnaryExpressionSyntax && (parent.IsKind(SyntaxKind.PreIncrementExpression) || parent.IsKind(SyntaxKind.PreDecrementExpression)))
                {
                    return true;
                }

                // Both postfix forms, x++ and x--, are counted as writes.
                if (parent is PostfixUnaryExpressionSyntax)
                {
                    return true;
                }

                var argument = parent as ArgumentSyntax;
                if (argument != null)
                {
                    // A plain argument only reads; an argument with a ref or out keyword counts as
                    // a write.
                    return !argument.RefOrOutKeyword.IsKind(SyntaxKind.None);
                }

                var outer = parent as MemberAccessExpressionSyntax;
                // For a struct-typed field s, s.Member = 1 changes s itself, so the walk climbs to
                // the outer access; for a class-typed field the same assignment leaves the field
                // untouched and returns false.
                if (outer != null && outer.Expression == expression && field.Type.IsValueType)
                {
                    expression = outer;
                    continue;
                }

                return false;
            }
        }

        private static bool IsInConstructorOrInitializerOf(SyntaxNode node, IFieldSymbol field, SemanticModel model, CancellationToken cancellationToken)
        {
            foreach (var ancestor in node.Ancestors())
            {
                // A lambda or local function can run after the constructor has returned, so a
                // write inside one disqualifies the field even within a constructor.
                if (ancestor is AnonymousFunctionExpressionSyntax || ancestor is LocalFunctionStatementSyntax)
                {
                    return false;
                }

                var constructor = ancestor as ConstructorDeclarationSyntax;
                if (constructor != null)
                {
                    var symbol = model.GetDeclaredSymbol(constructor, cancellationToken);
                    // The constructor must match the field's static-ness and type: an instance
                    // field written in a static constructor, or in a nested type's constructor,
                    // fails.
                    return symbol != null && symbol.IsStatic == field.IsStatic && symbol.ContainingType.Equals(field.ContainingType);
                }

                var initializedField = ancestor as FieldDeclarationSyntax;
                if (initializedField != null)
                {
                    // The first declarator stands for the declaration, since all of its
                    // declarators share static-ness and containing type.
                    var symbol = model.GetDeclaredSymbol(initializedField.Declaration.Variables.First(), cancellationToken);
                    return symbol != null && symbol.IsStatic == field.IsStatic && symbol.ContainingType.Equals(field.ContainingType);
                }

                // Any other member, such as a method, property or nested type, ends the search
                // with false.
                if (ancestor is MemberDeclarationSyntax)
                {
                    return false;
                }
            }

            return false;
        }
    }
}
