/*
 * Wraps one instance of an internal grid type and drives it through reflection alone. New resolves
 * a name under the grid view namespace, in the assembly that defines GridViewExportOptions, and
 * may use a non-public constructor. Get, Call and the indexer then look up public members on that
 * instance's runtime type. Call unwraps TargetInvocationException, so a test that expects an
 * exception sees the one the invoked member threw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Telerik.Windows.Controls;

namespace Controls.Tests.Part031
{
    /// <summary>
    /// Reaches the grid assembly's internal row layout types by reflection: under Mono a direct call into
    /// its internals loads its friend list, which needs its WPF ThemeInfo attribute and aborts the runtime.
    /// </summary>
    internal sealed class GridInternals
    {
        /// <summary>
        /// Anchoring on a public type loads the assembly without spelling its name as a string.
        /// </summary>
        private static readonly Assembly GridAssembly = typeof(GridViewExportOptions).Assembly;
        private readonly object target;

        private GridInternals(object target)
        {
            this.target = target;
        }

        public static GridInternals New(string typeName, params object[] args)
        {
            // Passing true makes a misspelt type name throw here instead of handing null to
            // Activator.
            Type type = GridAssembly.GetType("Telerik.Windows.Controls.GridView." + typeName, true);
            // NonPublic lets internal constructors be chosen; the constructor is matched against
            // the runtime types of args.
            return new GridInternals(Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, args, null));
        }

        public T Get<T>(string property)
        {
            return (T)this.target.GetType().GetProperty(property).GetValue(this.target);
        }

        public T Call<T>(string method, params object[] args)
        {
            try
            {
                return (T)this.target.GetType().GetMethod(method).Invoke(this.target, args);
            }
            catch (TargetInvocationException e)
            {
                // Rethrowing the inner exception keeps its type, which is what Assert.Throws
                // compares.
                throw e.InnerException;
            }
        }

        public void Call(string method, params object[] args)
        {
            this.Call<object>(method, args);
        }

        public object this[int index]
        {
            // Item is the property name C# gives an indexer; the index goes in as its only
            // argument.
            get { return this.target.GetType().GetProperty("Item").GetValue(this.target, new object[] { index }); }
            set { this.target.GetType().GetProperty("Item").SetValue(this.target, value, new object[] { index }); }
        }
    }
}
