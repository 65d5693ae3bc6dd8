/*
 * Warns when a local variable declaration uses var or an explicit type against the user's C#
 * code-style choice for implicitly typed variables. For each local declaration statement, the
 * current setting is read and passed to ArrangeImplicitExplicitVariableDeclarationHelper. The
 * helper returns which kind of misuse applies and the type syntax to mark. Two descriptors are
 * reported, one per kind. The "arrange" id only defines the exported code marker group, whose
 * display-setting key this analyzer supplies as its primary key.
 */
using System;
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Diagnostics;
using Telerik.JustCode.CodeStyleSettings.CSharp;
using Telerik.JustCode.CodeStyleSettings.General;
using Telerik.JustCode.CommonLanguageModel;
using Telerik.JustCode.Common.Roslyn;
using Telerik.JustCode.Refactoring.Roslyn;

namespace Telerik.JustCode.RoslynCSharpWarnings.ImplicitExplicitVariableDeclarationMisused
{
    [DiagnosticAnalyzer(LanguageNames.CSharp)]
    internal class ImplicitExplicitVariableDeclarationMisusedAnalyzer : SyntaxNodeAnalyzerBase<SyntaxKind>
    {
        public const string ImplicitExplicitTypedVariableDeclarationMisused = "JustCode_ImplicitExplicitTypedVariableDeclarationMisused";
        public const string ImplicitVariableDeclarationMisusedDiagnosticId = "JustCode_ImplicitTypedVariableDeclarationMisused";
        public const string ImplicitVariableDeclarationMisusedDescription = "Not implicitly typed local variable";
        public const string ImplicitVariableDeclarationMisusedMessageFormat = "Not implicitly typed local variable";
        public const string ExplicitVariableDeclarationMisusedDiagnosticId = "JustCode_ExplicitTypedVariableDeclarationMisused";
        public const string ExplicitVariableDeclarationMisusedDescription = "Not explicitly typed local variable";
        public const string ExplicitVariableDeclarationMisusedMessageFormat = "Not explicitly typed local variable";
        /// <summary>
        /// This id is not among the supported diagnostics. It only names the code marker group
        /// defined below.
        /// </summary>
        public const string ArrangeVariableDeclarationTypeDiagnosticId = "JustCode_ArrangeVariableDeclarationTypeUsage";
        public const string ArrangeVariableDeclarationTypeDescription = "Arrange variable declaration type";
        public const string ArrangeVariableDeclarationTypeMessageFormat = "Arrange variable declaration type";
        private const string Category = "Variable";

        /// <summary>
        /// Description and message format hold the same text with no placeholders, which is why
        /// reports pass EmptyArray as arguments.
        /// </summary>
        internal static readonly DiagnosticDescriptor ImplicitVariableDeclarationMisused = new DiagnosticDescriptor(ImplicitVariableDeclarationMisusedDiagnosticId, ImplicitVariableDeclarationMisusedDescription, ImplicitVariableDeclarationMisusedMessageFormat, Category, Microsoft.CodeAnalysis.DiagnosticSeverity.Warning, true);
        internal static readonly DiagnosticDescriptor ExplicitVariableDeclarationMisused = new DiagnosticDescriptor(ExplicitVariableDeclarationMisusedDiagnosticId, ExplicitVariableDeclarationMisusedDescription, ExplicitVariableDeclarationMisusedMessageFormat, Category, Microsoft.CodeAnalysis.DiagnosticSeverity.Warning, true);

        private static readonly CodeMarkerGroup arrangeVariableDeclarationTypeUsage = CodeMarkerGroup.Define(LanguageNames.CSharp, ArrangeVariableDeclarationTypeDiagnosticId, CodeMarkerAppearance.Warning, ArrangeVariableDeclarationTypeDescription, true, ArrangeVariableDeclarationTypeMessageFormat);

        /// <summary>
        /// The key comes from the arrange group rather than from either descriptor, so one display
        /// setting stands for both warnings.
        /// </summary>
        protected override string PrimaryCodeMarkerDisplaySettingsKey
        {
            get { return ImplicitExplicitVariableDeclarationMisusedAnalyzer.ArrangeVariableDeclarationTypeUsage.DisplaySettingKey; }
        }

        [Export]
        public static CodeMarkerGroup ArrangeVariableDeclarationTypeUsage
        {
            get { return ImplicitExplicitVariableDeclarationMisusedAnalyzer.arrangeVariableDeclarationTypeUsage; }
        }

        /// <summary>
        /// This reads the settings service on every access, with no caching, so each analyzed
        /// declaration uses the setting current at that moment.
        /// </summary>
        public UseImplicitlyTypedVariableBehavior UseImplicitlyTypedVariable
        {
            get
            {
                var settings = JustCodeApplication.Instance.ServiceContainer.SettingsService.Get<CSharpCodeStyleSettings>();
                return settings.General.UseImplicitlyTypedVariable.Value;
            }
        }

        public override ImmutableArray<DiagnosticDescriptor> SupportedDiagnostics
        {
            get { return ImmutableArray.Create(ImplicitExplicitVariableDeclarationMisusedAnalyzer.ImplicitVariableDeclarationMisused, ImplicitExplicitVariableDeclarationMisusedAnalyzer.ExplicitVariableDeclarationMisused); }
        }

        protected override ImmutableArray<SyntaxKind> SyntaxKindsOfInterest
        {
            get { return ImmutableArray.Create(SyntaxKind.LocalDeclarationStatement); }
        }

        protected override void AnalyzeNodeCore(SyntaxNode node, SemanticModel semanticModel, Action<DiagnosticDescriptor, Location, string[]> addDiagnostic, System.Threading.CancellationToken cancellationToken)
        {
            // The cast relies on SyntaxKindsOfInterest listing only local declaration statements.
            var localDeclaration = (LocalDeclarationStatementSyntax)node;
            TypeSyntax misusedTypeSyntax;

            // The out type syntax is read only in the two reporting cases. There its location
            // becomes the warning span, so only the type part is marked, not the whole statement.
            var misusedKind = ArrangeImplicitExplicitVariableDeclarationHelper.TryGetMisusedVariableDeclarationTypeSyntax(localDeclaration, semanticModel, this.UseImplicitlyTypedVariable, out misusedTypeSyntax);
            // Any other kind the helper returns falls through without a report.
            switch (misusedKind)
            {
                // The helper's Explicitly result maps to the Explicit descriptor, and Implicitly
                // maps to the Implicit one.
                case MisusedDeclarationKind.Explicitly:
                    addDiagnostic(ImplicitExplicitVariableDeclarationMisusedAnalyzer.ExplicitVariableDeclarationMisused, misusedTypeSyntax.GetLocation(), EmptyArray);
                    break;
                case MisusedDeclarationKind.Implicitly:
                    addDiagnostic(ImplicitExplicitVariableDeclarationMisusedAnalyzer.ImplicitVariableDeclarationMisused, misusedTypeSyntax.GetLocation(), EmptyArray);
                    break;
            }
        }
    }
}
