/*
 * Provides extension helpers and small value types for a diagram model: collection and
 * dependency-property utilities, bounds aggregation over graph items and groups, group-membership
 * traversal, and an engine that aligns moving items to fixed ones. Bounds flow through one path:
 * IsVisible filters items, GetActualBounds picks each rectangle, and GetEnclosingBounds unions
 * them, which both the graph and group extensions call. Group queries rest on GetItemsRecursively,
 * which Contains and GetSupremumGroup reuse to walk nested groups. The snapping engine compares
 * every moving item with every fixed item on each axis. It keeps the smallest edge offset under
 * the threshold, gathers the matching edge coordinates as lightweight lines, and merges those into
 * snapping lines returned in a SnappingInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telerik.Windows.Diagrams.Core.Properties;

namespace Telerik.Windows.Diagrams.Core {
    public static class CommonExtensions {
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> newItems) {
            if (newItems == null) {
                throw new ArgumentNullException("newItems", ExceptionResources.NullParameterUsed);
            }
            if (collection == null) {
                throw new ArgumentNullException("collection", ExceptionResources.ExtensionUsedOnNull);
            }
            // When the target is a List<T>, its own AddRange appends everything in one call. Any
            // other collection falls back to one Add per item, so that collection's own Add logic
            // still runs for each element.
            List<T> list = collection as List<T>;
            if (list == null) {
                foreach (T item in newItems) {
                    collection.Add(item);
                }
            } else {
                list.AddRange(newItems);
            }
        }

        /// <summary>
        /// Runs the action on each element in enumeration order. An exception thrown by the action
        /// stops the loop, and the earlier calls are not undone.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> collection, System.Action<T> action) {
            if (collection == null) {
                throw new ArgumentNullException("collection", ExceptionResources.ExtensionUsedOnNull);
            }
            if (action == null) {
                throw new ArgumentNullException("action", ExceptionResources.NullParameterUsed);
            }
            foreach (T item in collection) {
                action(item);
            }
        }

        public static bool SetIfDifferent(this System.Windows.DependencyObject dependencyObject, System.Windows.DependencyProperty dependencyProperty, object value) {
            if (dependencyObject == null) {
                throw new ArgumentNullException("dependencyObject", ExceptionResources.ExtensionUsedOnNull);
            }
            if (dependencyProperty == null) {
                throw new ArgumentNullException("dependencyProperty", ExceptionResources.NullParameterUsed);
            }
            // object.Equals compares boxed values by value, so setting an equal value is skipped.
            // The method returns true only when SetValue actually ran.
            if (object.Equals(dependencyObject.GetValue(dependencyProperty), value)) {
                return false;
            }
            dependencyObject.SetValue(dependencyProperty, value);
            return true;
        }

        public static void RemoveLast<T>(this IList<T> list) {
            if (list == null) {
                throw new ArgumentNullException("list", ExceptionResources.ExtensionUsedOnNull);
            }
            if (list.Any()) {
                list.RemoveAt(list.Count - 1);
            }
        }

        /// <summary>
        /// Grows the list by appending factory results until it holds at least count items, and
        /// returns whether anything was added. For example, a list of 2 with count 5 calls the
        /// factory 3 times and returns true. A list already at or above count is left untouched and
        /// returns false.
        /// </summary>
        public static bool EnsureListCountAtLeast<T>(this IList<T> list, int count, System.Func<T> factory) {
            if (list == null) {
                throw new ArgumentNullException("list", ExceptionResources.ExtensionUsedOnNull);
            }
            if (count < 0) {
                throw new ArgumentOutOfRangeException("count", ExceptionResources.PositiveInegerExpected);
            }
            if (factory == null) {
                throw new ArgumentNullException("factory", ExceptionResources.NullParameterUsed);
            }
            if (list.Count >= count) {
                return false;
            }
            for (int index = list.Count; index < count; index++) {
                list.Add(factory());
            }
            return true;
        }

        /// <summary>
        /// Makes the list hold exactly count items, growing it through EnsureListCountAtLeast or
        /// trimming from the end. Returns true when the list changed.
        /// </summary>
        public static bool EnsureListCount<T>(this IList<T> list, int count, System.Func<T> factory) {
            if (list == null) {
                throw new ArgumentNullException("list", ExceptionResources.ExtensionUsedOnNull);
            }
            if (count < 0) {
                throw new ArgumentOutOfRangeException("count", ExceptionResources.PositiveInegerExpected);
            }
            if (factory == null) {
                throw new ArgumentNullException("factory", ExceptionResources.NullParameterUsed);
            }
            if (EnsureListCountAtLeast(list, count, factory)) {
                return true;
            }
            // At this point growing was not needed, so Count is at least count. Equality means the
            // list is already the right size.
            if (list.Count <= count) {
                return false;
            }
            List<T> concreteList = list as List<T>;
            if (concreteList == null) {
                // Removing from the last index down keeps the remaining indices valid during the
                // loop. For example, with 5 items and count 2, indices 4, 3 and 2 are removed.
                for (int index = list.Count - 1; index >= count; index--) {
                    list.RemoveAt(index);
                }
            } else {
                // With 5 items and count 2 this removes 3 items starting at index 2, leaving
                // indices 0 and 1.
                concreteList.RemoveRange(count, list.Count - count);
            }
            return true;
        }

        public static bool ClearIfSet(this System.Windows.DependencyObject dependencyObject, System.Windows.DependencyProperty dependencyProperty) {
            if (dependencyObject == null) {
                throw new ArgumentNullException("dependencyObject", ExceptionResources.ExtensionUsedOnNull);
            }
            if (dependencyProperty == null) {
                throw new ArgumentNullException("dependencyProperty", ExceptionResources.NullParameterUsed);
            }
            // ReadLocalValue sees only a locally set value, so values coming from styles or
            // inheritance count as not set. A binding assigned locally counts as set and is
            // removed by ClearValue.
            if (dependencyObject.ReadLocalValue(dependencyProperty) == System.Windows.DependencyProperty.UnsetValue) {
                return false;
            }
            dependencyObject.ClearValue(dependencyProperty);
            return true;
        }

        public static System.Windows.Media.DoubleCollection Clone(this IEnumerable<double> doubles) {
            if (doubles == null) {
                throw new ArgumentNullException("doubles", ExceptionResources.ExtensionUsedOnNull);
            }
            System.Windows.Media.DoubleCollection result = new System.Windows.Media.DoubleCollection();
            // ToList takes a snapshot first. The List<T>.ForEach instance method then adds each
            // value to the new DoubleCollection in order.
            doubles.ToList().ForEach(result.Add);
            return result;
        }

        /// <summary>
        /// Returns a new list with the same elements in the same order. The elements themselves are
        /// shared with the source, not copied.
        /// </summary>
        public static IList<T> Clone<T>(this IEnumerable<T> list) {
            if (list == null) {
                throw new ArgumentNullException("list", ExceptionResources.ExtensionUsedOnNull);
            }
            List<T> result = new List<T>();
            foreach (T item in list) {
                result.Add(item);
            }
            return result;
        }

        /// <summary>
        /// Non-shapes, and shapes when the flag is false, report their Bounds. Only shapes with the
        /// flag set use ActualBounds.
        /// </summary>
        public static System.Windows.Rect GetActualBounds(this IDiagramItem item, bool isShapeActualBounds = true) {
            IShape shape = item as IShape;
            if (shape == null || !isShapeActualBounds) {
                return item.Bounds;
            }
            return shape.ActualBounds;
        }

        /// <summary>
        /// Starts from Rect.Empty and unions the bounds of each visible item. With no qualifying
        /// item, the result stays Rect.Empty.
        /// </summary>
        public static System.Windows.Rect GetEnclosingBounds(this IEnumerable<IDiagramItem> items, bool isGraphVirtualized = false, bool isShapeActualBounds = true) {
            System.Windows.Rect bounds = System.Windows.Rect.Empty;
            foreach (IDiagramItem item in items.Where(s => s.IsVisible(isGraphVirtualized))) {
                System.Windows.Rect itemBounds = item.GetActualBounds(isShapeActualBounds);
                // An item whose bounds are all zero (X, Y, Width and Height) is skipped. It
                // therefore cannot pull the union toward the origin.
                if (itemBounds.X != 0d || itemBounds.Y != 0d || itemBounds.Width != 0d || itemBounds.Height != 0d) {
                    bounds.Union(itemBounds);
                }
            }
            return bounds;
        }

        [System.Obsolete("Do not use this method. Use Telerik.Windows.Controls.DependencyExtensions instead")]
        public static bool IsLocalValueSet(this System.Windows.DependencyObject dependencyObject, System.Windows.DependencyProperty property) {
            return dependencyObject.ReadLocalValue(property) != System.Windows.DependencyProperty.UnsetValue;
        }

        /// <summary>
        /// Without virtualization, only items whose Visibility is exactly Visible count, so Hidden
        /// and Collapsed items are both left out. With virtualization, only the virtualization
        /// state matters, and anything not Collapsed counts.
        /// </summary>
        internal static bool IsVisible(this IDiagramItem item, bool isGraphVirtualized) {
            if (!isGraphVirtualized) {
                return item.Visibility == System.Windows.Visibility.Visible;
            }
            return item.VirtualizationState != ItemVisibility.Collapsed;
        }
    }

    public static class IGraphExtensions {
        /// <summary>
        /// Shapes and connections are measured separately, both with shape actual bounds, and then
        /// combined with Utils.Union. A category turned off by its flag contributes Rect.Empty.
        /// </summary>
        public static System.Windows.Rect CalculateEnclosingBounds(this IGraph graph, bool includeShapes = true, bool includeConnections = true) {
            System.Windows.Rect shapesBounds = System.Windows.Rect.Empty;
            System.Windows.Rect connectionsBounds = System.Windows.Rect.Empty;
            bool isVirtualizing = graph.IsVirtualizing;
            if (includeShapes) {
                shapesBounds = CommonExtensions.GetEnclosingBounds(graph.Shapes, isVirtualizing, true);
            }
            if (includeConnections) {
                connectionsBounds = CommonExtensions.GetEnclosingBounds(graph.Connections, isVirtualizing, true);
            }
            return Utils.Union(shapesBounds, connectionsBounds);
        }

        public static IEnumerable<IDiagramItem> DiagramItems(this IGraph graph) {
            // Union yields distinct items, so an object appearing in both lists is returned once.
            return graph.Shapes.OfType<IDiagramItem>().Union(graph.Connections.OfType<IDiagramItem>());
        }

        /// <summary>
        /// Returns connections that leave one of the given shapes and end at another of them. The
        /// shapes sequence is enumerated once per outgoing connection as well, so it should be safe
        /// to enumerate more than once.
        /// </summary>
        public static IEnumerable<IConnection> GetConnectionsInSubGraph(this IGraph graph, IEnumerable<IShape> shapes) {
            return shapes.SelectMany(s => graph.GetOutgoingConnectionsForShape(s)).Where(c => Enumerable.Contains(shapes, c.Target));
        }

        public static IEnumerable<IConnection> GetConnectionsForShape(this IGraph graph, IShape shape) {
            // A connection whose source and target are both this shape is yielded once, because
            // the predicate is tested once per connection.
            return graph.Connections.Where(x => x.Target == shape || x.Source == shape);
        }

        /// <summary>
        /// For a container, also collects the connections of each child shape, descending into
        /// nested containers. Union removes duplicates, such as a connection between two children
        /// that each child reports.
        /// </summary>
        public static IEnumerable<IConnection> GetConnectionsForShapeRecursively(this IGraph graph, IShape shape) {
            IContainerShape container = shape as IContainerShape;
            IEnumerable<IConnection> connections = graph.GetConnectionsForShape(shape);
            if (container != null) {
                connections = connections.Union(container.Children.OfType<IShape>().SelectMany(s => graph.GetConnectionsForShapeRecursively(s)));
            }
            return connections;
        }

        public static IEnumerable<IConnection> GetIncomingConnectionsForShape(this IGraph graph, IShape shape) {
            return graph.Connections.Where(x => x.Target == shape);
        }

        public static IEnumerable<IConnection> GetOutgoingConnectionsForShape(this IGraph graph, IShape shape) {
            return graph.Connections.Where(x => x.Source == shape);
        }
    }

    public static class GroupExtensions {
        public static System.Windows.Rect GetBounds(this IGroup group) {
            // Measures every nested item using plain Visibility, since virtualization is passed as
            // false, and shape actual bounds.
            return CommonExtensions.GetEnclosingBounds(GetItemsRecursively(group), false, true);
        }

        /// <summary>
        /// Gathers the diagram items directly in the group plus those in every nested group, at any
        /// depth. Union keeps each item once, and a null group gives an empty sequence.
        /// </summary>
        public static IEnumerable<IDiagramItem> GetItemsRecursively(this IGroup group) {
            if (group == null) {
                return Enumerable.Empty<IDiagramItem>();
            }
            return group.Items.OfType<IDiagramItem>().Union(group.Items.OfType<IGroup>().SelectMany(g => GetItemsRecursively(g)));
        }

        public static IEnumerable<IGroupable> GetSingleItems(this IGroup group) {
            // Filters the group's own Items list, keeping only entries whose ParentGroup is null.
            return group.Items.Where(i => i.ParentGroup == null);
        }

        public static IEnumerable<IDiagramItem> GetItems(this IGroup group) {
            return group.Items.OfType<IDiagramItem>();
        }

        public static IEnumerable<IGroup> GetGroups(this IGroup group) {
            return group.Items.OfType<IGroup>();
        }

        /// <summary>
        /// A null group makes this a no-op. Except skips items already in the group and also
        /// collapses duplicates in the arguments, so each item is added once. Each added item then
        /// has its ParentGroup set to this group.
        /// </summary>
        public static void AddToGroup(this IGroup group, params IGroupable[] items) {
            if (group != null) {
                foreach (IGroupable item in items.Except(group.Items)) {
                    group.Items.Add(item);
                    item.ParentGroup = group;
                }
            }
        }

        /// <summary>
        /// A null group makes this a no-op. Intersect limits removal to arguments that are current
        /// members, each handled once.
        /// </summary>
        public static void RemoveFromGroup(this IGroup group, params IGroupable[] items) {
            if (group != null) {
                foreach (IGroupable item in items.Intersect(group.Items)) {
                    group.Items.Remove(item);
                }
            }
        }

        /// <summary>
        /// Sets the flag on each diagram item directly in this group, then recurses into each
        /// subgroup, so every nested item gets the same value.
        /// </summary>
        public static void SelectRecursivly(this IGroup group, bool isSelected) {
            CommonExtensions.ForEach(group.Items.OfType<IDiagramItem>(), i => i.IsSelected = isSelected);
            CommonExtensions.ForEach(group.Items.OfType<IGroup>(), g => SelectRecursivly(g, isSelected));
        }

        /// <summary>
        /// Walks up from item1's parent group and returns the first group whose recursive contents
        /// hold item2. Returns null when either item has no parent group or the top is reached
        /// first. Item1's parent is checked first, and then each group above it in turn.
        /// </summary>
        public static IGroup GetSupremumGroup(this IGroupable item1, IDiagramItem item2) {
            if (item1.ParentGroup == null || item2.ParentGroup == null) {
                return null;
            }
            // Siblings share their parent, so this returns without enumerating any group contents.
            if (item1.ParentGroup == item2.ParentGroup) {
                return item1.ParentGroup;
            }
            IGroup current = item1.ParentGroup;
            // Contains searches recursively, so item2 may be nested at any depth below item1's
            // parent. For example, item1 in G1 and item2 in G3, both inside G2: G1 does not
            // contain item2, so the loop moves to G2, which does, and G2 is returned.
            if (Contains(current, item2)) {
                return current;
            }
            // Each pass moves one level up, so the loop ends at the first ancestor holding item2
            // or at a group with no parent.
            while (true) {
                IGroup parent = current.ParentGroup;
                if (parent == null) {
                    return null;
                }
                if (Contains(parent, item2)) {
                    return parent;
                }
                current = parent;
            }
        }

        /// <summary>
        /// Membership counts at any nesting depth, because it checks the full recursive item list.
        /// </summary>
        public static bool Contains(this IGroup group, IDiagramItem item) {
            return Enumerable.Contains(GetItemsRecursively(group), item);
        }
    }

    public struct HslColor {
        public double Hue { get; set; }
        public double Saturation { get; set; }
        public double Luminance { get; set; }

        public static bool operator ==(HslColor color1, HslColor color2) {
            // Components are compared with exact double equality, with no tolerance.
            return color1.Hue == color2.Hue && color1.Saturation == color2.Saturation && color1.Luminance == color2.Luminance;
        }

        public static bool operator !=(HslColor color1, HslColor color2) {
            return !(color1 == color2);
        }

        public override bool Equals(object obj) {
            return obj is HslColor && this == (HslColor)obj;
        }

        public override int GetHashCode() {
            return base.GetHashCode() ^ (int)Hue ^ (int)Saturation ^ (int)Luminance;
        }
    }

    public struct ManipulationPointData {
        /// <summary>
        /// Chaining to this() zero-initializes the struct so the auto-properties can be assigned in
        /// the constructor.
        /// </summary>
        public ManipulationPointData(System.Windows.Point point, ManipulationPointType pointType) : this() {
            Point = point;
            PointType = pointType;
        }

        public System.Windows.Point Point { get; private set; }
        public ManipulationPointType PointType { get; private set; }

        public static bool operator ==(ManipulationPointData point1, ManipulationPointData point2) {
            // Two points are equal only when both coordinates and the point type all match
            // exactly.
            return point1.Point.X == point2.Point.X && point1.Point.Y == point2.Point.Y && point1.PointType == point2.PointType;
        }

        public static bool operator !=(ManipulationPointData point1, ManipulationPointData point2) {
            return !(point1 == point2);
        }

        public override bool Equals(object obj) {
            if (obj == null || !(obj is ManipulationPointData)) {
                return false;
            }
            ManipulationPointData other = (ManipulationPointData)obj;
            return Point.X.Equals(other.Point.X) && Point.Y.Equals(other.Point.Y) && PointType == other.PointType;
        }

        public override int GetHashCode() {
            return Point.X.GetHashCode() ^ Point.Y.GetHashCode() ^ PointType.GetHashCode();
        }
    }

    public struct MatchingInfo {
        /// <summary>
        /// Only the delta constructor creates this list. Copies of the struct share the same list
        /// instance, so a point added through one copy is seen by all of them.
        /// </summary>
        private readonly List<double> matchingPoint;

        public MatchingInfo(double delta) : this() {
            Delta = delta;
            matchingPoint = new List<double>();
        }

        public double Delta { get; set; }

        public IEnumerable<double> MatchingPoints {
            get { return matchingPoint; }
        }

        public void AddMatchingPoint(double matchingPoint) {
            this.matchingPoint.Add(matchingPoint);
        }
    }

    /// <summary>
    /// Compares moving items with fixed items and returns the offset along X and Y that aligns the
    /// nearest edges, together with guide lines for each aligned coordinate.
    /// </summary>
    public class SnappingEngine {
        public SnappingEngine() {
        }

        internal SnappingInfo CalculateItemsToItemsSnapping(IEnumerable<SnappingItem> dynamicItems, IEnumerable<SnappingItem> staticItems, double snapDeltaX, double snapDeltaY, System.Windows.Point fallbackSnapping) {
            // Missing or empty inputs give SnappingInfo.Empty, whose deltas are all NaN and whose
            // line lists are empty.
            if (dynamicItems == null || staticItems == null || dynamicItems.Count() <= 0 || staticItems.Count() <= 0) {
                return SnappingInfo.Empty;
            }
            // NaN marks that no candidate within the threshold has been found yet on that axis.
            double bestDeltaX = double.NaN;
            double bestDeltaY = double.NaN;
            List<LightweightSnappingLine> verticalLines = new List<LightweightSnappingLine>();
            List<LightweightSnappingLine> horizontalLines = new List<LightweightSnappingLine>();
            foreach (SnappingItem dynamicItem in dynamicItems) {
                foreach (SnappingItem staticItem in staticItems) {
                    MatchingInfo verticalMatching = GetVerticalMatchingOverride(dynamicItem, staticItem);
                    double absoluteDeltaX = Math.Abs(verticalMatching.Delta);
                    // Math.Abs of a NaN delta fails this comparison, so such a match never snaps.
                    // A strictly smaller offset replaces the best one and discards lines gathered
                    // for the old one.
                    if (absoluteDeltaX < snapDeltaX) {
                        // An offset of the same size but opposite sign, for example -5 after +5,
                        // is not strictly smaller and does not replace the best.
                        if (absoluteDeltaX < Math.Abs(bestDeltaX) || double.IsNaN(bestDeltaX)) {
                            bestDeltaX = verticalMatching.Delta;
                            verticalLines.Clear();
                        }
                        // Lines are kept only for pairs whose delta matches the current best.
                        // Several item pairs aligning by the same offset therefore all contribute
                        // guide lines.
                        if (Utils.IsEqual(verticalMatching.Delta, bestDeltaX)) {
                            foreach (double point in verticalMatching.MatchingPoints) {
                                verticalLines.Add(new LightweightSnappingLine(point, dynamicItem.CurrentBounds, staticItem.CurrentBounds));
                            }
                        }
                    }
                    MatchingInfo horizontalMatching = GetHorizontalMatchingOverride(dynamicItem, staticItem);
                    double absoluteDeltaY = Math.Abs(horizontalMatching.Delta);
                    if (absoluteDeltaY < snapDeltaY) {
                        if (absoluteDeltaY < Math.Abs(bestDeltaY) || double.IsNaN(bestDeltaY)) {
                            bestDeltaY = horizontalMatching.Delta;
                            horizontalLines.Clear();
                        }
                        if (Utils.IsEqual(horizontalMatching.Delta, bestDeltaY)) {
                            foreach (double point in horizontalMatching.MatchingPoints) {
                                horizontalLines.Add(new LightweightSnappingLine(point, dynamicItem.CurrentBounds, staticItem.CurrentBounds));
                            }
                        }
                    }
                }
            }
            // When nothing snapped on an axis, the caller's fallback value is used for that axis,
            // and no lines exist for it.
            double finalSnappingX = double.IsNaN(bestDeltaX) ? fallbackSnapping.X : bestDeltaX;
            double finalSnappingY = double.IsNaN(bestDeltaY) ? fallbackSnapping.Y : bestDeltaY;
            List<VerticalSnappingLine> verticalSnappingLines = CreateVerticalSnappingLines(verticalLines);
            List<HorizontalSnappingLine> horizontalSnappingLines = CreateHorizontalSnappingLines(horizontalLines);
            // Every line receives the final X and Y offsets. Width and height are NaN because this
            // path only moves items and does not resize them.
            verticalSnappingLines.ForEach(line => line.ApplySnap(finalSnappingX, finalSnappingY, double.NaN, double.NaN));
            horizontalSnappingLines.ForEach(line => line.ApplySnap(finalSnappingX, finalSnappingY, double.NaN, double.NaN));
            return new SnappingInfo(finalSnappingX, finalSnappingY, double.NaN, double.NaN, verticalSnappingLines, horizontalSnappingLines);
        }

        /// <summary>
        /// Delta is the static edge minus the moving edge, so adding it to the moving item aligns
        /// the pair. For example, static Left 100 and Right 200 against moving Left 95 and Right
        /// 145 give candidates 5, -45, 105 and 55. The left-side choice is 5 and the right-side
        /// choice is 55, so the result is Delta 5 with matching point 100.
        /// </summary>
        protected virtual MatchingInfo GetVerticalMatchingOverride(SnappingItem itemToSnap, SnappingItem staticItem) {
            MatchingInfo result = new MatchingInfo(double.NaN);
            System.Windows.Rect staticBounds = staticItem.CurrentBounds;
            System.Windows.Rect dynamicBounds = itemToSnap.CurrentBounds;
            double leftToLeft = staticBounds.Left - dynamicBounds.Left;
            double leftToRight = staticBounds.Left - dynamicBounds.Right;
            double rightToLeft = staticBounds.Right - dynamicBounds.Left;
            double rightToRight = staticBounds.Right - dynamicBounds.Right;
            // Each static edge is paired with whichever moving edge is closer. On a tie in
            // absolute value, the second option is taken.
            double leftDelta = Math.Abs(leftToLeft) < Math.Abs(leftToRight) ? leftToLeft : leftToRight;
            double rightDelta = Math.Abs(rightToLeft) < Math.Abs(rightToRight) ? rightToLeft : rightToRight;
            // When both static edges need the same offset, both edges are reported as matching
            // points.
            if (leftDelta == rightDelta) {
                result.Delta = leftDelta;
                result.AddMatchingPoint(staticBounds.Left);
                result.AddMatchingPoint(staticBounds.Right);
            } else if (Math.Abs(rightDelta) < Math.Abs(leftDelta)) {
                result.Delta = rightDelta;
                result.AddMatchingPoint(staticBounds.Right);
            } else {
                result.Delta = leftDelta;
                result.AddMatchingPoint(staticBounds.Left);
            }
            return result;
        }

        /// <summary>
        /// This is the same scheme as the vertical matching, applied to Top and Bottom, so Delta
        /// here is an offset along Y.
        /// </summary>
        protected virtual MatchingInfo GetHorizontalMatchingOverride(SnappingItem itemToSnap, SnappingItem staticItem) {
            MatchingInfo result = new MatchingInfo(double.NaN);
            System.Windows.Rect staticBounds = staticItem.CurrentBounds;
            System.Windows.Rect dynamicBounds = itemToSnap.CurrentBounds;
            double topToTop = staticBounds.Top - dynamicBounds.Top;
            double topToBottom = staticBounds.Top - dynamicBounds.Bottom;
            double bottomToTop = staticBounds.Bottom - dynamicBounds.Top;
            double bottomToBottom = staticBounds.Bottom - dynamicBounds.Bottom;
            double topDelta = Math.Abs(topToTop) < Math.Abs(topToBottom) ? topToTop : topToBottom;
            double bottomDelta = Math.Abs(bottomToTop) < Math.Abs(bottomToBottom) ? bottomToTop : bottomToBottom;
            if (topDelta == bottomDelta) {
                result.Delta = topDelta;
                result.AddMatchingPoint(staticBounds.Top);
                result.AddMatchingPoint(staticBounds.Bottom);
            } else if (Math.Abs(bottomDelta) < Math.Abs(topDelta)) {
                result.Delta = bottomDelta;
                result.AddMatchingPoint(staticBounds.Bottom);
            } else {
                result.Delta = topDelta;
                result.AddMatchingPoint(staticBounds.Top);
            }
            return result;
        }

        /// <summary>
        /// Merges lightweight lines whose X coordinates Utils.IsEqual treats as equal into one
        /// VerticalSnappingLine, keeping first-seen order. For example, two matches at x = 100 from
        /// different fixed items become one line holding two snapped pairs.
        /// </summary>
        private static List<VerticalSnappingLine> CreateVerticalSnappingLines(List<LightweightSnappingLine> lightweightVerticalLines) {
            List<VerticalSnappingLine> result = new List<VerticalSnappingLine>();
            foreach (LightweightSnappingLine lightweightVerticalLine in lightweightVerticalLines) {
                LightweightSnappingLine current = lightweightVerticalLine;
                VerticalSnappingLine snappingLine = result.FirstOrDefault(line => Utils.IsEqual(line.X, current.Coordinate));
                if (snappingLine == null) {
                    snappingLine = new VerticalSnappingLine(current.Coordinate);
                    result.Add(snappingLine);
                }
                snappingLine.AddSnappedPair(current.DynamicBounds, current.StaticBounds);
            }
            return result;
        }

        /// <summary>
        /// Merges lightweight lines whose Y coordinates Utils.IsEqual treats as equal into one
        /// HorizontalSnappingLine, with one snapped pair per match.
        /// </summary>
        private static List<HorizontalSnappingLine> CreateHorizontalSnappingLines(List<LightweightSnappingLine> lightweightHorizontalLines) {
            List<HorizontalSnappingLine> result = new List<HorizontalSnappingLine>();
            foreach (LightweightSnappingLine lightweightHorizontalLine in lightweightHorizontalLines) {
                LightweightSnappingLine current = lightweightHorizontalLine;
                HorizontalSnappingLine snappingLine = result.FirstOrDefault(line => Utils.IsEqual(line.Y, current.Coordinate));
                if (snappingLine == null) {
                    snappingLine = new HorizontalSnappingLine(current.Coordinate);
                    result.Add(snappingLine);
                }
                snappingLine.AddSnappedPair(current.DynamicBounds, current.StaticBounds);
            }
            return result;
        }

        /// <summary>
        /// Holds one matched edge coordinate with the two rectangles that produced it until the
        /// lines are merged.
        /// </summary>
        private struct LightweightSnappingLine {
            public LightweightSnappingLine(double coordinate, System.Windows.Rect dynamicBounds, System.Windows.Rect staticBounds) : this() {
                Coordinate = coordinate;
                DynamicBounds = dynamicBounds;
                StaticBounds = staticBounds;
            }

            internal double Coordinate { get; private set; }
            internal System.Windows.Rect DynamicBounds { get; private set; }
            internal System.Windows.Rect StaticBounds { get; private set; }
        }

        internal sealed class SnappingInfo {
            static SnappingInfo() {
                // The shared Empty instance has all four deltas set to NaN and empty line lists.
                Empty = new SnappingInfo(double.NaN, double.NaN, double.NaN, double.NaN, null, null);
            }

            internal SnappingInfo(double deltaX, double deltaY, double deltaWidth, double deltaHeight, List<VerticalSnappingLine> verticalSnappingLines, List<HorizontalSnappingLine> horizontalSnappingLines) {
                DeltaX = deltaX;
                DeltaY = deltaY;
                DeltaWidth = deltaWidth;
                DeltaHeight = deltaHeight;
                // Null line lists become empty lists, so callers can iterate these lists without
                // null checks.
                VerticalSnappingLines = verticalSnappingLines ?? new List<VerticalSnappingLine>();
                HorizontalSnappingLines = horizontalSnappingLines ?? new List<HorizontalSnappingLine>();
            }

            internal static SnappingInfo Empty { get; private set; }
            internal double DeltaX { get; private set; }
            internal double DeltaY { get; private set; }
            internal double DeltaWidth { get; private set; }
            internal double DeltaHeight { get; private set; }
            internal List<VerticalSnappingLine> VerticalSnappingLines { get; private set; }
            internal List<HorizontalSnappingLine> HorizontalSnappingLines { get; private set; }
        }
    }

    public sealed class ConnectionLayoutState {
        /// <summary>
        /// Has no default value, so Points is null until a caller assigns it.
        /// </summary>
        public IList<System.Windows.Point> Points { get; set; }
        public ConnectionLayoutState() {
        }
    }
}
