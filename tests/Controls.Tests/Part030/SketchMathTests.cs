/*
 * Drives the sketch internals by reflection. The tests flatten a quadratic segment into polyline
 * points with their curve parameters, place evenly spaced positions along a polyline, smooth
 * normals at a corner, jitter points with a seeded engine, and convert ruler units. Quadratic and
 * DistanceToChord are separate reference math that the flattening results are checked against.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Telerik.Windows.Controls.Diagrams.Extensions;
using Xunit;
using static Controls.Tests.Part030.SketchInternals;

namespace Controls.Tests.Part030
{
    // The sketch look's curve flattening, point placement and jitter, and the ruler's unit conversion (WPF-free).
    public class SketchMathTests
    {
        /// <summary>
        /// Two legs of length 10 that meet at a right angle at (10, 0), for a total length of 20.
        /// </summary>
        private static readonly Point[] LShape = { new Point(0, 0), new Point(10, 0), new Point(10, 10) };

        /// <summary>
        /// Quadratic Bezier point at t. For the points (0,0), (3,0), (3,3) and t = 0.5 it gives
        /// (2.25, 0.75).
        /// </summary>
        private static Point Quadratic(Point p0, Point p1, Point p2, double t)
        {
            return new Point(
                ((1 - t) * (1 - t) * p0.X) + (2 * t * (1 - t) * p1.X) + (t * t * p2.X),
                ((1 - t) * (1 - t) * p0.Y) + (2 * t * (1 - t) * p1.Y) + (t * t * p2.Y));
        }

        private static double DistanceToChord(Point point, Point start, Point end)
        {
            Vector chord = end - start;
            Vector offset = point - start;
            // The size of the cross product divided by the chord length is the perpendicular
            // distance from the point to the line through start and end.
            return Math.Abs((chord.X * offset.Y) - (chord.Y * offset.X)) / chord.Length;
        }

        private static List<Point> PositionPoints(IEnumerable positions, IList<Point> polyline)
        {
            // GetPoint places each position object on the given polyline.
            return positions.Cast<object>().Select(p => (Point)Call(p, "GetPoint", polyline)).ToList();
        }

        [Fact]
        public void CurvedCornerIsFlattenedOnTheCurveWithinTheTolerance()
        {
            Point p0 = new Point(0, 0), p1 = new Point(3, 0), p2 = new Point(3, 3);
            object segment = Static("Segment", "Create", p0, p1, p2);
            // The polyline already holds p0, so Flatten only appends the points that follow it.
            var polyline = new List<Point> { p0 };
            var parameters = new List<double>();

            Call(segment, "Flatten", polyline, 0.01, parameters);

            // Flatten records one parameter for each point it appends.
            Assert.Equal(polyline.Count - 1, parameters.Count);
            Assert.True(parameters.Count > 4);
            Assert.Equal(p2, polyline.Last());
            Assert.Equal(1.0, parameters.Last());
            double previous = 0;
            for (int i = 0; i < parameters.Count; i++)
            {
                Assert.True(parameters[i] > previous);
                Point onCurve = Quadratic(p0, p1, p2, parameters[i]);
                // Each appended point must lie on the curve at its recorded parameter.
                Assert.True((polyline[i + 1] - onCurve).Length < 1e-9);
                Point middle = Quadratic(p0, p1, p2, (previous + parameters[i]) / 2);
                // The curve point halfway between two parameters must lie within the 0.01
                // tolerance of the chord joining them.
                Assert.True(DistanceToChord(middle, polyline[i], polyline[i + 1]) <= 0.01);
                previous = parameters[i];
            }
        }

        [Fact]
        public void LineAddsOnlyItsEnd()
        {
            object line = Static("Segment", "Create", new Point(1, 1), new Point(4, 5));
            var polyline = new List<Point> { new Point(1, 1) };
            var parameters = new List<double>();

            Call(line, "Flatten", polyline, 0.5, parameters);

            Assert.Equal(new[] { new Point(1, 1), new Point(4, 5) }, polyline);
            // A straight segment needs no subdivision: it adds its end point with parameter 1.
            Assert.Equal(new[] { 1.0 }, parameters);
        }

        [Fact]
        public void PositionsAreEvenlySpacedAndKeepSharpCorners()
        {
            object info = New("PolylineInfo", (IList<Point>)LShape);

            // Positions are asked for at a spacing of 3.0 along a path of length 20.
            var positions = (IList)Call(info, "GetPositions", 3.0);
            List<Point> points = PositionPoints(positions, LShape);
            var reasons = positions.Cast<object>().Select(p => Get<object>(p, "Reason").ToString()).ToList();
            var arcLengths = positions.Cast<object>().Select(p => (double)Call(p, "GetArcLength", Get<IList<double>>(info, "AccumulatedLengths"))).ToList();

            Assert.Equal(new Point(0, 0), points.First());
            Assert.Equal(new Point(10, 10), points.Last());
            Assert.Equal("CompletePolyline", reasons.Last());
            Assert.Equal(new Point(10, 0), points[reasons.IndexOf("CornerPoint")]);
            Assert.Single(reasons, "CornerPoint");
            for (int i = 1; i < arcLengths.Count; i++)
            {
                // 20/7 is the length 20 split into ceil(20 / 3) = 7 equal steps. Each gap between
                // positions must be positive and no wider than that.
                Assert.InRange(arcLengths[i] - arcLengths[i - 1], 1e-9, 20.0 / 7 + 1e-9);
            }

            var straight = new[] { new Point(0, 0), new Point(5, 0), new Point(10, 0) };
            var straightPositions = (IList)Call(New("PolylineInfo", (IList<Point>)straight), "GetPositions", 3.0);
            // The middle point lies on a straight line, so it is not a corner. The 10-long line
            // gets 5 positions.
            Assert.DoesNotContain(straightPositions.Cast<object>(), p => Get<object>(p, "Reason").ToString() == "CornerPoint");
            Assert.Equal(5, straightPositions.Count);
        }

        [Fact]
        public void NormalsTurnSmoothlyAroundACorner()
        {
            object info = New("PolylineInfo", (IList<Point>)LShape);
            // At the corner the normal lies halfway between the first leg's (0, 1) and the second
            // leg's (-1, 0), scaled to unit length.
            var atCorner = new Vector(-Math.Sqrt(0.5), Math.Sqrt(0.5));

            // The arguments are the segment index, the fraction along that segment and a smoothing
            // width. With 4.0 the ends of both legs turn to the shared corner normal.
            var endOfFirst = (Vector)Call(info, "SmoothNormal", 0, 1.0, 4.0);
            var startOfSecond = (Vector)Call(info, "SmoothNormal", 1, 0.0, 4.0);
            var middleOfFirst = (Vector)Call(info, "SmoothNormal", 0, 0.5, 4.0);
            var sharp = (Vector)Call(info, "SmoothNormal", 0, 1.0, 0.0);

            Assert.True((endOfFirst - atCorner).Length < 1e-9);
            Assert.True((startOfSecond - atCorner).Length < 1e-9);
            // Halfway along the first leg the normal is still that leg's own (0, 1).
            Assert.Equal(new Vector(0, 1), middleOfFirst);
            // A width of 0 gives no blending, even at the corner.
            Assert.Equal(new Vector(0, 1), sharp);
        }

        [Fact]
        public void JitterKeepsTheStartAndRepeatsForTheSameSeed()
        {
            // Each call builds fresh points and a fresh engine seeded with 7, so two runs must
            // match exactly.
            Func<List<Point>> disturb = () =>
            {
                var points = Enumerable.Range(0, 5).Select(i => new Point(i * 10, 0)).ToList();
                var normals = Enumerable.Repeat(new Vector(0, 1), 5).ToList();
                Call(New("RandomEngine", 7L), "DisturbPoints", 2.0, points, normals);
                return points;
            };

            List<Point> first = disturb();

            Assert.Equal(first, disturb());
            // The first point is left in place, and every later point moves by a nonzero offset.
            Assert.Equal(new Point(0, 0), first[0]);
            Assert.All(first.Skip(1).Select((p, i) => p - new Point((i + 1) * 10, 0)), offset => Assert.NotEqual(0, offset.Length));
        }

        [Fact]
        public void RulerUnitsConvertThroughInches()
        {
            // 2.54 cm is one inch, which is 96 DIPs.
            Assert.Equal(96.0, (double)Static("MeasurementUnitConverter", "ToDip", 2.54, MeasurementUnit.Cm), 9);
            Assert.Equal(1.0, (double)Static("MeasurementUnitConverter", "FromDip", 96.0, MeasurementUnit.Inch), 9);
            Assert.Equal(2.54, (double)Static("MeasurementUnitConverter", "FromDip", 96.0, MeasurementUnit.Cm), 9);
            // Converting from DIPs to DIPs leaves the value unchanged.
            Assert.Equal(42.0, (double)Static("MeasurementUnitConverter", "ToDip", 42.0, MeasurementUnit.Dip));
        }
    }
}
