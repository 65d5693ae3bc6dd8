/*
 * A MEF-exported settings object holding one option, which defaults to true through an implicit
 * conversion from bool.
 */
using Telerik.JustCode.Settings;
using Telerik.JustCode.Settings.Options;
using System.ComponentModel.Composition;
using System.Runtime.Serialization;
using Telerik.JustCode.Settings.UI;

namespace Telerik.JustCode.CommonSettings
{
    [Export(typeof(IUserSettingsObject))]
    [DataContract(Namespace = "")]
    public class VisualStudioIntegrationSettings : IUserSettingsObject
    {
        /// <summary>
        /// This member is left out of serialized output when it holds its type's default value.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [OptionUIMetadata("CodeAnalysis", "Disable Visual Studio live semantic errors on start")]
        public BoolSettingsOption DisableVisualStudioLiveSemanticErrors = true;
    }
}
