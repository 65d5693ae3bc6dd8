/*
 * View model for the this-qualifier style choice: a CodeStyleOptionViewModel over
 * ArrangeThisQualifierBehavior whose toggle switches between adding and removing the qualifier.
 * Clicking the item only selects it, and its preview text is always empty.
 */
using Telerik.JustCode.CodeStyleSettings.General;
using Telerik.JustCode.ComponentModel;
using Telerik.JustCode.Settings.Options;
using Telerik.JustCode.UserInterface.Configuration;
using System;

namespace Telerik.JustCode.Formatter.Configuration
{
    public class ArrangeThisQualifierCodeStyleOptionViewModel : CodeStyleOptionViewModel<ArrangeThisQualifierBehavior>
    {
        #region Constructors

        public ArrangeThisQualifierCodeStyleOptionViewModel(CodeStyleOptionUIMetadata codeStyleOption, StringBasedSettingsOption<ArrangeThisQualifierBehavior> option, Func<string, string> formatPreviewText, IConfigurationDialog configurationDialog)
            : base(codeStyleOption, option, formatPreviewText, configurationDialog)
        {
            // The command selects the item without changing its value; the value changes only
            // through ToggleValue.
            this.ClickedCommand = new DelegateCommand(() => { this.IsSelected = true; });
        }
        #endregion

        #region Properties

        public DelegateCommand ClickedCommand { get; set; }

        public string Preview
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Only RemoveAllThis and AddAllThis swap with each other. Any other behavior value matches
        /// no case and is left as it is.
        /// </summary>
        public override void ToggleValue()
        {
            switch (this.Value)
            {
                case ArrangeThisQualifierBehavior.RemoveAllThis:
                    this.Value = ArrangeThisQualifierBehavior.AddAllThis;
                    break;
                case ArrangeThisQualifierBehavior.AddAllThis:
                    this.Value = ArrangeThisQualifierBehavior.RemoveAllThis;
                    break;
            }
        }

        #endregion
    }
}
