/*
 * Defines the C# code style settings object, which MEF exports as both a user settings object and
 * a shared setting object. It holds one sub-settings instance for each formatting area, each
 * created by its field initializer, and stores them as data members in a fixed order. Each 2015
 * variant shares an Order value with its counterpart and is hidden from the UI by IgnoreInUI, so
 * it is stored but not shown.
 */
using System.ComponentModel.Composition;
using System.Resources;
using System.Runtime.Serialization;
using Telerik.JustCode.CodeStyleSettings.General;
using Telerik.JustCode.CodeStyleSettings.Roslyn.CSharp;
using Telerik.JustCode.Settings;

namespace Telerik.JustCode.CodeStyleSettings.CSharp
{
    [DataContract(Namespace = "")]
    [Export(typeof(IUserSettingsObject))]
    [Export(typeof(ISharedSettingObject))]
    public class CSharpCodeStyleSettings : CodeStyleSettingsBase, ISharedSettingObject
    {
        /// <summary>
        /// Gives the base class the CSStrings resources through this overridden property.
        /// </summary>
        protected override ResourceManager PreviewResourceManager => CSStrings.ResourceManager;

        /// <summary>
        /// EmitDefaultValue = false leaves a member out of the written data when it is null, so a
        /// null sub-settings object is not stored at all.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 1)]
        public CSharpCodeStyleGeneralSettings General = new CSharpCodeStyleGeneralSettings();

        [DataMember(EmitDefaultValue = false, Order = 2)]
        public CSharpFormatterIndentationSettings Indentation = new CSharpFormatterIndentationSettings();

        /// <summary>
        /// Shares Order 2 with Indentation. Data contract serialization sorts members with equal
        /// Order alphabetically, so Indentation is written before Indentation2015.
        /// </summary>
        [IgnoreInUI]
        [DataMember(EmitDefaultValue = false, Order = 2)]
        public CSharpFormatterIndentationSettings2015 Indentation2015 = new CSharpFormatterIndentationSettings2015();

        [DataMember(EmitDefaultValue = false, Order = 3)]
        public CSharpFormatterSpacesSettings SpacesSettings = new CSharpFormatterSpacesSettings();

        [IgnoreInUI]
        [DataMember(EmitDefaultValue = false, Order = 3)]
        public CSharpFormatterSpacesSettings2015 SpacesSettings2015 = new CSharpFormatterSpacesSettings2015();

        [DataMember(EmitDefaultValue = false, Order = 4)]
        public CSharpFormatterNewLineSettings NewLines = new CSharpFormatterNewLineSettings();

        [IgnoreInUI]
        [DataMember(EmitDefaultValue = false, Order = 4)]
        public CSharpFormatterNewLineSettings2015 NewLines2015 = new CSharpFormatterNewLineSettings2015();

        [DataMember(EmitDefaultValue = false, Order = 5)]
        public CSharpFormatterBlankLineSettings BlankLines = new CSharpFormatterBlankLineSettings();

        /// <summary>
        /// No member here uses Order 6, so the sequence jumps from 5 to 7.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 7)]
        public CSharpFormatterOrderingSettings Ordering = new CSharpFormatterOrderingSettings();

        [DataMember(EmitDefaultValue = false, Order = 8)]
        public CSharpFormatterBracePositionSettings BracePositionSettings = new CSharpFormatterBracePositionSettings();

        [DataMember(EmitDefaultValue = false, Order = 9)]
        public CSharpFormatterWrappingSettings WrappingSettings = new CSharpFormatterWrappingSettings();

        [IgnoreInUI]
        [DataMember(EmitDefaultValue = false, Order = 9)]
        public CSharpFormatterWrappingSettings2015 WrappingSettings2015 = new CSharpFormatterWrappingSettings2015();

        [DataMember(EmitDefaultValue = false, Order = 10)]
        public CSharpUsingDirectivesSettings UsingDirectivesSettings = new CSharpUsingDirectivesSettings();

        [DataMember(EmitDefaultValue = false, Order = 11)]
        public CSharpNamingConventionsSettings NamingConventionsSettings = new CSharpNamingConventionsSettings();
    }
}
