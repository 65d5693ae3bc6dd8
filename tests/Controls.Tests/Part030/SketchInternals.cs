/*
 * Wraps reflection over the extensions assembly so tests can create its types, call static and
 * instance members, and read properties by name. The assembly is located through one public type
 * it exports. Every lookup uses the All binding flags, so private and internal members resolve as
 * readily as public ones. Invocation failures are unwrapped, so tests see the member's own
 * exception.
 */
using System;
using System.Reflection;
using Telerik.Windows.Controls.Diagrams.Extensions;

namespace Controls.Tests.Part030
{
    /// <summary>
    /// Reaches the extensions assembly's internal sketch and ruler maths by reflection: under Mono a direct call into
    /// its internals loads its friend list, which needs its WPF ThemeInfo attribute and aborts the runtime.
    /// </summary>
    internal static class SketchInternals
    {
        private const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        /// <summary>
        /// Only this public converter type is referenced directly; everything else is reached
        /// through the Assembly object.
        /// </summary>
        private static readonly Assembly ExtensionsAssembly = typeof(EditItemTypeTypeConverter).Assembly;

        public static Type Type(string name)
        {
            // The name is relative to the extensions namespace; throwOnError true makes an unknown
            // name throw instead of returning null.
            return ExtensionsAssembly.GetType("Telerik.Windows.Controls.Diagrams.Extensions." + name, true);
        }

        public static object New(string typeName, params object[] args)
        {
            // Passing All lets Activator choose a non-public constructor that matches args.
            return Activator.CreateInstance(Type(typeName), All, null, args, null);
        }

        public static object Static(string typeName, string method, params object[] args)
        {
            return Invoke(Type(typeName), null, method, BindingFlags.InvokeMethod, args);
        }

        public static object Call(object target, string method, params object[] args)
        {
            // Lookup uses the target's runtime type, so members declared on the concrete type
            // resolve.
            return Invoke(target.GetType(), target, method, BindingFlags.InvokeMethod, args);
        }

        public static T Get<T>(object target, string property)
        {
            return (T)Invoke(target.GetType(), target, property, BindingFlags.GetProperty, null);
        }

        private static object Invoke(Type type, object target, string name, BindingFlags kind, object[] args)
        {
            try
            {
                // kind is ORed with All so private, internal and static members are reachable for
                // both method calls and property reads.
                return type.InvokeMember(name, kind | All, null, target, args);
            }
            catch (TargetInvocationException e)
            {
                // Rethrows the member's own exception so tests can assert on its type.
                throw e.InnerException;
            }
        }
    }
}
