/*
 * Names the kinds of event the diagram publishes, in alphabetical order; the values are implicit,
 * so CommandExecuted is 0 and TextShapeCreated is 38.
 */
namespace Telerik.Windows.Diagrams.Core
{
    /// <summary>
    /// Specifies the events published by the diagram.
    /// </summary>
    public enum DiagramEvent
    {
        /// <summary>
        /// Each value comes from the member's position, so a member added anywhere but the end
        /// shifts the value of every later member.
        /// </summary>
        CommandExecuted,
        ConnectionAdded,
        ConnectionAdding,
        ConnectionDeserialized,
        ConnectionManipulationCompleted,
        ConnectionManipulationDelta,
        ConnectionManipulationStarted,
        ConnectionRemoved,
        ConnectionSerialized,
        DiagramCleared,
        /// <summary>
        /// Drag, Pan, Resize and Rotate each have a plain, a Delta and a Preview member.
        /// </summary>
        Drag,
        DragDelta,
        DragPreview,
        GroupedItemsChanged,
        Layout,
        MetadataDeserialized,
        MetadataSerialized,
        Pan,
        PanDelta,
        PanPreview,
        PositionChanged,
        PreviewSelectionChanged,
        Resize,
        ResizeDelta,
        ResizePreview,
        Rotate,
        RotateDelta,
        RotatePreview,
        SelectionBoundsChanged,
        SelectionChanged,
        ShapeAdded,
        ShapeAdding,
        ShapeClicked,
        ShapeDeserialized,
        ShapeDoubleClicked,
        ShapeRemoved,
        ShapeSerialized,
        SnappingLinesCalculated,
        TextShapeCreated
    }
}
