/*
 * Groups items into cells keyed by an integer grid position. DiagramSegment<T> stores a position
 * and a HashSet of distinct items, and its add and remove methods report whether the set changed.
 * DiagramSegmentPosition is the integer X/Y pair used as that position, with value equality on
 * both coordinates. DiagramShapeSegment fixes the item type to IShape.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;

namespace Telerik.Windows.Diagrams.Core
{
    public class DiagramSegment<T>
    {
        private readonly HashSet<T> hashSet = new HashSet<T>();

        public DiagramSegment(DiagramSegmentPosition position)
        {
            this.Position = position;
        }

        public IEnumerable<T> Items
        {
            get { return this.hashSet; }
        }

        public int Count
        {
            get { return this.hashSet.Count; }
        }

        public DiagramSegmentPosition Position { get; private set; }

        /// <summary>
        /// Returns false and leaves the set unchanged when the item is already present.
        /// </summary>
        public bool AddItem(T item)
        {
            return !this.hashSet.Contains(item) && this.hashSet.Add(item);
        }

        /// <summary>
        /// Returns false when the item is absent.
        /// </summary>
        public bool RemoveItem(T item)
        {
            return this.hashSet.Contains(item) && this.hashSet.Remove(item);
        }
    }

    public struct DiagramSegmentPosition
    {
        private int x;
        private int y;

        public DiagramSegmentPosition(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        /// <summary>
        /// The casts truncate toward zero, so (2.9, -0.7) becomes (2, 0).
        /// </summary>
        public DiagramSegmentPosition(double x, double y)
        {
            this.x = (int)x;
            this.y = (int)y;
        }

        public int X
        {
            get
            {
                return this.x;
            }
            set
            {
                this.x = value;
            }
        }

        public int Y
        {
            get
            {
                return this.y;
            }
            set
            {
                this.y = value;
            }
        }

        #region Object Overrides

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Only another boxed DiagramSegmentPosition with the same X and Y is equal; any other
        /// type, including null, gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is DiagramSegmentPosition))
            {
                return false;
            }

            var positionObj = (DiagramSegmentPosition)obj;

            return this.x == positionObj.x && this.y == positionObj.y;
        }

        /// <summary>
        /// Formats through System.Windows.Point, so the text reads like a point's.
        /// </summary>
        public override string ToString()
        {
            return new Point(this.X, this.Y).ToString();
        }

        #endregion
    }

    /// <summary>
    /// Raw information about the objects throughout the canvas
    /// </summary>
    [DebuggerDisplay("{Position}, [{Count}]")]
    public class DiagramShapeSegment : DiagramSegment<IShape>
    {
        public DiagramShapeSegment(DiagramSegmentPosition position)
            : base(position)
        {
        }
    }
}
