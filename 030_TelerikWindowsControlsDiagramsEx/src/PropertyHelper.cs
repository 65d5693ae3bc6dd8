/*
 * Reads and writes properties on objects by name through reflection, falling back to attached
 * dependency properties written as "Owner.Name". GetValueByPropertyPath walks a dotted path one
 * segment at a time through GetValue. SetPropertyViaPropertyPath walks every segment but the last
 * the same way, then hands the parent it reached to SetProperty. SetProperty runs the incoming
 * value through ConvertValue to match the property type before assigning it. Attached properties
 * are found by searching this assembly for a type with that simple name and reading its public
 * static field named after the property plus "Property".
 */
namespace Telerik.Windows.Controls.Diagrams.Extensions
{
    using System;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using Telerik.Windows.Diagrams.Core;

    /// <summary>
    ///   Utility methods used in working with properties.
    /// </summary>
    public static class PropertyHelper
    {
        /// <summary>
        ///   Sets the value for a given property.
        /// </summary>
        /// <param name="propertyName"> Name of the property. </param>
        /// <param name="source"> Object which needs it's property modified. </param>
        /// <param name="value"> New value of the property. </param>
        public static bool SetProperty(string propertyName, object source, object value)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            var result = true;

            var sourceType = source.GetType();
            var propertyInfo = sourceType.GetProperty(propertyName);

            // The attached-property fallback runs only when no public instance property of that
            // name exists, and only a name of exactly two dot-separated parts can match.
            if (propertyInfo == null && SetAttachedPropertyValue(propertyName, source, value))
            {
                return true;
            }

            if (propertyInfo == null)
            {
                return false;
            }

            // A read-only property throws, while a missing one only returns false.
            if (!propertyInfo.CanWrite)
            {
                throw new ArgumentException(string.Format("{0} property is read only.", propertyName));
            }

            // Failures in conversion or in the setter are swallowed and reported as false. For
            // example, "abc" for an int property makes Convert.ToInt32 throw a FormatException, so
            // the call returns false.
            try
            {
                propertyInfo.SetValue(source, ConvertValue(propertyInfo.PropertyType, value), null);
            }
            catch
            {
                result = false;
            }

            return result;
        }

        public static void SetPropertyViaPropertyPath(string propertyPath, IDiagramItem diagramItem, object newValue)
        {
            // For "A.B.C" the loop reads A from the item and then B from that result, and stores B
            // as the parent because i equals length - 2. SetProperty then assigns C on it. If any
            // step yields null, SetProperty throws ArgumentNullException.
            var propertyNames = propertyPath.Split(new[] { "." }, StringSplitOptions.RemoveEmptyEntries);
            var length = propertyNames.Count();
            // A path with a single segment, such as "Width", is ignored here and nothing is set.
            if (length < 2)
            {
                return;
            }

            var propertyInQuestionParent = (object)diagramItem;
            var coercedProperty = (object)diagramItem;
            for (var i = 0; i < length - 1; i++)
            {
                // Necessarry step for attached properties.
                coercedProperty = GetValue(propertyNames[i], coercedProperty);

                // Set the value from property name.
                if (i == length - 2)
                {
                    propertyInQuestionParent = coercedProperty;
                }
            }

            SetProperty(propertyNames[length - 1], propertyInQuestionParent, newValue);
        }

        /// <summary>
        ///   Gets the value of the property from the given object.
        /// </summary>
        public static object GetValue(string propertyName, object source)
        {
            if (source == null)
            {
                return null;
            }

            var type = source.GetType();

            PropertyInfo propertyInfo = type.GetProperty(propertyName);

            // The attached lookup only matters when reflection found no property. If both fail,
            // the method returns null rather than throwing.
            if (propertyInfo == null)
            {
                object value = null;
                if (GetAttachedPropertyValue(propertyName, source, ref value))
                {
                    return value;
                }
            }

            if (propertyInfo == null)
            {
                return null;
            }

            // A property without a getter throws, and exceptions raised by the getter are rethrown
            // wrapped in an ArgumentException.
            if (!propertyInfo.CanRead)
            {
                throw new ArgumentException(string.Format("{0} property cannot be read.", propertyName));
            }

            try
            {
                return propertyInfo.GetValue(source, null);
            }
            catch (Exception e)
            {
                throw new ArgumentException(string.Format("Cannot set property {0}.", propertyName), e);
            }
        }

        public static object GetCoercedValue(string propertyName, object source)
        {
            bool isEditedObjectUIElement;
            var result = GetValueByPropertyPath(propertyName, source, out isEditedObjectUIElement);

            // NaN and both infinities are reported as null, so a double property holding NaN reads
            // the same as a missing value.
            if (result != null && result is double)
            {
                if (double.IsNaN((double)result) || double.IsInfinity((double)result))
                {
                    return null;
                }
            }

            return result;
        }

        public static object GetValueByPropertyPath(string propertyPath, object source, out bool isEditedObjectUiElement)
        {
            // The path must contain at least one non-empty segment, because the first segment is
            // indexed directly below.
            var propertyNames = propertyPath.Split(new[] { "." }, StringSplitOptions.RemoveEmptyEntries);

            var propertyInQuestionParent = source;
            object coercedProperty = null;

            // True unless the first segment begins with "DataContext", compared under the current
            // culture. For example, "DataContext.Name" gives false and "Width" gives true.
            isEditedObjectUiElement = !propertyNames[0].StartsWith("DataContext", StringComparison.CurrentCulture);

            // Once a segment yields null, every later GetValue call also returns null, so the
            // whole path evaluates to null.
            for (var i = 0; i < propertyNames.Length; i++)
            {
                // Necessarry step for attached properties.
                coercedProperty = GetValue(propertyNames[i], propertyInQuestionParent);
                propertyInQuestionParent = coercedProperty;
            }

            return coercedProperty;
        }

        /// <summary>
        ///   Properly converst the value to a given type.
        /// </summary>
        public static object ConvertValue(Type targetType, object value)
        {
            // Only int, double, bool, decimal and string are converted, and any other target type
            // receives the value unchanged. A null becomes NaN for double, while the Convert
            // methods turn null into 0, false or an empty string.
            if (targetType == typeof(int))
            {
                return Convert.ToInt32(value);
            }

            if (targetType == typeof(double))
            {
                return value == null ? double.NaN : Convert.ToDouble(value);
            }

            if (targetType == typeof(bool))
            {
                return Convert.ToBoolean(value);
            }

            if (targetType == typeof(decimal))
            {
                return Convert.ToDecimal(value);
            }

            if (targetType == typeof(string))
            {
                return Convert.ToString(value);
            }

            return value;
        }

        /// <summary>
        ///   Returns the default value of the property type.
        /// </summary>
        public static object GetDefaultValue(Type type)
        {
            if (type == typeof(int))
            {
                return 0;
            }

            if (type == typeof(double))
            {
                return 0d;
            }

            if (type == typeof(bool))
            {
                return false;
            }

            if (type == typeof(decimal))
            {
                return (decimal)0;
            }

            if (type == typeof(string))
            {
                return string.Empty;
            }

            if (type.IsEnum)
            {
                // An enum defaults to the first name returned by Enum.GetNames. An enum with no
                // members throws IndexOutOfRangeException here.
                return Enum.Parse(type, Enum.GetNames(type)[0], true);
            }

            // Any type not listed above, including other value types, gets null.
            return null;
        }

        /// <summary>
        ///   Resolves the attached property from name.
        /// </summary>
        /// <param name="propertyName"> Name of the property. </param>
        private static DependencyProperty DiscoverAttachedProperty(string propertyName)
        {
            // Only a two-part name such as "Owner.Name" is accepted, and any other shape returns
            // null.
            var attachedPropertyInfo = propertyName.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            if (attachedPropertyInfo.Length == 2)
            {
                var assembly = typeof(PropertyHelper).Assembly;
                var typeName = attachedPropertyInfo[0];

                // The search matches only the simple type name within this assembly and takes the
                // first type found, so owner types from other assemblies are never resolved.
                var type = assembly.GetTypes().FirstOrDefault(t => t.Name == typeName);
                if (type != null)
                {
                    return DiscoverAttachedProperty(attachedPropertyInfo[1], type);
                }
            }

            return null;
        }

        private static DependencyProperty DiscoverAttachedProperty(string propertyName, Type type)
        {
            // FlattenHierarchy lets a public static field declared on a base type also be found. A
            // field that does not hold a DependencyProperty yields null.
            var fieldInfo = type.GetField(propertyName + "Property", BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy);
            if (fieldInfo != null)
            {
                return fieldInfo.GetValue(null) as DependencyProperty;
            }

            return null;
        }

        private static bool SetAttachedPropertyValue(string propertyName, object source, object value)
        {
            var attachedPropertyInfo = DiscoverAttachedProperty(propertyName);
            if (attachedPropertyInfo != null)
            {
                // Once an attached property has been resolved, a source that is not a
                // DependencyObject throws instead of returning false.
                var sourceDependencyObject = source as DependencyObject;
                if (sourceDependencyObject == null)
                {
                    throw new ArgumentException("Source is not a dependency object.", "source");
                }

                sourceDependencyObject.SetValue(attachedPropertyInfo, value);
                return true;
            }

            return false;
        }

        private static bool GetAttachedPropertyValue(string propertyName, object source, ref object value)
        {
            var attachedPropertyInfo = DiscoverAttachedProperty(propertyName);
            if (attachedPropertyInfo != null)
            {
                var sourceDependencyObject = source as DependencyObject;
                if (sourceDependencyObject == null)
                {
                    throw new ArgumentException("Source is not a dependency object.", "source");
                }

                // The result goes back through the ref parameter, and the return value only
                // reports whether an attached property was found.
                value = sourceDependencyObject.GetValue(attachedPropertyInfo);
                return true;
            }

            return false;
        }
    }
}
