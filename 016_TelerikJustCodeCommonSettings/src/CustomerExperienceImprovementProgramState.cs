/*
 * Three-state enum. Undefined is the first member, so it is the default value of the type.
 */
using System.ComponentModel.Composition;
using System.IO.IsolatedStorage;
using Telerik.JustCode.CommonSettings;
using Telerik.JustCode.Settings;
using Telerik.JustCode.Settings.Options;

namespace Telerik.JustCode.CommonSettings
{
    public enum CustomerExperienceImprovementProgramState
    { 
        Undefined,
        Enabled,
        Disabled
    }
}
