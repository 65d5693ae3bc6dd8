/*
 * View model for one binary-operator spacing option in the code style settings dialog. Clicking
 * the row runs ClickedCommand, which marks it selected. ToggleValue cycles the stored value
 * through its three states. After the base class handles each value change, a Preview notification
 * makes bound views reread the formatted sample.
 */
using System;
using Telerik.JustCode.CodeStyleSettings.Roslyn.CSharp;
using Telerik.JustCode.Formatter.Configuration;
using Telerik.JustCode.ComponentModel;
using Telerik.JustCode.CodeStyleSettings.General;
using Telerik.JustCode.Settings.Options;
using Telerik.JustCode.UserInterface.Configuration;

namespace Telerik.JustCode.CodeSytleSettingsUI {
    public class BinaryOperatorSpacingFormatterOptionViewModel : CodeStyleOptionViewModel<BinaryOperatorSpacingOptions> {

        public BinaryOperatorSpacingFormatterOptionViewModel(CodeStyleOptionUIMetadata formatterOption, StringBasedSettingsOption<BinaryOperatorSpacingOptions> option, Func<string, string> formatPreviewText, IConfigurationDialog configurationDialog)
            : base(formatterOption, option, formatPreviewText, configurationDialog) {
            // Clicking only selects the row; changing the value is left to ToggleValue.
            this.ClickedCommand = new DelegateCommand(() => { this.IsSelected = true; });
        }

        public DelegateCommand ClickedCommand { get; set; }

        public string Preview {
            get {
                // The selected sample is shown whatever the current value is, passed through the
                // injected formatting delegate.
                return this.formatPreviewText(this.codeStyleOption.SelectedPreview);
            }
        }

        /// <summary>
        /// The cycle is Remove, then Ignore, then Single, then back to Remove. Any other value
        /// falls to default and returns without assigning Value.
        /// </summary>
        public override void ToggleValue() {
            // 3 state toggling here
            switch (this.Value) {
                default:
                    return;
                case BinaryOperatorSpacingOptions.Remove:
                    this.Value = BinaryOperatorSpacingOptions.Ignore;
                    break;
                case BinaryOperatorSpacingOptions.Ignore:
                    this.Value = BinaryOperatorSpacingOptions.Single;
                    break;
                case BinaryOperatorSpacingOptions.Single:
                    this.Value = BinaryOperatorSpacingOptions.Remove;
                    break;
            }
        }

        protected override void OnValueChanged() {
            base.OnValueChanged();
            // This runs after the base handling so that views bound to Preview refresh once the
            // new value is stored.
            this.OnPropertyChanged("Preview");
        }
    }
}
