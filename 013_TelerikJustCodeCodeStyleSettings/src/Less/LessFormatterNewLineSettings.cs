/*
 * Holds the Less new-line options shown in the New Lines group. One option sets how rule
 * declarations are laid out; it reuses the CSS enum and defaults to preserving manual layout.
 * Seven flags keep variable declarations, property declarations, functions, operations, mixin
 * parameters, mixin arguments and mixin guards on one line, and each defaults to true. All
 * defaults come from implicit conversions of plain bool and enum values.
 */
namespace Telerik.JustCode.CodeStyleSettings.Less
{
    using System.Runtime.Serialization;
    using Telerik.JustCode.CodeStyleSettings.Css;
    using Telerik.JustCode.CodeStyleSettings.General;
    using Telerik.JustCode.Settings;

    /// <summary>
    /// No member sets an Order, so the data contract serializer writes these members alphabetically
    /// by name rather than in declaration order.
    /// </summary>
    [DataContract(Namespace = "")]
    public class LessFormatterNewLineSettings : IStandardDiffMergeStrategy
    {
        public const string NewLinesGroupName = "New Lines";

        #region Properties

        /// <summary>
        /// This shares the CSS ruleset declaration enum, so Less rules offer the same layout
        /// choices as CSS, starting from PreserveManual.
        /// </summary>
        [CodeStyleOptionUIMetadata("LessCodeStyles", LessFormatterNewLineSettings.NewLinesGroupName, "Rule declarations")]
        [DataMember(EmitDefaultValue = false)]
        public LearnableEnumCodeStyleOption<CssRulesetDeclarationFormatting> DeclarationsFormattingOption = CssRulesetDeclarationFormatting.PreserveManual;

        /// <summary>
        /// The order of the two attributes has no effect, and each flag is left out of serialized
        /// output when it holds its type's default value.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("LessCodeStyles", LessFormatterNewLineSettings.NewLinesGroupName, "Format variable declarations on a single line")]
        public LearnableBoolCodeStyleOption FormatVariableDeclarationInOneLineOption = true;

        [CodeStyleOptionUIMetadata("LessCodeStyles", LessFormatterNewLineSettings.NewLinesGroupName, "Format property declarations on a single line")]
        [DataMember(EmitDefaultValue = false)]
        public LearnableBoolCodeStyleOption FormatPropertyDeclarationInOneLineOption = true;

        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("LessCodeStyles", LessFormatterNewLineSettings.NewLinesGroupName, "Format functions on a single line")]
        public LearnableBoolCodeStyleOption FormatFunctionExpressionInOneLineOption = true;

        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("LessCodeStyles", LessFormatterNewLineSettings.NewLinesGroupName, "Format operations on a single line")]
        public LearnableBoolCodeStyleOption FormatOperationsInOneLineOption = true;

        [CodeStyleOptionUIMetadata("LessCodeStyles", LessFormatterNewLineSettings.NewLinesGroupName, "Format mixin declaration parameters on a single line")]
        [DataMember(EmitDefaultValue = false)]
        public LearnableBoolCodeStyleOption FormatMixinParametersInOneLineOption = true;

        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("LessCodeStyles", LessFormatterNewLineSettings.NewLinesGroupName, "Format mixin invocation arguments on a single line")]
        public LearnableBoolCodeStyleOption FormatMixinArgumentsInOneLineOption = true;
        
        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("LessCodeStyles", LessFormatterNewLineSettings.NewLinesGroupName, "Format mixin guard declarations on a single line")]
        public LearnableBoolCodeStyleOption FormatMixinGuardsInOneLineOption = true;

        #endregion
    }
}
