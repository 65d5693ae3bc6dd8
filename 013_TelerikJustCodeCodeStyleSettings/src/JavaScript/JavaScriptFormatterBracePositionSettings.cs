/*
 * Serializable JavaScript settings for where braces go in each construct, plus whether block
 * contents are indented. Every brace option is a learnable BracePosition starting at SameLine, and
 * the indent flag starts true. Both conversions go through the option types' implicit operators,
 * so each settings instance gets its own option objects.
 */
using System;
using System.Runtime.Serialization;
using Telerik.JustCode.CodeStyleSettings.Common;
using Telerik.JustCode.CodeStyleSettings.General;
using Telerik.JustCode.Settings;
using Telerik.JustCode.Settings.Options;

namespace Telerik.JustCode.CodeStyleSettings.JavaScript
{
	/// <summary>
	/// The data contract has an empty namespace, and EmitDefaultValue = false on each member leaves
	/// a null option out of the output.
	/// </summary>
	[DataContract(Namespace = "")]
	public class JavaScriptFormatterBracePositionSettings : IStandardDiffMergeStrategy
	{
		/// <summary>
		/// Shared group name passed to every metadata attribute below, so all captions fall under
		/// one group.
		/// </summary>
		public const string BracePositionsGroupName = "Brace Positions";

		/// <summary>
		/// Unlike the other members it has no UI metadata attribute, so it is serialized and
		/// learnable but gets no caption here.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		public LearnableEnumCodeStyleOption<BracePosition> BlocksBracePosition = BracePosition.SameLine;

		/// <summary>
		/// Bool option whose caption ties it to brace positions set to next line indented; it
		/// defaults to true.
		/// </summary>
		[CodeStyleOptionUIMetadata("JavaScriptCodeStyles", BracePositionsGroupName, "Indent block contents when brace positions are next line indented")]
		[DataMember(EmitDefaultValue = false)]
		public LearnableBoolCodeStyleOption BlockContentsIndent = true;

		/// <summary>
		/// DataMember gives no Name, so each field name itself is the serialized element name, and
		/// renaming a field here changes the stored name.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata("JavaScriptCodeStyles", BracePositionsGroupName, "Case label")]
		public LearnableEnumCodeStyleOption<BracePosition> CaseLabelBracePosition = BracePosition.SameLine;


		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata("JavaScriptCodeStyles", BracePositionsGroupName, "Catch clause")]
		public LearnableEnumCodeStyleOption<BracePosition> CatchClauseBracePosition = BracePosition.SameLine;

		[CodeStyleOptionUIMetadata("JavaScriptCodeStyles", BracePositionsGroupName, "Do-While statement")]
		[DataMember(EmitDefaultValue = false)]
		public LearnableEnumCodeStyleOption<BracePosition> DoWhileStatementBracePosition = BracePosition.SameLine;

		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata("JavaScriptCodeStyles", BracePositionsGroupName, "Finally clause")]
		public LearnableEnumCodeStyleOption<BracePosition> FinallyClauseBracePosition = BracePosition.SameLine;

		[CodeStyleOptionUIMetadata("JavaScriptCodeStyles", BracePositionsGroupName, "For statement")]
		[DataMember(EmitDefaultValue = false)]
		public LearnableEnumCodeStyleOption<BracePosition> ForStatementBracePosition = BracePosition.SameLine;

		/// <summary>
		/// The for-each caption is kept apart from the for statement option above.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata("JavaScriptCodeStyles", BracePositionsGroupName, "For each statement")]
		public LearnableEnumCodeStyleOption<BracePosition> ForeachStatementBracePosition = BracePosition.SameLine;

		[CodeStyleOptionUIMetadata("JavaScriptCodeStyles", BracePositionsGroupName, "Function")]
		[DataMember(EmitDefaultValue = false)]
		public LearnableEnumCodeStyleOption<BracePosition> FuntionBracePosition = BracePosition.SameLine;

		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata("JavaScriptCodeStyles", BracePositionsGroupName, "If and if-else statements")]
		public LearnableEnumCodeStyleOption<BracePosition> IfElseBracePosition = BracePosition.SameLine;

		[CodeStyleOptionUIMetadata("JavaScriptCodeStyles", BracePositionsGroupName, "Object literal")]
		[DataMember(EmitDefaultValue = false)]
		public LearnableEnumCodeStyleOption<BracePosition> ObjectLiteralBracePosition = BracePosition.SameLine;

		[CodeStyleOptionUIMetadata("JavaScriptCodeStyles", BracePositionsGroupName, "Switch statement")]
		[DataMember(EmitDefaultValue = false)]
		public LearnableEnumCodeStyleOption<BracePosition> SwitchStatementBracePosition = BracePosition.SameLine;

		[CodeStyleOptionUIMetadata("JavaScriptCodeStyles", BracePositionsGroupName, "Try statement")]
		[DataMember(EmitDefaultValue = false)]
		public LearnableEnumCodeStyleOption<BracePosition> TryStatementBracePosition = BracePosition.SameLine;

		[CodeStyleOptionUIMetadata("JavaScriptCodeStyles", BracePositionsGroupName, "With statement")]
		[DataMember(EmitDefaultValue = false)]
		public LearnableEnumCodeStyleOption<BracePosition> WithStatementBracePosition = BracePosition.SameLine;

		/// <summary>
		/// While statement braces are set apart from the Do-While member above.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata("JavaScriptCodeStyles", BracePositionsGroupName, "While statement")]
		public LearnableEnumCodeStyleOption<BracePosition> WhileStatementBracePosition = BracePosition.SameLine;
	}
}
