/*
 * Defines the JavaScript formatter's new-line options under the New Lines group, split into two
 * subgroups named by the private constants. Each option's metadata passes group, subgroup and
 * label in that order, and each field starts from a bool literal converted to
 * LearnableBoolCodeStyleOption.
 */
using Telerik.JustCode.CodeStyleSettings.General;
using Telerik.JustCode.Settings;
using System.Runtime.Serialization;

namespace Telerik.JustCode.CodeStyleSettings.JavaScript
{
    [DataContract(Namespace = "")]
    public class JavaScriptFormatterNewLineSettings : IStandardDiffMergeStrategy
    {
        public const string NewLinesGroupName = "New Lines";

        /// <summary>
        /// Used only as the subgroup argument inside this class, unlike the public top-level group
        /// name.
        /// </summary>
        private const string NewLineOptionsForKeywordsGroupName = "New line options for keywords";

        private const string SimpleStatementPositionGroupName = "Simple statement position in complex statements";


        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("JavaScriptCodeStyles", NewLinesGroupName, SimpleStatementPositionGroupName, "Place single statement, nested in other statement, on a new line")]
        public LearnableBoolCodeStyleOption SimpleStatementOnNewLine = true;
        
        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("JavaScriptCodeStyles", NewLinesGroupName, NewLineOptionsForKeywordsGroupName, "Place \"else\" on new line")]
        public LearnableBoolCodeStyleOption ElseNewline = false;

        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("JavaScriptCodeStyles", NewLinesGroupName, NewLineOptionsForKeywordsGroupName, "Place \"catch\" on new line")]
        public LearnableBoolCodeStyleOption CatchNewline = false;

        /// <summary>
        /// Of the four keyword options, only this one defaults to true, so by default only finally
        /// is placed on a new line, and else, catch and the do statement's while are not.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("JavaScriptCodeStyles", NewLinesGroupName, NewLineOptionsForKeywordsGroupName, "Place \"finally\" on new line")]
        public LearnableBoolCodeStyleOption FinallyNewline = true;

        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("JavaScriptCodeStyles", NewLinesGroupName, NewLineOptionsForKeywordsGroupName, "Place \"while\" in a \"do\" statement on new line")]
        public LearnableBoolCodeStyleOption WhileInDoStatementNewline = false;
    }
}
