using System.Runtime;
using System.Text.RegularExpressions;

namespace Telerik.JustTrace.Api.Data.Performance
{
    /// <summary>
    /// Encapculates parsing functionality for metadata information.
    /// </summary>
    public class ParseHelper
    {
        /// <summary>
        /// Everything before the last dot is the explicit interface. For example "IFoo.Bar" gives
        /// interface "IFoo" and method "Bar".
        /// </summary>
        private static readonly Regex functionNameParser = new Regex(@"^((?<interface>.+)\.)?(?<methodName>[^\.]+)$",
            RegexOptions.Compiled | RegexOptions.ExplicitCapture | RegexOptions.IgnoreCase | RegexOptions.Singleline);

        private static readonly Regex classNameParser = new Regex(@"^((?<namespace>.+)\.)?(?<classname>[^\.]+)$",
            RegexOptions.Compiled | RegexOptions.ExplicitCapture | RegexOptions.IgnoreCase | RegexOptions.Singleline);

        /// <summary>
        /// Parse the class name, extracting the namespace.
        /// </summary>
        /// <param name="fullClassName">The target full class name.</param>
        /// <param name="nameSpace">The extracted namespace.</param>
        /// <param name="className">The extracted class name.</param>
        /// <returns>True if parsed, false if otherwise.</returns>
        public static bool ParseClassName(string fullClassName, out string nameSpace, out string className)
        {
            // A name that ends with a dot, or is empty, does not match; the whole input is then
            // returned as the class name.
            Match match = classNameParser.Match(fullClassName);
            if (match.Success)
            {
                className = match.Groups["classname"].Value;
                var namespaceGroup = match.Groups["namespace"];
                nameSpace = namespaceGroup.Success ? namespaceGroup.Value : null;
                return true;
            }

            className = fullClassName;
            nameSpace = null;
            return false;
        }

        /// <summary>
        /// Parse the function name, extracting the explicit interface implementation, if possible.
        /// </summary>
        /// <param name="fullFunctionName">The target full method name.</param>
        /// <param name="explicitInterface">The extracted explicit interface implementation.</param>
        /// <param name="functionName">The extracted method name.</param>
        /// <returns>True if parsed, false if otherwise.</returns>
        public static bool ParseFunctionName(string fullFunctionName, out string explicitInterface, out string functionName)
        {
            // As above, a failed match returns the whole input as the method name.
            Match match = functionNameParser.Match(fullFunctionName);
            if (match.Success)
            {
                functionName = match.Groups["methodName"].Value;
                var explicitInterfaceGroup = match.Groups["interface"];
                explicitInterface = explicitInterfaceGroup.Success ? explicitInterfaceGroup.Value : null;
                return true;
            }

            functionName = fullFunctionName;
            explicitInterface = null;
            return false;
        }
    }
}
