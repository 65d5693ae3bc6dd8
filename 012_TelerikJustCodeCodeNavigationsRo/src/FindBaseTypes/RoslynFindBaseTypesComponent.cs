using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;

using Telerik.JustCode.CodeNavigation.NavigateApi;
using Telerik.JustCode.CommonLanguageModel;
using Telerik.JustCode.CommonLanguageModel.Abstraction;
using Telerik.JustCode.CommonLanguageModel.Core;
using Telerik.JustCode.CommonLanguageModel.Data;
using Telerik.JustCode.LanguageFrontend.Roslyn;
using LanguageFrontend = Telerik.JustCode.LanguageFrontend;
using LanguageFrontendRoslyn = Telerik.JustCode.LanguageFrontend.Roslyn;

namespace Telerik.JustCode.CodeNavigations.Roslyn.FindBaseTypes
{
    /// <summary>
    /// Internal class that is found only through its MEF export.
    /// </summary>
    [Export(typeof(IFindBaseTypesComponent))]
    class RoslynFindBaseTypesComponent : IFindBaseTypesComponent
    {
		/// <summary>
        /// Model imported by the component.
        /// </summary>
        [Import(AllowDefault = true, AllowRecomposition = true)]
        public Model Model { get; set; }

        /// <summary>
        /// Gets the roslyn service imported by the model.
        /// </summary>
        public IRoslynService RoslynService
        {
            // Throws if Model has not been composed, since the import allows a default of null.
            get { return Model.RoslynService; }
        }

        /// <summary>
        /// Gets the index imported by the model.
        /// </summary>
        public Index Index
        {
            get { return Model.Index; }
        }

        /// <summary>
        /// Determines whether the component can find base types for the specified file, selection, position and length.
        /// </summary>
        /// <param name="fileModel">The file model for which to check for base types.</param>
        /// <param name="selection">The current selection (not used in the current implementation).</param>
        /// <param name="position">The position of the identifier to check.</param>
        /// <param name="length">The length of the string (not used in the current implementation).</param>
        /// <returns>True if the identifier at the position belongs to an inheriting type declaration, false otherwise.</returns>
        public bool CanFindBaseTypes(FileModel fileModel, CodeSpan selection, int position, int length)
        {
            // Runs the same lookup steps as FindBaseTypes. Keep the two in step so that the
            // command is offered only where it can run.
            SyntaxTree syntaxTree = RoslynService.GetSyntaxTree<SyntaxTree>(fileModel.File());
            SemanticModel semanticModel = RoslynService.GetSemanticModel(fileModel.File());
            if (syntaxTree == null || semanticModel == null)
                return false;
            LanguageFrontendRoslyn.IRoslynSyntaxService syntaxService = RoslynService.GetService<LanguageFrontendRoslyn.IRoslynSyntaxService>(semanticModel.Language);
            if (syntaxService == null)
                return false;

            // Only identifier tokens count. The final true argument is passed to GetTouchingToken
            // as its last option.
            SyntaxToken touchingToken = syntaxTree.GetTouchingToken(position, syntaxService.IsIdentifier, CancellationToken.None, true);
            // Comparing with default(SyntaxToken) detects that no identifier touches the position.
            if (touchingToken == default(SyntaxToken))
                return false;
            // Checks the declaration that owns the identifier, not the token itself.
            return syntaxService.IsInheritor(touchingToken.Parent);
        }

        /// <summary>
        /// Finds the base types for the specified file, selection, position and length.
        /// </summary>
        /// <param name="fileModel">The file model for which to check for base types.</param>
        /// <param name="selection">The selection whose start location anchors the result popup.</param>
        /// <param name="position">The position of the identifier to check.</param>
        /// <param name="length">The length of the string (not used in the current implementation).</param>
        public void FindBaseTypes(FileModel fileModel, CodeSpan selection, int position, int length)
        {
            SyntaxTree syntaxTree = RoslynService.GetSyntaxTree<SyntaxTree>(fileModel.File());
            SemanticModel semanticModel = RoslynService.GetSemanticModel(fileModel.File());
            if (syntaxTree == null || semanticModel == null)
                return;
            LanguageFrontendRoslyn.IRoslynSyntaxService syntaxService = RoslynService.GetService<LanguageFrontendRoslyn.IRoslynSyntaxService>(semanticModel.Language);
            if (syntaxService == null)
                return;

            SyntaxToken touchingToken = syntaxTree.GetTouchingToken(position, syntaxService.IsIdentifier, CancellationToken.None, true);
            if (touchingToken == default(SyntaxToken))
                return;
            if (!syntaxService.IsInheritor(touchingToken.Parent))
                return;

            // Declarations that do not declare a type symbol stop here without showing a popup.
            ITypeSymbol typeSymbol = semanticModel.GetDeclaredSymbol(touchingToken.Parent) as ITypeSymbol;
            if (typeSymbol == null)
                return;

            // A direct cast, which throws if the entity service returns a different class type.
            LanguageFrontendRoslyn.RoslynClassType rootType = (LanguageFrontendRoslyn.RoslynClassType)RoslynService.EntityService().CreateClassType(fileModel.File(), touchingToken.Parent, typeSymbol);

            // Super types that are not Roslyn class types are dropped from the list without any
            // notice.
            var baseTypeSources = rootType.GetSuperTypes().OfType<LanguageFrontendRoslyn.RoslynClassType>().Select(c => SourceEntityFactory.CreateSourceEntity(c.Symbol, c.GetFile().GetFilePath())).ToList();
            var rootTypeSource = SourceEntityFactory.CreateSourceEntity(rootType.Symbol, rootType.GetFile().GetFilePath());
            // "{0}" is left for the popup to fill in. The popup is anchored at the start of the
            // selection.
            fileModel.SolutionModel.UIProcess.Get<SearchApiPopup>().Show("Base Types of '{0}'", fileModel, selection.StartLocation, rootTypeSource, baseTypeSources);
        }
    }
}
