/*
 * Base for options that record observed values through Learn and later adopt one through
 * SetToLearnedValue; converts implicitly to its T value.
 */
using Telerik.JustCode.Settings.Options;

namespace Telerik.JustCode.CodeStyleSettings.General
{
	public abstract class LearnableCodeStyleOption<T> : StringBasedSettingsOption<T>
	{
		public abstract void Learn(T value);
		public abstract void SetToLearnedValue();

		public static implicit operator T(LearnableCodeStyleOption<T> value)
		{
			return value.Value;
		}
	}
}
