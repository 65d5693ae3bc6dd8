/*
 * Reports a warning when a non-partial class, struct or interface, or any delegate, has a name
 * that differs from its source file's name. AnalyzeNodeCore takes the syntax kinds listed in
 * SyntaxKindsOfInterest and passes each node to one of two analyze methods. Both methods call
 * TypeIdentifierMatchesFileName, then choose one of three descriptors depending on whether the
 * declaration is top level. Each descriptor has a code marker group with the same id, description
 * and message, exposed through exported static properties.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using System.Linq;
using System;
using System.IO;
using Microsoft.CodeAnalysis.Diagnostics;
using Telerik.JustCode.CommonLanguageModel;
using Telerik.JustCode.Common.Roslyn;
using Telerik.JustCode.Utils;
using System.Threading;

namespace Telerik.JustCode.RoslynCSharpWarnings.TypeFileNameMismatch
{
    [DiagnosticAnalyzer("C#")]
    internal class TypeFileNameMismatchAnalyzer : SyntaxNodeAnalyzerBase<SyntaxKind>
    {
        /// <summary>
        /// Each id, description and format triple below feeds both a DiagnosticDescriptor and a
        /// CodeMarkerGroup, so editing one constant changes both in step. The fix provider also
        /// switches on these ids.
        /// </summary>
        internal const string TypeFileNameMismatchDiagnosticId = "JustCode_CSharp_TypeFileNameMismatch";
        internal const string TypeFileNameMismatchDescription = "Types not matching file names";
        internal const string TypeFileNameMismatchMessageFormat = "Type name does not match file name.";

        internal const string InnerTypeFileNameMismatchDiagnosticId = "JustCode_CSharp_InnerTypeFileNameMismatch";
        internal const string InnerTypeFileNameMismatchDescription = "Inner types not matching file names";
        internal const string InnerTypeFileNameMismatchMessageFormat = "Inner type name does not match file name.";

        internal const string DelegateTypeFileNameMismatchDiagnosticId = "JustCode_CSharp_DelegateTypeFileNameMismatch";
        internal const string DelegateTypeFileNameMismatchDescription = "Delegates not matching file names";
        internal const string DelegateTypeFileNameMismatchMessageFormat = "Delegate type name does not match file name.";

        internal const string Category = "TypeFileNameMismatch";

        /// <summary>
        /// All three descriptors are warnings and enabled by default (final argument true).
        /// Top-level delegates are reported with this general rule rather than the delegate rule.
        /// </summary>
        internal readonly DiagnosticDescriptor TypeFileNameMismatchRule = new DiagnosticDescriptor(TypeFileNameMismatchDiagnosticId, TypeFileNameMismatchDescription, TypeFileNameMismatchMessageFormat, Category, DiagnosticSeverity.Warning, true);
        internal readonly DiagnosticDescriptor InnerTypeFileNameMismatchRule = new DiagnosticDescriptor(InnerTypeFileNameMismatchDiagnosticId, InnerTypeFileNameMismatchDescription, InnerTypeFileNameMismatchMessageFormat, Category, DiagnosticSeverity.Warning, true);
        internal readonly DiagnosticDescriptor DelegateTypeFileNameMismatchRule = new DiagnosticDescriptor(DelegateTypeFileNameMismatchDiagnosticId, DelegateTypeFileNameMismatchDescription, DelegateTypeFileNameMismatchMessageFormat, Category, DiagnosticSeverity.Warning, true);

        /// <summary>
        /// These groups are built once in static initialization, and the properties below return
        /// these same instances.
        /// </summary>
        private static readonly CodeMarkerGroup typeFileNameMismatchCodeMarkerGroup = CodeMarkerGroup.Define("C#", TypeFileNameMismatchDiagnosticId, CodeMarkerAppearance.Warning, TypeFileNameMismatchDescription, true, TypeFileNameMismatchMessageFormat);
        private static readonly CodeMarkerGroup innerTypeFileNameMismatchCodeMarkerGroup = CodeMarkerGroup.Define("C#", InnerTypeFileNameMismatchDiagnosticId, CodeMarkerAppearance.Warning, InnerTypeFileNameMismatchDescription, true, InnerTypeFileNameMismatchMessageFormat);
        private static readonly CodeMarkerGroup delegateTypeFileNameMismatchCodeMarkerGroup = CodeMarkerGroup.Define("C#", DelegateTypeFileNameMismatchDiagnosticId, CodeMarkerAppearance.Warning, DelegateTypeFileNameMismatchDescription, true, DelegateTypeFileNameMismatchMessageFormat);

        /// <summary>
        /// Exposes the group as a MEF export of type CodeMarkerGroup.
        /// </summary>
        [Export]
        public static CodeMarkerGroup TypeFileNameMismatchCodeMarkerGroup
        {
            get
            {
                return typeFileNameMismatchCodeMarkerGroup;
            }
        }
        [Export]
        public static CodeMarkerGroup InnerTypeFileNameMismatchCodeMarkerGroup
        {
            get
            {
                return innerTypeFileNameMismatchCodeMarkerGroup;
            }
        }
        [Export]
        public static CodeMarkerGroup DelegateTypeFileNameMismatchCodeMarkerGroup
        {
            get
            {
                return delegateTypeFileNameMismatchCodeMarkerGroup;
            }
        }

        public override ImmutableArray<DiagnosticDescriptor> SupportedDiagnostics
        {
            get
            {
                // Must include every descriptor passed to addDiagnostic, because Roslyn rejects
                // diagnostics whose id is not declared as supported.
                return ImmutableArray.Create(TypeFileNameMismatchRule, InnerTypeFileNameMismatchRule, DelegateTypeFileNameMismatchRule);
            }
        }

        protected override ImmutableArray<SyntaxKind> SyntaxKindsOfInterest
        {
            // Enum declarations are absent both from this list and from the switch in
            // AnalyzeNodeCore.
            get { return ImmutableArray.Create(SyntaxKind.ClassDeclaration, SyntaxKind.StructDeclaration, SyntaxKind.InterfaceDeclaration, SyntaxKind.DelegateDeclaration); }
        }

        protected override void AnalyzeNodeCore(SyntaxNode node, SemanticModel semanticModel, Action<DiagnosticDescriptor, Location, string[]> addDiagnostic, CancellationToken cancellationToken)
        {
            // Each case casts to the syntax type that its SyntaxKind guarantees. Any other kind
            // falls through without a diagnostic.
            switch (node.Kind())
            {
                case SyntaxKind.ClassDeclaration:
                case SyntaxKind.StructDeclaration:
                case SyntaxKind.InterfaceDeclaration:
                    AnalyzeTypeDeclaration((TypeDeclarationSyntax)node, addDiagnostic);
                    break;
                case SyntaxKind.DelegateDeclaration:
                    AnalyzeDelegateDeclaration((DelegateDeclarationSyntax)node, addDiagnostic);
                    break;
            }
        }

        private void AnalyzeDelegateDeclaration(DelegateDeclarationSyntax node, Action<DiagnosticDescriptor, Location, string[]> addDiagnostic)
        {
            // A matching delegate is accepted regardless of nesting. There is no partial check
            // here because delegates cannot be declared partial.
            if (TypeIdentifierMatchesFileName(node.Identifier))
            {
                return;
            }
            var isTopLevelType = node.IsTopLevelType();
            // Nested delegates are reported under the delegate id, and top-level ones under the
            // general type id.
            if (isTopLevelType)
            {
                addDiagnostic(TypeFileNameMismatchRule, node.Identifier.GetLocation(), EmptyArray);
            }
            else
            {
                addDiagnostic(DelegateTypeFileNameMismatchRule, node.Identifier.GetLocation(), EmptyArray);
            }
        }

        private void AnalyzeTypeDeclaration(TypeDeclarationSyntax node, Action<DiagnosticDescriptor, Location, string[]> addDiagnostic)
        {
            // Partial types are skipped before the name check, because their parts can span
            // several files whose names cannot all equal the type name.
            var isPartial = node.Modifiers.Any(SyntaxKind.PartialKeyword);
            if (isPartial)
            {
                return;
            }
            if (TypeIdentifierMatchesFileName(node.Identifier))
            {
                return;
            }
            // A nested class, struct or interface that mismatches gets the inner-type id. The
            // diagnostic is placed on the identifier token, which the fix provider relies on when
            // it looks up the token at the diagnostic's start.
            var isTopLevelType = node.IsTopLevelType();
            if (isTopLevelType)
            {
                addDiagnostic(TypeFileNameMismatchRule, node.Identifier.GetLocation(), EmptyArray);
            }
            else
            {
                addDiagnostic(InnerTypeFileNameMismatchRule, node.Identifier.GetLocation(), EmptyArray);
            }
        }

        /// <summary>
        /// Compares the identifier text ordinally, so case-sensitively, against the file name. Each
        /// name piece is first passed through SafeNameConverter.ToSafeName with '_' as its extra
        /// argument.
        /// </summary>
        private bool TypeIdentifierMatchesFileName(SyntaxToken identifier)
        {
            // Only the last extension is stripped, so Foo.Designer.cs becomes Foo.Designer.
            var fileName = Path.GetFileNameWithoutExtension(identifier.SyntaxTree.FilePath);
            if (fileName.Contains("."))
            {
                // When the name contains a dot, a match on any dot-separated part is enough. For
                // Foo.Designer.cs, the identifier is compared with the converted Foo and the
                // converted Designer, and equality with either counts as a match.
                var fileNameParts = fileName.Split('.').Select(g => SafeNameConverter.ToSafeName(g, new[] { '_' }));
                return fileNameParts.Any(f => string.Equals(identifier.Text, f, StringComparison.Ordinal));
            }
            // Without a dot, the whole converted file name must equal the identifier text exactly.
            var safeFileName = SafeNameConverter.ToSafeName(fileName, new[] { '_' });
            return string.Equals(identifier.Text, safeFileName, StringComparison.Ordinal);
        }
    }
}
