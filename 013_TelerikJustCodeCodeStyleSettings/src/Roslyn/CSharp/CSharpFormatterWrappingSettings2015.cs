using System.Runtime.Serialization;
using Telerik.JustCode.CodeStyleSettings.General;
using Telerik.JustCode.Settings;

namespace Telerik.JustCode.CodeStyleSettings.Roslyn.CSharp
{
    /// <summary>
    /// Wrapping options. Both default to true, so short blocks and simple statements are kept on
    /// one line.
    /// </summary>
    public class CSharpFormatterWrappingSettings2015 : IStandardDiffMergeStrategy, IRoslynSurrogateSettingObject
    {
		/// <summary>
		/// Gets or sets whether to leave a code block definition e.g. '{ statement }' on a single line.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[RoslynCSharpFormattingOptionMetadata("CSharpFormattingOptions", "WrappingPreserveSingleLine")]
		public LearnableBoolCodeStyleOption LeaveBlockOnSingleLine = true;

        /// <summary>
        /// Gets or sets the flag whether to leave simple statements like "if (someConditionFulfilled) doTheJob();" on a single line.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [RoslynCSharpFormattingOptionMetadata("CSharpFormattingOptions", "WrappingKeepStatementsOnSingleLine")]
		public LearnableBoolCodeStyleOption LeaveStatementsOnSingleLine = true;
    }
}
