/*
 * Untyped base of the code style option view models, holding the option's UI metadata, an optional
 * preview formatter and the configuration dialog for subclasses. It tracks selected and enabled
 * state with change notification. Toggling goes through the virtual ToggleValue, which does
 * nothing here and is overridden by typed options. Selection changes are reported both through
 * IsSelectedChanged and as a property change.
 */
using Telerik.JustCode.CodeStyleSettings.General;
using Telerik.JustCode.ComponentModel;
using Telerik.JustCode.Settings.Options;
using Telerik.JustCode.UserInterface.Configuration;
using System;

namespace Telerik.JustCode.Formatter.Configuration
{
    public class CodeStyleOptionViewModel : NodeViewModel
    {
        #region Fields

        protected CodeStyleOptionUIMetadata codeStyleOption;

        protected Func<string, string> formatPreviewText;

        protected readonly IConfigurationDialog configurationDialog;

        private bool isSelected;

        private bool isEnabled;

        public string OptionName
        {
            get { return this.codeStyleOption.Name; }
        }

        public event EventHandler IsSelectedChanged;

        #endregion

        #region Properties

        protected virtual void OnIsSelectedChanged()
        {
            EventHandler handler = this.IsSelectedChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Toggles only while the item is selected, so an unselected option ignores the request.
        /// </summary>
        public void ToggleValueISSelected()
        {
            if (this.IsSelected)
            {
                this.ToggleValue();
            }
        }

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (this.isSelected != value)
                {
                    // The field is updated before IsSelectedChanged fires, so handlers read the
                    // new state; PropertyChanged follows the event.
                    this.isSelected = value;

                    this.OnIsSelectedChanged();

                    this.OnPropertyChanged("IsSelected");
                }
            }
        }

        public bool IsEnabled
        {
            get { return this.isEnabled; }
            set
            {
                if (this.isEnabled != value)
                {
                    this.isEnabled = value;
                    this.OnPropertyChanged("IsEnabled");
                }
            }
        }
        #endregion

        #region Constructors

        public string SubGroupName { get { return this.codeStyleOption.SubGroupName; } }

        public CodeStyleOptionViewModel(CodeStyleOptionUIMetadata codeStyleOption, Func<string, string> formatPreviewText, IConfigurationDialog configurationDialog)  
        {
            this.configurationDialog = configurationDialog;
            this.codeStyleOption = codeStyleOption;
            this.formatPreviewText = formatPreviewText;
            // Options start enabled. The field is set directly, so no change notification is
            // raised during construction.
            this.isEnabled = true;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Does nothing by default; subclasses define what toggling means for their value type.
        /// </summary>
        public virtual void ToggleValue()
        {

        }

        #endregion    
    }
}
