using System;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Defines the properties of a <see cref="T:Telerik.Windows.Controls.Tile" /> group
    /// </summary>
    public class TileGroup : IComparable
    {
        /// <summary>
        /// Gets or sets the <see cref="Tile" /> group display index
        /// </summary>
        public int DisplayIndex { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="Tile" /> group header
        /// </summary>
        public object Header { get; set; }

        /// <summary>
        /// Orders groups by DisplayIndex. Null or non-group arguments sort as greater, so this
        /// instance comes first.
        /// </summary>
        public int CompareTo(object obj)
        {
            var group = obj as TileGroup;
            if (group == null || this.DisplayIndex < group.DisplayIndex)
            {
                return -1;
            }

            if (this.DisplayIndex == group.DisplayIndex)
            {
                return 0;
            }

            return 1;
        }

        public override bool Equals(object obj)
        {
            TileGroup other = obj as TileGroup;
            if (other == null)
            {
                return false;
            }

            // Headers are compared by reference, so two groups with equal but distinct header
            // objects are not equal.
            return other.Header == this.Header && other.DisplayIndex == this.DisplayIndex;
        }

        public override int GetHashCode()
        {
            // The hash uses the header's string form. Groups that are equal share a hash, and
            // unequal groups may collide.
            return string.Format("{0}_{1}", this.DisplayIndex, this.Header).GetHashCode();
        }

        public static bool operator !=(TileGroup left, TileGroup right)
        {
            return !(left == right);
        }

        public static bool operator ==(TileGroup left, TileGroup right)
        {
            if (object.ReferenceEquals(left, right))
            {
                return true;
            }

            if ((object)left == null || (object)right == null)
            {
                return false;
            }

            return left.DisplayIndex == right.DisplayIndex && left.Header == right.Header;
        }

        /// <summary>
        /// Neither comparison operator checks for null, so a null operand throws.
        /// </summary>
        public static bool operator >(TileGroup left, TileGroup right)
        {
            return left.DisplayIndex > right.DisplayIndex;
        }

        public static bool operator <(TileGroup left, TileGroup right)
        {
            return left.DisplayIndex < right.DisplayIndex;
        }

        /// <summary>
        /// Returns a <see cref="T:System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            if (this.Header != null)
            {
                return this.Header.ToString();
            }
            else
            {
                return base.ToString();
            }
        }
    }
}
