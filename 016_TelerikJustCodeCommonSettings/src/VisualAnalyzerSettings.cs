using System.ComponentModel.Composition;
using System.Runtime.Serialization;
using Telerik.JustCode.Settings;
using Telerik.JustCode.Settings.Options;
using Telerik.JustCode.Settings.UI;

namespace Telerik.JustCode.CommonSettings
{
    /// <summary>
    /// Settings of the editor's code colouring, exported as a user settings object.
    /// </summary>
    [Export(typeof(IUserSettingsObject))]
    [DataContract(Namespace = "")]
    public class VisualAnalyzerSettings : IUserSettingsObject
    {
        [DataMember(EmitDefaultValue = false)]
        [OptionUIMetadata("VisualFeaturesSettings", "Color identifiers")]
        public BoolSettingsOption ColorIdentifiers = true;
    }
}
