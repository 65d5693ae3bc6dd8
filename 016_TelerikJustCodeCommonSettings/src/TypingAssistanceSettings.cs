/*
 * Typing assistance settings kept per language: use, format on closing brace and format on
 * semicolon for C#, JavaScript and Less, and use and closing brace only for VB. Three private
 * flags are serialized under the older generic names. Before each save they are recomputed as an
 * OR across the languages. After a load with no stored UserVersion, the generic values are copied
 * into every language. Then UserVersion is set to 2, so files written from then on carry both the
 * per-language and the generic values.
 */
using System.ComponentModel.Composition;
using System.Runtime.Serialization;
using Telerik.JustCode.Settings;
using Telerik.JustCode.Settings.Options;
using Telerik.JustCode.Settings.UI;


namespace Telerik.JustCode.CommonSettings
{
    [DataContract(Namespace = "")]
    [Export(typeof(IUserSettingsObject))]
    public class TypingAssistanceSettings : IUserSettingsObject
    {
        /// <summary>
        /// Version stamped into UserVersion after every load, and compared in OnDeserialized.
        /// </summary>
        [IgnoreDataMember]
        private static readonly int currentVersion = 2;

        /// <summary>
        /// Serialized only for older data: read to seed the per-language fields, and written as a
        /// summary of them.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "UseTypingAssistance")]
        [OptionUIMetadata("GeneralSettings", "Use Typing Assistance")]
        private BoolSettingsOption useTypingAssistance = new BoolSettingsOption(false);

        [DataMember(EmitDefaultValue = false, Name = "FormatOnClosingBrace")]
        [OptionUIMetadata("GeneralSettings", "Format on closing brace")]
        private BoolSettingsOption formatOnClosingBrace = new BoolSettingsOption(false);

        [DataMember(EmitDefaultValue = false, Name = "FormatOnSemicolon")]
        [OptionUIMetadata("GeneralSettings", "Format on semicolon")]
        private BoolSettingsOption formatOnSemicolon = new BoolSettingsOption(false);

        /// <summary>
        /// Group keys used by OptionUIMetadata to gather each language's options under one heading.
        /// </summary>
        [IgnoreDataMember]
        public const string CSharpGroup = "CsTypingAssistance";
        [DataMember(EmitDefaultValue = false, Name = "CSharpUseTypingAssistance")]
        [OptionUIMetadata(CSharpGroup, "Use Typing Assistance")]
        public BoolSettingsOption CSharpUseTypingAssistance = new BoolSettingsOption(false);
        [DataMember(EmitDefaultValue = false, Name = "CSharpFormatOnClosingBrace")]
        [OptionUIMetadata(CSharpGroup, "Format on closing brace")]
        public BoolSettingsOption CSharpFormatOnClosingBrace = new BoolSettingsOption(false);
        [DataMember(EmitDefaultValue = false, Name = "CSharpFormatOnSemicolon")]
        [OptionUIMetadata(CSharpGroup, "Format on semicolon")]
        public BoolSettingsOption CSharpFormatOnSemicolon = new BoolSettingsOption(false);

        [IgnoreDataMember]
        public const string JsGroup = "JsTypingAssistance";
        [DataMember(EmitDefaultValue = false, Name = "JsUseTypingAssistance")]
        [OptionUIMetadata(JsGroup, "Use Typing Assistance")]
        public BoolSettingsOption JsUseTypingAssistance = new BoolSettingsOption(false);
        [DataMember(EmitDefaultValue = false, Name = "JsFormatOnClosingBrace")]
        [OptionUIMetadata(JsGroup, "Format on closing brace")]
        public BoolSettingsOption JsFormatOnClosingBrace = new BoolSettingsOption(false);
        [DataMember(EmitDefaultValue = false, Name = "JsFormatOnSemicolon")]
        [OptionUIMetadata(JsGroup, "Format on semicolon")]
        public BoolSettingsOption JsFormatOnSemicolon = new BoolSettingsOption(false);

        [IgnoreDataMember]
        public const string VbGroup = "VbTypingAssistance";
        /// <summary>
        /// VB has no format-on-semicolon option, so it is skipped in both the summary and the copy
        /// below.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "VbUseTypingAssistance")]
        [OptionUIMetadata(VbGroup, "Use Typing Assistance")]
        public BoolSettingsOption VbUseTypingAssistance = new BoolSettingsOption(false);
        [DataMember(EmitDefaultValue = false, Name = "VbFormatOnClosingBrace")]
        [OptionUIMetadata(VbGroup, "Format on closing brace")]
        public BoolSettingsOption VbFormatOnClosingBrace = new BoolSettingsOption(false);

        [IgnoreDataMember]
        public const string LessGroup = "LessTypingAssistance";
        [DataMember(EmitDefaultValue = false, Name = "LessUseTypingAssistance")]
        [OptionUIMetadata(LessGroup, "Use Typing Assistance")]
        public BoolSettingsOption LessUseTypingAssistance = new BoolSettingsOption(false);
        [DataMember(EmitDefaultValue = false, Name = "LessFormatOnClosingBrace")]
        [OptionUIMetadata(LessGroup, "Format on closing brace")]
        public BoolSettingsOption LessFormatOnClosingBrace = new BoolSettingsOption(false);
        [DataMember(EmitDefaultValue = false, Name = "LessFormatOnSemicolon")]
        [OptionUIMetadata(LessGroup, "Format on semicolon")]
        public BoolSettingsOption LessFormatOnSemicolon = new BoolSettingsOption(false);

        /// <summary>
        /// The -1 default applies only to newly constructed instances. The data contract serializer
        /// runs no field initializers, so data without a UserVersion element leaves this null after
        /// loading.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "UserVersion")]
        private IntSettingsOption userVersion = new IntSettingsOption(-1);

        /// <summary>
        /// Each generic flag becomes true if any language has it on. For example, C# off,
        /// JavaScript on, VB off and Less off makes useTypingAssistance true. The bool results
        /// reach the option fields through an implicit conversion.
        /// </summary>
        [OnSerializing]
        private void OnSerializing(StreamingContext context)
        {
            this.useTypingAssistance = this.CSharpUseTypingAssistance.Value || this.JsUseTypingAssistance.Value || this.VbUseTypingAssistance.Value || this.LessUseTypingAssistance.Value;
            // Only C#, JavaScript and Less have a semicolon option. Less is read through the
            // option-to-bool conversion rather than .Value.
            this.formatOnSemicolon = this.CSharpFormatOnSemicolon.Value || this.JsFormatOnSemicolon.Value || this.LessFormatOnSemicolon;
            this.formatOnClosingBrace = this.CSharpFormatOnClosingBrace.Value || this.JsFormatOnClosingBrace.Value || this.VbFormatOnClosingBrace.Value || this.LessFormatOnClosingBrace.Value;
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            // currentVersion is always 2, so the branch depends only on userVersion being null,
            // that is, on data saved without a UserVersion element.
            if (currentVersion == 2 && this.userVersion == null)
            {
                // The generic option object itself is assigned to each language field, so the
                // languages share that instance. For example, an old file with UseTypingAssistance
                // true turns all four languages on.
                this.CSharpUseTypingAssistance = this.useTypingAssistance;
                this.JsUseTypingAssistance = this.useTypingAssistance;
                this.VbUseTypingAssistance = this.useTypingAssistance;
                this.LessUseTypingAssistance = this.useTypingAssistance;

                this.CSharpFormatOnSemicolon = this.formatOnSemicolon;
                this.JsFormatOnSemicolon = this.formatOnSemicolon;
                this.LessFormatOnSemicolon = this.formatOnSemicolon;

                this.CSharpFormatOnClosingBrace = this.formatOnClosingBrace;
                this.JsFormatOnClosingBrace = this.formatOnClosingBrace;
                this.VbFormatOnClosingBrace = this.formatOnClosingBrace;
                this.LessFormatOnClosingBrace = this.formatOnClosingBrace;
            }
            // Set after every load, so the next save writes UserVersion 2 and later loads skip the
            // copy above.
            this.userVersion = currentVersion;
        }
    }
}
