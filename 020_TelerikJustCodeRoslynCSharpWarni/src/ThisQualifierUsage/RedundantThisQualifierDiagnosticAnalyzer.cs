/*
 * Flags removable `this.` qualifiers in C# member accesses, and only when JustCode's C# code style
 * setting asks to remove all of them. Each SimpleMemberAccessExpression is passed to
 * AnalyzeNodeCore, which first makes sure a VsQualifyThisSettingController exists, then reads the
 * cached setting and asks CSharpArrangeThisQualifierHelper whether the qualifier is redundant. The
 * settings object is loaded lazily on first read and replaced whenever OnSettingsChanged runs.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Diagnostics;
using Telerik.JustCode.CodeStyleSettings.CSharp;
using Telerik.JustCode.CodeStyleSettings.General;
using Telerik.JustCode.Settings;
using Telerik.JustCode.Common.Roslyn;
using Telerik.JustCode.Refactoring.Roslyn;

namespace Telerik.JustCode.RoslynCSharpWarnings.ThisQualifierUsage
{
    [DiagnosticAnalyzer(LanguageNames.CSharp)]
    internal class RedundantThisQualifierDiagnosticAnalyzer : SyntaxNodeAnalyzerBase<SyntaxKind>
    {
        internal const string RedundantThisRuleQualifierId = "JustCode_RedundantThisQualifier";
        internal const string RedundantThisQualifierMessage = "This qualifier can be safely removed";
        /// <summary>
        /// Hidden severity with the "Unnecessary" tag lets the IDE mark the qualifier as removable
        /// without listing it as a warning; the Id is what RedundantThisQualifierCodeFixProvider
        /// declares as fixable.
        /// </summary>
        internal static DiagnosticDescriptor RedundantThisRule = new DiagnosticDescriptor(RedundantThisRuleQualifierId, RedundantThisQualifierMessage, RedundantThisQualifierMessage, "MemberAccess", DiagnosticSeverity.Hidden, isEnabledByDefault: true, customTags: "Unnecessary");

        /// <summary>
        /// Null until the setting is first read; OnSettingsChanged swaps in a fresh copy.
        /// </summary>
        private CSharpCodeStyleGeneralSettings generalSettings;

        private ArrangeThisQualifierBehavior ArrangeThisQualifierBehavior
        {
            get
            {
                if (generalSettings == null)
                {
                    generalSettings = SettingsService.Get<CSharpCodeStyleSettings>().General;
                }

                return generalSettings.ArrangeThisQualifier;
            }
        }

        /// <summary>
        /// Created once per analyzer instance, on the first analyzed node; its constructor
        /// subscribes to application start and stop events.
        /// </summary>
        private VsQualifyThisSettingController vsQualifyThisSettingController;

        public override System.Collections.Immutable.ImmutableArray<DiagnosticDescriptor> SupportedDiagnostics
        {
            get
            {
                return System.Collections.Immutable.ImmutableArray.Create(RedundantThisRule);
            }
        }

        protected override System.Collections.Immutable.ImmutableArray<SyntaxKind> SyntaxKindsOfInterest
        {
            get { return System.Collections.Immutable.ImmutableArray.Create(SyntaxKind.SimpleMemberAccessExpression); }
        }

        protected override void OnSettingsChanged()
        {
            base.OnSettingsChanged();
            // Reloads eagerly so later reads of ArrangeThisQualifierBehavior see the new value
            // rather than the stale cached object.
            generalSettings = SettingsService.Get<CSharpCodeStyleSettings>().General;
        }

        protected override void AnalyzeNodeCore(SyntaxNode node, SemanticModel semanticModel, Action<DiagnosticDescriptor, Location, string[]> addDiagnostic, CancellationToken cancellationToken)
        {
            // Runs before the setting is checked, so the controller is created on the first member
            // access analyzed whatever the setting is.
            EnsureVsQualifyThisAccessDisabled();
            if (ArrangeThisQualifierBehavior == ArrangeThisQualifierBehavior.RemoveAllThis)
            {
                var memberAccessExpression = (MemberAccessExpressionSyntax)node;

                if (CSharpArrangeThisQualifierHelper.HasRedundantThisQualifier(memberAccessExpression, semanticModel))
                {
                    // Reported on the `this` expression alone, which is the node the code fix
                    // looks up at this location; no message arguments are passed because the
                    // message has no placeholders.
                    addDiagnostic(RedundantThisRule, memberAccessExpression.Expression.GetLocation(), null);
                }
            }
        }

        private void EnsureVsQualifyThisAccessDisabled()
        {
            if (vsQualifyThisSettingController == null)
            {
                vsQualifyThisSettingController = new VsQualifyThisSettingController(LanguageNames.CSharp);
            }
        }
    }
}
