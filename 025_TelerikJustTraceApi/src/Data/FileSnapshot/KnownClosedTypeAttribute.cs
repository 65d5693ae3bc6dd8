/*
 * Records a closed type on a class or struct; unlike the other attributes here, it may be applied
 * several times, one type each.
 */
using System;

namespace Telerik.JustTrace.Api.Data.FileSnapshot
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = true)]
    public sealed class KnownClosedTypeAttribute : Attribute
    {
        public Type KnownClosedType { get; private set; }

        public KnownClosedTypeAttribute(Type knownClosedType)
        {
            KnownClosedType = knownClosedType;
        }
    }
}
