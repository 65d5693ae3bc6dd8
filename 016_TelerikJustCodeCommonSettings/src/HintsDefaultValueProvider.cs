/*
 * Builds the default HintsOption from every code-marker group that the composed group definitions
 * supply. Only groups whose appearance counts as a hint become entries; each is keyed by its
 * display setting key and keeps its language, and it is enabled when the group is visible by
 * default.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Telerik.JustCode.CommonLanguageModel;
using Telerik.JustCode.Settings;
using Telerik.JustCode.Settings.Collections;

namespace Telerik.JustCode.CommonSettings
{
    [Export(typeof(IDefaultValueProvider))]
    class HintsDefaultValueProvider : IDefaultValueProvider
    {
        /// <summary>
        /// Filled by composition; GetDefaultValue needs it set, since iterating a null list throws.
        /// </summary>
        [ImportMany]
        public List<ICodeMarkerGroupDefinition> ModuleCodeMarkerGroupDefinitions { get; set; }

        public Type TargetType
        {
            get
            {
                return typeof(HintsOption);
            }
        }

        public object GetDefaultValue()
        {
            var hints = new CustomDiffMergeDictionary<string, HintBoolOption>();

            var codeMarkerGroups = new List<CodeMarkerGroup>(this.GetAllCodeMarkerGroups(this.ModuleCodeMarkerGroupDefinitions));
            foreach (var codeMarkerGroup in codeMarkerGroups)
            {
                if (codeMarkerGroup.Appearance.IsHint())
                {
                    hints.Add(codeMarkerGroup.DisplaySettingKey, new HintBoolOption(codeMarkerGroup.Language, codeMarkerGroup.VisibleByDefault));
                }
            }

            var hintsOption = new HintsOption() { Value = hints };
            return hintsOption;
        }

        /// <summary>
        /// Lazily flattens each definition's groups in definition order; GetDefaultValue copies the
        /// result into a list before filtering it.
        /// </summary>
        private IEnumerable<CodeMarkerGroup> GetAllCodeMarkerGroups(IEnumerable<ICodeMarkerGroupDefinition> codeMarkeGroupProviders)
        {
            foreach (var codeMarkertGroupDefinition in codeMarkeGroupProviders)
            {
                foreach (var codeMarkerGroup in codeMarkertGroupDefinition.CodeMarkerGroups)
                {
                    yield return codeMarkerGroup;
                }
            }
        }

    }
}
