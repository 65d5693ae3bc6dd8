/*
 * Declares the VB indentation and alignment options. Each one is a learnable boolean created from
 * a literal true or false through an implicit conversion. All of them share the
 * IdentationGroupName constant in their UI metadata. The order of the two attributes differs from
 * field to field, which changes nothing, because attributes on one member carry no order in C#.
 */
using System.ComponentModel.Composition;
using System.ComponentModel.Design;
using System.Runtime.Serialization;
using Telerik.JustCode.CodeStyleSettings.General;
using Telerik.JustCode.Settings;

namespace Telerik.JustCode.CodeStyleSettings.VB
{
    [DataContract(Namespace = "")]
    public class VBFormatterIndentationSettings : IStandardDiffMergeStrategy
    {
        /// <summary>
        /// Each of the nine fields below passes this constant, so changing its value moves all of
        /// them into another group together.
        /// </summary>
        public const string IdentationGroupName = "Indentation";

        [CodeStyleOptionUIMetadata("VBCodeStyles", IdentationGroupName, "Indent anonymous class/array/object initializer body")]
        [DataMember(EmitDefaultValue = false)]
        public LearnableBoolCodeStyleOption InitializersBodyIndent = true;

        /// <summary>
        /// Defaults to false while InitializersBodyIndent above defaults to true, so out of the box
        /// the body option is on and the brace option is off.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("VBCodeStyles", IdentationGroupName, "Indent anonymous class/array/object initializer braces")]
        public LearnableBoolCodeStyleOption BraceIndent = false;

        [CodeStyleOptionUIMetadata("VBCodeStyles", IdentationGroupName, "Indent block contents")]
        [DataMember(EmitDefaultValue = false)]
        public LearnableBoolCodeStyleOption BlockIndent = true;

        [CodeStyleOptionUIMetadata("VBCodeStyles", IdentationGroupName, "Indent case contents")]
        [DataMember(EmitDefaultValue = false)]
        public LearnableBoolCodeStyleOption CaseIndent = true;

        [CodeStyleOptionUIMetadata("VBCodeStyles", IdentationGroupName, "Indent case labels")]
        [DataMember(EmitDefaultValue = false)]
        public LearnableBoolCodeStyleOption CaseLabelIndent = true;
        
        [CodeStyleOptionUIMetadata("VBCodeStyles", IdentationGroupName, "Indent goto labels in leftmost column")]
        [DataMember(EmitDefaultValue = false)]
        public LearnableBoolCodeStyleOption LabelLeftIndent = false;

        [CodeStyleOptionUIMetadata("VBCodeStyles", IdentationGroupName, "Indent lines in multi line statements")]
        [DataMember(EmitDefaultValue = false)]
        public LearnableBoolCodeStyleOption NextLineIndent = false;

        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("VBCodeStyles", IdentationGroupName, "Align multiline call arguments")]
        public LearnableBoolCodeStyleOption ArgumentIndent = true;

        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("VBCodeStyles", IdentationGroupName, "Align multiline method parameters")]
        public LearnableBoolCodeStyleOption ParameterIndent = true;
    }
}
