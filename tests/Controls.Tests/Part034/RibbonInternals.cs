using System;
using System.Reflection;

namespace Controls.Tests.Part034
{
    /// <summary>
    /// Reaches the ribbon assembly's internal types by reflection: under Mono a direct call into its
    /// internals loads its friend list, which needs its WPF ThemeInfo attribute and aborts the runtime.
    /// </summary>
    internal static class RibbonInternals
    {
        private static readonly Assembly RibbonAssembly = Assembly.Load("Telerik.Windows.Controls.RibbonView.2013.2.0812.1140");

        public static object New(string typeName)
        {
            return Activator.CreateInstance(RibbonAssembly.GetType(typeName, true), true);
        }

        public static object Enum(string typeName, string value)
        {
            return System.Enum.Parse(RibbonAssembly.GetType(typeName, true), value);
        }

        public static object CallStatic(string typeName, string method, object[] args)
        {
            try
            {
                return RibbonAssembly.GetType(typeName, true).GetMethod(method, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Invoke(null, args);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }
    }
}
