/*
 * View model for a blank-lines setting with a single count, wrapped in one
 * BlankLinesOptionViewModel child built from the whole option value, with OptionChanged as its
 * callback. The summary mirrors the child's count when its minimum and maximum match and is null
 * otherwise. Setting the summary writes it as both bounds.
 */
using Telerik.JustCode.CodeStyleSettings.General;
using Telerik.JustCode.CodeStyleSettings.General.BlankLines;
using Telerik.JustCode.Settings.Options;
using Telerik.JustCode.UserInterface.Configuration;
using System.Collections.Generic;

namespace Telerik.JustCode.CodeSytleSettingsUI.BlankLines
{ 
    public class SimpleBlankLinesCodeStyleOptionViewModel : BlankLinesCodeStyleOptionViewModel<SimpleBlankLinesCodeStyleOption>
    {
        private BlankLinesOptionViewModel blankLinesAfter;

        /// <summary>
        /// When option.Value is null, no child is made, Options is empty and the summary stays
        /// null.
        /// </summary>
        protected override void InitializeOptions(ISettingsOption<SimpleBlankLinesCodeStyleOption> option)
        {
            if (option.Value != null)
            {
                this.blankLinesAfter = new BlankLinesOptionViewModel(option.Value, this.OptionChanged);
            }
        }

        public BlankLinesOptionViewModel BlankLinesAfter
        {
            get { return this.blankLinesAfter; }
        }

        public override IEnumerable<BlankLinesOptionViewModel> Options
        {
            get
            {
                if (this.BlankLinesAfter != null)
                {
                    yield return this.BlankLinesAfter;
                }
                yield break;
            }
        }

        public SimpleBlankLinesCodeStyleOptionViewModel(CodeStyleOptionUIMetadata codeStyleOption, 
                                                        ISettingsOption<SimpleBlankLinesCodeStyleOption> option,
                                                        IConfigurationDialog configurationDialog)
            : base(codeStyleOption, option, configurationDialog)
        {     
        }

        /// <summary>
        /// With a single child, only the min-versus-max check can fail. For example, 2..2 gives
        /// true, 1..3 gives false, and no child gives true.
        /// </summary>
        protected override bool AreAllOptionsEqual()
        {
            int? minValue = null;

            if (this.blankLinesAfter != null)
            {
                if (this.blankLinesAfter.MinBlankLinesAfter != this.blankLinesAfter.MaxBlankLinesAfter)
                {
                    return false;
                }
                else if (minValue == null)
                {
                    minValue = this.blankLinesAfter.MinBlankLinesAfter;
                }
                else if(minValue != this.blankLinesAfter.MinBlankLinesAfter)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Example: a child at 3..3 makes BasicOptionValue 3, while a child at 0..2, or no child,
        /// makes it null.
        /// </summary>
        protected override void UpdateBasicOptionValue()
        {
            if (AreAllOptionsEqual())
            {
                if (this.blankLinesAfter != null)
                {
                    this.BasicOptionValue = this.blankLinesAfter.MinBlankLinesAfter;
                }
                else
                {
                    this.BasicOptionValue = null;
                }
            }
            else
            {
                this.BasicOptionValue = null;
            }
        }
        protected override void BasicOptionValueChanged()
        {
            // A null summary leaves the child's bounds untouched.
            if (!this.BasicOptionValue.HasValue)
            {
                return;
            }

            if (this.blankLinesAfter != null)
            {
                // The cast reads the nullable's value, which the check above guarantees is
                // present.
                this.blankLinesAfter.MinBlankLinesAfter = (int)this.BasicOptionValue;
                this.blankLinesAfter.MaxBlankLinesAfter = (int)this.BasicOptionValue;
            }
        }
    }
}
