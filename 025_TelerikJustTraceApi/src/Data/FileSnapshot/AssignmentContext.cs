/*
 * Carries the value stash and schema version to compiled assignment actions, plus the object they
 * fill, which callers set before each run and clear after.
 */
using System;

namespace Telerik.JustTrace.Api.Data.FileSnapshot
{
    public class AssignmentContext<T>
    {
        public readonly ValueStash Values;
        public readonly Int32 Version;

        public T Object;

        public AssignmentContext(ValueStash valueStash, Int32 version)
        {
            this.Values = valueStash;
            this.Version = version;
        }
    }
}
