/*
 * Lists the build scopes that can be chosen. Each member carries a Description attribute with
 * readable text, and the Never member is shown as "Nothing".
 */
using ComTypes = System.Runtime.InteropServices.ComTypes;

namespace Telerik.JustCode.CommonSettings
{
    public enum BuildOption
    {
        [System.ComponentModel.Description("Whole solution if changed")]
        WholeSolutionIfChanged,
        [System.ComponentModel.Description("Whole solution")]
        WholeSolution,
        [System.ComponentModel.Description("Target projects")]
        TargetProjects,
        [System.ComponentModel.Description("Nothing")]
        Never
    }
}
