using System.Collections.Generic;
using System.Runtime.Serialization;
using Telerik.JustCode.CodeStyleSettings.Common;
using Telerik.JustCode.CodeStyleSettings.General;
using Telerik.JustCode.Settings;
using Telerik.JustCode.Settings.Options;

namespace Telerik.JustCode.CodeStyleSettings.Xaml
{
	/// <summary>
	/// This class implements the XAML formatting general options
	/// </summary>
	[DataContract(Namespace = "")]
	public class XamlFormatterCodeStyleGeneralSettings : IStandardDiffMergeStrategy
	{
		/// <summary>
		/// Shared as the UI group name by every option attribute below, so renaming it moves all of
		/// them at once.
		/// </summary>
		public const string GeneralGroupName = "General";

		/// <summary>
		/// tag and attributes options
		/// </summary>
		/// <value>
		/// Tag + Attributes settings option
		/// </value>
		[CodeStyleOptionUIMetadata("XamlCodeStyles", XamlFormatterCodeStyleGeneralSettings.GeneralGroupName, "Attributes")]
		[DataMember(EmitDefaultValue = false)]
		public LearnableEnumCodeStyleOption<XmlAttributeFormatting> AttributesFormattingOption = XmlAttributeFormatting.PreserveManual;

		/// <summary>
		/// Gets or sets the empty elements options
		/// </summary>
		/// <value>
		/// The empty elements options
		/// </value>
		[CodeStyleOptionUIMetadata("XamlCodeStyles", XamlFormatterCodeStyleGeneralSettings.GeneralGroupName, "Elements with empty content")]
		[DataMember(EmitDefaultValue = false)]
		public LearnableEnumCodeStyleOption<XmlElementFormatting> ElementsEmptyContentFormattingOption = XmlElementFormatting.PreserveManual;

		/// <summary>
		/// Gets or sets the textual elements options
		/// </summary>
		/// <value>
		/// The textual elements options
		/// </value>
		[CodeStyleOptionUIMetadata("XamlCodeStyles", XamlFormatterCodeStyleGeneralSettings.GeneralGroupName, "Elements with textual content")]
		[DataMember(EmitDefaultValue = false)]
		public LearnableEnumCodeStyleOption<XmlElementFormatting> ElementsPlainTextualContentFormattingOption = XmlElementFormatting.PreserveManual;

		/// <summary>
		/// Exclusions by the SingleLineCondensed rule.
		/// </summary>
		/// <value>
		/// The tags exclusions.
		/// </value>
		[CodeStyleOptionUIMetadata("XamlCodeStyles", XamlFormatterCodeStyleGeneralSettings.GeneralGroupName, "Keep elements on a single line:", AllowEmptyPreview = true)]
		[DataMember(EmitDefaultValue = false)]
		public XmlElementsExclusionsCodeStyleOption ExclusionsOption = new List<StringSettingsOption>() { "Bold", "Figure", "Hyperlink", "Italic", "LineBreak", "Run", "Span", "Underline" };
	}
}
