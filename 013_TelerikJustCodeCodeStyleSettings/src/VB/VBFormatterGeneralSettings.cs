/*
 * Holds the general VB code style options as serializable fields. Each default is written as a
 * plain bool or enum value and reaches its option type through an implicit conversion. Every field
 * carries UI metadata with the same category string and the GeneralGroupName constant. Its
 * DataMember has EmitDefaultValue false, so a member still holding its type's default value is
 * left out of the serialized data.
 */
using System.ComponentModel.Composition;
using System.ComponentModel.Design;
using System.Runtime.Serialization;
using Telerik.JustCode.CodeStyleSettings.General;
using Telerik.JustCode.Settings;
using Telerik.JustCode.Settings.Options;

namespace Telerik.JustCode.CodeStyleSettings.VB
{
    /// <summary>
    /// An empty data contract namespace keeps the serialized member names unqualified by any XML
    /// namespace.
    /// </summary>
    [DataContract(Namespace = "")]
    public class VBFormatterGeneralSettings : IStandardDiffMergeStrategy
    {
        public const string GeneralGroupName = "General";

        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("VBCodeStyles", GeneralGroupName, "Add documentation for generated members", AllowEmptyPreview = true)]
        public LearnableBoolCodeStyleOption AddDocumentation = false;

        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("VBCodeStyles", GeneralGroupName, "Adjust lines on autoformat", AllowEmptyPreview = true)]
        public LearnableBoolCodeStyleOption AdjustNewlines = false;

        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("VBCodeStyles", GeneralGroupName, "Adjust spaces on autoformat", AllowEmptyPreview = true)]
        public LearnableBoolCodeStyleOption AdjustSpaces = false;        

        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("VBCodeStyles", GeneralGroupName, "Use 'me' qualifier for field or member accesses", AllowEmptyPreview = true)]
        public LearnableEnumCodeStyleOption<ArrangeThisQualifierBehavior> ArrangeMeQualifier = ArrangeThisQualifierBehavior.Always;

        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("VBCodeStyles", GeneralGroupName, "Use implicitly typed variable declarations", AllowEmptyPreview = true)]
        public LearnableEnumCodeStyleOption<UseImplicitlyTypedVariableBehavior> UseImplicitlyTypedVariable = UseImplicitlyTypedVariableBehavior.Always;

    }
}
