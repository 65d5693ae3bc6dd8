using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

using Telerik.Windows.DragDrop;

using DragDropEffects = System.Windows.DragDropEffects;
using DragEventArgs = Telerik.Windows.DragDrop.DragEventArgs;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Instances of the <see cref="Telerik.Windows.Controls.TileListPanel"/> class provide the functionality and apperarance of a <see cref="Telerik.Windows.Controls.RadTileList"/> instance.
    /// </summary>

    public class TileListPanel : VirtualizingPanel, IScrollInfo, IScrollingServiceCore, IScrollingInfo
    {
        private int oldTargetRow;
        private int oldTargetColumn;
        private object dropTargetGroup;
        private ItemsControl owner;
        private TileArrangement tileArrangement;
        private int lastDisplayIndex;
        private Dictionary<Tile, object> dataItems;
        private double verticalCorrection;
        private readonly double autoScrollAreaPadding = 200;
        private readonly double autoScrollStep = 24;
        private readonly TimeSpan autoScrollTimerInterval = TimeSpan.FromSeconds(0.05);
        private IOrderedEnumerable<IGrouping<object, Tile>> groups;
        private readonly Duration reorderAnimationDuration = new Duration(TimeSpan.FromSeconds(0.2));
        private readonly double groupSpacing = 50;
        private readonly object defaultGroup = new TileGroup();
        private HashSet<object> realizedItems = new HashSet<object>();
        private HashSet<object> realizedGroups = new HashSet<object>();
        private Dictionary<object, ContentControl> realizedGroupVisuals = new Dictionary<object, ContentControl>();
        private Size lastAvailableSize = new Size();
        private Size viewport = new Size();
        private bool canHorizontallyScroll;
        private bool canVerticallyScroll;
        private double horizontalOffset;
        private ScrollViewer scrollOwner;

        /// <summary>
        /// Initializes a new instance of the <see cref="Telerik.Windows.Controls.TileListPanel"/> class.
        /// </summary>

        public TileListPanel()
        {
            this.CanHorizontallyScroll = true;
            this.CanVerticallyScroll = false;

            this.InitializeDragAndDropReordering();
            this.EnsureBackgroundIsHitTestable();
            this.InitializeAutoScrollBehavior();
        }

        private void InitializeAutoScrollBehavior()
        {
            ScrollingSettingsBehavior.SetIsEnabled(this, true);
            ScrollingSettingsBehavior.SetScrollAreaPadding(this, new Thickness(this.autoScrollAreaPadding));
            ScrollingSettingsBehavior.SetScrollStep(this, this.autoScrollStep);
            ScrollingSettingsBehavior.SetScrollStepTime(this, this.autoScrollTimerInterval);
        }

        private void EnsureBackgroundIsHitTestable()
        {
            // A null background cannot be hit tested, so drag events over empty space would not
            // reach the panel. A transparent brush makes that space hit testable.
            if (this.Background == null)
            {
                this.Background = new SolidColorBrush(Colors.Transparent);
            }
        }

        private void InitializeDragAndDropReordering()
        {
            this.AllowDrop = true;
            DragDropManager.AddDragInitializeHandler(this, this.OnDragInitialize);
            DragDropManager.AddDragOverHandler(this, this.OnDragOver);
            DragDropManager.AddDropHandler(this, this.OnTileDrop);
            DragDropManager.AddDragDropCompletedHandler(this, this.OnDragCompleted);
            DragDropManager.AddDragLeaveHandler(this, this.OnDragLeave);
            DragDropManager.AddDragEnterHandler(this, this.OnDragEnter);
        }

        /// <summary>
        /// Gets or sets the tile that is currently dragged.
        /// </summary>

        internal Tile DraggedTile { get; set; }

        internal void OnDragInitialize(object sender, DragInitializeEventArgs args)
        {
            if (this.IsReorderDisabled())
            {
                return;
            }

            this.DraggedTile = args.OriginalSource as Tile;

            if (this.DraggedTile == null)
            {
                return;
            }

            // The snapshot has to be taken before StartDragForATile sets the tile's opacity to 0,
            // or the image would be blank.
            ImageBrush tileImage = this.StartDragForATile();

            args.AllowedEffects = DragDropEffects.Move;

            args.DragVisual = new Grid()
            {
                Opacity = 0.6,
                Background = tileImage,
                Height = DraggedTile.ActualHeight,
                Width = DraggedTile.ActualWidth
            };
        }

        internal ImageBrush StartDragForATile()
        {
            Image backgroundImage = FrameworkElementToImageConverter.ToImage(this.DraggedTile);
            ImageBrush backgroundImageBrush = new ImageBrush();
            backgroundImageBrush.ImageSource = backgroundImage.Source;

            this.DraggedTile.Opacity = 0;

            // The starting cell is stored so the first DragOver over the same cell does not start
            // a reorder.
            this.oldTargetRow = this.DraggedTile.Row;
            this.oldTargetColumn = this.DraggedTile.Column;

            return backgroundImageBrush;
        }

        internal void OnDragOver(object sender, DragEventArgs args)
        {
            if (this.IsReorderDisabled() || this.DraggedTile == null)
            {
                return;
            }

            Point mousePosition = args.GetPosition(this);
            int targetGroupIndex = this.tileArrangement.GetTargetGroupIndex(mousePosition, this.groupSpacing, this.PlaceHolderSide, this.HorizontalOffset);

            if (this.realizedGroups.Count > 0)
            {
                // The group index from the arrangement is used as a position in the realized groups
                // sorted by key, the on-screen order. The index must be within their count.
                this.dropTargetGroup = this.realizedGroups.OrderBy(g => g).ToList()[targetGroupIndex];
            }

            // Column under the pointer: remove the spacing of the groups to its left, add the
            // scroll offset, then divide by the cell side. With side 160, spacing 50, group index
            // 1, offset 0 and X 420, (420 - 50) / 160 gives column 2.
            int targetColumn = (int)((mousePosition.X - targetGroupIndex * this.groupSpacing + this.HorizontalOffset) / this.PlaceHolderSide);
            // verticalCorrection is the top margin that ArrangeTiles uses to centre the rows
            // vertically, so it is removed before dividing.
            int targetRow = (int)((mousePosition.Y - this.verticalCorrection) / this.PlaceHolderSide);

            // Reorder is done only when the target cell or group changes, so DragOver events
            // inside the same cell do not start the animations again.
            if (targetColumn != this.oldTargetColumn || targetRow != this.oldTargetRow || this.dropTargetGroup != this.DraggedTile.Group)
            {
                this.oldTargetRow = targetRow;
                this.oldTargetColumn = targetColumn;

                this.AnimateReorder(targetRow, targetColumn, this.dropTargetGroup);
            }
        }

        private void AnimateReorder(int targetRow, int targetColumn, object targetGroupKey)
        {
            // Nothing moves for a tile without a group. In InGroup mode nothing moves when the
            // pointer is over another group either.
            if (this.DraggedTile.Group == null
                || (!this.DraggedTile.Group.Equals(targetGroupKey) && ((RadTileList)this.Owner).TileReorderMode == TileReorderMode.InGroup))
            {
                return;
            }

            int? targetDisplayIndex = this.tileArrangement.DisplayIndexFromPosition(targetRow, targetColumn);

            // First the tiles behind the dragged tile in its own group, the tile itself included,
            // move back one index. This closes the gap it leaves.
            foreach (IGrouping<object, Tile> group in this.groups)
            {
                if (object.Equals(group.Key, this.DraggedTile.Group))
                {
                    foreach (Tile tile in group.Where(t => t.DisplayIndex >= this.DraggedTile.DisplayIndex))
                    {
                        tile.DisplayIndex = tile.DisplayIndex - 1;
                    }
                }
            }

            // Then every tile at or after the target index moves forward one place, in all groups,
            // to make room at the target. The order of these two passes decides which tiles shift.
            foreach (IGrouping<object, Tile> group in this.groups)
            {
                foreach (Tile tile in group)
                {
                    // A comparison with a null targetDisplayIndex is false, so no tile moves
                    // forward when the position maps to no index.
                    if (tile.DisplayIndex >= targetDisplayIndex)
                    {
                        tile.DisplayIndex = tile.DisplayIndex + 1;
                    }
                }
            }

            // An empty target cell maps to no index, so the tile goes after the last one.
            this.DraggedTile.DisplayIndex = targetDisplayIndex ?? this.ChildrenOfType<Tile>().Max(t => t.DisplayIndex) + 1;
            this.DraggedTile.Group = this.dropTargetGroup;

            // The arrangement is computed again with animation on, so NewRow and NewColumn are set
            // before AnimateTiles compares them with Row and Column.
            this.tileArrangement.DistributeTiles(this.lastAvailableSize, this.ChildrenOfType<Tile>(), this.PlaceHolderSide, true);
            this.AnimateTiles(this.ChildrenOfType<Tile>());
        }

        internal void OnTileDrop(object sender, DragEventArgs args)
        {
            this.RestoreDraggedTile();
        }

        private bool IsReorderDisabled()
        {
            return ((RadTileList)this.Owner).TileReorderMode == TileReorderMode.None;
        }

        internal void RestoreDraggedTile()
        {
            if (this.IsReorderDisabled() || this.DraggedTile == null)
            {
                return;
            }

            // Setting groups to null makes the next measure pass build the groups again from the
            // current DisplayIndex and Group values.
            this.groups = null;

            // Outside InGroup mode the tile keeps the group it was last dragged over.
            if (((RadTileList)this.Owner).TileReorderMode != TileReorderMode.InGroup)
            {
                this.DraggedTile.Group = this.dropTargetGroup;
            }

            // The tile was hidden when the drag started, because the drag visual stands in for it
            // while dragging.
            this.DraggedTile.Opacity = 1;

            this.RemoveOrphanedGroups();

            this.InvalidateMeasure();
            this.InvalidateArrange();
        }

        private void RemoveOrphanedGroups()
        {
            // Only the first group left with no tiles is removed, so each drop removes at most one
            // group header.
            var orphanedGroup = this.realizedGroups.Where(g => !this.ChildrenOfType<Tile>().Any(t => object.Equals(t.Group, g))).FirstOrDefault();

            if (orphanedGroup != null)
            {
                this.realizedGroups.Remove(orphanedGroup);
                // The header is removed from the children by its index, before it is dropped from
                // the dictionary that holds it.
                this.RemoveInternalChildRange(this.InternalChildren.IndexOf(this.realizedGroupVisuals[orphanedGroup]), 1);
                this.realizedGroupVisuals.Remove(orphanedGroup);
            }
        }

        private void OnDragCompleted(object sender, DragDropCompletedEventArgs args)
        {
            this.RestoreDraggedTile();
        }

        /// <summary>
        /// Gets or sets a value indicating whether the control is currently being dragged out of the visible area.
        /// </summary>
        internal bool DragLeft
        {
            get;
            set;
        }

        private void OnDragLeave(object sender, DragEventArgs args)
        {
            this.DragLeft = true;
        }

        private void OnDragEnter(object sender, DragEventArgs args)
        {
            this.DragLeft = false;
        }

        private void AnimateTiles(IEnumerable<Tile> tiles)
        {
            foreach (Tile tile in tiles)
            {
                if (tile.Row != tile.NewRow || tile.Column != tile.NewColumn)
                {
                    if (tile != this.DraggedTile)
                    {
                        this.AnimateTile(tile);
                    }
                }
            }
        }

        private void AnimateTile(Tile tile)
        {
            Point oldLocation = this.CalculateTileLocation(tile);
            Point newTilePosition = this.CalculateTileNewLocation(tile);

            // OldLocation is set only if the tile is not already being moved by a
            // TranslateTransform. When an animation is cut off by a new one, the tile keeps its
            // first start point.
            if (!(tile.RenderTransform is TranslateTransform))
            {
                tile.OldLocation = oldLocation;
            }

            // A move along one row or column slides the tile straight. Any other move uses the
            // clipped wrap effect below.
            if (tile.NewRow == tile.Row || tile.NewColumn == tile.Column)
            {
                this.AnimateAtTheSameRowOrColumn(tile, newTilePosition);
            }
            else if (tile.NewRow == 0)
            {
                this.AnimateToDifferentRowOrColumn(tile, newTilePosition, false);
            }
            else
            {
                this.AnimateToDifferentRowOrColumn(tile, newTilePosition, true);
            }

            // Row and Column are set only after the start point has been computed from the old
            // values.
            tile.Row = tile.NewRow;
            tile.Column = tile.NewColumn;
        }

        /// <summary>
        /// The tile slides out of its clip rectangle on one edge and comes in from the other. The
        /// clip geometry moves the other way to keep the visible window in place.
        /// </summary>
        private void AnimateToDifferentRowOrColumn(Tile tile, Point animateToPoint, bool animateUp)
        {
            double scrollX = animateToPoint.X - tile.OldLocation.X;
            double scrollY = animateToPoint.Y - tile.OldLocation.Y;

            tile.RenderTransform = new TranslateTransform();
            var translTransform = tile.RenderTransform as TranslateTransform;
            translTransform.X = scrollX;

            Storyboard storyboard = new Storyboard();
            DoubleAnimation tileTranslateAnim = new DoubleAnimation();

            DoubleAnimation mirrorTranslateAnim = new DoubleAnimation();

            if (animateUp)
            {
                tileTranslateAnim.From = scrollY + tile.ActualHeight;
                mirrorTranslateAnim.From = -tile.ActualHeight;
                mirrorTranslateAnim.To = 0;
            }
            else
            {
                // When moving to row 0, the tile starts one tile height above its target and the
                // clip starts one height below. They meet at zero offset.
                translTransform.Y = scrollY - tile.ActualHeight;
                mirrorTranslateAnim.From = tile.ActualHeight;
                mirrorTranslateAnim.To = 0;
            }

            RectangleGeometry geometry = new RectangleGeometry();
            geometry.Rect = new Rect(0, 0, tile.ActualWidth, tile.ActualHeight);
            tile.Clip = geometry;

            TranslateTransform mirrorTranslateTransform = new TranslateTransform();
            geometry.Transform = mirrorTranslateTransform;

            tileTranslateAnim.To = scrollY;
            tileTranslateAnim.Duration = this.reorderAnimationDuration;

            mirrorTranslateAnim.Duration = this.reorderAnimationDuration;

            storyboard.Children.Add(tileTranslateAnim);
            storyboard.Children.Add(mirrorTranslateAnim);

            tileTranslateAnim.EasingFunction = new QuadraticEase() { EasingMode = EasingMode.EaseOut };
            mirrorTranslateAnim.EasingFunction = new QuadraticEase() { EasingMode = EasingMode.EaseOut };

            Storyboard.SetTarget(tileTranslateAnim, translTransform);
            Storyboard.SetTarget(mirrorTranslateAnim, mirrorTranslateTransform);

            Storyboard.SetTargetProperty(tileTranslateAnim, new PropertyPath(TranslateTransform.YProperty));
            Storyboard.SetTargetProperty(mirrorTranslateAnim, new PropertyPath(TranslateTransform.YProperty));

            // BeginAnimation is called on each transform directly. The Storyboard is only used as
            // a holder for the target settings and is never started.
            tile.RenderTransform.BeginAnimation(TranslateTransform.YProperty, tileTranslateAnim);
            tile.Clip.Transform.BeginAnimation(TranslateTransform.YProperty, mirrorTranslateAnim);
        }

        private void AnimateAtTheSameRowOrColumn(Tile tile, Point animateToPoint)
        {
            double scrollX = animateToPoint.X - tile.OldLocation.X;
            double scrollY = animateToPoint.Y - tile.OldLocation.Y;
            TranslateTransform translTransform = new TranslateTransform();
            tile.RenderTransform = translTransform;

            Storyboard storyboard = new Storyboard();

            DoubleAnimation translateTransformX = new DoubleAnimation();
            translateTransformX.To = scrollX;
            translateTransformX.Duration = this.reorderAnimationDuration;

            DoubleAnimation translateTransformY = new DoubleAnimation();
            translateTransformY.To = scrollY;
            translateTransformY.Duration = this.reorderAnimationDuration;

            storyboard.Children.Add(translateTransformX);
            storyboard.Children.Add(translateTransformY);

            Storyboard.SetTarget(translateTransformX, translTransform);
            Storyboard.SetTarget(translateTransformY, translTransform);

            Storyboard.SetTargetProperty(translateTransformX, new PropertyPath(TranslateTransform.XProperty));
            Storyboard.SetTargetProperty(translateTransformY, new PropertyPath(TranslateTransform.YProperty));

            translateTransformY.EasingFunction = new QuadraticEase() { EasingMode = EasingMode.EaseInOut };
            translateTransformX.EasingFunction = new QuadraticEase() { EasingMode = EasingMode.EaseOut };

            tile.RenderTransform.BeginAnimation(TranslateTransform.XProperty, translateTransformX);
            tile.RenderTransform.BeginAnimation(TranslateTransform.YProperty, translateTransformY);
        }

        /// <summary>
        /// Side of one grid cell in pixels. When the owner is not a RadTileList, 160 is used.
        /// </summary>
        private double PlaceHolderSide
        {
            get
            {
                RadTileList tileList = this.owner as RadTileList;

                if (tileList != null)
                {
                    return tileList.TilePlaceHolderSide;
                }

                return 160;
            }
        }

        private ItemsControl Owner
        {
            get
            {
                if (this.owner == null)
                {
                    // The owner is found once and then cached. PlaceHolderSide reads the field
                    // directly, so it falls back to 160 until Owner has been read once.
                    this.owner = ItemsControl.GetItemsOwner(this);
                }

                return this.owner;
            }
        }

        /// <summary>
        /// When overridden in a derived class, measures the size in layout required for child elements and determines a size for the <see cref="T:System.Windows.FrameworkElement"/>-derived class.
        /// </summary>
        /// <param name="availableSize">The available size that this element can give to child elements. Infinity can be specified as a value to indicate that the element will size to whatever content is available.</param>
        /// <returns>
        /// The size that this element determines it needs during layout, based on its calculations of child element sizes.
        /// </returns>
        protected override Size MeasureOverride(Size availableSize)
        {
            // Tiles must be in the visual tree before the groups are built, because grouping reads
            // ChildrenOfType<Tile>.
            this.AddTilesToVisualTree();
            this.InitializeGroups();

            availableSize = this.InitializeTileArrangement(availableSize);
            availableSize = this.AdjustSizeToPadding(availableSize);

            this.tileArrangement.Refresh(availableSize, this.ChildrenOfType<Tile>(), this.PlaceHolderSide, this.groups);

            this.AddGroupVisuals(availableSize);
            this.lastAvailableSize = availableSize;

            // Desired width uses LastColumnIndex with no +1 and no group spacing, while
            // ExtentWidth adds both.
            double panelWidth = this.tileArrangement.LastColumnIndex * this.PlaceHolderSide;

            double panelHeight;

            // For unlimited height the panel asks for exactly its rows. Otherwise it fills the
            // height it is given.
            if (double.IsPositiveInfinity(availableSize.Height))
            {
                panelHeight = this.tileArrangement.RowCount * this.PlaceHolderSide;
            }
            else
            {
                panelHeight = availableSize.Height;
            }

            // The viewport is the size after padding, and ViewportWidth and the scroll limits are
            // read from it.
            this.viewport = availableSize;
            return new Size(panelWidth, panelHeight);
        }

        private Size AdjustSizeToPadding(Size availableSize)
        {
            double width = availableSize.Width - this.Padding.Left - this.Padding.Right;
            double height = availableSize.Height - this.Padding.Top - this.Padding.Bottom;

            return new Size(width > 0 ? width : 0, height > 0 ? height : 0);
        }

        private void InitializeGroups()
        {
            if (this.groups == null)
            {
                // Tiles are sorted by DisplayIndex before grouping, so each group lists its tiles
                // in display order. Groups are then sorted by key, and the keys must be
                // comparable.
                this.groups =
                    from t in this.ChildrenOfType<Tile>().OrderBy(t => t.DisplayIndex)
                    group t by t.Group into g
                    orderby g.Key
                    select g;
            }
        }

        private void AddGroupVisuals(Size availableSize)
        {
            foreach (IGrouping<object, Tile> group in this.groups)
            {
                // Each group key gets only one header overlay. ClearItems is what allows the
                // headers to be made again.
                if (group.Key != null && !this.realizedGroups.Contains(group.Key))
                {
                    this.realizedGroups.Add(group.Key);

                    var groupOverlay = this.PrepareGroupOverlay(group.Key);
                    groupOverlay.SetValue(Panel.ZIndexProperty, 0);
                    this.realizedGroupVisuals.Add(group.Key, groupOverlay);
                    this.AddInternalChild(groupOverlay);
                    groupOverlay.Measure(availableSize);
                }
            }
        }

        private ContentControl PrepareGroupOverlay(object groupContent)
        {
            // A TileGroup key (also the default group of ungrouped tiles) shows its Header.
            TileGroup tileGroup = groupContent as TileGroup;
            return new ContentControl()
            {
                Content = tileGroup != null ? tileGroup.Header : groupContent,
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                VerticalContentAlignment = VerticalAlignment.Stretch,
                ContentTemplate = ((RadTileList)this.Owner).GroupTemplate
            };
        }

        private Size InitializeTileArrangement(Size availableSize)
        {
            if (this.tileArrangement == null)
            {
                // The arrangement is created only once. Later passes call Refresh on it with the
                // new size.
                this.tileArrangement = new TileArrangement(this.AdjustSizeToPadding(availableSize), this.ChildrenOfType<Tile>(), this.PlaceHolderSide, this.groups);
            }

            return availableSize;
        }

        private void AddTilesToVisualTree()
        {
            IEnumerable<Tile> tilesInCollection = this.Owner.Items.OfType<Tile>();
            // Max over an empty sequence of nullable values gives null, not an exception, so the
            // null check below covers an owner with no tiles.
            int? maxDisplayIndex = tilesInCollection.Max(t => t.DisplayIndex);

            RadTileList parentTileList = this.owner as RadTileList;

            if (maxDisplayIndex == null)
            {
                maxDisplayIndex = 0;
            }

            // The next free index is max + 1. When the max is 0, lastDisplayIndex keeps its value,
            // which starts at 0.
            if (maxDisplayIndex != 0 || maxDisplayIndex == null)
            {
                this.lastDisplayIndex = maxDisplayIndex.Value + 1;
            }

            for (int i = 0; i < this.Owner.Items.Count; i++)
            {
                object item = this.Owner.Items[i];
                this.AddTileToVisualTree(parentTileList, item);
            }
        }

        internal void AddTileToVisualTree(RadTileList parentTileList, object item)
        {
            if (!this.realizedItems.Contains(item))
            {
                Tile tile;

                if (this.ShouldGenerateTile(item))
                {
                    tile = this.TryAutogenerateTile(item, parentTileList);
                }
                else
                {
                    tile = item as Tile;
                }

                if (tile != null)
                {
                    StyleManager.SetThemeFromParent(tile, parentTileList);

                    this.AddInternalChild(tile);

                    // Tiles with no DisplayIndex are numbered in the order they are added, after
                    // the highest existing index.
                    if (tile.DisplayIndex == null)
                    {
                        tile.DisplayIndex = this.lastDisplayIndex;
                        this.lastDisplayIndex++;
                    }

                    // Tiles without a group share one TileGroup for each panel, so they fall into
                    // a single group.
                    if (tile.Group == null)
                    {
                        tile.Group = this.defaultGroup;
                    }

                    // Z order goes up with each tile added and is lifted by Int16.MaxValue, so
                    // tiles draw above the header overlays, which have ZIndex 0.
                    tile.SetValue(Panel.ZIndexProperty, this.lastDisplayIndex + Int16.MaxValue);

                    // Items are tracked by the data object, so each item is realized only once
                    // until it is removed through SynchronizeRealizedAndDataItems or ClearItems.
                    this.realizedItems.Add(item);
                }
            }
        }

        private bool ShouldGenerateTile(object item)
        {
            RadTileList tileList = this.Owner as RadTileList;
            // Items that are not Tile always need a generated tile. With a RadTileList owner, that
            // happens only when AutoGenerateTile is on.
            return tileList != null ? !(item is Tile) && tileList.AutoGenerateTile : !(item is Tile);
        }

        private Tile TryAutogenerateTile(object item, RadTileList parentTileList)
        {
            if (parentTileList != null)
            {
                Tile tile = parentTileList.GetTileForItem(item);

                AutoGeneratingTileEventArgs eventArgs = new AutoGeneratingTileEventArgs(tile);
                parentTileList.OnAutoGeneratingTile(eventArgs);

                // If a handler cancels the event, the item gets no tile, and AddTileToVisualTree
                // does not mark it realized, so it is tried again on the next measure.
                if (!eventArgs.Cancel)
                {
                    this.DataItems.Add(tile, item);
                    parentTileList.UpdateTileState(tile, this.Owner.Items.IndexOf(item));

                    return tile;
                }
            }

            return null;
        }

        internal void RemoveTilesFromVisualTree(IList itemsToRemove)
        {
            foreach (object item in itemsToRemove)
            {
                this.RemoveGeneratedItem(item);
            }
        }

        /// <summary>
        /// Only children of the items host are removed. Data items are found by reverse lookup in
        /// DataItems, so this has to run before SynchronizeDataItems drops the mapping.
        /// </summary>
        private void RemoveGeneratedItem(object itemToRemove)
        {
            if (this.IsItemsHost)
            {
                var tile = itemToRemove as Tile;

                if (tile == null)
                {
                    tile = this.GetTileForDataItem(itemToRemove);
                }

                if (tile != null)
                {
                    if (this.Children.Contains(tile))
                    {
                        int index = this.Children.IndexOf(tile);
                        this.RemoveInternalChildRange(index, 1);
                    }
                }
            }
        }

        internal void SynchronizeRealizedAndDataItems(IList itemsToRemove)
        {
            foreach (object item in itemsToRemove)
            {
                this.SynchronizeRealizedItems(item);
                this.SynchronizeDataItems(item);
            }
        }

        private void SynchronizeRealizedItems(object item)
        {
            if (this.realizedItems.Contains(item))
            {
                this.realizedItems.Remove(item);
            }
        }

        private void SynchronizeDataItems(object item)
        {
            Tile relatedTile = item as Tile;

            if (relatedTile != null)
            {
                if (this.DataItems.ContainsKey(relatedTile))
                {
                    this.DataItems.Remove(relatedTile);
                }
            }
            else
            {
                Tile tile = this.GetTileForDataItem(item);

                if (tile != null)
                {
                    this.DataItems.Remove(tile);
                }
            }
        }

        private Tile GetTileForDataItem(object dataItem)
        {
            if (this.DataItems.ContainsValue(dataItem))
            {
                // The reverse lookup uses reference equality and goes through every tile, so its
                // cost grows with the tile count.
                Tile tile = this.DataItems.Keys.FirstOrDefault(k => this.DataItems[k] == dataItem);

                if (tile != null)
                {
                    return tile;
                }
            }

            return null;
        }
        internal Dictionary<Tile, object> DataItems
        {
            get
            {
                if (this.dataItems == null)
                {
                    this.dataItems = new Dictionary<Tile, object>();
                }

                return this.dataItems;
            }
        }

        /// <summary>
        /// Positions child elements and determines a size for a <see cref="T:System.Windows.FrameworkElement"/> derived class.
        /// </summary>
        /// <param name="finalSize">The final area within the parent that this object should use to arrange itself and its children.</param>
        /// <returns>The actual size that is used after the element is arranged in layout.</returns>
        protected override Size ArrangeOverride(Size finalSize)
        {
            if (this.ScrollOwner != null)
            {
                this.ScrollOwner.InvalidateScrollInfo();
            }

            this.ArrangeTiles(finalSize);
            this.ArrangeGroupOverlays(finalSize);

            return finalSize;
        }

        private void ArrangeGroupOverlays(Size finalSize)
        {
            double widthOffset = 0;

            foreach (object group in this.realizedGroups.OrderBy(g => g))
            {
                Rect placementRectangle = this.tileArrangement.GetPlacementRectangle(group);

                // Groups with no placement rectangle get no arrange call and add no spacing.
                if (placementRectangle != Rect.Empty)
                {
                    var content = this.realizedGroupVisuals[group];

                    // Each header starts at its group's first column, shifted by the spacing of
                    // the groups before it and by the scroll offset. It spans the group's columns
                    // plus one spacing and the full height.
                    var newRectangle = new Rect(widthOffset + this.PlaceHolderSide * placementRectangle.X - this.HorizontalOffset, 0, this.groupSpacing + placementRectangle.Width * this.PlaceHolderSide, finalSize.Height);
                    content.Arrange(newRectangle);

                    widthOffset += this.groupSpacing;
                }
            }
        }

        private void ArrangeTiles(Size finalSize)
        {
            foreach (IGrouping<object, Tile> group in this.groups)
            {
                foreach (var tile in group)
                {
                    Size arrangeSize = this.CalculateArrangeSize(tile);

                    // The rows are centred in the height left after the top padding.
                    this.verticalCorrection = (this.Padding.Top + finalSize.Height - this.tileArrangement.RowCount * this.PlaceHolderSide) / 2;

                    Point newLocation = this.CalculateTileLocation(tile);

                    // The translate transforms from reorder animations are cleared, because the
                    // tile is now arranged at its final cell.
                    tile.RenderTransform = null;
                    tile.Arrange(new Rect(newLocation, arrangeSize));
                }
            }
        }

        private Size CalculateArrangeSize(Tile tile)
        {
            Size arrangeSize = new Size(this.PlaceHolderSide, this.PlaceHolderSide);

            if (tile.TileType == TileType.Double)
            {
                arrangeSize = new Size(this.PlaceHolderSide * 2, this.PlaceHolderSide);
            }

            if (tile.TileType == TileType.Quadruple)
            {
                arrangeSize = new Size(this.PlaceHolderSide * 2, this.PlaceHolderSide * 2);
            }

            return arrangeSize;
        }

        internal Point CalculateTileNewLocation(Tile tile)
        {
            int column = tile.NewColumn;
            int row = tile.NewRow;
            double groupOffset = this.GetGroupOffset(tile);

            return this.CalculateTileLocation(column, row, groupOffset);
        }

        private double GetGroupOffset(Tile tile)
        {
            double groupOffset = 0;
            TileGroup tileGroup = tile.Group as TileGroup;

            if (tileGroup != null)
            {
                if (tileGroup.DisplayIndex == 0)
                {
                    return 0;
                }
                else
                {
                    return tileGroup.DisplayIndex * this.groupSpacing;
                }
            }
            else
            {
                // For keys that are not TileGroup, the offset is one spacing for each group that
                // comes before the tile's group in the ordered groups.
                foreach (IGrouping<object, Tile> g in this.groups)
                {
                    if (g.Contains(tile))
                    {
                        return groupOffset;
                    }

                    groupOffset += this.groupSpacing;
                }
            }

            return 0;
        }

        internal Point CalculateTileLocation(Tile tile)
        {
            int column = tile.Column;
            int row = tile.Row;
            double groupOffset = this.GetGroupOffset(tile);

            return this.CalculateTileLocation(column, row, groupOffset);
        }

        internal Point CalculateTileLocation(int column, int row, double groupOffset)
        {
            // X is the group offset plus column times cell side, minus the scroll offset. Y is row
            // times side plus the centring correction. With side 160, offset 50, column 3, row 1,
            // no scroll and correction 20, the result is (530, 180).
            return new Point(groupOffset + column * this.PlaceHolderSide - this.HorizontalOffset, row * this.PlaceHolderSide + this.verticalCorrection);
        }

        #region IScrollInfo implementation

        /// <summary>
        /// Gets or sets a value indicating whether scrolling on the horizontal axis is possible. 
        /// </summary>
        /// <value><c>true</c> if scrolling on the horizontal axis is possible. The default value is <c>true</c>.</value>
        public bool CanHorizontallyScroll
        {
            get
            {
                return this.canHorizontallyScroll;
            }
            set
            {
                this.canHorizontallyScroll = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether scrolling on the vertical axis is possible. 
        /// </summary>
        /// <value><c>true</c> if scrolling on the vertical axis is possible. The default value is <c>false</c>.</value>
        public bool CanVerticallyScroll
        {
            get
            {
                return this.canVerticallyScroll;
            }
            set
            {
                this.canVerticallyScroll = value;
            }
        }

        /// <summary>
        /// Gets the height of the scrollable viewing area plus the amount that it can be scrolled.
        /// </summary>
        /// <value>The height of the extent.</value>
        public double ExtentHeight
        {
            get
            {
                return this.tileArrangement.RowCount * this.PlaceHolderSide;
            }
        }

        /// <summary>
        /// Gets the width of the scrollable viewing area plus the amount that it can be scrolled.
        /// </summary>
        /// <value>The width of the extent.</value>
        public double ExtentWidth
        {
            get
            {
                double groupOffset = 0;

                if (this.groups != null)
                {
                    // Count() runs the grouping query again each time the extent is read.
                    groupOffset = this.groups.Count() * this.groupSpacing;
                }

                // The extent counts columns 0 through LastColumnIndex and adds one spacing for
                // each group. With last index 9, side 160 and 3 groups, that gives 1600 + 150 =
                // 1750.
                double extentWidth = (this.tileArrangement.LastColumnIndex + 1) * this.PlaceHolderSide + groupOffset;

                return extentWidth;
            }
        }

        /// <summary>
        /// If possible, scrolls down a line on the vertical axis.
        /// </summary>
        public void LineDown()
        {
        }

        /// <summary>
        /// If possible, scrolls left a line on the horizontal axis.
        /// </summary>
        public void LineLeft()
        {
            this.SetHorizontalOffset(this.horizontalOffset - this.PlaceHolderSide);
        }

        /// <summary>
        /// If possible, scrolls right a line on the horizontal axis.
        /// </summary>
        public void LineRight()
        {
            this.SetHorizontalOffset(this.horizontalOffset + this.PlaceHolderSide);
        }

        /// <summary>
        /// If possible, scrolls up a line on the vertical axis.
        /// </summary>
        public void LineUp()
        {
        }

        /// <summary>
        /// Forces content to scroll until the coordinate space of a <see cref="T:System.Windows.Media.Visual"/> object is visible.
        /// </summary>
        /// <param name="visual">A <see cref="T:System.Windows.Media.Visual"/> that becomes visible.</param>
        /// <param name="rectangle">A bounding rectangle that identifies the coordinate space to make visible.</param>
        /// <returns>A <see cref="T:System.Windows.Rect"/> that is visible.</returns>
        public Rect MakeVisible(Visual visual, Rect rectangle)
        {
            return rectangle;
        }

        /// <summary>
        /// Scrolls right on the horizontal axis by a line when the wheel is turned down.
        /// </summary>
        public void MouseWheelDown()
        {
            this.LineRight();
        }

        /// <summary>
        /// Scrolls left on the horizontal axis in the content by the logical amount scrolled when a wheel button is used.
        /// </summary>
        public void MouseWheelLeft()
        {
            this.LineLeft();
        }

        /// <summary>
        /// Scrolls right on the horizontal axis in the content by the logical amount scrolled when a wheel button is used.
        /// </summary>
        public void MouseWheelRight()
        {
            this.LineRight();
        }

        /// <summary>
        /// Scrolls left on the horizontal axis by a line when the wheel is turned up.
        /// </summary>
        public void MouseWheelUp()
        {
            this.LineLeft();
        }

        /// <summary>
        /// If possible, scrolls down on the vertical axis by the amount that is specified by the <see cref="P:System.Windows.Controls.Primitives.IScrollInfo.ViewportHeight"/> property. 
        /// </summary>
        public void PageDown()
        {
        }

        /// <summary>
        /// If possible, scrolls left on the horizontal axis by the amount that is specified by the <see cref="P:System.Windows.Controls.Primitives.IScrollInfo.ViewportWidth"/> property. 
        /// </summary>
        public void PageLeft()
        {
            this.SetHorizontalOffset(this.horizontalOffset - this.ViewportWidth);
        }

        /// <summary>
        /// If possible, scrolls right on the horizontal axis by the amount that is specified by the <see cref="P:System.Windows.Controls.Primitives.IScrollInfo.ViewportWidth"/> property. 
        /// </summary>
        public void PageRight()
        {
            this.SetHorizontalOffset(this.horizontalOffset + this.ViewportWidth);
        }

        /// <summary>
        /// If possible, scrolls up on the vertical axis by the amount that is specified by the <see cref="P:System.Windows.Controls.Primitives.IScrollInfo.ViewportHeight"/> property. 
        /// </summary>
        public void PageUp()
        {
        }

        /// <summary>
        /// Gets or sets the <see cref="T:System.Windows.Controls.ScrollViewer"/> element that is controlled by the <see cref="T:System.Windows.Controls.Primitives.IScrollInfo"/> implementation.
        /// </summary>
        /// <returns>The <see cref="T:System.Windows.Controls.ScrollViewer"/> element that is controlled by the <see cref="T:System.Windows.Controls.Primitives.IScrollInfo"/> implementation.</returns>
        public ScrollViewer ScrollOwner
        {
            get
            {
                return this.scrollOwner;
            }
            set
            {
                this.scrollOwner = value;
            }
        }

        /// <summary>
        /// Sets the amount of horizontal offset.
        /// </summary>
        /// <param name="offset">The degree to which content is horizontally offset from the containing viewport.</param>
        public void SetHorizontalOffset(double offset)
        {
            // The offset is clamped to the range 0 to ExtentWidth - ViewportWidth. When the
            // content is narrower than the viewport, Max gives 0.
            double newOffset = Math.Min(offset, this.ExtentWidth - this.ViewportWidth);
            newOffset = Math.Max(0, newOffset);

            this.horizontalOffset = newOffset;
            // Only measure is invalidated here. The arrange pass that follows moves tiles and
            // headers by the new offset.
            this.InvalidateMeasure();

            ((RadTileList)this.owner).OnHorizontalOffsetChanged(newOffset);
        }

        /// <summary>
        /// Sets the amount of vertical offset.
        /// </summary>
        /// <param name="offset">The degree to which content is vertically offset from the containing viewport.</param>
        public void SetVerticalOffset(double offset)
        {
        }

        /// <summary>
        /// Gets horizontal offset of the scrolled content.
        /// </summary>
        /// <returns>A double representing the number of pixels the content is scrolled to the left of its beginning.
        /// </returns>
        public double HorizontalOffset
        {
            get
            {
                return this.horizontalOffset;
            }
        }

        /// <summary>
        /// Gets vertical size of the viewable content.
        /// </summary>
        /// <returns>A double representing the vertical size of the viewable content.
        /// </returns>
        public double ViewportHeight
        {
            get
            {
                return this.viewport.Height;
            }
        }

        /// <summary>
        /// Gets horizontal size of the viewable content.
        /// </summary>
        /// <returns>A double representing the horizontal size of the viewable content.
        /// </returns>
        public double ViewportWidth
        {
            get
            {
                return this.viewport.Width;
            }
        }

        /// <summary>
        /// Gets vertical offset of the scrolled content.
        /// </summary>
        /// <returns>A double representing the number of pixels the content is scrolled above the top of its content.
        /// </returns>
        public double VerticalOffset
        {
            get
            {
                return 0;
            }
        }

        #endregion

        #region IScrollingServiceCore members

        Point IScrollingInfo.TransformFromDropTargetToViewPort(Point positionInDropTarget)
        {
            return this.TranslatePoint(positionInDropTarget, this);
        }

        void IScrollingServiceCore.ScrollHorizontal(double offsetX)
        {
            this.SetHorizontalOffset(offsetX);
        }

        void IScrollingServiceCore.ScrollVertical(double offsetY)
        {
            this.SetVerticalOffset(offsetY);
        }

        #endregion

        internal void OnItemsSourceChanged()
        {
            this.groups = null;
            // All children, tiles and headers, are removed before the tracking sets are cleared,
            // so the next measure builds everything again.
            this.RemoveInternalChildRange(0, this.Children.Count);
            this.ClearItems();

            this.InvalidateMeasure();
            this.InvalidateArrange();
        }

        private void ClearItems()
        {
            if (this.realizedGroups != null)
            {
                this.realizedGroups.Clear();
            }

            if (this.realizedGroupVisuals != null)
            {
                this.realizedGroupVisuals.Clear();
            }

            if (this.realizedItems != null)
            {
                this.realizedItems.Clear();
            }

            if (this.dataItems != null)
            {
                this.dataItems.Clear();
            }
        }

        /// <summary>
        /// Gets or sets the thickness that is applied on the panel.
        /// </summary>
        public Thickness Padding
        {
            get
            {
                return (Thickness)this.GetValue(PaddingProperty);
            }
            set
            {
                this.SetValue(PaddingProperty, value);
            }
        }

        /// <summary>
        /// Identifies the <see cref="Telerik.Windows.Controls.TileListPanel.Padding"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty PaddingProperty =
            DependencyProperty.Register("Padding", typeof(Thickness), typeof(TileListPanel), new PropertyMetadata(new Thickness(0, 30, 0, 0)));
    }
}
