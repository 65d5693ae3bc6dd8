/*
 * View model for a blank-lines setting with two counts, one for when the next construct is similar
 * and one for when it differs. Each count is wrapped in a child BlankLinesOptionViewModel whose
 * change callback is OptionChanged. Either child is absent when its part of the stored option is
 * null, and every method skips a missing child. A summary value exists only when every present
 * child has equal minimum and maximum and all of those counts agree. Setting the summary writes it
 * as both bounds of each child.
 */
using Telerik.JustCode.CodeStyleSettings.General;
using Telerik.JustCode.CodeStyleSettings.General.BlankLines;
using Telerik.JustCode.Settings.Options;
using Telerik.JustCode.UserInterface.Configuration;
using System.Collections.Generic;

namespace Telerik.JustCode.CodeSytleSettingsUI.BlankLines
{
    public class ComplexBlankLinesCodeStyleOptionViewModel : BlankLinesCodeStyleOptionViewModel<ComplexBlankLinesCodeStyleOption>
    {
        #region Constructor

        public ComplexBlankLinesCodeStyleOptionViewModel(CodeStyleOptionUIMetadata codeStyleOption, ISettingsOption<ComplexBlankLinesCodeStyleOption> option,
                                                    IConfigurationDialog configurationDialog)
            : base(codeStyleOption, option, configurationDialog)
        {
        }
        #endregion

        #region Properties

        private BlankLinesOptionViewModel blankLinesAfterIfNextConstructIsSimilar;

        private BlankLinesOptionViewModel blankLinesAfterIfNextConstructIsDifferent;

        public BlankLinesOptionViewModel BlankLinesAfterIfNextConstructIsSimilar
        {
            get { return this.blankLinesAfterIfNextConstructIsSimilar; }
        }

        public BlankLinesOptionViewModel BlankLinesAfterIfNextConstructIsDifferent
        {
            get { return this.blankLinesAfterIfNextConstructIsDifferent; }
        }

        /// <summary>
        /// Yields the present children in a fixed order, similar first, so the sequence holds zero,
        /// one or two items.
        /// </summary>
        public override IEnumerable<BlankLinesOptionViewModel> Options
        {
            get
            {
                if (this.BlankLinesAfterIfNextConstructIsSimilar != null)
                {
                    yield return this.BlankLinesAfterIfNextConstructIsSimilar;
                }
                if (this.BlankLinesAfterIfNextConstructIsDifferent != null)
                {
                    yield return this.BlankLinesAfterIfNextConstructIsDifferent;
                }
                yield break;
            }
        }

        /// <summary>
        /// A child is created only when its part of option.Value is non-null. Otherwise the field
        /// stays null, and that child is left out of Options and of the summary.
        /// </summary>
        protected override void InitializeOptions(ISettingsOption<ComplexBlankLinesCodeStyleOption> option)
        {
            if (option.Value.BlankLinesAfterIfNextConstructIsSimilar != null)
            {
                this.blankLinesAfterIfNextConstructIsSimilar = new BlankLinesOptionViewModel(option.Value.BlankLinesAfterIfNextConstructIsSimilar, OptionChanged);
            }

            if (option.Value.BlankLinesAfterIfNextConstructIsDifferent != null)
            {
                this.blankLinesAfterIfNextConstructIsDifferent = new BlankLinesOptionViewModel(option.Value.BlankLinesAfterIfNextConstructIsDifferent, OptionChanged);
            }
        }
        #endregion

        #region Basic Option

        /// <summary>
        /// Returns false as soon as a child has a range (min differs from max) or a fixed count
        /// that differs from the first one found. Example: similar 1..1 and different 2..2 gives
        /// false; both at 2..2 gives true; no children gives true.
        /// </summary>
        protected override bool AreAllOptionsEqual()
        {
            int? minValue = null;

            if (this.blankLinesAfterIfNextConstructIsSimilar != null)
            {
                if (this.blankLinesAfterIfNextConstructIsSimilar.MinBlankLinesAfter != this.blankLinesAfterIfNextConstructIsSimilar.MaxBlankLinesAfter)
                {
                    return false;
                }
                else if (minValue == null)
                {
                    minValue = this.blankLinesAfterIfNextConstructIsSimilar.MinBlankLinesAfter;
                }
                else if (minValue != this.blankLinesAfterIfNextConstructIsSimilar.MinBlankLinesAfter)
                {
                    return false;
                }
            }

            if (this.blankLinesAfterIfNextConstructIsDifferent != null)
            {
                if (this.blankLinesAfterIfNextConstructIsDifferent.MinBlankLinesAfter != this.blankLinesAfterIfNextConstructIsDifferent.MaxBlankLinesAfter)
                {
                    return false;
                }
                else if (minValue == null)
                {
                    minValue = this.blankLinesAfterIfNextConstructIsDifferent.MinBlankLinesAfter;
                }
                else if (minValue != this.blankLinesAfterIfNextConstructIsDifferent.MinBlankLinesAfter)
                {
                    return false;
                }
            }
            return true;
        }

        protected override void UpdateBasicOptionValue()
        {
            // Example: both children at 2..2 set BasicOptionValue to 2. If either child is 1..2,
            // or no child exists, the summary becomes null.
            if (AreAllOptionsEqual())
            {
                if (this.blankLinesAfterIfNextConstructIsSimilar != null)
                {
                    // The similar child is read first, but when all counts are equal either child
                    // gives the same number.
                    this.BasicOptionValue = this.blankLinesAfterIfNextConstructIsSimilar.MinBlankLinesAfter;
                }
                else if (this.blankLinesAfterIfNextConstructIsDifferent != null)
                {
                    this.BasicOptionValue = this.blankLinesAfterIfNextConstructIsDifferent.MinBlankLinesAfter;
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
            // A null summary means there is no common count, so the children are left unchanged.
            if(!this.basicOptionValue.HasValue)
            {
                return;
            }

            // Both bounds get the same value, so AreAllOptionsEqual holds afterwards. Any callback
            // a child raises reaches OptionChanged while shouldNotify is false, which skips the
            // recompute.
            if (this.blankLinesAfterIfNextConstructIsSimilar != null)
            {
                this.blankLinesAfterIfNextConstructIsSimilar.MinBlankLinesAfter = this.basicOptionValue.Value;
                this.blankLinesAfterIfNextConstructIsSimilar.MaxBlankLinesAfter = this.basicOptionValue.Value;
            }
            if (this.blankLinesAfterIfNextConstructIsDifferent != null)
            {
                this.blankLinesAfterIfNextConstructIsDifferent.MinBlankLinesAfter = this.basicOptionValue.Value;
                this.blankLinesAfterIfNextConstructIsDifferent.MaxBlankLinesAfter = this.basicOptionValue.Value;
            }
        }
        #endregion
    }
}
