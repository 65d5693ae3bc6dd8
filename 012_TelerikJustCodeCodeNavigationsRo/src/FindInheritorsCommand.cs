using Microsoft.CodeAnalysis;
using System;
using System.Collections.Generic;
using Telerik.JustCode.CommonLanguageModel;
using Telerik.JustCode.CommonLanguageModel.Abstraction;
using Telerik.JustCode.CommonLanguageModel.Core;
using Telerik.JustCode.CommonLanguageModel.Data;
using Telerik.JustCode.CommonLanguageModel.KeyBindings;
using Telerik.JustCode.LanguageFrontend.Roslyn;
using System.ComponentModel.Composition;
using Telerik.JustCode.CodeNavigation.NavigateApi;

namespace Telerik.JustCode.CodeNavigations.Roslyn
{
    /// <summary>
    /// Provides implementation of FindInheritorsCommand for VB.NET or C#
    /// </summary>
    [Export(typeof(ICommandDefinition))]
    [Export(typeof(IEngineModule))]
    public class FindInheritorsCommand : CommandModuleBase
    {
        /// <summary>
        /// Stable key for this command; CommandIdentifier returns it, so renaming it changes the
        /// identity that key bindings and menus refer to.
        /// </summary>
        public static readonly string Identifier = "FindInheritors";

        /// <summary>
        /// The model
        /// </summary>
        [Import(AllowDefault = true, AllowRecomposition = true)]
        public Model Model { get; set; }

        /// <summary>
        /// Reads through Model on every access; Model is imported with AllowDefault, so this throws
        /// if no Model was composed.
        /// </summary>
        private IRoslynService RoslynService
        {
            get { return Model.RoslynService; }
        }

        /// <summary>
        /// Gets the VS command ID.
        /// </summary>
        public override int VSCommandId
        {
            // Visual Studio command ID; it must stay distinct from the IDs of other commands, such
            // as FindOverriddenCommand's 61.
            get { return 56; }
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
            get { return "Find Inh&eritors..."; }
        }

        /// <summary>
        /// Gets the name of the smart tag command icon.
        /// </summary>
        public override string IconName
        {
            get { return "Global::down-arrow.png"; }
        }

        /// <summary>
        /// Gets the tooltip that will appear when the user hovers over the smart tag command.
        /// </summary>
        public override string Tooltip
        {
            get { return "Helps you find and navigate to derived types from a given type."; }
        }

        /// <summary>
        /// Gets the command location place in the context menu.
        /// </summary>
        public override IEnumerable<CommandMenuLocation> MenuLocations
        {
            // Same first argument as FindOverriddenCommand (300); the second value, 200, orders
            // this command ahead of it at 500.
            get { return this.PlaceInNavigateMenus(300, 200); }
        }

        /// <summary>
        /// Gets the key bindings.
        /// </summary>
        public override IEnumerable<KeyBinding> GetKeyBindings(KeyBindingProfile profile)
        {
            // Each profile yields at most one binding; a profile without a case yields an empty
            // sequence, so the command has no default shortcut there.
            switch (profile)
            {
                case KeyBindingProfile.IntelliJIdea:
                    yield return new KeyBinding(KeyBindingScope.TextEditor, new KeyCombination(KeyboardModifierKeys.Control | KeyboardModifierKeys.Alt, KeyboardKey.B), null);
                    break;

                case KeyBindingProfile.JustCode:
                    yield return new KeyBinding(KeyBindingScope.TextEditor, new KeyCombination(KeyboardModifierKeys.Control | KeyboardModifierKeys.Alt, KeyboardKey.End), null);
                    break;

                // Alt+End here, whereas the JustCode profile adds Control to the same key.
                case KeyBindingProfile.ReSharperVisualStudio:
                    yield return new KeyBinding(KeyBindingScope.TextEditor, new KeyCombination(KeyboardModifierKeys.Alt, KeyboardKey.End), null);
                    break;

                case KeyBindingProfile.ReSharperIntelliJ:
                    yield return new KeyBinding(KeyBindingScope.TextEditor, new KeyCombination(KeyboardModifierKeys.Control | KeyboardModifierKeys.Alt, KeyboardKey.B), null);
                    break;
            }
        }

        /// <summary>
        /// Determines whether the menu command should be visible i.e. whether it is applicable to the current editor location.
        /// </summary>
        public override bool ShouldShowVisualAidTag(SolutionModel solutionModel, SelectionContext context)
        {
            // Always shown, whatever the editor location; this command adds no applicability check
            // of its own.
            return true;
        }

        /// <summary>
        /// Repeats the first checks of Execute: an identifier at the caret that declares a type
        /// which is not sealed.
        /// </summary>
        public override bool CanExecute(SolutionModel solutionModel, SelectionContext context)
        {
            SyntaxToken token;
            FileModel fileModel;
            CodeSpan selection;
            return this.GetDeclaredType(solutionModel, context, out token, out fileModel, out selection) != null;
        }

        public override void Execute(SolutionModel solutionModel, SelectionContext context)
        {
            SyntaxToken token;
            FileModel fileModel;
            CodeSpan selection;
            var typeSymbol = this.GetDeclaredType(solutionModel, context, out token, out fileModel, out selection);
            if (typeSymbol == null)
            {
                return;
            }

            var root = (RoslynClassType)this.RoslynService.EntityService().CreateClassType(fileModel.File(), token.Parent, typeSymbol);
            var items = this.GetInheritorTree(root).Children;
            fileModel.UIProcess.Get<SearchApiPopup>().Show("Inheritors of '{0}'", fileModel, selection.StartLocation,
                SourceEntityFactory.CreateSourceEntity(root.Symbol, fileModel.FilePath), items);
        }

        private INamedTypeSymbol GetDeclaredType(SolutionModel solutionModel, SelectionContext context, out SyntaxToken token, out FileModel fileModel, out CodeSpan selection)
        {
            int position;
            int length;
            token = default(SyntaxToken);
            if (!solutionModel.IsEditorSelection(context, out fileModel, out selection, out position, out length))
            {
                return null;
            }

            var syntaxTree = this.RoslynService.GetSyntaxTree<Microsoft.CodeAnalysis.SyntaxTree>(fileModel.File());
            var semanticModel = this.RoslynService.GetSemanticModel(fileModel.File());
            if (syntaxTree == null || semanticModel == null)
            {
                return null;
            }

            var syntaxService = this.RoslynService.GetService<IRoslynSyntaxService>(semanticModel.Language);
            if (syntaxService == null)
            {
                return null;
            }

            token = syntaxTree.GetTouchingToken(position, syntaxService.IsIdentifier);
            if (token == default(SyntaxToken))
            {
                return null;
            }

            var typeSymbol = semanticModel.GetDeclaredSymbol(token.Parent) as INamedTypeSymbol;
            return typeSymbol == null || typeSymbol.IsSealed ? null : typeSymbol;
        }

        /// <summary>
        /// Finds inheritors for the specified class type.
        /// </summary>
        /// <param name="classType">Type of the class.</param>
        private SourceEntity GetInheritorTree(RoslynClassType classType, SourceEntity parentEntity = null)
        {
            // Each node gets its own file path, so a tree can span files: a base in A.cs with
            // inheritors in B.cs and C.cs gives three entities with three different paths.
            SourceEntity sourceEntity = SourceEntityFactory.CreateSourceEntity(classType.Symbol, classType.GetFile().GetFilePath());
            // Recurses depth-first with no visited set or depth limit, so the depth follows the
            // inheritance chain: Base -> Mid -> Leaf gives three nested levels.
            foreach (RoslynClassType item in HierarchyNavigationHelper.FindInheritors(this.Model, classType))
            {
                // The recursive call leaves parentEntity at its default; the child is attached
                // through Children.Add instead.
                sourceEntity.Children.Add(this.GetInheritorTree(item));
            }
            return sourceEntity;
        }
    }
}
