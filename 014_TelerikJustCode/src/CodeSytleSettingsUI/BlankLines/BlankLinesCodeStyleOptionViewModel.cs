/*
 * Base view model for blank-line settings that keeps one summary count, BasicOptionValue, in step
 * with the per-construct BlankLinesOptionViewModel children a subclass builds. A child edit
 * reaches OptionChanged, which marks the option modified and recomputes the summary. A summary
 * edit reaches BasicOptionValueChanged, which subclasses use to push the count down to the
 * children. Both paths share the shouldNotify flag, so neither direction of sync can trigger the
 * other.
 */
using Telerik.JustCode.CodeStyleSettings.General;
using Telerik.JustCode.CodeStyleSettings.General.BlankLines;
using Telerik.JustCode.Formatter.Configuration;
using Telerik.JustCode.Settings.Options;
using Telerik.JustCode.UserInterface.Configuration;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Telerik.JustCode.CodeSytleSettingsUI.BlankLines
{
    public abstract class BlankLinesCodeStyleOptionViewModel<T> : CodeStyleOptionViewModel<T> where T : IEquatable<T>, IXmlSerializable
    {
        #region Constructor

        public BlankLinesCodeStyleOptionViewModel(CodeStyleOptionUIMetadata codeStyleOption, ISettingsOption<T> option,
                                                    IConfigurationDialog configurationDialog)
            : base(codeStyleOption, option, null, configurationDialog)
        {
            // Range and step for the summary editor come from numeric metadata; any other metadata
            // gives a 0..0 range with a step of 1.
            var numericOption = codeStyleOption as NumericCodeStyleOptionUIMetadata;

            if (numericOption != null)
            {
                this.MinBlankLinesAllowed = (int)numericOption.MinValue;
                this.MaxBlankLinesAllowed = (int)numericOption.MaxValue;
                this.BlankLinesChangeStep = (int)numericOption.ChangeStep;
            }
            else
            {
                this.MinBlankLinesAllowed = 0;
                this.MaxBlankLinesAllowed = 0;
                this.BlankLinesChangeStep = 1;
            }

            // Runs while shouldNotify is still false. Because the flag is turned on before the
            // first UpdateBasicOptionValue, BasicOptionValueChanged also runs when the children
            // already agree, and it writes that same count back to them.
            this.InitializeOptions(option);

            this.shouldNotify = true;
            this.UpdateBasicOptionValue();
        }

        #endregion

        #region Fields

        protected int? basicOptionValue;
        private bool shouldNotify;

        #endregion

        #region Properties

        public abstract IEnumerable<BlankLinesOptionViewModel> Options { get; }

        protected abstract void InitializeOptions(ISettingsOption<T> option);

        public int MinBlankLinesAllowed { get; private set; }
        public int MaxBlankLinesAllowed { get; private set; }
        public int BlankLinesChangeStep { get; private set; }

        #endregion

        #region Basic Option

        protected abstract bool AreAllOptionsEqual();

        protected abstract void UpdateBasicOptionValue();

        public int? BasicOptionValue
        {
            get
            {
                return this.basicOptionValue;
            }
            set
            {
                // While the stored value is null, every assignment sets it and raises the
                // notification, even when null is assigned again.
                if (!this.basicOptionValue.HasValue || this.basicOptionValue.Value != value)
                {
                    this.basicOptionValue = value;
                    this.OnPropertyChanged("BasicOptionValue");

                    if (this.shouldNotify)
                    {
                        this.shouldNotify = false;
                        this.BasicOptionValueChanged();
                        this.shouldNotify = true;
                    }
                }
            }
        }

        protected abstract void BasicOptionValueChanged();

        #endregion

        #region OnChangeActions

        /// <summary>
        /// Callback given to each child. RegisterModifiedOption always runs, but the recompute is
        /// skipped when the change came from BasicOptionValueChanged pushing the summary down.
        /// </summary>
        protected void OptionChanged()
        {
            this.RegisterModifiedOption();

            if (this.shouldNotify)
            {
                this.shouldNotify = false;
                this.UpdateBasicOptionValue();
                this.shouldNotify = true;
            }
        }
        #endregion
    }
}
