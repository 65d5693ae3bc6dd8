using System.Collections.Generic;

namespace Telerik.Windows.Diagrams.Core
{
    /// <summary>
    /// A diagram layout state.
    /// </summary>
    public sealed class DiagramLayoutState
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DiagramLayoutState"/> class.
        /// </summary>
        public DiagramLayoutState()
        {
            // Shape and connection states start empty; shapes are filled only by the layout that
            // builds this state, and connections are left empty in the shown code.
            ConnectionStates = new Dictionary<IConnection, ConnectionLayoutState>();
            ShapeStates = new Dictionary<IShape, ShapeLayoutState>();
        }

        /// <summary>
        /// Keyed by shape, so each shape can appear once; adding the same shape twice throws.
        /// </summary>
        public Dictionary<IShape, ShapeLayoutState> ShapeStates { get; set; }

        public Dictionary<IConnection, ConnectionLayoutState> ConnectionStates { get; set; }
    }
}
