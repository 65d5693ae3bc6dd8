/*
 * Builds the default CodeMarkersAppearanceOption for the settings system. Code marker groups are
 * gathered from three MEF imports: the groups of each module definition, the engine's frontend
 * groups, and directly exported groups. Only error or warning groups are kept, and each one's
 * DisplaySettingKey is mapped to a DisplayOption built from its language and a default display
 * level. All three imports must be satisfied before GetDefaultValue is called.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Telerik.JustCode.CommonLanguageModel;
using Telerik.JustCode.CommonLanguageModel.Data;
using Telerik.JustCode.Settings;
using Telerik.JustCode.Settings.Collections;

namespace Telerik.JustCode.CommonSettings
{
    [Export(typeof(IDefaultValueProvider))]
    internal class WarningErrorsDefaultValueProvider : IDefaultValueProvider
    {
        [ImportMany]
        public List<ICodeMarkerGroupDefinition> ModuleCodeMarkerGroupDefinitions { get; set; }

        [ImportMany]
        public List<CodeMarkerGroup> CodeMarkerGroups { get; set; }

        [Import]
        public IEngineLanguageSupport EngineLanguageSupport { get; set; }

        /// <summary>
        /// Names the option type whose default value this provider builds.
        /// </summary>
        public System.Type TargetType
        {
            get
            {
                return typeof(CodeMarkersAppearanceOption);
            }
        }

        /// <summary>
        /// When no groups are found, the returned option holds an empty dictionary.
        /// </summary>
        public object GetDefaultValue()
        {
            var result = new CustomDiffMergeDictionary<string, DisplayOption>();
            // Module-defined groups come first, then frontend groups, then exported groups, and
            // entries are added to the dictionary in that order.
            List<CodeMarkerGroup> codeMarkerGroups =
                    new List<CodeMarkerGroup>(this.GetAllCodeMarkerGroups(
                            this.ModuleCodeMarkerGroupDefinitions));

            codeMarkerGroups.AddRange(this.EngineLanguageSupport.FrontendCodeMarkerGroups);
            codeMarkerGroups.AddRange(this.CodeMarkerGroups);

            foreach (var codeMarkerGroup in codeMarkerGroups)
            {
                // Groups that are neither errors nor warnings get no entry. A group hidden by
                // default maps to DontShow, a visible error to ShowAsError and a visible warning
                // to ShowAsWarning; for example, a hidden error group still gets an entry, with
                // DontShow.
                if (codeMarkerGroup.Appearance.IsErrorOrWarning())
                {
                    var display = WarningDisplayOption.DontShow;
                    if (codeMarkerGroup.VisibleByDefault)
                    {
                        if (codeMarkerGroup.Appearance.IsError())
                        {
                            display = WarningDisplayOption.ShowAsError;
                        }
                        else
                        {
                            display = WarningDisplayOption.ShowAsWarning;
                        }
                    }

                    result.Add(codeMarkerGroup.DisplaySettingKey, new DisplayOption(codeMarkerGroup.Language, display));
                }
            }
            
            return new CodeMarkersAppearanceOption()
            {
                Value = result
            };
        }

        /// <summary>
        /// Flattens each provider's groups lazily, in provider order, and the caller's List
        /// constructor enumerates the result at once.
        /// </summary>
        private IEnumerable<CodeMarkerGroup> GetAllCodeMarkerGroups(IEnumerable<ICodeMarkerGroupDefinition> codeMarkeGroupProviders)
        {
            foreach (var codeMarkeGroupProvider in codeMarkeGroupProviders)
            {
                foreach (var codeMarkeGroup in codeMarkeGroupProvider.CodeMarkerGroups)
                {
                    yield return codeMarkeGroup;
                }
            }
        }
    }
}
