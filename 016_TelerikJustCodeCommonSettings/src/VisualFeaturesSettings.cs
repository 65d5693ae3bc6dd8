/*
 * Display toggles for visual features and code analysis, exported through MEF as user settings and
 * split between the "VisualFeaturesSettings" and "CodeAnalysis" UI groups. Each is a boolean
 * option with its own default.
 */
using System.ComponentModel.Composition;
using System.Runtime.Serialization;
using Telerik.JustCode.Settings;
using Telerik.JustCode.Settings.Options;
using Telerik.JustCode.Settings.UI;
using Telerik.JustCode.Settings.Utils;

namespace Telerik.JustCode.CommonSettings
{
    [DataContract(Namespace = "")]
    [Export(typeof(IUserSettingsObject))]
    public class VisualFeaturesSettings : IUserSettingsObject
    {
        [DataMember(EmitDefaultValue = false)]
        [OptionUIMetadata("VisualFeaturesSettings", "Hide VisualStudio smart tags")]
        public BoolSettingsOption HideVisualStudioSmartTags = new BoolSettingsOption(false);

        [DataMember(EmitDefaultValue = false)]
        [OptionUIMetadata("CodeAnalysis", "Show solution analysis report notification")]
        public BoolSettingsOption ShowAnalysisReportPopup = new BoolSettingsOption(true);

        /// <summary>
        /// The only member here with EmitDefaultValue true, so it is written even when the option
        /// is null.
        /// </summary>
        [DataMember(EmitDefaultValue = true)]
        [OptionUIMetadata("VisualFeaturesSettings", "Show marker bar")]
        public BoolSettingsOption ShowInfoStripeBar = new BoolSettingsOption(true);

        [DataMember(EmitDefaultValue = false)]
        [OptionUIMetadata("CodeAnalysis", "Show busy indicator")]
        public BoolSettingsOption ShowBusyIndicator = new BoolSettingsOption(true);

        /// <summary>
        /// Off by default, unlike the analysis report, marker bar and busy indicator options.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [OptionUIMetadata("CodeAnalysis", "Show underlinings for dead code")]
        public BoolSettingsOption ShowUnderliningsForDeadCode = new BoolSettingsOption(false);
    }
}
