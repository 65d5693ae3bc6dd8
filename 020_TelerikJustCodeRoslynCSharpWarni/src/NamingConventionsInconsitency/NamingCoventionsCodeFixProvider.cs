/*
 * Supplies the naming code fix base class with what it needs for diagnostics raised by
 * CSharpNamingConventionsAnalyzer: the node to rename, its name and location, and its naming
 * policies. The same CSharpNamingConventionsHelper calls as the analyzer are used, so the fix sees
 * the name and policies the analyzer judged.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CodeFixes;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using System.Collections.Generic;
using System.Composition;
using Telerik.JustCode.CommonLanguageModel;
using Telerik.JustCode.Common.Roslyn;

namespace Telerik.JustCode.RoslynCSharpWarnings.NamingConventionsInconsitency
{
    [ExportCodeFixProvider("C#", Name = Identifier), Shared]
    internal class NamingCoventionsCodeFixProvider : NamingConventionsCodeFixProviderBase
    {
        public const string Identifier = "NamingCoventionsCodeFixProvider";

        public override System.Collections.Immutable.ImmutableArray<string> FixableDiagnosticIds
        {
            get
            {
                return System.Collections.Immutable.ImmutableArray.Create(CSharpNamingConventionsAnalyzer.Rule.Id);
            }
        }

        /// <summary>
        /// When the node found is a NameSyntax, such as the name part of a namespace declaration,
        /// its parent is used so the helpers receive the declaration itself.
        /// </summary>
        protected override SyntaxNode FindNodeToFix(SyntaxNode node)
        {
            if (node is NameSyntax)
            {
                return node.Parent;
            }

            return node;
        }

        protected override IEnumerable<KeyValuePair<string, Location>> GetNodeContainingNamesWithLocations(SyntaxNode node)
        {
            // Yields exactly one name and location pair per node.
            yield return CSharpNamingConventionsHelper.GetNameAndLocation(node);
        }

        protected override IEnumerable<Telerik.JustCode.CommonLanguageModel.NamingPolicy> GetNodesNamingPolicies(SyntaxNode node, SemanticModel semanticModel)
        {
            return CSharpNamingConventionsHelper.NamingPolicies(node, semanticModel);
        }
    }
}
