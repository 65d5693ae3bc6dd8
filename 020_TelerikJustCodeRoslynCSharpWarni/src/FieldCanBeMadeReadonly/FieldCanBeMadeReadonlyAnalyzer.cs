/*
 * Flags C# field declarations that could take the readonly modifier and reports a warning over
 * each one. SyntaxKindsOfInterest names field declarations as the only kind to analyze, and
 * AnalyzeNodeCore leaves the decision to CSharpReadonlyFieldsHelper.CanBeMadeReadonly, passing the
 * semantic model and a lazily fetched IRoslynService. The diagnostic id links the Roslyn
 * descriptor, the exported code marker group and the code fix provider that matches on it.
 */
using System;
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Diagnostics;
using Telerik.JustCode.CommonLanguageModel;
using Telerik.JustCode.CommonLanguageModel.Abstraction;
using Telerik.JustCode.Common.Roslyn;
using Telerik.JustCode.Refactoring.Roslyn;

namespace Telerik.JustCode.RoslynCSharpWarnings.FieldCanBeMadeReadonly
{
    [DiagnosticAnalyzer(LanguageNames.CSharp)]
    internal class FieldCanBeMadeReadonlyAnalyzer : SyntaxNodeAnalyzerBase<SyntaxKind>
    {
        public const string DiagnosticId = "JustCode_FieldCanBeMadeReadonly";

        /// <summary>
        /// The same text serves as title and message format. It has no placeholders, so reports
        /// pass no arguments.
        /// </summary>
        private static readonly DiagnosticDescriptor Rule = new DiagnosticDescriptor(DiagnosticId, Message, Message,
            "Field",
            Microsoft.CodeAnalysis.DiagnosticSeverity.Warning, true);

		[Export]
        public static CodeMarkerGroup CodeMarkerGroup
        {
            get { return FieldCanBeMadeReadonlyAnalyzer.codeMarkerGroup; }
        }

        public override ImmutableArray<DiagnosticDescriptor> SupportedDiagnostics
        {
            get { return ImmutableArray.Create(FieldCanBeMadeReadonlyAnalyzer.Rule); }
        }

        protected override ImmutableArray<SyntaxKind> SyntaxKindsOfInterest
        {
            get { return ImmutableArray.Create(SyntaxKind.FieldDeclaration); }
        }

        private const string Message = "Field declaration can be made readonly";

        /// <summary>
        /// Cached per analyzer instance after the first successful lookup. If GetService returns
        /// null, the lookup runs again on every access.
        /// </summary>
        private IRoslynService roslynService;
        private IRoslynService RoslynService
        {
            get
            {
                if (this.roslynService == null)
                {
                    this.roslynService = JustCodeApplication.Instance.ServiceContainer.GetService<IRoslynService>();
                }

                return this.roslynService;
            }
        }

        /// <summary>
        /// This uses only constants, so its place after the Rule field does not affect the values
        /// it gets.
        /// </summary>
        private static readonly CodeMarkerGroup codeMarkerGroup = CodeMarkerGroup.Define(
            LanguageNames.CSharp,
            FieldCanBeMadeReadonlyAnalyzer.DiagnosticId,
            CodeMarkerAppearance.Warning,
            FieldCanBeMadeReadonlyAnalyzer.Message,
            true,
            FieldCanBeMadeReadonlyAnalyzer.Message);

        /// <summary>
        /// The node is cast without a check, so the base class must dispatch only field
        /// declarations here. The method runs synchronously, so an exception reaches the caller.
        /// </summary>
        protected override void AnalyzeNodeCore(SyntaxNode node, SemanticModel semanticModel,
            Action<DiagnosticDescriptor, Location, string[]> addDiagnostic, System.Threading.CancellationToken cancellationToken)
        {
            var nodeForFix = (FieldDeclarationSyntax)node;

            if (CSharpReadonlyFieldsHelper.CanBeMadeReadonly(nodeForFix, semanticModel, this.RoslynService, cancellationToken))
            {
                // The location covers the whole declaration, so a field statement that declares
                // several variables gets one warning.
                addDiagnostic(Rule, nodeForFix.GetLocation(), this.EmptyArray);
            }
        }
    }
}
