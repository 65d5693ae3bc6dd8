using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Telerik.Windows.Controls.Diagrams.Extensions
{
    /// <summary>
    /// Used in jitter animation.
    /// </summary>
    internal class RandomEngine
    {
        private readonly Random random;

        private double? cachedSampleValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="RandomEngine"/> class.
        /// </summary>
        /// <param name="seed">The seed.</param>
        public RandomEngine(long seed)
        {
            // The cast keeps only the low 32 bits of the seed. An equal seed gives an equal
            // sequence.
            this.random = new Random((int)seed);
        }

        /// <summary>
        /// Returns a random number around a mean with a specific variance.
        /// </summary>
        /// <param name="mean">The mean.</param>
        /// <param name="variance">The variance.</param>
        /// <returns></returns>
        public double NextGaussian(double mean, double variance)
        {
            // The variance argument scales a unit normal sample, so it acts as the standard
            // deviation.
            return this.GetGaussianValue() * variance + mean;
        }

        /// <summary>
        /// Returns a random number between min and max.
        /// </summary>
        /// <param name="min">The min.</param>
        /// <param name="max">The max.</param>
        /// <returns></returns>
        public double NextUniform(double min, double max)
        {
            return this.GetUniformValue() * (max - min) + min;
        }

        internal void DisturbPoints(double scale, IList<Point> points, IList<Vector> normals)
        {
            int count = points.Count;

            // Starting at 1 keeps the first point fixed. Normals needs at least as many entries as
            // points.
            for (int i = 1; i < count; i++)
            {
                double a = this.NextGaussian(0, 1 * scale);
                double b = this.NextUniform(-0.5, 0.5) * scale;

                // a moves the point along (-normal.Y, normal.X), at right angles to the normal. b
                // moves it along the normal.
                points[i] = new Point(points[i].X + normals[i].X * b - normals[i].Y * a,
                                points[i].Y + normals[i].X * a + normals[i].Y * b);
            }    
        }

        private double GetGaussianValue()
        {
            // Every second call returns the sample cached by the previous call without drawing.
            if (this.cachedSampleValue.HasValue)
            {
                double value = this.cachedSampleValue.Value;

                this.cachedSampleValue = null;

                return value;
            }

            double x1;
            double x2;
            double w;

            // Pairs outside the unit circle are rejected so that w stays below 1 and the logarithm
            // is negative.
            do
            {
                x1 = 2.0d * this.GetUniformValue() - 1.0d;
                x2 = 2.0d * this.GetUniformValue() - 1.0d;
                w = x1 * x1 + x2 * x2;
            }
            while (w >= 1.0d);

            // Polar method: for x1 = 0.6, x2 = 0, w = 0.36 and v ≈ 2.38. The returned and cached
            // values are two independent standard normal samples.
            double v = Math.Sqrt((-2.0d * Math.Log(w)) / w);

            this.cachedSampleValue = x1 * v;
            return x2 * v;
        }

        private double GetUniformValue()
        {
            return this.random.NextDouble();
        }
    }

    internal sealed class PathSegmentInfo
    {
        public PathSegmentInfo(Point startPoint, PathSegment pathSegment)
        {
            this.PathSegment = pathSegment;
            this.StartPoint = startPoint;
        }

        public PathSegment PathSegment { get; private set; }

        public Point StartPoint { get; private set; }
    }
}
