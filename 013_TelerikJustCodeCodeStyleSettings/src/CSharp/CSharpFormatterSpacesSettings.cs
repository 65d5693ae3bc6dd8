/*
 * Declares the C# spacing options as one data-contract class. Each public field holds a
 * LearnableBoolCodeStyleOption whose initializer sets its default. Each is marked as a data member
 * that is left out of serialized output when it equals its type's default, and carries a
 * CodeStyleOptionUIMetadata attribute. That attribute always receives the same settings file name
 * and SpacingGroupName, then a subgroup string and a label string taken from the private constants
 * or written inline. The constructor body is empty, so the field initializers alone decide what a
 * new instance holds, and callers read and write options directly through the fields.
 */
using System;
using System.Runtime.Serialization;
using XMLSerializer = System.Xml.Serialization.XmlSerializer;
using System.ComponentModel.Composition;
using System.Xml.Serialization;
using Telerik.JustCode.Settings;
using Telerik.JustCode.CodeStyleSettings.General;
namespace Telerik.JustCode.CodeStyleSettings.CSharp
{
	#region CSharpFormatterSpacesSettings

	/// <summary>
	/// Namespace = "" gives the contract an empty XML namespace, so data written under a different
	/// namespace would not match this type. Members carry no explicit Name or Order, so with
	/// DataContractSerializer each element is named after its field and members are written
	/// alphabetically rather than in declaration order; renaming a field changes the element its
	/// value is stored under. DataContractSerializer skips constructors and field initializers when
	/// reading, so under it an option absent from the input keeps its type's default value, not the
	/// default set here.
	/// </summary>
	[DataContract(Namespace =  "")]
	public class CSharpFormatterSpacesSettings:IStandardDiffMergeStrategy
	{                    
	   /// <summary>
	   /// The only public constant, passed by every option as the second attribute argument. Being
	   /// const, its value is compiled into any referencing assembly, so a changed value reaches
	   /// those assemblies only after they are rebuilt.
	   /// </summary>
	   public const string SpacingGroupName = "Spacing";
	   
	   /// <summary>
	   /// Subgroup string for the two accessor options.
	   /// </summary>
	   private const string SpacingForBracesForAccessors = "Accessors";
	   
	   /// <summary>
	   /// Subgroup string for the five square-bracket and index-comma options of arrays, kept apart
	   /// from the array initializer subgroup.
	   /// </summary>
	   private const string SpacingForArraysGroupName = "Arrays";
	   
	   /// <summary>
	   /// Subgroup string for the five array initializer brace and comma options.
	   /// </summary>
	   private const string SpacingForBracesForArrayInitializers = "Array initializers";
	   
	   /// <summary>
	   /// Subgroup string for the five anonymous class options, the same brace and comma set as the
	   /// two initializer subgroups.
	   /// </summary>
	   private const string SpacingForAnonymousClasses = "Anonymous classes";
	   
	   /// <summary>
	   /// Subgroup string for the three anonymous method brace options; this subgroup has no comma
	   /// options.
	   /// </summary>
	   private const string SpacingForBracesForAnonymousMethods = "Anonymous methods";
	   
	   /// <summary>
	   /// Subgroup string used by one option only, CaseAndDefaultLabelSpaceBeforeOpenBrace.
	   /// </summary>
	   private const string SpacingForBracesForCaseDefaultLabels = "Case & default labels";
	   
	   /// <summary>
	   /// Subgroup string for the four colon and comma options of class declarations.
	   /// </summary>
	   private const string SpacingForClassDeclarationGroupName = "Class declaration";
	   
	   /// <summary>
	   /// Subgroup string for the two colon options of constructor initializers.
	   /// </summary>
	   private const string SpacingForConstructorInitializerGroupName = "Constructor initializer";
	   
	   /// <summary>
	   /// Subgroup string for two explicit lambda options, the inner sides of the braces only.
	   /// </summary>
	   private const string SpacingForBracesForExplicitLambda = "Explicit lambda expressions";
	   
	   /// <summary>
	   /// Subgroup string for the implicit lambda pair, which mirrors the explicit pair's labels
	   /// and defaults.
	   /// </summary>
	   private const string SpacingForBracesForImplicitLambda = "Implicit lambda expressions";
	   
	   /// <summary>
	   /// Subgroup string whose text differs from the constant's name; IndexerSpaceBeforeOpenBrace
	   /// is its only user.
	   /// </summary>
	   private const string SpacingForBracesForIndexers = "Indexing properties";
	   
	   /// <summary>
	   /// Subgroup string for eleven options: the method body brace plus parenthesis and comma
	   /// options for declarations and invocations, not braces alone.
	   /// </summary>
	   private const string SpacingForBracesForMethods = "Methods";
	   
	   /// <summary>
	   /// Subgroup string for the single namespace body brace option.
	   /// </summary>
	   private const string SpacingForBracesForNamespaces = "Namespaces";
	   
	   /// <summary>
	   /// Subgroup string for the five object initializer brace and comma options.
	   /// </summary>
	   private const string SpacingForBracesForObjectInitializers = "Object initializers";
	   
	   /// <summary>
	   /// Subgroup string for twenty-four operator options, one before-and-after pair per operator
	   /// kind, all defaulting to on.
	   /// </summary>
	   private const string SpacingAroundOperatorsGroupName = "Operators";
	   
	   /// <summary>
	   /// Subgroup string for the four block options, each of which sets AllowEmptyPreview; the
	   /// only subgroup using AfterCloseBrace.
	   /// </summary>
	   private const string SpacingForBracesForBlocks = "Other blocks";
	   
	   /// <summary>
	   /// Subgroup string for twenty options, an inner-side pair for the parentheses of each of ten
	   /// keywords, all defaulting to off.
	   /// </summary>
	   private const string SpacingForParenthesizedKeywordsGroupName = "Parenthesized keywords";
	   
	   /// <summary>
	   /// Subgroup string for the three property brace options.
	   /// </summary>
	   private const string SpacingForBracesForProperties = "Properties";
	   
	   /// <summary>
	   /// Subgroup string for the single switch statement brace option.
	   /// </summary>
	   private const string SpacingForBracesForSwitchStatements = "Switch statements";
	   
	   /// <summary>
	   /// Subgroup string for the single type body brace option.
	   /// </summary>
	   private const string SpacingForBracesForTypes = "Types";
	   
	   /// <summary>
	   /// Subgroup string for eight options: angle brackets, commas and constraint colons.
	   /// </summary>
	   private const string SpacingForTypeParametersAndArgumentsGroupName = "Type parameters and arguments";
	   
	   /// <summary>
	   /// Subgroup string for thirteen options that fit no other subgroup, from dots to extra-space
	   /// removal.
	   /// </summary>
	   private const string OtherSpacingOptionsGroupName = "Other spacing options";
	   
		/// <summary>
		/// Subgroup string for the three cast expression parenthesis options.
		/// </summary>
		private const string CastExpressionsGroupName = "Cast expressions";
		
		/// <summary>
		/// Label string passed as the fourth attribute argument by every before-open-brace option,
		/// so editing it relabels that option in all those subgroups.
		/// </summary>
		private const string BeforeOpenBrace = "Before open brace";
		
		/// <summary>
		/// Label for the after-open-brace options of anonymous classes and methods, both
		/// initializers, both lambdas, blocks and properties.
		/// </summary>
		private const string AfterOpenBrace = "After open brace";
		
		/// <summary>
		/// Label string with exactly the same eight users as AfterOpenBrace.
		/// </summary>
		private const string BeforeCloseBrace = "Before close brace";
		
		/// <summary>
		/// Label string used only by BlockSpaceAfterCloseBrace.
		/// </summary>
		private const string AfterCloseBrace = "After close brace";
		
		/// <summary>
		/// Label for the before-comma options of anonymous classes, both initializers, and type
		/// parameters and arguments; other comma options carry inline labels.
		/// </summary>
		private const string BeforeComma = "Before comma";
		
		/// <summary>
		/// Label string with the same four users as BeforeComma; each use pairs it with a different
		/// subgroup string.
		/// </summary>
		private const string AfterComma = "After comma";
		
		#region CodeStyleOptions

		/// <summary>
		/// Defaults to on. Here and below, the bool literal becomes a LearnableBoolCodeStyleOption
		/// through an implicit conversion that type must declare, and EmitDefaultValue = false
		/// omits the member from serialized output when it equals its type's default.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForBracesForAccessors, BeforeOpenBrace)]
		public LearnableBoolCodeStyleOption AccessorSpaceBeforeOpenBrace = true;
		
		/// <summary>
		/// Defaults to on; the only accessor option that is not about a brace.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForBracesForAccessors, "After semicolon in one-line auto-implemented properties")]
		public LearnableBoolCodeStyleOption AccessorSpaceAfterSemicolon = true;
		
		/// <summary>
		/// Defaults to on; first of the five anonymous class options.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForAnonymousClasses, BeforeOpenBrace)]
		public LearnableBoolCodeStyleOption AnonymousClassSpaceBeforeOpenBrace = true;
		
		/// <summary>
		/// Defaults to on, matching the before-open brace option above.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForAnonymousClasses, AfterOpenBrace)]
		public LearnableBoolCodeStyleOption AnonymousClassSpaceAfterOpenBrace = true;
		
		/// <summary>
		/// Defaults to on, so all three brace sides of an anonymous class default to a space.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForAnonymousClasses, BeforeCloseBrace)]
		public LearnableBoolCodeStyleOption AnonymousClassSpaceBeforeCloseBrace = true;
		
		/// <summary>
		/// Defaults to off, the only anonymous class option that does.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForAnonymousClasses, BeforeComma)]
		public LearnableBoolCodeStyleOption AnonymousClassSpaceBeforeComma = false;

		/// <summary>
		/// Defaults to on; with the option above, the default is no space before a comma and one
		/// after.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForAnonymousClasses, AfterComma)]
		public LearnableBoolCodeStyleOption AnonymousClassSpaceAfterComma = true;
		
		/// <summary>
		/// Defaults to on; anonymous methods share the anonymous class brace defaults but have no
		/// comma options.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForBracesForAnonymousMethods, BeforeOpenBrace)]
		public LearnableBoolCodeStyleOption AnonymousMethodSpaceBeforeOpenBrace = true;
		
		/// <summary>
		/// Defaults to on, like every after-open-brace option in this class.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForBracesForAnonymousMethods, AfterOpenBrace)]
		public LearnableBoolCodeStyleOption AnonymousMethodSpaceAfterOpenBrace = true;
		
		/// <summary>
		/// Defaults to on, like every before-close-brace option in this class.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForBracesForAnonymousMethods, BeforeCloseBrace)]
		public LearnableBoolCodeStyleOption AnonymousMethodSpaceBeforeCloseBrace = true;
		
		/// <summary>
		/// Defaults to off, as do the two bracket options that follow; their labels are inline
		/// because no shared constant covers brackets.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForArraysGroupName, "Before opening bracket")]
		public LearnableBoolCodeStyleOption ArrayOpenBracketSpaceBefore = false;
		
		/// <summary>
		/// Defaults to off; the inner side of the opening bracket.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForArraysGroupName, "After opening bracket")]
		public LearnableBoolCodeStyleOption ArrayOpenBracketSpaceAfter = false;
		
		/// <summary>
		/// Defaults to off; this subgroup has no after-closing-bracket option.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForArraysGroupName, "Before closing bracket")]
		public LearnableBoolCodeStyleOption ArrayCloseBracketSpaceBefore = false;
		
		/// <summary>
		/// Defaults to off; paired with the after-comma index option below.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForArraysGroupName, "Before comma in array index")]
		public LearnableBoolCodeStyleOption ArrayCommaInIndexSpaceBefore = false;

		/// <summary>
		/// Defaults to on, the only array option that does, giving one space after an index comma
		/// and none before.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForArraysGroupName, "After comma in array index")]
		public LearnableBoolCodeStyleOption ArrayCommaInIndexSpaceAfter = true;
		
		/// <summary>
		/// Defaults to on; first of five array initializer options whose labels all come from the
		/// shared constants.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForBracesForArrayInitializers, BeforeOpenBrace)]
		public LearnableBoolCodeStyleOption ArrayInitializerSpaceBeforeOpenBrace = true;
		
		/// <summary>
		/// Defaults to on, under the same AfterOpenBrace label as the other brace subgroups.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForBracesForArrayInitializers, AfterOpenBrace)]
		public LearnableBoolCodeStyleOption ArrayInitializerSpaceAfterOpenBrace = true;
		
		/// <summary>
		/// Defaults to on; this subgroup has no after-close-brace option.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForBracesForArrayInitializers, BeforeCloseBrace)]
		public LearnableBoolCodeStyleOption ArrayInitializerSpaceBeforeCloseBrace = true;
		
		/// <summary>
		/// Defaults to off, matching every option that reuses the BeforeComma label.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForBracesForArrayInitializers, BeforeComma)]
		public LearnableBoolCodeStyleOption ArrayInitializerSpaceBeforeComma = false;

		/// <summary>
		/// Defaults to on, matching every option that reuses the AfterComma label.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForBracesForArrayInitializers, AfterComma)]
		public LearnableBoolCodeStyleOption ArrayInitializerSpaceAfterComma = true;
		
		/// <summary>
		/// Defaults to on; the only option in the case and default label subgroup.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForBracesForCaseDefaultLabels, BeforeOpenBrace)]
		public LearnableBoolCodeStyleOption CaseAndDefaultLabelSpaceBeforeOpenBrace = true;
		
		/// <summary>
		/// Defaults to off; all three cast options default to off.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, CastExpressionsGroupName, "After open parenthesis")]
		public LearnableBoolCodeStyleOption CastExpressionSpaceAfterOpenParenthesis = false;
		
		/// <summary>
		/// Defaults to off, the inner side of the closing parenthesis.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, CastExpressionsGroupName, "Before close parenthesis")]
		public LearnableBoolCodeStyleOption CastExpressionSpaceBeforeCloseParenthesis = false;
		
		/// <summary>
		/// Defaults to off; the only cast option for the outer side of a parenthesis.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, CastExpressionsGroupName, "After close parenthesis")]
		public LearnableBoolCodeStyleOption CastExpressionSpaceAfterCloseParenthesis = false;
		
		/// <summary>
		/// Defaults to on; class declaration colons default to a space on both sides.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForClassDeclarationGroupName, "Before colon in class declaration")]
		public LearnableBoolCodeStyleOption ClassDeclarationColonSpaceBefore = true;
		
		/// <summary>
		/// Defaults to on, the after side of the colon pair above.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForClassDeclarationGroupName, "After colon in class declaration")]
		public LearnableBoolCodeStyleOption ClassDeclarationColonSpaceAfter = true;
		
		/// <summary>
		/// Defaults to off, following the shared no-space-before-comma default with an inline
		/// label.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForClassDeclarationGroupName, "Before comma in class declaration")]
		public LearnableBoolCodeStyleOption ClassDeclarationCommaSpaceBefore = false;
		
		/// <summary>
		/// Defaults to on, completing the space-after-only comma default.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForClassDeclarationGroupName, "After comma in class declaration")]
		public LearnableBoolCodeStyleOption ClassDeclarationCommaSpaceAfter = true;
		
		/// <summary>
		/// Defaults to on; constructor initializer colons, like class declaration colons, default
		/// to spaces on both sides.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForConstructorInitializerGroupName, "Before colon in constructor initializer")]
		public LearnableBoolCodeStyleOption ConstructorInitializerColonSpaceBefore = true;
		
		/// <summary>
		/// Defaults to on; the constructor initializer subgroup holds just this colon pair.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForConstructorInitializerGroupName, "After colon in constructor initializer")]
		public LearnableBoolCodeStyleOption ConstructorInitializerColonSpaceAfter = true;
		
		/// <summary>
		/// Defaults to on; explicit lambdas have no before-open-brace option, only the inner brace
		/// sides.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForBracesForExplicitLambda, AfterOpenBrace)]
		public LearnableBoolCodeStyleOption ExplicitLambdaSpaceAfterOpenBrace = true;
		
		/// <summary>
		/// Defaults to on, mirroring the after-open option above.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForBracesForExplicitLambda, BeforeCloseBrace)]
		public LearnableBoolCodeStyleOption ExplicitLambdaSpaceBeforeCloseBrace = true;
		
		/// <summary>
		/// Defaults to on; the two lambda subgroups differ only in their subgroup string.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForBracesForImplicitLambda, AfterOpenBrace)]
		public LearnableBoolCodeStyleOption ImplicitLambdaSpaceAfterOpenBrace = true;
		
		/// <summary>
		/// Defaults to on, matching ExplicitLambdaSpaceBeforeCloseBrace.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForBracesForImplicitLambda, BeforeCloseBrace)]
		public LearnableBoolCodeStyleOption ImplicitLambdaSpaceBeforeCloseBrace = true;
		
		/// <summary>
		/// Defaults to on; the field name says indexer while its subgroup text says indexing
		/// properties.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForBracesForIndexers, BeforeOpenBrace)]
		public LearnableBoolCodeStyleOption IndexerSpaceBeforeOpenBrace = true;
		
		/// <summary>
		/// Defaults to on; the only brace option in the methods subgroup.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForBracesForMethods, BeforeOpenBrace)]
		public LearnableBoolCodeStyleOption MethodBodySpaceBeforeOpenBrace = true;
		
		/// <summary>
		/// Defaults to off; these five declaration options are repeated below for invocations with
		/// identical defaults.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForBracesForMethods, "Before open parenthesis in declaration")]
		public LearnableBoolCodeStyleOption MethodOpenParenthesisInDeclarationSpaceBefore = false;
		
		/// <summary>
		/// Defaults to off; the inner side of a declaration's opening parenthesis.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForBracesForMethods, "After open parenthesis in declaration")]
		public LearnableBoolCodeStyleOption MethodOpenParenthesisInDeclarationSpaceAfter = false;
		
		/// <summary>
		/// Defaults to off; methods have no after-close-parenthesis option in this subgroup.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForBracesForMethods, "Before close parenthesis in declaration")]
		public LearnableBoolCodeStyleOption MethodCloseParenthesisInDeclarationSpaceBefore = false;
		
		/// <summary>
		/// Defaults to off, like every before-comma option in this class.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForBracesForMethods, "Before comma in declaration")]
		public LearnableBoolCodeStyleOption MethodCommaInDeclarationSpaceBefore = false;

		/// <summary>
		/// Defaults to on, like every after-comma option in this class.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForBracesForMethods, "After comma in declaration")]
		public LearnableBoolCodeStyleOption MethodCommaInDeclarationSpaceAfter = true;
		
		/// <summary>
		/// Defaults to off; starts the invocation half of the methods subgroup.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForBracesForMethods, "Before open parenthesis in invocation")]
		public LearnableBoolCodeStyleOption MethodOpenParenthesisInInvocationSpaceBefore = false;
		
		/// <summary>
		/// Defaults to off, same as its declaration counterpart.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForBracesForMethods, "After open parenthesis in invocation")]
		public LearnableBoolCodeStyleOption MethodOpenParenthesisInInvocationSpaceAfter = false;
		
		/// <summary>
		/// Defaults to off, same as MethodCloseParenthesisInDeclarationSpaceBefore.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForBracesForMethods, "Before close parenthesis in invocation")]
		public LearnableBoolCodeStyleOption MethodCloseParenthesisInInvocationSpaceBefore = false;
		
		/// <summary>
		/// Defaults to off; paired with the after-comma invocation option below.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForBracesForMethods, "Before comma in invocation")]
		public LearnableBoolCodeStyleOption MethodCommaInInvocationSpaceBefore = false;

		/// <summary>
		/// Defaults to on; last of the eleven methods options.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForBracesForMethods, "After comma in invocation")]
		public LearnableBoolCodeStyleOption MethodCommaInInvocationSpaceAfter = true;
		
		/// <summary>
		/// Defaults to on; the only namespace option.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForBracesForNamespaces, BeforeOpenBrace)]
		public LearnableBoolCodeStyleOption NamespaceBodySpaceBeforeOpenBrace = true;
		
		/// <summary>
		/// Defaults to on; object initializers repeat the array initializer set with identical
		/// defaults.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForBracesForObjectInitializers, BeforeOpenBrace)]
		public LearnableBoolCodeStyleOption ObjectInitializerSpaceBeforeOpenBrace = true;
		
		/// <summary>
		/// Defaults to on, like its array initializer counterpart.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForBracesForObjectInitializers, AfterOpenBrace)]
		public LearnableBoolCodeStyleOption ObjectInitializerSpaceAfterOpenBrace = true;
		
		/// <summary>
		/// Defaults to on; object initializers likewise lack an after-close-brace option.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForBracesForObjectInitializers, BeforeCloseBrace)]
		public LearnableBoolCodeStyleOption ObjectInitializerSpaceBeforeCloseBrace = true;
		
		/// <summary>
		/// Defaults to off; shares the BeforeComma label with three other subgroups.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForBracesForObjectInitializers, BeforeComma)]
		public LearnableBoolCodeStyleOption ObjectInitializerSpaceBeforeComma = false;

		/// <summary>
		/// Defaults to on; shares the AfterComma label with three other subgroups.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForBracesForObjectInitializers, AfterComma)]
		public LearnableBoolCodeStyleOption ObjectInitializerSpaceAfterComma = true;
		
		/// <summary>
		/// Defaults to on; the operators subgroup is a run of before and after pairs, every one
		/// defaulting to on.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingAroundOperatorsGroupName, "Before assignment operator")]
		public LearnableBoolCodeStyleOption AssignmentOperatorSpaceBefore = true;
		
		/// <summary>
		/// Defaults to on; separate from the namespace alias assignment pair under other spacing
		/// options.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingAroundOperatorsGroupName, "After assignment operator")]
		public LearnableBoolCodeStyleOption AssignmentOperatorSpaceAfter = true;
		
		/// <summary>
		/// Defaults to on; per its label, == and != share this one setting.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingAroundOperatorsGroupName, "Before equality operator (==, !=)")]
		public LearnableBoolCodeStyleOption OperatorEqualitySpaceBefore = true;
		
		/// <summary>
		/// Defaults to on, the after side of the equality pair.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingAroundOperatorsGroupName, "After equality operator (==, !=)")]
		public LearnableBoolCodeStyleOption OperatorEqualitySpaceAfter = true;
		
		/// <summary>
		/// Defaults to on; &amp;&amp; and || share this setting.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingAroundOperatorsGroupName, "Before conditional logical operator (&&, ||)")]
		public LearnableBoolCodeStyleOption OperatorConditionalLogicalSpaceBefore = true;
		
		/// <summary>
		/// Defaults to on; kept apart from the &amp;, | and ^ pair further down.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingAroundOperatorsGroupName, "After conditional logical operator (&&, ||)")]
		public LearnableBoolCodeStyleOption OperatorConditionalLogicalSpaceAfter = true;
		
		/// <summary>
		/// Defaults to on; + and - share this setting.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingAroundOperatorsGroupName, "Before additive operator (+, -)")]
		public LearnableBoolCodeStyleOption OperatorAdditiveSpaceBefore = true;
		
		/// <summary>
		/// Defaults to on, the after side of the additive pair.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingAroundOperatorsGroupName, "After additive operator (+, -)")]
		public LearnableBoolCodeStyleOption OperatorAdditiveSpaceAfter = true;
		
		/// <summary>
		/// Defaults to on; *, / and % share this setting.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingAroundOperatorsGroupName, "Before multiplicative operator (*, /, %)")]
		public LearnableBoolCodeStyleOption OperatorMultiplicativeSpaceBefore = true;
		
		/// <summary>
		/// Defaults to on, the after side of the multiplicative pair.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingAroundOperatorsGroupName, "After multiplicative operator (*, /, %)")]
		public LearnableBoolCodeStyleOption OperatorMultiplicativeSpaceAfter = true;
		
		/// <summary>
		/// Defaults to on; the four relational operators in the label share this setting.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingAroundOperatorsGroupName, "Before relational operator (<, >, <=, >=)")]
		public LearnableBoolCodeStyleOption OperatorRelationalSpaceBefore = true;
		
		/// <summary>
		/// Defaults to on, the after side of the relational pair.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingAroundOperatorsGroupName, "After relational operator (<, >, <=, >=)")]
		public LearnableBoolCodeStyleOption OperatorRelationalSpaceAfter = true;
		
		/// <summary>
		/// Defaults to on; &amp;, | and ^ form this pair, apart from &amp;&amp; and ||.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingAroundOperatorsGroupName, "Before logical operator (&, |, ^)")]
		public LearnableBoolCodeStyleOption OperatorLogicalSpaceBefore = true;
		
		/// <summary>
		/// Defaults to on, the after side of the logical pair.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingAroundOperatorsGroupName, "After logical operator (&, |, ^)")]
		public LearnableBoolCodeStyleOption OperatorLogicalSpaceAfter = true;
		
		/// <summary>
		/// Defaults to on; &lt;&lt; and &gt;&gt; get their own pair, separate from relational &lt;
		/// and &gt;.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingAroundOperatorsGroupName, "Before shift operator (<<, >>)")]
		public LearnableBoolCodeStyleOption OperatorShiftSpaceBefore = true;
		
		/// <summary>
		/// Defaults to on, the after side of the shift pair.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingAroundOperatorsGroupName, "After shift operator (<<, >>)")]
		public LearnableBoolCodeStyleOption OperatorShiftSpaceAfter = true;
		
		/// <summary>
		/// Defaults to on; the null coalescing pair covers ??.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingAroundOperatorsGroupName, "Before null coalescing operator (??)")]
		public LearnableBoolCodeStyleOption OperatorNullCoalescingSpaceBefore = true;
		
		/// <summary>
		/// Defaults to on, the after side of the null coalescing pair.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingAroundOperatorsGroupName, "After null coalescing operator (??)")]
		public LearnableBoolCodeStyleOption OperatorNullCoalescingSpaceAfter = true;
		
		/// <summary>
		/// Defaults to on; the ternary operator gets separate pairs for the question mark and the
		/// colon.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingAroundOperatorsGroupName, "Before question-mark in ternary operator (?)")]
		public LearnableBoolCodeStyleOption QuestionMarkInTernaryOperatorSpaceBefore = true;
		
		/// <summary>
		/// Defaults to on, the after side of the question mark pair.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingAroundOperatorsGroupName, "After question-mark in ternary operator (?)")]
		public LearnableBoolCodeStyleOption QuestionMarkInTernaryOperatorSpaceAfter = true;
		
		/// <summary>
		/// Defaults to on; distinct from the declaration, constructor initializer and constraint
		/// colon pairs.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingAroundOperatorsGroupName, "Before colon in ternary operator (:)")]
		public LearnableBoolCodeStyleOption ColonInTernaryOperatorSpaceBefore = true;
		
		/// <summary>
		/// Defaults to on, the after side of the ternary colon pair.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingAroundOperatorsGroupName, "After colon in ternary operator (:)")]
		public LearnableBoolCodeStyleOption ColonInTernaryOperatorSpaceAfter = true;
				
		/// <summary>
		/// Defaults to on; the last operator pair covers =&gt;.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingAroundOperatorsGroupName, "Before lambda operator (=>)")]
		public LearnableBoolCodeStyleOption OperatorLambdaSpaceBefore = true;
		
		/// <summary>
		/// Defaults to on; closes the twenty-four operator options.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingAroundOperatorsGroupName, "After lambda operator (=>)")]
		public LearnableBoolCodeStyleOption OperatorLambdaSpaceAfter = true;
		
		/// <summary>
		/// Defaults to on; the four block options and RemoveExtraSpace are the only five that set
		/// AllowEmptyPreview = true.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForBracesForBlocks, BeforeOpenBrace,AllowEmptyPreview=true)]
		public LearnableBoolCodeStyleOption BlockSpaceBeforeOpenBrace = true;
		
		/// <summary>
		/// Defaults to on; same AllowEmptyPreview setting as above.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForBracesForBlocks, AfterOpenBrace,AllowEmptyPreview=true)]
		public LearnableBoolCodeStyleOption BlockSpaceAfterOpenBrace = true;
		
		/// <summary>
		/// Defaults to on; same AllowEmptyPreview setting and shared brace label.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForBracesForBlocks, BeforeCloseBrace,AllowEmptyPreview=true)]
		public LearnableBoolCodeStyleOption BlockSpaceBeforeCloseBrace = true;
		
		/// <summary>
		/// Defaults to off, the only brace option that does, and the sole user of AfterCloseBrace.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForBracesForBlocks, AfterCloseBrace,AllowEmptyPreview=true)]
		public LearnableBoolCodeStyleOption BlockSpaceAfterCloseBrace = false;
		
		/// <summary>
		/// Defaults to off; each of the ten keywords here gets an after-open and a before-close
		/// option, all off by default.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForParenthesizedKeywordsGroupName, "After if open parenthesis")]
		public LearnableBoolCodeStyleOption IfOpenParenthesisSpaceAfter = false;
		
		/// <summary>
		/// Defaults to off, the closing side of the if pair.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForParenthesizedKeywordsGroupName, "Before if close parenthesis")]
		public LearnableBoolCodeStyleOption IfCloseParenthesisSpaceBefore = false;
		
		/// <summary>
		/// Defaults to off; the while pair follows the if pattern.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForParenthesizedKeywordsGroupName, "After while open parenthesis")]
		public LearnableBoolCodeStyleOption WhileOpenParenthesisSpaceAfter = false;
		
		/// <summary>
		/// Defaults to off, the closing side of the while pair.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForParenthesizedKeywordsGroupName, "Before while close parenthesis")]
		public LearnableBoolCodeStyleOption WhileCloseParenthesisSpaceBefore = false;
		
		/// <summary>
		/// Defaults to off; semicolons inside a for header have their own options under other
		/// spacing options.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForParenthesizedKeywordsGroupName, "After for open parenthesis")]
		public LearnableBoolCodeStyleOption ForOpenParenthesisSpaceAfter = false;
		
		/// <summary>
		/// Defaults to off, the closing side of the for pair.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForParenthesizedKeywordsGroupName, "Before for close parenthesis")]
		public LearnableBoolCodeStyleOption ForCloseParenthesisSpaceBefore = false;
		
		/// <summary>
		/// Defaults to off; foreach has its own pair, separate from for.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForParenthesizedKeywordsGroupName, "After foreach open parenthesis")]
		public LearnableBoolCodeStyleOption ForEachOpenParenthesisSpaceAfter = false;
		
		/// <summary>
		/// Defaults to off, the closing side of the foreach pair.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForParenthesizedKeywordsGroupName, "Before foreach close parenthesis")]
		public LearnableBoolCodeStyleOption ForEachCloseParenthesisSpaceBefore = false;
		
		/// <summary>
		/// Defaults to off; catch parentheses follow the same pattern.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForParenthesizedKeywordsGroupName, "After catch open parenthesis")]
		public LearnableBoolCodeStyleOption CatchOpenParenthesisSpaceAfter = false;
		
		/// <summary>
		/// Defaults to off, the closing side of the catch pair.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForParenthesizedKeywordsGroupName, "Before catch close parenthesis")]
		public LearnableBoolCodeStyleOption CatchCloseParenthesisSpaceBefore = false;
		
		/// <summary>
		/// Defaults to off; unrelated to the namespace alias assignment options.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForParenthesizedKeywordsGroupName, "After using open parenthesis")]
		public LearnableBoolCodeStyleOption UsingOpenParenthesisSpaceAfter = false;
		
		/// <summary>
		/// Defaults to off, the closing side of the using pair.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForParenthesizedKeywordsGroupName, "Before using close parenthesis")]
		public LearnableBoolCodeStyleOption UsingCloseParenthesisSpaceBefore = false;
		
		/// <summary>
		/// Defaults to off; lock parentheses follow the same pattern.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForParenthesizedKeywordsGroupName, "After lock open parenthesis")]
		public LearnableBoolCodeStyleOption LockOpenParenthesisSpaceAfter = false;
		
		/// <summary>
		/// Defaults to off, the closing side of the lock pair.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForParenthesizedKeywordsGroupName, "Before lock close parenthesis")]
		public LearnableBoolCodeStyleOption LockCloseParenthesisSpaceBefore = false;
		
		/// <summary>
		/// Defaults to off; typeof sits here with the statement keywords.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForParenthesizedKeywordsGroupName, "After typeof open parenthesis")]
		public LearnableBoolCodeStyleOption TypeofOpenParenthesisSpaceAfter = false;
		
		/// <summary>
		/// Defaults to off, the closing side of the typeof pair.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForParenthesizedKeywordsGroupName, "Before typeof close parenthesis")]
		public LearnableBoolCodeStyleOption TypeofCloseParenthesisSpaceBefore = false;
		
		/// <summary>
		/// Defaults to off; sizeof is treated like typeof.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForParenthesizedKeywordsGroupName, "After sizeof open parenthesis")]
		public LearnableBoolCodeStyleOption SizeofOpenParenthesisSpaceAfter = false;
		
		/// <summary>
		/// Defaults to off, the closing side of the sizeof pair.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForParenthesizedKeywordsGroupName, "Before sizeof close parenthesis")]
		public LearnableBoolCodeStyleOption SizeofCloseParenthesisSpaceBefore = false;
		
		/// <summary>
		/// Defaults to off; fixed is the last of the ten keywords.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForParenthesizedKeywordsGroupName, "After fixed open parenthesis")]
		public LearnableBoolCodeStyleOption FixedOpenParenthesisSpaceAfter = false;
		
		/// <summary>
		/// Defaults to off; closes the twenty parenthesized keyword options.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForParenthesizedKeywordsGroupName, "Before fixed close parenthesis")]
		public LearnableBoolCodeStyleOption FixedCloseParenthesisSpaceBefore = false;
		
		/// <summary>
		/// Defaults to on; accessors inside properties have their own subgroup at the top of the
		/// class.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForBracesForProperties, BeforeOpenBrace)]
		public LearnableBoolCodeStyleOption PropertySpaceBeforeOpenBrace = true;
		
		/// <summary>
		/// Defaults to on, matching every after-open-brace option.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForBracesForProperties, AfterOpenBrace)]
		public LearnableBoolCodeStyleOption PropertySpaceAfterOpenBrace = true;
		
		/// <summary>
		/// Defaults to on; properties have no after-close-brace option.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForBracesForProperties, BeforeCloseBrace)]
		public LearnableBoolCodeStyleOption PropertySpaceBeforeCloseBrace = true;
		
		/// <summary>
		/// Defaults to on; separate from the case and default label brace option.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForBracesForSwitchStatements, BeforeOpenBrace)]
		public LearnableBoolCodeStyleOption SwitchStatementSpaceBeforeOpenBrace = true;
		
		/// <summary>
		/// Defaults to on; the only option in the types subgroup.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForBracesForTypes, BeforeOpenBrace)]
		public LearnableBoolCodeStyleOption TypeSpaceBeforeOpenBrace = true;
		
		/// <summary>
		/// Defaults to off; type parameters and type arguments each get an angle bracket pair, all
		/// four off by default.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForTypeParametersAndArgumentsGroupName, "After open type parameter angle bracket")]
		public LearnableBoolCodeStyleOption TypeParametersOpenAngleBracketSpaceAfter = false;
		
		/// <summary>
		/// Defaults to off, the closing side for type parameters.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForTypeParametersAndArgumentsGroupName, "Before close type parameter angle bracket")]
		public LearnableBoolCodeStyleOption TypeParametersCloseAngleBracketSpaceBefore = false;
		
		/// <summary>
		/// Defaults to off; repeats the type parameter pair with the same default.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForTypeParametersAndArgumentsGroupName, "After open type argument angle bracket")]
		public LearnableBoolCodeStyleOption TypeArgumentsOpenAngleBracketSpaceAfter = false;
		
		/// <summary>
		/// Defaults to off, the closing side for type arguments.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForTypeParametersAndArgumentsGroupName, "Before close type argument angle bracket")]
		public LearnableBoolCodeStyleOption TypeArgumentsCloseAngleBracketSpaceBefore = false;
		
		/// <summary>
		/// Defaults to off; the field name mentions only parameters, but its subgroup covers
		/// arguments too.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForTypeParametersAndArgumentsGroupName, BeforeComma)]
		public LearnableBoolCodeStyleOption TypeParameterCommaSpaceBefore = false;

		/// <summary>
		/// Defaults to on; a single comma pair serves the whole subgroup.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForTypeParametersAndArgumentsGroupName, AfterComma)]
		public LearnableBoolCodeStyleOption TypeParameterCommaSpaceAfter = true;
		
		/// <summary>
		/// Defaults to on; constraint colons default to spaces on both sides, like the declaration
		/// colons.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForTypeParametersAndArgumentsGroupName, "Before type parameter constraint colon")]
		public LearnableBoolCodeStyleOption TypeParameterConstraintColonSpaceBefore = true;
		
		/// <summary>
		/// Defaults to on; last of the type parameters and arguments options.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, SpacingForTypeParametersAndArgumentsGroupName, "After type parameter constraint colon")]
		public LearnableBoolCodeStyleOption TypeParameterConstraintColonSpaceAfter = true;
		
		/// <summary>
		/// Defaults to off; first of the thirteen other spacing options.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, OtherSpacingOptionsGroupName, "Before dot")]
		public LearnableBoolCodeStyleOption DotSpaceBefore = false;
		
		/// <summary>
		/// Defaults to off, so neither side of a dot gets a space by default.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, OtherSpacingOptionsGroupName, "After dot")]
		public LearnableBoolCodeStyleOption DotSpaceAfter = false;
		
		/// <summary>
		/// Defaults to on; this pair is specific to namespace alias directives, apart from the
		/// general assignment pair.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, OtherSpacingOptionsGroupName, "Before assignment operator in namespace alias directive")]
		public LearnableBoolCodeStyleOption AssignmentOperatorInNamespaceAliasSpaceBefore = true;
		
		/// <summary>
		/// Defaults to on, the after side of the alias assignment pair.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, OtherSpacingOptionsGroupName, "After assignment operator in namespace alias directive")]
		public LearnableBoolCodeStyleOption AssignmentOperatorInNamespaceAliasSpaceAfter = true;
		
		/// <summary>
		/// Defaults to off; the four parameter parenthesis options all default off and include an
		/// after-close option the methods subgroup lacks.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, OtherSpacingOptionsGroupName, "Before open parenthesis for parameters")]
		public LearnableBoolCodeStyleOption ParametersOpenParenthesisSpaceBefore = false;
		
		/// <summary>
		/// Defaults to off, the inner side of the opening parenthesis.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, OtherSpacingOptionsGroupName, "After open parenthesis for parameters")]
		public LearnableBoolCodeStyleOption ParametersOpenParenthesisSpaceAfter = false;
		
		/// <summary>
		/// Defaults to off, the inner side of the closing parenthesis.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, OtherSpacingOptionsGroupName, "Before close parenthesis for parameters")]
		public LearnableBoolCodeStyleOption ParametersCloseParenthesisSpaceBefore = false;
		
		/// <summary>
		/// Defaults to off; the outer side after the closing parenthesis.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, OtherSpacingOptionsGroupName, "After close parenthesis for parameters")]
		public LearnableBoolCodeStyleOption ParametersCloseParenthesisSpaceAfter = false;
		
		/// <summary>
		/// Defaults to off; for-header semicolons follow the comma default, no space before and one
		/// after.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, OtherSpacingOptionsGroupName, "Before semicolons in for statement")]
		public LearnableBoolCodeStyleOption SemicolonsInForHeaderSpaceBefore = false;
		
		/// <summary>
		/// Defaults to on, the after side of the semicolon pair.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, OtherSpacingOptionsGroupName, "After semicolons in for statement")]
		public LearnableBoolCodeStyleOption SemicolonsInForHeaderSpaceAfter = true;
		
		/// <summary>
		/// Defaults to on; a separate field from the per-keyword parenthesis options above.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, OtherSpacingOptionsGroupName, "After keywords")]
		public LearnableBoolCodeStyleOption KeywordSpace = true;
		
		/// <summary>
		/// Defaults to off; expression parentheses get this one field, while cast, method, keyword
		/// and parameter parentheses have their own.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, OtherSpacingOptionsGroupName, "Inside parenthesis of expressions")]
		public LearnableBoolCodeStyleOption ParenSpace = false;

		/// <summary>
		/// Defaults to on; the last option, and one of five that set AllowEmptyPreview = true.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata(SettingsFileName.CSharpCodeStyleSettingsFileName, SpacingGroupName, OtherSpacingOptionsGroupName, "Keep empty spaces to 1",AllowEmptyPreview=true)]
		public LearnableBoolCodeStyleOption RemoveExtraSpace=true;

		#endregion
		#region ctor

		/// <summary>
		/// Field initializers run before this empty body, so an instance made with new holds every
		/// default above; a serializer that bypasses constructors does not run them.
		/// </summary>
		public CSharpFormatterSpacesSettings()
		{
		}

		#endregion
   
	}
    #endregion
}
