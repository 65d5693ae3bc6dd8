/*
 * Converts text such as "KeepFocus | ShowErrorMessage" into a combined InvalidMaskBehavior flag
 * value. The text is split on '|' and each trimmed part is looked up in a name-to-value map built
 * by reflection over the enum's fields. The matched values are OR-ed together. Non-string input
 * goes to the base converter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace Telerik.Windows.Controls.MaskedInput.Validation
{
    /// <summary>
    /// Converts strings to <see cref="InvalidMaskBehavior"/> values.
    /// </summary>
    public class InvalidMaskBehaviorTypeConverter : TypeConverter
    {
        /// <summary>
        /// Returns whether the source type can be converted.
        /// </summary>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            // Accepts strings and any type assignable to the enum's underlying type, which is int
            // here because the enum declares no other base.
            return (sourceType == typeof(string) || Enum.GetUnderlyingType(typeof(InvalidMaskBehavior)).IsAssignableFrom(sourceType));
        }

        /// <summary>
        /// Converts the value to an <see cref="InvalidMaskBehavior"/>.
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            if (value is string)
            {
                string stringValue = (string)value;
                // Null, empty text or the word None yields the zero value, which matches no named
                // member of this enum.
                if (string.IsNullOrEmpty(stringValue) || (stringValue == "None"))
                {
                    return default(InvalidMaskBehavior);
                }
                // The map is rebuilt by reflection on every conversion of a string.
                IDictionary<string, int> namesAndValues = InitializeValueToNameMapping();
                // For example, "LoseFocus | ShowErrorMessage" splits into two parts, trimmed to
                // LoseFocus (1) and ShowErrorMessage (4), which OR to 5.
                string[] singleValues = stringValue.Split('|');
                int valueToReturn = 0;
                foreach (string singleValue in singleValues)
                {
                    int actualValue = 0;
                    string trimmedSingleValue = singleValue.Trim();
                    if (namesAndValues.TryGetValue(trimmedSingleValue, out actualValue))
                    {
                        // Repeated names do no harm, because OR-ing the same flag twice leaves the
                        // value unchanged: "KeepFocus|KeepFocus" gives 2.
                        valueToReturn = valueToReturn | actualValue;
                    }
                    else
                    {
                        // Any unknown part throws, including the empty part left by a trailing
                        // '|'. The lookup is case-sensitive, so "keepfocus" also fails.
                        throw new FormatException(string.Format("'{0}' is not a valid value for InvalidMaskBehavior enum.", trimmedSingleValue));
                    }
                }
                // Enum.ToObject accepts combinations with no name of their own, such as 3 for
                // LoseFocus and KeepFocus.
                return (InvalidMaskBehavior)Enum.ToObject(typeof(InvalidMaskBehavior), valueToReturn);
            }
            else
            {
                return base.ConvertFrom(context, culture, value);
            }
        }

        private IDictionary<string, int> InitializeValueToNameMapping()
        {
            FieldInfo[] fields = typeof(InvalidMaskBehavior).GetFields();
            IDictionary<string, int> dictionary = new Dictionary<string, int>(fields.Length);
            foreach (FieldInfo fieldInfo in fields)
            {
                if (fieldInfo.IsSpecialName) // this indicates that its not an actual field, but an additional helper (__value field)
                {
                    continue;
                }
                // GetValue(null) reads the static member, and the cast to int unboxes it because
                // the enum's underlying type is int.
                dictionary.Add(fieldInfo.Name, (int)fieldInfo.GetValue(null));
            }
            return dictionary;
        }
    }
}
