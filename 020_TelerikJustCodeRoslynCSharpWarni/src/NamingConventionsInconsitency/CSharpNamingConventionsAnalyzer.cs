/*
 * Reports a warning for a C# declaration whose name fails the primary naming policy found for that
 * node, unless some other policy for the same node accepts it. Each declaration kind in
 * SyntaxKindsOfInterest reaches AnalyzeNodeCore, which gets the node's policies and its name and
 * location from CSharpNamingConventionsHelper and verifies the name against the primary policy. A
 * warning is raised only when that check fails and also yields a corrected name; the secondary
 * policies are then consulted through DoesNameMatchSecondaryPolicy as a last chance. The
 * descriptor Rule and the exported code marker group are built from the same id, description and
 * message constants.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Diagnostics;
using Microsoft.CodeAnalysis.Text;

using Telerik.JustCode.CommonLanguageModel;
using Telerik.JustCode.Common.Roslyn;
using Telerik.JustCode.CommonLanguageModel.Extensions;

namespace Telerik.JustCode.RoslynCSharpWarnings.NamingConventionsInconsitency
{
    [DiagnosticAnalyzer(LanguageNames.CSharp)]
    public class CSharpNamingConventionsAnalyzer : SyntaxNodeAnalyzerBase<SyntaxKind>
    {
        internal const string DiagnosticId = "JustCode_NamingConventions";
        internal const string Description = "Naming conventions inconsistency";
        internal const string MessageFormat = "Name '{0}' does not match the naming convention.";
        internal const string Category = "Naming";

        /// <summary>
        /// Built from the same constants as Rule, so the marker group and the Roslyn descriptor
        /// carry the same id and message text.
        /// </summary>
        private static readonly CodeMarkerGroup namingConventionsInconsistencyCodeMarkerGroup = CodeMarkerGroup.Define(
            LanguageNames.CSharp,
            DiagnosticId,
            CodeMarkerAppearance.Warning,
            Description,
            true,
            MessageFormat);

        /// <summary>
        /// Its Id is the one the naming code fix provider lists as fixable, so both sides stay
        /// matched through this field.
        /// </summary>
        internal static DiagnosticDescriptor Rule = new DiagnosticDescriptor(DiagnosticId, Description, MessageFormat, Category, DiagnosticSeverity.Warning, isEnabledByDefault: true);

        /// <summary>
        /// Exposed through MEF so the group can be picked up by composition.
        /// </summary>
        [Export]
        public static CodeMarkerGroup NamingConventionsInconsistencyCodeMarkerGroup
        {
            get
            {
                return namingConventionsInconsistencyCodeMarkerGroup;
            }
        }

        public override System.Collections.Immutable.ImmutableArray<DiagnosticDescriptor> SupportedDiagnostics
        {
            get
            {
                return System.Collections.Immutable.ImmutableArray.Create(Rule);
            }
        }

        protected override System.Collections.Immutable.ImmutableArray<SyntaxKind> SyntaxKindsOfInterest
        {
            get
            {
                // VariableDeclarator is visited once per declared name, so `int a, b;` produces
                // two nodes, each checked separately.
                return System.Collections.Immutable.ImmutableArray.Create(
                    SyntaxKind.ClassDeclaration, SyntaxKind.StructDeclaration, SyntaxKind.InterfaceDeclaration, SyntaxKind.EnumDeclaration, SyntaxKind.DelegateDeclaration,
                    SyntaxKind.NamespaceDeclaration, SyntaxKind.MethodDeclaration, SyntaxKind.PropertyDeclaration, SyntaxKind.EventDeclaration,
                    SyntaxKind.VariableDeclarator, SyntaxKind.EnumMemberDeclaration, SyntaxKind.Parameter);
            }
        }

        protected override void AnalyzeNodeCore(SyntaxNode node, SemanticModel semanticModel, Action<DiagnosticDescriptor, Location, string[]> addDiagnostic, CancellationToken cancellationToken)
        {
            List<NamingPolicy> namingPolicies = CSharpNamingConventionsHelper.NamingPolicies(node, semanticModel);
            // First throws InvalidOperationException when no policy is primary, so the helper must
            // return at least one; if several are primary, only the first is used.
            NamingPolicy primaryNamingPolicy = namingPolicies.First(n => n.IsPrimary);

            // When no primary policy applies to this node, nothing is reported.
            if (primaryNamingPolicy.Exists)
            {
                KeyValuePair<string, Location> nameAndLocationOfNode = CSharpNamingConventionsHelper.GetNameAndLocation(node);
                NamingRuleAnalysisResult primaryRuleAnalysisResult = CSharpNamingConventionsHelper.Verify(primaryNamingPolicy, nameAndLocationOfNode.Key);

                bool nameMatchesPrimaryRule = primaryRuleAnalysisResult.Matches;
                // A null or empty CorrectName means the check offers no replacement, and such a
                // name is never reported even when it fails the rule.
                bool nameHasFixPriamryRule = string.IsNullOrEmpty(primaryRuleAnalysisResult.CorrectName) ? false : true;

                if (!nameMatchesPrimaryRule && nameHasFixPriamryRule)
                {
                    // A name that fails the primary policy but satisfies any other policy of the
                    // node is accepted and not reported.
                    bool namesMachesSecondaryPolicy = DoesNameMatchSecondaryPolicy(namingPolicies, primaryNamingPolicy, nameAndLocationOfNode.Key);
                    if (!namesMachesSecondaryPolicy)
                    {
                        // The name is the single argument that fills '{0}' in MessageFormat.
                        addDiagnostic(Rule, nameAndLocationOfNode.Value, new[] { nameAndLocationOfNode.Key });
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when any policy other than the primary one accepts the name. Every other
        /// policy is verified; the loop does not stop at the first match. With an empty list, or
        /// one holding only the primary policy, the result is false and the caller reports the
        /// name.
        /// </summary>
        private bool DoesNameMatchSecondaryPolicy(List<NamingPolicy> namingPolicies, NamingPolicy primaryNamingPolicy, string name)
        {
            bool verifiesAgainstAnotherNamePolicy = false;
            NamingRuleAnalysisResult ruleAnalysisResult;
            foreach (var secondaryNamingPolicy in namingPolicies)
            {
                if (primaryNamingPolicy != secondaryNamingPolicy)
                {
                    ruleAnalysisResult = CSharpNamingConventionsHelper.Verify(secondaryNamingPolicy, name);
                    if (ruleAnalysisResult.Matches)
                    {
                        verifiesAgainstAnotherNamePolicy = true;
                    }
                }
            }

            return verifiesAgainstAnotherNamePolicy;
        }
    }
}
