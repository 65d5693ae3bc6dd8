/*
 * Warns on arguments that are literals, are passed by position and, according to
 * CanBeNamedArgument, could be written as named arguments. The base class calls AnalyzeNodeCore
 * only for argument nodes. The same id and message also define a code marker group, which is
 * exposed through a MEF export.
 */
using System;
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Diagnostics;
using Telerik.JustCode.Common.Roslyn;
using Telerik.JustCode.CommonLanguageModel;

namespace Telerik.JustCode.RoslynCSharpWarnings.LiteralArgumentIsNotNamed
{
    [DiagnosticAnalyzer("C#")]
    internal class LiteralArgumentIsNotNamedAnalyzer : SyntaxNodeAnalyzerBase<SyntaxKind>
    {
        public const string LiteralArgumentIsNotNamedDiagnostic = "JustCode_LiteralArgumentIsNotNamedDiagnostic";

        /// <summary>
        /// The rule is a warning that is enabled by default, and it uses Message as both its title
        /// and its message format.
        /// </summary>
        public static readonly DiagnosticDescriptor Rule = new DiagnosticDescriptor(LiteralArgumentIsNotNamedDiagnostic, Message,
            Message, Category, DiagnosticSeverity.Warning, isEnabledByDefault: true);

        private const string Message = "The used literal argument is not named";
        private const string Category = "Arguments";

        /// <summary>
        /// This group mirrors the diagnostic's id and text, with warning appearance.
        /// </summary>
        private static readonly CodeMarkerGroup literalArgumentIsNotNamedCodeMarkerGroup =
            CodeMarkerGroup.Define("C#", LiteralArgumentIsNotNamedDiagnostic, CodeMarkerAppearance.Warning,
                Message, true, Message);

        [Export]
        public static CodeMarkerGroup LiteralAgumentIsNotNamedCodeMarkerGroup
        {
            get { return literalArgumentIsNotNamedCodeMarkerGroup; }
        }

        public override ImmutableArray<DiagnosticDescriptor> SupportedDiagnostics
        {
            get
            {
                return ImmutableArray.Create(Rule);
            }
        }

        protected override ImmutableArray<SyntaxKind> SyntaxKindsOfInterest
        {
            get { return ImmutableArray.Create(SyntaxKind.Argument); }
        }

        /// <summary>
        /// For example, `Foo(true)` is reported when the parameter can be named. `Foo(flag: true)`
        /// and `Foo(x)` are not reported.
        /// </summary>
        protected override void AnalyzeNodeCore(SyntaxNode node, SemanticModel semanticModel, Action<DiagnosticDescriptor, Location, string[]> addDiagnostic, System.Threading.CancellationToken cancellationToken)
        {
            var argumentSyntax = (ArgumentSyntax)node;
            if (argumentSyntax.Expression is LiteralExpressionSyntax && !argumentSyntax.IsNamedArgument() && argumentSyntax.CanBeNamedArgument(semanticModel))
            {
                // The message has no placeholders, so no format arguments are passed.
                addDiagnostic(Rule, argumentSyntax.GetLocation(), this.EmptyArray);
            }
        }
    }
}
