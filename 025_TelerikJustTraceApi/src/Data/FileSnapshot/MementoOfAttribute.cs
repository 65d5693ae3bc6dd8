/*
 * Placed on a memento type to name the type it belongs to, as _ChartData names ChartData.
 */
using System;

namespace Telerik.JustTrace.Api.Data.FileSnapshot
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = false)]
    public sealed class MementoOfAttribute : Attribute
    {
        public Type Type { get; set; }

        public MementoOfAttribute(Type type)
        {
            Type = type;
        }
    }
}
