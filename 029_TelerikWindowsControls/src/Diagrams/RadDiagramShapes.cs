/*
 * Lists named shape kinds as three enumerations: flow-chart symbols, common outlines such as
 * polygons and stars, and arrow variants. No member is given an explicit value, so each one's
 * underlying integer is its zero-based position in declaration order.
 */
using Telerik.Windows.Diagrams.Core;
using Telerik.Windows.Controls.Diagrams;

namespace Telerik.Windows.Controls.Diagrams
{
    /// <summary>
    /// Members are numbered from 0 in the order written, so inserting or reordering entries changes
    /// the integer behind every later name.
    /// </summary>
    public enum FlowChartShapeType
    {
        BeginLoopShape,
        CardShape,
        CollateShape,
        CreateRequestShape,
        Database1Shape,
        Database2Shape,
        Database3Shape,
        DataShape,
        DataStoreShape,
        DecisionShape,
        DelayShape,
        DevidedProcessShape,
        DirectDataShape,
        DisplayShape,
        DocumentShape,
        DuplicatingShape,
        ExternalDataShape,
        FeedbackShape,
        FramedRectangleShape,
        InternalStorageShape,
        LinedDocumentShape,
        LoopLimitShape,
        ManualInputShape,
        ManualOperationShape,
        MessageFromUserShape,
        MessageToUserShape,
        MicroformProcessingShape,
        MicroformRecordingShape,
        MultipleDocumentShape,
        OffPageConnectionShape,
        OffPageLinkShape,
        OffPageReflectionShape,
        OrShape,
        PaperTapeShape,
        PredefinedShape,
        PreparationShape,
        PrimitiveFromCallShape,
        PrimitiveToCallShape,
        SequentialDataShape,
        SortShape,
        StartShape,
        StoredDataShape,
        SummingJunctionShape,
        TerminatorShape,
        TransmittalTapeShape
    }

    /// <summary>
    /// Numbered from 0 as declared, so EllipseShape is 0 and Star7Shape is 14.
    /// </summary>
    public enum CommonShapeType
    {
        EllipseShape,
        RoundedRectangleShape,
        CloudShape,
        RightTriangleShape,
        RectangleShape,
        TriangleShape,
        PentagonShape,
        HeptagonShape,
        HexagonShape,
        OctagonShape,
        CrossShape,
        Cross2Shape,
        Star5Shape,
        Star6Shape,
        Star7Shape
    }

    /// <summary>
    /// Arrow1 to Arrow8 take values 0 to 7, and DoubleArrow1 to DoubleArrow5 follow at 8 to 12.
    /// </summary>
    public enum ArrowShapeType
    {
        Arrow1,
        Arrow2,
        Arrow3,
        Arrow4,
        Arrow5,
        Arrow6,
        Arrow7,
        Arrow8,
        DoubleArrow1,
        DoubleArrow2,
        DoubleArrow3,
        DoubleArrow4,
        DoubleArrow5
    }
}
