/*
 * Marks a class or struct, at most once, and carries no data.
 */
using System;

namespace Telerik.JustTrace.Api.Data.FileSnapshot
{
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = false)]
	public sealed class CompatibleTypeAttribute : Attribute
	{
	}
}
