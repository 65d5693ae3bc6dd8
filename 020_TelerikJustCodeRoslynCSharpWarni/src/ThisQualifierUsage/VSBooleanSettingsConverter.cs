using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Telerik.JustCode.Common;

namespace Telerik.JustCode.RoslynCSharpWarnings.ThisQualifierUsage
{
    /// <summary>Reads a boolean IDE option, whatever form the IDE keeps it in.</summary>
    internal static class VSBooleanSettingsConverter
    {
        /// <summary>
        /// A bool as is; a number is true when not zero; a string as a bool or a number, or as XML
        /// whose Value attribute or text holds one.
        /// </summary>
        public static bool TryConvert(object value, out bool result)
        {
            result = false;
            if (value is bool)
            {
                result = (bool)value;
                return true;
            }

            var text = value as string;
            if (text == null)
            {
                if (value is IConvertible && !(value is DateTime) && !(value is char))
                {
                    try
                    {
                        result = Convert.ToDecimal(value, CultureInfo.InvariantCulture) != 0;
                        return true;
                    }
                    catch (FormatException)
                    {
                        return false;
                    }
                }

                return false;
            }

            text = text.Trim();
            if (bool.TryParse(text, out result))
            {
                return true;
            }

            int number;
            if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
            {
                result = number != 0;
                return true;
            }

            if (text.StartsWith("<", StringComparison.Ordinal))
            {
                try
                {
                    var element = XElement.Parse(text);
                    var attribute = element.DescendantsAndSelf().Attributes("Value").FirstOrDefault();
                    return bool.TryParse(attribute != null ? attribute.Value : element.Value.Trim(), out result);
                }
                catch (System.Xml.XmlException)
                {
                    return false;
                }
            }

            return false;
        }

        /// <summary>The IDE's "qualify member access with this (Me)" option of the language's text editor page.</summary>
        public static EnvDTE.Property GetQualifyMemberAccessWithThisOrMeProperty(this EnvDTE._DTE applicationObject, Language language)
        {
            var page = language == Language.CSharp ? "CSharp-Specific" : "Basic-Specific";
            return applicationObject.get_Properties("TextEditor", page).Item("QualifyMemberAccessWithThisOrMe");
        }
    }
}
