/*
 * Holds the Less brace-placement options, both shown in the Brace Positions group of the code
 * style UI: whether rules placed on a single line are formatted, which defaults to false, and
 * where a block's brace goes, which defaults to the same line. The defaults come from implicit
 * conversions of plain bool and enum values.
 */
namespace Telerik.JustCode.CodeStyleSettings.Less
{
    using System.Runtime.Serialization;
    using Telerik.JustCode.CodeStyleSettings.Common;
    using Telerik.JustCode.CodeStyleSettings.General;
    using Telerik.JustCode.Settings;

    [DataContract(Namespace = "")]
    public class LessFormatterBracePositionSettings : IStandardDiffMergeStrategy
    {
        public const string BracePositionsGroupName = "Brace Positions";

        [CodeStyleOptionUIMetadata("LessCodeStyles", LessFormatterBracePositionSettings.BracePositionsGroupName, "Format rules placed on a single line")]
        [DataMember(EmitDefaultValue = false)]
        public LearnableBoolCodeStyleOption FormatRulesOnSingleLine = false;

        [CodeStyleOptionUIMetadata("LessCodeStyles", LessFormatterBracePositionSettings.BracePositionsGroupName, "Blocks")]
        [DataMember(EmitDefaultValue = false)]
        public LearnableEnumCodeStyleOption<BracePosition> BlocksBracePosition = BracePosition.SameLine;
    }
}
