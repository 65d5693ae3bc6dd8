/*
 * Defines the CSS code-style settings object, exported through MEF under both the shared and the
 * user settings contracts. It groups four formatter sections as serialized members in a fixed
 * order and points previews at the CSS string resources.
 */
using System.ComponentModel.Composition;
using System.Resources;
using System.Runtime.Serialization;
using Telerik.JustCode.CodeStyleSettings.Common;
using Telerik.JustCode.Settings;

namespace Telerik.JustCode.CodeStyleSettings.Css
{
    [DataContract(Namespace = "")]
    [Export(typeof(ISharedSettingObject))]
    [Export(typeof(IUserSettingsObject))]
    public class CssCodeStyleSettings : CssBasedLanguagesCodeStyleSettings
    {
        /// <summary>
        /// Overrides the base hook so that previews read from the resource manager generated for
        /// CssStrings.
        /// </summary>
        protected override ResourceManager PreviewResourceManager
        {
            get
            {
                return CssStrings.ResourceManager;
            }
        }

        /// <summary>
        /// Order sets the sequence in which the data-contract serializer writes these members:
        /// spaces, new lines, blank lines, then brace positions.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 1)]
        public CssFormatterSpacesSettings SpacesSettings = new CssFormatterSpacesSettings();

        [DataMember(EmitDefaultValue = false, Order = 2)]
        public CssFormatterNewLineSettings NewLines = new CssFormatterNewLineSettings();

        [DataMember(EmitDefaultValue = false, Order = 3)]
        public CssFormatterBlankLineSettings BlankLines = new CssFormatterBlankLineSettings();

        [DataMember(EmitDefaultValue = false, Order = 4)]
        public CssFormatterBracePositionSettings BracePositionSettings = new CssFormatterBracePositionSettings();
    }
}
