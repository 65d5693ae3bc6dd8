/*
 * Lists the JavaScript formatter's spacing options, each a LearnableBoolCodeStyleOption with a
 * bool default and UI metadata that places it under the Spacing group and one of six subgroups.
 * Only SpacingGroupName is public; the subgroup titles are private constants used solely in this
 * class's metadata. Serialization skips null fields because of EmitDefaultValue = false. A field's
 * subgroup is set only by its metadata, not by where it sits in the class.
 */
using Telerik.JustCode.CodeStyleSettings.General;
using Telerik.JustCode.Settings;
using System.Runtime.Serialization;

namespace Telerik.JustCode.CodeStyleSettings.JavaScript
{
    [DataContract(Namespace = "")]
    public class JavaScriptFormatterSpacingSettings : IStandardDiffMergeStrategy
    {
        public const string SpacingGroupName = "Spacing";

        /// <summary>
        /// This subgroup covers function declarations: padding inside the parameter parentheses and
        /// the gap after each parameter comma.
        /// </summary>
        private const string SpacingForMethodDeclaration = "Spacing for method declarations";
        
        /// <summary>
        /// This subgroup covers call sites. It mirrors the declaration subgroup with argument
        /// options and adds the space between the name and the opening parenthesis.
        /// </summary>
        private const string SpacingForMethodCalls = "Spacing for method calls";

        private const string OtherSpacingOptionsGroupName = "Other spacing options";

        private const string SpacingForArrayBracketsGroupName = "Spacing for array brackets";

        private const string SpacingAroundOperatorsGroupName = "Spacing around operators";

        private const string SpacingForVariablesDeclarationGroupName = "Spacing for variable declarations";


        /// <summary>
        /// Defaults to off, so with the defaults a declaration reads function f(a, b): no padding
        /// inside the parentheses, but a space after the comma from ParameterCommaSpace.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("JavaScriptCodeStyles", SpacingGroupName, SpacingForMethodDeclaration, "Insert space within parameter list parentheses")]
        public LearnableBoolCodeStyleOption ParameterSpace = false;
        
        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("JavaScriptCodeStyles", SpacingGroupName, SpacingForMethodDeclaration, "Insert space after each parameter")]
        public LearnableBoolCodeStyleOption ParameterCommaSpace = true;

        /// <summary>
        /// Off by default, so calls render as f(x) rather than f (x).
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("JavaScriptCodeStyles", SpacingGroupName, SpacingForMethodCalls, "Insert space between method name and its opening paranthesis")]
        public LearnableBoolCodeStyleOption MethodCallSpace = false;

        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("JavaScriptCodeStyles", SpacingGroupName, SpacingForMethodCalls, "Insert space within argument list parentheses")]
        public LearnableBoolCodeStyleOption ArgumentSpace = false;

        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("JavaScriptCodeStyles", SpacingGroupName, SpacingForMethodCalls, "Insert space after each argument")]
        public LearnableBoolCodeStyleOption ArgumentCommaSpace = true;

        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("JavaScriptCodeStyles", SpacingGroupName, OtherSpacingOptionsGroupName, "Insert space after keywords")]
        public LearnableBoolCodeStyleOption KeywordSpace = true;

        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("JavaScriptCodeStyles", SpacingGroupName, OtherSpacingOptionsGroupName, "Insert space inside parentheses of expressions")]
        public LearnableBoolCodeStyleOption ParenSpace = false;

        /// <summary>
        /// With KeywordSpace on and this option off by default, a control statement reads if (x),
        /// not if(x) or if ( x ).
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("JavaScriptCodeStyles", SpacingGroupName, OtherSpacingOptionsGroupName, "Insert space inside parentheses for control flow statements")]
        public LearnableBoolCodeStyleOption ConditionSpace = false;

        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("JavaScriptCodeStyles", SpacingGroupName, OtherSpacingOptionsGroupName, "Insert space before block open brace")]
        public LearnableBoolCodeStyleOption OpenBraceSpaceBefore = true;

        /// <summary>
        /// Both array bracket options default to off, giving a[0] rather than a [0] or a[ 0 ].
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("JavaScriptCodeStyles", SpacingGroupName, SpacingForArrayBracketsGroupName, "Insert space before array brackets")]
        public LearnableBoolCodeStyleOption ArrayMethodCallSpace = false;

        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("JavaScriptCodeStyles", SpacingGroupName, SpacingForArrayBracketsGroupName, "Insert space within array brackets")]
        public LearnableBoolCodeStyleOption ArrayArgumentSpace = false;

        /// <summary>
        /// Both operator options default to on, so x = a + b keeps its spaces around = and +.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("JavaScriptCodeStyles", SpacingGroupName, SpacingAroundOperatorsGroupName, "Insert space around assignment operator")]
        public LearnableBoolCodeStyleOption AssignmentOperatorSpace = true;

        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("JavaScriptCodeStyles", SpacingGroupName, SpacingAroundOperatorsGroupName, "Insert space around binary operator")]
        public LearnableBoolCodeStyleOption BinaryOperatorSpace = true;

        /// <summary>
        /// Before and after are separate switches; with their defaults, var a, b gets a space only
        /// after the comma.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("JavaScriptCodeStyles", SpacingGroupName, SpacingForVariablesDeclarationGroupName, "Insert space before comma in variables declaration")]
        public LearnableBoolCodeStyleOption VariableDeclarationCommaSpaceBefore = false;

        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("JavaScriptCodeStyles", SpacingGroupName, SpacingForVariablesDeclarationGroupName, "Insert space after comma in variables declaration")]
        public LearnableBoolCodeStyleOption VariableDeclarationCommaSpaceAfter = true;
    }
}
