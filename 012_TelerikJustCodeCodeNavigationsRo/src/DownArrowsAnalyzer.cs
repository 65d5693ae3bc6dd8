/*
 * Places down-arrow code markers on class declarations that have inheritors and on members that
 * have overriding members, in C# and VB.NET files. CodeMarkerGroups defines the marker groups,
 * each pairing a marker name with a navigation command. AddCodeMarkers walks every declaration in
 * a file and attaches markers under those same names, so the names must match in both places. Both
 * hierarchy checks query HierarchyNavigationHelper with the imported Model.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Telerik.JustCode.CommonLanguageModel;
using Telerik.JustCode.CommonLanguageModel.Core;
using Telerik.JustCode.LanguageFrontend.Roslyn;
using LanguageFrontendRoslyn = Telerik.JustCode.LanguageFrontend.Roslyn;

namespace Telerik.JustCode.CodeNavigations.Roslyn
{
    [Export(typeof(IEngineModule))]
    [Export(typeof(ICodeMarkerGroupDefinition))]

    public class DownArrowsAnalyzer : CodeMarkerProviderModuleBase
    {
        /// <summary>
        /// The marker names are the keys that link the groups defined in CodeMarkerGroups to the
        /// markers attached in AddCodeMarkers.
        /// </summary>
        private const string OverriddenMembersMarker = "OverriddenMembersMarker";
        private const string InheritedTypeMarker = "InheritedTypeMarker";

        public DownArrowsAnalyzer() { }

        #region CodeMarkerGroupDefinitionExtension

        override public IEnumerable<CodeMarkerGroup> CodeMarkerGroups
        {
            get
            {
                // Two languages with two groups each give four groups in total.
                string[] supportedLanguages = { "C#", "VB.NET" };
                foreach (string supportedLanguage in supportedLanguages)
                {
                    // Members that are overridden elsewhere get a down arrow that runs the
                    // find-overriding command.
                    yield return CodeMarkerGroup.Define(supportedLanguage, OverriddenMembersMarker, CodeMarkerAppearance.DownArrow,
                        CodeNavigation.NavigateApi.SearchApiSRL.ShowOverridingMemebers, 
                        FindOverridingCommand.Identifier);

                    // Types that are derived from elsewhere get a down arrow that runs the
                    // find-inheritors command.
                    yield return CodeMarkerGroup.Define(supportedLanguage, InheritedTypeMarker, CodeMarkerAppearance.DownArrow,
                        CodeNavigation.NavigateApi.SearchApiSRL.ShowInheritors, 
                        FindInheritorsCommand.Identifier);
                }
            }
        }

        public override bool IsIncrementalAnalyzer
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// With AllowDefault, Model may stay null when nothing exports it, and it is passed
        /// unchecked into HierarchyNavigationHelper.
        /// </summary>
        [Import(AllowDefault = true, AllowRecomposition = true)]
        public Model Model { get; set; }

        #endregion
        #region Overrides

        override protected void AddCodeMarkers(FileModel fileModel)
        {
            foreach (var declaration in fileModel.AllDeclarations())
            {
                if (declaration.Is<IClassDeclaration>())
                {
                    var classDeclaration = declaration.As<IClassDeclaration>();
                    // IsNone declarations and classes whose modifiers include Final are skipped
                    // before the inheritor search runs.
                    if (!classDeclaration.IsNone
                        && !classDeclaration.Modifiers.Modifiers.HasFlag(Modifiers.Final)
                        && HasInhertiors(classDeclaration))
                    {
                        declaration.AddCodeMarker(InheritedTypeMarker, this, declaration.IdentifierCodeSpan());
                    }

                    // The continue keeps a class declaration from also being tested as a member
                    // declaration.
                    continue;
                }

                if (declaration.Is<IMemberDeclaration>())
                {
                    var memberDeclaration = declaration.As<IMemberDeclaration>();
                    if (!memberDeclaration.IsNone
                        && HasOverridingMembers(memberDeclaration))
                    {
                        declaration.AddCodeMarker(OverriddenMembersMarker, this, declaration.IdentifierCodeSpan());
                    }

                    continue;
                }
            }
        }

        #endregion

        /// <summary>
        /// Determines whether the specified memberDeclaration has overriding members.
        /// </summary>
        /// <param name="memberDeclaration">The member declaration.</param>
        private bool HasOverridingMembers(IMemberDeclaration memberDeclaration)
        {
            var member = memberDeclaration.Member() as LanguageFrontendRoslyn.RoslynMemberBase;
            if (member != null)
            {
                // Only overridable or implementable symbols are searched; any other member returns
                // false without a hierarchy query, and Any() stops at the first overriding member
                // found.
                if(member.Symbol.IsOverridable() || member.Symbol.IsImplementable())
                    return HierarchyNavigationHelper.FindOverridingMembers(Model, member).Any();
            }
            return false;
        }

        /// <summary>
        /// Determines whether the specified typeDeclaration has inheritors.
        /// </summary>
        /// <param name="typeDeclaration">The type declaration.</param>
        private bool HasInhertiors(ITypeDeclaration typeDeclaration)
        {
            // A class type that is not a RoslynClassType gets no marker.
            var type = typeDeclaration.Classtype() as LanguageFrontendRoslyn.RoslynClassType;
            if (type == null)
                return false;
            return HierarchyNavigationHelper.FindInheritors(Model, type).Any();
        }
    }
}
