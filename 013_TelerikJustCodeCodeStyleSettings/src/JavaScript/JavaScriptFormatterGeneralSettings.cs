/*
 * Top-level serializable JavaScript formatter settings. It holds two learnable on/off flags for
 * adjusting newlines and spaces on autoformat, both defaulting to true, and a nested block-usage
 * settings object.
 */
using System.Runtime.Serialization;
using Telerik.JustCode.CodeStyleSettings.Common;
using Telerik.JustCode.CodeStyleSettings.General;
using Telerik.JustCode.Settings;
using Telerik.JustCode.Settings.Options;

namespace Telerik.JustCode.CodeStyleSettings.JavaScript
{
	[DataContract(Namespace = "")]
	public class JavaScriptFormatterGeneralSettings : IStandardDiffMergeStrategy
	{
		public const string GeneralGroupName = "General";

		[CodeStyleOptionUIMetadata("JavaScriptCodeStyles", GeneralGroupName, "Adjust lines on autoformat", AllowEmptyPreview = true)]
		[DataMember(EmitDefaultValue = false)]
		public LearnableBoolCodeStyleOption AdjustNewlines = true;

		[CodeStyleOptionUIMetadata("JavaScriptCodeStyles", GeneralGroupName, "Adjust spaces on autoformat", AllowEmptyPreview = true)]
		[DataMember(EmitDefaultValue = false)]
		public LearnableBoolCodeStyleOption AdjustSpaces = true;

		/// <summary>
		/// Created at construction so a new instance has block-usage settings from the start; it
		/// has no UI metadata itself because its own members carry that.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		public JavaScriptBlockUsageSettings BlockUsage = new JavaScriptBlockUsageSettings();
	}
}
