/*
 * Builds the default ItemGroup definitions for each kind of code element. Each group carries flags
 * saying whether it may be split by access, constancy or static. GetDefaultNamespaceItemGroups and
 * GetDefaultTypeItemGroups assemble ordered lists of fresh groups for namespace-level and
 * type-level members. FromString rebuilds a single group from one of the name constants. The
 * private creators are the one place the flag values are set, so every entry point gets identical
 * defaults for a given kind. No state is shared between calls, and every call allocates new
 * objects.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Telerik.JustCode.Settings.Options;
using Telerik.JustCode.CodeStyleSettings.General.Categories;
using Telerik.JustCode.Utils;

namespace Telerik.JustCode.CodeStyleSettings.General
{
	public static class ItemGroupFactory
	{
		/// <summary>
		/// Each constant is both the Name given to a created group and the exact key FromString
		/// matches, so editing a value changes which strings FromString accepts.
		/// </summary>
		public const string MethodsGroupName = "Methods";
		public const string IndexersGroupName = "Indexers";
		public const string PropertiesGroupName = "Properties";
		public const string EventsGroupName = "Events";
		public const string FinalizersGroupName = "Finalizes";
		public const string ConstructorsGroupName = "Constructors";
		public const string FieldsGroupName = "Fields";
		public const string ClassesGroupName = "Classes";
		public const string StructsGroupName = "Structs";
		public const string InterfacesGroupName = "Interfaces";
		public const string EnumsGroupName = "Enums";
		public const string DelegatesGroupName = "Delegates";
		public const string NamespacesGroupName = "Namespaces";
		public const string UsingDirectivesGroupName = "Using-Directives";
		public const string ExternAliasDirectivesGroupName = "Extern-Alias-Directives";
		public const string OverloadedOperatorsGroupName = "Overloaded-Operators";

		/// <summary>
		/// Returns a new list of eight new groups in the written order, so callers may reorder or
		/// change them without affecting later calls or the type-level list.
		/// </summary>
		public static List<ItemGroup> GetDefaultNamespaceItemGroups()
		{
			return new List<ItemGroup>()
			{
				CreateDefaultExternAliasDirectivesGroup(),
				CreateDefaultUsingDirectivesGroup(),
				CreateDefaultNamespacesGroup(),
				CreateDefaultDelegatesGroup(),
				CreateDefaultEnumsGroup(),
				CreateDefaultInterfacesGroup(),
				CreateDefaultStructsGroup(),
				CreateDefaultClassesGroup()
			};
		}

		/// <summary>
		/// Builds thirteen groups for members inside a type. Delegates, enums, interfaces, structs
		/// and classes appear here as well as in the namespace list, but each call creates separate
		/// instances.
		/// </summary>
		public static List<ItemGroup> GetDefaultTypeItemGroups()
		{
			return new List<ItemGroup>()
			{
				CreateDefaultFieldsGroup(),
				CreateDefaultConstructorsGroup(),
				CreateDefaultFinalizesGroup(),
				CreateDefaultDelegatesGroup(),
				CreateDefaultEventsGroup(),
				CreateDefaultEnumsGroup(),
				CreateDefaultInterfacesGroup(),
				CreateDefaultPropertiesGroup(),
				CreateDefaultIndexersGroup(),
				CreateDefaultMethodsGroup(),
				CreateOverloadedOperatorsGroup(),
				CreateDefaultStructsGroup(),
				CreateDefaultClassesGroup()
			};
		}

		/// <summary>
		/// Methods may be split by access and by static but not by constancy; only the fields group
		/// allows a constancy split.
		/// </summary>
		static ItemGroup CreateDefaultMethodsGroup()
		{
			ItemGroup methods = new ItemGroup()
			{
				Name = MethodsGroupName,
				CanSplitByAccess = true,
				CanSplitByConstancy = false,
				CanSplitByStatic = true,
			};

			return methods;
		}

		/// <summary>
		/// Indexers may be split by access only.
		/// </summary>
		static ItemGroup CreateDefaultIndexersGroup()
		{
			ItemGroup indexers = new ItemGroup()
			{
				Name = IndexersGroupName,
				CanSplitByAccess = true,
				CanSplitByConstancy = false,
				CanSplitByStatic = false,
			};

			return indexers;
		}

		static ItemGroup CreateDefaultPropertiesGroup()
		{
			ItemGroup properties = new ItemGroup()
			{
				Name = PropertiesGroupName,
				CanSplitByAccess = true,
				CanSplitByConstancy = false,
				CanSplitByStatic = true,
			};

			return properties;
		}

		/// <summary>
		/// Events may be split by access and by static.
		/// </summary>
		static ItemGroup CreateDefaultEventsGroup()
		{
			ItemGroup events = new ItemGroup()
			{
				Name = EventsGroupName,
				CanSplitByAccess = true,
				CanSplitByConstancy = false,
				CanSplitByStatic = true,
			};

			return events;
		}

		/// <summary>
		/// Finalizers may be split by access but not by static or constancy.
		/// </summary>
		static ItemGroup CreateDefaultFinalizesGroup()
		{
			ItemGroup finalizes = new ItemGroup()
			{
				Name = FinalizersGroupName,
				CanSplitByAccess = true,
				CanSplitByConstancy = false,
				CanSplitByStatic = false,
			};

			return finalizes;
		}

		static ItemGroup CreateDefaultConstructorsGroup()
		{
			ItemGroup constructors = new ItemGroup()
			{
				Name = ConstructorsGroupName,
				CanSplitByAccess = true,
				CanSplitByConstancy = false,
				CanSplitByStatic = true
			};

			return constructors;
		}

		/// <summary>
		/// Fields are the one group with all three split flags set, so they alone can be divided by
		/// constancy.
		/// </summary>
		static ItemGroup CreateDefaultFieldsGroup()
		{
			ItemGroup fields = new ItemGroup()
			{
				Name = FieldsGroupName,
				CanSplitByAccess = true,
				CanSplitByConstancy = true,
				CanSplitByStatic = true
			};

			return fields;
		}

		static ItemGroup CreateDefaultClassesGroup()
		{
			ItemGroup classes = new ItemGroup()
			{
				Name = ClassesGroupName,
				CanSplitByAccess = true,
				CanSplitByConstancy = false,
				CanSplitByStatic = true
			};

			return classes;
		}

		static ItemGroup CreateDefaultStructsGroup()
		{
			ItemGroup structs = new ItemGroup()
			{
				Name = StructsGroupName,
				CanSplitByAccess = true,
				CanSplitByConstancy = false,
				CanSplitByStatic = true
			};

			return structs;
		}

		/// <summary>
		/// Interfaces, like enums and delegates below, allow only an access split.
		/// </summary>
		static ItemGroup CreateDefaultInterfacesGroup()
		{
			ItemGroup interfaces = new ItemGroup()
			{
				Name = InterfacesGroupName,
				CanSplitByAccess = true,
				CanSplitByConstancy = false,
				CanSplitByStatic = false
			};

			return interfaces;
		}

		static ItemGroup CreateDefaultEnumsGroup()
		{
			ItemGroup enums = new ItemGroup()
			{
				Name = EnumsGroupName,
				CanSplitByAccess = true,
				CanSplitByConstancy = false,
				CanSplitByStatic = false
			};

			return enums;
		}

		static ItemGroup CreateDefaultDelegatesGroup()
		{
			ItemGroup delegates = new ItemGroup()
			{
				Name = DelegatesGroupName,
				CanSplitByAccess = true,
				CanSplitByConstancy = false,
				CanSplitByStatic = false
			};

			return delegates;
		}

		/// <summary>
		/// Namespaces, using directives, extern alias directives and overloaded operators allow no
		/// split of any kind.
		/// </summary>
		static ItemGroup CreateDefaultNamespacesGroup()
		{
			ItemGroup namespaces = new ItemGroup()
			{
				Name = NamespacesGroupName,
				CanSplitByAccess = false,
				CanSplitByConstancy = false,
				CanSplitByStatic = false
			};

			return namespaces;
		}

		static ItemGroup CreateDefaultUsingDirectivesGroup()
		{
			ItemGroup usingDirectives = new ItemGroup()
			{
				Name = UsingDirectivesGroupName,
				CanSplitByAccess = false,
				CanSplitByConstancy = false,
				CanSplitByStatic = false
			};

			return usingDirectives;
		}

		static ItemGroup CreateDefaultExternAliasDirectivesGroup()
		{
			ItemGroup externAliasDirectives = new ItemGroup()
			{
				Name = ExternAliasDirectivesGroupName,
				CanSplitByAccess = false,
				CanSplitByConstancy = false,
				CanSplitByStatic = false
			};

			return externAliasDirectives;
		}

		/// <summary>
		/// Public, unlike the other creators, and used by both the type-level list and FromString.
		/// </summary>
		public static ItemGroup CreateOverloadedOperatorsGroup()
		{
			ItemGroup operatorItemGroup = new ItemGroup()
			{
				Name = OverloadedOperatorsGroupName,
				CanSplitByAccess = false,
				CanSplitByConstancy = false,
				CanSplitByStatic = false
			};

			return operatorItemGroup;
		}

		/// <summary>
		/// Maps a name back to a freshly built default group. The C# string switch is an exact,
		/// case-sensitive match: "Fields" returns the fields group with all three splits allowed,
		/// while "fields" reaches the default branch.
		/// </summary>
		public static ItemGroup FromString(string  name)
		{
			Argument.MustNotBeNullOrEmpty(name, "name");
			switch(name)
			{
				case MethodsGroupName:
					return CreateDefaultMethodsGroup();
				case IndexersGroupName:
					return CreateDefaultIndexersGroup();
				case PropertiesGroupName:
					return CreateDefaultPropertiesGroup();
				case EventsGroupName:
					return CreateDefaultEventsGroup();
				case FinalizersGroupName:
					return CreateDefaultFinalizesGroup();
				case ConstructorsGroupName:
					return CreateDefaultConstructorsGroup();
				case FieldsGroupName:
					return CreateDefaultFieldsGroup();
				case ClassesGroupName:
					return CreateDefaultClassesGroup();
				case StructsGroupName:
					return CreateDefaultStructsGroup();
				case InterfacesGroupName:
					return CreateDefaultInterfacesGroup();
				case EnumsGroupName:
					return CreateDefaultEnumsGroup();
				case DelegatesGroupName:
					return CreateDefaultDelegatesGroup();
				case NamespacesGroupName:
					return CreateDefaultNamespacesGroup();
				case UsingDirectivesGroupName:
					return CreateDefaultUsingDirectivesGroup();
				case ExternAliasDirectivesGroupName:
					return CreateDefaultExternAliasDirectivesGroup();
				case OverloadedOperatorsGroupName:
					return CreateOverloadedOperatorsGroup();
				default:
					// Any name outside the constants, such as a display caption, ends here with an
					// ArgumentException for parameter name.
					throw new ArgumentException("Incorrect name parameter value", "name");
			}
		}
	}
}
