/*
 * Maps connector names to fixed offset points: the static constructor builds the table once,
 * IsKnown checks whether a name is present, and GetKnownOffset returns the point stored for it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Telerik.Windows.Diagrams.Core
{
    public static class CustomConnectorPosition
    {
        public const string TreeLeftBottom = "TreeLeftBottom";
        static Dictionary<string, Point> knownConnectors;

        static CustomConnectorPosition()
        {
            knownConnectors = new Dictionary<string, Point> { 
                { TreeLeftBottom, new Point(0.15, 1.0) }
            };
        }

        public static Point GetKnownOffset(string name)
        {
            // First throws when no key matches, so callers should check IsKnown before this call.
            return knownConnectors.First(c => c.Key == name).Value;
        }

        public static bool IsKnown(string name)
        {
            return knownConnectors.Count(c => c.Key == name) > 0;
        }
    }
}
