using System.Runtime.Serialization;
using Telerik.JustCode.CodeStyleSettings.General;
using Telerik.JustCode.Settings;

namespace Telerik.JustCode.CodeStyleSettings.Roslyn.CSharp
{
    /// <summary>
    /// New-line options for braces, continuation keywords and initializer members. Every default is
    /// true, so braces and else, catch and finally start on new lines unless the user or learned
    /// code changes them.
    /// </summary>
    public class CSharpFormatterNewLineSettings2015 : IStandardDiffMergeStrategy, IRoslynSurrogateSettingObject
    {
		/// <summary>
		/// Gets or sets whether open curly brace of any block declaration (e.g. Class Bodies, Namespace Bodies, Interface Bodies) goes on a newline.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[RoslynCSharpFormattingOptionMetadata("CSharpFormattingOptions", "NewLinesForBracesInTypes")]
        public LearnableBoolCodeStyleOption TypeDeclarationBracesNewLine = true;
        
        /// <summary>
        /// Gets or sets whether open curly brace of an anonymous type declaration goes on a newline.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [RoslynCSharpFormattingOptionMetadata("CSharpFormattingOptions", "NewLinesForBracesInAnonymousTypes")]
		public LearnableBoolCodeStyleOption AnonymousTypeDeclarationBracesNewLine = true;
        
        /// <summary>
        /// Gets or sets whether open curly brace of any method declaration goes on a newline.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [RoslynCSharpFormattingOptionMetadata("CSharpFormattingOptions", "NewLinesForBracesInMethods")]
		public LearnableBoolCodeStyleOption MethodDeclarationBracesNewLine = true;

        /// <summary>
        /// Gets or sets whether open curly brace of an anonymous method expression goes on a newline.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [RoslynCSharpFormattingOptionMetadata("CSharpFormattingOptions", "NewLinesForBracesInAnonymousMethods")]
		public LearnableBoolCodeStyleOption AnonymousMethodBracesNewLine = true;

        /// <summary>
        /// Gets or sets whether open curly brace of any control flow statement goes on a newline.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [RoslynCSharpFormattingOptionMetadata("CSharpFormattingOptions", "NewLinesForBracesInControlBlocks")]
		public LearnableBoolCodeStyleOption ControlFlowStatementBracesNewLine = true;
        
        /// <summary>
        /// Gets or sets whether open curly brace of an object or collection initializer goes on a newline.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [RoslynCSharpFormattingOptionMetadata("CSharpFormattingOptions", "NewLinesForBracesInObjectCollectionArrayInitializers")]
		public LearnableBoolCodeStyleOption ObjectCollectionInitializerBracesNewLine = true;
        
        /// <summary>
        /// Gets or sets whether open curly brace of any lambda expression body block goes on a newline.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [RoslynCSharpFormattingOptionMetadata("CSharpFormattingOptions", "NewLinesForBracesInLambdaExpressionBody")]
		public LearnableBoolCodeStyleOption LambdaExpressionBodyBracesNewLine = true;

        /// <summary>
        /// Gets or sets whether "else" keyword goes on a new line or on the same line as the if code block.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [RoslynCSharpFormattingOptionMetadata("CSharpFormattingOptions", "NewLineForElse")]
		public LearnableBoolCodeStyleOption ElseNewLine = true;
        
        /// <summary>
        /// Gets or sets whether "catch" keyword goes on a new line or on the same line as the try block.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [RoslynCSharpFormattingOptionMetadata("CSharpFormattingOptions", "NewLineForCatch")]
		public LearnableBoolCodeStyleOption CatchNewLine = true;
        
        /// <summary>
        /// Gets or sets whether "finally" keyword goes on a new line or on the same line as the catch block.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [RoslynCSharpFormattingOptionMetadata("CSharpFormattingOptions", "NewLineForFinally")]
		public LearnableBoolCodeStyleOption FinallyNewLine = true;

		/// <summary>
		/// Gets or sets whether object initializer member assignments go on newlines.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[RoslynCSharpFormattingOptionMetadata("CSharpFormattingOptions", "NewLineForMembersInObjectInit")]
		public LearnableBoolCodeStyleOption ObjectInitializerMembersNewLine = true;

		/// <summary>
		/// Gets or sets whether anonymous member initializers go on newlines.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[RoslynCSharpFormattingOptionMetadata("CSharpFormattingOptions", "NewLineForMembersInAnonymousTypes")]
		public LearnableBoolCodeStyleOption AnonymousTypeMembersNewLine = true;

		/// <summary>
		/// Gets or sets whether expression clauses go on newlines or not.
		/// If true, every expression clause top-level keyword will start a new line.
		/// If false, every expression clause top-level keyword will start on the same line.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[RoslynCSharpFormattingOptionMetadata("CSharpFormattingOptions", "NewLineForClausesInQuery")]
        public LearnableBoolCodeStyleOption QueryExpressionClausesNewLine = true;
    }
}
