/*
 * Holds the Less formatter settings as four nested groups (spaces, new lines, blank lines and
 * brace positions), each created with its defaults when the object is constructed. The class is
 * exported through MEF under both the shared and the user settings contracts, so either import
 * point receives this type.
 */
namespace Telerik.JustCode.CodeStyleSettings.Less
{
    using System.ComponentModel.Composition;
    using System.Resources;
    using System.Runtime.Serialization;
    using Telerik.JustCode.CodeStyleSettings.Common;
    using Telerik.JustCode.Settings;

    [Export(typeof(ISharedSettingObject))]
    [Export(typeof(IUserSettingsObject))]
    [DataContract(Namespace = "")]
    public class LessCodeStyleSettings : CssBasedLanguagesCodeStyleSettings
    {
        #region Properties

        /// <summary>
        /// Overrides the base class's preview resource source with the Less string resources.
        /// </summary>
        protected override ResourceManager PreviewResourceManager
        {
            get
            {
                return LessStrings.ResourceManager;
            }
        }

        /// <summary>
        /// The Order values fix these four groups as elements 1 to 4 in serialized output, and
        /// EmitDefaultValue false leaves out a group that holds its type's default value.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 1)]
        public LessFormatterSpacesSettings SpacesSettings = new LessFormatterSpacesSettings();

        [DataMember(EmitDefaultValue = false, Order = 2)]
        public LessFormatterNewLineSettings NewLines = new LessFormatterNewLineSettings();

        [DataMember(EmitDefaultValue = false, Order = 3)]
        public LessFormatterBlankLineSettings BlankLines = new LessFormatterBlankLineSettings();

        [DataMember(EmitDefaultValue = false, Order = 4)]
        public LessFormatterBracePositionSettings BracePositionSettings = new LessFormatterBracePositionSettings();

        #endregion
    }
}
