/*
 * Checks the diagram geometry helpers on small shapes whose expected values can be worked by hand.
 * It covers line intersection, culture-invariant point text, angle normalisation, bounds
 * alignment, edge snapping, rotation about a rectangle's centre, polyline hit tests, the nearest
 * point on a segment and rounded rectangle outlines.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using Telerik.Windows.Diagrams.Core;
using Xunit;

namespace Controls.Tests.Part035
{
    public class GeometryTests
    {
        [Fact]
        public void LinesIntersectUnlessParallel()
        {
            Assert.Equal(new Point(1, 1), Utils.FindLinesIntersection(new Point(0, 0), new Point(2, 2), new Point(0, 2), new Point(2, 0)));
            // The lines x = 3 and y = 2x meet at (3, 6), outside both given segments, so the
            // segments are extended to infinite lines.
            Assert.Equal(new Point(3, 6), Utils.FindLinesIntersection(new Point(3, 0), new Point(3, 1), new Point(0, 0), new Point(1, 2)));
            // Both lines have slope 1; with no crossing, the (MinValue, MinValue) result is
            // returned.
            Assert.Equal(new Point(double.MinValue, double.MinValue), Utils.FindLinesIntersection(new Point(0, 0), new Point(1, 1), new Point(0, 1), new Point(1, 2)));
            // With the extra true argument, two parallel vertical lines give NaN coordinates
            // instead.
            Assert.True(double.IsNaN(Utils.FindLinesIntersection(new Point(0, 0), new Point(0, 1), new Point(1, 0), new Point(1, 1), true).X));
        }

        [Fact]
        public void PointsTextIsCultureInvariant()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            // German culture writes a decimal comma, so culture-sensitive formatting would produce
            // "1,5" and fail the check.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                string text = new List<Point> { new Point(1.5, 2), new Point(3, -4.25) }.ToInvariant();

                Assert.Equal("1.5;2;3;-4.25", text);
                Assert.Equal(new[] { new Point(1.5, 2), new Point(3, -4.25) }, Utils.ToPoints(text));
                // Three numbers cannot form whole pairs, so no partial list is returned; a single
                // number gives no point at all.
                Assert.Empty(Utils.ToPoints("1;2;3"));
                Assert.Null(Utils.ToPoint("1"));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void AnglesAreNormalizedIntoOneTurn()
        {
            // -3π/2 plus one turn is π/2, and 5π minus two turns is π.
            Assert.Equal(System.Math.PI / 2, Utils.NormalizeAngle(-3 * System.Math.PI / 2), 10);
            Assert.Equal(System.Math.PI, Utils.NormalizeAngle(5 * System.Math.PI), 10);
        }

        [Theory]
        [InlineData(Alignment.Left, 0, 30)]
        [InlineData(Alignment.Center, 40, 30)]
        [InlineData(Alignment.Right, 80, 30)]
        [InlineData(Alignment.Top, 50, 0)]
        [InlineData(Alignment.Middle, 50, 45)]
        [InlineData(Alignment.Bottom, 50, 90)]
        public void AlignBoundsMovesIntoTheCommonBox(Alignment alignment, double x, double y)
        {
            // The common box is 0..100 on both axes. For the 20 by 10 rectangle, Center gives x 50
            // - 10 = 40, Right gives 80, Middle gives y 50 - 5 = 45 and Bottom gives 90. The other
            // axis keeps 50 or 30.
            var bounds = new[] { new Rect(0, 0, 100, 100), new Rect(50, 30, 20, 10) };

            var points = AlignmentService.AlignBounds(bounds, alignment).ToList();

            Assert.Equal(new Point(x, y), points[1]);
        }

        [Fact]
        public void SnappingPicksTheNearestEdgeWithinTheDelta()
        {
            var engine = new SnappingEngine();
            var moving = new[] { new SnappingItem(null, new Rect(95, 300, 50, 20)) };
            var statics = new[] { new SnappingItem(null, new Rect(100, 0, 100, 20)) };

            // Edges 95 and 100 are 5 apart. Delta 10 snaps, giving DeltaX 5 and a line at x = 100,
            // while DeltaY keeps the passed-in -2. Delta 3 does not snap, so DeltaX stays at -1.
            var near = engine.CalculateItemsToItemsSnapping(moving, statics, 10, 10, new Point(-1, -2));
            var far = engine.CalculateItemsToItemsSnapping(moving, statics, 3, 10, new Point(-1, -2));

            Assert.Equal(5, near.DeltaX);
            Assert.Equal(100, near.VerticalSnappingLines.Single().X);
            Assert.Equal(-2, near.DeltaY);
            Assert.Equal(-1, far.DeltaX);
            Assert.Empty(far.VerticalSnappingLines);
        }

        [Fact]
        public void RotatedRectanglePointsTurnAroundTheCenter()
        {
            var rect = new Rect(0, 0, 20, 10);

            // Around the centre (10, 5), the corner (20, 0) turned 90 degrees lands at (15, 15),
            // clockwise on screen where y grows downward.
            AssertClose(new Point(15, 15), rect.TopRight(90));
            // The (0, -4) offset moves the top centre to (10, -4), 9 above the centre, and turning
            // it 90 degrees gives (19, 5).
            AssertClose(new Point(19, 5), rect.CenterTop(90, default(Point), new Point(0, -4)));
            AssertClose(new Point(-20, -10), rect.BottomRight(180, new Point(-10, -5)));
            // (10, 0) turned -90 degrees about (10, 10) gives (0, 10), and subtracting (0, -10)
            // gives (0, 20).
            AssertClose(new Point(0, 20), new Point(10, 0).Rotate(new Point(10, 10), -90).Substract(new Point(0, -10)));
            // Turned 90 degrees, the rectangle covers x 5..15 and y -5..15, so (10, -4) is inside
            // while (1, 1) is not.
            Assert.True(rect.Contains(new Point(10, -4), 90));
            Assert.False(rect.Contains(new Point(1, 1), 90));
        }

        [Fact]
        public void PolylineHitsGiveTheSegmentEndIndex()
        {
            var box = new Rect(9, 9, 2, 2);

            // The box (9..11, 9..11) is crossed by the segment (0, 20)-(20, 0), so its end index 2
            // is returned; the line along y = 0 misses and gives -1.
            Assert.Equal(2, box.IntersectsLineAtIndex(new[] { new Point(0, 0), new Point(0, 20), new Point(20, 0) }));
            Assert.Equal(-1, box.IntersectsLineAtIndex(new[] { new Point(0, 0), new Point(20, 0) }));
            // Turned 45 degrees about (5, 5), the square reaches x ≈ 12.07 at y = 5 and touches
            // the rect at x 11..13; unturned it stops at x = 10.
            Assert.True(new Rect(0, 0, 10, 10).IntersectsWith(new Rect(11, 4, 2, 2), 45));
            Assert.False(new Rect(0, 0, 10, 10).IntersectsWith(new Rect(11, 4, 2, 2), 0));
        }

        [Fact]
        public void NearestPointOnASlantedSegmentIsTheFootOfThePerpendicular()
        {
            // The direction is (4, 2); t = (1·4 + 3·2) / 20 = 0.5, which gives the foot (2, 1).
            AssertClose(new Point(2, 1), Utils.DistancePoint(new Point(1, 3), new Point(0, 0), new Point(4, 2)));
        }

        [Fact]
        public void RoundedRectangleCornersLieOnTheirRadius()
        {
            // Each outline point is one radius away from the inner rectangle its corner centres span.
            foreach (Point p in Utils.ApproximateRoundedRectangle(0, 0, 40, 40, 10))
            {
                // Clamping into 10..30 gives the nearest point on the rectangle spanned by the
                // corner centres, so straight edges also measure 10.
                var inner = new Point(System.Math.Min(30, System.Math.Max(10, p.X)), System.Math.Min(30, System.Math.Max(10, p.Y)));
                Assert.Equal(10, (p - inner).Length, 6);
            }
        }

        private static void AssertClose(Point expected, Point actual)
        {
            Assert.Equal(expected.X, actual.X, 6);
            Assert.Equal(expected.Y, actual.Y, 6);
        }
    }
}
