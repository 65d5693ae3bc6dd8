/*
 * Answers syntax and symbol questions for the navigation code of the front end.
 * CSharpRoslynSyntaxService classifies C# nodes as members, overrides, implementations and read or
 * write accesses, using only the syntax tree, so its answers rest on declaration shape and
 * modifiers. ISymbolExtension gives display names and traits of symbols. RoslynExtensions finds
 * tokens and nodes by position, converts locations to CodeSpan values and reads modifier lists.
 * For access checks, a dotted name such as a.b.c is first lifted to the whole member access before
 * its use is judged.
 */
using System;
using System.Linq;
using System.Threading;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Telerik.JustCode.CommonLanguageModel;
using Telerik.JustCode.CommonLanguageModel.Core;

namespace Telerik.JustCode.LanguageFrontend.Roslyn
{
    /// <summary>Syntax questions the navigation commands ask of a language.</summary>
    public interface IRoslynSyntaxService
    {
        bool IsIdentifier(SyntaxToken token);

        bool IsOverride(SyntaxNode node);

        bool IsImplementation(SyntaxNode node);

        bool IsOverridable(SyntaxNode node);

        bool IsImplementable(SyntaxNode node);

        bool IsInterfaceMember(SyntaxNode node);

        bool IsInheritor(SyntaxNode node);

        bool IsSimpleName(SyntaxNode node);

        bool IsMemberAccess(SyntaxNode node);

        bool IsReadAccessedNode(SyntaxNode node);

        bool IsWriteAccessedNode(SyntaxNode node);
    }

    /// <summary>
    /// Stateless; its single shared instance is what RoslynService.GetService returns for C#.
    /// </summary>
    internal class CSharpRoslynSyntaxService : IRoslynSyntaxService
    {
        public static readonly CSharpRoslynSyntaxService Instance = new CSharpRoslynSyntaxService();

        public bool IsIdentifier(SyntaxToken token)
        {
            return token.IsKind(SyntaxKind.IdentifierToken);
        }

        public bool IsOverride(SyntaxNode node)
        {
            // A field-like event is checked through its declarator, whose modifiers sit on the
            // enclosing event field declaration.
            return IsMember(node) && HasModifier(node, SyntaxKind.OverrideKeyword);
        }

        /// <summary>A member with an explicit interface specifier, or a public member of a type with a base list.</summary>
        public bool IsImplementation(SyntaxNode node)
        {
            // Constructors, operators, fields and types never count as implementations.
            if (!IsMember(node))
            {
                return false;
            }

            // An explicit implementation such as void IDisposable.Dispose() counts without further
            // checks.
            if (ExplicitInterfaceSpecifier(node) != null)
            {
                return true;
            }

            // This is decided by shape alone: a public method in class C : Base counts even when
            // Base is a class and declares no such member.
            var type = node.Parent as TypeDeclarationSyntax;
            return type != null && type.BaseList != null && HasModifier(node, SyntaxKind.PublicKeyword);
        }

        public bool IsOverridable(SyntaxNode node)
        {
            // A sealed override is excluded even though it carries override; a member needs
            // virtual, abstract or override to qualify.
            return IsMember(node) && !HasModifier(node, SyntaxKind.SealedKeyword)
                && (HasModifier(node, SyntaxKind.VirtualKeyword) || HasModifier(node, SyntaxKind.AbstractKeyword) || HasModifier(node, SyntaxKind.OverrideKeyword));
        }

        public bool IsImplementable(SyntaxNode node)
        {
            return this.IsInterfaceMember(node);
        }

        public bool IsInterfaceMember(SyntaxNode node)
        {
            // Only the member's own parent is checked, so a member of a class nested in an
            // interface is not an interface member.
            return IsMember(node) && node.Parent is InterfaceDeclarationSyntax;
        }

        public bool IsInheritor(SyntaxNode node)
        {
            // Any class, struct or interface with a base list counts. Enums are
            // BaseTypeDeclarationSyntax but not TypeDeclarationSyntax, so they never do.
            var type = node as TypeDeclarationSyntax;
            return type != null && type.BaseList != null;
        }

        public bool IsSimpleName(SyntaxNode node)
        {
            return node is SimpleNameSyntax;
        }

        public bool IsMemberAccess(SyntaxNode node)
        {
            return node is MemberAccessExpressionSyntax;
        }

        /// <summary>Any use except the target of a simple assignment.</summary>
        public bool IsReadAccessedNode(SyntaxNode node)
        {
            // Only the left side of a simple assignment is not a read. For example, in x += 1 the
            // x counts as read, while in x = 1 it does not.
            var expression = Outermost(node);
            var assignment = expression.Parent as AssignmentExpressionSyntax;
            return !(assignment != null && assignment.IsKind(SyntaxKind.SimpleAssignmentExpression) && assignment.Left == expression);
        }

        /// <summary>An assignment target, an operand of ++ or --, or a ref or out argument.</summary>
        public bool IsWriteAccessedNode(SyntaxNode node)
        {
            var expression = Outermost(node);
            var parent = expression.Parent;
            var assignment = parent as AssignmentExpressionSyntax;
            if (assignment != null)
            {
                // The left side of any assignment kind, simple or compound, is a write; the right
                // side is not.
                return assignment.Left == expression;
            }

            // PostfixUnaryExpressionSyntax covers x++ and x--; the prefix forms are matched by
            // kind.
            if (parent is PostfixUnaryExpressionSyntax || parent.IsKind(SyntaxKind.PreIncrementExpression) || parent.IsKind(SyntaxKind.PreDecrementExpression))
            {
                return true;
            }

            var argument = parent as ArgumentSyntax;
            // A ref or out argument is a write; an argument passed by value or with in is not.
            return argument != null && (argument.RefOrOutKeyword.IsKind(SyntaxKind.RefKeyword) || argument.RefOrOutKeyword.IsKind(SyntaxKind.OutKeyword));
        }

        private static SyntaxNode Outermost(SyntaxNode node)
        {
            // Climbs while the node is the Name part of a member access. From c in a.b.c it
            // returns the whole a.b.c, while from a it stays at a, since a is the left side.
            while (node.Parent is MemberAccessExpressionSyntax && ((MemberAccessExpressionSyntax)node.Parent).Name == node)
            {
                node = node.Parent;
            }

            return node;
        }

        private static bool IsMember(SyntaxNode node)
        {
            // A field-like event is represented by its VariableDeclaratorSyntax, whose grandparent
            // is the EventFieldDeclarationSyntax. Plain fields, constructors and operators are not
            // members here.
            return node is MethodDeclarationSyntax || node is PropertyDeclarationSyntax || node is EventDeclarationSyntax
                || node is IndexerDeclarationSyntax || (node is VariableDeclaratorSyntax && node.Parent != null && node.Parent.Parent is EventFieldDeclarationSyntax);
        }

        private static bool HasModifier(SyntaxNode node, SyntaxKind kind)
        {
            if (node is VariableDeclaratorSyntax)
            {
                // Goes from the declarator to the variable declaration and then to the field
                // declaration, which holds the modifiers.
                node = node.Parent.Parent;
            }

            return RoslynExtensions.GetModifiers(node).Any(kind);
        }

        private static ExplicitInterfaceSpecifierSyntax ExplicitInterfaceSpecifier(SyntaxNode node)
        {
            var method = node as MethodDeclarationSyntax;
            if (method != null)
            {
                return method.ExplicitInterfaceSpecifier;
            }

            // BasePropertyDeclarationSyntax covers properties, indexers and events with accessors.
            // Any other node gives null.
            var property = node as BasePropertyDeclarationSyntax;
            return property != null ? property.ExplicitInterfaceSpecifier : null;
        }
    }

    /// <summary>Symbol helpers of the language front end.</summary>
    public static class ISymbolExtension
    {
        public static string FullyQualifiedNameString(this ISymbol symbol)
        {
            // The error-message format qualifies the name with namespaces and containing types.
            return symbol.ToDisplayString(SymbolDisplayFormat.CSharpErrorMessageFormat);
        }

        public static string MinimallyQualifiedNameString(this ISymbol symbol)
        {
            return symbol.ToDisplayString(SymbolDisplayFormat.MinimallyQualifiedFormat);
        }

        /// <summary>The span of the symbol's declaration in that file; <see cref="CodeSpan.None"/> when it is declared elsewhere.</summary>
        public static CodeSpan GetCodeSpanInFilePath(this ISymbol symbol, FilePath filePath)
        {
            // Paths are compared through FilePath, so a partial type declared in several files
            // gives its span in the file asked for.
            var location = symbol.Locations.FirstOrDefault(l => l.IsInSource && new FilePath(l.SourceTree.FilePath) == filePath);
            return location == null ? CodeSpan.None : location.ToCodeSpan();
        }

        public static bool IsOverridable(this ISymbol symbol)
        {
            // Interface members are excluded even when abstract, and so are sealed overrides.
            return (symbol.IsVirtual || symbol.IsAbstract || symbol.IsOverride) && !symbol.IsSealed && symbol.ContainingType != null && symbol.ContainingType.TypeKind != TypeKind.Interface;
        }

        public static bool IsImplementable(this ISymbol symbol)
        {
            // Any member of an interface counts except nested types.
            return symbol.ContainingType != null && symbol.ContainingType.TypeKind == TypeKind.Interface && symbol.Kind != SymbolKind.NamedType;
        }

        /// <summary>The name with the parameter types, for example "M(int, string)".</summary>
        public static string DisplayName(this IMethodSymbol method)
        {
            // Parameter types use the minimally qualified format; ref modifiers and parameter
            // names are left out.
            return method.Name + "(" + string.Join(", ", method.Parameters.Select(p => p.Type.ToDisplayString(SymbolDisplayFormat.MinimallyQualifiedFormat))) + ")";
        }

        public static string FullyQualifiedNameStringWithoutSignature(this IMethodSymbol method)
        {
            // The containing type uses the default display format, which includes its namespace
            // (N.C.M). No parameter list is added.
            return method.ContainingType == null ? method.Name : method.ContainingType.ToDisplayString() + "." + method.Name;
        }

        /// <summary>The declared method of a reduced or constructed one.</summary>
        public static IMethodSymbol GetOriginalSymbol(this IMethodSymbol method)
        {
            // ReducedFrom is set for an extension method called as an instance method. It is
            // unwrapped first so the static declaration is returned, then taken to its generic
            // definition.
            if (method.ReducedFrom != null)
            {
                method = method.ReducedFrom;
            }

            return method.OriginalDefinition;
        }

        public static bool IsOverloaded(this IMethodSymbol method)
        {
            // Only methods of the same name in the containing type are counted; overloads in base
            // types are not, so a type with just one such method gives false.
            return method.ContainingType != null && method.ContainingType.GetMembers(method.Name).OfType<IMethodSymbol>().Count() > 1;
        }
    }

    /// <summary>
    /// Position, location and modifier helpers shared by the front end.
    /// </summary>
    public static class RoslynExtensions
    {
        /// <summary>The token at the position, else the one ending there, that satisfies the predicate; the default token otherwise.</summary>
        public static SyntaxToken GetTouchingToken(this Microsoft.CodeAnalysis.SyntaxTree syntaxTree, int position, Func<SyntaxToken, bool> predicate, CancellationToken cancellationToken = default(CancellationToken), bool findInsideTrivia = false)
        {
            var root = syntaxTree.GetRoot(cancellationToken);
            // The position may equal the end of the tree, as with a caret after the last
            // character; anything outside that range gives the default token.
            if (position < 0 || position > root.FullSpan.End)
            {
                return default(SyntaxToken);
            }

            // FindToken needs a position inside the full span, so the end position is clamped to
            // End - 1. In a 10-character file, position 10 looks at 9; in an empty file both
            // bounds are 0.
            var token = root.FindToken(Math.Min(position, Math.Max(0, root.FullSpan.End - 1)), findInsideTrivia);
            if (token.Span.Contains(position) && predicate(token))
            {
                return token;
            }

            // For a caret right after a token, say at 3 after "abc" spanning 0 to 3,
            // Span.Contains(3) is false, so the token ending at the position is tried next.
            if (position > 0)
            {
                var previous = root.FindToken(position - 1, findInsideTrivia);
                if (previous.Span.End == position && predicate(previous))
                {
                    return previous;
                }
            }

            return default(SyntaxToken);
        }

        public static CodeSpan ToCodeSpan(this Location location)
        {
            // GetLineSpan gives zero-based lines and characters, copied unchanged; #line mappings
            // are not applied.
            var span = location.GetLineSpan();
            return new CodeSpan(span.StartLinePosition.Line, span.StartLinePosition.Character, span.EndLinePosition.Line, span.EndLinePosition.Character);
        }

        /// <summary>The innermost node that spans the location.</summary>
        public static SyntaxNode GetNode(this Location location)
        {
            // When nested nodes share a span, as an argument and the identifier inside it do, the
            // innermost node is chosen. A location with no tree, such as one in metadata, gives
            // null.
            return location.SourceTree == null ? null : location.SourceTree.GetRoot().FindNode(location.SourceSpan, getInnermostNodeForTie: true);
        }

        public static FilePath GetFilePath(this Document document)
        {
            // Uses the same name fallback as RoslynService.GetDocument, so paths built here
            // compare equal to those.
            return new FilePath(document.FilePath ?? document.Name);
        }

        internal static SyntaxTokenList GetModifiers(SyntaxNode node)
        {
            // BaseMethodDeclarationSyntax covers methods, constructors, destructors and operators.
            var method = node as BaseMethodDeclarationSyntax;
            if (method != null)
            {
                return method.Modifiers;
            }

            var property = node as BasePropertyDeclarationSyntax;
            if (property != null)
            {
                return property.Modifiers;
            }

            var field = node as BaseFieldDeclarationSyntax;
            if (field != null)
            {
                return field.Modifiers;
            }

            var type = node as BaseTypeDeclarationSyntax;
            if (type != null)
            {
                return type.Modifiers;
            }

            var delegateDeclaration = node as DelegateDeclarationSyntax;
            // Any node type not handled above gives an empty default list, so HasModifier is then
            // false.
            return delegateDeclaration != null ? delegateDeclaration.Modifiers : default(SyntaxTokenList);
        }

        public static bool IsRoslynType(this Entity entity)
        {
            // Tells entities built by this front end apart from other implementations of Entity.
            return entity is RoslynClassType;
        }

        public static bool IsRoslynMember(this Entity entity)
        {
            return entity is RoslynMemberBase;
        }
    }
}
