/*
 * Holds a position with three scores, open and wall flags and a priority, and orders nodes by F
 * ascending through Compare.
 */
using System.Collections.Generic;
using System.Windows;

namespace Telerik.Windows.Diagrams.Core
{
    public sealed class PathNode : IComparer<PathNode>, IPriorityObject
    {
        /// <summary>
        /// One shared instance at the origin, whose properties remain settable by any caller.
        /// </summary>
        public static readonly PathNode Empty = new PathNode(new Point(0, 0));

        public PathNode()
        {
        }

        public PathNode(Point point)
        {
            this.Position = point;
        }

        public double G { get; set; }

        public double H { get; set; }

        public double F { get; set; }

        public bool IsOpen { get; set; }

        public bool IsWall { get; set; }

        public int Priority { get; set; }

        public Point Position { get; set; }

        /// <summary>
        /// Compares only the two arguments, not this; equal F values, or any comparison involving
        /// NaN, return 0.
        /// </summary>
        public int Compare(PathNode x, PathNode y)
        {
            if (x.F < y.F)
            {
                return -1;
            }

            if (x.F > y.F)
            {
                return 1;
            }

            return 0;
        }
    }
}
