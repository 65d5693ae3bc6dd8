/*
 * Holds one CSS new-line option, which controls how rule declarations are laid out and defaults to
 * PreserveManual.
 */
using System.Runtime.Serialization;
using Telerik.JustCode.CodeStyleSettings.General;
using Telerik.JustCode.Settings;

namespace Telerik.JustCode.CodeStyleSettings.Css
{
    [DataContract(Namespace = "")]
    public class CssFormatterNewLineSettings : IStandardDiffMergeStrategy
    {
        public const string NewLinesGroupName = "New Lines";

        /// <summary>
        /// The enum default becomes a learnable option through an implicit conversion, as in the
        /// other settings classes.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("CssCodeStyles", NewLinesGroupName, "Rule declarations")]
        public LearnableEnumCodeStyleOption<CssRulesetDeclarationFormatting> DeclarationsFormattingOption = CssRulesetDeclarationFormatting.PreserveManual;
    }
}
