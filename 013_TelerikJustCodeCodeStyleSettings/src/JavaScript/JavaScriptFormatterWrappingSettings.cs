/*
 * Holds the JavaScript formatter's wrapping options. These are a line-length limit that defaults
 * to 9999, a switch that moves a statement to a new line when it does not fit, and a switch for
 * single-line initializers.
 */
using Telerik.JustCode.CodeStyleSettings.General;
using Telerik.JustCode.Settings;
using Telerik.JustCode.Settings.Options;
using System.Runtime.Serialization;

namespace Telerik.JustCode.CodeStyleSettings.JavaScript
{
    [DataContract(Namespace = "")]
    public class JavaScriptFormatterWrappingSettings : IStandardDiffMergeStrategy
    {
        public const string WrappingGroupName = "Wrapping";

        /// <summary>
        /// Unlike the other two fields, this one has no UI metadata, so it gets no group or label
        /// here.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public LearnableBoolCodeStyleOption FormatSingleLineInitializers = false;

        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("JavaScriptCodeStyles", WrappingGroupName, "Max line length", AllowEmptyPreview = true)]
        public IntSettingsOption MaxLineLength = 9999;

        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("JavaScriptCodeStyles", WrappingGroupName, "Place statement in a new line if it doesn't fit")]
        public LearnableBoolCodeStyleOption StatementWrap = true;
    }
}
