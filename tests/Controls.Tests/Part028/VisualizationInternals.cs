/*
 * Type resolves a full type name in the data visualization assembly. New and Wrap put an instance
 * into a wrapper, and Get, Call and CallStatic read its properties and invoke its methods at any
 * visibility. Item builds a timeline data item over a plain Record, so tests need no other data
 * class.
 */
using System;
using System.Reflection;
using Telerik.Windows.Controls.Map;
using Telerik.Windows.Controls.Timeline;

namespace Controls.Tests.Part028
{
    /// <summary>
    /// Reaches the data visualization assembly's internal types by reflection: under Mono a direct
    /// call into its internals loads its friend list, which needs its WPF ThemeInfo attribute and
    /// aborts the runtime.
    /// </summary>
    internal sealed class VisualizationInternals
    {
        /// <summary>
        /// The assembly is located through DefaultPropertyAccessor, a type it contains.
        /// </summary>
        private static readonly Assembly VisualizationAssembly = typeof(DefaultPropertyAccessor).Assembly;
        /// <summary>
        /// Instance and static members, public and non-public, so lookups also find internal and
        /// private members.
        /// </summary>
        private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        private VisualizationInternals(object target)
        {
            this.Target = target;
        }

        public object Target { get; private set; }

        public static Type Type(string fullName)
        {
            // Passing true makes an unknown type name throw instead of returning null.
            return VisualizationAssembly.GetType(fullName, true);
        }

        public static VisualizationInternals New(string fullName, params object[] args)
        {
            // The args pick the matching constructor, non-public ones included. A null binder and
            // a null culture mean the defaults.
            return new VisualizationInternals(Activator.CreateInstance(Type(fullName), Any, null, args, null));
        }

        public static VisualizationInternals Wrap(object target)
        {
            return new VisualizationInternals(target);
        }

        public static object CallStatic(string typeName, string method, params object[] args)
        {
            // GetMethod looks up by name only, so a method with overloads throws
            // AmbiguousMatchException.
            return Invoke(Type(typeName).GetMethod(method, Any), null, args);
        }

        public T Get<T>(string property)
        {
            // A T that does not match the property's type throws InvalidCastException at the cast.
            return (T)this.Target.GetType().GetProperty(property, Any).GetValue(this.Target);
        }

        public T Call<T>(string method, params object[] args)
        {
            return (T)Invoke(this.Target.GetType().GetMethod(method, Any), this.Target, args);
        }

        /// <summary>
        /// A timeline item over a plain record, read through the timeline's paths.
        /// </summary>
        public static TimelineDataItem Item(DateTime start, TimeSpan duration)
        {
            // The paths name Record's properties, so the timeline reads start and duration from
            // the plain object.
            return new TimelineDataItem { DataItem = new Record { Start = start, Duration = duration }, StartPath = "Start", DurationPath = "Duration" };
        }

        private static object Invoke(MethodInfo method, object target, object[] args)
        {
            try
            {
                return method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                // Unwrapping the reflection wrapper lets callers see the original exception type,
                // as Assert.Throws expects.
                throw e.InnerException;
            }
        }

        /// <summary>
        /// A plain data object whose property names match the paths used by Item.
        /// </summary>
        public class Record
        {
            public DateTime Start { get; set; }

            public TimeSpan Duration { get; set; }
        }
    }
}
