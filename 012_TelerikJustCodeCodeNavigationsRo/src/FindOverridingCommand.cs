/*
 * Provides an editor command that, when the caret is on the name of an overridable or
 * implementable member declaration, gathers the members that override or implement it and shows
 * them in a navigation popup. CanExecute and Execute run the same chain of lookups: the editor
 * selection, then the file's syntax tree and semantic model, then the language's syntax service,
 * then the identifier token touching the caret. Execute then turns the declaration into a member
 * entity and asks HierarchyNavigationHelper for its overriding members. It builds one tree per
 * result through GetOverridingTree, which recurses so that deeper overrides become children.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Microsoft.CodeAnalysis;
using Telerik.JustCode.CodeNavigation.NavigateApi;
using Telerik.JustCode.CommonLanguageModel;
using Telerik.JustCode.CommonLanguageModel.Core;
using Telerik.JustCode.CommonLanguageModel.Data;
using Telerik.JustCode.LanguageFrontend.Roslyn;

namespace Telerik.JustCode.CodeNavigations.Roslyn
{
    [Export(typeof(ICommandDefinition))]
    [Export(typeof(IEngineModule))]
    public class FindOverridingCommand : CommandModuleBase
    {
        /// <summary>
        /// Static, so the identifier can be read without an instance; CommandIdentifier returns it.
        /// </summary>
        public static readonly string Identifier = "FindOverriding";

        /// <summary>
        /// Supplies the Roslyn service and index for every lookup below. AllowDefault lets
        /// composition succeed with no Model export, which leaves this null.
        /// </summary>
        [Import(AllowDefault = true, AllowRecomposition = true)]
        public Model Model { get; set; }

        public override int VSCommandId
        {
            get { return 0x003e; }
        }

        public override CommandKeyMappingWindowSection KeyMappingWindowSection
        {
            get { return CommandKeyMappingWindowSection.CodeNavigation; }
        }

        public override string CommandIdentifier
        {
            get { return Identifier; }
        }

        public override string Text
        {
            get
            {
                return "Find O&verriding Members...";
            }
        }

        public override string IconName
        {
            get { return "Global::down-arrow.png"; }
        }

        public override string Tooltip
        {
            get
            {
                return "Helps you find and navigate to overriding abstract, virtual, override or interface members.";
            }
        }

        public override IEnumerable<CommandMenuLocation> MenuLocations
        {
            get { return this.PlaceInNavigateMenus(300, 600); }
        }

        /// <summary>
        /// Enables the command only when the caret touches an identifier whose parent node the
        /// language's syntax service reports as overridable or implementable. Any missing piece
        /// along the way (no editor selection, no tree or semantic model, no syntax service, no
        /// identifier token) yields false.
        /// </summary>
        public override bool CanExecute(SolutionModel solutionModel, SelectionContext context)
        {
            FileModel fileModel;
            CodeSpan selection;
            int position;
            int length;

            if (!solutionModel.IsEditorSelection(context, out fileModel, out selection, out position, out length))
            {
                return false;
            }

            var syntaxTree = this.Model.RoslynService.GetSyntaxTree<SyntaxTree>(fileModel.File());
            var semanticModel = this.Model.RoslynService.GetSemanticModel(fileModel.File());

            if (syntaxTree == null || (semanticModel == null))
            {
                return false;
            }

            var syntaxService = this.Model.RoslynService.GetService<IRoslynSyntaxService>(semanticModel.Language);
            if (syntaxService == null)
            {
                return false;
            }

            // GetTouchingToken accepts only tokens that pass IsIdentifier; a default token means
            // the caret is on no identifier.
            var token = syntaxTree.GetTouchingToken(position, syntaxService.IsIdentifier);
            if (token == default(SyntaxToken))
            {
                return false;
            }

            return syntaxService.IsOverridable(token.Parent) || syntaxService.IsImplementable(token.Parent);
        }

        public override bool ShouldShowVisualAidTag(SolutionModel solutionModel, SelectionContext context)
        {
            return true;
        }

        /// <summary>
        /// Repeats every check of CanExecute and returns with no popup when any of them fails.
        /// </summary>
        public override void Execute(SolutionModel solutionModel, SelectionContext context)
        {
            FileModel fileModel;
            CodeSpan selection;
            int position;
            int length;

            if (!solutionModel.IsEditorSelection(context, out fileModel, out selection, out position, out length))
            {
                return;
            }

            var syntaxTree = this.Model.RoslynService.GetSyntaxTree<SyntaxTree>(fileModel.File());
            var semanticModel = this.Model.RoslynService.GetSemanticModel(fileModel.File());

            if (syntaxTree == null || (semanticModel == null))
            {
                return;
            }

            var syntaxService = this.Model.RoslynService.GetService<IRoslynSyntaxService>(semanticModel.Language);
            if (syntaxService == null)
            {
                return;
            }

            var token = syntaxTree.GetTouchingToken(position, syntaxService.IsIdentifier);
            if (token == default(SyntaxToken))
            {
                return;
            }

            if (!syntaxService.IsOverridable(token.Parent) && !syntaxService.IsImplementable(token.Parent))
            {
                return;
            }

            // GetDeclaredSymbol resolves declarations only, so the command acts on a member's
            // declaration rather than on a reference to it; a null symbol ends the command.
            var declaredSymbol = semanticModel.GetDeclaredSymbol(token.Parent);
            if (declaredSymbol == null)
            {
                return;
            }

            // The cast throws if the entity service returns anything other than a RoslynMemberBase
            // for the declared symbol.
            var member = (RoslynMemberBase)this.Model.RoslynService.EntityService().CreateMember(fileModel.File(), token.Parent, declaredSymbol);

            // Holds one tree per direct overriding member; GetOverridingTree fills in each tree's
            // children.
            var items = new List<SourceEntity>();
            foreach (var overridingMember in HierarchyNavigationHelper.FindOverridingMembers(this.Model, member))
            {
                items.Add(this.GetOverridingTree(overridingMember));
            }

            // Properties get the properties title, and every other symbol kind gets the methods
            // title. The searched member itself is passed as the popup's root entry.
            fileModel.UIProcess.Get<SearchApiPopup>().Show(member.Symbol.Kind == SymbolKind.Property ? SearchApiSRL.PropertiesOverridingTitle : SearchApiSRL.MethodsOverridingTitle,
                fileModel, selection.StartLocation, CodeNavigations.Roslyn.SourceEntityFactory.CreateSourceEntity(member.Symbol, fileModel.FilePath), items);
        }

        /// <summary>
        /// Builds a source entity for member and recursively attaches each of its overriding
        /// members as children. For example, when B.M overrides the selected member and C.M
        /// overrides B.M, the tree for B.M holds C.M as a child. Recursion stops at members that
        /// nothing overrides.
        /// </summary>
        private SourceEntity GetOverridingTree(RoslynMemberBase member)
        {
            var sourceEntity = SourceEntityFactory.CreateSourceEntity(member.Symbol, member.GetFile().GetFilePath());

            foreach (var currentMember in HierarchyNavigationHelper.FindOverridingMembers(this.Model, member))
            {
                sourceEntity.Children.Add(this.GetOverridingTree(currentMember));
            }

            return sourceEntity;
        }
    }
}
