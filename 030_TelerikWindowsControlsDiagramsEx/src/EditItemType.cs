using System;

namespace Telerik.Windows.Controls.Diagrams.Extensions
{
    /// <summary>
    /// Defines the available editing filters.
    /// </summary>
    [Flags]
    public enum EditItemType
    {
        /// <summary>
        /// Editing will be disabled.
        /// </summary>
        None = 0,
        /// <summary>
        /// Editing shapes will be enabled.
        /// </summary>
        Shapes = 1,
        /// <summary>
        /// Editing connections will be enabled.
        /// </summary>
        Connections = 2,
        /// <summary>
        /// Editing custom items will be enabled.
        /// </summary>
        Custom = 4,
        /// <summary>
        /// Editing shapes, connections and custom items will be enabled.
        /// </summary>
        All=Shapes | Connections | Custom
    }
}
