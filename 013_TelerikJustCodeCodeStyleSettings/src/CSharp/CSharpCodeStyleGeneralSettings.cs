/*
 * Holds the general C# code-style options as public fields. Each field starts with a default value
 * and carries two attributes: a data-member attribute for serialization, and UI metadata that
 * places it under the "General" group of the "C#CodeStyles" page. Nothing here computes anything.
 * Code outside the class reads the fields directly, and the block-usage options live in a separate
 * nested object.
 */
using System.Runtime.Serialization;
using Telerik.JustCode.CodeStyleSettings.General;
using Telerik.JustCode.Settings;

namespace Telerik.JustCode.CodeStyleSettings.CSharp
{
    [DataContract(Namespace = "")]
    public class CSharpCodeStyleGeneralSettings : IStandardDiffMergeStrategy
    {
        public const string GeneralGroupName = "General";
        private const string BlockUsageGroupName = "Block usage";

        /// <summary>
        /// EmitDefaultValue false skips a field only when it equals its type's CLR default, not
        /// when it equals the initializer shown here. The field name becomes the stored element
        /// name, so renaming a field would leave values saved under the old name unread.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("C#CodeStyles", GeneralGroupName, "Add documentation for generated members", AllowEmptyPreview = true)]
        public LearnableBoolCodeStyleOption AddDocumentation = (LearnableBoolCodeStyleOption)false;

        [CodeStyleOptionUIMetadata("C#CodeStyles", GeneralGroupName, "Adjust lines on autoformat", AllowEmptyPreview = true)]
        [DataMember(EmitDefaultValue = false)]
        public LearnableBoolCodeStyleOption AdjustNewlines = (LearnableBoolCodeStyleOption)true;

        [CodeStyleOptionUIMetadata("C#CodeStyles", GeneralGroupName, "Adjust spaces on autoformat", AllowEmptyPreview = true)]
        [DataMember(EmitDefaultValue = false)]
        public LearnableBoolCodeStyleOption AdjustSpaces = (LearnableBoolCodeStyleOption)true;

        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("C#CodeStyles", GeneralGroupName, "Use 'this' qualifier for field or member accesses", AllowEmptyPreview = true)]
        public LearnableEnumCodeStyleOption<ArrangeThisQualifierBehavior> ArrangeThisQualifier =
            (LearnableEnumCodeStyleOption<ArrangeThisQualifierBehavior>)ArrangeThisQualifierBehavior.Always;


        [CodeStyleOptionUIMetadata("C#CodeStyles", GeneralGroupName, "Use implicitly typed variable declarations", AllowEmptyPreview = true)]
        [DataMember(EmitDefaultValue = false)]
        public LearnableEnumCodeStyleOption<UseImplicitlyTypedVariableBehavior> UseImplicitlyTypedVariable = (LearnableEnumCodeStyleOption<UseImplicitlyTypedVariableBehavior>)UseImplicitlyTypedVariableBehavior.OnlyIfObvious;

        /// <summary>
        /// Serialized as a single nested member, so the block-usage options keep their own contract
        /// instead of being flattened into this one.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public CSharpBlockUsageSettings BlockUsage = new CSharpBlockUsageSettings();
    }
}
