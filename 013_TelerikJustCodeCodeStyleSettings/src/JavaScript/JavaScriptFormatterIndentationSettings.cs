/*
 * Holds the JavaScript formatter's indentation switches as serializable options, each shown in one
 * Indentation group of the JavaScriptCodeStyles page with the label given in its metadata. Every
 * field is a LearnableBoolCodeStyleOption initialized from a bool literal through an implicit
 * conversion. EmitDefaultValue = false leaves a null field out of the serialized data.
 */
using Telerik.JustCode.CodeStyleSettings.General;
using Telerik.JustCode.Settings;
using System.Runtime.Serialization;

namespace Telerik.JustCode.CodeStyleSettings.JavaScript
{
    [DataContract(Namespace = "")]
    public class JavaScriptFormatterIndentationSettings : IStandardDiffMergeStrategy
    {
        /// <summary>
        /// Every option below passes this as its group argument, so renaming it moves all seven
        /// together.
        /// </summary>
        public const string IdentationGroupName = "Indentation";

        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("JavaScriptCodeStyles", IdentationGroupName, "Indent case contents")]
        public LearnableBoolCodeStyleOption CaseIndent = true;

        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("JavaScriptCodeStyles", IdentationGroupName, "Indent case labels")]
        public LearnableBoolCodeStyleOption CaseLabelIndent = true;

        /// <summary>
        /// This is one of two options here that default to off; ChainedMethodsIndent is the other.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("JavaScriptCodeStyles", IdentationGroupName, "Indent labels in leftmost column")]
        public LearnableBoolCodeStyleOption LabelLeftIndent = false;

        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("JavaScriptCodeStyles", IdentationGroupName, "Indent lines in multi line statements")]
        public LearnableBoolCodeStyleOption NextLineIndent = true;

        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("JavaScriptCodeStyles", IdentationGroupName, "Indent lines in multi line chained methods under the first one")]
        public LearnableBoolCodeStyleOption ChainedMethodsIndent = false;

        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("JavaScriptCodeStyles", IdentationGroupName, "Align multiline call arguments")]
        public LearnableBoolCodeStyleOption ArgumentIndent = true;

        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("JavaScriptCodeStyles", IdentationGroupName, "Align multiline method parameters")]
        public LearnableBoolCodeStyleOption ParameterIndent = true;
    }
}
