namespace Telerik.Windows.Controls.Diagrams.Extensions
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using Telerik.Windows.Diagrams.Core;

    /// <summary>
    /// The lengths and normals of the segments of a polyline, and the positions the sketch look puts its points at.
    /// Segment i runs from Points[i] to Points[i + 1].
    /// </summary>
    internal class PolylineInfo
    {
        /// <summary>
        /// Bends whose normals differ more than this (the cosine of about 25 degrees) are kept as corner points.
        /// </summary>
        private const double CornerCosine = 0.9;

        private readonly List<double> accumulatedLengths = new List<double>();
        private readonly List<Vector> normals = new List<Vector>();

        public PolylineInfo(IList<Point> points)
        {
            this.Points = points;
            this.accumulatedLengths.Add(0.0);
            for (int i = 0; i + 1 < points.Count; i++)
            {
                Vector direction = points[i + 1] - points[i];
                double length = direction.Length;
                this.accumulatedLengths.Add(this.accumulatedLengths[i] + length);
                this.normals.Add(length > 0 ? new Vector(-direction.Y / length, direction.X / length) : new Vector());
            }
        }

        public IList<Point> Points { get; private set; }

        /// <summary>
        /// The arc length from the start to each point.
        /// </summary>
        public IList<double> AccumulatedLengths
        {
            get { return this.accumulatedLengths; }
        }

        public double Length
        {
            get { return this.accumulatedLengths[this.accumulatedLengths.Count - 1]; }
        }

        /// <summary>
        /// The unit normal of segment <paramref name="index"/> at <paramref name="ratio"/> of its length. Within
        /// <paramref name="cornerRadius"/> of a bend it turns toward the neighbour's normal, to their mean at the bend itself,
        /// so the normals change smoothly along the polyline.
        /// </summary>
        public Vector SmoothNormal(int index, double ratio, double cornerRadius)
        {
            Vector normal = this.normals[index];
            double length = this.accumulatedLengths[index + 1] - this.accumulatedLengths[index];
            double radius = Math.Min(cornerRadius, length / 2);
            if (radius <= 0)
            {
                return normal;
            }

            Vector result = normal;
            double fromStart = ratio * length;
            double fromEnd = length - fromStart;
            if (index > 0 && fromStart < radius)
            {
                result = Utils.Lerp(normal, this.normals[index - 1], 0.5 * (1 - (fromStart / radius)));
            }
            else if (index + 1 < this.normals.Count && fromEnd < radius)
            {
                result = Utils.Lerp(normal, this.normals[index + 1], 0.5 * (1 - (fromEnd / radius)));
            }

            if (result.Length == 0)
            {
                return normal;
            }

            result.Normalize();
            return result;
        }

        /// <summary>
        /// Positions about <paramref name="step"/> apart along the whole polyline, evenly spaced so the last one is the end point,
        /// plus the sharp bends, so that corners keep their place.
        /// </summary>
        public List<PolylinePosition> GetPositions(double step)
        {
            var positions = new List<PolylinePosition>();
            double total = this.Length;
            int segmentCount = this.normals.Count;
            if (segmentCount == 0)
            {
                return positions;
            }

            int stepCount = Math.Max(1, (int)Math.Ceiling(total / step));
            double stepLength = total / stepCount;
            int stepIndex = 0;
            for (int i = 0; i < segmentCount; i++)
            {
                double start = this.accumulatedLengths[i];
                double end = this.accumulatedLengths[i + 1];
                for (double distance = stepIndex * stepLength; stepIndex < stepCount && distance < end; distance = ++stepIndex * stepLength)
                {
                    positions.Add(PolylinePosition.Create(PolylineStopPositionType.CompleteStep, i, distance - start, end - distance, total - distance));
                }

                bool isLast = i + 1 == segmentCount;
                if (isLast)
                {
                    positions.Add(PolylinePosition.Create(PolylineStopPositionType.CompletePolyline, i, end - start, 0, 0));
                }
                else if (this.normals[i] * this.normals[i + 1] < CornerCosine && stepIndex * stepLength > end)
                {
                    positions.Add(PolylinePosition.Create(PolylineStopPositionType.CornerPoint, i, end - start, 0, total - end));
                }
            }

            return positions;
        }
    }
}
