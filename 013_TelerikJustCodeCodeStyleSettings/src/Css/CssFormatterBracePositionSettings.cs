/*
 * Holds the CSS brace settings: whether rules placed on a single line get formatted, off by
 * default, and where block braces go, NextLine by default.
 */
using System.Runtime.Serialization;
using Telerik.JustCode.CodeStyleSettings.Common;
using Telerik.JustCode.CodeStyleSettings.General;
using Telerik.JustCode.Settings;

namespace Telerik.JustCode.CodeStyleSettings.Css
{
    [DataContract(Namespace = "")]
    public class CssFormatterBracePositionSettings : IStandardDiffMergeStrategy
    {
        public const string BracePositionsGroupName = "Brace Positions";

        /// <summary>
        /// Unlike the C# options, these attributes pass a single group name before the label and do
        /// not set AllowEmptyPreview.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("CssCodeStyles", BracePositionsGroupName, "Format rules placed on a single line")]
        public LearnableBoolCodeStyleOption FormatRulesOnSingleLine = false;

        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("CssCodeStyles", BracePositionsGroupName, "Blocks")]
        public LearnableEnumCodeStyleOption<BracePosition> BlocksBracePosition = BracePosition.NextLine;
    }
}
