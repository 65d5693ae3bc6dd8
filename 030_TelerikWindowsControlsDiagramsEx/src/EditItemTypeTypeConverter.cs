namespace Telerik.Windows.Controls.Diagrams.Extensions
{
    using System;
    using System.ComponentModel;
    using System.Globalization;

    /// <summary>
    /// Type converter for the <see cref="EditItemType"/> for XAML support.
    /// </summary>
    public class EditItemTypeTypeConverter : TypeConverter
    {
        /// <summary>
        /// Determines if the instance can be converted from string.
        /// </summary>
        /// <param name="context">An IValueSerializerContext.</param>
        /// <param name="sourceType">The source type of the conversion.</param>
        /// <returns>Returns true if the conversion.</returns>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string);
        }

        /// <summary>
        /// Convert from string value.
        /// </summary>
        /// <param name="context">An IValueSerializerContext.</param>
        /// <param name="culture">The Culture.</param>
        /// <param name="value">The instance to convert from.</param>
        /// <returns>Returns the instance converted to EditItemType.</returns>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // A null value yields None.
            EditItemType result = EditItemType.None;
            if (value != null || (value != null && !string.IsNullOrEmpty(value.ToString())))
            {
                // Tokens may be separated by spaces, commas or both. Empty tokens are dropped, so
                // "A, B" gives two names.
                var args = value.ToString().Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);

                for (int i = 0; i < args.Length; i++)
                {
                    // Names are matched ignoring case. An unknown name makes Enum.Parse throw.
                    EditItemType currentValue = (EditItemType)Enum.Parse(typeof(EditItemType), args[i], true);

                    // The first token replaces None and later tokens are OR-ed in, so the result
                    // combines every listed flag.
                    if (i == 0)
                    {
                        result = currentValue;
                    }
                    else
                    {
                        result |= currentValue;
                    }
                }
            }

            return result;
        }
    }
}
