/*
 * Places up-arrow code markers on type declarations that have supertypes and on members that
 * override or implement other members, in C# and VB.NET files. It follows the same pattern as
 * DownArrowsAnalyzer: CodeMarkerGroups pairs each marker name with a find-overridden or
 * find-base-types command, and AddCodeMarkers attaches markers under those names. Unlike the
 * down-arrow checks, the type test reads the supertypes directly rather than asking
 * HierarchyNavigationHelper. The member test also searches every Roslyn member, with no
 * overridable filter first.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Telerik.JustCode.CommonLanguageModel;
using Telerik.JustCode.CommonLanguageModel.Core;
using LanguageFrontendRoslyn = Telerik.JustCode.LanguageFrontend.Roslyn;
using Telerik.JustCode.CodeNavigation.NavigateApi;

namespace Telerik.JustCode.CodeNavigations.Roslyn
{
    /// <summary>
    /// Exported both as an engine module and as a marker group definition, like the down-arrow analyzer.
    /// </summary>
    [Export(typeof(IEngineModule))]
    [Export(typeof(ICodeMarkerGroupDefinition))]
    public class UpArrowsAnalyzer : CodeMarkerProviderModuleBase
    {
        /// <summary>
        /// These names must match the ones used in AddCodeMarkers, or the markers will not line up
        /// with their groups.
        /// </summary>
        private const string OverridingMembersMarker = "OverridingMembersMarker";
        private const string InheritingTypeMarker = "InheritingTypeMarker";

        public UpArrowsAnalyzer() { }

        #region CodeMarkerGroupDefinitionExtension

        override public IEnumerable<CodeMarkerGroup> CodeMarkerGroups
        {
            get
            {
                // Two languages with two groups each give four groups in total.
                string[] supportedLanguages = { "C#", "VB.NET" };
                foreach (string supportedLanguage in supportedLanguages)
                {
                    yield return CodeMarkerGroup.Define(supportedLanguage, OverridingMembersMarker, CodeMarkerAppearance.UpArrow, 
                        CodeNavigation.NavigateApi.SearchApiSRL.ShowOverriddenMembers, 
                        FindOverriddenCommand.Identifier);

                    yield return CodeMarkerGroup.Define(supportedLanguage, InheritingTypeMarker, CodeMarkerAppearance.UpArrow, 
                        CodeNavigation.NavigateApi.SearchApiSRL.ShowBaseTypes, 
                        FindBaseTypesCommand.Identifier);
                }
            }
        }

        /// <summary>
        /// With AllowDefault, Model may stay null when nothing exports it, and it is handed
        /// unchecked to HierarchyNavigationHelper.
        /// </summary>
        [Import(AllowDefault = true, AllowRecomposition = true)]
        public Model Model { get; set; }

        #endregion
        #region Overrides

        override protected void AddCodeMarkers(FileModel fileModel)
        {
            foreach (var declaration in fileModel.AllDeclarations())
            {
                // Type declarations are tested first, and the continue keeps them from also being
                // tested as members.
                if (declaration.Is<LanguageFrontendRoslyn.RoslynTypeDeclaration>())
                {
                    var classType = declaration.As<LanguageFrontendRoslyn.RoslynTypeDeclaration>().Classtype;
                    // Any supertype returned by GetSuperTypes earns the marker, with no further
                    // filtering.
                    if (classType != null && classType.GetSuperTypes().Any())
                    {
                        declaration.AddCodeMarker(InheritingTypeMarker, this, declaration.IdentifierCodeSpan());
                    }
                    continue;
                }

                if (declaration.Is<LanguageFrontendRoslyn.RoslynMemberDeclarationBase>())
                {
                    // A declaration whose Member is not a RoslynMemberBase becomes null here and
                    // gets no marker.
                    var member = declaration.As<LanguageFrontendRoslyn.RoslynMemberDeclarationBase>().Member as LanguageFrontendRoslyn.RoslynMemberBase;
                    // Any() stops at the first overridden member found.
                    if (member != null && HierarchyNavigationHelper.FindOverridenMembers(Model, member).Any())
                    {
                        declaration.AddCodeMarker(OverridingMembersMarker, this, declaration.IdentifierCodeSpan());
                    }
                    continue;
                }
            }
        }
        #endregion
    }
}
