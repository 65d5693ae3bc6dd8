/*
 * Holds a ruler's visible range, zoom, placement, unit and scale definitions, and builds the tick
 * and label items that fall inside that range. GetVisibleData picks the scale definition for the
 * current zoom, walks each item definition's interval outward from zero in both directions, and
 * keeps the values between Min and Max. The setters turn infinite values into NaN, and Interval
 * and Zoom do the same for values at or below zero. A NaN Min, Max or Zoom yields no items, since
 * every comparison with NaN is false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Telerik.Windows.Controls.Diagrams.Extensions
{
    internal class RulerScale
    {
        private static readonly RulerScale emptyInstance = new RulerScale();

        private double interval;

        private double min;

        private double max;

        private double zoom;

        internal RulerScale()
        {
        }

        internal static RulerScale Empty
        {
            get
            {
                return emptyInstance;
            }
        }

        internal double Interval
        {
            get
            {
                return this.interval;
            }

            set
            {
                double result = value;
                if (value <= 0 || double.IsInfinity(value))
                {
                    result = double.NaN;
                }

                this.interval = result;
            }
        }

        internal double Min
        {
            get
            {
                return this.min;
            }

            set
            {
                double result = value;
                if (double.IsInfinity(value))
                {
                    result = double.NaN;
                }

                this.min = result;
            }
        }

        internal double Max
        {
            get
            {
                return this.max;
            }

            set
            {
                double result = value;
                if (double.IsInfinity(value))
                {
                    result = double.NaN;
                }

                this.max = result;
            }
        }

        internal double Zoom
        {
            get
            {
                return this.zoom;
            }

            set
            {
                double result = value;
                if (value <= 0 || double.IsInfinity(value))
                {
                    result = double.NaN;
                }

                this.zoom = result;
            }
        }

        internal System.Windows.Controls.Dock Placement { get; set; }

        internal MeasurementUnit MeasurementUnit { get; set; }

        internal IEnumerable<DiagramScaleDefinition> ScaleDefinitions { get; set; }

        internal IEnumerable<RulerScaleItem> GetVisibleData()
        {
            var visibleData = CalculateScale(this.Min, this.Max, this.Zoom, this.Placement, this.MeasurementUnit, this.ScaleDefinitions);
            return visibleData;
        }

        private static List<RulerScaleItem> CalculateScale(
            double min,
            double max,
            double zoom,
            System.Windows.Controls.Dock placement,
            MeasurementUnit measurementUnit,
            IEnumerable<DiagramScaleDefinition> scaleDefinitions)
        {
            var scaleToUse = ChooseScaleForZoom(zoom, scaleDefinitions);
            var items = new HashSet<RulerScaleItem>();

            if (scaleToUse == null)
            {
                return items.ToList();
            }

            // Definitions are visited from last to first, and the set keeps the first of any equal
            // items. Items are equal when value, position and label flag match, so where two tick
            // definitions reach the same value, the later definition in ItemDefinitions wins; a
            // label at that value is kept beside the tick. Example: small ticks every 10 listed
            // before large ticks every 100 give a large tick at 100.
            for (var i = scaleToUse.ItemDefinitions.Count - 1; i >= 0; i--)
            {
                var itemDefinition = scaleToUse.ItemDefinitions[i];
                
                // Counting from zero keeps ticks on multiples of the interval whatever Min is.
                // Example: Min 15, Max 50 and interval 10 visit 0 to 50 and keep 20, 30, 40 and
                // 50. The negative loop below stops at once, because -10 is below 15.
                for (double value = 0; value <= max; value += itemDefinition.Interval)
                {
                    if (value >= min)
                    {
                        var position = CalculateItemPositionFromValue(value, zoom, measurementUnit);

                        var rulerItem = new RulerScaleItem(value, position, itemDefinition, placement);
                        items.Add(rulerItem);
                    }
                }

                for (var value = -itemDefinition.Interval; value >= min; value -= itemDefinition.Interval)
                {
                    if (value <= max)
                    {
                        var position = CalculateItemPositionFromValue(value, zoom, measurementUnit);

                        var rulerItem = new RulerScaleItem(value, position, itemDefinition, placement);
                        items.Add(rulerItem);
                    }
                }
            }

            items.OrderBy(x => x.Value).ThenBy(x => x.IsLabel);
            return items.ToList();
        }

        /// <summary>
        /// Picks the definition with the smallest MaxZoom that is still at least the zoom. Example:
        /// MaxZoom values 0.5, 1 and 2 with zoom 0.8 pick 1; zoom 3 matches none, so no items are
        /// produced.
        /// </summary>
        private static DiagramScaleDefinition ChooseScaleForZoom(double zoom, IEnumerable<DiagramScaleDefinition> scaleDefinitions)
        {
            if (scaleDefinitions != null)
            {
                var scale = scaleDefinitions
                    .Where(x => zoom <= x.MaxZoom)
                    .OrderBy(x => x.MaxZoom)
                    .FirstOrDefault();
                return scale;
            }

            return null;
        }

        /// <summary>
        /// Scales the value by zoom, converts it with the measurement unit and rounds to a whole
        /// number using Math.Round's default midpoint-to-even rule. Example: value 20 at zoom 1.5
        /// gives 30 before conversion.
        /// </summary>
        private static double CalculateItemPositionFromValue(double value, double zoom, MeasurementUnit measurementUnit)
        {
            var pixelValue = value * zoom;
            var convertedValue = MeasurementUnitConverter.ToDip(pixelValue, measurementUnit);
            return Math.Round(convertedValue, 0);
        }
    }
}
