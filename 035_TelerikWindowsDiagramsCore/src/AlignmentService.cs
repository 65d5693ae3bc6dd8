/*
 * Computes new top-left positions that line up a set of rectangles along one edge or center line
 * of their shared bounding box. AlignBounds builds that box once, and Align places each rectangle
 * against it while keeping its other coordinate unchanged.
 */
namespace Telerik.Windows.Diagrams.Core
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;

    /// <summary>
    /// Provides methods for aligning <see cref="IShape"/> instances.
    /// </summary>
    public static class AlignmentService
    {
        /// <summary>
        /// Returns one point per input rectangle, in input order; the Select runs lazily on each
        /// enumeration. An empty sequence throws at the first Min call.
        /// </summary>
        internal static IEnumerable<Point> AlignBounds(IEnumerable<Rect> listOfBounds, Alignment alignment)
        {
            Rect alignmentBounds;
            double left = listOfBounds.Min(bounds => bounds.Left);
            double right = listOfBounds.Max(bounds => bounds.Right);
            double top = listOfBounds.Min(bounds => bounds.Top);
            double bottom = listOfBounds.Max(bounds => bounds.Bottom);

            alignmentBounds = new Rect(left, top, right - left, bottom - top);

            return listOfBounds.Select(bounds => Align(bounds, alignment, alignmentBounds));
        }

        private static Point Align(Rect rectangle, Alignment alignment, Rect alignmentBounds)
        {
            switch (alignment)
            {
                case Alignment.Left: // left
                    return new Point(alignmentBounds.Left, rectangle.Y);
                case Alignment.Center: // center
                    // Example: a box spanning X 0 to 100 and a rectangle 20 wide give X = 50 - 10
                    // = 40.
                    return new Point(alignmentBounds.CenterX() - rectangle.Width / 2d, rectangle.Y);
                case Alignment.Right: // right
                    return new Point(alignmentBounds.Right - rectangle.Width, rectangle.Y);
                case Alignment.Top: // top
                    return new Point(rectangle.X, alignmentBounds.Top);
                case Alignment.Middle: // middle
                    return new Point(rectangle.X, alignmentBounds.CenterY() - rectangle.Height / 2d);
                case Alignment.Bottom: // bottom
                    // Subtracting the height puts the rectangle's bottom edge on the box's bottom
                    // edge.
                    return new Point(rectangle.X, alignmentBounds.Bottom - rectangle.Height);
                default:
                    return new Point();
            }
        }
    }
}
