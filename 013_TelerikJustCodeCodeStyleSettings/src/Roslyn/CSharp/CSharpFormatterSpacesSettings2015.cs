using System.Runtime.Serialization;
using Telerik.JustCode.CodeStyleSettings.General;
using Telerik.JustCode.Settings;

namespace Telerik.JustCode.CodeStyleSettings.Roslyn.CSharp
{
	/// <summary>
	/// Spacing options. Paired before and after or within flags are independent, so both can be on
	/// at once. AroundBinaryOperator is an enum option and is not a bool option. The member names
	/// as spelled are the keys and serialized names, so renaming one breaks stored settings and
	/// lookups.
	/// </summary>
	[DataContract(Namespace = "")]
	public class CSharpFormatterSpacesSettings2015 : IStandardDiffMergeStrategy, IRoslynSurrogateSettingObject
	{
		/// <summary>
		/// Gets or sets whether there is a space between the method name and the opening parenthesis of the parameter list in method declarations.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[RoslynCSharpFormattingOptionMetadata("CSharpFormattingOptions", "SpacingAfterMethodDeclarationName")]
        public LearnableBoolCodeStyleOption MethodOpenParenthesisInDeclarationSpaceBefore = false;
        
		/// <summary> Gets or sets whether a space is <b>after</b> the opening parenthesis and <b>before</b> the closing parenthesis of the parameter list in method declarations.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[RoslynCSharpFormattingOptionMetadata("CSharpFormattingOptions", "SpaceWithinMethodDeclarationParenthesis")]
		public LearnableBoolCodeStyleOption WithinParametersListParenthesesOfMethodDeclaration = false;
        
		/// <summary> Gets or sets whether a space is <b>between</b> opening and closing parenthesis of the parameter list in method declarations if the list is empty.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[RoslynCSharpFormattingOptionMetadata("CSharpFormattingOptions", "SpaceBetweenEmptyMethodDeclarationParentheses")]
		public LearnableBoolCodeStyleOption BetweenNoParametersMethodDeclarationPrentheses = false;

        /// <summary>
        /// Gets or sets whether there is a space between the method name and the opening parenthesis of the argument list in method invocations.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [RoslynCSharpFormattingOptionMetadata("CSharpFormattingOptions", "SpaceAfterMethodCallName")]
		public LearnableBoolCodeStyleOption MethodOpenParenthesisInInvocationSpaceBefore = false;
        
		/// <summary> Gets or sets whether a space is <b>after</b> the opening parenthesis and <b>before</b> the closing parenthesis of the argument list in method invocations.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[RoslynCSharpFormattingOptionMetadata("CSharpFormattingOptions", "SpaceWithinMethodCallParentheses")]
		public LearnableBoolCodeStyleOption WithinArgumentsListParenthesesOfMethodInvocation = false;
        
		/// <summary> Gets or sets whether a space is <b>between</b> opening and closing parenthesis of the argument list in method invocations if the list is empty.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[RoslynCSharpFormattingOptionMetadata("CSharpFormattingOptions", "SpaceBetweenEmptyMethodCallParentheses")]
		public LearnableBoolCodeStyleOption BetweenNoArgumentssMethodInvocationPrentheses = false;

		/// <summary>
		/// Gets or sets whether there is a space after a type member colon in type declarations.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[RoslynCSharpFormattingOptionMetadata("CSharpFormattingOptions", "SpaceAfterColonInBaseTypeDeclaration")]
		public LearnableBoolCodeStyleOption AfterColonInTypeDeclarations = true;

		/// <summary>
		/// Gets or sets whether there is a space before a type member colon in type declarations.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[RoslynCSharpFormattingOptionMetadata("CSharpFormattingOptions", "SpaceBeforeColonInBaseTypeDeclaration")]
        public LearnableBoolCodeStyleOption BeforeColonInTypeDeclarations = true;

		/// <summary>
		/// Gets or sets whether there is a space after the comma in each language construct - e.g. parameter/argument lists, array size specifier, etc.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[RoslynCSharpFormattingOptionMetadata("CSharpFormattingOptions", "SpaceAfterComma")]
        public LearnableBoolCodeStyleOption AfterComma = true;
        
		/// <summary>
		/// Gets or sets whether there is a space before the comma in each language construct - e.g. parameter/argument lists, array size specifier, etc.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[RoslynCSharpFormattingOptionMetadata("CSharpFormattingOptions", "SpaceBeforeComma")]
		public LearnableBoolCodeStyleOption BeforeComma = false;

		/// <summary>
		/// Gets or sets the flag whether there is a space after the dot in member access expressions (e.g. Console.WriteLine ( ) ).
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[RoslynCSharpFormattingOptionMetadata("CSharpFormattingOptions", "SpaceAfterDot")]
		public LearnableBoolCodeStyleOption AfterDot = false;

		/// <summary>
		/// Gets or sets the flag whether there is a space before the dot in member access expressions (e.g. Console.WriteLine ( ) ).
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[RoslynCSharpFormattingOptionMetadata("CSharpFormattingOptions", "SpaceBeforeDot")]
		public LearnableBoolCodeStyleOption BeforeDot = false;

		/// <summary>
		/// Gets or sets the flag whether there is a space after each semicolon in statements that have more than one action in them (e.g. for { ... } !!! neither after the last semicolon in the statement nor after the statement's semicolon !!!).
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[RoslynCSharpFormattingOptionMetadata("CSharpFormattingOptions", "SpaceAfterSemicolonsInForStatement")]
        public LearnableBoolCodeStyleOption AfterInForStatementsSemicolons = true;

		/// <summary>
		/// Gets or sets the flag whether there is a space before each semicolon in statements that have more than one action in them (e.g. for { ... }).
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[RoslynCSharpFormattingOptionMetadata("CSharpFormattingOptions", "SpaceBeforeSemicolonsInForStatement")]
		public LearnableBoolCodeStyleOption BeforeInForStatementsSemicolons = false;

		/// <summary>
		/// Gets or sets whether to have surrounding space around binary operators (e.g. 1&nbsp;+&nbsp;2).
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[RoslynCSharpFormattingOptionMetadata("CSharpFormattingOptions", "SpacingAroundBinaryOperator")]
        public LearnableEnumCodeStyleOption<BinaryOperatorSpacingOptions> AroundBinaryOperator = BinaryOperatorSpacingOptions.Single;
        
		/// <summary>
		/// Determines if there is a space before opening square brackets.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[RoslynCSharpFormattingOptionMetadata("CSharpFormattingOptions", "SpaceBeforeOpenSquareBracket")]
        public LearnableBoolCodeStyleOption BeforeOpeningSquareBrackets = false;
        
		/// <summary>
		/// Determines if there is a space between empty square brackets.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[RoslynCSharpFormattingOptionMetadata("CSharpFormattingOptions", "SpaceBetweenEmptySquareBrackets")]
        public LearnableBoolCodeStyleOption WithinEmptySquareBrackets = false;
        
		/// <summary>
		/// Determines if there is a space within non-empty square brackets.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[RoslynCSharpFormattingOptionMetadata("CSharpFormattingOptions", "SpaceWithinSquareBrackets")]
        public LearnableBoolCodeStyleOption WithinNonEmptySquareBrackets = false;
        
		/// <summary> Gets or sets whether a space is <b>after</b> the control flow statement keyword (e.g. if ( ), while ( ), for ( ), using ( ).
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[RoslynCSharpFormattingOptionMetadata("CSharpFormattingOptions", "SpaceAfterControlFlowStatementKeyword")]
		public LearnableBoolCodeStyleOption AfterControlFlowStatementKeyword = true;
        
		/// <summary> Gets or sets whether a space is <b>after</b> the opening parenthesis and <b>before</b> the closing parenthesis of the condition in control flow statements.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[RoslynCSharpFormattingOptionMetadata("CSharpFormattingOptions", "SpaceWithinOtherParentheses")]
		public LearnableBoolCodeStyleOption WithinControlFlowStatementParentheses = false;
        
		/// <summary> Gets or sets whether a space is <b>after</b> the opening parenthesis and <b>before</b> the closing parenthesis in expressions (e.g. used as initializer in variable declarations; executed in parenthesized expressions - (a&nbsp;+&nbsp;b), et cetera).
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[RoslynCSharpFormattingOptionMetadata("CSharpFormattingOptions", "SpaceWithinExpressionParentheses")]
		public LearnableBoolCodeStyleOption WithinExpressionsParentheses = false;
        
		/// <summary> Gets or sets whether a space is <b>after</b> the opening parenthesis and <b>before</b> the closing parenthesis in type casts.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[RoslynCSharpFormattingOptionMetadata("CSharpFormattingOptions", "SpaceWithinCastParentheses")]
		public LearnableBoolCodeStyleOption WithinTypeCastsParentheses = false;
        
		/// <summary> Gets or sets whether a space is <b>after</b> the closing parenthesis in type casts.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[RoslynCSharpFormattingOptionMetadata("CSharpFormattingOptions", "SpaceAfterCast")]
		public LearnableBoolCodeStyleOption AfterTypeCast = true;

		/// <summary>
		/// Gets or sets whether to ignore all "within" settings in declaration statements - e.g. "using ( ... )".
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[RoslynCSharpFormattingOptionMetadata("CSharpFormattingOptions", "SpacesIgnoreAroundVariableDeclaration")]
        public LearnableBoolCodeStyleOption IgnoreSpacesInDeclarationStatements = false;
    }
}
