/*
 * Declares the contracts used to read and write file snapshots: each durable member reads a value
 * into a stash and emits the expressions that write it. It also builds foreach loops as expression
 * trees. A caller creates ForEachIterationState first so that it can use ItemVariable inside the
 * loop body. ForEach then wraps that body in an enumerator loop that disposes the enumerator in a
 * finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Telerik.JustTrace.Api.Data.FileSnapshot
{
    /// <summary>
    /// One durable member in a compatibility schema: reads its value into the stash and emits the
    /// expressions that write it.
    /// </summary>
    internal interface ISchemaElement
    {
        Int32 Id { get; }

        Int32 Size { get; }

        Type DataType { get; }

        void Initialize(DurableMemberAttribute configuration);

        void ReadValue(ReadingContext ctx);

        /// <summary>
        /// Adds to the writes collection instead of returning expressions, so the writes of several
        /// elements can be gathered into one list.
        /// </summary>
        void AppendWriteExpressions(Expression writer, Expression member, ICollection<Expression> writes);
    }

    /// <summary>
    /// Receives the values read for one object, keyed by member id.
    /// </summary>
    public interface IValueStash
    {
        void StoreValue<T>(int id, T value);

        T GetValue<T>(int id);
    }

    /// <summary>
    /// A stash that collects the two items of a tuple and adds the tuple to a collection.
    /// </summary>
    internal interface ITupleValueStash : IValueStash
    {
        void StoreInCollection(object collection);
    }

    internal interface IMementoConverter<T>
    {
        void Initialize(ValueStash values, CompatibilitySchema schema);

        T Convert();
    }

    /// <summary>
    /// A type stored through a separate, writable memento.
    /// </summary>
    public interface IMementoFactory<TMemento>
    {
        TMemento CreateMemento();
    }

    public interface ICompatibleReaderResolver
    {
        CompatibleReader<T> GetReader<T>(Int32 version);
    }

    public enum DurableStringKind
    {
        BinaryReaderNative,
        NullTerminated
    }

    /// <summary>
    /// Builds foreach loops as expression trees (GetEnumerator / MoveNext / Current).
    /// </summary>
    internal static class LoopExpression
    {
        internal sealed class ForEachIterationState
        {
            private readonly Expression collection;
            private readonly Type enumeratorType;
            private readonly System.Reflection.MethodInfo getEnumerator;

            public ForEachIterationState(Expression collection, bool useInterfaceCurrent)
            {
                this.collection = collection;
                // When the collection type implements no IEnumerable<T>, the item is typed object
                // and the non-generic IEnumerable is used.
                var enumerable = collection.Type.GetGenericInterfaceImplementation(typeof(IEnumerable<>));
                var itemType = enumerable != null ? enumerable.GetGenericArguments()[0] : typeof(object);
                var enumerableType = enumerable ?? typeof(System.Collections.IEnumerable);
                getEnumerator = enumerableType.GetMethod("GetEnumerator");
                // This is IEnumerator<T> for a generic collection and IEnumerator otherwise. The
                // enumerator variable takes that type so that Current is typed.
                enumeratorType = getEnumerator.ReturnType;
                ItemVariable = Expression.Variable(itemType, "item");
            }

            public ParameterExpression ItemVariable { get; private set; }

            public Expression ForEach(Expression body)
            {
                var enumerator = Expression.Variable(enumeratorType, "enumerator");
                var breakLabel = Expression.Label("break");
                // MoveNext is declared on the non-generic IEnumerator, which is why the call below
                // converts the enumerator first.
                var moveNext = typeof(System.Collections.IEnumerator).GetMethod("MoveNext");
                // The collection is converted to the interface that declares GetEnumerator, so the
                // call binds even when the collection's own type implements it explicitly.
                var enumerable = getEnumerator.DeclaringType;
                // The loop has the shape: if MoveNext() { item = (T)Current; body } else break,
                // repeated until the break label. ItemVariable is scoped to the inner block and
                // assigned on every pass.
                var loop = Expression.Loop(
                    Expression.IfThenElse(
                        Expression.Call(Expression.Convert(enumerator, typeof(System.Collections.IEnumerator)), moveNext),
                        Expression.Block(new[] { ItemVariable },
                            Expression.Assign(ItemVariable, Expression.Convert(Expression.Property(enumerator, "Current"), ItemVariable.Type)),
                            body),
                        Expression.Break(breakLabel)),
                    breakLabel);
                // The outer block declares the enumerator, assigns it, and runs the loop inside
                // try/finally, so Dispose runs even when the body throws.
                return Expression.Block(new[] { enumerator },
                    Expression.Assign(enumerator, Expression.Call(Expression.Convert(collection, enumerable), getEnumerator)),
                    Expression.TryFinally(loop, Expression.Call(Expression.Convert(enumerator, typeof(IDisposable)), typeof(IDisposable).GetMethod("Dispose"))));
            }
        }

        /// <summary>
        /// Returns a new state. Build the body from this state's ItemVariable before calling
        /// ForEach on the same state; a body built with another variable would not see the items.
        /// </summary>
        public static ForEachIterationState CreateForEachIterationState(Expression collection, bool useInterfaceCurrent)
        {
            return new ForEachIterationState(collection, useInterfaceCurrent);
        }
    }
}
