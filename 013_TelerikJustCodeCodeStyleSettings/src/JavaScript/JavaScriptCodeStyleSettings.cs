/*
 * Gathers the JavaScript formatter's code style sections into one data-contract object, exported
 * through MEF both as a shared and as a user settings object. Each section field is created
 * eagerly, so a freshly built instance has no null section, and the DataMember Order values 1 to 7
 * fix the order in which the sections are serialized.
 */
using System.ComponentModel.Composition;
using System.Resources;
using Telerik.JustCode.CodeStyleSettings.General;
using Telerik.JustCode.Settings;
using System.Runtime.Serialization;

namespace Telerik.JustCode.CodeStyleSettings.JavaScript
{
    [DataContract(Namespace = "")]
	[Export(typeof(ISharedSettingObject))]
    [Export(typeof(IUserSettingsObject))]
    public class JavaScriptCodeStyleSettings : CodeStyleSettingsBase, ISharedSettingObject
    {
        /// <summary>
        /// Overrides the base class hook so that the resource manager it exposes is the one from
        /// JavaScriptStrings.
        /// </summary>
        protected override ResourceManager PreviewResourceManager
        {
            get { return JavaScriptStrings.ResourceManager; }
        }

        [DataMember(EmitDefaultValue = false, Order = 1)]
        public JavaScriptFormatterGeneralSettings General = new JavaScriptFormatterGeneralSettings();

        [DataMember(EmitDefaultValue = false, Order = 2)]
        public JavaScriptFormatterIndentationSettings Indentation = new JavaScriptFormatterIndentationSettings();

        [DataMember(EmitDefaultValue = false, Order = 3)]
        public JavaScriptFormatterSpacingSettings Spacing = new JavaScriptFormatterSpacingSettings();

        [DataMember(EmitDefaultValue = false, Order = 4)]
        public JavaScriptFormatterNewLineSettings NewLines = new JavaScriptFormatterNewLineSettings();

        [DataMember(EmitDefaultValue = false, Order = 5)]
        public JavaScriptFormatterBlankLineSettings BlankLines = new JavaScriptFormatterBlankLineSettings();

        [DataMember(EmitDefaultValue = false, Order = 6)]
        public JavaScriptFormatterBracePositionSettings BracePositionSettings = new JavaScriptFormatterBracePositionSettings();

        [DataMember(EmitDefaultValue = false, Order = 7)]
        public JavaScriptFormatterWrappingSettings Wrapping = new JavaScriptFormatterWrappingSettings();
    }
}
