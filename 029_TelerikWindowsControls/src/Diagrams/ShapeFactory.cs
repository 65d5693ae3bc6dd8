/*
 * Maps three shape enumerations to fixed outline paths and connection gliding styles, held in
 * three static dictionaries that are built once, when the class is first used. Each path is WPF
 * path markup drawn inside a 0 to 100 box. GetShapeGeometry passes the stored text to
 * GeometryExtensions.GetPathGeometry and returns its result, while GetGlidingStyle returns the
 * style stored in the same entry. Both lookups use the dictionary indexer, so a type value with no
 * entry throws KeyNotFoundException instead of returning a default.
 */
using System.Collections.Generic;
using System.Windows.Media;
using Telerik.Windows.Diagrams.Core;

namespace Telerik.Windows.Controls.Diagrams
{
    /// <summary>
    /// Gives the outline geometry of each predefined shape type, drawn in a 100 by 100 box that the shape
    /// stretches to its size, and the gliding style that connections follow around it.
    /// </summary>
    public static class ShapeFactory
    {
        /// <summary>
        /// The collection initializer calls Add for each entry, so a repeated key would throw and
        /// stop the class from initializing; each enumeration value may appear at most once. The
        /// ellipse path draws two arcs of radius 50, from (0,50) to (100,50) and back, giving a
        /// circle centred at (50,50) that touches all four edges of the box. The rounded rectangle
        /// replaces each corner with an arc of radius 10, so its straight edges run from 10 to 90.
        /// The gliding style is chosen per entry: the hexagon, octagon and both crosses use
        /// Rectangle, while the pentagon, heptagon, stars and cloud use Ellipse.
        /// </summary>
        private static readonly Dictionary<CommonShapeType, PredefinedGeometry> CommonShapes = new Dictionary<CommonShapeType, PredefinedGeometry>
        {
            { CommonShapeType.EllipseShape, new PredefinedGeometry("M0,50 A50,50 0 1 1 100,50 A50,50 0 1 1 0,50 Z", GlidingStyle.Ellipse) },
            { CommonShapeType.RoundedRectangleShape, new PredefinedGeometry("M10,0 L90,0 A10,10 0 0 1 100,10 L100,90 A10,10 0 0 1 90,100 L10,100 A10,10 0 0 1 0,90 L0,10 A10,10 0 0 1 10,0 Z", GlidingStyle.Rectangle) },
            { CommonShapeType.CloudShape, new PredefinedGeometry("M25,85 A20,20 0 0 1 15,48 A22,22 0 0 1 45,22 A25,25 0 0 1 85,35 A20,20 0 0 1 85,85 Z", GlidingStyle.Ellipse) },
            { CommonShapeType.RightTriangleShape, new PredefinedGeometry("M0,0 L100,100 L0,100 Z", GlidingStyle.RightTriangle) },
            { CommonShapeType.RectangleShape, new PredefinedGeometry("M0,0 L100,0 L100,100 L0,100 Z", GlidingStyle.Rectangle) },
            { CommonShapeType.TriangleShape, new PredefinedGeometry("M50,0 L100,100 L0,100 Z", GlidingStyle.Triangle) },
            { CommonShapeType.PentagonShape, new PredefinedGeometry("M50,0 L97.6,34.5 L79.4,90.5 L20.6,90.5 L2.4,34.5 Z", GlidingStyle.Ellipse) },
            { CommonShapeType.HeptagonShape, new PredefinedGeometry("M50,0 L89.1,18.8 L98.7,61.1 L71.7,95 L28.3,95 L1.3,61.1 L10.9,18.8 Z", GlidingStyle.Ellipse) },
            { CommonShapeType.HexagonShape, new PredefinedGeometry("M25,0 L75,0 L100,50 L75,100 L25,100 L0,50 Z", GlidingStyle.Rectangle) },
            { CommonShapeType.OctagonShape, new PredefinedGeometry("M30,0 L70,0 L100,30 L100,70 L70,100 L30,100 L0,70 L0,30 Z", GlidingStyle.Rectangle) },
            { CommonShapeType.CrossShape, new PredefinedGeometry("M35,0 L65,0 L65,35 L100,35 L100,65 L65,65 L65,100 L35,100 L35,65 L0,65 L0,35 L35,35 Z", GlidingStyle.Rectangle) },
            { CommonShapeType.Cross2Shape, new PredefinedGeometry("M20,0 L50,30 L80,0 L100,20 L70,50 L100,80 L80,100 L50,70 L20,100 L0,80 L30,50 L0,20 Z", GlidingStyle.Rectangle) },
            { CommonShapeType.Star5Shape, new PredefinedGeometry("M50,0 L61.8,33.8 L97.6,34.5 L69,56.2 L79.4,90.5 L50,70 L20.6,90.5 L31,56.2 L2.4,34.5 L38.2,33.8 Z", GlidingStyle.Ellipse) },
            { CommonShapeType.Star6Shape, new PredefinedGeometry("M50,0 L63.8,26.2 L93.3,25 L77.5,50 L93.3,75 L63.8,73.8 L50,100 L36.2,73.8 L6.7,75 L22.5,50 L6.7,25 L36.2,26.2 Z", GlidingStyle.Ellipse) },
            { CommonShapeType.Star7Shape, new PredefinedGeometry("M50,0 L61.9,25.2 L89.1,18.8 L76.8,43.9 L98.7,61.1 L71.5,67.1 L71.7,95 L50,77.5 L28.3,95 L28.5,67.1 L1.3,61.1 L23.2,43.9 L10.9,18.8 L38.1,25.2 Z", GlidingStyle.Ellipse) },
        };

        /// <summary>
        /// Several paths hold more than one figure. After the outline's Z, a new M starts extra
        /// strokes drawn over the shape, such as the line at y 20 in CreateRequestShape, or the
        /// one, two or three arcs at y 10, 25 and 40 in the three Database shapes. Only
        /// DecisionShape and SortShape use Diamond; their outline has corners at the edge midpoints
        /// (50,0), (100,50), (50,100) and (0,50). The top curve of MicroformRecordingShape has
        /// control points at y 20 and -20. These swing it to about y -5.6 at t = 0.75, a little
        /// outside the box.
        /// </summary>
        private static readonly Dictionary<FlowChartShapeType, PredefinedGeometry> FlowChartShapes = new Dictionary<FlowChartShapeType, PredefinedGeometry>
        {
            { FlowChartShapeType.BeginLoopShape, new PredefinedGeometry("M15,0 L85,0 L100,20 L100,100 L0,100 L0,20 Z", GlidingStyle.Rectangle) },
            { FlowChartShapeType.CardShape, new PredefinedGeometry("M20,0 L100,0 L100,100 L0,100 L0,20 Z", GlidingStyle.Rectangle) },
            { FlowChartShapeType.CollateShape, new PredefinedGeometry("M0,0 L100,0 L0,100 L100,100 Z", GlidingStyle.Rectangle) },
            { FlowChartShapeType.CreateRequestShape, new PredefinedGeometry("M0,0 L100,0 L100,100 L0,100 Z M0,20 L100,20", GlidingStyle.Rectangle) },
            { FlowChartShapeType.Database1Shape, new PredefinedGeometry("M0,10 A50,10 0 0 1 100,10 L100,90 A50,10 0 0 1 0,90 Z M0,10 A50,10 0 0 0 100,10", GlidingStyle.Rectangle) },
            { FlowChartShapeType.Database2Shape, new PredefinedGeometry("M0,10 A50,10 0 0 1 100,10 L100,90 A50,10 0 0 1 0,90 Z M0,10 A50,10 0 0 0 100,10 M0,25 A50,10 0 0 0 100,25", GlidingStyle.Rectangle) },
            { FlowChartShapeType.Database3Shape, new PredefinedGeometry("M0,10 A50,10 0 0 1 100,10 L100,90 A50,10 0 0 1 0,90 Z M0,10 A50,10 0 0 0 100,10 M0,25 A50,10 0 0 0 100,25 M0,40 A50,10 0 0 0 100,40", GlidingStyle.Rectangle) },
            { FlowChartShapeType.DataShape, new PredefinedGeometry("M20,0 L100,0 L80,100 L0,100 Z", GlidingStyle.Rectangle) },
            { FlowChartShapeType.DataStoreShape, new PredefinedGeometry("M10,0 L100,0 A10,50 0 0 0 100,100 L10,100 A10,50 0 0 1 10,0 Z", GlidingStyle.Rectangle) },
            { FlowChartShapeType.DecisionShape, new PredefinedGeometry("M50,0 L100,50 L50,100 L0,50 Z", GlidingStyle.Diamond) },
            { FlowChartShapeType.DelayShape, new PredefinedGeometry("M0,0 L50,0 A50,50 0 0 1 50,100 L0,100 Z", GlidingStyle.Rectangle) },
            { FlowChartShapeType.DevidedProcessShape, new PredefinedGeometry("M0,0 L100,0 L100,100 L0,100 Z M0,30 L100,30", GlidingStyle.Rectangle) },
            { FlowChartShapeType.DirectDataShape, new PredefinedGeometry("M10,0 L90,0 A10,50 0 0 1 90,100 L10,100 A10,50 0 0 1 10,0 Z M90,0 A10,50 0 0 0 90,100", GlidingStyle.Rectangle) },
            { FlowChartShapeType.DisplayShape, new PredefinedGeometry("M20,0 L80,0 A20,50 0 0 1 80,100 L20,100 L0,50 Z", GlidingStyle.Rectangle) },
            { FlowChartShapeType.DocumentShape, new PredefinedGeometry("M0,0 L100,0 L100,85 C75,70 25,100 0,85 Z", GlidingStyle.Rectangle) },
            { FlowChartShapeType.DuplicatingShape, new PredefinedGeometry("M10,0 L100,0 L100,90 L90,90 L90,100 L0,100 L0,10 L10,10 Z M10,10 L90,10 L90,90", GlidingStyle.Rectangle) },
            { FlowChartShapeType.ExternalDataShape, new PredefinedGeometry("M10,0 L100,0 A10,50 0 0 0 100,100 L10,100 A10,50 0 0 1 10,0 Z", GlidingStyle.Rectangle) },
            { FlowChartShapeType.FeedbackShape, new PredefinedGeometry("M0,0 L100,0 L50,50 Z M50,50 L100,100 L0,100 Z", GlidingStyle.Triangle) },
            { FlowChartShapeType.FramedRectangleShape, new PredefinedGeometry("M0,0 L100,0 L100,100 L0,100 Z M10,10 L90,10 L90,90 L10,90 Z", GlidingStyle.Rectangle) },
            { FlowChartShapeType.InternalStorageShape, new PredefinedGeometry("M0,0 L100,0 L100,100 L0,100 Z M15,0 L15,100 M0,15 L100,15", GlidingStyle.Rectangle) },
            { FlowChartShapeType.LinedDocumentShape, new PredefinedGeometry("M0,0 L100,0 L100,85 C75,70 25,100 0,85 Z M10,0 L10,90", GlidingStyle.Rectangle) },
            { FlowChartShapeType.LoopLimitShape, new PredefinedGeometry("M0,0 L100,0 L100,80 L85,100 L15,100 L0,80 Z", GlidingStyle.Rectangle) },
            { FlowChartShapeType.ManualInputShape, new PredefinedGeometry("M0,25 L100,0 L100,100 L0,100 Z", GlidingStyle.Rectangle) },
            { FlowChartShapeType.ManualOperationShape, new PredefinedGeometry("M0,0 L100,0 L80,100 L20,100 Z", GlidingStyle.Rectangle) },
            { FlowChartShapeType.MessageFromUserShape, new PredefinedGeometry("M0,0 L100,0 L75,50 L100,100 L0,100 Z", GlidingStyle.Rectangle) },
            { FlowChartShapeType.MessageToUserShape, new PredefinedGeometry("M0,0 L75,0 L100,50 L75,100 L0,100 Z", GlidingStyle.Rectangle) },
            { FlowChartShapeType.MicroformProcessingShape, new PredefinedGeometry("M0,0 L50,15 L100,0 L100,100 L50,85 L0,100 Z", GlidingStyle.Rectangle) },
            { FlowChartShapeType.MicroformRecordingShape, new PredefinedGeometry("M0,0 C35,20 65,-20 100,0 L100,100 C65,80 35,120 0,100 Z", GlidingStyle.Rectangle) },
            { FlowChartShapeType.MultipleDocumentShape, new PredefinedGeometry("M20,0 L100,0 L100,70 L90,70 L90,80 L80,80 L80,85 C60,75 20,100 0,85 L0,20 L10,20 L10,10 L20,10 Z", GlidingStyle.Rectangle) },
            { FlowChartShapeType.OffPageConnectionShape, new PredefinedGeometry("M0,0 L100,0 L100,70 L50,100 L0,70 Z", GlidingStyle.Rectangle) },
            { FlowChartShapeType.OffPageLinkShape, new PredefinedGeometry("M0,0 L70,0 L100,50 L70,100 L0,100 Z", GlidingStyle.Rectangle) },
            { FlowChartShapeType.OffPageReflectionShape, new PredefinedGeometry("M30,0 L100,0 L100,100 L30,100 L0,50 Z", GlidingStyle.Rectangle) },
            { FlowChartShapeType.OrShape, new PredefinedGeometry("M0,50 A50,50 0 1 1 100,50 A50,50 0 1 1 0,50 Z M50,0 L50,100 M0,50 L100,50", GlidingStyle.Ellipse) },
            { FlowChartShapeType.PaperTapeShape, new PredefinedGeometry("M0,10 C30,30 70,-10 100,10 L100,90 C70,70 30,110 0,90 Z", GlidingStyle.Rectangle) },
            { FlowChartShapeType.PredefinedShape, new PredefinedGeometry("M0,0 L100,0 L100,100 L0,100 Z M10,0 L10,100 M90,0 L90,100", GlidingStyle.Rectangle) },
            { FlowChartShapeType.PreparationShape, new PredefinedGeometry("M20,0 L80,0 L100,50 L80,100 L20,100 L0,50 Z", GlidingStyle.Rectangle) },
            { FlowChartShapeType.PrimitiveFromCallShape, new PredefinedGeometry("M0,0 L100,0 L100,100 L0,100 L25,50 Z", GlidingStyle.Rectangle) },
            { FlowChartShapeType.PrimitiveToCallShape, new PredefinedGeometry("M0,0 L75,0 L100,50 L75,100 L0,100 L25,50 Z", GlidingStyle.Rectangle) },
            { FlowChartShapeType.SequentialDataShape, new PredefinedGeometry("M0,50 A50,50 0 1 1 100,50 A50,50 0 1 1 0,50 Z M50,100 L100,100 L100,85", GlidingStyle.Ellipse) },
            { FlowChartShapeType.SortShape, new PredefinedGeometry("M50,0 L100,50 L50,100 L0,50 Z M0,50 L100,50", GlidingStyle.Diamond) },
            { FlowChartShapeType.StartShape, new PredefinedGeometry("M0,50 A50,50 0 1 1 100,50 A50,50 0 1 1 0,50 Z", GlidingStyle.Ellipse) },
            { FlowChartShapeType.StoredDataShape, new PredefinedGeometry("M15,0 L100,0 A15,50 0 0 0 100,100 L15,100 A15,50 0 0 1 15,0 Z", GlidingStyle.Rectangle) },
            { FlowChartShapeType.SummingJunctionShape, new PredefinedGeometry("M0,50 A50,50 0 1 1 100,50 A50,50 0 1 1 0,50 Z M15,15 L85,85 M85,15 L15,85", GlidingStyle.Ellipse) },
            { FlowChartShapeType.TerminatorShape, new PredefinedGeometry("M25,0 L75,0 A25,50 0 0 1 75,100 L25,100 A25,50 0 0 1 25,0 Z", GlidingStyle.Rectangle) },
            { FlowChartShapeType.TransmittalTapeShape, new PredefinedGeometry("M0,0 L100,0 L100,85 C75,70 25,100 0,85 Z", GlidingStyle.Rectangle) },
        };

        /// <summary>
        /// Every arrow entry uses Rectangle for gliding. Arrow1 to Arrow4 are one arrow turned four
        /// ways. Arrow1 has its shaft between y 30 and 70 up to x 60 and its tip at (100,50);
        /// Arrow2 mirrors it to point at (0,50); Arrow3 points up to (50,0) and Arrow4 points down
        /// to (50,100). The DoubleArrow paths point both ways along one axis or both axes.
        /// DoubleArrow3 has four tips, at (0,50), (50,0), (100,50) and (50,100).
        /// </summary>
        private static readonly Dictionary<ArrowShapeType, PredefinedGeometry> ArrowShapes = new Dictionary<ArrowShapeType, PredefinedGeometry>
        {
            { ArrowShapeType.Arrow1, new PredefinedGeometry("M0,30 L60,30 L60,0 L100,50 L60,100 L60,70 L0,70 Z", GlidingStyle.Rectangle) },
            { ArrowShapeType.Arrow2, new PredefinedGeometry("M100,30 L40,30 L40,0 L0,50 L40,100 L40,70 L100,70 Z", GlidingStyle.Rectangle) },
            { ArrowShapeType.Arrow3, new PredefinedGeometry("M30,100 L30,40 L0,40 L50,0 L100,40 L70,40 L70,100 Z", GlidingStyle.Rectangle) },
            { ArrowShapeType.Arrow4, new PredefinedGeometry("M30,0 L30,60 L0,60 L50,100 L100,60 L70,60 L70,0 Z", GlidingStyle.Rectangle) },
            { ArrowShapeType.Arrow5, new PredefinedGeometry("M0,20 L70,20 L70,0 L100,50 L70,100 L70,80 L0,80 L20,50 Z", GlidingStyle.Rectangle) },
            { ArrowShapeType.Arrow6, new PredefinedGeometry("M0,0 L70,0 L100,50 L70,100 L0,100 L30,50 Z", GlidingStyle.Rectangle) },
            { ArrowShapeType.Arrow7, new PredefinedGeometry("M0,30 L50,30 L50,0 L100,50 L50,100 L50,70 L0,70 Z M10,30 L10,70 M20,30 L20,70", GlidingStyle.Rectangle) },
            { ArrowShapeType.Arrow8, new PredefinedGeometry("M0,100 L0,60 A40,40 0 0 1 40,20 L70,20 L70,0 L100,35 L70,70 L70,50 L40,50 A10,10 0 0 0 30,60 L30,100 Z", GlidingStyle.Rectangle) },
            { ArrowShapeType.DoubleArrow1, new PredefinedGeometry("M0,50 L30,0 L30,30 L70,30 L70,0 L100,50 L70,100 L70,70 L30,70 L30,100 Z", GlidingStyle.Rectangle) },
            { ArrowShapeType.DoubleArrow2, new PredefinedGeometry("M50,0 L100,30 L70,30 L70,70 L100,70 L50,100 L0,70 L30,70 L30,30 L0,30 Z", GlidingStyle.Rectangle) },
            { ArrowShapeType.DoubleArrow3, new PredefinedGeometry("M0,50 L25,25 L25,40 L40,40 L40,25 L25,25 L50,0 L75,25 L60,25 L60,40 L75,40 L75,25 L100,50 L75,75 L75,60 L60,60 L60,75 L75,75 L50,100 L25,75 L40,75 L40,60 L25,60 L25,75 Z", GlidingStyle.Rectangle) },
            { ArrowShapeType.DoubleArrow4, new PredefinedGeometry("M0,50 L20,20 L20,40 L80,40 L80,20 L100,50 L80,80 L80,60 L20,60 L20,80 Z", GlidingStyle.Rectangle) },
            { ArrowShapeType.DoubleArrow5, new PredefinedGeometry("M50,0 L80,20 L60,20 L60,80 L80,80 L50,100 L20,80 L40,80 L40,20 L20,20 Z", GlidingStyle.Rectangle) },
        };

        /// <summary>
        /// Gets the geometry of a common shape.
        /// </summary>
        public static Geometry GetShapeGeometry(CommonShapeType type)
        {
            // The indexer throws KeyNotFoundException for a value missing from CommonShapes.
            // Otherwise the stored path text goes to GeometryExtensions.GetPathGeometry, and its
            // result is returned as is.
            return GeometryExtensions.GetPathGeometry(CommonShapes[type].Path);
        }

        /// <summary>
        /// Gets the geometry of a flow chart shape.
        /// </summary>
        public static Geometry GetShapeGeometry(FlowChartShapeType type)
        {
            // This is the same lookup against FlowChartShapes. A multi-figure path, such as
            // SummingJunctionShape's circle with its two diagonals, comes back as a single
            // Geometry.
            return GeometryExtensions.GetPathGeometry(FlowChartShapes[type].Path);
        }

        /// <summary>
        /// Gets the geometry of an arrow shape.
        /// </summary>
        public static Geometry GetShapeGeometry(ArrowShapeType type)
        {
            // This reads ArrowShapes. An ArrowShapeType value with no entry throws
            // KeyNotFoundException; there is no fallback outline.
            return GeometryExtensions.GetPathGeometry(ArrowShapes[type].Path);
        }

        /// <summary>
        /// Gets the gliding style that fits a common shape.
        /// </summary>
        public static GlidingStyle GetGlidingStyle(CommonShapeType type)
        {
            // The style comes from the same dictionary entry that GetShapeGeometry reads for this
            // type, so a shape's outline and its gliding style always come from one table row.
            return CommonShapes[type].GlidingStyle;
        }

        /// <summary>
        /// Gets the gliding style that fits a flow chart shape.
        /// </summary>
        public static GlidingStyle GetGlidingStyle(FlowChartShapeType type)
        {
            // For example, DecisionShape gives Diamond and StartShape gives Ellipse. A missing key
            // throws, as it does in the geometry lookup.
            return FlowChartShapes[type].GlidingStyle;
        }

        /// <summary>
        /// Gets the gliding style that fits an arrow shape.
        /// </summary>
        public static GlidingStyle GetGlidingStyle(ArrowShapeType type)
        {
            // Every entry in ArrowShapes stores Rectangle, so any arrow type found in the table
            // returns Rectangle.
            return ArrowShapes[type].GlidingStyle;
        }
    }
}
