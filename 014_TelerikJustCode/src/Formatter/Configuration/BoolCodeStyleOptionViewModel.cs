/*
 * View model for an on/off code style option. ToggleValue flips the stored bool, and Preview shows
 * the sample text for the current state, passed through the preview formatter. Each Value change
 * also raises a Preview change, so bound views refresh the sample.
 */
using Telerik.JustCode.CodeStyleSettings.General;
using Telerik.JustCode.ComponentModel;
using Telerik.JustCode.Settings.Options;
using Telerik.JustCode.UserInterface.Configuration;
using System;

namespace Telerik.JustCode.Formatter.Configuration
{
    public class BoolCodeStyleOptionViewModel : CodeStyleOptionViewModel<bool>
    {
        #region Constructors

        public BoolCodeStyleOptionViewModel(CodeStyleOptionUIMetadata formatterOption, StringBasedSettingsOption<bool> option, Func<string, string> formatPreviewText, IConfigurationDialog configurationDialog)
            : base(formatterOption, option, formatPreviewText, configurationDialog)
        {
            this.ClickedCommand = new DelegateCommand(() => { this.IsSelected = true; });
        }

        #endregion

        #region Properties

        public DelegateCommand ClickedCommand { get; set; }

        public string Preview
        {
            get
            {
                // The deselected sample is used only when the value is false and such a sample
                // exists. Otherwise the selected sample is shown, including when the value is
                // false and no deselected sample exists.
                return !this.Value && !string.IsNullOrEmpty(this.codeStyleOption.DeselectedPreview) ?
                    this.formatPreviewText(this.codeStyleOption.DeselectedPreview) :
                    this.formatPreviewText(this.codeStyleOption.SelectedPreview);
            }
        }

        public override void ToggleValue()
        {
            this.Value = !Value;
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            if(propertyName == "Value")
            {
                base.OnPropertyChanged("Preview");
            }
        }

        #endregion

    }
}
