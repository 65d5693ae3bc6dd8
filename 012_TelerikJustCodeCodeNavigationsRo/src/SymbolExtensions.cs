/*
 * Maps Roslyn symbols onto SourceEntityKind values and finds the innermost member or type declared
 * around a source location. Classes, structs and delegates all collapse to Class, and methods go
 * through a constructor check. The location lookup climbs from the node covering the span through
 * its parents and returns the first declared named type, method, field, property or event, or null
 * if none is found.
 */
using Microsoft.CodeAnalysis;
using Telerik.JustCode.CommonLanguageModel.Data;

namespace Telerik.JustCode.CodeNavigations.Roslyn
{
    static class SymbolExtensions
    {
        /// <summary>
        /// Type kinds not listed, such as arrays or type parameters, yield Unknown.
        /// </summary>
        public static SourceEntityKind TypeSourceEntityKind(this INamedTypeSymbol symbol)
        {
            switch (symbol.TypeKind)
            {
                case TypeKind.Interface:
                    return SourceEntityKind.Interface;
                case TypeKind.Class:
                case TypeKind.Struct:
                case TypeKind.Delegate:
                    return SourceEntityKind.Class;
                case TypeKind.Enum:
                    return SourceEntityKind.Enum;
                default:
                    return SourceEntityKind.Unknown;
            }
        }

        public static SourceEntityKind MemberSourceEntityKind(this ISymbol symbol)
        {
            switch (symbol.Kind)
            {
                case SymbolKind.Method:
                    return ((IMethodSymbol)symbol).GetMethodSourceEntityKind();
                case SymbolKind.Property:
                    return SourceEntityKind.Property;
                case SymbolKind.Field:
                    return SourceEntityKind.Field;
                case SymbolKind.Event:
                    return SourceEntityKind.Event;
                default:
                    // Any other kind, named types included, yields Empty rather than Unknown.
                    return SourceEntityKind.Empty;
            }
        }

        public static ISymbol InnerMostMemberOrTypeDeclarationSymbol(this SemanticModel semanticModel, Location location)
        {
            var root = location.SourceTree.GetRoot();

            // Climbing parents makes a span inside a method body resolve to that method before its
            // class. Parameters and locals also declare symbols, so IsMemberOrType skips them and
            // the climb continues.
            for (var node = root.FindNode(location.SourceSpan); node != null; node = node.Parent)
            {
                var symbol = semanticModel.GetDeclaredSymbol(node);

                if (symbol != null && symbol.IsMemberOrType())
                    return symbol;
            }

            return null;
        }

        private static SourceEntityKind GetMethodSourceEntityKind(this IMethodSymbol method)
        {
            // Static constructors have MethodKind.StaticConstructor, so they come out as Method.
            return method.MethodKind == MethodKind.Constructor ? SourceEntityKind.Constructor : SourceEntityKind.Method;
        }

        private static bool IsMemberOrType(this ISymbol symbol)
        {
            switch (symbol.Kind)
            {
                case SymbolKind.NamedType:
                case SymbolKind.Method:
                case SymbolKind.Field:
                case SymbolKind.Property:
                case SymbolKind.Event:
                    return true;
                default:
                    return false;
            }
        }
    }
}
