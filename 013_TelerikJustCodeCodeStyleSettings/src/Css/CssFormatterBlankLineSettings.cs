/*
 * Holds the CSS blank-line counts used after rules and after declarations, each kept as a separate
 * minimum and maximum. Each field is a data-contract member with numeric UI metadata carrying its
 * group, label, bounds and step. AllowEmptyPreview is true on all four, so building their metadata
 * never reads preview resource strings.
 */
using System.Runtime.Serialization;
using Telerik.JustCode.Settings;
using Telerik.JustCode.Settings.Options;
using Telerik.JustCode.CodeStyleSettings.General;

namespace Telerik.JustCode.CodeStyleSettings.Css
{
    [DataContract(Namespace = "")]
    public class CssFormatterBlankLineSettings : IStandardDiffMergeStrategy
    {
        /// <summary>
        /// Public so that every option here, and any UI code that groups them, uses the same group
        /// label.
        /// </summary>
        public const string BlankLinesGroupName = "Blank Lines";

        /// <summary>
        /// These bounds and the step are copied into each option's numeric metadata, so the editor
        /// offers 0 to 100 blank lines in steps of 1.
        /// </summary>
        private const int MinBlankLinesAllowed = 0;
        private const int MaxBlankLinesAllowed = 100;
        private const int BlankLinesChangeStep = 1;

        /// <summary>
        /// EmitDefaultValue = false lets the serializer skip this member while it holds its type's
        /// default value.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [NumericCodeStyleOptionUIMetadata("CssCodeStyles", BlankLinesGroupName, "Minimum lines after rule", AllowEmptyPreview = true, MinValue = MinBlankLinesAllowed, MaxValue = MaxBlankLinesAllowed, ChangeStep = BlankLinesChangeStep)]
        public IntSettingsOption MinNewLinesAfterRule = 0;

        /// <summary>
        /// Defaults to 1, so with the minimum of 0 above, zero or one blank line is kept after a
        /// rule.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [NumericCodeStyleOptionUIMetadata("CssCodeStyles", BlankLinesGroupName, "Maximum lines after rule", AllowEmptyPreview = true, MinValue = MinBlankLinesAllowed, MaxValue = MaxBlankLinesAllowed, ChangeStep = BlankLinesChangeStep)]
        public IntSettingsOption MaxNewLinesAfterRule = 1;

        /// <summary>
        /// Same range and step as the rule limits, applied after each declaration instead.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [NumericCodeStyleOptionUIMetadata("CssCodeStyles", BlankLinesGroupName, "Minimum lines after declaration", AllowEmptyPreview = true, MinValue = MinBlankLinesAllowed, MaxValue = MaxBlankLinesAllowed, ChangeStep = BlankLinesChangeStep)]
        public IntSettingsOption MinNewLinesAfterDeclaration = 0;

        [DataMember(EmitDefaultValue = false)]
        [NumericCodeStyleOptionUIMetadata("CssCodeStyles", BlankLinesGroupName, "Maximum lines after declaration", AllowEmptyPreview = true, MinValue = MinBlankLinesAllowed, MaxValue = MaxBlankLinesAllowed, ChangeStep = BlankLinesChangeStep)]
        public IntSettingsOption MaxNewLinesAfterDeclaration = 1;
    }
}
