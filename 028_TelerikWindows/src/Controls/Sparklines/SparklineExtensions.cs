using System;
using System.Windows;

namespace Telerik.Windows.Controls.Sparklines
{
    internal static class SparklineExtensions
    {
        /// <summary>
        /// Converts a normal-range band into a full-width pixel rectangle, clamping both bounds
        /// into yRange. When both bounds are NaN, or neither lies inside yRange, it returns the
        /// default empty Rect.
        /// </summary>
        internal static Rect CalculateNormalRect(this ISupportsNormalRange normalRange, Size controlSize, DataRange yRange)
        {
            Rect returnValue = default(Rect);
            if (double.IsNaN(normalRange.NormalRangeTop) && double.IsNaN(normalRange.NormalRangeBottom))
            {
                return returnValue;
            }

            if (!yRange.Contains(normalRange.NormalRangeTop) && !yRange.Contains(normalRange.NormalRangeBottom))
            {
                return returnValue;
            }

            double normalTop = Math.Max(normalRange.NormalRangeTop, normalRange.NormalRangeBottom);
            double normalBottom = Math.Min(normalRange.NormalRangeTop, normalRange.NormalRangeBottom);
            normalTop = Math.Min(yRange.Max, normalTop);
            normalBottom = Math.Max(yRange.Min, normalBottom);
            // For yRange 0..100, a size of 200 by 50 and bounds 80 and 20: y is 10, bottom is 40,
            // and the result is Rect(0, 10, 200, 30).
            double y = controlSize.Height - (yRange.ScaleToRange(normalTop) * controlSize.Height);
            double bottom = controlSize.Height - (yRange.ScaleToRange(normalBottom) * controlSize.Height);

            return new Rect(0, y, controlSize.Width, bottom - y);
        }
    }
}
