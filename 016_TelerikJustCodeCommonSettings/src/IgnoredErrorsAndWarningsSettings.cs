/*
 * Solution-scoped user settings, exported through MEF as ISolutionUserSettingsObject. It keeps the
 * ignored errors and warnings, keyed by relative file path.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Runtime.Serialization;
using Telerik.JustCode.BaseClassLibraryExtensions;
using Telerik.JustCode.Settings;
using Telerik.JustCode.Settings.UI;

namespace Telerik.JustCode.CommonSettings
{
    [DataContract(Namespace = "")]
    [Export(typeof(ISolutionUserSettingsObject))]
    public class IgnoredErrorsAndWarningsSettings : ISolutionUserSettingsObject
    {
        [DataMember(EmitDefaultValue = false)]
        public IgnoredErrorsOption IgnoredErrorsAndWarnings = new Dictionary<RelativeFilePath, IgnoredProblemsSet>();
    }
}
