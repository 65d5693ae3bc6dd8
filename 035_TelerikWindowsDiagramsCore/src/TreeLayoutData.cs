/*
 * Holds the tree layout values for each node (direction, location, children layout, sizes, angles
 * and level) as plain settable properties with no checks; TreeLayout uses it as its node data
 * type.
 */
using System.Windows;

namespace Telerik.Windows.Diagrams.Core
{
    /// <summary>
    /// A tree layout data.
    /// </summary>
    public sealed class TreeLayoutData
    {
        public TreeDirection TreeDirection { get; set; }

        public Point Location { get; set; }

        public ChildrenLayout ChildrenLayout { get; set; }

        public Size Size { get; set; }

        public Size NodeSize { get; set; }

        public double SectorAngle { get; set; }
        
        public double AngleToParent { get; set; }

        public double Angle { get; set; }

        public int Level { get; set; }
    }
}
