using System;
using System.Collections.Generic;
using System.Windows;
using System.Linq;

namespace Telerik.Windows.Diagrams.Core
{
	public class SugiyamaProcessor
	{
		private Graph<SugiyamaData, object> graph;
		private SugiyamaSettings settings;
		private List<List<Node<SugiyamaData, object>>> layers;

		private Dictionary<Edge<SugiyamaData, object>, List<Node<SugiyamaData, object>>> linkToNodeMap;
		private Dictionary<Node<SugiyamaData, object>, Edge<SugiyamaData, object>> nodeToLinkMap;
		/// <summary>
		/// Sorts nodes by (HistoryCount + FutureCount) / 2 in descending order, so the most
		/// connected nodes are placed first when spreading. Integer division puts counts 4 and 5 in
		/// the same group, because both halves give 2.
		/// </summary>
		private class NodeOrderComparer : IComparer<Node<SugiyamaData, object>>
		{
			public int Compare(Node<SugiyamaData, object> n, Node<SugiyamaData, object> m)
			{
				int nPositionHistory = (n.Data.HistoryCount + n.Data.FutureCount) / 2;
				int nPositionFuture = (m.Data.HistoryCount + m.Data.FutureCount) / 2;

				// Both values are ints, so this test is the same as checking them for equality.
				if (Math.Abs(nPositionHistory - nPositionFuture) < double.Epsilon)
				{
					return 0;
				}

				if (nPositionHistory < nPositionFuture)
				{
					return 1;
				}

				return -1;
			}
		}

		/// <summary>
		/// Orders nodes by ascending median neighbour position. For example, medians 1.5 and 2.0
		/// put the first node before the second.
		/// </summary>
		private class HistoryPositionComparer : IComparer<Node<SugiyamaData, object>>
		{
			public int Compare(Node<SugiyamaData, object> n, Node<SugiyamaData, object> m)
			{
				double nPositionHistory = GetMedianPosition(n);
				double nPositionFuture = GetMedianPosition(m);

				if (Math.Abs(nPositionHistory - nPositionFuture) < double.Epsilon)
				{
					if (n.Degree == m.Degree)
					{
						return 0;
					}

					if (n.Degree < m.Degree)
					{
						return 1;
					}

					return -1;
				}

				// The factor of 1000 does not change the sign, so only the direction of the
				// difference decides the result.
				double diff = (nPositionFuture - nPositionHistory) * 1000;

				if (diff > 0)
				{
					return -1;
				}

				if (diff < 0)
				{
					return 1;
				}

				return 0;
			}
		}

		/// <summary>
		/// Runs the full pipeline: layer assignment, virtual nodes, crossing reduction, spreading,
		/// placement, and then removal of the virtual nodes. The order matters. Positions must be
		/// whole slot indices before InsertDummies, and the virtual nodes must still exist while
		/// positions are computed.
		/// </summary>
		public void Layout(Graph<SugiyamaData, object> graph, SugiyamaSettings layoutSettings)
		{
			this.graph = graph;
			this.layers = new List<List<Node<SugiyamaData, object>>>();
			this.settings = layoutSettings;

			GraphPath<Node<SugiyamaData, object>, Edge<SugiyamaData, object>> longestPath = PathFinder<SugiyamaData, object>.FindLongestPath(graph);
			// A graph with no path found is left untouched.
			if (longestPath == null)
			{
				return;
			}
			// One layer is created per node on the longest path. That path then sets the starting
			// depth, and AddChildren or CheckConnectedNodesOnSameLayer can add more layers later.
			longestPath.Nodes.ForEach(node =>
				{
					this.layers.Add(new List<Node<SugiyamaData, object>>());
				});

			for (int i = 0; i < longestPath.Nodes.Count; i++)
			{
				var node = this.graph.Nodes.FirstOrDefault(n => n == longestPath.Nodes[i]);
				if (node != null)
				{
					node.Data.LayerId = i;
					this.layers[i].Add(node);
				}
			}

			// Every other node is reached by walking out from each path node, so a node that
			// cannot be reached from the longest path keeps LayerId -1 and lands in no layer.
			longestPath.Nodes.Select(node => this.graph.Nodes.FirstOrDefault(n => n == node)).ToList().ForEach(AddChildren);
			this.CheckConnectedNodesOnSameLayer();

			// Later steps treat Position as the index within the layer, so the positions are
			// seeded here from the list order.
			foreach (var layer in this.layers)
			{
				for (int i = 0; i < layer.Count; i++)
				{
					layer[i].Data.Position = i;
				}
			}

			this.InsertDummies();
			this.OptimizeCrossings();
			this.HandlePathologies();
			this.SpreadNodes();
			this.MoveThingsAround();
			this.RemoveDummies();

			foreach (Edge<SugiyamaData, object> link in this.graph.Links)
			{
				if (link != null)
				{
					IList<Point> linkPoints = link.Points;

					if (linkPoints != null)
					{
						// A reversed link gets a reversed copy; the link's own list is left as it is.
						IList<Point> linkPointsCopy = linkPoints;

						if (link.IsReversed)
						{
							linkPointsCopy = linkPointsCopy.Reverse().ToList();
						}

						link.SetPoints(linkPointsCopy);
					}
				}
			}

			// The virtual nodes added by InsertDummies are removed from the graph only after their
			// bend points have been copied onto the original links.
			var dummyNodes = graph.Nodes.Where(n => n.Data.IsVirtual).ToList();

			while (dummyNodes.Any())
			{
				var node = dummyNodes[0];
				dummyNodes.RemoveAt(0);

				graph.RemoveNode(node);
			}
		}

		/// <summary>
		/// Returns the mean of the upper and lower barycentres when both exist. If only one exists
		/// it returns that one, and it returns 0 for a node with no neighbours in either adjacent
		/// layer.
		/// </summary>
		private static double GetMedianPosition(Node<SugiyamaData, object> node)
		{
			int historyCount = node.Data.HistoryCount;
			int futureCount = node.Data.FutureCount;
			double historyPosition = node.Data.HistoryPosition;
			double futurePosition = node.Data.FuturePosition;

			if (historyCount > 0 && futureCount > 0)
			{
				return (historyPosition + futurePosition) / 2;
			}

			if (historyCount > 0)
			{
				return historyPosition;
			}

			if (futureCount > 0)
			{
				return futurePosition;
			}

			return 0;
		}

		/// <summary>
		/// Tries to move a node half a slot to the right. When the next node is exactly one slot
		/// away, it pushes that node first, but only if the next node has a strictly smaller
		/// weight, where weight is (history + future) / 2. Returns false when the move is blocked.
		/// </summary>
		private static bool MoveNodeToTheRight(Node<SugiyamaData, object> node, IList<Node<SugiyamaData, object>> layer)
		{
			SugiyamaData nodeData = node.Data;
			int nodeHalfHisoryFutureSum = (nodeData.HistoryCount + nodeData.FutureCount) / 2;
			int index = layer.IndexOf(node);

			// The node is at the last position in the layer
			if (index == layer.Count - 1)
			{
				nodeData.Position += 0.5;

				return true;
			}

			Node<SugiyamaData, object> nextNode = layer[index + 1];
			SugiyamaData nextNodeData = nextNode.Data;
			int nextNodeHalfHisoryFutureSum = (nextNodeData.HistoryCount + nextNodeData.FutureCount) / 2;

			// A gap wider than one slot leaves room for a half step, so the node can move without
			// touching its neighbour.
			if (nextNodeData.Position > nodeData.Position + 1)
			{
				nodeData.Position += 0.5;

				return true;
			}

			if (nextNodeHalfHisoryFutureSum > nodeHalfHisoryFutureSum || Math.Abs(nextNodeHalfHisoryFutureSum - nodeHalfHisoryFutureSum) < double.Epsilon)
			{
				return false;
			}

			if (MoveNodeToTheRight(nextNode, layer))
			{
				nodeData.Position += 0.5;

				return true;
			}

			return false;
		}

		/// <summary>
		/// This mirrors MoveNodeToTheRight. It moves half a slot to the left, shifting the previous
		/// node first if needed, and the node at index 0 can always move, even into negative
		/// positions.
		/// </summary>
		private static bool MoveLeft(Node<SugiyamaData, object> node, IList<Node<SugiyamaData, object>> layer)
		{
			SugiyamaData nodeData = node.Data;
			int nodeHalfHisoryFutureSum = (nodeData.HistoryCount + nodeData.FutureCount) / 2;
			int index = layer.IndexOf(node);

			// The node is at the first position in the layer
			if (index == 0)
			{
				nodeData.Position -= 0.5;

				return true;
			}

			Node<SugiyamaData, object> nextNode = layer[index - 1];
			SugiyamaData nextNodeData = nextNode.Data;
			int nextNodeHalfHisoryFutureSum = (nextNodeData.HistoryCount + nextNodeData.FutureCount) / 2;

			if (nextNodeData.Position < nodeData.Position - 1)
			{
				nodeData.Position -= 0.5;

				return true;
			}

			if (nextNodeHalfHisoryFutureSum > nodeHalfHisoryFutureSum || Math.Abs(nextNodeHalfHisoryFutureSum - nodeHalfHisoryFutureSum) < double.Epsilon)
			{
				return false;
			}

			if (MoveLeft(nextNode, layer))
			{
				nodeData.Position -= 0.5;

				return true;
			}

			return false;
		}

		/// <summary>
		/// Turns the slot positions into rectangles. Layers advance along x, meaning down for
		/// Vertical and across for Horizontal, and each layer is as thick as its largest node.
		/// Slots within a layer become offsets along the other axis.
		/// </summary>
		private void MoveThingsAround()
		{
			double x;
			if (this.settings.Orientation == Orientation.Vertical)
			{
				x = this.settings.ShapeMargin.Width;
			}
			else
			{
				x = this.settings.ShapeMargin.Height;
			}
			Dictionary<int, double> gridWidths = new Dictionary<int, double>();

			Dictionary<int, double> columns = null;
			if (!this.settings.IgnoreNodeSize)
			{
				columns = this.GetColumns(ref gridWidths);
			}

			if (this.settings.Orientation == Orientation.Horizontal)
			{
				// For Horizontal orientation the layer order is reversed before x advances, so the
				// first layer ends up farthest from the origin.
				this.layers.Reverse();
			}

			foreach (List<Node<SugiyamaData, object>> layer in this.layers)
			{
				// The double.MinValue entry keeps Max from throwing on an empty layer.
				double gridWidth = this.settings.Orientation == Orientation.Vertical ? layer.Select(node => node.BoundingRectangle.Width).Concat(new[] { double.MinValue }).Max() : layer.Select(node => node.BoundingRectangle.Height).Concat(new[] { double.MinValue }).Max();
				double position = 0;

				double offset = this.settings.ShapeMargin.Height;
				double maxLayerWidth = offset;

				foreach (Node<SugiyamaData, object> node in layer)
				{
					Rect rect = node.BoundingRectangle;
					if (this.settings.IgnoreNodeSize)
					{
						if (node.Data != null)
						{
							double currentPosition = node.Data.Position;
							// Without node sizes, each node sits at its slot distance from the
							// previous node, scaled by the spacing setting. For example, positions
							// 0 and 2.5 with a spacing of 40 place the second node 100 units
							// further along.
							offset += this.settings.Orientation == Orientation.Vertical ? (currentPosition - position) * this.settings.HorizontalDistance : (currentPosition - position) * this.settings.VerticalDistance;

							if (this.settings.Orientation == Orientation.Vertical)
							{
								rect.Offset(x + (gridWidth / 2 - node.BoundingRectangle.Width / 2) - rect.X, offset - rect.Y);
								position = currentPosition;
							}
							else
							{
								rect.Offset(offset - rect.X, x + (gridWidth / 2 - node.BoundingRectangle.Height / 2) - rect.Y);
								position = currentPosition;
							}
						}
					}
					else
					{
						if (node.Data != null)
						{
							// Floor works on the whole slot, and the fractional part is turned
							// into an offset inside that column's width.
							int positionRounded = (int)Math.Floor(node.Data.Position);

							double horizontalDistance = this.settings.HorizontalDistance;
							if (gridWidths.ContainsKey(positionRounded))
							{
								horizontalDistance = gridWidths[positionRounded];
							}

							if (columns != null)
							{
								offset = columns[positionRounded];
							}

							if (this.settings.Orientation == Orientation.Vertical)
							{
								rect.X = x + gridWidth / 2 - node.BoundingRectangle.Width / 2;
								rect.Y = offset - node.BoundingRectangle.Height / 2 + horizontalDistance * (node.Data.Position - positionRounded);

								// This keeps nodes in a layer from overlapping. A node closer than
								// a quarter of the spacing to the previous node's far edge is
								// pushed to half the spacing past it.
								if (rect.Y < maxLayerWidth + this.settings.HorizontalDistance / 4)
								{
									rect.Y = maxLayerWidth + this.settings.HorizontalDistance / 2;
								}

								maxLayerWidth = rect.Bottom;
							}
							else
							{
								rect.Y = x + gridWidth / 2 - node.BoundingRectangle.Height / 2;
								rect.X = offset - node.BoundingRectangle.Width / 2 + horizontalDistance * (node.Data.Position - positionRounded);

								if (rect.X < maxLayerWidth + this.settings.HorizontalDistance / 4)
								{
									rect.X = maxLayerWidth + this.settings.HorizontalDistance / 2;
								}

								maxLayerWidth = rect.Right;
							}
						}
					}

					node.BoundingRectangle = rect;
				}

				x += this.settings.VerticalDistance + gridWidth;
			}
		}

		/// <summary>
		/// Measures how wide each column (floor of Position) must be so that nodes fit. Only widths
		/// above HorizontalDistance are recorded into gridWidths. Returns each column's starting
		/// offset, where a column without a recorded width takes HorizontalDistance.
		/// </summary>
		private Dictionary<int, double> GetColumns(ref Dictionary<int, double> gridWidths)
		{
			int minColumn = int.MaxValue;
			int maxColumn = int.MinValue;

			foreach (List<Node<SugiyamaData, object>> layer in this.layers)
			{
				var rightOffsets = new Dictionary<int,double>();
				var columnWidths = new Dictionary<int, double>();
				var leftOffsets = new Dictionary<int, double>();

				foreach (Node<SugiyamaData, object> node in layer)
				{
					double nodeWidth = this.settings.Orientation == Orientation.Vertical ? node.BoundingRectangle.Height : node.BoundingRectangle.Width;
					if (node.Data != null)
					{
						double position = node.Data.Position;
						int positionRounded = (int)Math.Floor(position);

						if (positionRounded < minColumn)
						{
							minColumn = positionRounded;
						}

						if (positionRounded > maxColumn)
						{
							maxColumn = positionRounded;
						}

						// Negative values mean the node fits within its column on that side. For a
						// node 20 wide at position 2.5 with spacing 40, the left offset is 10 −
						// 40·0.5 = −10 and the right offset is −10, so the column width is 40 − 20
						// = 20.
						double leftOffset = (nodeWidth / 2) - this.settings.HorizontalDistance * ((1 - position) + positionRounded);
						double rightOffset = (nodeWidth / 2) - this.settings.HorizontalDistance * (position - positionRounded);
						double columnWidth = this.settings.HorizontalDistance;
						if (leftOffset < 0)
						{
							columnWidth += leftOffset;
						}

						if (rightOffset < 0)
						{
							columnWidth += rightOffset;
						}

						rightOffsets[positionRounded] = rightOffset;
						leftOffsets[positionRounded] = leftOffset;
						columnWidths[positionRounded] = columnWidth;
					}
				}

				// minColumn and maxColumn build up across all the layers done so far, so later
				// layers also scan the columns of earlier layers.
				for (int i = minColumn; i <= maxColumn; i++)
				{
					double neighbourRightOffset = 0;
					double neighbourLeftOffset = 0;

					// current column
					double columnWidth = 0;

					if (leftOffsets.ContainsKey(i - 1))
					{
						neighbourRightOffset = leftOffsets[i - 1];
					}

					if (rightOffsets.ContainsKey(i + 1))
					{
						neighbourLeftOffset = leftOffsets[i + 1];
					}

					if (columnWidths.ContainsKey(i))
					{
						columnWidth = columnWidths[i];
					}

					columnWidth += neighbourRightOffset + neighbourLeftOffset + (this.settings.HorizontalDistance / 2);

					if (columnWidth <= this.settings.HorizontalDistance)
					{
						continue;
					}

					if (!gridWidths.ContainsKey(i))
					{
						gridWidths[i] = columnWidth;
					}
					else
					{
						double currentGridWidth = gridWidths[i];
						if (columnWidth > currentGridWidth)
						{
							gridWidths[i] = columnWidth;
						}
					}
				}
			}

			var columns = new Dictionary<int, double>();
			double offset = 0;
			// These are cumulative starting offsets. For example, widths {0: 40, 1: 60} give
			// columns 0 at 0 and 1 at 40.
			for (int i = minColumn; i <= maxColumn; i++)
			{
				columns[i] = offset;
				offset += gridWidths.ContainsKey(i) ? gridWidths[i] : this.settings.HorizontalDistance;
			}

			return columns;
		}

		/// <summary>
		/// Makes two rounds of sweeps, upward then downward, moving nodes toward the median of
		/// their neighbours. Positions are then shifted so the smallest one is 0, because MoveLeft
		/// can push positions below zero.
		/// </summary>
		private void SpreadNodes()
		{
			for (int i = 0; i < 2; i++)
			{
				for (int j = this.layers.Count - 1; j >= 1; j--)
				{
					this.LayoutLayer(j, false);
				}

				for (int j = 0; j < this.layers.Count - 1; j++)
				{
					this.LayoutLayer(j);
				}
			}

			// The double.MaxValue entry keeps Min from throwing when there are no nodes.
			double minimum = this.layers.SelectMany(layer => layer, (layer, node) => node.Data).Select(nodeData => nodeData.Position).Concat(new[] { double.MaxValue }).Min();
			if (minimum < 0)
			{
				foreach (var nodeData in this.layers.SelectMany(layer => layer, (layer, node) => node.Data))
				{
					nodeData.Position -= minimum;
				}
			}
		}

		/// <summary>
		/// Pulls each node of the neighbouring layer toward its median in half steps. The most
		/// connected nodes go first, and a node already within 0.25 of its median stays put. The
		/// comparer uses the sorted copy while the moves act on the real layer order.
		/// </summary>
		private void LayoutLayer(int layerIndex, bool movingDownwards = true)
		{
			int neighborLayerIndex = movingDownwards ? layerIndex + 1 : layerIndex - 1;

			List<Node<SugiyamaData, object>> neighbourLayer = this.layers[neighborLayerIndex];
			var neighborLayerCopy = new List<Node<SugiyamaData, object>>(neighbourLayer);

			neighborLayerCopy.Sort(new NodeOrderComparer());

			foreach (Node<SugiyamaData, object> node in neighborLayerCopy)
			{
				SugiyamaData nodeData = node.Data;
				double nodeDataPosition = nodeData.Position;
				double nodePositionHistory = GetMedianPosition(node);

				if (Math.Abs(nodeDataPosition - nodePositionHistory) < double.Epsilon || Math.Abs(nodeDataPosition - nodePositionHistory) < 0.25)
				{
					continue;
				}

				if (nodeDataPosition < nodePositionHistory)
				{
					while (nodeDataPosition < nodePositionHistory)
					{
						if (!MoveNodeToTheRight(node, neighbourLayer))
						{
							break;
						}

						nodeDataPosition = nodeData.Position;
					}
				}
				else
				{
					while (nodeDataPosition > nodePositionHistory)
					{
						if (!MoveLeft(node, neighbourLayer))
						{
							break;
						}

						nodeDataPosition = nodeData.Position;
					}
				}
			}

			// Moving nodes changes the barycentres of the layers on both sides, so those layers
			// are recomputed here.
			if (neighborLayerIndex > 0)
			{
				this.UpdateFuturePositions(neighborLayerIndex - 1);
			}

			if (neighborLayerIndex < this.layers.Count - 1)
			{
				this.UpdateHistoryPositions(neighborLayerIndex + 1);
			}
		}

		/// <summary>
		/// Swaps adjacent nodes n and n+1 in both list order and Position, which keeps the index
		/// and Position in step.
		/// </summary>
		private void SwapPairs(int layerIndex, int n)
		{
			List<Node<SugiyamaData, object>> layer = this.layers[layerIndex];
			Node<SugiyamaData, object> firstNode = layer[n];
			Node<SugiyamaData, object> secondNode = layer[n + 1];
			SugiyamaData firstNodeData = firstNode.Data;
			SugiyamaData secondNodeData = secondNode.Data;
			double firstPosition = firstNodeData.Position;
			double secondPosition = secondNodeData.Position;
			layer[n] = secondNode;
			layer[n + 1] = firstNode;
			firstNodeData.Position = secondPosition;
			secondNodeData.Position = firstPosition;
		}

		/// <summary>
		/// Runs five passes of adjacent-pair swapping. The value of j % 4 alternates the direction
		/// and decides whether swaps that leave the count unchanged are kept: j = 1 goes ascending
		/// and strict, j = 2 and 5 go descending, j = 3 and 4 go ascending and keep ties. Crossings
		/// toward the side already processed count double.
		/// </summary>
		private void HandlePathologies()
		{
			int j = 0;

			while (j++ < 5)
			{
				// Sugiyama propsed a lot of tactics for removing path-overlapings (path-overlappings are, from
				// a theoretical point of view, the utmost common phaenomenon on sugiyama-drawings, that always
				// results in awful drawings, because of crossing edges, caused by the children in higher layers
				// being very distant from their parents in the lower layer), most of which are very effective
				// and show fine results, independently from one another. By this switch you can decide, which
				// method you would like to use (the methods are indexed by integers).
				bool ascending = j % 4 <= 1;
				bool arbitrarySwapDisabled = j % 4 == 1;

				// This is just another strategy for removing path-overlappings. The main idea for removing
				// path-overlappings is to optimize the quality of drawings regarding on local path-overlaping
				// -phaenomena, (the crossing of edges around each node are optimized, to be precise), while
				// avoiding all other factors. When the layers to be drawn are fixed (by removing cycles, using
				// path-finding-algorithms and such), the only way to avoid crossing edges around a node is,
				// exchanging all nodes in the layer below it with the most distanced child and parent (children
				// in the layers above are to be ignored in this iteration, they will be handled at the next
				// node in the layer below). This method exchanges nodes that have the minimum difference between
				// their current positions and their mean position (relative to their children and parents). It
				// repeats this process a user-specified amount, for all nodes in a layer. Then, it repeates this
				// algorithm for the layers apear above. This is one of the strategies with moderate, yet superb
				// results (main lack: complexity).
				int start = ascending ? 0 : layers.Count - 1;

				while (ascending ? start <= layers.Count - 1 : start >= 0)
				{
					// Get the new layer
					List<Node<SugiyamaData, object>> layer = this.layers[start];

					// State that says whether any change has happened in this layer
					bool anyChanges = false;

					// This flag declares whether or not history positions for this layer need update
					bool needRecalculation = true;

					int historyCountAfter = 0;

					// Loop over pairs of nodes in this layer
					for (int n = 0; n < layer.Count - 1; n++)
					{
						// The following two integers will hold the previous data for the number of
						// path-overlappings in alignment with the pair of nodes under consideration
						int historyCountBefore = 0;

						int futureCountBefore = 0;

						if (needRecalculation)
						{
							// Look for upstairs' pair
							if (start != 0)
							{
								historyCountBefore = this.CountLinksCrossingBetweenTwoLayers(start - 1, start);
							}

							if (start != this.layers.Count - 1)
							{
								futureCountBefore = this.CountLinksCrossingBetweenTwoLayers(start, start + 1);
							}

							// Minimizing crossings should take into accout the number of paths below this layers, (two
							// times, specically, considering their importance), so:
							if (ascending)
							{
								historyCountBefore *= 2;
							}
							else
							{
								futureCountBefore *= 2;
							}

							// Calculate the number of path-overlappings, before the swap
							historyCountBefore = historyCountBefore + futureCountBefore;
						}
						else
						{
							// If the posions were updated, the number of path-overlappings before and after the
							// last swap is equal (the swap hasn't changed the number of path-overlappings, and also
							// the current state is better than this one). The loop continues.
							historyCountBefore = historyCountAfter;
						}

						// If there's no path-overlappings, there's no need to sweat (passing the end of a pair)
						if (historyCountBefore == 0)
						{
							// A layer with no crossings on either side is skipped, because no swap
							// can improve it.
							break;
						}

						// Swap this pair
						SwapPairs(start, n);

						// Calculcate the number of paths crossing this layer in alignment with this pair,
						// considering multiplicities
						futureCountBefore = 0;

						if (start != 0)
						{
							futureCountBefore = this.CountLinksCrossingBetweenTwoLayers(start - 1, start);
						}

						int positionFutureCount = 0;

						if (start != this.layers.Count - 1)
						{
							positionFutureCount = this.CountLinksCrossingBetweenTwoLayers(start, start + 1);
						}

						// Layers below are so much more important in this algorithm:
						if (ascending)
						{
							futureCountBefore *= 2;
						}
						else
						{
							positionFutureCount *= 2;
						}

						// And this is the number of path-overlappings after the swap
						historyCountAfter = futureCountBefore + positionFutureCount;

						// Arbitrary swap of one pair will allow/disable arbitrary moving of nodes (equal
						// number of path-overlappings), which lets us override some of the local optima's
						// shortcomings (in the meantime, it may cause loops)
						bool shouldSwapBack = arbitrarySwapDisabled ? historyCountAfter >= historyCountBefore : historyCountAfter > historyCountBefore;

						if (shouldSwapBack)
						{
							// Disabling arbitrary swaps, we should swap back the pair, since the number
							// of path-overlappings has been either increased or not changed.
							SwapPairs(start, n);

							// The current number of path-overlappings in this layer will be used in the
							// next swap analysis kind of good...
							historyCountAfter = historyCountBefore;

							// ... and the counts need not be calculated again, since the swap
							// has been rolled back.
							needRecalculation = false;
						}
						else
						{
							// If the number of path-overlapping is decreased and also we are allowed to do
							// arbitrary swaps, it's unavoidable remarking the changes and saving them.
							anyChanges = true;

							// And also, the need for the positions' recalculation should, seriously,
							// be handled.
							needRecalculation = true;
						}
					}

					if (anyChanges)
					{
						// If any changes have happened in this layer, positions in layers aside should also
						// be updated if needed (positions are chosen to be caluculated here, only if needed):
						if (start != this.layers.Count - 1)
						{
							this.UpdateHistoryPositions(start + 1);
						}

						if (start != 0)
						{
							this.UpdateFuturePositions(start - 1);
						}
					}

					if (ascending)
					{
						start++;
					}
					else
					{
						start--;
					}
				}
			}
		}

		/// <summary>
		/// Gives unplaced neighbours (LayerId -1) the layer next to this node, children one layer
		/// further on and parents one layer back, and then recurses from every newly placed node. A
		/// parent of a node in layer 0 is also put in layer 0, and CheckConnectedNodesOnSameLayer
		/// later moves apart any nodes joined on the same layer. The recursion depth grows with the
		/// length of the chain of newly placed nodes.
		/// </summary>
		private void AddChildren(Node<SugiyamaData, object> node)
		{
			var queueNodes = new List<Node<SugiyamaData, object>>();

			foreach (Edge<SugiyamaData, object> link in node.Outgoing)
			{
				Node<SugiyamaData, object> child = link.Sink;
				SugiyamaData childData = child.Data;
				int nodeLayerId = node.Data.LayerId;
				int childLayerId = childData.LayerId;

				if (childLayerId == -1 && nodeLayerId < this.layers.Count - 1)
				{
					childData.LayerId = nodeLayerId + 1;
					this.layers[nodeLayerId + 1].Add(child);
					if (!queueNodes.Contains(child))
					{
						queueNodes.Add(child);
					}
				}
				else if (childLayerId == -1)
				{
					this.layers.Add(new List<Node<SugiyamaData, object>>());
					childData.LayerId = nodeLayerId + 1;
					this.layers[nodeLayerId + 1].Add(child);
					if (!queueNodes.Contains(child))
					{
						queueNodes.Add(child);
					}
				}
			}

			foreach (Edge<SugiyamaData, object> link in node.Incoming)
			{
				Node<SugiyamaData, object> parent = link.Source;
				SugiyamaData parentData = parent.Data;
				int nodeLayerId = node.Data.LayerId;
				int parentLayerId = parentData.LayerId;
				if (parentLayerId == -1 && nodeLayerId > 0)
				{
					parentData.LayerId = nodeLayerId - 1;
					this.layers[nodeLayerId - 1].Add(parent);
					if (!queueNodes.Contains(parent))
					{
						queueNodes.Add(parent);
					}
				}
				else if (parentLayerId == -1)
				{
					parentData.LayerId = 0;
					this.layers[0].Add(parent);
					if (!queueNodes.Contains(parent))
					{
						queueNodes.Add(parent);
					}
				}
			}

			foreach (Node<SugiyamaData, object> queueNode in queueNodes)
			{
				this.AddChildren(queueNode);
			}
		}

		/// <summary>
		/// Counts pairs of links between two layers whose end positions are in opposite order. Each
		/// pair is seen twice, hence the division by 2. The direction of each link is stored in
		/// OutgoingLink so both ends can be read in layer order. The cost is quadratic in the
		/// number of links between the two layers.
		/// </summary>
		private int CountLinksCrossingBetweenTwoLayers(int layerIndex1, int layerIndex2)
		{
			int count = 0;

			List<Node<SugiyamaData, object>> layer1 = this.layers[layerIndex1];

			List<Node<SugiyamaData, object>> layer2 = this.layers[layerIndex2];

			// The node sets make layer-membership checks fast. Their values are not used.
			var nodeset1 = new HashtableDictionary();

			var nodeset2 = new HashtableDictionary();

			foreach (Node<SugiyamaData, object> node in layer1)
			{
				nodeset1[node] = null;
			}

			foreach (Node<SugiyamaData, object> node in layer2)
			{
				nodeset2[node] = null;
			}

			var linksInBetweenLayers = new List<Edge<SugiyamaData, object>>();
			var links = new List<Edge<SugiyamaData, object>>();

			foreach (Node<SugiyamaData, object> node in nodeset1.Keys)
			{
				links.AddRange(node.Incoming);
				links.AddRange(node.Outgoing);
			}

			foreach (Edge<SugiyamaData, object> link in links)
			{
				if (nodeset1.ContainsKey(link.Source) && nodeset2.ContainsKey(link.Sink))
				{
					link.OutgoingLink = true;
					linksInBetweenLayers.Add(link);
				}
				else if (nodeset2.ContainsKey(link.Source) && nodeset1.ContainsKey(link.Sink))
				{
					link.OutgoingLink = false;
					linksInBetweenLayers.Add(link);
				}
			}

			foreach (Edge<SugiyamaData, object> firstLink in linksInBetweenLayers)
			{
				Node<SugiyamaData, object> firstLinkFirstNode, firstLinkSecondNode;
				if (firstLink.OutgoingLink)
				{ 
					firstLinkFirstNode = firstLink.Source; 
					firstLinkSecondNode = firstLink.Sink;
				}
				else 
				{ 
					firstLinkFirstNode = firstLink.Sink; 
					firstLinkSecondNode = firstLink.Source;
				}

				foreach (Edge<SugiyamaData, object> secondLink in linksInBetweenLayers.Where(link2 => firstLink != link2))
				{
					Node<SugiyamaData, object> secondLinkFirstNode, secondLinkSecondNode;
					if (secondLink.OutgoingLink)
					{ 
						secondLinkFirstNode = secondLink.Source; 
						secondLinkSecondNode = secondLink.Sink;
					}
					else 
					{ 
						secondLinkFirstNode = secondLink.Sink; 
						secondLinkSecondNode = secondLink.Source;
					}

					// If two links (pairs of nodes) cross each other
					if ((firstLinkFirstNode.Data.Position - secondLinkFirstNode.Data.Position) * (firstLinkSecondNode.Data.Position - secondLinkSecondNode.Data.Position) < 0)
					{
						count++;
					}
				}
			}

			return count / 2;
		}

		private void MapVirtualNode(Node<SugiyamaData, object> node, Edge<SugiyamaData, object> edge)
		{
			// Update the reference containers between virtual nodes and links
			// for further use
			nodeToLinkMap[node] = edge;

			if (!linkToNodeMap.ContainsKey(edge))
			{
				linkToNodeMap[edge] = new List<Node<SugiyamaData, object>>();
			}

			linkToNodeMap[edge].Add(node);
		}

		/// <summary>
		/// Splits every link spanning more than one layer into a chain with one virtual node per
		/// skipped layer. The original link keeps its sink and is rewired to start at the virtual
		/// node nearest the sink. The new links lead back toward the source, and
		/// NumberOfVirtualNodes records the length of the chain so RemoveDummies can follow it.
		/// </summary>
		private void InsertDummies()
		{
			// This algorithm is called "Insert Virtual Nodes" by Sugiyama.
			// It helps to flatten links from separate layers by inserting
			// virtual nodes between them, so they can be positioned in some
			// way.

			// The reference containers.
			linkToNodeMap = new Dictionary<Edge<SugiyamaData, object>, List<Node<SugiyamaData, object>>>();
			nodeToLinkMap = new Dictionary<Node<SugiyamaData, object>, Edge<SugiyamaData, object>>();

			// This algorithm doesn't take into account links between two levels;
			// It doesn't interest whatsoever when there are no nodes between them.
			// It is also very dangerous, because we are going to change the navigated
			// list of links. Use a kind of a fake-list (it's a clone, but do not be
			// afraid of any action on it! =) )
			List<Edge<SugiyamaData, object>> links = new List<Edge<SugiyamaData, object>>(this.graph.Links);

			foreach (Edge<SugiyamaData, object> link in links)
			{
				// For each link, we need a such values:
				// source, sink nodes and positions and layer IDs of them.
				Node<SugiyamaData, object> source = link.Source;

				Node<SugiyamaData, object> sink = link.Sink;

				int sourceLayerId = source.Data.LayerId;

				int sinkLayerId = sink.Data.LayerId;

				double sourcePosition = source.Data.Position;

				double sinkPosition = sink.Data.Position;

				// approximated horizontal distance between each two consecutive virtual nodes (added below)
				double increment = (sinkPosition - sourcePosition) / Math.Abs(sinkLayerId - sourceLayerId);

				// Add virtual nodes between each two connected nodes, if
				// they are at least in two layers far away from each other.
				if (sourceLayerId - sinkLayerId > 1)
				{
					for (int i = sourceLayerId - 1; i > sinkLayerId; i--)
					{
						// Instantiate a new node
						Node<SugiyamaData, object> virtualNode = new Node<SugiyamaData, object>() { BoundingRectangle = source.BoundingRectangle };

						if (!this.settings.IgnoreNodeSize)
						{
							virtualNode.BoundingRectangle = new Rect(source.BoundingRectangle.Position(), new Size(source.BoundingRectangle.Width / 100, source.BoundingRectangle.Height / 100));
						}

						// Make a reference for the new layer
						List<Node<SugiyamaData, object>> virtualLayer = this.layers[i];

						// Approximate the position of the new virtual node between two connected nodes,
						// only if the two connected nodes are not virtual. This is very dangerous and
						// beware no to let layerSize be less than newNodePosition, if the nodes are in
						// layer 0 in such way.
						double newNodePosition = Math.Min((i - sinkLayerId) * increment + sourcePosition, virtualLayer.Count);

						// If it's the first two links, something like exception should be handled
						if (sourcePosition >= this.layers[sourceLayerId].Count - 1 && sinkPosition >= this.layers[sinkLayerId].Count - 1)
						{
							newNodePosition = virtualLayer.Count;
						}
						else if (sourcePosition == 0 && sinkPosition == 0)
						{
							newNodePosition = 0;
						}

						// Assign it a propper position
						virtualNode.Data = new SugiyamaData() { LayerId = i, Position = newNodePosition, IsVirtual = true };

						// Insert it to the corresponding layer
						virtualLayer.Insert((int)newNodePosition, virtualNode);

						// We have to update positions of nodes under this one
						for (int j = (int)newNodePosition + 1; j < virtualLayer.Count; j++)
						{
							virtualLayer[j].Data.Position += 1;
						}

						// Now it's time to update the linkage...
						Edge<SugiyamaData, object> virtualLink = new Edge<SugiyamaData, object>() { NumberOfVirtualNodes = 0, Source = link.Source, Sink = virtualNode };

						link.Source = virtualNode;

						this.graph.AddNode(virtualNode);

						this.graph.AddLink(virtualLink);

						// replacing index of the node in the graph.Nodes will be needed in Removing dummies section
						virtualNode.Id = graph.Nodes.Count - 1;

						// Map nodes and links mutually, for later use
						this.MapVirtualNode(virtualNode, link);
					}

					// Mark the number of virtual nodes added between the two original nodes, for the deletion
					// section.
					link.NumberOfVirtualNodes = sourceLayerId - sinkLayerId - 1;
				}

				// The same block, but this is for sink nodes, which are two above the source.
				if (sourceLayerId - sinkLayerId < -1)
				{
					for (int i = sourceLayerId + 1; i < sinkLayerId; i++)
					{
						// Instantiate a new node
						Node<SugiyamaData, object> virtualNode = new Node<SugiyamaData, object>() { BoundingRectangle = source.BoundingRectangle };

						List<Node<SugiyamaData, object>> virtualLayer = this.layers[i];

						double newNodePosition = (i - sourceLayerId) * increment + sourcePosition;

						if (newNodePosition > virtualLayer.Count)
						{
							newNodePosition = virtualLayer.Count;
						}

						// If it's the first two links, something like exception should be handled
						if (sourcePosition >= this.layers[sourceLayerId].Count - 1 && sinkPosition >= this.layers[sinkLayerId].Count - 1)
						{
							newNodePosition = virtualLayer.Count;
						}
						else if (sourcePosition == 0 && sinkPosition == 0)
						{
							newNodePosition = 0;
						}

						virtualNode.Data = new SugiyamaData() { LayerId = i, FuturePosition = 0, HistoryCount = 0, FutureCount = 0, Position = newNodePosition, IsVirtual = true };

						virtualLayer.Insert((int)newNodePosition, virtualNode);

						for (int j = (int)newNodePosition + 1; j < virtualLayer.Count; j++)
						{
							virtualLayer[j].Data.Position += 1;
						}

						Edge<SugiyamaData, object> virtualLink = new Edge<SugiyamaData, object>() { NumberOfVirtualNodes = 0, Source = link.Source, Sink = virtualNode };

						link.Source = virtualNode;

						this.graph.AddNode(virtualNode);

						this.graph.AddLink(virtualLink);

						virtualNode.Id = graph.Nodes.Count - 1;

						this.MapVirtualNode(virtualNode, link);
					}

					link.NumberOfVirtualNodes = sinkLayerId - sourceLayerId - 1;
				}
			}
		}

		/// <summary>
		/// Follows each split link back through its chain, Source then Incoming[0], collecting the
		/// centres of the virtual nodes as bend points ordered from source to sink. It then
		/// reconnects the link to the original source.
		/// </summary>
		private void RemoveDummies()
		{
			// This section is called "Remove Virtual Nodes" by Sugiyama.
			// It simply removes all the virtual nodes (flatteners) introduced
			// in the Insert Virtual Nodes section (we're talking about a
			// principle call "Sugiyama"; don't mess it up).
			foreach (Edge<SugiyamaData, object> link in this.graph.Links)
			{
				// Links without virtual nodes need here not to be
				// touched at all, they can't help us.
				if (link.NumberOfVirtualNodes != 0)
				{
					var points = new List<Point>();

					// Run two pointers at once. One for original node and
					// the other for links between original nodes and created
					// virtual nodes.
					Edge<SugiyamaData, object> edge = link;
					for (int i = 0; i < link.NumberOfVirtualNodes; i++)
					{
						Node<SugiyamaData, object> node = edge.Source;
						Edge<SugiyamaData, object> e = node.Incoming[0];
						points.Insert(0, e.Source.BoundingRectangle.Center());
						edge = e;
					}

					link.Source = edge.Source;
					link.NumberOfVirtualNodes = 0;
					link.Points = points;
				}
			}
		}

		/// <summary>
		/// Runs at most four rounds of bottom-up then top-down barycentre sorting, stopping early
		/// when a whole round reorders nothing. Each layer is reordered against the one it was just
		/// compared with, so later layers see the earlier results.
		/// </summary>
		private void OptimizeCrossings()
		{
			int swapCount = -1;
			int iterationCount = 0;

			// As it's clearly mentioned in Sugiyama's paper, the loop should be done
			// repeatedly; in each iteration, all nodes should be swapped. The algorithm
			// ends if both upwards and downwards passes lead to no path-crossings.
			while (swapCount != 0 && iterationCount++ <= 3)
			{
				swapCount = 0;

				// Layers are iterated from bottom to top...
				for (int i = this.layers.Count - 1; i >= 1; i--)
				{
					swapCount = swapCount + this.OptimizeCrossings(i, false);
				}

				// then, from top to bottom
				for (int i = 0; i < this.layers.Count - 1; i++)
				{
					swapCount = swapCount + this.OptimizeCrossings(i);
				}
			}
		}

		/// <summary>
		/// Sorts the layer next to layerIndex, below it when movingDownwards and above it
		/// otherwise, and returns how many slots now hold a different node than before the sort.
		/// That count is 0 when the order did not change.
		/// </summary>
		private int OptimizeCrossings(int layerIndex, bool movingDownwards = true)
		{
			// The algorithm basically helps to swap nodes with their neighbours
			// by minimizing the path-crossings in the layer it has worked on. All nodes
			// should be sorted again, first by predecesor/sucessor positions (by looking
			// at the upper/lower layer which had been sorted before this one); then, by
			// degree (if their positions are equal). This procedure should be done repeatedly
			// (it should happen such a c times that if upwards/downwards pass done, the number
			// of path-crossings will be No, where No >= crossings in the layer after changes),
			// and since the biggest part of an ediface is accomplished in the first pass, then
			// the looseness of the time will not be criticized.
			int neighbourLayerIndex = movingDownwards ? layerIndex + 1 : layerIndex - 1;

			List<Node<SugiyamaData, object>> neighbourLayer = this.layers[neighbourLayerIndex];

			// Create a clone for later use in sorting
			var neighbourLayerCopy = new List<Node<SugiyamaData, object>>(neighbourLayer);

			// Recalculate the position for all nodes in the layer above the one to be traversed.
			if (movingDownwards)
			{
				this.UpdateHistoryPositions(neighbourLayerIndex);
			}
			else
			{
				this.UpdateFuturePositions(neighbourLayerIndex);
			}

			// Sort the current layer in accordance with what we've discussed above
			neighbourLayer.Sort(new HistoryPositionComparer());

			// Set positions by trust
			for (int i = 0; i < neighbourLayer.Count; i++)
			{
				// After sorting, positions are reset to whole slot numbers 0..Count-1, so any
				// fractional positions are dropped here.
				neighbourLayer[i].Data.Position = i;
			}

			// Calculate and return how many times the sorting changed the layer order
			int count = neighbourLayer.Where((t, i) => t != neighbourLayerCopy[i]).Count();

			return count;
		}

		/// <summary>
		/// Sets HistoryPosition, the mean position of the neighbours in layer layerId−1, and
		/// HistoryCount for each node in the layer. A node with no such neighbours gets its own
		/// index and a count of 0, so it tends to keep its place when sorted.
		/// </summary>
		private void UpdateHistoryPositions(int layerId)
		{
			if (layerId == 0)
			{
				return;
			}

			List<Node<SugiyamaData, object>> layer = this.layers[layerId];
			List<Node<SugiyamaData, object>> historyLayer = new List<Node<SugiyamaData, object>>();

			this.layers[layerId - 1].ForEach(historyLayer.Add);

			for (int i = 0; i < layer.Count; i++)
			{
				Node<SugiyamaData, object> node = layer[i];
				SugiyamaData nodeData = node.Data;
				double sum = 0;
				int inLinkCount = 0;

				IList<Edge<SugiyamaData, object>> incomingLinks = node.Incoming;

				foreach (Edge<SugiyamaData, object> link in incomingLinks.Where(link => historyLayer.Contains(link.Source)))
				{
					++inLinkCount;

					sum += link.Source.Data.Position;
				}

				IList<Edge<SugiyamaData, object>> outgoingLinks = node.Outgoing;

				foreach (Edge<SugiyamaData, object> link in outgoingLinks.Where(link => historyLayer.Contains(link.Sink)))
				{
					++inLinkCount;

					sum += link.Sink.Data.Position;
				}

				if (inLinkCount == 0)
				{
					nodeData.HistoryPosition = i;

					nodeData.HistoryCount = 0;
				}
				else
				{
					nodeData.HistoryPosition = sum / inLinkCount;

					nodeData.HistoryCount = inLinkCount;
				}
			}
		}
		/// <summary>
		/// This mirrors UpdateHistoryPositions but uses layer layerId+1 to fill FuturePosition and
		/// FutureCount.
		/// </summary>
		private void UpdateFuturePositions(int layerId)
		{
			if (layerId == this.layers.Count - 1)
			{
				return;
			}

			List<Node<SugiyamaData, object>> layer = this.layers[layerId];
			List<Node<SugiyamaData, object>> futureLayer = new List<Node<SugiyamaData, object>>();
			this.layers[layerId + 1].ForEach(futureLayer.Add);

			for (int i = 0; i < layer.Count; i++)
			{
				Node<SugiyamaData, object> node = layer[i];
				SugiyamaData nodeData = node.Data;
				double sum = 0;
				int outgoingLinkCount = 0;

				IList<Edge<SugiyamaData, object>> incomingLinks = node.Incoming;

				foreach (Edge<SugiyamaData, object> link in incomingLinks.Where(link => futureLayer.Contains(link.Source)))
				{
					++outgoingLinkCount;

					sum += link.Source.Data.Position;
				}

				IList<Edge<SugiyamaData, object>> outgoingLinks = node.Outgoing;

				foreach (Edge<SugiyamaData, object> link in outgoingLinks.Where(link => futureLayer.Contains(link.Sink)))
				{
					++outgoingLinkCount;

					sum += link.Sink.Data.Position;
				}

				if (outgoingLinkCount == 0)
				{
					nodeData.FuturePosition = i;

					nodeData.FutureCount = 0;
				}
				else
				{
					nodeData.FuturePosition = sum / outgoingLinkCount;

					nodeData.FutureCount = outgoingLinkCount;
				}
			}
		}

		/// <summary>
		/// Moves the sinks of links that start and end in the same layer down one layer, creating a
		/// new layer if needed. After each layer changes it stops and scans again from layer 0, and
		/// it repeats until no such link remains.
		/// </summary>
		private void CheckConnectedNodesOnSameLayer()
		{
			bool anyChanges;
			do
			{
				int layerIndex = 0;
				var connectedNodes = new List<Node<SugiyamaData, object>>();

				anyChanges = false;

				foreach (List<Node<SugiyamaData, object>> layer in this.layers)
				{
					connectedNodes.Clear();

					int index = layerIndex;

					foreach (Edge<SugiyamaData, object> link in layer.SelectMany(node => node.Outgoing.Select(link => new
								{
									link,
									sinkData = link.GetOppositeNode(node).Data
								}).Where(a => a.sinkData.LayerId == index), (node, a) => a.link))
					{
						if (!connectedNodes.Contains(link.Sink))
						{
							connectedNodes.Add(link.Sink);
						}

						anyChanges = true;
					}

					if (!anyChanges)
					{
						layerIndex++;
						continue;
					}

					List<Node<SugiyamaData, object>> currentLayer = this.layers[layerIndex];
					List<Node<SugiyamaData, object>> nextLayer;
					if (layerIndex == this.layers.Count - 1)
					{
						nextLayer = new List<Node<SugiyamaData, object>>();
						this.layers.Add(nextLayer);
					}
					else
					{
						nextLayer = this.layers[layerIndex + 1];
					}

					foreach (Node<SugiyamaData, object> connectedNode in connectedNodes)
					{
						// Add the node to the next layer
						nextLayer.Add(connectedNode);
						// Remove it from the current one
						currentLayer.Remove(connectedNode);

						// Add 1 to the current layer id
						connectedNode.Data.LayerId += 1;
					}

					break;
				}
			} while (anyChanges);
		}
	}
}
