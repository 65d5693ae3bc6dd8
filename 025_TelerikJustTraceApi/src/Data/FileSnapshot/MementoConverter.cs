/*
 * Turns stashed values into T by way of a memento: an uninitialized TMemento is filled by the
 * schema's cached assignment action, then passed to T's memento constructor through a compiled
 * lambda.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.Serialization;

namespace Telerik.JustTrace.Api.Data.FileSnapshot
{
    internal class MementoConverter<T, TMemento> : IMementoConverter<T>
    {
        private AssignmentContext<TMemento> assignmentContext;
        private CoercionContext<TMemento>.AssignmentAction assignmentAction;
        private static readonly Func<TMemento, T> ConvertCore;

        /// <summary>
        /// Compiled once per closed pair of T and TMemento, so each conversion calls the
        /// constructor without reflection.
        /// </summary>
        static MementoConverter()
        {
            var mementoCtor = typeof(T).GetMementoCtor();
            var ctorArg = Expression.Parameter(typeof(TMemento), "memento");
            var conversionLogic = Expression.New(mementoCtor, ctorArg);
            var conversionLambda = Expression.Lambda(conversionLogic, ctorArg);

            ConvertCore = (Func<TMemento, T>)conversionLambda.Compile();
        }

        public void Initialize(ValueStash values, CompatibilitySchema schema)
        {
            assignmentContext = new AssignmentContext<TMemento>(values, schema.Version);
            assignmentAction = CoercionContext<TMemento>.GetAssignmentAction(schema);
        }

        public T Convert()
        {
            // GetUninitializedObject runs no constructor, so members without a schema element keep
            // their default values.
            assignmentContext.Object = (TMemento)FormatterServices.GetUninitializedObject(typeof(TMemento));

            if (assignmentAction != null)
            {
                assignmentAction(assignmentContext);
            }

            var ret = assignmentContext.Object;
            // Cleared so the context holds no reference to the finished memento between reads.
            assignmentContext.Object = default(TMemento);

            return ConvertCore(ret);
        }
    }
}
