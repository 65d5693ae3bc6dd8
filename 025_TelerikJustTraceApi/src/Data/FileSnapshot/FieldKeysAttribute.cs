/*
 * Marks an enum, at most once, and carries no data.
 */
using System;

namespace Telerik.JustTrace.Api.Data.FileSnapshot
{
	[AttributeUsage(AttributeTargets.Enum, AllowMultiple = false)]
	public sealed class FieldKeysAttribute : Attribute { }
}
