using System.Collections.Generic;
using Telerik.JustCode.CodeStyleSettings.General.Categories;

namespace Telerik.JustCode.CodeStyleSettings.General
{
	/// <summary>
	/// Holds information about the sequence groups, that can be splitted by access, constancy and static.
	/// </summary>
	public static class SequenceLists
	{
		/// <summary>
		/// Both lists stay null until something assigns them; they are not set from the factory
		/// defaults here.
		/// </summary>
		public static List<ItemGroup> NamespaceGroups { get; set; }

		public static List<ItemGroup> TypeGroups { get; set; }
	}
}
