/*
 * Fills an instance of T directly, without a memento, by running the schema's cached assignment
 * action on an uninitialized T and returning it.
 */
using System;
using System.Runtime.Serialization;

namespace Telerik.JustTrace.Api.Data.FileSnapshot
{
    internal class MementolessConverter<T> : IMementoConverter<T>
    {
        private AssignmentContext<T> assignmentContext;
        private CoercionContext<T>.AssignmentAction assignmentAction;

        public void Initialize(ValueStash values, CompatibilitySchema schema)
        {
            assignmentContext = new AssignmentContext<T>(values, schema.Version);
            assignmentAction = CoercionContext<T>.GetAssignmentAction(schema);
        }

        public T Convert()
        {
            // No constructor runs, so members without a schema element stay at their default
            // values, and a null action leaves the whole object default.
            assignmentContext.Object = (T)FormatterServices.GetUninitializedObject(typeof(T));

            if (assignmentAction != null)
            {
                assignmentAction(assignmentContext);
            }

            var ret = assignmentContext.Object;
            assignmentContext.Object = default(T);

            return ret;
        }
    }
}
