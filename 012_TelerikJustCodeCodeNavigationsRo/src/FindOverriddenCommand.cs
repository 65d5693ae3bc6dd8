/*
 * Navigates from an overriding or implementing member at the editor caret to the members it
 * overrides or implements, shown in a search popup. CanExecute and Execute run the same chain of
 * checks: an editor selection, then a syntax tree and semantic model for the file, then a
 * language-specific syntax service, then an identifier token touching the caret. Execute then
 * resolves the declared symbol, wraps it as a member entity, asks HierarchyNavigationHelper for
 * the overridden members, and passes them to SearchApiPopup. The Model property must be set by
 * composition before either method runs.
 */
using Microsoft.CodeAnalysis;
using System.Collections.Generic;
using Telerik.JustCode.CodeNavigation.NavigateApi;
using Telerik.JustCode.CommonLanguageModel;
using Telerik.JustCode.CommonLanguageModel.Abstraction;
using Telerik.JustCode.CommonLanguageModel.Core;
using Telerik.JustCode.CommonLanguageModel.Data;
using Telerik.JustCode.LanguageFrontend.Roslyn;
using System.ComponentModel.Composition;
using System.Linq;

namespace Telerik.JustCode.CodeNavigations.Roslyn
{
    /// <summary>
    /// Exported under both contracts, so the same type is discovered as an engine module and as a
    /// command definition.
    /// </summary>
    [Export(typeof(IEngineModule))]
    [Export(typeof(ICommandDefinition))]
    public class FindOverriddenCommand : CommandModuleBase
    {
        /// <summary>
        /// CommandIdentifier returns this value, so changing it changes the command's identity
        /// wherever it is looked up by name.
        /// </summary>
        public static readonly string Identifier = "FindOverridden";


        /// <summary>
        /// The model
        /// </summary>
        [Import(AllowDefault = true, AllowRecomposition = true)]
        public Model Model { get; set; }

        /// <summary>
        /// Gets the VS command ID.
        /// </summary>
        public override int VSCommandId
        {
            get { return 61; }
        }

        /// <summary>
        /// Gets the key mapping window section.
        /// </summary>
        /// <returns>CommandKeyMappingWindowSection</returns>
        public override CommandKeyMappingWindowSection KeyMappingWindowSection
        {
            get { return CommandKeyMappingWindowSection.Navigate; }
        }

        /// <summary>
        /// Gets the command identifier.
        /// </summary>
        public override string CommandIdentifier
        {
            get { return Identifier; }
        }

        /// <summary>
        /// Gets the text that will be displayed in the context menu after right click.
        /// </summary>
        public override string Text
        {
            get { return "Find &Overridden Members..."; }
        }

        /// <summary>
        /// Gets the name of the smart tag command icon.
        /// </summary>
        public override string IconName
        {
            get { return "Global::up-arrow.png"; }
        }

        /// <summary>
        /// Gets the tooltip that will appear when the user hovers over the smart tag command.
        /// </summary>
        public override string Tooltip
        {
            get { return "Helps you find and navigate to overridden abstract, virtual, override or interface members."; }
        }

        /// <summary>
        /// Gets the command location place in the context menu.
        /// </summary>
        public override IEnumerable<CommandMenuLocation> MenuLocations
        {
            // Uses the same first argument as the inheritors command, with a different second
            // value for its place in the Navigate menus.
            get { return this.PlaceInNavigateMenus(300, 500); }
        }

        /// <summary>
        /// Determines whether this command can be executed.
        /// </summary>
        public override bool CanExecute(SolutionModel solutionModel, SelectionContext context)
        {
            FileModel file;
            CodeSpan selection;
            int caretLocation;
            int selectionLength;
            // Gives the file, the selection span and the caret offset; the caret offset is what
            // the token lookup below uses.
            if (!solutionModel.IsEditorSelection(context, out file, out selection, out caretLocation, out selectionLength))
                return false;

            var tree = this.Model.RoslynService.GetSyntaxTree<SyntaxTree>(file.File());
            var semanticModel = this.Model.RoslynService.GetSemanticModel(file.File());

            // Either may be null for a file the Roslyn service does not handle, and the command is
            // then unavailable.
            if (tree == null || semanticModel == null)
                return false;

            // The service is fetched by the semantic model's language, which lets one command
            // serve each language that registers an IRoslynSyntaxService.
            var syntaxService = this.Model.RoslynService.GetService<IRoslynSyntaxService>(semanticModel.Language);
            if (syntaxService == null)
                return false;

            // Only tokens that the syntax service accepts as identifiers count; a default token
            // means there is none at the caret.
            var token = tree.GetTouchingToken(caretLocation, syntaxService.IsIdentifier);
            if (token == default(SyntaxToken))
                return false;

            // The token's parent node is tested, so the caret must be on the identifier that names
            // an overriding or implementing declaration.
            return syntaxService.IsOverride(token.Parent) || syntaxService.IsImplementation(token.Parent);
        }

        /// <summary>
        /// Always true, so the visual aid appears even where CanExecute would return false.
        /// </summary>
        public override bool ShouldShowVisualAidTag(SolutionModel solutionModel, SelectionContext context)
        {
            return true;
        }

        /// <summary>
        /// Repeats every CanExecute check before acting, because Execute can be reached without
        /// CanExecute having just returned true.
        /// </summary>
        public override void Execute(SolutionModel solutionModel, SelectionContext context)
        {
            FileModel file;
            CodeSpan selection;
            int caretLocation;
            int selectionLength;
            if (!solutionModel.IsEditorSelection(context, out file, out selection, out caretLocation, out selectionLength))
                return;

            var tree = this.Model.RoslynService.GetSyntaxTree<SyntaxTree>(file.File());
            var semanticModel = this.Model.RoslynService.GetSemanticModel(file.File());

            if (tree == null || semanticModel == null)
                return;

            var syntaxService = this.Model.RoslynService.GetService<IRoslynSyntaxService>(semanticModel.Language);
            if (syntaxService == null)
                return;

            var token = tree.GetTouchingToken(caretLocation, syntaxService.IsIdentifier);
            if (token == default(SyntaxToken))
                return;

            if (!syntaxService.IsOverride(token.Parent) && !syntaxService.IsImplementation(token.Parent))
                return;

            // GetDeclaredSymbol on the parent node gives the member being declared, not a member
            // referenced by the token.
            var symbol = semanticModel.GetDeclaredSymbol(token.Parent);
            if (symbol == null)
                return;

            var baseMember = this.Model.RoslynService.EntityService().CreateMember(file.File(), token.Parent, symbol) as RoslynMemberBase;

            // The list is built in full here, with each result paired with its own file path,
            // before the popup is shown.
            var items = HierarchyNavigationHelper.FindOverridenMembers(this.Model, baseMember).Select(m => SourceEntityFactory.CreateSourceEntity(m.Symbol, m.File.GetFilePath())).ToList();
            // The title depends only on the symbol kind: a property gets the properties title, and
            // every other kind, such as a method, gets the methods title.
            file.UIProcess.Get<SearchApiPopup>().Show(
                baseMember.Symbol.Kind == SymbolKind.Property ? SearchApiSRL.OverriddenPropertiesTitle : SearchApiSRL.OverriddenMethodsTitle,
                file,
                selection.StartLocation,
                SourceEntityFactory.CreateSourceEntity(baseMember.Symbol, file.FilePath),
                items);
        }
    }
}
