using System.Windows;

namespace Telerik.Windows.Diagrams.Core
{
    /// <summary>
    /// A shape layout state.
    /// </summary>
    public sealed class ShapeLayoutState
    {
        /// <summary>
        /// Gets or sets the position.
        /// </summary>
        /// <value>The position.</value>
        public Point Position { get; set; }
    }
}
