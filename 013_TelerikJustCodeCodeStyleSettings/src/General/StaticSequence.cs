/*
 * Holds the static versus non-static ordering as a sequence. A built-in default lists Static then
 * Non-Static, and Current returns an optional configured instance instead once Configure has
 * created it.
 */
using System.Collections.Generic;
using System.Linq;
using Telerik.JustCode.Settings;
using Telerik.JustCode.Settings.Options;
using Telerik.JustCode.Utils;

namespace Telerik.JustCode.CodeStyleSettings.General
{
	public class StaticSequence : Sequence
	{
		public static StaticSequence Default
		{
			get { return StaticSequence.@default; }
		}
		public const string StaticName = "Static";
		public const string NonStaticName = "Non-Static";

		private static StaticSequence current;

		private StaticSequence(IEnumerable<string> items)
			: base(items)
		{
		}

		private StaticSequence()
		{
			GetDefaultItems().ToList().ForEach(x => items.Add(x));
		}

		static StaticSequence @default = new StaticSequence();

		public static StaticSequence Current
		{
			get
			{
				if (current != null)
				{
					return current;
				}
				return Default;
			}
		}

		/// <summary>
		/// The first call creates the configured instance; later calls replace its items with the
		/// given list on that same instance.
		/// </summary>
		public static void Configure(List<string> settingValue)
		{
			if (current == null)
			{
				current = new StaticSequence(settingValue);

			}
			else
			{
				current.items = settingValue;
			}
		}

		public static IEnumerable<string> GetDefaultItems()
		{

			List<string> defaultItems = new List<string>() 
			{
				StaticName,
				NonStaticName
			};
			return defaultItems;
		}
	}
}
