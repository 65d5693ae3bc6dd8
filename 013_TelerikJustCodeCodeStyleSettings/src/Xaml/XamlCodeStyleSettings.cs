/*
 * Exposes XAML code style settings to MEF as both a user and a shared settings object, extending
 * the XML-based base settings with General and Indentation groups serialized by data contract.
 */
using System.ComponentModel.Composition;
using System.Resources;
using System.Runtime.Serialization;
using Telerik.JustCode.CodeStyleSettings.Common;
using Telerik.JustCode.Settings;

namespace Telerik.JustCode.CodeStyleSettings.Xaml
{
	/// <summary>
	/// This class implements the xaml code styles settings.
	/// </summary>
	[Export(typeof(IUserSettingsObject))]
	[Export(typeof(ISharedSettingObject))]
	[DataContract(Namespace = "")]
	public class XamlCodeStyleSettings : XmlBasedLanguagesCodeStyleSettings
	{
		protected override ResourceManager PreviewResourceManager
		{
			get
			{
				// Overrides the base class's preview resource manager with the XAML string
				// resources.
				return XamlStrings.ResourceManager;
			}
		}

		/// <summary>
		/// Order 1 writes General before Indentation; EmitDefaultValue=false omits a group only if
		/// it is set to null.
		/// </summary>
		[DataMember(EmitDefaultValue = false, Order = 1)]
		public XamlFormatterCodeStyleGeneralSettings General = new XamlFormatterCodeStyleGeneralSettings();

		[DataMember(EmitDefaultValue = false, Order = 2)]
		public XamlFormatterIndentationSettings Indentation = new XamlFormatterIndentationSettings();
	}
}
