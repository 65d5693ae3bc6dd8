/*
 * Maps Roslyn symbols and reference locations onto the editor's source-entity model: names,
 * accessibility flags, entity kinds, parameter lists, containers and read/write classification.
 * SourceEntityFactory builds entities and calls into here. In turn,
 * SetLineContentSourceEntityEnclosingEntitiesProperties calls back into the factory to create the
 * member and type entities around a reference. Several helpers first swap a method for the result
 * of GetOriginalSymbol, so names, kinds and spans come from that symbol rather than from the
 * method as referenced.
 */
using Telerik.JustCode.CommonLanguageModel;
using Telerik.JustCode.CommonLanguageModel.Abstraction;
using Telerik.JustCode.CommonLanguageModel.Data;
using Telerik.JustCode.LanguageFrontend.Roslyn;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Immutable;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.FindSymbols;
using ISymbolExtension = Telerik.JustCode.LanguageFrontend.Roslyn.ISymbolExtension;

namespace Telerik.JustCode.CodeNavigations.Roslyn
{
    internal static class RoslynSourceEntityHelper
    {
        /// <summary>
        /// Finds the innermost member or type declaration around the reference, falling back to the
        /// semantic model's enclosing symbol at the reference start. The file path is recorded
        /// before any entity is built, because each created entity reuses that path.
        /// </summary>
        public static void SetLineContentSourceEntityEnclosingEntitiesProperties(ReferenceLocation location, LineContentSourceEntity lineContentSourceEntity)
        {
            // Waits synchronously for the semantic model, so the calling thread is held until
            // Roslyn finishes binding the document.
            var model = location.Document.GetSemanticModelAsync().Result;
            var symbol = model.InnerMostMemberOrTypeDeclarationSymbol(location.Location)
                        ?? model.GetEnclosingSymbol(location.Location.SourceSpan.Start);

            lineContentSourceEntity.Filepath = location.Document.GetFilePath();
            // For a member, both the member and its containing type get entities; other symbols map
            // to Empty, and a type gets only the type entity.
            if (symbol.MemberSourceEntityKind() != SourceEntityKind.Empty)
            {
                lineContentSourceEntity.MemberEntity = SourceEntityFactory.CreateSourceEntity(symbol, lineContentSourceEntity.Filepath);
                lineContentSourceEntity.ClassTypeEntity = SourceEntityFactory.CreateSourceEntity(symbol.ContainingType, lineContentSourceEntity.Filepath);
                // The line entity also receives the member's container kind and name, the same
                // values the member entity got when it was created.
                symbol.SetSourceEntityContainer(lineContentSourceEntity);
            }
            else if (symbol.Kind == SymbolKind.NamedType)
            {
                lineContentSourceEntity.ClassTypeEntity = SourceEntityFactory.CreateSourceEntity(symbol, lineContentSourceEntity.Filepath);
            }
        }

        /// <summary>
        /// For methods the span comes from GetOriginalSymbol's result rather than from the method
        /// itself, and it is looked up within the given file.
        /// </summary>
        public static CodeSpan IdentifierCodeSpan(this ISymbol symbol, FilePath filePath)
        {
            if (symbol.Kind == SymbolKind.Method)
            {
                symbol = ((IMethodSymbol)symbol).GetOriginalSymbol();
            }
            return symbol.GetCodeSpanInFilePath(filePath);
        }

        /// <summary>
        /// Fills every classification property of a freshly built entity; the four steps write
        /// separate properties, so their order does not change the result.
        /// </summary>
        public static void SetSourceEntityProperties(this Microsoft.CodeAnalysis.ISymbol symbol, SourceEntity entity)
        {
            symbol.SetAccessibilityModifiers(entity);
            symbol.SetSourceEntityKind(entity);
            symbol.SetSourceEntityParameters(entity);
            symbol.SetSourceEntityContainer(entity);
        }

        /// <summary>
        /// Types and namespaces get a fully or minimally qualified name, and methods get a name
        /// whose form depends on overloading. Every other symbol returns its plain Name whatever
        /// the flag, so a field gives just its identifier.
        /// </summary>
        public static string GetSourceEntityName(this Microsoft.CodeAnalysis.ISymbol symbol, bool fullyQualifiedName)
        {
            if (symbol.Kind == SymbolKind.Method)
            {
                symbol = ((IMethodSymbol)symbol).GetOriginalSymbol();
            }
            switch (symbol.Kind)
            {
                case SymbolKind.NamedType:
                case SymbolKind.Namespace:
                    return fullyQualifiedName ? symbol.FullyQualifiedNameString() : symbol.MinimallyQualifiedNameString();
                case SymbolKind.Method:
                    return ((IMethodSymbol)symbol).GetNameString(fullyQualifiedName);
                default:
                    return symbol.Name;
            }
        }

        /// <summary>
        /// Both checks run independently, so a node the syntax service reports as both read and
        /// written ends up as Read | Write; a location without a syntax node stays NotSpecified.
        /// </summary>
        public static LineContentAccessType GetLineContentAccessType(this IRoslynService roslynService, ReferenceLocation referenceLocation)
        {
            var node = referenceLocation.Location.GetNode();
            LineContentAccessType lineContentAccessType = LineContentAccessType.NotSpecified;

            if (node != null)
            {
                // The syntax service is chosen by the node's language, so each language supplies
                // its own read/write rules.
                var syntaxService = roslynService.GetService<IRoslynSyntaxService>(node.Language);
                if (syntaxService.IsReadAccessedNode(node))
                {
                    lineContentAccessType |= LineContentAccessType.Read;
                }
                if (syntaxService.IsWriteAccessedNode(node))
                {
                    lineContentAccessType |= LineContentAccessType.Write;
                }
            } 

            return lineContentAccessType;
        }

        /// <summary>
        /// Only the five listed accessibilities set flags, with ProtectedAndInternal setting two of
        /// them; any other value leaves all four flags untouched.
        /// </summary>
        private static void SetAccessibilityModifiers(this Microsoft.CodeAnalysis.ISymbol symbol, SourceEntity sourceEntity)
        {
            switch (symbol.DeclaredAccessibility)
            {
                case Accessibility.Private:
                    sourceEntity.IsPrivate = true;
                    break;
                case Accessibility.Public:
                    sourceEntity.IsPublic = true;
                    break;
                case Accessibility.Internal:
                    sourceEntity.IsInternal = true;
                    break;
                case Accessibility.Protected:
                    sourceEntity.IsProtected = true;
                    break;
                case Accessibility.ProtectedAndInternal:
                    sourceEntity.IsInternal = true;
                    sourceEntity.IsProtected = true;
                    break;
            }
        }

        /// <summary>
        /// Methods are classified from their original symbol, which splits constructors from
        /// ordinary methods, and named types are classified by their type kind. Symbol kinds not
        /// listed leave Kind as it was.
        /// </summary>
        private static void SetSourceEntityKind(this Microsoft.CodeAnalysis.ISymbol symbol, SourceEntity sourceEntity)
        {
            if (symbol.Kind == SymbolKind.Method)
            {
                symbol = ((IMethodSymbol)symbol).GetOriginalSymbol();
            }

            switch (symbol.Kind)
            {
                case SymbolKind.Method:
                    sourceEntity.Kind = ((IMethodSymbol)symbol).GetSourceEntityKind();
                    break;
                case SymbolKind.Property:
                    sourceEntity.Kind = SourceEntityKind.Property;
                    break;
                case SymbolKind.NamedType:
                    sourceEntity.Kind = ((INamedTypeSymbol)symbol).GetSourceEntityKind();
                    break;
                case SymbolKind.Namespace:
                    sourceEntity.Kind = SourceEntityKind.Namespace;
                    break;
                case SymbolKind.Parameter:
                    sourceEntity.Kind = SourceEntityKind.Parameter;
                    break;
                case SymbolKind.Field:
                    sourceEntity.Kind = SourceEntityKind.Field;
                    break;
                case SymbolKind.Event:
                    sourceEntity.Kind = SourceEntityKind.Event;
                    break;
                case SymbolKind.Local:
                    sourceEntity.Kind = SourceEntityKind.Variable;
                    break;
                case SymbolKind.Label:
                    sourceEntity.Kind = SourceEntityKind.Label;
                    break;
                case SymbolKind.Alias:
                    sourceEntity.Kind = SourceEntityKind.Alias;
                    break;
            }
        }
        
        private static void SetSourceEntityParameters(this Microsoft.CodeAnalysis.ISymbol symbol, SourceEntity sourceEntity)
        {
            sourceEntity.Parameters = symbol.GetParametersEntities().ToList();
        }

        /// <summary>
        /// A named type always gets the Namespace container kind, yet a nested type's ContainerName
        /// is its outer type's full name. A namespace gets only a name, with ContainerKind
        /// untouched. Any other symbol takes both kind and name from its containing type, and a
        /// symbol without one gets nothing.
        /// </summary>
        private static void SetSourceEntityContainer(this Microsoft.CodeAnalysis.ISymbol symbol, SourceEntity sourceEntity)
        {
            if (symbol.Kind == SymbolKind.NamedType)
            {
                sourceEntity.ContainerKind = SourceEntityKind.Namespace;
                sourceEntity.ContainerName = symbol.ContainingType != null
                    ? symbol.ContainingType.FullyQualifiedNameString()
                    : symbol.GetNamespaceNameString();
            }
            else if (symbol.Kind == SymbolKind.Namespace)
            {
                sourceEntity.ContainerName = symbol.GetNamespaceNameString();
            }
            else if (symbol.ContainingType != null)
            {
                sourceEntity.ContainerKind = symbol.ContainingType.GetSourceEntityKind();
                sourceEntity.ContainerName = symbol.ContainingType.FullyQualifiedNameString();
            }
        }

        /// <summary>
        /// Types in the global namespace report their assembly name instead.
        /// </summary>
        private static string GetNamespaceNameString(this Microsoft.CodeAnalysis.ISymbol symbol)
        {
            return symbol.ContainingNamespace.IsGlobalNamespace
                            ? symbol.ContainingAssembly.Name
                            : symbol.ContainingNamespace.FullyQualifiedNameString();
        }

        /// <summary>
        /// Overloaded methods keep their signature in the qualified form so that overloads stay
        /// distinct, while a method without overloads uses the qualified name without a signature;
        /// the short form is DisplayName either way.
        /// </summary>
        private static string GetNameString(this IMethodSymbol method, bool fullyQualifiedName)
        {
            if (method.IsOverloaded())
            {
                return fullyQualifiedName ? method.FullyQualifiedNameString() : method.DisplayName();
            }
            else
            {
                return fullyQualifiedName ? method.FullyQualifiedNameStringWithoutSignature() : method.DisplayName();
            }
        }

        private static SourceEntityKind GetSourceEntityKind(this IMethodSymbol method)
        {
            switch (method.MethodKind)
            {
                case MethodKind.Constructor:
                case MethodKind.StaticConstructor:
                    return SourceEntityKind.Constructor;
                default:
                    return SourceEntityKind.Method;
            }
        }

        /// <summary>
        /// Structs map to Class; delegates and any other type kind fall back to the generic Type
        /// kind.
        /// </summary>
        private static SourceEntityKind GetSourceEntityKind(this INamedTypeSymbol type)
        {
            switch (type.TypeKind)
            {
                case TypeKind.Interface:
                    return SourceEntityKind.Interface;
                case TypeKind.Class:
                case TypeKind.Struct:
                    return SourceEntityKind.Class;
                case TypeKind.Enum:
                    return SourceEntityKind.Enum;
                default:
                    return SourceEntityKind.Type;
            }
        }

        /// <summary>
        /// A property's parameters are its indexer parameters, so an ordinary property yields none,
        /// as does every symbol that is neither a method nor a property.
        /// </summary>
        private static IEnumerable<SourceEntityParameter> GetParametersEntities(this Microsoft.CodeAnalysis.ISymbol symbol)
        {
            if (symbol.Kind == SymbolKind.Method)
            {
                return ((IMethodSymbol)symbol).Parameters.GetParametersEntities();
            }
            else if (symbol.Kind == SymbolKind.Property)
            {
                return ((IPropertySymbol)symbol).Parameters.GetParametersEntities();
            }
            else
            {
                return Enumerable.Empty<SourceEntityParameter>();
            }
        }

        /// <summary>
        /// Lazily yields one entry per parameter. TypeName is the type's simple Name, so a
        /// List&lt;int&gt; parameter records List without its type arguments.
        /// </summary>
        private static IEnumerable<SourceEntityParameter> GetParametersEntities(this ImmutableArray<IParameterSymbol> parameters)
        {
            foreach (var parameter in parameters)
            {
                yield return new SourceEntityParameter()
                {
                    Name = parameter.Name,
                    TypeName = parameter.Type.Name
                };
            }
        }
    }
}
