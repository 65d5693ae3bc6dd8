/*
 * A true/false code style option that learns a setting by counting how often each value is
 * observed and adopting the more frequent one.
 */
using System;
using Telerik.JustCode.Settings.Options;

namespace Telerik.JustCode.CodeStyleSettings.General
{
	public class LearnableBoolCodeStyleOption : LearnableCodeStyleOption<Boolean>
	{
		private int? falseCount;
		private int? trueCount;

		public static implicit operator LearnableBoolCodeStyleOption(bool value)
		{
			return new LearnableBoolCodeStyleOption() { Value = value };
		}

		protected override string GetStringForValue(bool value)
		{
			// Writes lower-case true or false; bool.Parse reads either case back.
			return value.ToString().ToLowerInvariant();
		}

		protected override bool GetValueForString(string stringRep)
		{
			return bool.Parse(stringRep);
		}

		public override void Learn(bool value)
		{
			if (!this.falseCount.HasValue)
			{
				this.falseCount = 0;
			}
			if (!this.trueCount.HasValue)
			{
				this.trueCount = 0;
			}
			if (value)
			{
				this.trueCount = this.trueCount + 1;
			}
			else
			{
				this.falseCount = this.falseCount + 1; 
			}
		}

		public override void SetToLearnedValue()
		{
			// Before any Learn call both counts are null and the lifted comparisons are false, so
			// Value stays unchanged, and a tie also changes nothing. For example, two true and one
			// false give 2 > 1, so Value becomes true.
			if (this.trueCount > this.falseCount && this.trueCount.HasValue && this.falseCount.HasValue)
			{
				this.Value = true;
			}
			else if (this.falseCount > this.trueCount && this.falseCount.HasValue && this.trueCount.HasValue)
			{
				this.Value = false;
			}
		}
	}
}
