using System;
using System.Globalization;
using System.Reflection;
using Telerik.Windows.Controls;

namespace Controls.Tests.Part003
{
    /// <summary>
    /// Reaches the input assembly's internal parsers and helpers by reflection: under Mono a direct
    /// call into its internals loads its friend list, which needs its WPF ThemeInfo attribute and
    /// aborts the runtime.
    /// </summary>
    internal static class Internals
    {
        private static readonly Assembly InputAssembly = typeof(FilteringBehavior).Assembly;

        public static Type Type(string name)
        {
            return InputAssembly.GetType("Telerik.Windows.Controls." + name, true);
        }

        public static object Parser(string name, DateTimeFormatInfo format = null)
        {
            object parser = Activator.CreateInstance(Type(name), true);
            if (format != null)
            {
                parser.GetType().GetProperty("DateTimeFormat").SetValue(parser, format);
            }

            return parser;
        }

        public static bool TryParse(object parser, string text, DateTime current, out DateTime result)
        {
            var args = new object[] { text, null, current };
            bool parsed = (bool)parser.GetType().GetMethod("TryParse").Invoke(parser, args);
            result = (DateTime)args[1];
            return parsed;
        }

        public static object Call(string typeName, string method, params object[] args)
        {
            try
            {
                return Type(typeName).GetMethod(method, BindingFlags.Public | BindingFlags.Static).Invoke(null, args);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }
    }
}
