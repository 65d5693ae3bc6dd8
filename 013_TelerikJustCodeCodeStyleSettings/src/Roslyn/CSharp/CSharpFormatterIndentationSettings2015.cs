using System.Runtime.Serialization;
using Telerik.JustCode.CodeStyleSettings.General;
using Telerik.JustCode.Settings;

namespace Telerik.JustCode.CodeStyleSettings.Roslyn.CSharp
{
	/// <summary>
	/// Indentation options. Each initializer converts a plain literal into a learnable option that
	/// starts from that default. With EmitDefaultValue false, members equal to their default value
	/// are left out of serialized data.
	/// </summary>
	[DataContract(Namespace = "")]
	public class CSharpFormatterIndentationSettings2015 : IStandardDiffMergeStrategy, IRoslynSurrogateSettingObject
	{
		/// <summary> Gets or sets whether the open and close braces of any block are placed at the start of a line with the same indentation as the statement that owns the block (Allman style), or not (K&R style).
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[RoslynCSharpFormattingOptionMetadata("CSharpFormattingOptions", "IndentBraces")]
		public LearnableBoolCodeStyleOption BracesIndent = false;

        /// <summary>
        /// Gets or sets the flag whether the whole block within braces will be indented.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [RoslynCSharpFormattingOptionMetadata("CSharpFormattingOptions", "IndentBlock")]
        public LearnableBoolCodeStyleOption BlockIndent = true;

        /// <summary>
        /// Gets or sets the flag whether case labels within switch statement will be indented.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [RoslynCSharpFormattingOptionMetadata("CSharpFormattingOptions", "IndentSwitchSection")]
		public LearnableBoolCodeStyleOption CaseLabelsIndent = true;

        /// <summary>
        /// Gets or sets the flag whether all statements within switch section blocks (not only labeled) are indented.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [RoslynCSharpFormattingOptionMetadata("CSharpFormattingOptions", "IndentSwitchCaseSection")]
		public LearnableBoolCodeStyleOption CaseContentsIndent = true;

        /// <summary>
        /// Gets or sets whether to indent labels in comparison to the previous statement.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [RoslynCSharpFormattingOptionMetadata("CSharpFormattingOptions", "LabelPositioning")]
        public LearnableEnumCodeStyleOption<LabelIndentOption> LabelIndent = LabelIndentOption.NoIndent;
	}
}
