/*
 * Declares two internal enums naming diagram transformation kinds and zoom modes.
 */
using System.Windows;

namespace Telerik.Windows.Controls.Diagrams
{
    internal enum DiagramTransformationType
    {
        Pan,
        Zoom
    }

    internal enum ZoomType
    {
        Incremental,
        Absolute,
        Relative
    }
}
