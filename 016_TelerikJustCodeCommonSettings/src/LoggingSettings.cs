/*
 * Exports one user setting, a verbose-logging switch that defaults to off, with UI metadata naming
 * GeneralSettings and the label Enable verbose logging.
 */
using System.ComponentModel.Composition;
using System.Runtime.Serialization;
using Telerik.JustCode.Settings;
using Telerik.JustCode.Settings.Options;
using Telerik.JustCode.Settings.UI;

namespace Telerik.JustCode.CommonSettings
{
    [Export(typeof(IUserSettingsObject))]
    [DataContract(Namespace = "")]
    public class LoggingSettings : IUserSettingsObject
    {
        /// <summary>
        /// EmitDefaultValue = false leaves the member out of serialized data whenever it holds its
        /// type's default value.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [OptionUIMetadata("GeneralSettings", "Enable verbose logging")]
        public BoolSettingsOption EnableVerboseLogging = false;
    }
}
