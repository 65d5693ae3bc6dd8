/*
 * Computes positions for the nodes of a tree graph in several arrangements: left, right, up and
 * down trees, horizontal and vertical mind maps, a tip-over tree and a radial tree. The public
 * Layout copies each shape's position and bounds into its node data, makes the root the static
 * Center, and the private Layout picks an arrangement from Settings.TreeLayoutType. The straight
 * arrangements stamp a direction and a children layout over the tree, then Measure computes every
 * subtree size into Data.Size. Only after that does the recursive private Layout place nodes
 * top-down from those sizes, so measuring must always come first. The radial arrangement instead
 * weights subtrees with CalculateAngularWidth and splits an angle range between them in
 * RadialLayout.
 */
namespace Telerik.Windows.Diagrams.Core
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Windows;
    using Telerik.Windows.Diagrams.Core.Properties;

    /// <summary>
    /// Represents a processor which contains calculations for tree layout in eight different directions.
    /// </summary>
    public class TreeLayoutProcessor
    {
        /// <summary>
        /// Backing field for Center. It is static, so every processor instance shares it, and each
        /// run of the public Layout overwrites it.
        /// </summary>
        private static Node<TreeLayoutData, object> center;
        /// <summary>
        /// Graph handed to the most recent public Layout call. SetChildrenDirection and
        /// SetChildrenLayout traverse through it, so they depend on Layout having assigned it
        /// first.
        /// </summary>
        private Graph<TreeLayoutData, object> graph;
        /// <summary>
        /// Deepest level reached by CalculateAngularWidth. LayoutRadialTree resets it to 0 before
        /// each radial pass and only calls RadialLayout when it ends up above 0.
        /// </summary>
        private int maxDepth;
        /// <summary>
        /// Center's location captured at the start of a radial pass; SetPolarLocation offsets every
        /// node from this point.
        /// </summary>
        private Point origin;
        /// <summary>
        /// Root last seen by CalculateAngularBounds. LayoutRadialTree clears it so each radial pass
        /// starts without a previous root.
        /// </summary>
        private Node<TreeLayoutData, object> previousRoot;
        /// <summary>
        /// Start of the angular range written by CalculateAngularBounds; theta2 is always theta1
        /// plus 2π.
        /// </summary>
        private double theta1;
        private double theta2;

        /// <summary>
        /// Initializes a new instance of the <see cref="TreeLayoutProcessor" /> class.
        /// </summary>
        /// <param name="settings">The settings.</param>
        public TreeLayoutProcessor(TreeLayoutSettings settings = null)
        {
            // A null argument is replaced with default settings, so Settings is never null after
            // construction.
            this.Settings = settings ?? new TreeLayoutSettings();
        }

        /// <summary>
        /// Gets or sets the center node of the tree layout.
        /// </summary>
        public static Node<TreeLayoutData, object> Center
        {
            get
            {
                return center;
            }

            set
            {
                // Only the outgoing center loses its IsRoot flag; the incoming value's flag is
                // left as it was.
                if (center != null)
                {
                    center.IsRoot = false;
                }

                center = value;
            }
        }

        private TreeLayoutSettings Settings { get; set; }

        /// <summary>
        /// Traverses the node in depth-first fashion.
        /// </summary>
        /// <param name="node">The node to start the traversal.</param>
        /// <param name="action">The action; should be visit method.</param>
        [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1615:ElementReturnValueMustBeDocumented", Justification = "This method visits nodes in the sub-tree starting from the root.")]
        public static void DepthFirstTraversal(Node<TreeLayoutData, object> node, Action<Node<TreeLayoutData, object>> action)
        {
            // Pre-order: the action runs on a node before any of its descendants.
            action.Invoke(node);
            if (node.Children.Any())
            {
                var stack = new Stack<Node<TreeLayoutData, object>>();

                // Children are pushed in their stored order, so the stack pops them last-to-first.
                // For children B, C of A, the visit order is A, C, B. Each popped child recurses,
                // so the recursion depth grows with the height of the tree. There is no visited
                // set, so a node reachable along two paths is visited once per path.
                node.Children.ToList().ForEach(stack.Push);

                while (stack.Count > 0)
                {
                    var top = stack.Pop();
                    DepthFirstTraversal(top, action);
                }
            }
        }

        /// <summary>
        /// Gets all nodes in a sub-tree, including that sub-tree's root node.
        /// </summary>
        /// <param name="shape">A node whose subtree is to be located.</param>
        /// <returns>A list of nodes.</returns>
        public static IList<Node<TreeLayoutData,object>> Subtree(Node<TreeLayoutData,object> shape)
        {
            if (shape == null)
            {
                throw new ArgumentNullException("shape");
            }

            // Results come in the pre-order of DepthFirstTraversal with siblings reversed. For A
            // with children B and C, the list is A, C, B, and the start node is always first.
            List<Node<TreeLayoutData, object>> result = new List<Node<TreeLayoutData, object>>();
            Action<Node<TreeLayoutData,object>> visit = result.Add;
            TreeLayoutProcessor.DepthFirstTraversal(shape, visit);
            return result;
        }

        /// <summary>
        /// Performs the layout of a TreeGraph.
        /// </summary>
        /// <param name="treeGraph">The tree graph.</param>
        /// <param name="root">The root node.</param>
        /// <param name="layoutSettings">The layout settings.</param>
        /// <exception cref="System.InvalidOperationException">The root does not belong to the supplied graph</exception>
        public void Layout(Graph<TreeLayoutData, object> treeGraph, Node<TreeLayoutData, object> root,
                           TreeLayoutSettings layoutSettings = null)
        {
            // The graph is stored before the empty check, so even an empty graph replaces the one
            // used by SetChildrenDirection and SetChildrenLayout.
            this.graph = treeGraph;

            // A graph with no nodes returns before Settings or Center are touched and before the
            // root is validated.
            if (this.graph.Nodes == null || this.graph.Nodes.Count == 0)
            {
                return;
            }

            // Precedence is the argument, then the settings already held, then new defaults.
            this.Settings = layoutSettings ?? this.Settings ?? new TreeLayoutSettings();

            if (!this.graph.Nodes.Contains(root))
            {
                throw new InvalidOperationException(ExceptionResources.RootNotInGraph);
            }

            // Assigning the static Center clears IsRoot on whatever node was the center before.
            Center = root;

            // Nodes without a shape keep their existing Data values; only shape-backed nodes are
            // refreshed.
            List<Node<TreeLayoutData, object>> nodes =
                this.graph.Nodes.Where(n => n.AssociatedShape != null).ToList();
            nodes.ForEach(n =>
            {
                // Location takes the shape's Position and NodeSize takes its ActualBounds size.
                // The arrangement methods read Center.Data.Location and NodeSize from here, so
                // this copy must happen before the private Layout.
                n.Data.Location = n.AssociatedShape.Position;
                n.Data.NodeSize = n.AssociatedShape.ActualBounds.ToSize();
            });

            // Dispatches to the arrangement selected by Settings.TreeLayoutType, using the static
            // Center.
            this.Layout();
        }

        /// <summary>
        /// Measures the size of a node.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="givenSize">Position available for layout shape.</param>
        /// <returns>A value of type <see cref="Size" />.</returns>
        public Size Measure(Node<TreeLayoutData, object> node, Size givenSize)
        {
            // resWidth and resHeight stay 0 unless a branch below sets them. That matters for
            // SectorAngle at the end, which is built from them rather than from result.
            double resWidth = 0;
            double resHeight = 0;
            Size stepResult;
            Size result = new Size(0, 0);

            // Measurements use the shape's ActualBounds directly, not the copied Data.NodeSize.
            double width = node.AssociatedShape.ActualBounds.Width;
            double height = node.AssociatedShape.ActualBounds.Height;

            // The node must have exactly one parent. A root with no parents cannot be measured,
            // which is why the arrangement methods measure Center's children and never Center
            // itself.
            if (!node.Parents.Any() || node.Parents.Count() > 1)
            {
                throw new InvalidOperationException(ExceptionResources.NodeNotInSpanningTree);
            }

            var parent = node.Parents.First();

            // An undefined direction is inherited from the parent. Directions stamped by
            // SetChildrenDirection are left unchanged.
            if (node.Data.TreeDirection == TreeDirection.Undefined)
            {
                node.Data.TreeDirection = parent.Data.TreeDirection;
            }

            // The givenSize parameter is only passed down to recursive calls; nothing in this
            // method reads it.
            var childrenLayout = node.Data.ChildrenLayout;
            if (!node.Children.Any())
            {
                // A leaf takes its shape size, with a zero width replaced by 50 and a zero height
                // by 25. A 0×0 shape therefore measures as 50×25. This branch leaves resWidth and
                // resHeight at 0, so a leaf's SectorAngle becomes 0.
                result = new Size(Math.Abs(width - 0) < Double.Epsilon ? 50 : width,
                                       Math.Abs(height - 0) < Double.Epsilon ? 25 : height);
            }
            else if (node.Children.Count() == 1)
            {
                // With exactly one child, the subtree is the node plus that child's measured
                // subtree, combined according to direction and children layout.
                switch (node.Data.TreeDirection)
                {
                    case TreeDirection.Radial:
                        stepResult = this.Measure(node.Children.First(), givenSize);
                        // The cosine term can be negative, so the width can shrink as well as grow
                        // with AngleToParent. The height term uses the absolute value of the sine
                        // and can only add.
                        resWidth = width + (this.Settings.RadialSeparation * Math.Cos(node.Data.AngleToParent)) + stepResult.Width;
                        resHeight = height + Math.Abs(this.Settings.RadialSeparation * Math.Sin(node.Data.AngleToParent)) + stepResult.Height;
                        break;
                    case TreeDirection.Left:
                    case TreeDirection.Right:
                    
                        switch (childrenLayout)
                        {
                            // The TopAlignedWithParent and BottomAlignedWithParent cases do not
                            // recurse, so the result is 0×0 and the children get no Data.Size from
                            // this call.
                            case ChildrenLayout.TopAlignedWithParent:
                            case ChildrenLayout.BottomAlignedWithParent:
                                break;
                            case ChildrenLayout.Underneath:
                                stepResult = this.Measure(node.Children.First(), givenSize);
                                // For Underneath, the child column sits to the side of the node,
                                // shifted by the horizontal offset, and below it after the top
                                // offset. Both dimensions add up.
                                resWidth = width + stepResult.Width + this.Settings.UnderneathHorizontalOffset;
                                resHeight = height + this.Settings.UnderneathVerticalTopOffset + stepResult.Height;
                                break;
                            case ChildrenLayout.Default:
                                stepResult = this.Measure(node.Children.First(), givenSize);
                                // Default left/right puts the child beside the node across the
                                // horizontal separation; the height is whichever of the two is
                                // taller.
                                resWidth = width + this.Settings.HorizontalSeparation + stepResult.Width;
                                resHeight = Math.Max(height, stepResult.Height);
                                break;
                            default:
                                throw new ArgumentOutOfRangeException("node");
                        }

                        break;
                    case TreeDirection.Up:
                    case TreeDirection.Down:
                        switch (childrenLayout)
                        {
                            case ChildrenLayout.TopAlignedWithParent:
                            case ChildrenLayout.BottomAlignedWithParent:
                                break;
                            case ChildrenLayout.Underneath:
                                stepResult = this.Measure(node.Children.First(), givenSize);
                                // For Underneath in up/down trees, the child is indented under the
                                // node, so the width is the larger of the node width and the
                                // indented child width.
                                resWidth = Math.Max(width, stepResult.Width + this.Settings.UnderneathHorizontalOffset);
                                resHeight = height + this.Settings.UnderneathVerticalTopOffset + stepResult.Height;
                                break;
                            case ChildrenLayout.Default:
                                stepResult = this.Measure(node.Children.First(), givenSize);
                                // Default up/down stacks the child below or above across the
                                // vertical separation, and the width is whichever of the two is
                                // wider.
                                resHeight = height + this.Settings.VerticalSeparation + stepResult.Height;
                                resWidth = Math.Max(width, stepResult.Width);
                                break;
                            default:
                                throw new ArgumentOutOfRangeException("node");
                        }

                        break;
                    default:
                        throw new ArgumentOutOfRangeException("node");
                }

                result = new Size(resWidth, resHeight);
            }
            else
            {
                // With several children there is no Radial case, so a radial node with more than
                // one child reaches the default below and throws.
                switch (node.Data.TreeDirection)
                {
                    case TreeDirection.Left:
                    case TreeDirection.Right:
                     
                        switch (childrenLayout)
                        {
                            case ChildrenLayout.TopAlignedWithParent:
                            case ChildrenLayout.BottomAlignedWithParent:
                                break;
                            case ChildrenLayout.Underneath:
                                // Underneath stacks the children vertically under the node. For
                                // node height 20, top offset 10, children 30 and 40 high and
                                // separation 5: 20 + 10 + 35 + 45 − 5 = 105. The width is the
                                // widest indented child, but never less than the node.
                                resWidth = width;
                                resHeight = height + this.Settings.UnderneathVerticalTopOffset;
                                foreach (Node<TreeLayoutData, object> child in node.Children)
                                {
                                    stepResult = this.Measure(child, givenSize);
                                    resWidth = Math.Max(resWidth, stepResult.Width + this.Settings.UnderneathHorizontalOffset);
                                    resHeight += stepResult.Height + this.Settings.UnderneathVerticalSeparation;
                                }

                                // Removes the separation added after the last child, since the
                                // loop adds one per child.
                                resHeight -= this.Settings.UnderneathVerticalSeparation;
                                break;
                            case ChildrenLayout.Default:
                                // Default left/right stacks the children in a column beside the
                                // node. The height is the column alone (children 30 and 40,
                                // separation 10 give 80), so it does not include the node's own
                                // height. The width is the node, the separation and the widest
                                // child.
                                resWidth = width;
                                resHeight = 0;
                                foreach (Node<TreeLayoutData, object> child in node.Children)
                                {
                                    stepResult = this.Measure(child, givenSize);
                                    resWidth = Math.Max(resWidth, width + this.Settings.HorizontalSeparation + stepResult.Width);
                                    resHeight += stepResult.Height + this.Settings.VerticalSeparation;
                                }

                                // Drops the trailing separation that the loop added after the last
                                // child.
                                resHeight -= this.Settings.VerticalSeparation;
                                break;
                            default:
                                throw new ArgumentOutOfRangeException("node");
                        }

                        break;
                    case TreeDirection.Up:
                    case TreeDirection.Down:
                        {
                            switch (childrenLayout)
                            {
                                case ChildrenLayout.TopAlignedWithParent:
                                case ChildrenLayout.BottomAlignedWithParent:
                                    break;
                                case ChildrenLayout.Underneath:
                                    // Underneath in up/down trees measures the same way as the
                                    // left/right Underneath case: a column indented below the
                                    // node.
                                    resWidth = width;
                                    resHeight = height + this.Settings.UnderneathVerticalTopOffset;
                                    foreach (Node<TreeLayoutData, object> child in node.Children)
                                    {
                                        stepResult = this.Measure(child, givenSize);
                                        resWidth = Math.Max(resWidth,
                                                            stepResult.Width + this.Settings.UnderneathHorizontalOffset);
                                        resHeight += stepResult.Height + this.Settings.UnderneathVerticalSeparation;
                                    }

                                    resHeight -= this.Settings.UnderneathVerticalSeparation;
                                    break;
                                case ChildrenLayout.Default:
                                    // Default up/down lays the children side by side. The width is
                                    // the sum of their widths plus the gaps between them, and does
                                    // not include the node's own width. The height is the node
                                    // plus the separation plus the tallest child.
                                    resWidth = 0;
                                    resHeight = 0;

                                    foreach (Node<TreeLayoutData, object> child in node.Children)
                                    {
                                        stepResult = this.Measure(child, givenSize);
                                        resWidth += stepResult.Width + this.Settings.HorizontalSeparation;
                                        resHeight = Math.Max(resHeight,
                                                             stepResult.Height + this.Settings.VerticalSeparation + height);
                                    }

                                    // Removes the gap counted after the last child in the row.
                                    resWidth -= this.Settings.HorizontalSeparation;

                                    break;
                                default:
                                    throw new ArgumentOutOfRangeException("node");
                            }

                            break;
                        }

                    default:
                        throw new ArgumentOutOfRangeException("node");
                }

                result = new Size(resWidth, resHeight);
            }

            // Stores half the diagonal of the measured box: √(w²/4 + h²/4). A 60×80 box gives
            // √(900 + 1600) = 50. It is 0 for leaves and for the aligned layouts, because resWidth
            // and resHeight stay 0 there.
            node.Data.SectorAngle = Math.Sqrt((((resWidth * resWidth) / 4) + ((resHeight * resHeight) / 4)));
            // The private Layout reads Data.Size for each child to reserve space, so every subtree
            // must be measured before it is placed.
            node.Data.Size = result;

            return result;
        }

        /// <summary>
        /// Sets the children direction of a node.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="direction">The direction.</param>
        /// <param name="includeStart">if set to <c>true</c> [include start].</param>
        public void SetChildrenDirection(Node<TreeLayoutData, object> node, TreeDirection direction, bool includeStart)
        {
            // Saved so the start node can keep its direction when includeStart is false.
            var originalDirection = node.Data.TreeDirection;

            // Stamps the direction on each node the graph's traversal reaches from the given node,
            // the start node included.
            this.graph.DepthFirstTraversal(s => s.Data.TreeDirection = direction, node);

            ////the first node should not be changed.
            if (!includeStart)
            {
                // Restores the start node after the traversal has overwritten it.
                node.Data.TreeDirection = originalDirection;
            }
        }

        /// <summary>
        /// Sets the layout of children nodes of a specified node.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="layout">The layout.</param>
        /// <param name="includeStart">if set to <c>true</c> the layout of the specified node will also be affected.</param>
        /// <param name="startFromLevel">The level from which the child of specified node.</param>
        public void SetChildrenLayout(Node<TreeLayoutData, object> node, ChildrenLayout layout, bool includeStart, int startFromLevel = 0)
        {
            // Saved so the start node can be restored when includeStart is false.
            ChildrenLayout originalLayout = node.Data.ChildrenLayout;

            if (startFromLevel > 0)
            {
                // Levels are assigned through the graph, starting with the value 0 from the given
                // node.
                this.graph.AssignLevel(node, null, 0);
                this.graph.DepthFirstTraversal(s =>
                {
                    // Only nodes whose assigned Level is at least startFromLevel + 1 change. With
                    // startFromLevel 2, nodes at Level 3 and deeper get the new layout and
                    // shallower ones keep theirs.
                    if (s.Data.Level >= startFromLevel + 1)
                    {
                        s.Data.ChildrenLayout = layout;
                    }
                }, node);
            }
            else
            {
                // With startFromLevel 0 or negative, every reached node gets the layout, with no
                // level assignment.
                this.graph.DepthFirstTraversal(s => s.Data.ChildrenLayout = layout, node);
            }
            
            if (!includeStart)
            {
                node.Data.ChildrenLayout = originalLayout;
            }
        }

        /// <summary>
        /// Orders a node's children by their direction around the node, measured relative to the
        /// direction toward its parent. Without a parent the reference angle is 0, so children are
        /// ordered by plain Atan2 angle. SingleOrDefault throws when the node has more than one
        /// parent.
        /// </summary>
        private static IEnumerable<Node<TreeLayoutData, object>> SortChildren(Node<TreeLayoutData, object> n)
        {
            double parentAngle = 0;
            Node<TreeLayoutData, object> parent = n.Parents.SingleOrDefault();
            if (parent != null)
            {
                var parentLocation = parent.Data.Location;
                var nodeLocation = n.Data.Location;
                parentAngle = Utils.NormalizeAngle(Math.Atan2(parentLocation.Y - nodeLocation.Y, parentLocation.X - nodeLocation.X));
            }

            int count = n.Children.Count();
            if (count == 0)
            {
                // Returns null rather than an empty list for a leaf. RadialLayout only calls this
                // for Center when it has children and for children that have children, so it never
                // iterates a null result.
                return null;
            }

            double[] angles = new double[count];
            int[] indices = new int[count];

            for (int i = 0; i < count; i++)
            {
                var child = n.Children.ElementAt(i);
                var childLocation = child.Data.Location;
                indices[i] = i;
                // Subtracting parentAngle makes the direction toward the parent the zero point
                // before normalizing, so the order starts just past the parent's side.
                angles[i] = Utils.NormalizeAngle(-parentAngle + Math.Atan2(childLocation.Y - n.Data.Location.Y, childLocation.X - n.Data.Location.X));
            }

            // Sorts the angles and applies the same permutation to indices, which then map sorted
            // positions back to child positions.
            Array.Sort(angles, indices);

            var list = new List<Node<TreeLayoutData, object>>();
            var children = n.Children;
            for (int i = 0; i < count; i++)
            {
                list.Add(children.ElementAt(indices[i]));
            }

            return list;
        }

        [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1300:ElementMustBeginWithUpperCaseLetter", Justification = "Reviewed. Suppression is OK here.")]
        private void CalculateAngularBounds(Node<TreeLayoutData, object> r)
        {
            // The first call, or a repeat call for the same root, only records the root and leaves
            // theta1 and theta2 unchanged.
            if (this.previousRoot == null || r == this.previousRoot)
            {
                this.previousRoot = r;
                return;
            }

            Node<TreeLayoutData, object> p = this.previousRoot;
            Node<TreeLayoutData, object> parent;

            // Walks up from the previous root through its single parent until the step whose
            // parent is r, leaving p as r's child on that path. Parents.Single() throws if any
            // node along the way does not have exactly one parent.
            while (true)
            {
                parent = p.Parents.Single();
                if (parent == r)
                {
                    break;
                }
                else if (parent == null)
                {
                    this.previousRoot = r;
                    return;
                }

                p = parent;
            }

            var siblings = SortChildren(r);
            // Adds up the SectorAngle of r's children that come before p in SortChildren order.
            double angularSum = siblings.TakeWhile(n => n != p).Sum(n => n.Data.SectorAngle);
            double radius = r.Data.SectorAngle;
            double parentSector = p.Data.SectorAngle;
            // Turns the sectors before p, plus half of p's own sector, into an angle scaled by r's
            // SectorAngle, and negates it.
            angularSum = -Math.PI * (2 * (angularSum + (parentSector / 2))) / radius;

            var parentLocation = p.Data.Location;
            var nodeLocation = r.Data.Location;

            // Offsets that angle by the direction from r to p, so the range is placed relative to
            // where p sits. theta2 closes a full turn after theta1.
            this.theta1 = angularSum + Math.Atan2(parentLocation.Y - nodeLocation.Y, parentLocation.X - nodeLocation.X);
            this.theta2 = this.theta1 + (2 * Math.PI);
            this.previousRoot = r;
        }

        private double CalculateAngularWidth(Node<TreeLayoutData, object> n, int d)
        {
            {
                // Tracks the deepest level visited; LayoutRadialTree checks this after the
                // recursion.
                if (d > this.maxDepth)
                {
                    this.maxDepth = d;
                }

                double sum = 0;
                double width = 1000;
                double height = 1000;

                // Each level gets a depth-based minimum of √(1000² + 1000²) / d, about 1414.2 at
                // depth 1 and 707.1 at depth 2. The root at depth 0 gets 0.
                double interCircularDirectDistance = d == 0 ? 0 : Math.Sqrt((width * width) + (height * height)) / d;

                if (n.Children.Any())
                {
                    // Post-order: children are weighted first, and a parent's weight is their sum
                    // but never below its depth minimum. A depth-1 node with two leaf children at
                    // depth 2 gets max(1414.2, 707.1 + 707.1) = 1414.2.
                    sum = 0 + n.Children.Sum(c => this.CalculateAngularWidth(c, d + 1));
                    sum = Math.Max(interCircularDirectDistance, sum);
                }
                else
                {
                    sum = interCircularDirectDistance;
                }

                // Overwrites any SectorAngle that Measure may have stored; RadialLayout uses these
                // weights as shares.
                n.Data.SectorAngle = sum;
                return sum;
            }
        }

        /// <summary>
        /// Places node n inside a region whose top-left corner is p and whose size is n's Data.Size
        /// from Measure, then recurses into the children with their own regions. Only
        /// BoundingRectangle's position changes; its size is kept.
        /// </summary>
        private void Layout(Node<TreeLayoutData, object> n, Point p)
        {
            double w, h;
            double x, y;

            w = n.AssociatedShape.ActualBounds.Width;
            h = n.AssociatedShape.ActualBounds.Height;

            // A leaf sits exactly at the corner of its region.
            if (!n.Children.Any())
            {
                n.Data.Location = p;
                n.BoundingRectangle = new Rect(p, n.BoundingRectangle.ToSize());
                return;
            }

            switch (n.Data.TreeDirection)
            {
                case TreeDirection.Left:

                    switch (n.Data.ChildrenLayout)
                    {
                        // The aligned layouts neither move the node nor visit its children, so
                        // that subtree keeps its previous positions.
                        case ChildrenLayout.TopAlignedWithParent:
                        case ChildrenLayout.BottomAlignedWithParent:
                            break;
                        case ChildrenLayout.Underneath:
                            {
                                // Left Underneath keeps the node at the region's corner. Each
                                // child is placed to the left of the node's x, at the child's
                                // shape width plus the horizontal offset, and the children are
                                // stacked downward.
                                var nl = p;
                                n.Data.Location = nl;
                                n.BoundingRectangle = new Rect(nl, n.BoundingRectangle.ToSize());

                                y = p.Y + h + this.Settings.UnderneathVerticalTopOffset;
                                foreach (Node<TreeLayoutData, object> child in n.Children)
                                {
                                    x = nl.X - child.AssociatedShape.ActualBounds.Width - this.Settings.UnderneathHorizontalOffset;
                                    Point loc = new Point(x, y);
                                    this.Layout(child, loc);
                                    y += child.Data.Size.Height + this.Settings.UnderneathVerticalSeparation;
                                }
                            }

                            break;
                        case ChildrenLayout.Default:
                            {
                                // Left Default puts the node at the right edge of its region,
                                // centered vertically. For region 300×100 at (0,0) and a 50×20
                                // shape, the node goes to (250,40).
                                var nl = new Point(
                                    p.X + n.Data.Size.Width - w, p.Y + ((n.Data.Size.Height - h) / 2.0));
                                n.Data.Location = nl;
                                n.BoundingRectangle = new Rect(nl, n.BoundingRectangle.ToSize());

                                // Children form a column whose right edge is the horizontal
                                // separation left of the node. Each child region starts at that
                                // edge minus the child's measured width.
                                x = nl.X - this.Settings.HorizontalSeparation;
                                y = p.Y;
                                foreach (Node<TreeLayoutData, object> child in n.Children)
                                {
                                    var loc = new Point(x - child.Data.Size.Width, y);
                                    this.Layout(child, loc);
                                    y += child.Data.Size.Height + this.Settings.VerticalSeparation;
                                }
                            }

                            break;
                        default:
                            throw new ArgumentOutOfRangeException("n");
                    }

                    break;
                case TreeDirection.Right:
                    switch (n.Data.ChildrenLayout)
                    {
                        case ChildrenLayout.TopAlignedWithParent:
                        case ChildrenLayout.BottomAlignedWithParent:
                            break;
                        case ChildrenLayout.Underneath:
                            {
                                // Right Underneath keeps the node at the corner and indents the
                                // child column to the right of the node's width by the offset,
                                // starting below the node.
                                var nl = p;
                                n.Data.Location = nl;
                                n.BoundingRectangle = new Rect(nl, n.BoundingRectangle.ToSize());

                                x = p.X + w + this.Settings.UnderneathHorizontalOffset;
                                y = p.Y + h + this.Settings.UnderneathVerticalTopOffset;
                                foreach (Node<TreeLayoutData, object> child in n.Children)
                                {
                                    var loc = new Point(x, y);
                                    this.Layout(child, loc);
                                    y += child.Data.Size.Height + this.Settings.UnderneathVerticalSeparation;
                                }
                            }

                            break;
                        case ChildrenLayout.Default:
                            {
                                // Right Default puts the node at the left edge of its region,
                                // centered vertically; the children column starts after the node's
                                // width and the separation.
                                var nl = new Point(p.X, p.Y + ((n.Data.Size.Height - h) / 2.0));
                                n.Data.Location = nl;
                                n.BoundingRectangle = new Rect(nl, n.BoundingRectangle.ToSize());

                                x = p.X + w + this.Settings.HorizontalSeparation;
                                y = p.Y;
                                foreach (Node<TreeLayoutData, object> child in n.Children)
                                {
                                    var loc = new Point(x, y);
                                    this.Layout(child, loc);
                                    y += child.Data.Size.Height + this.Settings.VerticalSeparation;
                                }
                            }

                            break;
                        default:
                            throw new ArgumentOutOfRangeException("n");
                    }

                    break;
                // Up does not look at ChildrenLayout. The node is centered horizontally at the
                // bottom of its region, and the children are placed above it.
                case TreeDirection.Up:
                    {
                        var nl = new Point(p.X + ((n.Data.Size.Width - w) / 2.0), p.Y + n.Data.Size.Height - h);
                        n.Data.Location = nl;
                        n.BoundingRectangle = new Rect(nl, n.BoundingRectangle.ToSize());

                        double totalWidth;
                        // The node's x equals the region's x only when the region is no wider than
                        // the node. In that case the child row is centered under the node: for a
                        // node width 100 and a row width 60, x = p.X + 20. Otherwise the row
                        // starts at the region's left edge.
                        if (Math.Abs(nl.X - p.X) < double.Epsilon)
                        {
                            totalWidth = n.Children.Sum(node => node.Data.Size.Width + this.Settings.HorizontalSeparation);
                            totalWidth -= this.Settings.HorizontalSeparation;
                            x = p.X + ((w - totalWidth) / 2.0);
                        }
                        else
                        {
                            x = p.X;
                        }

                        foreach (Node<TreeLayoutData, object> child in n.Children)
                        {
                            // Each child region ends the vertical separation above the node, so
                            // its top depends on that child's measured height.
                            y = nl.Y - this.Settings.VerticalSeparation - child.Data.Size.Height;

                            var loc = new Point(x, y);
                            this.Layout(child, loc);
                            x += child.Data.Size.Width + this.Settings.HorizontalSeparation;
                        }
                    }

                    break;
                case TreeDirection.Down:
                    switch (n.Data.ChildrenLayout)
                    {
                        case ChildrenLayout.TopAlignedWithParent:
                        case ChildrenLayout.BottomAlignedWithParent:
                            break;
                        case ChildrenLayout.Underneath:
                            {
                                // Down Underneath keeps the node at the corner; the children are
                                // indented by the offset and stacked below the node after the top
                                // offset.
                                var nl = p;
                                n.Data.Location = nl;
                                n.BoundingRectangle = new Rect(nl, n.BoundingRectangle.ToSize());

                                x = p.X + this.Settings.UnderneathHorizontalOffset;
                                y = p.Y + h + this.Settings.UnderneathVerticalTopOffset;
                                foreach (Node<TreeLayoutData, object> child in n.Children)
                                {
                                    var loc = new Point(x, y);
                                    this.Layout(child, loc);
                                    y += child.Data.Size.Height + this.Settings.UnderneathVerticalSeparation;
                                }
                            }

                            break;
                        case ChildrenLayout.Default:
                            {
                                // Down Default centers the node horizontally at the top of its
                                // region, and the children row sits below it after the vertical
                                // separation.
                                var l = new Point(p.X + ((n.Data.Size.Width - w) / 2.0), p.Y);
                                n.Data.Location = l;
                                n.BoundingRectangle = new Rect(l, n.BoundingRectangle.ToSize());

                                double totalWidth;
                                // Same centering rule as the Up case: the row is centered only
                                // when the region is no wider than the node.
                                if (Math.Abs(l.X - p.X) < double.Epsilon)
                                {
                                    totalWidth = n.Children.Sum(node => node.Data.Size.Width + this.Settings.HorizontalSeparation);
                                    totalWidth -= this.Settings.HorizontalSeparation;
                                    x = p.X + ((w - totalWidth) / 2.0);
                                }
                                else
                                {
                                    x = p.X;
                                }

                                foreach (Node<TreeLayoutData, object> child in n.Children)
                                {
                                    y = l.Y + this.Settings.VerticalSeparation + h;
                                    var loc = new Point(x, y);
                                    this.Layout(child, loc);
                                    x += child.Data.Size.Width + this.Settings.HorizontalSeparation;
                                }
                            }
                        
                            break;
                        default:
                            throw new ArgumentOutOfRangeException("n");
                    }

                    break;
                // With direction None, a node with children is left where it was and its children
                // are not visited. Radial is not listed here and falls to the default, which
                // throws.
                case TreeDirection.None:
                    break;
                default:
                    throw new ArgumentOutOfRangeException("n");
            }
        }

        private void Layout()
        {
            // With no center, or a center with no children, nothing is moved.
            if (Center == null)
            {
                return;
            }

            if (!Center.Children.Any())
            {
                ////This root has no children. There is no need to layout
                return;
            }

            var type = this.Settings.TreeLayoutType;
            // Snapshot of the children whose order decides the mind-map split through IndexOf.
            List<Node<TreeLayoutData, object>> children = Center.Children.ToList();
            ////Perform various layout according to Settings.TreeLayoutType.
            switch (type)
            {
                case TreeLayoutType.RadialTree:
                    this.LayoutRadialTree();
                    return;
                case TreeLayoutType.MindmapHorizontal:
                    {
                        // A single child always goes to the right side.
                        var right = Center.Children.ToList();
                        if (Center.Children.Count() == 1)
                        {
                            this.LayoutRight(right);
                            return;
                        }

                        // The first half of the children, rounded down, go left and the rest go
                        // right: 5 children give 2 left and 3 right.
                        int leftcount = (int)Math.Floor(Center.Children.Count() / 2.0);

                        List<Node<TreeLayoutData, object>> left = Center.Children
                                             .Where(s => children.IndexOf(s) < leftcount)
                                             .ToList();
                        right = Center.Children
                                      .Where(s => children.IndexOf(s) >= leftcount)
                                      .ToList();

                        // Each side call re-stamps directions over the whole tree from Center, and
                        // then measures and places only its own children. The left side is already
                        // placed before LayoutRight re-stamps the tree, so its positions are not
                        // affected.
                        this.LayoutLeft(left);
                        this.LayoutRight(right);
                    }

                    break;
                case TreeLayoutType.MindmapVertical:
                    {
                        var down = Center.Children.ToList();
                        if (Center.Children.Count() == 1)
                        {
                            this.LayoutDown(down);
                            return;
                        }

                        // Same split as the horizontal mind map: the first half, rounded down,
                        // goes up and the rest goes down. A single child goes down.
                        int leftcount = (int)Math.Floor(Center.Children.Count() / 2.0);

                        List<Node<TreeLayoutData, object>> up = Center.Children
                                            .Where(s => children.IndexOf(s) < leftcount)
                                            .ToList();
                        down = Center.Children
                                     .Where(s => children.IndexOf(s) >= leftcount)
                                     .ToList();

                        this.LayoutUp(up);
                        this.LayoutDown(down);
                    }

                    break;
                case TreeLayoutType.TreeRight:
                    this.LayoutRight(Center.Children);
                    break;
                case TreeLayoutType.TreeLeft:
                    this.LayoutLeft(Center.Children);
                    break;
                case TreeLayoutType.TreeUp:
                    this.LayoutUp(Center.Children);
                    break;
                case TreeLayoutType.TreeDown:
                    this.LayoutDown(Center.Children);
                    break;
                case TreeLayoutType.TipOverTree:
                    // A negative start level is rejected. A level of 0 makes every node except
                    // Center use Underneath.
                    if (this.Settings.TipOverTreeStartLevel < 0)
                    {
                        throw new ArgumentException("The tip-over level should be a positive integer.");
                    }

                    this.TipOverTree(Center.Children, this.Settings.TipOverTreeStartLevel);
                    break;
                default:
                    // An unrecognized layout type returns without placing anything.
                    return;
            }
        }

        private void LayoutDown(IEnumerable<Node<TreeLayoutData, object>> down)
        {
            // Directions and layouts are reset over the whole tree, keeping Center's own values,
            // before measuring. This is needed because Measure and the private Layout branch on
            // them.
            this.SetChildrenDirection(Center, TreeDirection.Down, false);
            this.SetChildrenLayout(Center, ChildrenLayout.Default, false);

            double width = 0;
            foreach (Node<TreeLayoutData, object> child in down)
            {
                child.Data.TreeDirection = TreeDirection.Down;
                Size size = this.Measure(child, Size.Empty);
                // Sums the subtree widths with one separation per child; the trailing separation
                // is removed after the loop.
                width += size.Width + this.Settings.HorizontalSeparation;
            }

            width -= this.Settings.HorizontalSeparation;
            // Centers the row under Center. For Center at x 0 with width 100, and children 80 and
            // 120 wide with separation 20: width 220, so x = 50 − 110 = −60.
            double x = Center.Data.Location.X + (Center.Data.NodeSize.Width / 2.0) - (width / 2.0);
            double y = Center.Data.Location.Y + this.Settings.VerticalSeparation + Center.Data.NodeSize.Height;

            foreach (Node<TreeLayoutData, object> child in down)
            {
                var loc = new Point(x, y);
                this.Layout(child, loc);
                x += child.Data.Size.Width + this.Settings.HorizontalSeparation;
            }
        }

        private void LayoutLeft(IEnumerable<Node<TreeLayoutData, object>> left)
        {
            // Stamps Left over the tree before measuring so every descendant is measured and
            // placed as a left tree.
            this.SetChildrenDirection(Center, TreeDirection.Left, false);
            this.SetChildrenLayout(Center, ChildrenLayout.Default, false);

            double height = 0, width = 0;
            foreach (Node<TreeLayoutData, object> child in left)
            {
                child.Data.TreeDirection = TreeDirection.Left;
                Size childSize = this.Measure(child, Size.Empty);
                width = Math.Max(width, childSize.Width);
                height += childSize.Height + this.Settings.VerticalSeparation;
            }

            height -= this.Settings.VerticalSeparation;
            // x is the right edge of the child column, a separation left of Center; each child
            // region starts its own width further left.
            double x = Center.Data.Location.X - this.Settings.HorizontalSeparation;
            // The column is centered vertically on Center's copied NodeSize height.
            double y = Center.Data.Location.Y + ((Center.Data.NodeSize.Height - height) / 2.0);

            foreach (Node<TreeLayoutData, object> child in left)
            {
                var loc = new Point(x - child.Data.Size.Width, y);
                this.Layout(child, loc);
                y += child.Data.Size.Height + this.Settings.VerticalSeparation;
            }
        }

        private void LayoutRadialTree()
        {
            // Stamps Radial directions and Default layouts from Center, keeping Center's own
            // values.
            this.SetChildrenDirection(Center, TreeDirection.Radial, false);
            this.SetChildrenLayout(Center, ChildrenLayout.Default, false);
            this.previousRoot = null;

            double start = this.Settings.StartRadialAngle;
            double end = this.Settings.EndRadialAngle;

            // The angle range must be positive, since RadialLayout divides it in proportion to
            // SectorAngle.
            if (end <= start)
            {
                throw new InvalidOperationException(ExceptionResources.RadialEndAngleLessThanStartAngle);
            }

            this.maxDepth = 0;
            this.origin = Center.Data.Location;
            // Fills SectorAngle over the whole tree, which RadialLayout then reads as weights.
            this.CalculateAngularWidth(Center, 0);

            if (this.maxDepth > 0)
            {
                // The first ring uses RadialFirstLEvelSeparation as its radius; deeper rings add
                // RadialSeparation per level.
                this.RadialLayout(Center, this.Settings.RadialFirstLEvelSeparation, start, end);
            }

            // Center records the full angular span it was given.
            Center.Data.Angle = end - start;
        }

        private void LayoutRight(IEnumerable<Node<TreeLayoutData, object>> right)
        {
            this.SetChildrenDirection(Center, TreeDirection.Right, false);
            this.SetChildrenLayout(Center, ChildrenLayout.Default, false);

            double height = 0, width = 0;
            foreach (Node<TreeLayoutData, object> child in right)
            {
                child.Data.TreeDirection = TreeDirection.Right;
                Size childSize = this.Measure(child, Size.Empty);
                width = Math.Max(width, childSize.Width);
                height += childSize.Height + this.Settings.VerticalSeparation;
            }

            height -= this.Settings.VerticalSeparation;
            // The child column starts a separation to the right of Center's copied width, centered
            // vertically like the left side.
            double x = Center.Data.Location.X + this.Settings.HorizontalSeparation + Center.Data.NodeSize.Width;
            double y = Center.Data.Location.Y + ((Center.Data.NodeSize.Height - height) / 2.0);

            foreach (Node<TreeLayoutData, object> child in right)
            {
                var loc = new Point(x, y);
                this.Layout(child, loc);
                y += child.Data.Size.Height + this.Settings.VerticalSeparation;
            }
        }

        private void LayoutUp(IEnumerable<Node<TreeLayoutData, object>> up)
        {
            // Stamps Up over the tree before measuring, mirroring LayoutDown.
            this.SetChildrenDirection(Center, TreeDirection.Up, false);
            this.SetChildrenLayout(Center, ChildrenLayout.Default, false);

            double width = 0;
            foreach (Node<TreeLayoutData, object> child in up)
            {
                child.Data.TreeDirection = TreeDirection.Up;
                Size childSize = this.Measure(child, Size.Empty);
                width += childSize.Width + this.Settings.HorizontalSeparation;
            }

            width -= this.Settings.HorizontalSeparation;
            // Centers the child row horizontally on Center, as LayoutDown does.
            double x = Center.Data.Location.X + (Center.Data.NodeSize.Width / 2.0) - (width / 2.0);

            foreach (Node<TreeLayoutData, object> child in up)
            {
                // Each child region ends a separation above Center, so taller subtrees start
                // higher.
                double y = Center.Data.Location.Y - this.Settings.VerticalSeparation - child.Data.Size.Height;
                var loc = new Point(x, y);
                this.Layout(child, loc);
                x += child.Data.Size.Width + this.Settings.HorizontalSeparation;
            }
        }

        private void RadialLayout(Node<TreeLayoutData, object> node, double radius, double startAngle, double endAngle)
        {
            // The node's range [startAngle, endAngle] is split among its children in SortChildren
            // order, in proportion to each child's SectorAngle over the node's SectorAngle.
            double angularBoundsWidth = endAngle - startAngle;
            double halfAngularWidth = angularBoundsWidth / 2.0;
            double childrenWidth = node.Data.SectorAngle;
            double startAngularBound = 0;

            foreach (Node<TreeLayoutData, object> child in SortChildren(node))
            {
                TreeLayoutData childGeometry = child.Data;

                // Shares add up to at most 1, because a node's weight is at least its children's
                // sum; when the depth minimum dominates, part of the range stays empty. With a
                // node weight of 2828.4 and two children of 1414.2 over 0..π, each child gets
                // half.
                double width = childGeometry.SectorAngle / childrenWidth;

                if (child.Children.Any())
                {
                    // Grandchildren go one RadialSeparation further out, confined to this child's
                    // slice of the range.
                    this.RadialLayout(
                        child,
                        radius + this.Settings.RadialSeparation,
                        startAngle + (startAngularBound * angularBoundsWidth),
                        startAngle + ((startAngularBound + width) * angularBoundsWidth));
                }

                // The child sits at the middle of its slice. In the example above, the children
                // land at π/4 and 3π/4.
                this.SetPolarLocation(child, radius, startAngle + (startAngularBound * angularBoundsWidth) + (width * halfAngularWidth));
                // Records the angular size of the child's slice, e.g. π/2 in the two-children
                // example.
                childGeometry.Angle = width * angularBoundsWidth;
                startAngularBound += width;
            }
        }

        private void SetPolarLocation(Node<TreeLayoutData, object> node, double radius, double angle)
        {
            // Puts the node's Location on the circle around origin; Location is not shifted by the
            // node's size.
            node.Data.Location = new Point(this.origin.X + (radius * Math.Cos(angle)), this.origin.Y + (radius * Math.Sin(angle)));
            node.BoundingRectangle = new Rect(node.Data.Location, node.BoundingRectangle.ToSize());
        }

        private void TipOverTree(IEnumerable<Node<TreeLayoutData, object>> down, int startFromLevel = 0)
        {
            // Order matters: everything is first set to Down and Default, and then only nodes
            // deeper than startFromLevel switch to Underneath.
            this.SetChildrenDirection(Center, TreeDirection.Down, false);
            this.SetChildrenLayout(Center, ChildrenLayout.Default, false);
            this.SetChildrenLayout(Center, ChildrenLayout.Underneath, false, startFromLevel);

            double width = 0;
            foreach (Node<TreeLayoutData, object> child in down)
            {
                child.Data.TreeDirection = TreeDirection.Down;
                // Measure sees the mixed layouts, so subtrees past the tip-over level are measured
                // as indented columns.
                Size size = this.Measure(child, Size.Empty);
                width += size.Width + this.Settings.HorizontalSeparation;
            }

            width -= this.Settings.HorizontalSeparation;

            ////Since the node has been visited for a number of times after moving the layout of the node.
            ////the node width at this time was different from the original width.
            ////In order to give a correct layout of the tree, it is necessary to calculate the different width here.
            width -= down.Last().Data.Size.Width;
            // The row total counts the last child only by its own shape width. With subtree widths
            // 80 and 150, a last shape width of 60 and separation 20, the width becomes 250 − 150
            // + 60 = 160 before centering.
            width += down.Last().AssociatedShape.ActualBounds.Width;

            // Centers the adjusted row under Center and places it a vertical separation below, as
            // in LayoutDown.
            double x = Center.Data.Location.X + (Center.Data.NodeSize.Width / 2.0) - (width / 2.0);
            double y = Center.Data.Location.Y + this.Settings.VerticalSeparation + Center.Data.NodeSize.Height;

            foreach (Node<TreeLayoutData, object> child in down)
            {
                var loc = new Point(x, y);
                this.Layout(child, loc);
                // Each next child starts after the previous subtree's measured width plus the
                // horizontal separation.
                x += child.Data.Size.Width + this.Settings.HorizontalSeparation;
            }
        }
    }
}
