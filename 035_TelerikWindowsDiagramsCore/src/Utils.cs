namespace Telerik.Windows.Diagrams.Core
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using System.Xml.Linq;
    using Telerik.Windows.Diagrams.Core.Properties;

    using WindowsPoint = System.Windows.Point;
    using WindowsRect = System.Windows.Rect;
    using WindowsSize = System.Windows.Size;
    using WindowsVector = System.Windows.Vector;

    /// <summary>
    /// This class provides utility methods such as finding points,
    /// lines and angels etc.
    /// </summary>
    public static class Utils
    {
        public const double Epsilon = 1e-6;

        /// <summary>
        /// Approximate an elliptic arc with line segments.
        /// </summary>
        /// <param name="topLeft">The top-left corner of the ellipse's bounding box.</param>
        /// <param name="bottomRight">The bottom-right corner of the ellipse's bounding box.</param>
        /// <param name="startAngle">The angle of the arc's beginning.</param>
        /// <param name="endAngle">The sweep angle of the arc.</param>
        /// <returns>The approximated curve.</returns>
        public static IEnumerable<WindowsPoint> ApproximateArc(WindowsPoint topLeft, WindowsPoint bottomRight, double startAngle, double endAngle)
        {
            List<WindowsPoint> points = new List<WindowsPoint>();
            // The step is in radians while endAngle is in degrees, so a larger sweep gives a finer
            // step. A 90 degree sweep steps by 7/90 ≈ 0.078 rad, about 21 points. A zero endAngle
            // gives an infinite step and a single point, and a negative one gives a negative step
            // with an empty loop.
            double delta = 7.0 / endAngle;

            double hRadius = (bottomRight.X - topLeft.X) / 2;
            double vRadius = (bottomRight.Y - topLeft.Y) / 2;
            double xCenter = topLeft.X + hRadius;
            double yCenter = topLeft.Y + vRadius;

            double start = ToRadians(startAngle);
            double end = ToRadians(startAngle + endAngle);

            // The end is reached only when it falls on a step, so the last point can stop short of
            // the arc's end. This is why callers append the corner's end point themselves.
            for (double alpha = start; alpha <= end; alpha += delta)
            {
                // Screen Y grows downward, so angles run clockwise on screen: 0 is right, 90 is
                // bottom, 270 is top.
                points.Add(new WindowsPoint(xCenter + (hRadius * Math.Cos(alpha)), yCenter + (vRadius * Math.Sin(alpha))));
            }

            return points;
        }

        /// <summary>
        ///  Approximate a rounded rectangle with line segments.
        /// </summary>
        /// <param name="x">The x-coordinate of the rectangle's top left corner.</param>
        /// <param name="y">The y-coordinate of the rectangle's top left corner.</param>
        /// <param name="width">The rectangle's width.</param>
        /// <param name="height">The rectangle's height.</param>
        /// <param name="radius">The radius of the rounded rectangle corners.</param>
        /// <returns>The approximated path.</returns>
        public static IEnumerable<WindowsPoint> ApproximateRoundedRectangle(double x, double y, double width, double height, double radius)
        {
            List<WindowsPoint> points = new List<WindowsPoint>();

            // Clamps the corner diameter to the shorter side, so two corners never overlap. For
            // example, width 40, height 20 and radius 15 give a diameter of 20 and an effective
            // radius of 10.
            double doubleRadius = Math.Min(2 * radius, Math.Min(width, height));
            radius = doubleRadius / 2.0;

            WindowsPoint topLeftStart = new WindowsPoint(x + radius, y);
            WindowsPoint topRightStart = new WindowsPoint(x + width - radius, y);

            WindowsPoint rightTopStart = new WindowsPoint(x + width, y + radius);
            WindowsPoint rightBottomStart = new WindowsPoint(x + width, y + height - radius);

            WindowsPoint bottomRightStart = new WindowsPoint(x + width - radius, y + height);
            WindowsPoint bottomLeftStart = new WindowsPoint(x + radius, y + height);

            WindowsPoint leftBottomStart = new WindowsPoint(x, y + height - radius);
            WindowsPoint leftTopStart = new WindowsPoint(x, y + radius);

            // Add top line.
            points.Add(topLeftStart);
            // When the corners take the whole width there is no straight part. Adding
            // topRightStart then would repeat topLeftStart.
            if (doubleRadius < width)
            {
                points.Add(topRightStart);
            }

            // Add top-right corner.
            if (radius > 0)
            {
                // These two points are the opposite corners of the diameter-sized box around the
                // top-right corner, so passing them as topLeft and bottomRight gives a quarter
                // ellipse centred at (x + width - radius, y + radius). The 270 to 360 degree sweep
                // runs from the top edge to the right edge.
                IEnumerable<WindowsPoint> corner = ApproximateArc(new WindowsPoint(x + width - doubleRadius, y), new WindowsPoint(x + width, y + doubleRadius), 270.0, 90.0);
                points.AddRange(corner);
            }

            // Add right line.
            if (doubleRadius < height)
            {
                points.Add(rightBottomStart);
            }

            // Add bottom-right corner.
            if (radius > 0)
            {
                // The box spans a full diameter up and left of the bottom-right corner, so the
                // centre and radius come out right. The explicit end point
                // afterwards closes the gap that the stepping loop can leave.
                IEnumerable<WindowsPoint> corner = ApproximateArc(new WindowsPoint(x + width - doubleRadius, y + height - doubleRadius), new WindowsPoint(x + width, y + height), 0.0, 90.0);
                points.AddRange(corner);
                points.Add(bottomRightStart);
            }

            // Add bottom line.
            if (doubleRadius < width)
            {
                points.Add(bottomLeftStart);
            }

            // Add bottom-left corner.
            if (radius > 0)
            {
                // The box spans a full diameter up and right of the bottom-left corner, so both
                // radii are positive and the 90 to 180 degree sweep traces the corner from the
                // bottom edge to the left edge as intended.
                IEnumerable<WindowsPoint> corner = ApproximateArc(new WindowsPoint(x, y + height - doubleRadius), new WindowsPoint(x + doubleRadius, y + height), 90.0, 90.0);
                points.AddRange(corner);
                points.Add(leftBottomStart);
            }

            // Add left line.
            if (doubleRadius < height)
            {
                points.Add(leftTopStart);
            }

            // Add top-left corner.
            if (radius > 0)
            {
                // The box spans a full diameter from the top-left corner, so the 180 to 270 degree
                // sweep runs from the left edge to the top edge. The path then closes on
                // topLeftStart, which was also its first point.
                IEnumerable<WindowsPoint> corner = ApproximateArc(new WindowsPoint(x, y), new WindowsPoint(x + doubleRadius, y + doubleRadius), 180.0, 90.0);
                points.AddRange(corner);
                points.Add(topLeftStart);
            }

            return points;
        }

        // <summary>
        // Converts the first letter of the given string to uppercase.
        // </summary>
        public static string UppercaseFirstLetter(this string value)
        {
            // A null input gives an empty string, not null.
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            return char.ToUpper(value[0], CultureInfo.InvariantCulture) + value.Substring(1);
        }

        /// <summary>
        /// Approximate a rounded rectangle with line segments.
        /// </summary>
        /// <param name="rectangle">The rectangle to approximate.</param>
        /// <param name="radius">The radius of the rounded rectangle corners.</param>
        /// <returns>The approximated path.</returns>
        public static IEnumerable<WindowsPoint> ApproximateRoundedRectangle(WindowsRect rectangle, double radius)
        {
            return ApproximateRoundedRectangle(rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height, radius);
        }

        /// <summary>
        /// Approximate a Bézier Curve with line segments.
        /// </summary>
        /// <param name="bezierPoints">The start and end points of the curve, and the two control points.</param>
        /// <param name="quality">The number of line segments used in the approximation.</param>
        /// <returns>The approximated polyline.</returns>
        public static IEnumerable<WindowsPoint> ApproximateBezierCurve(WindowsPoint[] bezierPoints, int quality)
        {
            Collection<WindowsPoint> points = new Collection<WindowsPoint>();
            // A quality of zero gives an infinite step and only the t = 0 point. A negative
            // quality never ends the loop, because i keeps falling while it stays at or below 1.
            double delta = 1.0 / quality;

            double px0 = bezierPoints[0].X;
            double py0 = bezierPoints[0].Y;
            double px1 = bezierPoints[1].X;
            double py1 = bezierPoints[1].Y;
            double px2 = bezierPoints[2].X;
            double py2 = bezierPoints[2].Y;
            double px3 = bezierPoints[3].X;
            double py3 = bezierPoints[3].Y;

            // Floating-point stepping can overshoot 1 just before the last step, so the end point
            // may be missing. For example, a quality of 3 gives steps of 0.333…, whose sum can
            // land a little above 1.
            for (double i = 0; i <= 1; i += delta)
            {
                // These are the cubic Bernstein weights. They always add up to 1, so each result
                // is a weighted average of the four points.
                double B0 = Math.Pow(1 - i, 3);
                double B1 = 3 * i * Math.Pow(1 - i, 2);
                double B2 = 3 * Math.Pow(i, 2) * (1 - i);
                double B3 = Math.Pow(i, 3);

                double x = B0 * px0 + B1 * px1 + B2 * px2 + B3 * px3;
                double y = B0 * py0 + B1 * py1 + B2 * py2 + B3 * py3;

                points.Add(new WindowsPoint(x, y));
            }

            return points;
        }

        /// <summary>
        /// Determines whether the lines intersect and returns the intersecting point by reference.
        /// Intersection must be defined on segments not lines.
        /// </summary>
        /// <param name="line1Start">Start of the first segment.</param>
        /// <param name="line1End">End of the first segment.</param>
        /// <param name="line2Start">Start of the second segment.</param>
        /// <param name="line2End">End of the second segment.</param>
        /// <param name="crossingPoint">If the lines intersects, this is set to the intersection point. Otherwise, untouched.</param>
        /// <returns> True if the lines intersect, otherwise false.</returns>
        public static bool AreLinesIntersecting(WindowsPoint line1Start, WindowsPoint line1End, WindowsPoint line2Start, WindowsPoint line2End, ref WindowsPoint crossingPoint)
        {
            // http://en.wikipedia.org/wiki/Line%E2%80%93line_intersection#Given_two_points_on_each_line_segment
            double denominator = ((line1End.X - line1Start.X) * (line2End.Y - line2Start.Y))
                                - ((line1End.Y - line1Start.Y) * (line2End.X - line2Start.X));

            // The denominator is the cross product of the two directions. Near zero the segments
            // are parallel or collinear, and collinear overlapping segments are reported as not
            // intersecting.
            if (Math.Abs(denominator) < Epsilon)
            {
                return false;
            }

            double numerator1 = ((line1Start.Y - line2Start.Y) * (line2End.X - line2Start.X))
                                - ((line1Start.X - line2Start.X) * (line2End.Y - line2Start.Y));
            double numerator2 = ((line1Start.Y - line2Start.Y) * (line1End.X - line1Start.X))
                                - ((line1Start.X - line2Start.X) * (line1End.Y - line1Start.Y));

            // u1 and u2 are the parameters along segments one and two. Both must lie in [0, 1] for
            // the hit to be on the segments and not merely on the extended lines.
            double u1 = numerator1 / denominator;
            double u2 = numerator2 / denominator;

            bool crossingPointOnSegmentOne = u1 < 0 || u1 > 1 ? false : true;
            bool crossingPointOnSegmentTwo = u2 < 0 || u2 > 1 ? false : true;
            if (!crossingPointOnSegmentOne || !crossingPointOnSegmentTwo)
            {
                return false;
            }

            crossingPoint = new WindowsPoint(line1Start.X + (u1 * (line1End.X - line1Start.X)),
                                      line1Start.Y + (u1 * (line1End.Y - line1Start.Y)));

            return true;
        }

        /// <summary>
        /// Checks whether two double values are close enough to be considered equal.
        /// </summary>
        /// <param name="value1">The first double value.</param>
        /// <param name="value2">The second double value.</param>
        /// <returns>Whether the values are close enough to be considered equal.</returns>
        public static bool AreClose(double value1, double value2)
        {
            // The IsVerySmall branch repeats the same test as the first condition, so the result
            // equals Math.Abs(difference) < Epsilon.
            return Math.Abs(value1 - value2) < Epsilon ? true : IsVerySmall(value1 - value2);
        }

        /// <summary>
        /// Returns the point as a pair of percentage values for dimensions X and Y.
        /// </summary>
        /// <param name="realPoint">The point with absolute double values.</param>
        /// <param name="rectangle">The boundaries of the point.</param>
        /// <returns>The resulting part of 100.</returns>
        public static WindowsPoint BarycentricPercentageFromPoint(WindowsPoint realPoint, WindowsRect rectangle)
        {
            // Returns the centre (50 %, 50 %) for degenerate rectangles so callers never divide by
            // a near-zero side.
            WindowsPoint result = new WindowsPoint(50, 50);

            double width = rectangle.Right - rectangle.Left;
            double height = rectangle.Bottom - rectangle.Top;

            if (Math.Abs(width) > Epsilon && Math.Abs(height) > Epsilon)
            {
                // Points outside the rectangle give values outside 0 to 100. For example, x = 150
                // on a rectangle from 100 to 200 gives 50, while x = 250 gives 150.
                result.X = (realPoint.X - rectangle.Left) * 100 / width;
                result.Y = (realPoint.Y - rectangle.Top) * 100 / height;
            }

            return result;
        }

        /// <summary>
        /// Checks if the value's larger than lower and smaller than upper, or if bounderies and value are close.
        /// </summary>
        /// <param name="value">The value in question.</param>
        /// <param name="lower">The lower boundary.</param>
        /// <param name="upper">The upper boundary.</param>
        /// <returns>The comparison result.</returns>
        public static bool BetweenOrEqual(double value, double lower, double upper)
        {
            // Accepts the bounds in either order. BetweenOrEqual(5, 10, 0) is true.
            Sort(ref lower, ref upper);

            return BetweenOrEqualSorted(value, lower, upper);
        }

        // <summary>
        // Gets the approximated bezier curvature.
        // </summary>
        // <param name="points">The points.</param>
        // <returns>The approximated bezier curvature.</returns>
        public static IEnumerable<WindowsPoint> PolylineToBezier(Collection<WindowsPoint> points)
        {
            Collection<WindowsPoint> newPoints = new Collection<WindowsPoint>();
            // Throws if the list is empty. The output is laid out as cubic Bézier segments that
            // share end points: start, c1, c2, end, c1, c2, end and so on, which is the form
            // GetBezierPoint reads.
            newPoints.Add(points[0]);

            WindowsPoint middle;
            for (int i = 0; i < points.Count - 2; i++)
            {
                WindowsPoint breakPoint = points[i + 1];
                // The corner point is added twice, once as each control point, so the curve is
                // pulled toward the original corner without passing through it.
                newPoints.Add(breakPoint);
                newPoints.Add(breakPoint);
                // Between inner corners the curve passes through the midpoint of the next edge.
                // Only the last iteration ends on the true final point.
                if (i != points.Count - 3)
                {
                    WindowsPoint point = points[i + 2];
                    middle = new WindowsPoint((breakPoint.X + point.X) / 2, (breakPoint.Y + point.Y) / 2);
                    newPoints.Add(middle);
                }
                else
                {
                    newPoints.Add(points[i + 2]);
                }
            }

            // This count is only possible with fewer than three input points, where the loop never
            // runs. The result is then a straight cubic through the midpoint. A single point gives
            // four copies of it.
            if (newPoints.Count == 1)
            {
                newPoints = new Collection<WindowsPoint>();
                WindowsPoint first = points[0];
                WindowsPoint fifth = points[points.Count - 1];
                middle = new WindowsPoint((first.X + fifth.X) / 2, (first.Y + fifth.Y) / 2);
                newPoints.Add(first);
                newPoints.Add(middle);
                newPoints.Add(middle);
                newPoints.Add(fifth);
            }

            return newPoints;
        }

        // <summary>
        // Converts a point in cartesian coordinates to a point in polar coordinates relative to a root point.
        // </summary>
        // <param name="rootPoint">The root point.</param>
        // <param name="otherPoint">The point to convert</param>
        // <param name="angle">The angle of the returned point</param>
        // <param name="rho">The distance of the returned point</param>
        public static void CartesianToPolar(WindowsPoint rootPoint, WindowsPoint otherPoint, ref double angle, ref double rho)
        {
            // Coincident points give angle 0 and rho 0, which avoids 0/0 in the Atan below.
            if (rootPoint == otherPoint)
            {
                angle = 0;
                rho = 0;
                return;
            }

            double deltaX = otherPoint.X - rootPoint.X;
            double deltaY = otherPoint.Y - rootPoint.Y;

            // | rho | = Sqrt( x^2 + y^2 )
            rho = Distance(deltaX, deltaY);

            // tang(angle)) = -dY / dX
            angle = Math.Atan(-deltaY / deltaX) * 180 / Math.PI;
            if (deltaX < 0)
            {
                // Atan only covers -90 to 90 degrees, so points to the left are moved into the 90
                // to 270 half. The result lies in (-90, 270], not in 0 to 360.
                angle += 180;
            }
        }

        // <summary>
        // Selects the value closer to the value in question from two alternatives.
        // </summary>
        // <param name="value">The value in question.</param>
        // <param name="choice1">The first alternative.</param>
        // <param name="choice2">The second alternative.</param>
        // <returns>The closer value.</returns>
        public static double Closer(double value, double choice1, double choice2)
        {
            double nearestValue;
            double otherValue;
            Closer(value, choice1, choice2, out nearestValue, out otherValue);
            return nearestValue;
        }

        // <summary>
        // Selects the value closer to the value in question from two alternatives and outputs the nearest and the other value.
        // </summary>
        // <param name="value">The value in question.</param>
        // <param name="choice1">The first alternative.</param>
        // <param name="choice2">The second alternative.</param>
        // <param name="nearestValue">The value that is closer to the value in question</param>
        // <param name="otherValue">The value that is further from the value in question</param>
        public static void Closer(double value, double choice1, double choice2, out double nearestValue, out double otherValue)
        {
            // After sorting, choice1 is the smaller. Values outside the range pick the nearer end
            // without any subtraction.
            Sort(ref choice1, ref choice2);

            bool isValue1Smaller;
            if (value < choice1)
            {
                isValue1Smaller = true;
            }
            else if (value > choice2)
            {
                isValue1Smaller = false;
            }
            else
            {
                // On an exact tie the larger choice wins, because the comparison is strict.
                isValue1Smaller = (value - choice1) < (choice2 - value);
            }

            if (isValue1Smaller)
            {
                nearestValue = choice1;
                otherValue = choice2;
            }
            else
            {
                nearestValue = choice2;
                otherValue = choice1;
            }
        }

        // <summary>
        // Selects the point closer to the point in question from two alternatives.
        // </summary>
        // <param name="point">The point in question.</param>
        // <param name="point1">The first alternative.</param>
        // <param name="point2">The second alternative.</param>
        // <returns>
        // The closer point.
        // </returns>
        public static WindowsPoint Closer(WindowsPoint point, WindowsPoint point1, WindowsPoint point2)
        {
            // On equal distances point2 is returned.
            return AreDistanceOrdered(point, point1, point2) ? point1 : point2;
        }

        // <summary>
        // Constrains the value to stay between the min and max.
        // </summary>
        // <param name="value">The value to be clamped.</param>
        // <param name="min">The value that won't go under.</param>
        // <param name="max">The value that won't go over.</param>
        // <returns>The clamped value between the min and max.</returns>
        public static double Constrain(this double value, double min, double max)
        {
            // If min is greater than max, min always wins.
            return Math.Max(min, Math.Min(value, max));
        }

        // <summary>
        // Calculates the dot product of two vectors.
        // </summary>
        // <param name="vector1">The first vector.</param>
        // <param name="vector2">The second vector.</param>
        // <returns>
        // The dot product of the two vectors.
        // </returns>
        public static double Dot(WindowsVector vector1, WindowsVector vector2)
        {
            return (vector1.X * vector2.X) + (vector1.Y * vector2.Y);
        }

        // <summary>
        // Calculates the dot product of two points.
        // </summary>
        // <param name="point1">The first point.</param>
        // <param name="point2">The second point.</param>
        // <returns>
        // The dot product of the two points.
        // </returns>
        public static double Dot(WindowsPoint point1, WindowsPoint point2)
        {
            return (point1.X * point2.X) + (point1.Y * point2.Y);
        }

        // <summary>
        // Calculates the squared euclidian distance between two points.
        // </summary>
        // <param name="point1">The first point.</param>
        // <param name="point2">The second point.</param>
        // <returns>
        // The squared euclidian distance.
        // </returns>
        public static double DistanceSquared(WindowsPoint point1, WindowsPoint point2)
        {
            return ((point1.X - point2.X) * (point1.X - point2.X)) + ((point1.Y - point2.Y) * (point1.Y - point2.Y));
        }

        /// <summary>
        /// Finds the determinant of two vectors.
        /// </summary>
        /// <param name="point1">The first vector.</param>
        /// <param name="point2">The second vector.</param>
        /// <returns>The determinant.</returns>
        public static double Determinant(WindowsPoint point1, WindowsPoint point2)
        {
            return (point1.X * point2.Y) - (point1.Y * point2.X);
        }

        /// <summary>
        /// Gets a point on a segment that is nearest to a given point.
        /// </summary>
        /// <param name="point">The point in question.</param>
        /// <param name="lineStart">The start of the segment.</param>
        /// <param name="lineEnd">The end of the segment.</param>
        /// <returns>The point on the segment that is closer to the ending of the segment than any other point, and is closer to the starting of the segment than any other point.</returns>
        public static WindowsPoint DistancePoint(WindowsPoint point, WindowsPoint lineStart, WindowsPoint lineEnd)
        {
            // lets take care of the degenerate case
            if (lineStart == lineEnd)
            {
                return lineStart;
            }

            // http://www.codeguru.com/forum/archive/index.php/t-194400.html
            double deltaX = lineEnd.X - lineStart.X;
            double deltaY = lineEnd.Y - lineStart.Y;
            // This is the dot product of (point - start) and the segment direction. A negative
            // value means the projection falls before the start, so the start is the nearest
            // point.
            double r = ((point.X - lineStart.X) * deltaX) + ((point.Y - lineStart.Y) * deltaY);

            if (r < 0)
            {
                return lineStart;
            }

            // The same test from the other end. A negative value means the projection lies past
            // the end.
            r = ((lineEnd.X - point.X) * deltaX) + ((lineEnd.Y - point.Y) * deltaY);

            if (r < 0)
            {
                return lineEnd;
            }

            // This vector is perpendicular to the segment, so the line from point along it
            // meets the segment's line at a right angle.
            WindowsVector startConnected = Perpendicular(new WindowsVector(lineStart.X - lineEnd.X, lineStart.Y - lineEnd.Y));

            WindowsPoint normalVectorEnd = new WindowsPoint(point.X + startConnected.X, point.Y + startConnected.Y);

            // With acceptNaN the intersection can be NaN when both helper lines are vertical or
            // parallel, and that value is returned as is.
            WindowsPoint result = FindLinesIntersection(lineStart, lineEnd, point, normalVectorEnd, true);

            return result;
        }

        // <summary>
        // Forms a double from a mantissa and an exponent.
        // </summary>
        // <param name="value">The mantissa.</param>
        // <param name="exp">The exponent.</param>
        // <returns>The double formed by combining the mantissa with the exponent.</returns>
        public static double DoubleFromMantissaAndExponent(double value, int exp)
        {
            // The same as Math.Pow(2, exp) scaling. For example, 0.75 with exp 3 gives 6.
            return value * Math.Pow(2, exp);
        }

        // <summary>
        // Checks whether a value is within the boundaries, or sets it to the nearest limit if it's not in the range.
        // </summary>
        // <param name="value">The value in question.</param>
        // <param name="min">The lower boundary.</param>
        // <param name="max">The upper boundary.</param>
        // <returns>The nearest value to the given value that is within the range, or the same value if it's already in the range</returns>
        public static double EnsureRange(double value, double? min, double? max)
        {
            // A null bound means that side is open. When min > max and the value is below min, min
            // is returned.
            if (min != null && value < min.Value)
            {
                return min.Value;
            }

            if (max != null && value > max.Value)
            {
                return max.Value;
            }

            return value;
        }

        // <summary>
        // Finds the angle of a line expressed as two points on a Cartesian axis.
        // </summary>
        // <param name="start">The starting point.</param>
        // <param name="end">The ending point.</param>
        // <returns>
        // The angle between the line and the vertical axis.
        // </returns>
        public static double FindAngle(WindowsPoint start, WindowsPoint end)
        {
            return FindRadian(start, end) * 180 / Math.PI;
        }

        // <summary>
        // Finds the angle of a line expressed as two points on a Cartesian axis.
        // </summary>
        // <param name="start">The starting point.</param>
        // <param name="end">The ending point.</param>
        // <returns>
        // The angle between the line and the vertical axis.
        // </returns>
        public static double FindRadian(WindowsPoint start, WindowsPoint end)
        {
            // Coincident points have no direction, so NaN is returned and callers must test for
            // it.
            if (start == end)
            {
                return double.NaN;
            }

            double deltaX = end.X - start.X;
            // The Y delta is flipped so the angle is measured clockwise from straight up on
            // screen. Up is 0, right is π/2, down is π and left is 3π/2.
            double deltaY = start.Y - end.Y;
            if (deltaY >= 0)
            {
                if (deltaX >= 0)
                {
                    // deltaY of 0 with a positive deltaX gives Atan(+∞) = π/2, so a purely
                    // horizontal line still gets a value.
                    return Math.Atan(deltaX / deltaY);
                }

                // Up-left directions give a negative Atan, and adding 2π keeps the result in [0,
                // 2π).
                return Math.Atan(deltaX / deltaY) + (2 * Math.PI);
            }

            // Any downward direction is shifted by π, because Atan alone cannot tell opposite
            // directions apart.
            return Math.Atan(deltaX / deltaY) + Math.PI;
        }

        /// <summary>
        /// Finds the first intersection of two lines,
        /// provided that they are not parallel.
        /// </summary>
        /// <param name="line1Start">The starting point of the first line.</param>
        /// <param name="line1End">The ending point of the first line.</param>
        /// <param name="line2Start">The starting point of the second line.</param>
        /// <param name="line2End">The ending point of the second line.</param>
        /// <returns>The intersection of the two given lines.</returns>
        public static WindowsPoint FindLinesIntersection(WindowsPoint line1Start, WindowsPoint line1End, WindowsPoint line2Start, WindowsPoint line2End, bool acceptNaN = false)
        {
            // point to be returned
            WindowsPoint result;

            // The fallback marks "no intersection". It is NaN when acceptNaN is set, or
            // double.MinValue otherwise, so callers must test for the matching marker.
            result = acceptNaN ? new WindowsPoint(double.NaN, double.NaN) : new WindowsPoint(double.MinValue, double.MinValue);

            // Two vertical lines never meet in this form, even when they lie on top of each other.
            if (Math.Abs(line1Start.X - line1End.X) < Epsilon && Math.Abs(line2Start.X - line2End.X) < Epsilon)
            {
                return result;
            }

            /* Line1 is vertical. */
            if (Math.Abs(line1Start.X - line1End.X) < Epsilon)
            {
                result.X = line1Start.X;

                // This is the line-2 slope-intercept form evaluated at the vertical line's X. Line
                // 2 is known not to be vertical here.
                result.Y = ((line2Start.Y - line2End.Y) / (line2Start.X - line2End.X) * result.X)
                            + (((line2Start.X * line2End.Y) - (line2End.X * line2Start.Y)) / (line2Start.X - line2End.X));

                return result;
            }

            /* Line2 is vertical. */
            if (Math.Abs(line2Start.X - line2End.X) < Epsilon)
            {
                result.X = line2Start.X;

                result.Y = ((line1Start.Y - line1End.Y) / (line1Start.X - line1End.X) * result.X)
                            + (((line1Start.X * line1End.Y) - (line1End.X * line1Start.Y)) / (line1Start.X - line1End.X));

                return result;
            }

            /* Y = a1X + b1 and Y = a2X + b2. Line1 and line2 are not vertical. */
            double a1 = (line1Start.Y - line1End.Y) / (line1Start.X - line1End.X);

            double b1 = ((line1Start.X * line1End.Y) - (line1End.X * line1Start.Y)) / (line1Start.X - line1End.X);

            double a2 = (line2Start.Y - line2End.Y) / (line2Start.X - line2End.X);

            double b2 = ((line2Start.X * line2End.Y) - (line2End.X * line2Start.Y)) / (line2Start.X - line2End.X);

            // With acceptNaN, parallel lines still divide by a near-zero or zero slope difference.
            // The result can then be infinite or NaN, not the MinValue marker.
            if ((Math.Abs(a1 - a2) > Epsilon) || acceptNaN)
            {
                result.X = (b2 - b1) / (a1 - a2);
                result.Y = ((a1 * (b2 - b1) / (a1 - a2)) + b1);
            }

            return result;
        }

        /// <summary>
        /// Creates a rectangle by using the left, top, right, and bottom coordinates passed in.
        /// </summary>
        /// <param name="left">
        /// A <see cref="Double"/> that specifies the x-axis value of the left side of the Rect.
        /// </param>
        /// <param name="top">
        /// A <see cref="Double"/> that specifies the y-axis value of the top side of the Rect.
        /// </param>
        /// <param name="right">
        /// A <see cref="Double"/> that specifies the x-axis value of the right side of the Rect.
        /// </param>
        /// <param name="bottom">
        /// A <see cref="Double"/> that specifies the y-axis value of the bottom side of the Rect.
        /// </param>
        /// <returns>
        /// The created Rect.
        /// </returns>
        [Obsolete("This method will be removed. Use new Rect(new Point(left, top), new Point(right, bottom)).")]
        public static WindowsRect FromLtrd(double left, double top, double right, double bottom)
        {
            return new WindowsRect(new WindowsPoint(left, top), new WindowsPoint(right, bottom));
        }

        // <summary>
        // Gets the values in a enumeration.
        // </summary>
        // <typeparam name="T">The type of the enumeration.</typeparam>
        // <returns>All values in the enumeration</returns>
        public static T[] GetEnumValues<T>()
        {
            Type enumType = typeof(T);
            if (!enumType.IsEnum)
            {
                // The message is the literal text "enumType", not the type's name.
                throw new ArgumentException("enumType");
            }

            // Enum.GetValues returns an array typed as the enum, so the cast always succeeds once
            // T is an enum.
            return Enum.GetValues(typeof(T)) as T[];
        }

        public static IEnumerable<XElement> GetChildElements(this XElement element)
        {
            // Walks all descendants but keeps only direct children, so the result matches
            // Elements() in content and order.
            return element.Descendants().Where(x => x.Parent == element);
        }

        /// <summary>
        /// Fills an IEnumerable with the projections of a given point onto the sides of a rectangle, where projections[0] is on the top, [1] is on the bottom, [2] is on the right and [3] is on the left.
        /// </summary>
        /// <param name="point">The point in question.</param>
        /// <param name="rectangle">The rectangle the point is projected on.</param>
        /// <param name="projections">The set of projections for top, bottom, right and left sides, accordingly.</param>
        public static void GetProjections(WindowsPoint point, WindowsRect rectangle, WindowsPoint[] projections)
        {
            // Each projection keeps one coordinate of the point and snaps the other to a side. The
            // array must hold at least four entries.
            projections[0] = projections[1] = projections[2] = projections[3] = point;
            projections[0].Y = rectangle.Top;
            projections[1].Y = rectangle.Bottom;
            projections[2].X = rectangle.Right;
            projections[3].X = rectangle.Left;

            return;
        }

        // <summary>
        // Returns a point on the Bezier curve based on the control points.
        // </summary>
        // <param name="points">The control points.</param>
        // <param name="segment">The segment from the CreateBezierPolyline</param>
        // <param name="value">The distance from the begging of the curve</param>
        // <returns>The point</returns>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Conforms to the original algorithm.")]
        public static WindowsPoint GetBezierPoint(Collection<WindowsPoint> points, int segment, double value)
        {
            // The first test guards segment * 3 against int overflow. The second makes sure the
            // four points segment*3 through segment*3 + 3 exist. For example, 7 points allow
            // segments 0 and 1.
            if (segment >= int.MaxValue / 3 || (segment * 3) > points.Count - 3)
            {
                throw new ArgumentOutOfRangeException("segment");
            }

            double px0, py0, px1, py1, px2, py2, px3, py3;
            WindowsPoint point = points[segment * 3];
            px0 = point.X;
            point = points[segment * 3];
            py0 = point.Y;
            point = points[(segment * 3) + 1];
            px1 = point.X;
            point = points[(segment * 3) + 1];
            py1 = point.Y;
            point = points[(segment * 3) + 2];
            px2 = point.X;
            point = points[(segment * 3) + 2];
            py2 = point.Y;
            point = points[(segment * 3) + 3];
            px3 = point.X;
            py3 = points[(segment * 3) + 3].Y;

            // Cubic Bernstein weights for the parameter value, expected in 0 to 1. Other values
            // extrapolate past the segment's ends.
            double B0 = (1 - value) * (1 - value) * (1 - value);
            double B1 = 3 * value * (1 - value) * (1 - value);
            double B2 = 3 * value * value * (1 - value);
            double B3 = value * value * value;

            double x = (B0 * px0) + (B1 * px1) + (B2 * px2) + (B3 * px3);
            double y = (B0 * py0) + (B1 * py1) + (B2 * py2) + (B3 * py3);

            return new WindowsPoint(x, y);
        }

        /// <summary>
        /// Returns a point with the minimum X and Y values from an array of points.
        /// </summary>
        /// <param name="points">The points set.</param>
        /// <returns>The point with the samllest X and Y values.</returns>
        public static WindowsPoint GetTopLeftPoint(IEnumerable<WindowsPoint> points)
        {
            // Both Min and Max throw on an empty sequence. X and Y may come from different points,
            // so the result is a corner of the bounding box and not always an input point.
            return new WindowsPoint(
                        points.Min(p => p.X),
                        points.Min(p => p.Y));
        }

        /// <summary>
        /// Returns a point with the maximum X and Y values from an array of points.
        /// </summary>
        /// <param name="points">The points set.</param>
        /// <returns>The point with the maximum X and Y values.</returns>
        public static WindowsPoint GetBottomRightPoint(IEnumerable<WindowsPoint> points)
        {
            return new WindowsPoint(
                        points.Max(p => p.X),
                        points.Max(p => p.Y));
        }

        /// <summary>
        /// Return the length of an equal side of an isoceles right triangle.
        /// </summary>
        /// <param name="hypotenuse">The hypotenuse.</param>
        /// <returns>The side lenght.</returns>
        public static double GetPythagorEqualSide(double hypotenuse)
        {
            // a = sqrt(c * c / 2)
            return Math.Sqrt(Math.Pow(hypotenuse, 2) / 2);
        }

        /// <summary>
        /// Returns the hypotenuse of a right triangle, given the other two sides.
        /// </summary>
        /// <param name="sideA">Side A.</param>
        /// <param name="sideB">Side B.</param>
        /// <returns>The hypotenuse lenght.</returns>
        public static double GetPythagorHypotenuse(double sideA, double sideB)
        {
            // c = sqrt(a * a + b * b)
            return Math.Sqrt(Math.Pow(sideA, 2) + Math.Pow(sideB, 2));
        }

        // <summary>
        // Gets the normalization point for a given set.
        // </summary>
        // <returns>The normalization point.</returns>
        public static WindowsPoint GetNormalizationPoint(this IEnumerable<WindowsPoint> points)
        {
            var x = points.Min(p => p.X);
            var y = points.Min(p => p.Y);
            return new WindowsPoint(x, y);
        }

        public static IEnumerable<WindowsPoint> GetNormalizedPoints(this IEnumerable<WindowsPoint> points)
        {
            WindowsPoint normalizationPoint = GetNormalizationPoint(points);
            return points.Select(x => x.Substract(normalizationPoint));
        }

        // <summary>
        // Validates the size of an Object.
        // </summary>
        // <param name="size">The size to check.</param>
        // <returns>True if the Size has no illegal values, otherwise false.</returns>
        public static bool HasValidArea(this WindowsSize size)
        {
            // A NaN width or height fails every comparison here and passes the infinity test, so
            // NaN sizes are reported as valid.
            if (size.Width <= 0 || size.Height <= 0 || double.IsInfinity(size.Width))
            {
                return false;
            }

            return !double.IsInfinity(size.Height);
        }

        // <summary>
        // Runs the Pythagorean theorem on the values and computes the length of the hypotenuse.
        // </summary>
        // <param name="x">The first side.</param>
        // <param name="y">The second side.</param>
        // <returns>
        // The hypotenuse of the triangle.
        // </returns>
        public static double Hypotenuse(double x, double y)
        {
            return Math.Sqrt((x * x) + (y * y));
        }

        // <summary>
        // Checks if the first value is equals to the second value or less than it.
        // </summary>
        // <param name="value1">The first value.</param>
        // <param name="value2">The second value.</param>
        // <returns>The comparison result.</returns>
        public static bool IsLessOrEqual(this double value1, double value2)
        {
            // Values up to Epsilon above value2 still count as less or equal. 1.0000005 is less or
            // equal to 1.
            bool result = value1 < value2 + Epsilon;
            return result;
        }

        // <summary>
        // Checks if the first value is less than the second and the two are not close.
        // </summary>
        // <param name="value1">The first value.</param>
        // <param name="value2">The second value.</param>
        // <returns>The comparison result.</returns>
        public static bool IsLessThan(double value1, double value2)
        {
            // A difference under Epsilon counts as equal, so 1 is not less than 1.0000005.
            return (value1 < value2) && !AreClose(value1, value2);
        }

        // <summary>
        // Checks if the first value is equals or close to the second value or less than it.
        // </summary>
        // <param name="value1">The first value.</param>
        // <param name="value2">The second value.</param>
        // <returns>The comparison result.</returns>
        public static bool IsLessThanOrClose(double value1, double value2)
        {
            return (value1 < value2) || AreClose(value1, value2);
        }

        // <summary>
        // Checks if the first value is larger than the second and the two are not close.
        // </summary>
        // <param name="value1">The first value.</param>
        // <param name="value2">The second value.</param>
        // <returns>The comparison result.</returns>
        public static bool IsGreaterThan(double value1, double value2)
        {
            return (value1 > value2) && !AreClose(value1, value2);
        }

        // <summary>
        // Checks if the first value is larger than the second or close to it.
        // </summary>
        // <param name="value1">The first value.</param>
        // <param name="value2">The second value.</param>
        // <returns>The comparison result.</returns>
        public static bool IsGreaterThanOrClose(double value1, double value2)
        {
            return (value1 > value2) || AreClose(value1, value2);
        }

        // <summary>
        // Checks if the difference between the two values is very small indicating they're close enough to be equal.
        // </summary>
        // <param name="value1">The first value.</param>
        // <param name="value2">The second value.</param>
        // <returns>The comparison result.</returns>
        public static bool IsEqual(this double value1, double value2)
        {
            bool result = Math.Abs(value1 - value2) < Epsilon;
            return result;
        }

        // <summary>
        // Checks if the difference between the two values is large enough for them to be considered unequal.
        // </summary>
        // <param name="value1">The first value.</param>
        // <param name="value2">The second value.</param>
        // <returns>The comparison result.</returns>
        public static bool IsNotEqual(this double value1, double value2)
        {
            bool result = Math.Abs(value1 - value2) >= Epsilon;
            return result;
        }

        /// <summary>
        /// Checks if a point is inside an ellipse.
        /// </summary>
        /// <param name="point">The point to check.</param>
        /// <param name="rectangle">The rectangle that represents the ellipse.</param>
        /// <returns>The check result.</returns>
        public static bool IsPointInEllipse(WindowsPoint point, WindowsRect rectangle)
        {
            // the ellipse inside of which we look for the point
            WindowsRect ellipse = rectangle;

            // the radius along the X axis
            double aAxis = (ellipse.Right - ellipse.Left) / 2;

            // the radius along the Y axis
            double bAxis = (ellipse.Bottom - ellipse.Top) / 2;

            // the point with its origin at the center of the ellipse along the X (left to right) axis
            double ellipseOriginX = point.X - ((ellipse.Left + ellipse.Right) / 2);

            // the point with its origin at the center of the ellipse along the Y (top to bottom) axis
            double ellipseOriginY = point.Y - ((ellipse.Bottom + ellipse.Top) / 2);

            // process the Ellipse's equation
            double equation = (ellipseOriginX * ellipseOriginX / (aAxis * aAxis)) +
                              (ellipseOriginY * ellipseOriginY / (bAxis * bAxis));

            // A zero-width or zero-height rectangle divides by zero. A point on the centre line
            // then gives NaN, and the method returns false.
            return equation <= 1;
        }

        /// <summary>
        /// Determines if a point is inside a rectangle.
        /// </summary>
        /// <param name="point">The point to check.</param>
        /// <param name="size">Represents a rectangle.</param>
        /// <returns>The check result.</returns>
        public static bool IsPointInRectangle(WindowsPoint point, WindowsSize size)
        {
            // The size is treated as a rectangle at the origin, with its edges included. A
            // negative width is never sorted, so nothing matches.
            return BetweenOrEqualSorted(point.X, 0, size.Width) && BetweenOrEqualSorted(point.Y, 0, size.Height);
        }

        /// <summary>
        /// Determines if a point is inside a rectangle.
        /// </summary>
        /// <param name="point">The point to check.</param>
        /// <param name="rect">The rectangle.</param>
        /// <returns>The check result.</returns>
        [Obsolete("This method will be removed. Use rect.Contains(point) instead.")]
        public static bool IsPointInRectangle(WindowsPoint point, WindowsRect rect)
        {
            return rect.Contains(point);
        }

        // <summary>
        // Checks if a value is between a minimum and a maximum, and is not equals to the maximum.
        // </summary>
        // <param name="value">The value in question.</param>
        // <param name="min">The lower boundary.</param>
        // <param name="max">The upper boundary.</param>
        // <returns>The comparison result.</returns>
        public static bool IsInRightOpenInterval(this double value, double min, double max)
        {
            return (min <= value) && (value < max);
        }

        // <summary>
        // Checks if a value is between a minimum and a maximum, both boundaries included.
        // </summary>
        // <param name="value">The value in question.</param>
        // <param name="min">The lower boundary.</param>
        // <param name="max">The upper boundary.</param>
        // <returns>The comparison result.</returns>
        public static bool IsInClosedInterval(this double value, double min, double max)
        {
            return (min <= value) && (value <= max);
        }

        // <summary>
        // Checks whether a value is very close to zero.
        // </summary>
        // <param name="value">The value in question.</param>
        // <returns>The comparison result.</returns>
        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "Math.Abs")]
        public static bool IsVerySmall(this double value)
        {
            return Math.Abs(value) < Epsilon;
        }

        // <summary>
        // Checks whether a value is NaN or Infinity.
        // </summary>
        // <param name="value">The value in question.</param>
        // <returns>The comparison result.</returns>
        public static bool IsNanOrInfinity(this double value)
        {
            return (double.IsNaN(value)) || (double.IsInfinity(value));
        }

        /// <summary>
        /// Checks whether a coordinate of a point is NaN or Infinity.
        /// </summary>
        /// <param name="value">The point in question.</param>
        /// <returns>The comparison result.</returns>
        public static bool IsNanOrInfinity(this WindowsPoint value)
        {
            return IsNanOrInfinity(value.X) || IsNanOrInfinity(value.Y);
        }

        // <summary>
        // Checks whether a value is a finite double value.
        // </summary>
        // <param name="x">The value in question.</param>
        // <returns>The comparison result.</returns>
        public static bool IsFiniteDouble(double x)
        {
            return !double.IsInfinity(x) && !double.IsNaN(x);
        }

        // <summary>
        // Checks the turning direction of a series of three points.
        // </summary>
        // <param name="point1">The first point in the series.</param>
        // <param name="point2">The second point in the seres.</param>
        // <param name="point3">The third point in the series.</param>
        // <returns>
        // 1 if the cross product of the series is positive, otherwise -1.
        // </returns>
        public static int IsCounterClockWise(WindowsPoint point1, WindowsPoint point2, WindowsPoint point3)
        {
            // This is the Z part of the cross product of (p2 - p1) and (p3 - p1). Collinear points
            // give 0 and are reported as -1, the same as clockwise.
            if ((((point2.X - point1.X) * (point3.Y - point1.Y)) - ((point2.Y - point1.Y) * (point3.X - point1.X))) > 0)
            {
                return 1;
            }

            return -1;
        }

        // <summary>
        // Inverts the point.
        // </summary>
        // <param name="point">The point.</param>
        // <returns>The inverted point.</returns>
        public static WindowsPoint InvertPoint(this WindowsPoint point)
        {
            return new WindowsPoint(-point.X, -point.Y);
        }

        /// <summary>
        /// The intersection point of two ielements.
        /// </summary>
        /// <param name="points">the points of the first ielelement</param>
        /// <param name="org">Start point of the second element</param>
        /// <param name="end">End pointof the second element</param>
        /// <param name="result">The intersection point that is closest to the end point.</param>
        /// <returns>If true, shape is intersected. Otherwise, not</returns>
        public static bool IntersectionPointOnEllipse(Collection<WindowsPoint> points, WindowsPoint org, WindowsPoint end, ref WindowsPoint result)
        {
            double minDistance = double.PositiveInfinity;
            WindowsPoint intersectionP = default(WindowsPoint);

            // The modulo joins the last point back to the first, so the points form a closed
            // outline.
            for (int i = 0; i < points.Count; i++)
            {
                bool intersect = Utils.SegmentIntersect(points[i], points[(i + 1) % points.Count], org, end, ref intersectionP);
                if (intersect)
                {
                    // Keeps the hit nearest to end. With no hit, result is never written.
                    double distanceSquared = Utils.DistanceSquared(intersectionP, end);
                    if (distanceSquared < minDistance)
                    {
                        minDistance = distanceSquared;
                        result = intersectionP;
                    }
                }
            }

            return !double.IsPositiveInfinity(minDistance);
        }

        /// <summary>
        /// Gets a point from an ellipse on the specified angle.
        /// </summary>
        /// <param name="rect">The bounding rectangle of the ellipse.</param>
        /// <param name="angle">A value in degrees which determines the position of the point on the ellipse.</param>
        /// <returns>The point with coordinates for the given angle.</returns>
        public static WindowsPoint GetEllipsePointAtAngle(this WindowsRect rect, double angle)
        {
            double angleInRadians = ToRadians(angle);

            // http://en.wikipedia.org/wiki/Ellipse
            double cos = Math.Cos(angleInRadians);
            double a = rect.Width / 2;
            double b = rect.Height / 2;

            double difX, difY;
            // At 90 and 270 degrees cos is near zero. Dividing by it below is avoided by taking
            // the top or bottom point directly.
            if (Math.Abs(cos) < Epsilon)
            {
                difX = 0;
                difY = b * Math.Sin(angleInRadians);
            }
            else
            {
                double sin = Math.Sin(angleInRadians);
                // This is the polar radius of an ellipse at this angle, so the point lies where
                // the ray from the centre at this angle crosses the ellipse. It is not the
                // parametric (a cos t, b sin t) point. For example, in a 200×100 rect at 45
                // degrees, a = 100 and b = 50 give a radius of about 63.2, so the offset is about
                // (44.7, 44.7).
                double dif = 1.0 / Math.Sqrt(Square(cos / a) + Square(sin / b));
                difX = dif * cos;
                difY = dif * sin;
            }

            return new WindowsPoint((rect.Left + a) + difX, (rect.Top + b) + difY);
        }

        /// <summary>
        /// Gets the intersection point on the ellipse of an line. The custom <paramref name="result"/> is used. Check the side of the point.
        /// </summary>
        /// <param name="rect"> the rect of the ellipse</param>
        /// <param name="lineStart">the start point of the line</param>
        /// <param name="lineEnd">the end point of the line</param>
        /// <param name="result">the intersection point</param>
        public static void IntersectionPointOnEllipse(WindowsRect rect, WindowsPoint lineStart, WindowsPoint lineEnd, ref WindowsPoint result)
        {
            // The bounding box of the segment is used to pick which of the two ellipse hits lies
            // on the segment.
            WindowsRect lineRect = new WindowsRect(lineStart, lineEnd);

            double x1 = lineStart.X;
            double y1 = lineStart.Y;
            double x2 = lineEnd.X;
            double y2 = lineEnd.Y;

            /* if line is not vertical */
            double x, y, a, b, k, l;
            double v, w, z;
            double y1Point;
            double y2Point;
            double x1Point;
            double x2Point;
            if (Math.Abs(x1 - x2) > Epsilon)
            {
                x = (rect.Left + rect.Right) / 2;
                y = (rect.Top + rect.Bottom) / 2;
                a = (rect.Right - rect.Left) / 2;
                b = (rect.Bottom - rect.Top) / 2;

                k = (y1 - y2) / (x1 - x2);
                l = ((x1 * y2) - (x2 * y1)) / (x1 - x2);

                //// the f(x) equation
                v = (b * b) + (k * k * a * a);
                // v, w and z are the coefficients of the quadratic in x found by putting y = kx +
                // l into the ellipse equation. The two roots are the hits.
                w = ((2 * k * (l - y) * a * a) - (2 * x * b * b));
                z = ((b * b * x * x) + (a * a * (l - y) * (l - y)) - (a * a * b * b));

                // If the line misses the ellipse, the discriminant is negative and both roots, and
                // so the result, are NaN.
                x1Point = (-w + Math.Sqrt((w * w) - (4 * v * z))) / (2 * v);
                x2Point = (-w - Math.Sqrt((w * w) - (4 * v * z))) / (2 * v);

                y1Point = (k * x1Point) + l;
                y2Point = (k * x2Point) + l;

                //// check witch point is true
                result.X = x1Point;
                result.Y = y1Point;

                if ((result.X >= lineRect.Left) && (result.X <= lineRect.Right) &&
                    (result.Y >= lineRect.Top) && (result.Y <= lineRect.Bottom))
                {
                    return;
                }

                // The second root is returned without checking the segment box, so a hit outside
                // the segment can come back.
                result.X = x2Point;
                result.Y = y2Point;
                return;
            }

            x = (rect.Left + rect.Right) / 2;
            y = (rect.Top + rect.Bottom) / 2;
            a = (rect.Right - rect.Left) / 2;
            b = (rect.Bottom - rect.Top) / 2;

            double xStInEllipse = x1;
            // This is the ellipse solved for y at the vertical line's X. When X is outside the
            // ellipse the square root is NaN.
            double yStP1 = y - Math.Sqrt(((1 - (((xStInEllipse - x) * (xStInEllipse - x)) / (a * a))) * b) * b);
            double yStP2 = y + Math.Sqrt(((1 - (((xStInEllipse - x) * (xStInEllipse - x)) / (a * a))) * b) * b);

            result.X = xStInEllipse;
            result.Y = yStP1;

            if (result.X >= lineRect.Left)
            {
                if (result.X <= lineRect.Right)
                {
                    if (result.Y >= lineRect.Top)
                    {
                        if (result.Y <= lineRect.Bottom)
                        {
                            return;
                        }
                    }
                }
            }

            result.X = xStInEllipse;
            result.Y = yStP2;
        }

        /// <summary>
        /// Gets the intersection point on the rectangle of an line.
        /// </summary>
        /// <param name="rectangle">the rect of the rectangle</param>
        /// <param name="lineStart">the start point of the line</param>
        /// <param name="lineEnd">the end point of the line</param>
        /// <param name="intersectionPoint">The intersection point</param>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Conforms to the original algorithm.")]
        public static void IntersectionPointOnRectangle(WindowsRect rectangle, WindowsPoint lineStart, WindowsPoint lineEnd, ref WindowsPoint intersectionPoint)
        {
            // The Rect constructor normalises the two points, so Top is at most Bottom whatever
            // the line's direction.
            WindowsRect rectLine = new WindowsRect(new WindowsPoint(lineStart.X, lineStart.Y), new WindowsPoint(lineEnd.X, lineEnd.Y));

            double x1 = lineStart.X;
            double y1 = lineStart.Y;
            double x2 = lineEnd.X;
            double y2 = lineEnd.Y;

            // if line is vertical
            if (Math.Abs(x1 - x2) < Epsilon)
            {
                intersectionPoint.X = x1;
                intersectionPoint.Y = rectangle.Top;
                if ((intersectionPoint.X >= rectangle.Left) && (intersectionPoint.X <= rectangle.Right) && (intersectionPoint.Y >= rectLine.Top) && (intersectionPoint.Y <= rectLine.Bottom))
                {
                    return;
                }

                intersectionPoint.Y = rectangle.Bottom;
                if ((intersectionPoint.X >= rectangle.Left) && (intersectionPoint.X <= rectangle.Right) && (intersectionPoint.Y >= rectLine.Top) && (intersectionPoint.Y <= rectLine.Bottom))
                {
                    return;
                }
            }
            else if (Math.Abs(y1 - y2) < Epsilon)
            {
                intersectionPoint.Y = y1;
                intersectionPoint.X = rectangle.Left;
                if ((intersectionPoint.Y >= rectangle.Top) && (intersectionPoint.Y <= rectangle.Bottom) && (intersectionPoint.X >= rectLine.Left) && (intersectionPoint.X <= rectLine.Right))
                {
                    return;
                }

                intersectionPoint.X = rectangle.Right;
                if ((intersectionPoint.Y >= rectangle.Top) && (intersectionPoint.Y <= rectangle.Bottom) && (intersectionPoint.X >= rectLine.Left) && (intersectionPoint.X <= rectLine.Right))
                {
                    return;
                }
            }
            else
            {
                double k = (y1 - y2) / (x1 - x2);
                double l = ((x1 * y2) - (x2 * y1)) / (x1 - x2);
                intersectionPoint.Y = rectangle.Top;
                // Top and bottom are tried first and left and right after, so for a line through
                // two sides the first matching side in that order wins, not the nearest one.
                intersectionPoint.X = (intersectionPoint.Y - l) / k;

                if ((intersectionPoint.X >= rectangle.Left) && (intersectionPoint.X <= rectangle.Right) && (intersectionPoint.Y <= rectangle.Bottom) && (intersectionPoint.Y >= rectLine.Top) && (intersectionPoint.Y <= rectLine.Bottom))
                {
                    return;
                }

                intersectionPoint.Y = rectangle.Bottom;
                intersectionPoint.X = (intersectionPoint.Y - l) / k;

                if ((intersectionPoint.X >= rectangle.Left) && (intersectionPoint.X <= rectangle.Right) && (intersectionPoint.Y >= rectangle.Top) && (intersectionPoint.Y >= rectLine.Top) && (intersectionPoint.Y <= rectLine.Bottom))
                {
                    return;
                }

                intersectionPoint.X = rectangle.Left;
                intersectionPoint.Y = (k * intersectionPoint.X) + l;

                if ((intersectionPoint.Y >= rectangle.Top) && (intersectionPoint.Y <= rectangle.Bottom) && (intersectionPoint.X <= rectangle.Right) && (intersectionPoint.X >= rectLine.Left) && (intersectionPoint.X <= rectLine.Right))
                {
                    return;
                }

                intersectionPoint.X = rectangle.Right;
                intersectionPoint.Y = (k * intersectionPoint.X) + l;

                if ((intersectionPoint.Y >= rectangle.Top) && (intersectionPoint.Y <= rectangle.Bottom) && (intersectionPoint.X >= rectangle.Left) && (intersectionPoint.X >= rectLine.Left) && (intersectionPoint.X <= rectLine.Right))
                {
                    // If no side matches, the method returns with intersectionPoint holding the
                    // last candidate tried, not the value passed in.
                    return;
                }
            }
        }

        // <summary>
        // Checks whether the segment from the first to the second point intersects with the segment from the third to the fourth point.
        // </summary>
        // <param name="points">The four points of the two segments.</param>
        // <returns>
        // <c>true</c> If two segments intersect.
        // </returns>
        public static bool Intersect(WindowsPoint[] points)
        {
            // Fewer than four points are treated as no intersection and do not throw.
            if (points.Length < 4)
            {
                return false;
            }

            WindowsPoint a = points[0];
            WindowsPoint b = points[1];
            WindowsPoint c = points[2];
            WindowsPoint d = points[3];

            // The segments meet when each one's end points are not strictly on the same side of
            // the other. Because collinear counts as -1, touching or collinear cases may be
            // misjudged.
            return (IsCounterClockWise(a, b, c) * IsCounterClockWise(a, b, d) <= 0) && (IsCounterClockWise(c, d, a) * IsCounterClockWise(c, d, b) <= 0);
        }

        // <summary>
        // Forces an objects coordinates to stay inside a rectangle.
        // </summary>
        // <param name="point">The point in question.</param>
        // <param name="rectangle">The rectangle in question.</param>
        // <returns>The corrected point.</returns>
        public static WindowsPoint Limit(this WindowsPoint point, WindowsRect rectangle)
        {
            // Clamps each axis on its own. A point outside a corner snaps to that corner.
            return new WindowsPoint(
                Math.Min(Math.Max(point.X, rectangle.Left), rectangle.Right),
                Math.Min(Math.Max(point.Y, rectangle.Top), rectangle.Bottom));
        }

        // <summary>
        // Performs a linear interpolation between two values based on a given weighting.
        // </summary>
        // <param name="x">The first value.</param>
        // <param name="y">The second value.</param>
        // <param name="alpha">The weight value.</param>
        // <returns>The interpolated value.</returns>
        public static double Lerp(double x, double y, double alpha)
        {
            // An alpha of 0 gives x and 1 gives y. Values outside 0 to 1 extrapolate.
            return (x * (1 - alpha)) + (y * alpha);
        }

        // <summary>
        // Performs a linear interpolation between two points based on a given weighting.
        // </summary>
        // <param name="pointA">The first point.</param>
        // <param name="pointB">The second point.</param>
        // <param name="alpha">The weight value.</param>
        // <returns>The interpolated point.</returns>
        public static WindowsPoint Lerp(WindowsPoint pointA, WindowsPoint pointB, double alpha)
        {
            return new WindowsPoint(Lerp(pointA.X, pointB.X, alpha), Lerp(pointA.Y, pointB.Y, alpha));
        }

        // <summary>
        // Performs a linear interpolation between two vectors based on a given weighting.
        // </summary>
        // <param name="vectorA">The first vector.</param>
        // <param name="vectorB">The second vector.</param>
        // <param name="alpha">The weight value.</param>
        // <returns>The interpolated vector.</returns>
        public static WindowsVector Lerp(WindowsVector vectorA, WindowsVector vectorB, double alpha)
        {
            return new WindowsVector(Lerp(vectorA.X, vectorB.X, alpha), Lerp(vectorA.Y, vectorB.Y, alpha));
        }

        // <summary>
        // Gets a x horizontaly mirrored vector.
        // </summary>
        // <param name="vector">The vector.</param>
        // <returns>The mirrored vector.</returns>
        public static WindowsVector MirrorHorizontally(this WindowsVector vector)
        {
            return new WindowsVector(-vector.X, vector.Y);
        }

        // <summary>
        // Gets a vector vertically mirrored vector.
        // </summary>
        // <param name="vector">The vector.</param>
        // <returns>The mirrored vector.</returns>
        public static WindowsVector MirrorVertically(this WindowsVector vector)
        {
            return new WindowsVector(vector.X, -vector.Y);
        }

        /// <summary>
        /// Converts a point's coordinates to be symmetrical through a given line.
        /// </summary>
        /// <param name="point">The original point.</param>
        /// <param name="lineStart">The point in Cartesian coordinates that acts as a symmetry axis.</param>
        /// <param name="lineEnd">The point at Cartesian coordinates that acts as a symmetry axis.</param>
        /// <returns>The symmetrically calculated point.</returns>
        /// <remarks> Formula(P' and P'' are symmetric through A'A''):
        /// <code>
        ///         (n^2-m^2)*P'x + 2*m*n*P'y - 2*m*b + 2*a
        /// P''x =  ---------------------------------------
        ///                       m^2 + n^2
        ///
        ///         (m^2-n^2)*P'y + 2*m*n*P'x - 2*n*a + 2*b
        /// P''y =  ---------------------------------------
        ///                       m^2 + n^2
        /// </code>
        /// http://en.wikipedia.org/wiki/Reflection_%28mathematics%29#Reflection_through_a_line_in_2d <br />
        /// A'(a,b) and A''(m,n) are the two points on the symmetry axis that is described by:<br />
        /// <code>
        /// m*y + n*y + c = 0
        /// </code>
        /// </remarks>
        public static WindowsPoint MirrorPoint(WindowsPoint point, WindowsPoint lineStart, WindowsPoint lineEnd)
        {
            // find point on hipotenuse
            WindowsPoint r4 = FindLinesIntersection(lineStart, lineEnd, point, point + Perpendicular(lineStart.Subtract(lineEnd)), true);

            // find P2
            return r4 + r4.Subtract(point);
        }

        // <summary>
        // Mirrors a point relative to another
        // </summary>
        // <param name="point">The original point.</param>
        // <param name="center">The point that acts as a mirror point.</param>
        // <returns>The mirrored point.</returns>
        public static WindowsPoint MirrorPoint(this WindowsPoint point, WindowsPoint center)
        {
            var vector = new WindowsPoint(center.X - point.X, center.Y - point.Y);
            return new WindowsPoint(vector.X + center.X, vector.Y + center.Y);
        }

        /// <summary>
        /// Calculates a point at the center of a line.
        /// </summary>
        /// <param name="point1">The first point describing the line.</param>
        /// <param name="point2">The second point describing the line.</param>
        /// <returns>The midpoint.</returns>
        public static WindowsPoint MiddlePoint(WindowsPoint point1, WindowsPoint point2)
        {
            return new WindowsPoint((point1.X + point2.X) / 2, (point1.Y + point2.Y) / 2);
        }

        /// <summary>
        /// Calculates the unit normal of a line from two points.
        /// </summary>
        /// <param name="point1">The first point describing the line.</param>
        /// <param name="point2">The second point describing the line.</param>
        /// <returns>The unit normal of the line.</returns>
        public static WindowsVector Normal(WindowsPoint point1, WindowsPoint point2)
        {
            // This is the direction rotated by 90 degrees and then normalised. Coincident points
            // give (0, 1) from Normalized.
            return Normalized(new WindowsVector(point1.Y - point2.Y, point2.X - point1.X));
        }

        // <summary>
        // Finds the unit vector
        // </summary>
        // <param name="vector">The vector to find the unit vector of.</param>
        // <returns>
        // The unit vector of the given vector.
        // </returns>
        public static WindowsVector Normalized(this WindowsVector vector)
        {
            WindowsVector v = new WindowsVector(vector.X, vector.Y);

            double length = v.Length;
            if (IsVerySmall(length))
            {
                // Returns a fixed unit vector, not zero, for a near-zero length, so the result
                // always has length 1.
                return new WindowsVector(0, 1);
            }

            return v / length;
        }

        /// <summary>
        /// Finds the nearest point to a given point from an array of points.
        /// </summary>
        /// <param name="point">The point in question.</param>
        /// <param name="points">The array of points</param>
        /// <returns>The closest point.</returns>
        public static WindowsPoint NearestPoint(this WindowsPoint point, IEnumerable<WindowsPoint> points)
        {
            if (points == null)
            {
                throw new ArgumentNullException("points");
            }

            WindowsPoint result = point;
            // An empty sequence returns the query point itself.
            double minDist = double.MaxValue;
            foreach (WindowsPoint containerPoint in points)
            {
                double currDist = PointExtensions.Distance(containerPoint, point);
                if (currDist < minDist)
                {
                    minDist = currDist;
                    result = containerPoint;
                }
            }

            return result;
        }

        /// <summary>
        /// Normalize an angle between 0 and 2 PI.
        /// </summary>
        /// <param name="angle">The angle in question.</param>
        /// <returns>The nearest value within the given interval.</returns>
        public static double NormalizeAngle(double angle)
        {
            // This subtracts one turn per pass, so huge angles take many passes and infinity never
            // ends. Exactly 2π is kept as is, so the range is [0, 2π].
            for (; angle > (2 * Math.PI); angle -= (2 * Math.PI))
            {
                // do nothing
            }

            for (; angle < 0; angle += (2 * Math.PI))
            {
                // do nothing.
            }

            return angle;
        }

        /// <summary>
        /// Changes the point by the specified values.
        /// </summary>
        /// <param name="points">The points.</param>
        /// <param name="offsetVector">dX.</param>
        /// <returns>New collection of points.</returns>
        public static IList<WindowsPoint> Offset(this IEnumerable<WindowsPoint> points, WindowsVector offsetVector)
        {
            var enumerator = points.GetEnumerator();
            var newPoints = new List<WindowsPoint>();
            while (enumerator.MoveNext())
            {
                WindowsPoint point = enumerator.Current;
                newPoints.Add(point + offsetVector);
            }

            return newPoints;
        }

        // <summary>
        // Gets the offseted points
        // </summary>
        // <param name="points">The movable points that will be set.</param>
        // <param name="originalPoints">The immutable reference points.</param>
        // <param name="offset">The offset.</param>
        public static void Offset(IList<WindowsPoint> points, IList<WindowsPoint> originalPoints, WindowsVector offset)
        {
            // Lists of different lengths leave points unchanged and report nothing.
            if (points.Count != originalPoints.Count)
            {
                return;
            }

            for (int i = 0; i < points.Count; i++)
            {
                points[i] = originalPoints[i] + offset;
            }
        }

        // <summary>
        // Injects a point away from another at a certain distance.
        // </summary>
        // <param name="start">The starting point.</param>
        // <param name="unitVector">The direction.</param>
        // <param name="distance">The distance.</param>
        // <returns>
        // The injected point.
        // </returns>
        public static WindowsPoint Push(WindowsPoint start, WindowsVector unitVector, double distance)
        {
            // The result is distance times the vector, so the vector must be a unit vector for the
            // distance to be exact.
            return new WindowsPoint(start.X + (unitVector.X * distance), start.Y + (unitVector.Y * distance));
        }

        /// <summary>
        /// Returns a vector that is perpendicular to a given vector.
        /// </summary>
        /// <param name="vector">The vector, to the which we must find a normal vector.</param>
        /// <returns>The normal vector.</returns>
        public static WindowsVector Perpendicular(this WindowsVector vector)
        {
            // This is a 90-degree turn of (x, y) to (y, -x). The length is kept.
            return new WindowsVector(vector.Y, -vector.X);
        }

        /// <summary>
        /// Transform Cartesian point from polar.
        /// Active transformation.
        /// </summary>
        /// <param name="coordinateCenter">Center of new coordinate system.</param>
        /// <param name="angle">Angle of transformation, in degrees.</param>
        /// <param name="rho">Distance.</param>
        /// <returns>The point in Cartesian coordinates.</returns>
        public static WindowsPoint PolarToCartesian(WindowsPoint coordinateCenter, double angle, double rho)
        {
            double a = ToRadians(angle);

            // Y is subtracted so positive angles turn counter-clockwise on screen. This is the
            // inverse of CartesianToPolar.
            return new WindowsPoint(coordinateCenter.X + (Math.Cos(a) * rho), coordinateCenter.Y - (Math.Sin(a) * rho));
        }

        /// <summary>
        /// Find nearest point over the line to a given point.
        /// </summary>
        /// <param name="point">The point in question.</param>
        /// <param name="lineStart">The start of the line.</param>
        /// <param name="lineEnd">The edn of the line.</param>
        /// <returns>The nearest point.</returns>
        public static WindowsPoint ProjectPointOnLine(WindowsPoint point, WindowsPoint lineStart, WindowsPoint lineEnd)
        {
            // normal vector of the line
            WindowsVector startNormalVector = Perpendicular(new WindowsVector(lineStart.X - lineEnd.X, lineStart.Y - lineEnd.Y));

            // point on normal vector
            WindowsPoint normalVectorEnd = new WindowsPoint(point.X + startNormalVector.X, point.Y + startNormalVector.Y);

            // find point on hipotenuse
            WindowsPoint crossPoint = FindLinesIntersection(lineStart, lineEnd, point, normalVectorEnd, true);

            // The foot of the perpendicular is kept only when it is nearer to the point than the
            // end points are. Otherwise the nearer end point is used, so the result stays near the
            // segment. Parallel cases fall back to the end points.
            return Closer(point, lineStart, double.IsNaN(crossPoint.X) ? lineEnd : Closer(point, crossPoint, lineEnd));
        }

        // <summary>
        // Generates from a relative coordinates pair in percent a corresponding absolute coordinates pair, relative to a given size.
        // </summary>
        // <param name="percentage">The point in percent.</param>
        // <param name="size">The size relative to which we find the actual point</param>
        // <returns>
        // The absolute point.
        // </returns>
        public static WindowsPoint PointFromBarycentricPercentage(WindowsPoint percentage, WindowsSize size)
        {
            // The percentages are taken from the origin of the size. The rectangle version also
            // adds Left and Top.
            return new WindowsPoint((percentage.X / 100) * size.Width, (percentage.Y / 100) * size.Height);
        }

        /// <summary>
        /// Computes the absolute coordinates of a relative one.
        /// </summary>
        /// <param name="percentage">The point in question, in percentage.</param>
        /// <param name="rectangle">
        /// The rectangle relative to which the coordinates are considered.
        /// </param>
        /// <returns>
        /// The resulting point of absolute coordinates.
        /// </returns>
        public static WindowsPoint PointFromBarycentricPercentage(WindowsPoint percentage, WindowsRect rectangle)
        {
            return new WindowsPoint(rectangle.Left + ((percentage.X / 100) * rectangle.Width), rectangle.Top + ((percentage.Y / 100) * rectangle.Height));
        }

        // <summary>
        // Finds a point on a line at a certain distance from the end point of the line.
        // </summary>
        // <param name="startPoint">The start point of the line.</param>
        // <param name="endPoint">The end point of the line.</param>
        // <param name="distance">the distance from the end point of the line that the returned point will be moved.</param>
        // <returns>
        // The new point on the line.
        // </returns>
        public static WindowsPoint PointOnLine(WindowsPoint startPoint, WindowsPoint endPoint, double distance)
        {
            // add some extra length to end segment
            double length = PointExtensions.Distance(startPoint, endPoint);
            // This extends past endPoint along the line's direction, and a negative distance pulls
            // back toward the start. Coincident points give a zero length and NaN coordinates.
            return new WindowsPoint(endPoint.X + ((endPoint.X - startPoint.X) / length * distance), endPoint.Y + ((endPoint.Y - startPoint.Y) / length * distance));
        }

        // <summary>
        // Rotates a set of points at a given angle.
        // </summary>
        // <param name="points">The points to rotate.</param>
        // <param name="pivot">The pivot point for the rotation transform.</param>
        // <param name="angle">The angle for the rotation transform.</param>
        // <returns>The rotated points.</returns>
        public static IList<WindowsPoint> RotatePointsAt(IList<WindowsPoint> points, WindowsPoint pivot, double angle)
        {
            var transform = RotateTransform(pivot, angle);
            // ToList makes a new list, so the input is never changed. The angle is in degrees,
            // clockwise on screen.
            return points.Select(transform.Transform).ToList();
        }

        // <summary>
        // Creates a RotateTransform.
        // </summary>
        // <param name="center">The center for the rotation.</param>
        // <param name="angle">The angle for the rotation.</param>
        // <returns>The requested RotateTransform.</returns>
        public static System.Windows.Media.RotateTransform RotateTransform(WindowsPoint center, double angle)
        {
            return new System.Windows.Media.RotateTransform
            {
                Angle = angle,
                CenterX = center.X,
                CenterY = center.Y
            };
        }

        /// <summary>
        /// Divides two doubles without throwing a exception if an error occured.
        /// </summary>
        /// <param name="value1">The divident.</param>
        /// <param name="value2">The divisor.</param>
        /// <param name="fallback">A fallback value.</param>
        /// <returns>Returns the result.</returns>
        public static double SafeDivide(double value1, double value2, double fallback)
        {
            // Any divisor under Epsilon returns the fallback, for example SafeDivide(1, 1e-7, 0)
            // returns 0.
            return IsVerySmall(value2) ? fallback : value1 / value2;
        }

        /// <summary>
        /// Checks if a value is less than the lower bound or not, and whether it's more than or equal to the upper bound or not, expressed as a number (-1, 0, 1).
        /// </summary>
        /// <param name="value">The value in question.</param>
        /// <param name="lower">The lower boundary.</param>
        /// <param name="upper">The upper boundary.</param>
        /// <returns>-1, if the value is lower than the lower boundary, 1, if it's larger than or equals to the upper boundary, otherwise 0.</returns>
        public static int StairValue(double value, double lower, double upper)
        {
            // The lower bound is included in 0 and the upper bound counts as 1, so the range is
            // [lower, upper).
            if (value < lower)
            {
                return -1;
            }

            if (value >= upper)
            {
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// Checks if a point is inside its rectangle or on a side, outside or on a vertex, expressed as a vector (-1,-1); (0, 0); (1, 1), and so on.
        /// </summary>
        /// <param name="point">The point in question.</param>
        /// <param name="rectangle">The rectangle in question.</param>
        /// <returns>The vetor (|-1|,|0|,|1|) x (|-1|,|0|,|1|).</returns>
        public static WindowsVector StairValue(WindowsPoint point, WindowsRect rectangle)
        {
            // Each axis gives -1, 0 or 1 on its own. For example, (-1, 0) means left of the
            // rectangle and within its vertical range.
            return new WindowsVector(StairValue(point.X, rectangle.Left, rectangle.Right), StairValue(point.Y, rectangle.Top, rectangle.Bottom));
        }

        // <summary>
        // Switches the values of two double.
        // </summary>
        // <param name="value1">The first object.</param>
        // <param name="value2">The second object.</param>
        public static void Swap(ref double value1, ref double value2)
        {
            double swapper = value1;
            value1 = value2;
            value2 = swapper;
        }

        // <summary>
        // Switches the values of two points.
        // </summary>
        // <param name="point1">The first point.</param>
        // <param name="point2">The second point.</param>
        public static void Swap(ref WindowsPoint point1, ref WindowsPoint point2)
        {
            WindowsPoint swapper = point1;
            point1 = point2;
            point2 = swapper;
        }

        // <summary>
        // Checks if the points are on the same side of the lines or not, expressed with a boolean.
        // </summary>
        // <param name="lineStart">The start of the line.</param>
        // <param name="lineEnd">The end of the line.</param>
        // <param name="point1">The first point.</param>
        // <param name="point2">The second point.</param>
        // <returns>true if the points are on the same side.s</returns>
        public static bool SameSide(WindowsPoint lineStart, WindowsPoint lineEnd, WindowsPoint point1, WindowsPoint point2)
        {
            // Collinear points count as -1, so a point on the line is on the same side as any
            // clockwise point.
            return IsCounterClockWise(lineStart, lineEnd, point1) == IsCounterClockWise(lineStart, lineEnd, point2);
        }

        /// <summary>
        /// Checks whether two segments intersect and gets the intersection point by reference.
        /// </summary>
        /// <param name="segmentStart">The start of the first segment.</param>
        /// <param name="segmentEnd">The end of the first segment.</param>
        /// <param name="lineStart">The start of the line.</param>
        /// <param name="lineEnd">The end of the line.</param>
        /// <param name="result">This is set to the intersection point of the two lines.</param>
        /// <returns>Whether the segments are intersecting.</returns>
        public static bool SegmentIntersect(WindowsPoint segmentStart, WindowsPoint segmentEnd, WindowsPoint lineStart, WindowsPoint lineEnd, ref WindowsPoint result)
        {
            // Any pair of non-parallel lines meets. The products below then keep only points
            // inside both segments' bounding boxes.
            result = FindLinesIntersection(segmentStart, segmentEnd, lineStart, lineEnd, true);

            if (double.IsNaN(result.X) || double.IsNaN(result.Y))
            {
                return false;
            }

            double temp1, temp2;
            // The product is at most zero only when result.X lies between the two ends. Epsilon
            // lets hits just past an end count.
            temp1 = (result.X - segmentStart.X) * (result.X - segmentEnd.X);
            if (temp1 > Utils.Epsilon)
            {
                return false;
            }

            temp2 = (result.Y - segmentStart.Y) * (result.Y - segmentEnd.Y);
            if (temp2 > Utils.Epsilon)
            {
                return false;
            }

            temp1 = (result.X - lineStart.X) * (result.X - lineEnd.X);
            if (temp1 > Utils.Epsilon)
            {
                return false;
            }

            temp2 = (result.Y - lineStart.Y) * (result.Y - lineEnd.Y);
            if (temp2 > Utils.Epsilon)
            {
                return false;
            }

            return true;
        }

        public static WindowsPoint FindIntersectionPoint(this WindowsRect rec, double angle, WindowsPoint segmentStart, WindowsPoint segmentEnd, GlidingStyle style)
        {
            var center = rec.Center();
            // Shapes of 5×5 or smaller are too small to hit-test, so the centre is used.
            if (rec.Width <= 5 && rec.Height <= 5)
            {
                return center;
            }

            IList<WindowsPoint> points;
            // If no side is hit, segmentStart is returned unchanged.
            var result = segmentStart;
            switch (style)
            {
                case GlidingStyle.Rectangle:
                    // The corners are listed in pairs, one pair per edge, because
                    // NearestIntersectionPoint needs an even count.
                    points = new List<WindowsPoint> { rec.TopLeft, rec.TopRight, rec.TopRight, rec.BottomRight, 
                                                      rec.BottomRight, rec.BottomLeft, rec.BottomLeft, rec.TopLeft};

                    if (Math.Abs(angle) > Utils.Epsilon)
                    {
                        points = Utils.RotatePointsAt(points, center, angle);
                    }

                    Utils.NearestIntersectionPoint(segmentStart, segmentEnd, points, ref result);
                    break;
                case GlidingStyle.Ellipse:
                    points = rec.ApproximateEllipse();
                    if (Math.Abs(angle) > Utils.Epsilon)
                    {
                        points = Utils.RotatePointsAt(points, center, angle);
                    }

                    Utils.NearestIntersectionPoint(segmentStart, segmentEnd, points, ref result);
                    break;
                case GlidingStyle.Diamond:
                    points = new List<WindowsPoint> { rec.CenterTop(), rec.CenterRight(), rec.CenterRight(), rec.CenterBottom(), 
                                                      rec.CenterBottom(), rec.CenterLeft(), rec.CenterLeft(), rec.CenterTop()};

                    if (Math.Abs(angle) > Utils.Epsilon)
                    {
                        points = Utils.RotatePointsAt(points, center, angle);
                    }

                    Utils.NearestIntersectionPoint(segmentStart, segmentEnd, points, ref result);
                    break;
                case GlidingStyle.Triangle:
                    points = new List<WindowsPoint> { rec.CenterTop(), rec.BottomRight, rec.BottomRight, rec.BottomLeft, 
                                                      rec.BottomLeft, rec.CenterTop()};

                    if (Math.Abs(angle) > Utils.Epsilon)
                    {
                        points = Utils.RotatePointsAt(points, center, angle);
                    }

                    Utils.NearestIntersectionPoint(segmentStart, segmentEnd, points, ref result);
                    break;
                case GlidingStyle.RightTriangle:
                    points = new List<WindowsPoint> { rec.TopLeft, rec.BottomRight, rec.BottomRight, rec.BottomLeft, 
                                                      rec.BottomLeft, rec.TopLeft};

                    if (Math.Abs(angle) > Utils.Epsilon)
                    {
                        points = Utils.RotatePointsAt(points, center, angle);
                    }

                    Utils.NearestIntersectionPoint(segmentStart, segmentEnd, points, ref result);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("style");
            }

            return result;
        }

        /// <summary>
        /// Checks whether the segment intersects with the line segment and gets the intersection point by reference.
        /// </summary>
        /// <param name="segmentStart">The start of the first segment.</param>
        /// <param name="segmentEnd">The end of the first segment.</param>
        /// <param name="points">The second set of segments.</param>
        /// <param name="result">This is set to the nearest intersection point; otherwise untouched.</param>
        /// <returns>Whether the segments are intersecting.</returns>
        public static bool NearestIntersectionPoint(WindowsPoint segmentStart, WindowsPoint segmentEnd, IList<WindowsPoint> points, ref WindowsPoint result)
        {
            if (points == null)
            {
                throw new ArgumentNullException("points");
            }

            if (points.Count < 2)
            {
                throw new ArgumentException(ExceptionResources.ListShouldContainAtLeastTwoPoints, "points");
            }

            // An odd count is rejected, but the loop below tests every neighbouring pair. Joining
            // pairs such as (1,2) are tested as well, and for the closed outlines built here they
            // repeat existing points.
            if (points.Count % 2 != 0)
            {
                throw new ArgumentException(ExceptionResources.NotACollectionOfSegments, "points");
            }

            double minDistance = double.PositiveInfinity;

            var oneIntersects = false;
            for (int i = 0; i < points.Count - 1; i++)
            {
                var line1Start = points[i];
                var line1End = points[i + 1];
                // Starts at segmentEnd, so a failed test cannot leave a stale value from an
                // earlier pass.
                var intersectionPoint = segmentEnd;
                var intersect = SegmentIntersect(segmentStart, segmentEnd, line1Start, line1End, ref intersectionPoint);

                if (!intersect)
                {
                    continue;
                }

                oneIntersects = true;
                // The nearest hit is measured from segmentStart. Callers pass their ray origin
                // there.
                var distance = PointExtensions.Distance(intersectionPoint, segmentStart);

                if (distance < minDistance)
                {
                    result = intersectionPoint;
                    minDistance = distance;
                }
            }

            return oneIntersects;
        }

        public static IList<WindowsPoint> ApproximateEllipse(this WindowsRect rec, double minSegmentLength = 10)
        {
            var a = rec.Width / 2;
            var b = rec.Height / 2;
            // This is Ramanujan's second approximation of the ellipse circumference. For a circle
            // of radius 50 it gives about 314.16, so about 31 segments at length 10, rounded up to
            // 32.
            var ellipse = Math.PI * (a + b) * (1 + ((3 * Math.Pow((a - b) / (a + b), 2)) / (10 + Math.Sqrt(4 - (3 * Math.Pow((a - b) / (a + b), 2))))));
            // An ellipse with a perimeter under minSegmentLength gives 0 segments, and the
            // division below throws DivideByZeroException.
            int segments = (int)Math.Floor(ellipse / minSegmentLength);
            if (segments % 2 != 0)
            {
                segments++;
            }

            // Integer division drops the remainder, so the points may cover less than 360 degrees
            // before the last segment jumps back to 0. For example, 32 segments give a step of 11
            // and end at 341 degrees.
            var increment = Math.Max(360 / segments, 1);
            var points = new List<WindowsPoint>();

            for (int i = 0; i < segments; i++)
            {
                // The last segment is closed back to angle 0, so each segment is a start and end
                // pair, as NearestIntersectionPoint needs.
                if (i == segments - 1)
                {
                    points.Add(GetEllipsePointAtAngle(rec, (segments - 1) * increment));
                    points.Add(GetEllipsePointAtAngle(rec, 0));
                    continue;
                }

                points.Add(GetEllipsePointAtAngle(rec, i * increment));
                points.Add(GetEllipsePointAtAngle(rec, (i + 1) * increment));
            }

            return points;
        }

        // <summary>
        // Squares a number.
        // </summary>
        // <param name="value">The number to square.</param>
        // <returns>
        // The squared value.
        // </returns>
        public static double Square(double value)
        {
            return value * value;
        }

        // <summary>
        // Snaps a value to a multiple of another value.
        // </summary>
        // <param name="value">The value to snap.</param>
        // <param name="snappingValue">The value to snap to.</param>
        // <returns>
        // The snapped value.
        // </returns>
        public static double Snap(this double value, int snappingValue)
        {
            // The remainder keeps the sign of value, so negative values snap toward zero. -7 snaps
            // to -5 with a step of 5.
            return value - (value % snappingValue);
        }

        // <summary>
        // Convert a point to an invariant string.
        // </summary>
        // <param name="point">Point to convert.</param>
        // <returns>String representation of the point.</returns>
        public static string ToInvariant(this WindowsPoint point)
        {
            // X and Y are joined with ';' so the invariant form never clashes with a comma decimal
            // separator. ToPoint reads this back.
            return string.Format("{0};{1}", point.X.ToString(CultureInfo.InvariantCulture), point.Y.ToString(CultureInfo.InvariantCulture));
        }

        // <summary>
        // Converts a list of points into an invariant string.
        // </summary>
        // <param name="points">The points in question.</param>
        // <returns>The resulting string.</returns>
        public static string ToInvariant(this IList<WindowsPoint> points)
        {
            // The same ';' joins points and coordinates, so the output is a flat X;Y;X;Y list, as
            // ToPoints expects.
            return string.Join(";", points.Select(p => ToInvariant(p)));
        }

        // <summary>
        // Converts a size object to a string.
        // </summary>
        // <param name="size">The size to convert.</param>
        // <returns>A string representation of the size.</returns>
        public static string ToInvariant(this WindowsSize size)
        {
            string width = string.Empty;
            string height = string.Empty;

            // NaN means an automatic size and is written as "Auto", which ToSize reads back as
            // NaN.
            width = double.IsNaN(size.Width) ? "Auto" : size.Width.ToString(CultureInfo.InvariantCulture);
            height = double.IsNaN(size.Height) ? "Auto" : size.Height.ToString(CultureInfo.InvariantCulture);

            return string.Format("{0};{1}", width, height);
        }

        // <summary>
        // Converts a double into an invariant string.
        // </summary>
        // <param name="value">The double to convert.</param>
        // <returns>The resulting string.</returns>
        public static string ToInvariant(this double value)
        {
            if (double.IsNaN(value))
            {
                return "Auto";
            }

            return value.ToString(CultureInfo.InvariantCulture);
        }

        // <summary>
        // Converts an int into an invariant string.
        // </summary>
        // <param name="value">The int to convert.</param>
        // <returns>The resulting string.</returns>
        public static string ToInvariant(this int value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        // <summary>
        // Converts a collection into an invariant string.
        // </summary>
        // <param name="collection">The collection object to convert.</param>
        // <returns>The resulting string.</returns>
        public static string ToInvariant(this System.Windows.Media.DoubleCollection collection)
        {
            string serializedStrokeDashArray = string.Empty;
            collection.ToList().ForEach
                (x =>
                    {
                        serializedStrokeDashArray += ToInvariant(x) + " ";
                    });

            return serializedStrokeDashArray;
        }

        // <summary>
        // Gets a point from a string.
        // </summary>
        // <param name="point">The string in question.</param>
        // <returns>The resulting point.</returns>
        public static WindowsPoint? ToPoint(this string point)
        {
            if (string.IsNullOrEmpty(point))
            {
                return null;
            }

            string[] coordinates = point.Split(';');
            // Extra fields after the first two are ignored.
            if (coordinates.Length < 2)
            {
                return null;
            }

            double x, y;
            if (double.TryParse(coordinates[0], NumberStyles.Any, CultureInfo.InvariantCulture, out x) &&
                double.TryParse(coordinates[1], NumberStyles.Any, CultureInfo.InvariantCulture, out y))
            {
                return new WindowsPoint(x, y);
            }

            return null;
        }

        // <summary>
        // Converts a string to a list of points.
        // </summary>
        // <param name="points">The string in question.</param>
        // <returns>The resulting point collection.</returns>
        public static IList<WindowsPoint> ToPoints(string points)
        {
            var result = new List<WindowsPoint>();
            if (string.IsNullOrEmpty(points))
            {
                return result;
            }

            string[] coordinates = points.Split(';');
            // An odd number of fields drops the whole string, not just the last value.
            if (coordinates.Length % 2 != 0)
            {
                return result;
            }

            double x, y;

            for (int i = 0; i < coordinates.Length / 2; i++)
            {
                if (double.TryParse(coordinates[2 * i], NumberStyles.Any, CultureInfo.InvariantCulture, out x) &&
                    double.TryParse(coordinates[(2 * i) + 1], NumberStyles.Any, CultureInfo.InvariantCulture, out y))
                {
                    // Pairs that fail to parse are skipped without notice, so the result can be
                    // shorter than the input.
                    result.Add(new WindowsPoint(x, y));
                }
            }

            return result;
        }

        // <summary>
        // Gets a size from a string.
        // </summary>
        // <param name="size">The string in question.</param>
        // <returns>The resulting size.</returns>
        public static WindowsSize? ToSize(this string size)
        {
            if (string.IsNullOrEmpty(size))
            {
                return null;
            }

            string[] sizes = size.Split(';');
            if (sizes.Length < 2)
            {
                return null;
            }

            double width, height;
            // "Auto" in any letter case maps to NaN, the opposite of ToInvariant for sizes.
            if (sizes[0].ToLower(CultureInfo.InvariantCulture) == "auto")
            {
                width = double.NaN;
            }
            else if (!double.TryParse(sizes[0], NumberStyles.Float, CultureInfo.InvariantCulture, out width))
            {
                return null;
            }

            if (sizes[1].ToLower(CultureInfo.InvariantCulture) == "auto")
            {
                height = double.NaN;
            }
            else if (!double.TryParse(sizes[1], NumberStyles.Float, CultureInfo.InvariantCulture, out height))
            {
                return null;
            }

            return new WindowsSize(width, height);
        }

        // <summary>
        // Converts a string to a StrokeDashArray.
        // </summary>
        // <param name="value">The string in question.</param>
        // <returns>The resulting StrokeDashArray.</returns>
        public static System.Windows.Media.DoubleCollection ToDoubleCollection(this string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            var values = value.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries).ToList();
            var doubles = values.Select(x => Convert.ToDouble(x, CultureInfo.InvariantCulture));

            System.Windows.Media.DoubleCollection collection = new System.Windows.Media.DoubleCollection();
            collection.AddRange(doubles);

            return collection;
        }

        // <summary>
        // Converts an angle from radians to degrees.
        // </summary>
        // <param name="radians">The double to convert.</param>
        // <returns>The converted value.</returns>
        public static double ToDegrees(this double radians)
        {
            return (radians / Math.PI) * 180;
        }

        // <summary>
        // Converts an angle from degrees to radians.
        // </summary>
        // <param name="degrees">The double to convert.</param>
        // <returns>The converted value.</returns>
        public static double ToRadians(this double degrees)
        {
            return (degrees / 180) * Math.PI;
        }

        // <summary>
        // Converts a point to a unit vector.
        // </summary>
        // <param name="point">The point in question.</param>
        // <returns>The resulting unit vector.</returns>
        public static WindowsPoint ToUnit(this WindowsPoint point)
        {
            var length = point.Length();
            // Near-zero lengths give (0, 0), unlike Normalized, which returns (0, 1).
            if (!IsEqual(length, 0))
            {
                return new WindowsPoint(point.X / length, point.Y / length);
            }

            return new WindowsPoint(0, 0);
        }

        /// <summary>
        /// Gets the length of the vector that is represented by a point.
        /// </summary>
        /// <param name="point">The point, which represents the vector.</param>
        /// <returns>The length of the vector.</returns>
        public static double Length(this WindowsPoint point)
        {
            return Math.Sqrt((point.X * point.X) + (point.Y * point.Y));
        }

        /// <summary>
        /// Returns a rectangle with origin and the size of the given one.
        /// </summary>
        /// <param name="size">The given size from which we get width and height.</param>
        /// <returns>A rectangle with the provided size.</returns>
        public static WindowsRect ToRect(this WindowsSize size)
        {
            return new WindowsRect(0, 0, size.Width, size.Height);
        }

        // <summary>
        // Converts a value from an object to an enum.
        // </summary>
        // <typeparam name="T">The type of the enum</typeparam>
        // <param name="value">The value to convert.</param>
        // <returns>The resulting enum.</returns>
        public static T ToEnum<T>(this object value)
        {
            if (value == null)
            {
                return default(T);
            }

            // Parsing ignores letter case. An unknown name throws ArgumentException.
            return (T)Enum.Parse(typeof(T), value.ToString(), true);
        }

        // <summary>
        // Combines two rectangles together.
        // </summary>
        /// <param name="rect1">The first rectangle.</param>
        /// <param name="rect2">The second rectangle.</param>
        /// <returns>The united rectangle.</returns>
        public static WindowsRect Union(WindowsRect rect1, WindowsRect rect2)
        {
            // WindowsRect::Union works weird when when passing the same rectangle to union
            WindowsRect union = rect1;
            union.Union(rect2);
            return union;
        }

        // <summary>
        // Gets the hypotenuse of a right triangle given its opposite and adjacent legs.
        // </summary>
        // <param name="x">The adjacent leg.</param>
        // <param name="y">The opposite leg.</param>
        // <returns>
        // The hypotenuse of a right triangle.
        // </returns>
        public static double Distance(double x, double y)
        {
            return Math.Sqrt((x * x) + (y * y));
        }

        // <summary>
        // Gets a unit vector in the direction of a degree angle.
        // </summary>
        // <param name="degrees">The angle in degrees.</param>
        // <returns>The unit vector.</returns>
        public static WindowsVector UnitVector(double degrees)
        {
            double angle = ToRadians(degrees);
            return new WindowsVector(Math.Cos(angle), Math.Sin(angle));
        }

        /// <summary>
        /// Computes the delta coordinates of the given points.
        /// </summary>
        /// <param name="point1">The first point.</param>
        /// <param name="point2">The point to subtract from the first.</param>
        /// <returns>The difference as a vector.</returns>
        public static WindowsVector Delta(this WindowsPoint point1, WindowsPoint point2)
        {
            return new WindowsVector(point1.X - point2.X, point1.Y - point2.Y);
        }

        public static string GetAssemblyName(this Assembly assembly)
        {
            return assembly.GetName().Name;
        }

        public static void ArcConvert(WindowsRect rect, double startAngle, double sweep, out WindowsPoint startPoint, out WindowsPoint outsidePoint, out bool largeArc, out System.Windows.Media.SweepDirection dir)
        {
            startPoint = rect.ArcPoint(startAngle);
            outsidePoint = rect.ArcPoint(startAngle + sweep);
            // A large-arc flag is needed when the sweep is over 180 degrees. The sign of the sweep
            // sets the drawing direction.
            largeArc = Math.Abs(sweep) > 180.0;
            dir = sweep > 0.0 ? System.Windows.Media.SweepDirection.Clockwise : System.Windows.Media.SweepDirection.Counterclockwise;
        }

        internal static WindowsPoint RectanglePointFromPercent(WindowsPoint pointPercent, WindowsRect rc)
        {
            return new WindowsPoint(rc.Left + ((pointPercent.X / 100) * rc.Width), rc.Top + ((pointPercent.Y / 100) * rc.Height));
        }

        // suspect - the value we use for division
        // defaultValue - the value we assign if the above value is very small
        internal static double ReplaceZero(double suspect, double defaultValue)
        {
            // A value under Epsilon is replaced before it is used as a divisor.
            if (Math.Abs(suspect) < Epsilon)
            {
                return defaultValue;
            }

            return suspect;
        }

        // <summary>
        // Finds the relative coordinates of a given point in percent on its rectangle.
        // </summary>
        // <param name="pt">The point in question</param>
        // <param name="rc">The rectangle</param>
        // <returns>The point in percent.</returns>
        internal static WindowsPoint PercentagePoint(WindowsPoint pt, WindowsRect rc)
        {
            WindowsPoint result = new WindowsPoint(50, 50);

            double width = rc.Right - rc.Left;
            double height = rc.Bottom - rc.Top;

            if (Math.Abs(width) > Utils.Epsilon && Math.Abs(height) > Utils.Epsilon)
            {
                result.X = (pt.X - rc.Left) * 100 / width;
                result.Y = (pt.Y - rc.Top) * 100 / height;
            }

            return result;
        }

        internal static WindowsSize Scale(this WindowsSize size, double scale)
        {
            return new WindowsSize(size.Width * scale, size.Height * scale);
        }

        // rude approximation of F'(x, y, u), F'(y, x, u), F''(x, y, u), F''(y, x) from 
        // http://graphics.idav.ucdavis.edu/education/CAGDNotes/CAGDNotes/Approximating-Polynomial-Curve/Approximating-Polynomial-Curve.html#ERR:AT:PARAM:ITER:FAR:CURVE
        // so we can use the Newton-Raphson
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Conforms to the original algorithm.")]
        internal static void GetBezierCoefficients(ref double a0, ref double a1, ref double a2, ref double a3, ref double b0, ref double b1, ref double b2, ref double b3, ref double u, ref double s, ref double z, ref double x4, ref double y4)
        {
            // Horner's form of the cubic in u. xx and yy are the offsets from the target point
            // (x4, y4).
            double x = a0 + (u * (a1 + (u * (a2 + (u * a3)))));
            double xx = x - x4;
            double y = b0 + (u * (b1 + (u * (b2 + (u * b3)))));
            double yy = y - y4;
            double yydev = b1 + (u * ((2 * b2) + (3 * u * b3)));
            double xdev = a1 + (u * ((2 * a2) + (3 * u * a3)));
            // s is the squared distance to the target and z is half its derivative with respect to
            // u, as used in a Newton-Raphson step.
            s = (xx * xx) + (yy * yy);
            z = (xdev * xx) + (yydev * yy);
        }

        private static void Sort(ref double a, ref double b)
        {
            // Equal or already ordered values are left alone.
            if (b >= a)
            {
                return;
            }

            double swapper = a;
            a = b;
            b = swapper;
        }

        private static bool AreDistanceOrdered(WindowsPoint p, WindowsPoint p1, WindowsPoint p2)
        {
            return (DistanceSquared(p, p1) < DistanceSquared(p, p2));
        }

        private static bool BetweenOrEqualSorted(double n, double boundary1, double boundary2)
        {
            return (boundary1 <= n) && (n <= boundary2);
        }
    }
}
