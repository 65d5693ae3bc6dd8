/*
 * Arranges a diagram in layers by running SugiyamaProcessor over each component of the graph and
 * then placing the components on a grid. The diagram entry point either lays out the flat graph
 * directly or, when container children are to be laid out, converts the diagram into a hyper-tree.
 * In that case it lays out each container's content and then the root level, positioning root
 * shapes immediately. In both cases the final bounding positions are gathered into a
 * DiagramLayoutState and handed, with the begin state, to EndLayout.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace Telerik.Windows.Diagrams.Core
{
    public class SugiyamaLayout : LayoutBase<SugiyamaData, object>
    {
        #region Public Methods

        public override void Layout(IGraph diagramControl, object settings)
        {
            var parametrization = settings as SugiyamaSettings;
            // Null settings fall back to defaults below, but a non-null object of another type is
            // rejected.
            if (settings != null && parametrization == null)
            {
                throw new ArgumentException("Settings must be of type 'SugiyamaSettings'.", "settings");
            }

            parametrization = parametrization ?? new SugiyamaSettings();

            var state = this.BeginLayout(diagramControl);

            var analysisSettings = new GraphAnalysisSettings
                {
                    IgnoreContainers = parametrization.IgnoreContainers,
                    IgnoreInvisible = parametrization.IgnoreInvisible,
                    LayoutContainerChildren = parametrization.LayoutContainerChildren
                };

            IList<Node<SugiyamaData, object>> nodes;

            if (!parametrization.IgnoreContainers && parametrization.LayoutContainerChildren)
            {
                var adapter = new DiagramToHyperTreeAdapter<SugiyamaData, object>();
                adapter.Convert(diagramControl, analysisSettings);
                var tree = adapter.HyperTree;

                // Each top-level container is passed with totalNodes by reference, which collects
                // the nodes whose positions are recorded further down.
                var containers = tree.Root.Children.ToList();

                var totalNodes = new List<Node<SugiyamaData, object>>();

                foreach (var c in containers)
                {
                    this.IterateContainerLayout(c, parametrization, ref totalNodes);
                }

                this.Layout(tree.Root.Data, parametrization);

                var root = tree.Root.Data.Graph.Nodes.ToList();

                // Root-level shapes get their new position right away, taken from their bounding
                // rectangle.
                for (int i = 0; i < root.Count; i++)
                {
                    var n = root[i];
                    n.AssociatedShape.Position = n.BoundingRectangle.Position();
                }

                totalNodes.AddRange(tree.Root.Data.Graph.Nodes);

                nodes = totalNodes;
            }
            else
            {
                var graph = new Graph<SugiyamaData, object>(diagramControl, true, analysisSettings);
                nodes = graph.Nodes;

                this.LayoutComponents(graph, parametrization);
            }

            var diagramState = new DiagramLayoutState();
            // Only nodes tied to a shape are recorded; each entry maps the shape to its bounding
            // rectangle's position.
            foreach (var node in nodes)
            {
                if (node.AssociatedShape != null)
                {
                    diagramState.ShapeStates.Add(node.AssociatedShape, new ShapeLayoutState { Position = node.BoundingRectangle.Position() });
                }
            }

            EndLayout(diagramControl as IGraphInternal, LayoutType.Tree, settings, state, diagramState, parametrization.IgnoreContainers || !parametrization.LayoutContainerChildren, parametrization.AnimateTransitions);
        }

        /// <summary>
        /// Lays out a single container level; settings of another type arrive in LayoutComponents
        /// as null.
        /// </summary>
        public override void Layout(ContainerGraph<SugiyamaData, object> containerGraph, object settings)
        {
            if (containerGraph == null) 
            {
                throw new ArgumentNullException("containerGraph");
            }

            var graph = containerGraph.Graph;
            this.LayoutComponents(graph, settings as SugiyamaSettings);
        }

        #endregion

        #region Methods

        /// <summary>
        /// An empty graph, or one for which Split returns no components, is left untouched.
        /// Otherwise one shared processor lays out each component on its own, and the components
        /// are then tiled using the grid width and margins from the settings.
        /// </summary>
        private void LayoutComponents(Graph<SugiyamaData, object> graph, SugiyamaSettings parametrization)
        {
            if (graph.Nodes.Count == 0)
            {
                return;
            }

            var components = graph.Split<SugiyamaData, object>().ToList();
            if (!components.Any())
            {
                return;
            }

            var processor = new SugiyamaProcessor();

            foreach (var layer in components)
            {
                processor.Layout(layer, parametrization);
            }

            this.GridLayoutComponents(components, parametrization.ComponentsGridWidth, parametrization.TotalMargin, parametrization.ComponentMargin);
        }

        #endregion
    }
}
