/*
 * User-level navigation preferences, exported through MEF as IUserSettingsObject. Each public
 * field is a settings option with its default and an OptionUIMetadata group and label for the
 * settings UI. Because EmitDefaultValue is false on every member, an option left null is omitted
 * from the serialized data, while a present option is written whatever its value.
 */
using System.ComponentModel.Composition;
using System.Runtime.Serialization;
using Telerik.JustCode.Settings;
using Telerik.JustCode.Settings.Options;
using Telerik.JustCode.Settings.UI;

namespace Telerik.JustCode.CommonSettings
{
    [DataContract(Namespace = "")]
    [Export(typeof(IUserSettingsObject))]
    public class NavigationSettings : IUserSettingsObject
    {
        /// <summary>
        /// On by default: with a single usage found, navigation goes straight to it.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [OptionUIMetadata("NavigationSettings", "Go to usages: navigate directly to single result")]
        public BoolSettingsOption GoToUsageNavigateOnOneResult = new BoolSettingsOption(true);

        [DataMember(EmitDefaultValue = false)]
        [OptionUIMetadata("NavigationSettings", "Go to inheritor/base: navigate directly to single result")]
        public BoolSettingsOption GoToInheritorNavigateOnOneResult = new BoolSettingsOption(true);

        /// <summary>
        /// The label writes the key combination with &amp;lt; and &amp;gt; entities rather than raw
        /// angle brackets.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [OptionUIMetadata("NavigationSettings", "Go to definition on &lt;Ctrl + Left Click&gt; in editor")]
        public BoolSettingsOption OverrideMiddleMouseButton = new BoolSettingsOption(true);

        [DataMember(EmitDefaultValue = false)]
        [OptionUIMetadata("NavigationSettings", "Automatic decompilation of metadata members")]
        public BoolSettingsOption AutomaticDecompileForMetadataMembers = new BoolSettingsOption(true);

        [DataMember(EmitDefaultValue = false)]
        [OptionUIMetadata("NavigationSettings", "Go to definition on &lt;Middle Click&gt; in editor")]
        public BoolSettingsOption OverrideCtrlLeftMouseButton = new BoolSettingsOption(true);

        /// <summary>
        /// On by default, like every boolean in this class.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [OptionUIMetadata("NavigationSettings", "Navigate in a preview tab")]
        public BoolSettingsOption NavigateInPreviewTab = new BoolSettingsOption(true);

        /// <summary>
        /// The only numeric option here, defaulting to 5 tabs.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [OptionUIMetadata("NavigationSettings", "Max number of tabs in Find Results window:")]
        public IntSettingsOption FindResultsTabsCount = new IntSettingsOption(5);
    }
}
