/*
 * Defines the C# formatter's new-line options in two parts: fixed boolean constants, and learnable
 * boolean fields persisted through data-contract attributes. Every field sits in the "New Lines"
 * group of the "C#CodeStyles" page. Each one also names a subgroup: attributes, properties,
 * keywords, parentheses, array brackets, nested single statements or constructor initializers.
 * Only AutoImplementedPropertiesOnSeparateLine and ConstructorInitializerOnNewLine start false;
 * the rest start true.
 */
using System.Runtime.Serialization;
using Telerik.JustCode.CodeStyleSettings.General;
using Telerik.JustCode.Settings;

namespace Telerik.JustCode.CodeStyleSettings.CSharp
{
    [DataContract(Namespace = "")]
    public class CSharpFormatterNewLineSettings : IStandardDiffMergeStrategy
    {
        /// <summary>
        /// These seven constants are not data members. They are never stored or loaded with the
        /// settings and no user choice can change them. Being public const, their true value is
        /// compiled directly into any calling code.
        /// </summary>
        public const bool NamespaceNewline = true;
        public const bool TypeNewline = true;
        public const bool MethodNewline = true;
        public const bool PropertyNewline = true;
        public const bool GetterNewline = true;
        public const bool BlockNewline = true;
        public const bool BracesOnOwnLine = true;

        /// <summary>
        /// Only the top-level group name is public. The subgroup names below are private, so they
        /// can appear only inside this class.
        /// </summary>
        public const string NewLinesGroupName = "New Lines";
        private const string NewLineOptionsForAttributesGroupName = "New line options for attributes";
        private const string NewLineOptionsForPropertiesGroupName = "New line options for properties";
        private const string NewLineOptionsForKeywordsGroupName = "New line options for keywords";
        private const string ParenthesisPositionGroupName = "Parenthesis position";
        private const string BracketsPositionGroupName = "Array brackets position";
        private const string SimpleStatementPositionGroupName = "Single statement position when nested in other statement";
        private const string ConstructorInitializerGroupName = "Constructor initializers position";
        private const string OtherNewLineOptions = "Other new lines";

        /// <summary>
        /// Here the attribute takes four strings: the page, the NewLinesGroupName heading, a
        /// subgroup, then the option label. The other option classes pass three.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("C#CodeStyles", NewLinesGroupName, NewLineOptionsForAttributesGroupName, "Place each attribute on a separate line")]
        public LearnableBoolCodeStyleOption AttributesOnSingleLine = (LearnableBoolCodeStyleOption)true;

        [CodeStyleOptionUIMetadata("C#CodeStyles", NewLinesGroupName, NewLineOptionsForPropertiesGroupName, "Place auto-implemented properties body on a separate line")]
        [DataMember(EmitDefaultValue = false)]
        public LearnableBoolCodeStyleOption AutoImplementedPropertiesOnSeparateLine = (LearnableBoolCodeStyleOption)false;

        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("C#CodeStyles", NewLinesGroupName, NewLineOptionsForPropertiesGroupName, "Place one-line accessor bodies on a separate line")]
        public LearnableBoolCodeStyleOption OneLineAccessorBodiesOnSeparateLine = (LearnableBoolCodeStyleOption)true;

        /// <summary>
        /// The else, catch, finally and while options are independent flags, so turning one off
        /// leaves the other three unchanged.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("C#CodeStyles", NewLinesGroupName, NewLineOptionsForKeywordsGroupName, "Place \"else\" on new line")]
        public LearnableBoolCodeStyleOption ElseNewline = (LearnableBoolCodeStyleOption)true;

        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("C#CodeStyles", NewLinesGroupName, NewLineOptionsForKeywordsGroupName, "Place \"catch\" on new line")]
        public LearnableBoolCodeStyleOption CatchNewline = (LearnableBoolCodeStyleOption)true;

        [CodeStyleOptionUIMetadata("C#CodeStyles", NewLinesGroupName, NewLineOptionsForKeywordsGroupName, "Place \"finally\" on new line")]
        [DataMember(EmitDefaultValue = false)]
        public LearnableBoolCodeStyleOption FinallyNewline = (LearnableBoolCodeStyleOption)true;

        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("C#CodeStyles", NewLinesGroupName, NewLineOptionsForKeywordsGroupName, "Place \"while\" on new line")]
        public LearnableBoolCodeStyleOption WhileNewLine = (LearnableBoolCodeStyleOption)true;

        /// <summary>
        /// Parentheses and array brackets each get separate opening and closing options, so the two
        /// ends of a list can be placed differently.
        /// </summary>
        [CodeStyleOptionUIMetadata("C#CodeStyles", NewLinesGroupName, ParenthesisPositionGroupName, "Place opening parenthesis on the same line as identifier")]
        [DataMember(EmitDefaultValue = false)]
        public LearnableBoolCodeStyleOption OpeningParanthesisOnSameLineAsIdentifier = (LearnableBoolCodeStyleOption)true;

        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("C#CodeStyles", NewLinesGroupName, ParenthesisPositionGroupName, "Place closing parenthesis on the same line as identifier")]
        public LearnableBoolCodeStyleOption ClosingParanthesisOnSameLineAsLastParameter = (LearnableBoolCodeStyleOption)true;

        [CodeStyleOptionUIMetadata("C#CodeStyles", NewLinesGroupName, BracketsPositionGroupName, "Place opening brackets on the same line as identifier")]
        [DataMember(EmitDefaultValue = false)]
        public LearnableBoolCodeStyleOption OpeningBracketsOnSameLineAsIdentifier = (LearnableBoolCodeStyleOption)true;

        [CodeStyleOptionUIMetadata("C#CodeStyles", NewLinesGroupName, BracketsPositionGroupName, "Place closing brackets on the same line as last argument")]
        [DataMember(EmitDefaultValue = false)]
        public LearnableBoolCodeStyleOption ClosingBracketsOnSameLineAsLastArgument = (LearnableBoolCodeStyleOption)true;

        /// <summary>
        /// Nested single statements have two separate options, one general and one for switch-case
        /// bodies, and both default to true.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("C#CodeStyles", NewLinesGroupName, SimpleStatementPositionGroupName, "Place single statement, nested in other statement, on a new line")]
        public LearnableBoolCodeStyleOption SimpleStatementOnNewLine = (LearnableBoolCodeStyleOption)true;

        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("C#CodeStyles", NewLinesGroupName, SimpleStatementPositionGroupName, "Place single statement, nested in 'switch'-'case' body, on a new line")]
        public LearnableBoolCodeStyleOption SimpleStatementInSwitchCaseOnNewLine = (LearnableBoolCodeStyleOption)true;

        /// <summary>
        /// When read back with DataContractSerializer, the false initializer is not applied to a
        /// member missing from the data. The field gets its type's CLR default instead.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("C#CodeStyles", NewLinesGroupName, ConstructorInitializerGroupName, "Place constructor initializers on a new line")]
        public LearnableBoolCodeStyleOption ConstructorInitializerOnNewLine = (LearnableBoolCodeStyleOption)false;
    }
}
