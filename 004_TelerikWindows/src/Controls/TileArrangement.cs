using System.Windows;
using System.Linq;
using System.Collections.Generic;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Assigns tiles to a grid of single-sized slots, filling each group two columns at a time, top
    /// to bottom, and records each group's column span.
    /// </summary>
    internal class TileArrangement
    {
        /// <summary>
        /// Slot keys are Points holding (row, column), with X as row and Y as column, not screen
        /// coordinates.
        /// </summary>
        private readonly Dictionary<Point, Tile> takenSlots = new Dictionary<Point, Tile>();
        /// <summary>
        /// Slots skipped because a double or quadruple tile could not start there, mapped to that
        /// tile's display index.
        /// </summary>
        private readonly Dictionary<Point, int?> emptyPlaceholders = new Dictionary<Point, int?>();
        private readonly Dictionary<object, Rect> groupRectangles = new Dictionary<object, Rect>();
        private IOrderedEnumerable<IGrouping<object, Tile>> groups;

        public TileArrangement(Size availableSize, IEnumerable<Tile> tiles, double tilePlaceHolderSize, IOrderedEnumerable<IGrouping<object, Tile>> groups)
        {
            this.groups = groups;
            this.DistributeTiles(availableSize, tiles, tilePlaceHolderSize, false);
        }

        internal Rect GetPlacementRectangle(object group)
        {
            if (this.groupRectangles.ContainsKey(group))
            {
                return this.groupRectangles[group];
            }

            return Rect.Empty;
        }

        internal void DistributeTiles(Size availableSize, IEnumerable<Tile> tiles, double tilePlaceHolderSize, bool isReordering)
        {
            this.takenSlots.Clear();
            this.emptyPlaceholders.Clear();

            // The row count must be set before placement, because the zig-zag walk wraps on the
            // last row.
            this.RowCount = GetRowCount(availableSize, tilePlaceHolderSize, tiles.Count(), tiles);

            // initializes the starting row and column
            int row = 0;
            int column = 0;

            // During a reorder the group rectangles of the last full layout are kept, so drop
            // targets do not shift under the drag.
            if (!isReordering)
            {
                this.groupRectangles.Clear();
            }

            // walks in a zig-zag way in order to distribute the tiles properly
            foreach (IGrouping<object, Tile> group in this.groups)
            {                
                int groupStartColumn = 0;
                int groupEndColumn = 0;
                foreach (Tile tile in group)
                {
                    this.SetNextRowAndColumn(ref row, ref column, tile, groupStartColumn);

                    // The group's start column is the slot where its first tile landed, which is
                    // what the zig-zag parity is measured from.
                    if (tile == group.First())
                    {
                        groupStartColumn = column;
                    }

                    if (isReordering)
                    {
                        this.PrepareTileForAnimation(row, column, tile);
                    }
                    else
                    {
                        this.PlaceTile(row, column, tile);

                        // Wide tiles take two columns, so the group's right edge is one past their
                        // column.
                        if (tile.TileType == TileType.Single)
                        {
                            groupEndColumn = System.Math.Max(column, groupEndColumn);
                        }
                        else
                        {
                            groupEndColumn = System.Math.Max(column + 1, groupEndColumn);
                        }
                    }                    
                }

                // Groups with a null key get no rectangle, and a key already present keeps its
                // first rectangle.
                if (group.Key != null && !this.groupRectangles.ContainsKey(group.Key) && groupStartColumn <= groupEndColumn)
                {
                    // The rectangle is in slot units and spans all rows; a group over columns 2 to
                    // 5 gives Rect(2, 0, 4, RowCount).
                    this.groupRectangles.Add(group.Key, new Rect(groupStartColumn, 0, 1 + groupEndColumn - groupStartColumn, this.RowCount));
                }
            }
        }

        private void SetNextRowAndColumn(ref int row, ref int column, Tile tile, int startColumn)
        {
            // while the slot is taken OR the tile type does not match the proper column, try the next slot
            while (this.SlotIsTaken(new Point(row, column)) || !this.PlacementIsValid(row, column, tile))
            {
                this.IncrementToNextSlot(ref row, ref column, startColumn);
            }
        }

        private void IncrementToNextSlot(ref int row, ref int column, int startColumn)
        {
            // Columns pair up from the group start: step right within the pair, then back left on
            // the next row, or to the next pair after the last row.
            if ((column - startColumn) % 2 == 0)
            {
                column++;                
            }
            else
            {
                // With two rows the walk goes (0,0), (0,1), (1,0), (1,1), (0,2) and so on.
                if (row < this.RowCount - 1)
                {
                    column--;
                    row++;                    
                }
                else
                {
                    row = 0;
                    column++;
                }
            }
        }

        /// <summary>
        /// Sets the proper values for the Tile's Row and Column properties
        /// </summary>
        /// <param name="row">the row in which the tile is placed.</param>
        /// <param name="column">the column in which the tile is placed.</param>
        /// <param name="tile">the item of type Tile.</param>
        private void PlaceTile(int row, int column, Tile tile)
        {
            if (tile != null)
            {
                tile.Row = row;
                tile.Column = column;

                this.MarkTakenPlaceHolders(row, column, tile);
            }
        }

        private void PrepareTileForAnimation(int row, int column, Tile tile)
        {
            if (tile != null)
            {
                tile.NewRow = row;
                tile.NewColumn = column;

                this.MarkTakenPlaceHolders(row, column, tile);
            }
        }

        /// <summary>
        /// Verifies whether the tile's type is compatible with the placement the tile has taken.
        /// </summary>
        /// <param name="row">The current row.</param>
        /// <param name="column">The current column.</param>
        /// <param name="tile">The item of type Tile.</param>
        /// <returns>True, if the item placement is valid taking into consideration its type. False, otherwise.</returns>
        private bool PlacementIsValid(int row, int column, Tile tile)
        {
            Point point = new Point(row, column);

            // check if a single higher or quad high tile is in the middle of the group
            if ((column % 2) != 0)
            {
                if (tile.TileType == TileType.Double || tile.TileType == TileType.Quadruple)
                {
                    if (!this.SlotIsEmpty(point))
                    {
                        // Add throws if the same slot is rejected twice in one layout.
                        this.emptyPlaceholders.Add(point, tile.DisplayIndex);
                        return false;
                    }
                }
            }

            // check if a quadruple tile does not fit in the available space of the last row
            if (row == (this.RowCount - 1) && tile.TileType == TileType.Quadruple)
            {
                if (!this.SlotIsEmpty(point))
                {
                    this.emptyPlaceholders.Add(point, tile.DisplayIndex);
                    return false;
                }
            }

            // The first tile of a group must start on row 0, so a group always begins at the top
            // of a column pair.
            if (row > 0 && this.TileStartsNewGroup(tile))
            {
                return false;
            }

            return true;
        }

        private bool TileStartsNewGroup(Tile tile)
        {
            // This scans every group for each check, so layout cost grows with the group count.
            if (this.groups.Where(g => g.First() == tile).Count() > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sets the proper values for the captions of the takenSlots Dictionary and the TileArrangement's
        /// LastColumnIndex property in accordance with the parameters the method has obtained.
        /// </summary>
        /// <param name="row">The row in which the tile is placed.</param>
        /// <param name="column">The column in which the tile is placed.</param>
        /// <param name="tile">The item of type Tile.</param>
        private void MarkTakenPlaceHolders(int row, int column, Tile tile)
        {
            Point point = new Point(row, column);
            // An already taken slot is left to its first owner; a later tile never overwrites it.
            if (!this.SlotIsTaken(point))
            {
                this.takenSlots.Add(point, tile);

                // set the last column index
                this.LastColumnIndex = column + 1;
            }

            Point nextColumnPoint = new Point(row, column + 1);
            if (tile.TileType == TileType.Double || tile.TileType == TileType.Quadruple)
            {
                if (!this.SlotIsTaken(nextColumnPoint))
                {
                    this.takenSlots.Add(nextColumnPoint, tile);

                    // set the last column index
                    this.LastColumnIndex = column + 2;
                }
            }

            Point nextRowPoint = new Point(row + 1, column);
            Point nextDiagonalPoint = new Point(row + 1, column + 1);
            // The lower two slots of a quadruple are claimed only when both are free.
            if (tile.TileType == TileType.Quadruple && !this.SlotIsTaken(nextRowPoint) && !SlotIsTaken(nextDiagonalPoint))
            {
                this.takenSlots.Add(nextRowPoint, tile);
                this.takenSlots.Add(nextDiagonalPoint, tile);
            }
        }

        /// <summary>
        /// Checks whether a concrete point in the Grid is taken or not (whether or not there has been a
        /// placed element in this position already).
        /// </summary>
        /// <param name="point">The point to be verified whether it exists in the takenSlots Collection</param>
        /// <returns>True, if a concrete point is in the Grid. False, otherwise.</returns>
        private bool SlotIsTaken(Point point)
        {
            return this.takenSlots.ContainsKey(point);
        }

        /// <summary>
        /// Checks if a concrete point in the grid is empty (if it exists in the emptyPlaceholders
        /// dictionary).
        /// </summary>
        /// <param name="point">The point to be verified whether it exists in the emptyPlaceholders dictionary.</param>
        /// <returns>True, if the specified point exists in the emptyPlaceholders dictionary. False, otherwise.</returns>
        private bool SlotIsEmpty(Point point)
        {
            return this.emptyPlaceholders.ContainsKey(point);
        }

        private static int GetRowCount(Size availableSize, double tilePlaceHolderSize, int tileCount, IEnumerable<Tile> tiles)
        {
            // With unbounded height every tile could get its own row, so the row count equals the
            // tile count.
            if (double.IsPositiveInfinity(availableSize.Height))
            {
                return tileCount;
            }

            bool containsQuadruple = tiles.Any(t => t.TileType == TileType.Quadruple);

            int rows = (int)(availableSize.Height / tilePlaceHolderSize);

            // Quadruple tiles need two rows, so two is the floor whenever one is present, even if
            // less height fits.
            if (containsQuadruple && rows <= 2)
            {
                return 2;
            }

            // Rows never exceed the tile count; 3 tiles in room for 5 rows give 3 rows.
            return System.Math.Min(tileCount, rows);
        }

        public int LastColumnIndex { get; set; }

        public int RowCount { get; private set; }

        internal void Refresh(Size availableSize, IEnumerable<Tile> tiles, double tilePlaceHolderSize, IOrderedEnumerable<IGrouping<object, Tile>> groupings)
        {
            this.groups = groupings;
            this.DistributeTiles(availableSize, tiles, tilePlaceHolderSize, false);
        }

        /// <summary>
        /// Returns null for a slot neither taken nor skipped.
        /// </summary>
        internal int? DisplayIndexFromPosition(int row, int column)
        {
            Point point = new Point(row, column);
            if (this.SlotIsTaken(point))
            {
                Tile tile = this.takenSlots[point];
                return tile.DisplayIndex;
            }

            if (this.SlotIsEmpty(point))
            {
                return this.emptyPlaceholders[point];
            }

            return null;
        }

        /// <summary>
        /// Walks the groups left to right, adding each width in pixels plus spacing, and returns
        /// the first group whose right edge lies past the point; past the last group it falls back
        /// to 0.
        /// </summary>
        internal int GetTargetGroupIndex(Point coordinates, double groupSpacing, double placeHolderSize, double horizontalOffset)
        {
            double currentRightLimit = 0.0;

            List<KeyValuePair<object, Rect>> groups = this.groupRectangles.ToList();
            for (int i = 0; i < groups.Count; i++)
            {
                // A group 4 slots wide with 100 pixel slots and 20 spacing moves the limit by 420.
                currentRightLimit += groups[i].Value.Width * placeHolderSize + groupSpacing;
                if (coordinates.X + horizontalOffset < currentRightLimit)
                {
                    return i;
                }
            }

            return 0;
        }
    }
}
