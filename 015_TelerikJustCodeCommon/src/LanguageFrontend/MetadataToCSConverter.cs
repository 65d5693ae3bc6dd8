/*
 * Renders one type from a compiled assembly as bodiless C# source. GetSignatureFileContent builds
 * a throwaway compilation that references the core library and the given assembly, finds the type
 * by its metadata name, and writes a comment with the assembly identity, a namespace block when
 * needed, and the type through WriteType. WriteType recurses into nested types and writes each
 * member that IsShown lets through, using one shared display format. The static cache path set by
 * SetCachePath is shared across the process and read on every call; when it is set, each result is
 * also saved there.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;

namespace Telerik.JustCode.LanguageFrontend.Dotnet.Pereader
{
    /// <summary>
    /// Writes the C# declarations of a type of a compiled assembly: its signature and the
    /// signatures of its accessible members, without bodies.
    /// </summary>
    public class MetadataToCSConverter
    {
        /// <summary>
        /// The class has no instance state, so the single instance only gives callers a handle.
        /// </summary>
        private static readonly MetadataToCSConverter instance = new MetadataToCSConverter();
        private static string cachePath;

        /// <summary>
        /// Member types are qualified by containing types only, not namespaces. The output shows
        /// accessibility, modifiers, parameter names, default values, params/ref/out and the
        /// extension "this". Properties get their { get; set; } descriptor, special types appear as
        /// keywords (int, not Int32), and identifiers that are keywords are escaped with @.
        /// </summary>
        private static readonly SymbolDisplayFormat MemberFormat = new SymbolDisplayFormat(
            typeQualificationStyle: SymbolDisplayTypeQualificationStyle.NameAndContainingTypes,
            genericsOptions: SymbolDisplayGenericsOptions.IncludeTypeParameters,
            memberOptions: SymbolDisplayMemberOptions.IncludeType | SymbolDisplayMemberOptions.IncludeParameters | SymbolDisplayMemberOptions.IncludeAccessibility | SymbolDisplayMemberOptions.IncludeModifiers | SymbolDisplayMemberOptions.IncludeRef,
            parameterOptions: SymbolDisplayParameterOptions.IncludeType | SymbolDisplayParameterOptions.IncludeName | SymbolDisplayParameterOptions.IncludeParamsRefOut | SymbolDisplayParameterOptions.IncludeDefaultValue | SymbolDisplayParameterOptions.IncludeExtensionThis,
            propertyStyle: SymbolDisplayPropertyStyle.ShowReadWriteDescriptor,
            miscellaneousOptions: SymbolDisplayMiscellaneousOptions.UseSpecialTypes | SymbolDisplayMiscellaneousOptions.EscapeKeywordIdentifiers);

        private MetadataToCSConverter()
        {
        }

        public static MetadataToCSConverter GetInstance()
        {
            return instance;
        }

        /// <summary>The folder the written declarations are kept in; none keeps nothing.</summary>
        public static void SetCachePath(string path)
        {
            cachePath = path;
        }

        public string GetSignatureFileContent(string dllPath, string typeName)
        {
            // The core library is always referenced, so core types in member signatures resolve.
            var references = new List<MetadataReference> { MetadataReference.CreateFromFile(typeof(object).Assembly.Location) };
            // When dllPath is the core library itself (full paths compared case-insensitively), it
            // is not added a second time.
            if (!string.Equals(Path.GetFullPath(dllPath), Path.GetFullPath(typeof(object).Assembly.Location), StringComparison.OrdinalIgnoreCase))
            {
                references.Add(MetadataReference.CreateFromFile(dllPath));
            }

            var compilation = CSharpCompilation.Create("MetadataView", references: references);
            // Last() takes the assembly of the last reference: the given DLL, or the core library
            // when the two paths were the same.
            var assembly = references.Select(r => compilation.GetAssemblyOrModuleSymbol(r)).OfType<IAssemblySymbol>().Last();
            // This needs a metadata name, so nested types use '+' and generics a backtick, e.g.
            // "System.Collections.Generic.List`1".
            var type = assembly.GetTypeByMetadataName(typeName);
            if (type == null)
            {
                throw new ArgumentException(string.Format("Type '{0}' is not found in '{1}'.", typeName, dllPath), "typeName");
            }

            var text = new StringBuilder();
            text.AppendLine("// " + assembly.Identity.GetDisplayName());
            // A type in the global namespace is written at depth 0 with no namespace block.
            bool inNamespace = !type.ContainingNamespace.IsGlobalNamespace;
            if (inNamespace)
            {
                text.AppendLine("namespace " + type.ContainingNamespace.ToDisplayString());
                text.AppendLine("{");
            }

            WriteType(text, type, inNamespace ? 1 : 0);
            if (inNamespace)
            {
                text.AppendLine("}");
            }

            var content = text.ToString();
            // The cache file is named after typeName, e.g. "System.Collections.Generic.List`1.cs".
            // The folder is created when missing, and an existing file is overwritten.
            if (!string.IsNullOrEmpty(cachePath))
            {
                Directory.CreateDirectory(cachePath);
                File.WriteAllText(Path.Combine(cachePath, typeName + ".cs"), content);
            }

            return content;
        }

        private static void WriteType(StringBuilder text, INamedTypeSymbol type, int depth)
        {
            // Four spaces per depth level.
            var indent = new string(' ', depth * 4);
            text.Append(indent).Append(Accessibility(type.DeclaredAccessibility)).Append(' ');
            // Only classes get a modifier, and this chain writes at most one of static, abstract
            // and sealed, checked in that order.
            if (type.TypeKind == TypeKind.Class && type.IsStatic)
            {
                text.Append("static ");
            }
            else if (type.TypeKind == TypeKind.Class && type.IsAbstract)
            {
                text.Append("abstract ");
            }
            else if (type.TypeKind == TypeKind.Class && type.IsSealed)
            {
                text.Append("sealed ");
            }

            // The name comes out minimally qualified with type parameters, e.g. "List<T>".
            text.Append(Keyword(type.TypeKind)).Append(' ').Append(type.ToDisplayString(SymbolDisplayFormat.MinimallyQualifiedFormat));
            var bases = new List<string>();
            // Only a class lists a base type, and an Object base is left out. Bases are shown
            // fully qualified in the default format.
            if (type.TypeKind == TypeKind.Class && type.BaseType != null && type.BaseType.SpecialType != SpecialType.System_Object)
            {
                bases.Add(type.BaseType.ToDisplayString());
            }

            // For an interface these are its base interfaces; enums list none.
            if (type.TypeKind != TypeKind.Enum)
            {
                bases.AddRange(type.Interfaces.Select(i => i.ToDisplayString()));
            }

            if (bases.Count > 0)
            {
                text.Append(" : ").Append(string.Join(", ", bases));
            }

            text.AppendLine();
            text.Append(indent).AppendLine("{");
            // Members come in GetMembers order. Nested types go through IsShown too and are
            // written one level deeper.
            foreach (var member in type.GetMembers().Where(IsShown))
            {
                var nested = member as INamedTypeSymbol;
                if (nested != null)
                {
                    WriteType(text, nested, depth + 1);
                    continue;
                }

                text.Append(indent).Append("    ");
                if (type.TypeKind == TypeKind.Enum)
                {
                    // Enum members are written as bare names, each followed by a comma, which C#
                    // allows after the last one too.
                    text.Append(member.Name).AppendLine(",");
                    continue;
                }

                var declaration = member.ToDisplayString(MemberFormat);
                var property = member as IPropertySymbol;
                // Properties and events get no semicolon; properties already end with their
                // accessor descriptor. Methods, fields, constructors and operators end with ";".
                text.Append(declaration).AppendLine(property != null || member is IEventSymbol ? string.Empty : ";");
            }

            text.Append(indent).AppendLine("}");
        }

        /// <summary>
        /// Hides compiler-generated, private and internal members. Among methods only ordinary
        /// ones, constructors, user operators and conversions pass, so property and event
        /// accessors, static constructors and destructors are left out.
        /// </summary>
        private static bool IsShown(ISymbol member)
        {
            if (member.IsImplicitlyDeclared || member.DeclaredAccessibility == Microsoft.CodeAnalysis.Accessibility.Private || member.DeclaredAccessibility == Microsoft.CodeAnalysis.Accessibility.Internal)
            {
                return false;
            }

            var method = member as IMethodSymbol;
            return method == null || method.MethodKind == MethodKind.Ordinary || method.MethodKind == MethodKind.Constructor || method.MethodKind == MethodKind.UserDefinedOperator || method.MethodKind == MethodKind.Conversion;
        }

        private static string Accessibility(Microsoft.CodeAnalysis.Accessibility accessibility)
        {
            // Any value not matched here, including NotApplicable, is written as "internal".
            switch (accessibility)
            {
                case Microsoft.CodeAnalysis.Accessibility.Public:
                    return "public";
                case Microsoft.CodeAnalysis.Accessibility.Protected:
                    return "protected";
                case Microsoft.CodeAnalysis.Accessibility.ProtectedOrInternal:
                    return "protected internal";
                default:
                    return "internal";
            }
        }

        private static string Keyword(TypeKind kind)
        {
            // Class, and any kind not listed here, is written as "class".
            switch (kind)
            {
                case TypeKind.Interface:
                    return "interface";
                case TypeKind.Struct:
                    return "struct";
                case TypeKind.Enum:
                    return "enum";
                case TypeKind.Delegate:
                    return "delegate";
                default:
                    return "class";
            }
        }
    }
}
