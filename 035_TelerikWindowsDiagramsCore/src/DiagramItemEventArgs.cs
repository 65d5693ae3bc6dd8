/*
 * Wraps one diagram item given to the constructor; Item can be reassigned only from within this
 * assembly.
 */
using System.Timers;

namespace Telerik.Windows.Diagrams.Core
{
    /// <summary>
    /// Represents a DiagramItemEventArgs
    /// </summary>
    public class DiagramItemEventArgs
    {
        public DiagramItemEventArgs(IDiagramItem diagramItem)
        {
            this.Item = diagramItem;
        }

        public IDiagramItem Item { get; internal set; }
    }
}
