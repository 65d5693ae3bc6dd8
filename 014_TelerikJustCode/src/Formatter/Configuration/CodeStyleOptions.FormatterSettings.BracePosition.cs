/*
 * View model for a three-way brace placement option. ClickedCommand selects the row, ToggleValue
 * steps the value through the three placements, and each value change re-raises Preview after the
 * base handling.
 */
using System;
using Telerik.JustCode.CodeStyleSettings.Common;
using Telerik.JustCode.CodeStyleSettings.General;
using Telerik.JustCode.ComponentModel;
using Telerik.JustCode.Settings.Options;
using Telerik.JustCode.UserInterface.Configuration;

namespace Telerik.JustCode.Formatter.Configuration {
    public class BracePositionFormatterOptionViewModel : CodeStyleOptionViewModel<BracePosition> {

        public BracePositionFormatterOptionViewModel(CodeStyleOptionUIMetadata formatterOption, StringBasedSettingsOption<BracePosition> option, Func<string, string> formatPreviewText, IConfigurationDialog configurationDialog)
            : base(formatterOption, option, formatPreviewText, configurationDialog) {
            this.ClickedCommand = new DelegateCommand(() => { this.IsSelected = true; });
        }

        public DelegateCommand ClickedCommand { get; set; }

        public string Preview {
            get {
                // The preview text depends only on SelectedPreview and the formatting delegate,
                // not on the current placement.
                return this.formatPreviewText(this.codeStyleOption.SelectedPreview);
            }
        }

        /// <summary>
        /// The cycle is EndOfLine, then NextLine, then LeftMostColumn, then back to EndOfLine. A
        /// value outside these three returns unchanged.
        /// </summary>
        public override void ToggleValue() {
            // 3 state toggling here
            switch (this.Value) {
                default:
                    return;
                case BracePosition.EndOfLine:
                    this.Value = BracePosition.NextLine;
                    break;
                case BracePosition.NextLine:
                    this.Value = BracePosition.LeftMostColumn;
                    break;
                case BracePosition.LeftMostColumn:
                    this.Value = BracePosition.EndOfLine;
                    break;
            }
        }

        protected override void OnValueChanged() {
            base.OnValueChanged();
            // Listeners bound to Preview are told to reread it after every handled value change.
            this.OnPropertyChanged("Preview");
        }
    }
}
