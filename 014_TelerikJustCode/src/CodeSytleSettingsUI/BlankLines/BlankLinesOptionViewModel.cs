/*
 * Exposes one simple blank-lines option to a view. The description is read-only. A count setter
 * acts only when the new value differs from the current one; it then updates the option, raises
 * its own property change, and calls the callback, in that order. Setting an equal value raises
 * nothing and does not call the callback.
 */
using System;
using Telerik.JustCode.CodeStyleSettings.General.BlankLines;
using Telerik.JustCode.ComponentModel;

namespace Telerik.JustCode.CodeSytleSettingsUI.BlankLines
{
    /// <summary>
    /// One row of a blank-lines option: edits write through to the option and then report the
    /// change to the owning view model.
    /// </summary>
    public class BlankLinesOptionViewModel : NodeViewModel
    {
        private readonly SimpleBlankLinesCodeStyleOption option;
        private readonly Action changed;

        public BlankLinesOptionViewModel(SimpleBlankLinesCodeStyleOption option, Action changed)
        {
            this.option = option;
            this.changed = changed;
        }

        public string Description
        {
            get { return this.option.Description; }
        }

        public int MinBlankLinesAfter
        {
            get { return this.option.MinBlankLinesAfter; }
            set
            {
                if (this.option.MinBlankLinesAfter != value)
                {
                    // Update takes both counts, so the other count is passed back unchanged.
                    // Nothing here keeps the minimum at or below the maximum.
                    this.option.Update(value, this.option.MaxBlankLinesAfter);
                    this.OnPropertyChanged("MinBlankLinesAfter");
                    // The callback runs after the notification, so the owner already sees the
                    // updated option.
                    this.changed();
                }
            }
        }

        public int MaxBlankLinesAfter
        {
            get { return this.option.MaxBlankLinesAfter; }
            set
            {
                if (this.option.MaxBlankLinesAfter != value)
                {
                    this.option.Update(this.option.MinBlankLinesAfter, value);
                    this.OnPropertyChanged("MaxBlankLinesAfter");
                    this.changed();
                }
            }
        }
    }
}
