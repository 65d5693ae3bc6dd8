using System;
using System.Collections.Generic;
using System.Windows;
using System.Linq;
using System.Windows.Controls;
namespace Telerik.Windows.Diagrams.Core
{
    public static class ShapeUtilities
    {
        /// <summary>
        /// Find the nearest connector to the specified shape, based on given point position.
        /// </summary>
        /// <param name="shape">The shape.</param>
        /// <param name="point">The point.</param>
        /// <returns></returns>
        public static IConnector GetNearestConnector(IShape shape, Point point)
        {
            if (shape != null)
            {
                // Passing int.MaxValue as delta means any connector on the shape qualifies,
                // whatever its distance.
                return GetNearestConnector(new IShape[] { shape }, point, int.MaxValue);
            }

            return null;
        }

        /// <summary>
        /// Find the nearest connector to the specified shapes, based on given point position and delta
        /// </summary>
        /// <param name="shapes">The shapes.</param>
        /// <param name="point">The point.</param>
        /// <param name="delta">The delta.</param>
        /// <returns></returns>
        public static IConnector GetNearestConnector(IEnumerable<IShape> shapes, Point point, double delta)
        {
            IConnector resultToReturn = null;

            double minimalDistance = Double.MaxValue;

            // Connectors named "Auto" are never returned. Empty shapes or no connectors yields
            // null.
            foreach (IConnector connector in shapes.SelectMany(shape => shape.Connectors.Where(c => c.Name != "Auto")))
            {
                double distance = connector.AbsolutePosition.Distance(point);
                // The comparisons are strict, so a connector exactly delta away is rejected, and
                // on a tie the first connector found wins.
                if (distance < minimalDistance && distance < delta)
                {
                    minimalDistance = distance;
                    resultToReturn = connector;
                }
            }
            return resultToReturn;
        }

        public static Point GetConnectorPoint(string connectorName, IShape shape) {
            IConnector c = shape.Connectors.FirstOrDefault(conn => conn.Name == connectorName);

            if (c == null) {
                // An unknown connector name returns (0,0), the same as a real connector at the
                // origin; callers cannot tell the two apart.
                return new Point();
            }

            return c.AbsolutePosition;
        }


    }
}
