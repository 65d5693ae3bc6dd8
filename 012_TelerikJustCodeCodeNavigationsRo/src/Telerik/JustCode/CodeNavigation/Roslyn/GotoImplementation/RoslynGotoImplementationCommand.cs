/*
 * Implements the go-to-implementation component for Roslyn languages. CanGoToImplementation
 * decides from syntax alone whether the caret is on an overridable member, an interface member or
 * a member access. GoToImplementation resolves the symbol at the caret and maps it to a member
 * entity. It then collects that member, together with every member HierarchyNavigationHelper finds
 * beneath it, into a flat list. Both methods reach the Roslyn service through the imported Model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Microsoft.CodeAnalysis;
using Telerik.JustCode.CodeNavigation.GotoImplementation;
using Telerik.JustCode.CodeNavigation.NavigateApi;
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
        /// <summary>
        /// Every lookup goes through this import; RoslynService and Index read from it on each
        /// access.
        /// </summary>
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

            // When the identifier is a simple name, its parent is tested instead, so a name inside
            // an access such as obj.M is judged as the member access.
            var currentNode = token.Parent;
            if (syntaxService.IsSimpleName(currentNode))
            {
                currentNode = currentNode.Parent;
            }
            return syntaxService.IsOverridable(currentNode) || syntaxService.IsInterfaceMember(currentNode) || syntaxService.IsMemberAccess(currentNode);
        }

        /// <summary>
        /// Takes the user to the implementations of the member at the caret, declared there or
        /// referenced: one is selected in its file, several are shown in a popup.
        /// </summary>
        public void GoToImplementation(FileModel fileModel, CodeSpan selection, int position, int length)
        {
            var syntaxTree = this.RoslynService.GetSyntaxTree<SyntaxTree>(fileModel.File());
            var semanticModel = this.RoslynService.GetSemanticModel(fileModel.File());
            // The syntax service is looked up only when a semantic model exists; without one it
            // stays null and the method returns.
            var syntaxService = semanticModel == null ? null : this.RoslynService.GetService<IRoslynSyntaxService>(semanticModel.Language);
            if (syntaxTree == null || syntaxService == null)
            {
                return;
            }

            var token = syntaxTree.GetTouchingToken(position, syntaxService.IsIdentifier);
            if (token == default(SyntaxToken))
            {
                return;
            }

            // Tries the token's parent as a declaration first and then as a reference, so both a
            // member's declaration and a use of it resolve to a symbol.
            var symbol = semanticModel.GetDeclaredSymbol(token.Parent) ?? semanticModel.GetSymbolInfo(token.Parent).Symbol;
            var method = symbol as IMethodSymbol;
            // Non-method symbols go through OriginalDefinition, which for a member of a
            // constructed generic type such as List<int> gives the member of the generic
            // definition. Methods use GetOriginalSymbol instead.
            symbol = method != null ? method.GetOriginalSymbol() : symbol == null ? null : symbol.OriginalDefinition;
            // Only symbols that have a containing type and at least one source location become
            // entities. Metadata-only symbols, namespaces and top-level types leave member null,
            // which shows the error.
            var member = symbol != null && symbol.ContainingType != null && symbol.Locations.Any(l => l.IsInSource)
                ? this.RoslynService.EntityService().CreateMember(null, null, symbol) as RoslynMemberBase
                : null;
            if (member == null)
            {
                fileModel.UIProcess.ShowError("No implementation found");
                return;
            }

            // FillImplementations always adds member first, so the list has at least one entry and
            // implementations[0] is the member itself.
            var implementations = new List<SourceEntity>();
            this.FillImplementations(implementations, member);
            // A single entry means nothing overrides or implements the member, so the member's own
            // identifier is selected in its file.
            if (implementations.Count == 1)
            {
                fileModel.SolutionModel.GetFileModel(implementations[0].Filepath).Select(implementations[0].IdentifierSpan);
                return;
            }

            // With more entries, the member becomes the popup's root entry and the remaining
            // entries become its items.
            fileModel.UIProcess.Get<SearchApiPopup>().Show("Implementations of '{0}'", fileModel, selection.StartLocation, implementations[0], implementations.Skip(1).ToList());
        }

        /// <summary>
        /// Adds member and then, depth first, each member that overrides or implements it, so every
        /// member is followed directly by the members found beneath it. For example, A.M overridden
        /// only by B.M, with nothing overriding B.M, gives the list A.M, B.M.
        /// </summary>
        private void FillImplementations(List<SourceEntity> implementations, RoslynMemberBase member)
        {
            implementations.Add(SourceEntityFactory.CreateSourceEntity(member.Symbol, member.File.GetFilePath()));

            foreach (var overridingMember in HierarchyNavigationHelper.FindOverridingMembers(this.Model, member))
            {
                this.FillImplementations(implementations, overridingMember);
            }
        }
    }
}
