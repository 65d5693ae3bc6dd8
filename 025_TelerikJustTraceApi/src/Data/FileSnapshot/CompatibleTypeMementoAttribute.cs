/*
 * Records, on a class or struct, the type named as its memento, as ChartData does with its nested
 * struct.
 */
using System;

namespace Telerik.JustTrace.Api.Data.FileSnapshot
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = false)]
    public sealed class CompatibleTypeMementoAttribute : Attribute
    {
        public Type MementoType { get; set; }

        public CompatibleTypeMementoAttribute(Type mementoType)
        {
            MementoType = mementoType;
        }
    }
}
