/*
 * Serializable JavaScript style settings that choose when statement bodies use blocks, with one
 * learnable option per statement kind. Each option starts at BlockUsageBehavior.Always through the
 * option's implicit conversion.
 */
using System.Runtime.Serialization;
using Telerik.JustCode.CodeStyleSettings.Common;
using Telerik.JustCode.CodeStyleSettings.General;
using Telerik.JustCode.Settings;
using Telerik.JustCode.Settings.Options;

namespace Telerik.JustCode.CodeStyleSettings.JavaScript
{
	/// <summary>
	/// Namespace = "" keeps the serialized elements outside any XML namespace, and EmitDefaultValue
	/// = false on the members omits any option that is null.
	/// </summary>
	[DataContract(Namespace = "")]
	public class JavaScriptBlockUsageSettings : IStandardDiffMergeStrategy
	{
		private const string GeneralGroupName = "General";
		private const string BlockUsageGroupName = "Block usage";

		/// <summary>
		/// Each option's metadata attribute names JavaScriptCodeStyles, the General and Block usage
		/// group names, and a caption, with an empty preview allowed.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata("JavaScriptCodeStyles", GeneralGroupName, BlockUsageGroupName, "Use blocks in if-else statements", AllowEmptyPreview = true)]
		public LearnableEnumCodeStyleOption<BlockUsageBehavior> IfStatements = BlockUsageBehavior.Always;

		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata("JavaScriptCodeStyles", GeneralGroupName, BlockUsageGroupName, "Use blocks in for statements", AllowEmptyPreview = true)]
		public LearnableEnumCodeStyleOption<BlockUsageBehavior> ForStatements = BlockUsageBehavior.Always;

		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata("JavaScriptCodeStyles", GeneralGroupName, BlockUsageGroupName, "Use blocks in foreach statements", AllowEmptyPreview = true)]

		public LearnableEnumCodeStyleOption<BlockUsageBehavior> ForEachStatements = BlockUsageBehavior.Always;

		/// <summary>
		/// Attribute order on a member carries no meaning; this one simply lists the metadata
		/// before DataMember.
		/// </summary>
		[CodeStyleOptionUIMetadata("JavaScriptCodeStyles", GeneralGroupName, BlockUsageGroupName, "Use blocks in while statements", AllowEmptyPreview = true)]
		[DataMember(EmitDefaultValue = false)]
		public LearnableEnumCodeStyleOption<BlockUsageBehavior> WhileStatements = BlockUsageBehavior.Always;

		[DataMember(EmitDefaultValue = false)]
		[CodeStyleOptionUIMetadata("JavaScriptCodeStyles", GeneralGroupName, BlockUsageGroupName, "Use blocks in do statements", AllowEmptyPreview = true)]
		public LearnableEnumCodeStyleOption<BlockUsageBehavior> DoStatements = BlockUsageBehavior.Always;
	}
}
