/*
 * Keeps an obsolete public entry point for geometry creation. Each method forwards its arguments
 * unchanged to the GeometryExtensions method of the same name and returns that result, adding no
 * checks or logic of its own, so any behavior change belongs in GeometryExtensions rather than
 * here.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Telerik.Windows.Diagrams.Core;

namespace Telerik.Windows.Controls.Diagrams.Utilities
{
    /// <summary>
    /// Factory class for geometry.
    /// </summary>
    [System.Obsolete("Please use GeometryExtensions class and its methods.")]
    public static class GeometryFactory
    {
        /// <summary>
        /// Method for creating the <see cref="System.Windows.Media.Geometry"/> of <see cref="Telerik.Windows.Diagrams.Core.IConnection"/>.
        /// </summary>
        /// <param name="connection">The <see cref="Telerik.Windows.Diagrams.Core.IConnection"/>.</param>
        /// <param name="connectionBridge">The bridge of the connection.</param>
        /// <returns>Returns a <see cref="System.Windows.Media.Geometry"/>.</returns>
        [System.Obsolete("Please use GeometryExtensions.CreateConnectionGeometry() method instead.")]
        public static Geometry CreateConnectionGeometry(IConnection connection, BridgeType connectionBridge)
        {
            // The third argument is fixed at false, so callers of this wrapper cannot choose it;
            // the other two arguments pass through unchanged.
            return GeometryExtensions.CreateConnectionGeometry(connection, connectionBridge, false);
        }

        /// <summary>
        /// Method for creating a <see cref="System.Windows.Media.Geometry"/> by given <see cref="Utilities.PolylineSpecification"/>.
        /// </summary>
        /// <param name="specs">The <see cref="Utilities.PolylineSpecification"/>.</param>
        /// <returns>The created <see cref="System.Windows.Media.Geometry"/>.</returns>
        [System.Obsolete("Please use GeometryExtensions.CreateLineGeometry() method instead.")]
        public static Geometry CreateLineGeometry(PolylineSpecification specs)
        {
            // Forwards the specification as is, so null handling and the resulting geometry type
            // are decided by GeometryExtensions.
            return GeometryExtensions.CreateLineGeometry(specs);
        }

        /// <summary>
        /// Method for creating <see cref="System.Windows.Media.PathGeometry"/> by given <see cref="Utilities.PolylineSpecification"/>.
        /// </summary>
        /// <param name="specs">The <see cref="Utilities.PolylineSpecification"/>.</param>
        /// <returns>The created <see cref="System.Windows.Media.PathGeometry"/>.</returns>
        [System.Obsolete("Please use GeometryExtensions.CreatePolylineLineFigure() method instead.")]
        public static PathGeometry CreatePolylineLineFigure(PolylineSpecification specs)
        {
            // Returns the PathGeometry built by GeometryExtensions for the same specification,
            // without wrapping or copying it.
            return GeometryExtensions.CreatePolylineLineFigure(specs);
        }

        [System.Obsolete("Please use GeometryExtensions.CreateEllipse() method instead.")]
        public static Geometry CreateEllipse(Point center, double radiusX, double radiusY)
        {
            // Center and both radii are passed as given, with no validation of negative or zero
            // radii at this level.
            return GeometryExtensions.CreateEllipse(center, radiusX, radiusY);
        }

        [System.Obsolete("Please use GeometryExtensions.CreatePathGeometry() method instead.")]
        public static Geometry CreatePathGeometry(Point startPoint, IList<PathSegment> pathSegments)
        {
            // The segment list is handed over as is, so whatever GeometryExtensions does with it
            // applies to the caller's list.
            return GeometryExtensions.CreatePathGeometry(startPoint, pathSegments);
        }

        [System.Obsolete("Please use GeometryExtensions.CreateBezier() method instead.")]
        public static Geometry CreateBezier(
            Point startPoint,
            Point endPoint,
            Point startBezierPoint,
            Point endBezierPoint,
            double tension = 1)
        {
            // The default tension of 1 is applied here when the caller omits it, before
            // forwarding.
            return GeometryExtensions.CreateBezier(startPoint, endPoint, startBezierPoint, endBezierPoint, tension);
        }

        [System.Obsolete("Please use GeometryExtensions.FindIntersection() method instead.")]
        public static Point FindIntersection(Point sourcePoint, Point targetPoint, Geometry geometry, double edgeThick, bool isArrow)
        {
            // All five arguments, including the arrow flag, are passed in the same order to
            // GeometryExtensions.
            return GeometryExtensions.FindIntersection(sourcePoint, targetPoint, geometry, edgeThick, isArrow);
        }

        [System.Obsolete("Please use GeometryExtensions.CreateRoundedPolyline() method instead.")]
        public static void CreateRoundedPolyline(PathFigure figure, IList<Point> points, bool addLastLine)
        {
            // Has no return value; any result comes from GeometryExtensions changing the figure
            // that the caller passes in.
            GeometryExtensions.CreateRoundedPolyline(figure, points, addLastLine);
        }

        [System.Obsolete("Please use GeometryExtensions.CreateLineGeometry() method instead.")]
        public static Geometry CreateLineGeometry(Point startPoint, Point endPoint, bool roundedCorners = false, params Point[] points)
        {
            // The roundedCorners default of false and the params array of intermediate points are
            // forwarded in the same order.
            return GeometryExtensions.CreateLineGeometry(startPoint, endPoint, roundedCorners, points);
        }
    }
}
