/*
 * Holds the C# formatter's indentation and alignment options under the "Indentation" group of the
 * "C#CodeStyles" page. Each field is a learnable on/off option with a default value and a
 * data-member attribute, so it is persisted with the rest of the settings. LabelLeftIndent is the
 * only option that starts false; the other eight start true. The class has no behavior, and its
 * values are read straight from the fields.
 */
using System.Runtime.Serialization;
using Telerik.JustCode.CodeStyleSettings.General;
using Telerik.JustCode.Settings;

namespace Telerik.JustCode.CodeStyleSettings.CSharp
{
    [DataContract(Namespace = "")]
    public class CSharpFormatterIndentationSettings : IStandardDiffMergeStrategy
    {
        /// <summary>
        /// Because this is a public const, its text is copied into every assembly that uses it at
        /// compile time. Changing the text means those assemblies must be rebuilt to see the new
        /// value.
        /// </summary>
        public const string IdentationGroupName = "Indentation";

        /// <summary>
        /// The field name, not the label text, is what gets stored. Renaming CaseIndent or any
        /// other field here would stop previously saved values from loading into it.
        /// </summary>
        [CodeStyleOptionUIMetadata("C#CodeStyles", IdentationGroupName, "Indent case contents")]
        [DataMember(EmitDefaultValue = false)]
        public LearnableBoolCodeStyleOption CaseIndent = (LearnableBoolCodeStyleOption)true;

        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("C#CodeStyles", IdentationGroupName, "Indent case labels")]
        public LearnableBoolCodeStyleOption CaseLabelIndent = (LearnableBoolCodeStyleOption)true;

        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("C#CodeStyles", IdentationGroupName, "Indent constructor initializers")]
        public LearnableBoolCodeStyleOption ConstructorInitializerIndent = (LearnableBoolCodeStyleOption)true;

        [CodeStyleOptionUIMetadata("C#CodeStyles", IdentationGroupName, "Indent goto labels in leftmost column")]
        [DataMember(EmitDefaultValue = false)]
        public LearnableBoolCodeStyleOption LabelLeftIndent = (LearnableBoolCodeStyleOption)false;

        [CodeStyleOptionUIMetadata("C#CodeStyles", IdentationGroupName, "Indent lines in multiline statements")]
        [DataMember(EmitDefaultValue = false)]
        public LearnableBoolCodeStyleOption NextLineIndent = (LearnableBoolCodeStyleOption)true;

        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("C#CodeStyles", IdentationGroupName, "Indent nested 'using' statements")]
        public LearnableBoolCodeStyleOption NestedUsingsIndent = (LearnableBoolCodeStyleOption)true;
        
        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("C#CodeStyles", IdentationGroupName, "Align multiline call arguments")]
        public LearnableBoolCodeStyleOption ArgumentIndent = (LearnableBoolCodeStyleOption)true;

        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("C#CodeStyles", IdentationGroupName, "Align multiline method parameters")]
        public LearnableBoolCodeStyleOption ParameterIndent = (LearnableBoolCodeStyleOption)true;

        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("C#CodeStyles", IdentationGroupName, "Align multiline array arguments")]
        public LearnableBoolCodeStyleOption ArrayArgumentIndent = (LearnableBoolCodeStyleOption)true;
    }
}
