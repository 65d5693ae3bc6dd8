namespace Telerik.Windows.Controls.Diagrams.Extensions
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Windows;
    using Telerik.Windows.Diagrams.Core;

    /// <summary>
    /// Instances of <see cref="PolylinePosition"/> represents locations along a <see cref="PolylineAnchorPoint"/> by arc-length or ratio or reason.<para />
    /// Algorithms: by ratio 0%(at start), 25%, 50%(in middle), 75%, 100%(at end); by arc-length 5, 10, 15, 20; by reason 'OnEndPoints', 'OnInitialPoints', 'OnBreakPoints', 'OnAllMutualPoints'.
    /// </summary>
    internal class PolylinePosition
    {
        /// <summary>
        /// Gets actual arc-length distance after the index-segment, where the object is located.
        /// </summary>
        /// <value>The after.</value>
        public double After { get; private set; }

        /// <summary>
        /// Gets actual arc-length distance before the index-segment, where the object is located.
        /// </summary>
        /// <value>The before.</value>
        public double Before { get; private set; }
        
        /// <summary>
        /// Gets index of the segment, where the object is located.
        /// </summary>
        /// <value>The index.</value>
        public int Index { get; private set; }

        /// <summary>
        /// Gets value in range [0.0, 1.0] representing how the segment, where the object is located, is divided - usually equals to the value of <see cref="DistanceRatio"/>.
        /// Returned value is corrected against eventual float-point calculation flaws, to stay between extremes: 0.0 and 1.0 .
        /// </summary>
        /// <value>The ratio.</value>
        public double Ratio { get; private set; }

        /// <summary>
        /// Gets reason, why the <see cref="PolylinePosition"/> was emitted.
        /// </summary>
        /// <value>The reason.</value>
        public PolylineStopPositionType Reason { get; private set; }

        /// <summary>
        /// Gets remaining arc-length distance from the start, where <see cref="PolylinePosition"/> was emitted, to the end of the route - regardless of <see cref="PolylineAnchorPoint"/>.
        /// </summary>
        /// <value>The remain.</value>
        public double Remain { get; private set; }

        /// <summary>
        /// Creates arc-length polyline-position.
        /// </summary>
        /// <param name="reason">The reason.</param>
        /// <param name="index">The index.</param>
        /// <param name="before">The before.</param>
        /// <param name="after">The after.</param>
        /// <param name="remain">The remain.</param>
        /// <returns>PolylinePosition.</returns>
        public static PolylinePosition Create(PolylineStopPositionType reason, int index, double before, double after, double remain)
        {
            // The segment length is rebuilt from its two parts, so before and after must both be
            // measured on the same segment.
            double length = before + after;

            // Before and After are clamped to [0, length] and Ratio to [0, 1], so small rounding
            // overshoots stay on the segment. For example, before 3 and after 1 give length 4 and
            // Ratio 0.75. A zero length passes 0.0 to the divide for that case.
            return new PolylinePosition()
            {
                Reason = reason,
                Index = index,
                Remain = remain,
                Before = Utils.EnsureRange(before, 0.0, length),
                After = Utils.EnsureRange(after, 0.0, length),
                Ratio = Utils.EnsureRange(Utils.SafeDivide(before, length, 0.0), 0.0, 1.0),
            };
        }

        /// <summary>
        /// Calculates arc-length distance from the start of the polyline to the point, where <see cref="PolylinePosition"/> is located.
        /// </summary>
        /// <param name="accumulatedLengths">The accumulated lengths.</param>
        /// <returns>double.</returns>
        public double GetArcLength(IList<double> accumulatedLengths)
        {
            // Segment Index needs entries at both Index and Index + 1, so Count must be at least
            // Index + 2. This is checked only in debug builds.
            Debug.Assert(this.Index + 1 < accumulatedLengths.Count, "Internal assertion failed due to index going out of bounds.");
            // Interpolates between the cumulative lengths at the segment's two ends. For example,
            // lengths [0, 10, 25], Index 1 and Ratio 0.4 give 10 + 0.4 * 15 = 16.
            return Utils.Lerp(accumulatedLengths[this.Index], accumulatedLengths[this.Index + 1], this.Ratio);
        }

        /// <summary>
        /// Calculates normal direction for the polyline, where <see cref="PolylinePosition"/> is located.
        /// </summary>
        /// <param name="polyline">The polyline.</param>
        /// <param name="cornerRadius">The corner radius.</param>
        /// <returns>Vector.</returns>
        public Vector GetNormal(PolylineInfo polyline, double cornerRadius)
        {
            // Only the segment index and ratio are passed on, so the position carries no point
            // data of its own.
            return polyline.SmoothNormal(this.Index, this.Ratio, cornerRadius);
        }

        /// <summary>
        /// Calculates point on the polyline, where <see cref="PolylinePosition"/> is located.
        /// </summary>
        /// <param name="points">The points.</param>
        /// <returns>Point.</returns>
        public Point GetPoint(IList<Point> points)
        {
            // Same bound as the arc-length lookup: both end points of segment Index must exist.
            Debug.Assert(this.Index + 1 < points.Count);
            // Ratio 0 gives points[Index] and Ratio 1 gives points[Index + 1].
            return Utils.Lerp(points[this.Index], points[this.Index + 1], this.Ratio);
        }
    }
}
