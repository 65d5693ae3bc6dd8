/*
 * Converts lengths between device-independent pixels and centimetres or inches, going through
 * inches: a DIP is 1/96 inch and an inch is 2.54 cm. FromDip and ToDip pick the conversion from a
 * MeasurementUnit value.
 */
namespace Telerik.Windows.Controls.Diagrams.Extensions
{
    /// <summary>
    /// Calculates the equal value of passed number when it is converted into different measurement unit
    /// </summary>

    internal static class MeasurementUnitConverter
    {
        private const double DipsInInch = 96.0;
        private const double CmsInInch = 2.54;

        internal static double InchToDip(double inch)
        {
            return inch * DipsInInch;
        }

        internal static double DipToInch(double dip)
        {
            return dip / DipsInInch;
        }

        internal static double CmToDip(double cm)
        {
            // Centimetres go to inches first, then to DIPs: 2.54 cm / 2.54 = 1 inch, times 96 = 96
            // DIPs.
            return cm / CmsInInch * DipsInInch;
        }

        internal static double DipToCm(double dip)
        {
            return dip / DipsInInch * CmsInInch;
        }

        /// <summary>
        /// Any unit other than Cm or Inch is treated as DIPs and the value comes back unchanged;
        /// ToDip does the same.
        /// </summary>
        internal static double FromDip(double dipValue, MeasurementUnit measurementUnit)
        {
            double value = dipValue;
            if (measurementUnit == MeasurementUnit.Cm)
            {
                value = DipToCm(dipValue);
            }
            else if (measurementUnit == MeasurementUnit.Inch)
            {
                value = DipToInch(dipValue);
            }
            return value;
        }

        internal static double ToDip(double unitValue, MeasurementUnit measurementUnit)
        {
            double value = unitValue;
            if (measurementUnit == MeasurementUnit.Cm)
            {
                value = CmToDip(unitValue);
            }
            else if (measurementUnit == MeasurementUnit.Inch)
            {
                value = InchToDip(unitValue);
            }
            return value;
        }
    }
}
