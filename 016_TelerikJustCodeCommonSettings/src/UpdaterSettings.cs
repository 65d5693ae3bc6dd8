/*
 * Two update-check preferences in the "GeneralSettings" UI group, exported through MEF as user
 * settings and both on by default.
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
    public class UpdaterSettings : IUserSettingsObject
    {
        [DataMember(EmitDefaultValue = false)]
        [OptionUIMetadata("GeneralSettings", "Automatically check for updates")]
        public BoolSettingsOption AutomaticallyCheckForUpdates = new BoolSettingsOption(true);

        /// <summary>
        /// With EmitDefaultValue false, only a null option is dropped from the output. A false
        /// value is still written.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [OptionUIMetadata("GeneralSettings", "Include internal builds when checking for updates")]
        public BoolSettingsOption IncludeInternalBuildsWhenCheckForUpdates = new BoolSettingsOption(true);
    }
}
