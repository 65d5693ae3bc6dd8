/*
 * Lays out the Tile children of its items owner in a horizontally scrolling grid of square cells,
 * grouped by each tile's Group key with fixed spacing between groups, and lets the user reorder
 * tiles by dragging. Measure realizes tiles from the owner's Items, builds key-ordered groups and
 * hands them to a TileArrangement, which assigns rows and columns; Arrange turns those cells into
 * pixel rectangles and places one header overlay per group. During a drag the handlers map the
 * pointer to a group, row and column, shift DisplayIndex values, rerun the distribution and
 * animate displaced tiles with translate transforms, which the next arrange pass clears. The
 * cached groups query and the arrangement are shared by layout, drag and scrolling code, and
 * setting groups to null makes the next measure regroup. Scrolling is horizontal only, with the
 * offset clamped to the extent and subtracted from every computed X position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;


using Telerik.Windows.DragDrop;
using DragEventArgs = Telerik.Windows.DragDrop.DragEventArgs;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// TileList layout strategy.
    /// </summary>
    public class TileListPanel : VirtualizingPanel, IScrollInfo, IScrollingServiceCore, IScrollingInfo
    {
        /// <summary>
        /// Width of the edge zone, in pixels, within which a drag near the panel border starts
        /// auto-scrolling.
        /// </summary>
        private readonly double autoScrollAreaPadding = 200;
        private readonly double autoScrollStep = 24;
        private readonly TimeSpan autoScrollTimerInterval = TimeSpan.FromSeconds(0.05);
        private readonly Duration reorderAnimationDuration = new Duration(TimeSpan.FromSeconds(0.2));
        private readonly double groupSpacing = 50;
        /// <summary>
        /// Group key given to tiles that arrive with no Group, so every realized tile belongs to
        /// some group.
        /// </summary>
        private readonly object defaultGroup = String.Empty;
        /// <summary>
        /// Owner items that already have a child in this panel; measure skips them so each item is
        /// realized once.
        /// </summary>
        private readonly HashSet<object> realizedItems = new HashSet<object>();
        /// <summary>
        /// Group keys that have a header overlay; ordered by key, their position matches the group
        /// index used for drops and overlay placement.
        /// </summary>
        private readonly HashSet<object> realizedGroups = new HashSet<object>();
        private readonly Dictionary<object, ContentControl> realizedGroupVisuals = new Dictionary<object, ContentControl>();

        /// <summary>
        /// Cell the pointer was last mapped to during a drag; seeded from the dragged tile so a
        /// reorder only runs once the pointer enters a different cell.
        /// </summary>
        private int oldTargetRow;
        private int oldTargetColumn;
        /// <summary>
        /// Group under the pointer at the last drag-over, applied to the dragged tile when the drag
        /// finishes.
        /// </summary>
        private object dropTargetGroup;
        /// <summary>
        /// Size from the last measure, reused when the tiles are redistributed during a drag.
        /// </summary>
        private Size lastAvailableSize = new Size();
        private ItemsControl owner;
        private TileArrangement tileArrangement;
        private Size viewport = new Size();
        private int lastDisplayIndex;
        private Dictionary<Tile, object> dataItems;
        /// <summary>
        /// Vertical offset that centres the rows in the arranged height; written during arrange and
        /// read when tile positions and drag rows are computed.
        /// </summary>
        private double verticalCorrection;
        /// <summary>
        /// Tiles grouped by Group and ordered by key, with each group in DisplayIndex order; cached
        /// until it is reset to null.
        /// </summary>
        private IOrderedEnumerable<IGrouping<object, Tile>> groups;
        private bool canHorizontallyScroll;
        private bool canVerticallyScroll;
        private double horizontalOffset;
        private ScrollViewer scrollOwner;

        /// <summary>
        /// Initializes a new instance of the <see cref="TileListPanel"/> class.
        /// </summary>
        public TileListPanel()
        {
            this.CanHorizontallyScroll = true;
            this.CanVerticallyScroll = false;
            this.InitializeDragAndDropReordering();
            // A null background is not hit-testable in WPF, so a transparent brush lets empty
            // areas of the panel receive drag-enter and drag-over events.
            this.EnsureBackgroundIsHitTestable();
            // With these settings a drag inside 200 pixels of an edge scrolls by 24 pixels every
            // 0.05 seconds.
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

        internal Tile DraggedTile { get; set; }

        internal void OnDragInitialize(object sender, DragInitializeEventArgs args)
        {
            // Only a drag that starts on a Tile is handled; otherwise DraggedTile stays null and
            // the other drag handlers return at once.
            this.DraggedTile = args.OriginalSource as Tile;

            if (this.DraggedTile == null)
            {
                return;
            }

            ImageBrush draggedTileImageBrush = this.StartDragForATile();

            args.AllowedEffects = System.Windows.DragDropEffects.Move;
            // The drag visual is a 60 percent opaque snapshot of the tile at its current size,
            // while the real tile is hidden in StartDragForATile.
            args.DragVisual = new Grid
            {
                Opacity = 0.6,
                Background = draggedTileImageBrush,
                Height = this.DraggedTile.ActualHeight,
                Width = this.DraggedTile.ActualWidth
            };
        }

        internal ImageBrush StartDragForATile()
        {
            // The brush is taken from a rendered image of the tile before its opacity drops to
            // zero, so the snapshot is still visible.
            Image tileImage = FrameworkElementToImageConverter.ToImage(this.DraggedTile);

            ImageBrush draggedTileBrush = new ImageBrush();
            draggedTileBrush.ImageSource = tileImage.Source;

            this.DraggedTile.Opacity = 0;
            this.oldTargetRow = this.DraggedTile.Row;
            this.oldTargetColumn = this.DraggedTile.Column;

            return draggedTileBrush;
        }

        internal void OnDragOver(object sender, DragEventArgs args)
        {
            if (this.DraggedTile == null)
            {
                return;
            }

            Point mousePosition = args.GetPosition(this);
            int draggedTileTargetGroupIndex = this.tileArrangement.GetTargetGroupIndex(mousePosition, this.groupSpacing, this.PlaceHolderSide, this.HorizontalOffset);
            // The group index is used as a position in the realized groups sorted by key, which
            // matches the on-screen order of the groups.
            this.dropTargetGroup = this.realizedGroups.OrderBy(g => g).ToList()[draggedTileTargetGroupIndex];

            // Example with cell side 160 and group spacing 50: pointer X 300 in group index 1 with
            // offset 100 gives (300 - 50 + 100) / 160 = 2.19, truncated to column 2; pointer Y 250
            // with vertical correction 40 gives (250 - 40) / 160 = 1.31, so row 1.
            int targetColumn = (int)((mousePosition.X - (draggedTileTargetGroupIndex * this.groupSpacing) + this.HorizontalOffset) / this.PlaceHolderSide);
            int targetRow = (int)((mousePosition.Y - this.verticalCorrection) / this.PlaceHolderSide);

            // Reordering and animating only when the cell or the group changes keeps the many
            // drag-over events inside one cell from restarting the animations.
            if (targetColumn != this.oldTargetColumn ||
                targetRow != this.oldTargetRow ||
                this.dropTargetGroup != this.DraggedTile.Group)
            {
                this.oldTargetRow = targetRow;
                this.oldTargetColumn = targetColumn;
                this.AnimateReorder(targetRow, targetColumn, this.dropTargetGroup);
            }
        }

        private void AnimateReorder(int targetRow, int targetColumn, object targetGroupKey)
        {
            // Null when no tile occupies the target cell; a lifted comparison with null is false,
            // so the second pass below then shifts nothing.
            int? oldDisplayIndex = this.tileArrangement.DisplayIndexFromPosition(targetRow, targetColumn);

            // First pass closes the gap left by the dragged tile: every tile in its group at or
            // after its DisplayIndex, the dragged tile included, moves back by one. For example,
            // indexes 2, 3 and 4 become 1, 2 and 3.
            foreach (IGrouping<object, Tile> group in this.groups)
            {
                if (object.Equals(group.Key, this.DraggedTile.Group))
                {
                    foreach (var tile in @group.Where(t => t.DisplayIndex >= this.DraggedTile.DisplayIndex))
                    {
                        tile.DisplayIndex--;
                    }
                }
            }

            // Second pass opens a slot at the target: tiles in every group whose DisplayIndex is
            // at or above the target index move forward by one.
            foreach (IGrouping<object, Tile> group in this.groups)
            {
                foreach (Tile tile in group)
                {
                    if (tile.DisplayIndex >= oldDisplayIndex)
                    {
                        tile.DisplayIndex++;
                    }
                }
            }

            // The dragged tile takes the freed slot, or the place after the last tile when the
            // target cell is empty, and the arrangement is recomputed with the
            // dragged flag set. This yields each tile's NewRow and NewColumn, which AnimateTiles
            // compares against its current Row and Column.
            this.DraggedTile.DisplayIndex = oldDisplayIndex ?? this.ChildrenOfType<Tile>().Max(t => t.DisplayIndex) + 1;
            this.DraggedTile.Group = this.dropTargetGroup;
            this.tileArrangement.DistributeTiles(this.lastAvailableSize, this.ChildrenOfType<Tile>(), this.PlaceHolderSide, true);
            this.AnimateTiles(this.ChildrenOfType<Tile>());
        }

        /// <summary>
        /// Drop and drag-completed both end up here, so the tile is restored and the layout rebuilt
        /// however the drag ends.
        /// </summary>
        internal void OnTileDrop(object sender, DragEventArgs args)
        {
            this.FinalizeReordering();
        }

        internal void FinalizeReordering()
        {
            if (this.DraggedTile == null)
            {
                return;
            }

            // Clearing the cached groups makes the next measure regroup the tiles by their new
            // Group and DisplayIndex values.
            this.groups = null;
            this.DraggedTile.Group = this.dropTargetGroup;
            this.DraggedTile.Opacity = 1;

            // Removes the header of a group the dragged tile may have left empty, before layout
            // runs again.
            this.RemoveOrphanedGroups();

            this.InvalidateMeasure();
            this.InvalidateArrange();
        }

        private void RemoveOrphanedGroups()
        {
            // Takes the first realized group key that no Tile child refers to, and removes its
            // key, its overlay child and its overlay map entry together so the three collections
            // stay in step.
            var orphanedGroup = this.realizedGroups.Where(g => !this.ChildrenOfType<Tile>().Any(t => object.Equals(t.Group, g))).FirstOrDefault();

            if (orphanedGroup != null)
            {
                this.realizedGroups.Remove(orphanedGroup);
                this.RemoveInternalChildRange(this.InternalChildren.IndexOf(this.realizedGroupVisuals[orphanedGroup]), 1);
                this.realizedGroupVisuals.Remove(orphanedGroup);
            }
        }

        private void OnDragCompleted(object sender, DragDropCompletedEventArgs args)
        {
            this.FinalizeReordering();
        }

        private void AnimateTiles(IEnumerable<Tile> tiles)
        {
            foreach (Tile tile in tiles)
            {
                // Only tiles whose assigned cell changed are animated; the dragged tile is skipped
                // because it is hidden and shown by the drag visual.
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
            Point tileOriginalPoint = this.CalculateTileLocation(tile);
            Point animateToPoint = this.CalculateTileNewLocation(tile);
            // The start point is recorded only when no translate transform is active, so a tile
            // moved again mid-animation still measures from the place it was last arranged.
            if (!(tile.RenderTransform is TranslateTransform))
            {
                tile.OldLocation = tileOriginalPoint;
            }

            // A move within one row or one column slides straight there; any other move drops in
            // from above when the new row is 0, otherwise rises from below.
            if (tile.NewRow == tile.Row || tile.NewColumn == tile.Column)
            {
                this.AnimateAtTheSameRowOrColumn(tile, animateToPoint);
            }
            else if (tile.NewRow == 0)
            {
                this.AnimateToDifferentRowOrColumn(tile, animateToPoint, false);
            }
            else
            {
                this.AnimateToDifferentRowOrColumn(tile, animateToPoint, true);
            }

            // The new cell becomes the current one, so the next reorder compares against where the
            // tile now appears.
            tile.Row = tile.NewRow;
            tile.Column = tile.NewColumn;
        }

        private void AnimateToDifferentRowOrColumn(Tile tile, Point animateToPoint, bool animateUp)
        {
            // The X difference is applied at once, without animation; only Y and the clip are
            // animated.
            double diffX = animateToPoint.X - tile.OldLocation.X;
            double diffY = animateToPoint.Y - tile.OldLocation.Y;
            tile.RenderTransform = new TranslateTransform();

            var transform = tile.RenderTransform as TranslateTransform;
            transform.X = diffX;

            Storyboard storyboard = new Storyboard();
            DoubleAnimation translateAnimation = new DoubleAnimation();
            DoubleAnimation clipAnimation = new DoubleAnimation();

            // Rising from below: the tile starts one tile height under its target and moves up,
            // while the clip starts a full height above the content and slides back, so the tile
            // is revealed as it enters.
            if (animateUp)
            {
                translateAnimation.From = diffY + tile.ActualHeight;
                clipAnimation.From = -tile.ActualHeight;
                clipAnimation.To = 0;
            }
            else
            {
                // Dropping from above: the tile starts one tile height over its target and the
                // animation, which has no From, runs from that value down to diffY, with the clip
                // sliding in from below.
                transform.Y = diffY - tile.ActualHeight;
                clipAnimation.From = tile.ActualHeight;
                clipAnimation.To = 0;
            }
            
            // The clip is in the tile's own coordinates and carries its own translate transform,
            // so moving the clip is separate from moving the tile.
            var geo = new RectangleGeometry() { Rect = new Rect(0, 0, tile.ActualWidth, tile.ActualHeight) };
            tile.Clip = geo;

            var transform2 = new TranslateTransform();
            geo.Transform = transform2;

            translateAnimation.To = diffY;
            translateAnimation.Duration = this.reorderAnimationDuration;
            clipAnimation.Duration = this.reorderAnimationDuration;

            storyboard.Children.Add(translateAnimation);
            storyboard.Children.Add(clipAnimation);

            translateAnimation.EasingFunction = new QuadraticEase() { EasingMode = EasingMode.EaseOut };
            clipAnimation.EasingFunction = new QuadraticEase() { EasingMode = EasingMode.EaseOut };

            Storyboard.SetTarget(translateAnimation, transform);
            Storyboard.SetTarget(clipAnimation, transform2);

            Storyboard.SetTargetProperty(translateAnimation, new PropertyPath("Y"));
            Storyboard.SetTargetProperty(clipAnimation, new PropertyPath("Y"));

            // The animations are started directly on the two transforms with BeginAnimation.
            tile.RenderTransform.BeginAnimation(TranslateTransform.YProperty, translateAnimation);
            tile.Clip.Transform.BeginAnimation(TranslateTransform.YProperty, clipAnimation);
        }

        private void AnimateAtTheSameRowOrColumn(Tile tile, Point animateToPoint)
        {
            // Example: a tile moving one cell right on the same row with side 160 gets diffX 160
            // and diffY 0, so it slides 160 pixels from the place where it is still arranged.
            double diffX = animateToPoint.X - tile.OldLocation.X;
            double diffY = animateToPoint.Y - tile.OldLocation.Y;
            TranslateTransform xAndYTransform = new TranslateTransform();
            tile.RenderTransform = xAndYTransform;

            Storyboard storyboard = new Storyboard();

            DoubleAnimation animateXAnimation = new DoubleAnimation();
            animateXAnimation.To = diffX;
            animateXAnimation.Duration = this.reorderAnimationDuration;

            DoubleAnimation animateYAnimation = new DoubleAnimation();
            animateYAnimation.To = diffY;
            animateYAnimation.Duration = this.reorderAnimationDuration;

            storyboard.Children.Add(animateXAnimation);
            storyboard.Children.Add(animateYAnimation);

            Storyboard.SetTarget(animateXAnimation, xAndYTransform);
            Storyboard.SetTarget(animateYAnimation, xAndYTransform);
            Storyboard.SetTargetProperty(animateXAnimation, new PropertyPath("X"));
            Storyboard.SetTargetProperty(animateYAnimation, new PropertyPath("Y"));

            animateYAnimation.EasingFunction = new QuadraticEase() { EasingMode = EasingMode.EaseInOut };
            animateXAnimation.EasingFunction = new QuadraticEase() { EasingMode = EasingMode.EaseOut };

            tile.RenderTransform.BeginAnimation(TranslateTransform.XProperty, animateXAnimation);
            tile.RenderTransform.BeginAnimation(TranslateTransform.YProperty, animateYAnimation);
        }

        private double PlaceHolderSide
        {
            get
            {
                // Reads the owner field rather than the Owner property, so the 160 fallback is
                // used until Owner has been resolved or when the owner is not a RadTileList.
                var parent = this.owner as RadTileList;
                if (parent != null)
                {
                    return parent.TilePlaceHolderSide;
                }

                return 160d;
            }
        }

        private ItemsControl Owner
        {
            get
            {
                if (this.owner == null)
                {
                    // Resolved once, on first use, and cached.
                    this.owner = ItemsControl.GetItemsOwner(this);
                }

                return this.owner;
            }
        }
        
        /// <summary>
        /// Measures the children.
        /// </summary>
        /// <param name="availableSize">Size of the available.</param>
        /// <returns></returns>
        protected override Size MeasureOverride(Size availableSize)
        {
            // Steps run in this order: children must exist before grouping, groups before the
            // arrangement is created and refreshed, and refreshed placements before the group
            // overlays are measured.
            this.AddTilesToVisualTree();

            this.InitializeGroups();

            availableSize = this.InitializeTileArrangement(availableSize);

            this.tileArrangement.Refresh(availableSize, this.ChildrenOfType<Tile>(), this.PlaceHolderSide, this.groups);

            this.AddGroupVisuals(availableSize);
            this.lastAvailableSize = availableSize;

            // Example with side 160: LastColumnIndex 5 gives width 800; with unbounded height and
            // 3 rows the height is 480, otherwise the available height is used.
            double width = this.tileArrangement.LastColumnIndex * this.PlaceHolderSide;
            double height = double.IsPositiveInfinity(availableSize.Height) ? this.tileArrangement.RowCount * this.PlaceHolderSide : availableSize.Height;

            this.viewport = availableSize;
            return new Size(width, height);
        }

        private void InitializeGroups()
        {
            if (this.groups == null)
            {
                // The cached query is built only when null; FinalizeReordering and
                // OnItemsSourceChanged reset it so the next measure rebuilds it.
                this.groups = this.ChildrenOfType<Tile>().OrderBy(t => t.DisplayIndex).GroupBy(t => t.Group).OrderBy(g => g.Key);
            }
        }

        private void AddGroupVisuals(Size availableSize)
        {
            foreach (IGrouping<object, Tile> group in this.groups)
            {
                // Only group keys not seen before get an overlay; existing overlays are reused.
                if (!this.realizedGroups.Contains(group.Key))
                {
                    this.realizedGroups.Add(group.Key);
                    ContentControl groupOverlay = this.PrepareGroupOverlay(group.Key);
                    // Overlays get ZIndex 0 while tiles numbered here get ZIndex from 1000 up, so
                    // those tiles draw above the group headers.
                    groupOverlay.SetValue(Panel.ZIndexProperty, 0);
                    this.realizedGroupVisuals.Add(group.Key, groupOverlay);
                    this.AddInternalChild(groupOverlay);
                    groupOverlay.Measure(availableSize);
                }
            }
        }

        private ContentControl PrepareGroupOverlay(object groupContent)
        {
            // The cast throws when the owner is not a RadTileList.
            return new ContentControl()
                       {
                           Content = groupContent,
                           ContentTemplate = ((RadTileList)this.Owner).GroupTemplate
                       };
        }

        private Size InitializeTileArrangement(Size availableSize)
        {
            if (this.tileArrangement == null)
            {
                // The arrangement is created once and afterwards only refreshed by measure and
                // redistributed by drags.
                this.tileArrangement = new TileArrangement(availableSize, this.ChildrenOfType<Tile>(), this.PlaceHolderSide, this.groups);
            }

            return availableSize;
        }

        private void AddTilesToVisualTree()
        {
            this.lastDisplayIndex = 0;
            // Tiles both among the owner's items and among the children are scanned so new tiles
            // are numbered after every existing DisplayIndex.
            IEnumerable<Tile> tiles = this.Owner.Items.OfType<Tile>().Concat(this.Children.OfType<Tile>());

            // Max over nullable ints ignores nulls and yields null for an empty or all-null
            // sequence; that case is turned into 0.
            int? maxIndex = tiles.Max(t => t.DisplayIndex);
            maxIndex = maxIndex == null ? 0 : maxIndex;
            // Example: a highest DisplayIndex of 4 makes new tiles start at 5; when the maximum is
            // 0 or missing, numbering starts at 0.
            if (maxIndex != 0 && maxIndex != null)
            {
                this.lastDisplayIndex = maxIndex.Value + 1;
            }

            for (int i = 0; i < this.Owner.Items.Count; i++)
            {
                if (!this.realizedItems.Contains(this.Owner.Items[i]))
                {
                    Tile providedItem = GenerateItemForIndex(i);

                    // An item with no tile is not added to realizedItems, so generation is tried
                    // again on the next measure.
                    if (providedItem == null)
                    {
                        continue;
                    }

                    this.AddInternalChild(providedItem);

                    if (providedItem.DisplayIndex == null)
                    {
                        providedItem.DisplayIndex = this.lastDisplayIndex;
                        // ZIndex follows the assigned display order, so tiles added later draw
                        // above earlier ones.
                        providedItem.SetValue(Panel.ZIndexProperty, this.lastDisplayIndex + 1000);
                        this.lastDisplayIndex++;
                    }

                    if (providedItem.Group == null)
                    {
                        providedItem.Group = this.defaultGroup;
                    }

                    this.realizedItems.Add(this.Owner.Items[i]);
                }
            }
        }

        private Tile GenerateItemForIndex(int i)
        {
            var preparedContainer = this.Owner.Items[i] as Tile;
            var parentTileList = this.Owner as RadTileList;

            // An item that is already a Tile serves as its own container and only takes the theme
            // of the tile list.
            if (preparedContainer != null)
            {
                StyleManager.SetThemeFromParent(preparedContainer, parentTileList);                
                return preparedContainer;
            }

            if (parentTileList != null && parentTileList.AutoGenerateTile)
            {
                return this.TryAutogenerateTile(i, parentTileList);
            }

            return null;
        }

        private Tile TryAutogenerateTile(int i, RadTileList parentTileList)
        {
            if (parentTileList != null)
            {
                var autogenerated = parentTileList.GetTileForItem(parentTileList.Items[i]);
                StyleManager.SetThemeFromParent(autogenerated, parentTileList);
                // Handlers of the AutoGeneratingTile event can cancel; a cancelled tile is
                // discarded and the method returns null.
                var arguments = new AutoGeneratingTileEventArgs(autogenerated);
                parentTileList.OnAutoGeneratingTile(arguments);

                if (!arguments.Cancel)
                {
                    // Keeps the link from generated tile to data item; cleared when the items
                    // source changes.
                    this.DataItems.Add(autogenerated, this.Owner.Items[i]);
                    parentTileList.UpdateTileState(autogenerated, i);
                    return autogenerated;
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
        /// Arranges the children.
        /// </summary>
        /// <param name="finalSize">The final size.</param>
        /// <returns></returns>
        protected override Size ArrangeOverride(Size finalSize)
        {
            // Lets the scroll viewer read the extent, viewport and offset updated during measure.
            this.ScrollOwner.InvalidateScrollInfo();

            this.ArrangeTiles(finalSize);

            this.ArrangeGroupOverlays(finalSize);

            return finalSize;
        }

        private void ArrangeGroupOverlays(Size finalSize)
        {
            double groupOffset = 0;
            // Groups are placed left to right in key order, the same order used for tile offsets
            // and drop targets.
            foreach (var groupKey in this.realizedGroups.OrderBy(g => g))
            {
                Rect groupRectangle = this.tileArrangement.GetPlacementRectangle(groupKey);

                // A group with no placement rectangle gets no overlay and does not advance the
                // spacing offset.
                if (groupRectangle != Rect.Empty)
                {
                    var overlay = this.realizedGroupVisuals[groupKey];
                    // Example with side 160 and spacing 50: the second placed group, starting at
                    // column 3 and 2 columns wide, with offset 100, gets X = 50 + 480 - 100 = 430
                    // and width 50 + 320 = 370, spanning the full height.
                    var rectangle = new Rect(groupOffset + (this.PlaceHolderSide * groupRectangle.X) - this.HorizontalOffset,
                                             0,
                                             this.groupSpacing + (groupRectangle.Width * this.PlaceHolderSide),
                                             finalSize.Height);

                    overlay.Arrange(rectangle);
                    groupOffset += this.groupSpacing;
                }
            }
        }

        private void ArrangeTiles(Size finalSize)
        {
            foreach (IGrouping<object, Tile> group in this.groups)
            {
                foreach (Tile tile in group)
                {
                    var arrangeSize = this.CalculateArrangeSize(tile);
                    // Example: height 600 with 3 rows of 160 gives (600 - 480) / 2 = 60 pixels
                    // above the first row. The value does not depend on the tile, and it is set
                    // before positions are computed.
                    this.verticalCorrection = (finalSize.Height - (this.tileArrangement.RowCount * this.PlaceHolderSide)) / 2;
                    Point arrangeLocation = this.CalculateTileLocation(tile);
                    // Clearing the transform drops any reorder animation, since the tile is now
                    // arranged at its final cell.
                    tile.RenderTransform = null;
                    tile.Arrange(new Rect(arrangeLocation, arrangeSize));
                }
            }
        }

        private Size CalculateArrangeSize(Tile tile)
        {
            Size arrangeSize = new Size(this.PlaceHolderSide, this.PlaceHolderSide);
            // Single-size tiles take one cell; Double takes two cells wide by one high and
            // Quadruple two by two, for example 320 by 160 and 320 by 320 with side 160.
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
            // Groups are visited in key order, so the offset is the group spacing times the
            // group's position: the third group gets 100 with spacing 50. A tile in no group gets
            // 0.
            double groupOffset = 0;
            foreach (IGrouping<object, Tile> group in this.groups)
            {
                if (group.Any(tileInGroup => tileInGroup == tile))
                {
                    return groupOffset;
                }

                groupOffset += this.groupSpacing;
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
            // Example with side 160: column 2, row 1, group offset 50, horizontal offset 100 and
            // vertical correction 60 give (50 + 320 - 100, 160 + 60) = (270, 220).
            return new Point(groupOffset + (column * this.PlaceHolderSide) - this.HorizontalOffset, (row * this.PlaceHolderSide) + this.verticalCorrection);
        }

        #region IScrollInfo Members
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

        public double ExtentHeight
        {
            get
            {
                return this.tileArrangement.RowCount * this.PlaceHolderSide;
            }
        }

        public double ExtentWidth
        {
            get
            {
                var groupPadding = this.groups.Count() * this.groupSpacing;
                // Example with side 160 and spacing 50: LastColumnIndex 5 and 2 groups give 6 *
                // 160 + 100 = 1060 pixels.
                var extentWidth = ((this.tileArrangement.LastColumnIndex + 1) * this.PlaceHolderSide) + groupPadding;
                return extentWidth;
            }
        }

        public double HorizontalOffset
        {
            get
            {
                return this.horizontalOffset;
            }
        }

        public void LineDown()
        {
        }

        public void LineLeft()
        {
            this.SetHorizontalOffset(this.horizontalOffset - this.PlaceHolderSide);
        }

        public void LineRight()
        {
            this.SetHorizontalOffset(this.horizontalOffset + this.PlaceHolderSide);
        }

        public void LineUp()
        {
        }

        /// <summary>
        /// Returns the rectangle as given, without scrolling to bring the visual into view.
        /// </summary>
        public Rect MakeVisible(Visual visual, Rect rectangle)
        {
            return rectangle;
        }

        /// <summary>
        /// Vertical wheel motion scrolls horizontally: down moves right and up moves left, one cell
        /// per notch.
        /// </summary>
        public void MouseWheelDown()
        {
            this.LineRight();
        }

        public void MouseWheelLeft()
        {
            this.LineLeft();
        }

        public void MouseWheelRight()
        {
            this.LineRight();
        }

        public void MouseWheelUp()
        {
            this.LineLeft();
        }

        public void PageDown()
        {
        }

        public void PageLeft()
        {
            this.SetHorizontalOffset(this.horizontalOffset - this.ViewportWidth);
        }

        public void PageRight()
        {
            this.SetHorizontalOffset(this.horizontalOffset + this.ViewportWidth);
        }

        public void PageUp()
        {
        }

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

        public void SetHorizontalOffset(double offset)
        {
            // The offset is clamped to the range from 0 to extent minus viewport. Example with
            // extent 1060 and viewport 800: 400 becomes 260 and -20 becomes 0.
            var newOffset = Math.Min(offset, this.ExtentWidth - this.ViewportWidth);
            newOffset = Math.Max(0, newOffset);
            this.horizontalOffset = newOffset;
            // Measure is invalidated because every tile and overlay position subtracts the
            // horizontal offset.
            this.InvalidateMeasure();
            ((RadTileList)this.owner).OnHorizontalOffsetChanged(newOffset);
        }

        public void SetVerticalOffset(double offset)
        {
        }

        public double VerticalOffset
        {
            get
            {
                return 0;
            }
        }

        public double ViewportHeight
        {
            get
            {
                return this.viewport.Height;
            }
        }

        public double ViewportWidth
        {
            get
            {
                return this.viewport.Width;
            }
        }

        Point IScrollingInfo.TransformFromDropTargetToViewPort(Point positionInDropTarget)
        {
            // The panel is both drop target and viewport, so the point stays in the panel's own
            // coordinates.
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
            // All children, tiles and group headers alike, are removed and the realized state is
            // cleared, so the new items are realized from scratch.
            this.RemoveInternalChildRange(0, this.InternalChildren.Count);
            this.realizedItems.Clear();
            this.realizedGroups.Clear();
            this.realizedGroupVisuals.Clear();
            this.DataItems.Clear();
            this.InvalidateMeasure();
            this.InvalidateArrange();
        }

        /// <summary>
        /// Set true when a drag leaves the panel and false when it enters again.
        /// </summary>
        internal bool DragLeft { get; set; }

        private void OnDragLeave(object sender, DragEventArgs args)
        {
            this.DragLeft = true;
        }

        private void OnDragEnter(object sender, DragEventArgs args)
        {
            this.DragLeft = false;
        }
    }
}
