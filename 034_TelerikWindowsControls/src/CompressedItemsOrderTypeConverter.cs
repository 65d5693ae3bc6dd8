/*
 * Turns a string of integers separated by the invariant culture's list separator into an int
 * array, so the value can be written as text; any other source type is handed to the base
 * TypeConverter.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Telerik.Windows.Controls
{
    internal class CompressedItemsOrderTypeConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
            {
                return true;
            }

            return base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string s = value as string;
            if (s == null)
            {
                return base.ConvertFrom(context, culture, value);
            }

            // The invariant list separator is a comma, so "2,0,1" yields {2, 0, 1}; an empty or
            // non-numeric entry makes int.Parse throw.
            string[] strArray = s.Split(new string[] { CultureInfo.InvariantCulture.TextInfo.ListSeparator }, StringSplitOptions.None);
            int[] numArray = new int[strArray.Length];
            for (int i = 0; i < strArray.Length; i++)
            {
                numArray[i] = int.Parse(strArray[i], CultureInfo.InvariantCulture);
            }

            return numArray;
        }
    }
}
