/*
 * An enum-valued code style option that learns by counting each observed value and adopting the
 * single most frequent one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telerik.JustCode.Settings.Options;
using Telerik.JustCode.Utils;

namespace Telerik.JustCode.CodeStyleSettings.General
{
	public class LearnableEnumCodeStyleOption<T> : LearnableCodeStyleOption<T>
	{
		Dictionary<T, int> optionToCount = new Dictionary<T, int>();

		public static implicit operator LearnableEnumCodeStyleOption<T>(T value)
		{
			return new LearnableEnumCodeStyleOption<T>() { Value = value };
		}
	
		protected override string GetStringForValue(T value)
		{
			return value.ToString();
		}

		protected override T GetValueForString(string stringRep)
		{
			return (T)Enum.Parse(typeof(T), stringRep, true);
		}

		public override void Learn(T value)
		{
			if (!this.optionToCount.ContainsKey(value))
			{
				this.optionToCount.Add(value, 0);
			}
			this.optionToCount[value] = this.optionToCount[value] + 1;
		}

		/// <summary>
		/// Value changes only when exactly one value holds the highest count. A, A, B gives counts
		/// 2 and 1, so A wins. A, B ties at 1 and leaves Value as it was, as does no learning at
		/// all.
		/// </summary>
		public override void SetToLearnedValue()
		{
			if (this.optionToCount.Count > 0)
			{
				int maxCount = this.optionToCount.Max(kvPair => kvPair.Value);
				IEnumerable<T> maxedOptions = this.optionToCount.Where(kvPair => kvPair.Value == maxCount).Select(kvPair => kvPair.Key);
				if (maxedOptions.Count() == 1)
				{
					this.Value = maxedOptions.First();
				}
			}
		}
	}
}
