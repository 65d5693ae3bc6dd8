namespace Telerik.Windows.Diagrams.Core
{
    /// <summary>
    /// Sizes, radii and factors shared by the diagram engine and control.
    /// </summary>
    public static class DiagramConstants
    {
        /// <summary>Side of the box searched around a point for items, in diagram units.</summary>
        public const double SelectionHitTestRadius = 10;

        /// <summary>Radius around the rotation handle that starts a rotation.</summary>
        public const double RotationHitTestRadius = 12;

        /// <summary>Smallest width and height a resize leaves a shape.</summary>
        public const double MinimumShapeSize = 5;

        /// <summary>Smallest width and height of the manipulation adorner.</summary>
        public const double MinimumAdornerSize = 10;

        /// <summary>Step, in degrees, that rotations snap to.</summary>
        public const double RotationAngleSnap = 5;

        /// <summary>Distance the mouse must move before a drag starts.</summary>
        public const double StartDragDelta = 4;

        /// <summary>Cell size of the segmentation grid.</summary>
        public const int SegmentStep = 100;

        /// <summary>Radius of the rounded corners of connections.</summary>
        public const double ConnectionCornerRadius = 5;

        /// <summary>Space kept between a container's edge and its children.</summary>
        public const double ContainerMargin = 10;

        /// <summary>Radius of the bridge drawn where connections cross.</summary>
        public const double CrossingRadius = 5;

        /// <summary>Smallest zoom.</summary>
        public const double MinimumZoom = 0.05;

        /// <summary>Largest zoom.</summary>
        public const double MaximumZoom = 20;

        /// <summary>Amount one zoom step adds or removes.</summary>
        public const double ZoomFactor = 0.25;

        /// <summary>Factor one zoom step multiplies or divides by.</summary>
        public const double ZoomScaleFactor = 1.1;
    }
}
