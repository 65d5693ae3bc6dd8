/*
 * Marks the single static method CoercionContext calls to adjust field assignments.
 */
using System;

namespace Telerik.JustTrace.Api.Data.FileSnapshot
{
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
	public sealed class CoercionRuleProviderAttribute : Attribute
	{
		public CoercionRuleProviderAttribute() { }
	}
}
