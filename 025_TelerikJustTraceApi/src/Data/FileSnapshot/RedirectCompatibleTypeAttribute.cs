/*
 * Records on a class or struct a new type, given to the constructor and kept in NewType; it may be
 * applied once.
 */
using System;

namespace Telerik.JustTrace.Api.Data.FileSnapshot
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = false)]
    public sealed class RedirectCompatibleTypeAttribute : Attribute
    {
        public Type NewType { get; set; }

        public RedirectCompatibleTypeAttribute(Type type)
        {
            NewType = type;
        }
    }
}
