/*
 * Options for turning a diagram into a graph. By default, invisible items are skipped, containers
 * are kept, and container children are not laid out.
 */
namespace Telerik.Windows.Diagrams.Core
{
    public class GraphAnalysisSettings
    {
        public GraphAnalysisSettings()
        {
            this.IgnoreInvisible = true;

            this.IgnoreContainers = false;

            this.LayoutContainerChildren = false;
        }

        public bool IgnoreContainers { get; set; }

        public bool IgnoreInvisible { get; set; }

        public bool LayoutContainerChildren { get; set; }

    }
}
