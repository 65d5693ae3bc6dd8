/*
 * Typed layer that binds a code style option view model to one ISettingsOption<T> and exposes its
 * value and modified flag. Value changes go to the configuration dialog under the metadata's page
 * key. Subclasses use the helper methods to register or unregister the option as modified.
 */
using Telerik.JustCode.CodeStyleSettings.General;
using Telerik.JustCode.Settings.Options;
using Telerik.JustCode.UserInterface.Configuration;
using System;

namespace Telerik.JustCode.Formatter.Configuration
{
    public class CodeStyleOptionViewModel<T> : CodeStyleOptionViewModel
    {
        #region Fields

        private readonly ISettingsOption<T> option;

        #endregion

        #region Constructors

        public CodeStyleOptionViewModel(CodeStyleOptionUIMetadata codeStyleOption, ISettingsOption<T> option, Func<string, string> formatPreviewText, IConfigurationDialog configurationDialog)
            : base(codeStyleOption, formatPreviewText, configurationDialog)
        {
            this.option = option;
        }
        #endregion

        #region Properties

        public T Value
        {
            get
            {
                return this.option.Value;
            }
            set
            {
                // Equal values are ignored. Otherwise the dialog receives the option, the new
                // value and the current modified flag, and its result becomes the new flag.
                if (!this.option.Value.Equals(value))
                {
                       this.IsOptionModified = this.configurationDialog.AddOrRemoveModifiedOption(option, value, this.IsOptionModified, this.codeStyleOption.PageKey);

                        this.OnValueChanged();
                }
            }
        }

        public bool IsOptionModified
        {
            get { return this.option.IsModified; }
            set
            {
                if (this.option.IsModified != value)
                {
                    this.option.IsModified = value;
                    this.OnPropertyChanged("IsOptionModified");
                }
            }
        }
        #endregion

        #region Methods

        protected virtual void OnValueChanged()
        {
            this.OnPropertyChanged("Value");
        }

        protected void RegisterModifiedOption()
        {
            // Registers only while the option is unmodified, so later calls do nothing until the
            // flag is cleared.
            if (!this.IsOptionModified)
            {
                this.IsOptionModified = true;
                this.configurationDialog.RegisterModifiedOption(this.option, this.codeStyleOption.PageKey);
            }
        }

        protected void TryUnRegisterModifiedOption()
        {
            // The flag becomes the inverse of the dialog's result: true clears it, and false keeps
            // the option marked modified.
            this.IsOptionModified = !this.configurationDialog.TryUnregisterModifiedOption(option, this.codeStyleOption.PageKey);
        }

        protected void AddRemoveModifiedOption(Action updateOption)
        {
            // A modified option is updated before the dialog is asked to unregister it. An
            // unmodified option is registered before the update runs.
            if (this.IsOptionModified)
            {
                updateOption();
                TryUnRegisterModifiedOption();
            }
            else
            {
                RegisterModifiedOption();
                updateOption();
            }
        }
        #endregion
    }
}
