/*
 * Abstract serializable base for settings of CSS-based languages. It adds nothing to
 * CodeStyleSettingsBase except the shared-setting interface.
 */
using System.Runtime.Serialization;
using Telerik.JustCode.Settings;
using Telerik.JustCode.CodeStyleSettings.General;

namespace Telerik.JustCode.CodeStyleSettings.Common
{
	[DataContract(Namespace = "")]
	public abstract class CssBasedLanguagesCodeStyleSettings : CodeStyleSettingsBase, ISharedSettingObject
	{
        protected CssBasedLanguagesCodeStyleSettings()
		{
		}
	}
}
