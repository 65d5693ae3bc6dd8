/*
 * Holds the user's visual aid options as a MEF-exported settings object that is serialized as a
 * data contract. The constructor sets each option's default. The two size properties keep their
 * values between the static bounds by changing the existing option object rather than replacing
 * it. They accept any value unchecked while their backing field is still null. The plain bool
 * literals assigned to BoolSettingsOption fields rely on an implicit conversion from bool.
 */
using Telerik.JustCode.CommonSettings;
using Telerik.JustCode.Settings;
using Telerik.JustCode.Settings.Options;
using System.ComponentModel.Composition;
using System.Runtime.Serialization;
using Telerik.JustCode.Settings.UI;

namespace Telerik.JustCode.CommonSettings
{
    /// <summary>
    /// The export as IUserSettingsObject lets MEF composition find this class. The empty namespace
    /// keeps serialized names free of a namespace URI.
    /// </summary>
    [Export(typeof(IUserSettingsObject))]
    [DataContract(Namespace = "")]
    public class VisualAidSettings : IUserSettingsObject
    {
        /// <summary>
        /// These bounds are enforced by the VisualAidSize setter, and the constructor starts the
        /// size at the minimum.
        /// </summary>
        public static readonly double MinVisualAidSize = 18;
        public static readonly double MaxVisualAidSize = 50;

        /// <summary>
        /// These bounds are enforced by the VisualAidTagWidth setter in the same way.
        /// </summary>
        public static readonly double MinVisualAidTagWidth = 8;
        public static readonly double MaxVisualAidTagWidth = 12;

        /// <summary>
        /// These backing fields are not data members, so deserialized values reach them only
        /// through the property setters and their clamping.
        /// </summary>
        private DoubleSettingsOption visualAidSize;
        private DoubleSettingsOption visualAidTagWidth;

        /// <summary>
        /// With EmitDefaultValue set to false, a member that holds its type's default value is left
        /// out of the serialized output.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [OptionUIMetadata("VisualAidSettings", "Show visual aid tag")]
        public BoolSettingsOption ShowVisualAidTag;

        [OptionUIMetadata("VisualAidSettings", "Collapse additional commands")]
        [DataMember(EmitDefaultValue = false)]
        public BoolSettingsOption CollapseAdditionalCommands;

        [OptionUIMetadata("VisualAidSettings", "Use colored headers")]
        [DataMember(EmitDefaultValue = false)]
        public BoolSettingsOption UseColoredHeaders;

        [OptionUIMetadata("VisualAidSettings", "Use single letter headers")]
        [DataMember(EmitDefaultValue = false)]
        public BoolSettingsOption UseSingleLetterHeaders;

        [DataMember(EmitDefaultValue = false)]
        [OptionUIMetadata("VisualAidSettings", "Show header on mouse hover")]
        public BoolSettingsOption ShowHeaderOnMouseHover;

        [OptionUIMetadata("VisualAidSettings", "Show menus on mouse hover")]
        [DataMember(EmitDefaultValue = false)]
        public BoolSettingsOption ShowMenusOnMouseHover;

        [DataMember(EmitDefaultValue = false)]
        [OptionUIMetadata("VisualAidSettings", "Hide header on mouse leave")]
        public BoolSettingsOption HideHeaderOnMouseLeave;

        [DataMember(EmitDefaultValue = false)]
        [OptionUIMetadata("VisualAidSettings", "Enable keyboard mode on header mouse click")]
        public BoolSettingsOption EnableKeyboardModeOnHeaderMouseClick;

        [OptionUIMetadata("VisualAidSettings", "Switch menus on mouse hover")]
        [DataMember(EmitDefaultValue = false)]
        public BoolSettingsOption SwitchMenusOnMouseHover;

        /// <summary>
        /// The value is stored under the name ShowKeyBindings, so the field can be renamed freely,
        /// but changing Name would stop existing stored values from being read.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "ShowKeyBindings")]
        [OptionUIMetadata("VisualFeaturesSettings", "Show keyboard shortcuts in visual aid menus")]
        public BoolSettingsOption ShowKeyboardShortcuts;

        [OptionUIMetadata("VisualFeaturesSettings", "Hold down Ctrl key to make visual aid menus transparent")]
        [DataMember(EmitDefaultValue = false)]
        public BoolSettingsOption HoldCtrlKeyForTransparentMenus;

        /// <summary>
        /// Starts the sizes at their minimums, 18 and 8, and gives every boolean option its
        /// default.
        /// </summary>
        public VisualAidSettings()
        {
            this.visualAidSize = new DoubleSettingsOption() { Value = MinVisualAidSize };
            this.visualAidTagWidth = new DoubleSettingsOption() { Value = MinVisualAidTagWidth };
            this.ShowVisualAidTag = true;
            this.CollapseAdditionalCommands = true;
            this.UseColoredHeaders = false;
            this.UseSingleLetterHeaders = false;
            this.ShowHeaderOnMouseHover = true;
            this.ShowMenusOnMouseHover = true;
            this.HideHeaderOnMouseLeave = true;
            this.EnableKeyboardModeOnHeaderMouseClick = true;
            this.SwitchMenusOnMouseHover = false;
            this.ShowKeyboardShortcuts = true;
            this.HoldCtrlKeyForTransparentMenus = true;
        }

        [DataMember(EmitDefaultValue = false)]
        [OptionUIMetadata("VisualAidSettings", "Visual aid header size")]
        public DoubleSettingsOption VisualAidSize
        {
            get
            {
                return this.visualAidSize;
            }
            // While the backing field is null, the incoming option is stored as is. Otherwise a
            // value outside 18 to 50 is not stored, and the current option's Value is set to the
            // nearer bound instead; for example, 60 leaves the current object holding 50. Only an
            // in-range value replaces the reference.
            set
            {
                if (this.visualAidSize == null)
                {
                    this.visualAidSize = value;
                    return;
                }

                if (value.Value < MinVisualAidSize)
                {
                    this.visualAidSize.Value = MinVisualAidSize;
                    return;
                }

                if (value.Value > MaxVisualAidSize)
                {
                    this.visualAidSize.Value = MaxVisualAidSize;
                    return;
                }

                this.visualAidSize = value;
            }
        }

        [OptionUIMetadata("VisualAidSettings", "Visual aid tag size")]
        [DataMember(EmitDefaultValue = false)]
        public DoubleSettingsOption VisualAidTagWidth
        {
            get
            {
                return this.visualAidTagWidth;
            }
            // The same rule applies with bounds 8 and 12: an option with Value 5 sets the current
            // option to 8, while 10 replaces the stored object.
            set
            {
                if (this.visualAidTagWidth == null)
                {
                    this.visualAidTagWidth = value;
                    return;
                }

                if (value.Value < MinVisualAidTagWidth)
                {
                    this.visualAidTagWidth.Value = MinVisualAidTagWidth;
                    return;
                }

                if (value.Value > MaxVisualAidTagWidth)
                {
                    this.visualAidTagWidth.Value = MaxVisualAidTagWidth;
                    return;
                }

                this.visualAidTagWidth = value;
            }
        }
    }
}
