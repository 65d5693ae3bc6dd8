/*
 * View model for an on/off brace option whose preview sample follows the current flag.
 */
using System;
using Telerik.JustCode.CodeStyleSettings.General;
using Telerik.JustCode.ComponentModel;
using Telerik.JustCode.Settings.Options;
using Telerik.JustCode.UserInterface.Configuration;

namespace Telerik.JustCode.Formatter.Configuration {
    public class BracePositionBoolFormatterOptionViewModel : CodeStyleOptionViewModel<bool> {
        public BracePositionBoolFormatterOptionViewModel(CodeStyleOptionUIMetadata formatterOption, StringBasedSettingsOption<bool> option, Func<string, string> formatPreviewText, IConfigurationDialog configurationDialog)
            : base(formatterOption, option, formatPreviewText, configurationDialog) {
            this.ClickedCommand = new DelegateCommand(() => { this.IsSelected = true; });
        }

        public DelegateCommand ClickedCommand { get; set; }

        public override void ToggleValue() {
            // Flips the flag, so repeated clicks alternate between the two states.
            this.Value = !this.Value;
        }

        public string Preview {
            get {
                // The deselected sample is used only when Value is false and DeselectedPreview has
                // text. For example, false with an empty DeselectedPreview still shows the
                // selected sample.
                return (!this.Value && !string.IsNullOrEmpty(this.codeStyleOption.DeselectedPreview)) ? this.formatPreviewText(this.codeStyleOption.DeselectedPreview) : this.formatPreviewText(this.codeStyleOption.SelectedPreview);
            }
        }

        protected override void OnValueChanged() {
            base.OnValueChanged();
            this.OnPropertyChanged("Preview");
        }
    }
}
