using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Microsoft.CodeAnalysis;
using Telerik.JustCode.CodeNavigation.GotoImplementation;
using Telerik.JustCode.CodeNavigations.Roslyn;
using Telerik.JustCode.CommonLanguageModel;
using Telerik.JustCode.CommonLanguageModel.Abstraction;
using Telerik.JustCode.CommonLanguageModel.Core;
using Telerik.JustCode.CommonLanguageModel.Data;
using Telerik.JustCode.LanguageFrontend.Roslyn;

namespace Telerik.JustCode.CodeNavigation.Roslyn.GotoImplementation
{
    [Export(typeof(IGoToImplementationComponent))]
    public class RoslynGotoImplementationCommand : IGoToImplementationComponent
    {
        [Import(AllowDefault = true, AllowRecomposition = true)]
        public Model Model { get; set; }

        public IRoslynService RoslynService
        {
            get { return this.Model.RoslynService; }
        }

        public Index Index
        {
            get { return this.Model.Index; }
        }

        /// <summary>
        /// Checks syntax only, from the node at the caret; it does not confirm that any
        /// implementation exists.
        /// </summary>
        public bool CanGoToImplementation(FileModel fileModel, CodeSpan selection, int position, int length)
        {
            var syntaxTree = this.RoslynService.GetSyntaxTree<SyntaxTree>(fileModel.File());
            var semanticModel = this.RoslynService.GetSemanticModel(fileModel.File());

            if (syntaxTree == null || (semanticModel == null))
            {
                return false;
            }

            var syntaxService = this.RoslynService.GetService<IRoslynSyntaxService>(semanticModel.Language);
            if (syntaxService == null)
            {
                return false;
            }

            var token = syntaxTree.GetTouchingToken(position, syntaxService.IsIdentifier);
            if (token == default(SyntaxToken))
            {
                return false;
            }

            var currentNode = token.Parent;
            // On a usage like obj.Foo the identifier's parent is a simple name, so the check moves
            // up one level to reach the member access or declaration.
            if (syntaxService.IsSimpleName(currentNode))
            {
                currentNode = currentNode.Parent;
            }
            return syntaxService.IsOverridable(currentNode) || syntaxService.IsInterfaceMember(currentNode) || syntaxService.IsMemberAccess(currentNode);
        }

        /// <summary>
        /// Flattens the override tree depth first, so each member is added before the members that
        /// override it.
        /// </summary>
        private void FillImplementations(List<SourceEntity> implementations, RoslynMemberBase member)
        {
            implementations.Add(SourceEntityFactory.CreateSourceEntity(member.Symbol, member.File.GetFilePath()));

            foreach (var overriddenMember in HierarchyNavigationHelper.FindOverridingMembers(this.Model, member))
            {
                this.FillImplementations(implementations, overriddenMember);
            }
        }
    }
}
