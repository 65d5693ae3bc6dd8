using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Telerik.Windows.Controls.Diagrams;
using Telerik.Windows.Controls.Diagrams.Primitives;
using Telerik.Windows.Diagrams.Core;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// A link drawn between two shapes (or free points) of a <see cref="RadDiagram"/>. Its ends follow the
    /// connectors of its source and target shapes; its line is a polyline, Bezier curve or spline through its
    /// connection points, with caps at both ends.
    /// </summary>
    public class RadDiagramConnection : RadDiagramItem, IConnection
    {
        /// <summary>Identifies the <see cref="ConnectionType"/> dependency property.</summary>
        public static readonly DependencyProperty ConnectionTypeProperty = DependencyProperty.Register("ConnectionType", typeof(ConnectionType), typeof(RadDiagramConnection), new PropertyMetadata(ConnectionType.Polyline, OnConnectionTypeChanged));

        /// <summary>Identifies the <see cref="SourceCapType"/> dependency property.</summary>
        public static readonly DependencyProperty SourceCapTypeProperty = DependencyProperty.Register("SourceCapType", typeof(CapType), typeof(RadDiagramConnection), new PropertyMetadata(CapType.None, OnGeometryAffectingPropertyChanged));

        /// <summary>Identifies the <see cref="TargetCapType"/> dependency property.</summary>
        public static readonly DependencyProperty TargetCapTypeProperty = DependencyProperty.Register("TargetCapType", typeof(CapType), typeof(RadDiagramConnection), new PropertyMetadata(CapType.Arrow1Filled, OnGeometryAffectingPropertyChanged));

        /// <summary>Identifies the <see cref="SourceCapSize"/> dependency property.</summary>
        public static readonly DependencyProperty SourceCapSizeProperty = DependencyProperty.Register("SourceCapSize", typeof(Size), typeof(RadDiagramConnection), new PropertyMetadata(new Size(7, 7), OnGeometryAffectingPropertyChanged));

        /// <summary>Identifies the <see cref="TargetCapSize"/> dependency property.</summary>
        public static readonly DependencyProperty TargetCapSizeProperty = DependencyProperty.Register("TargetCapSize", typeof(Size), typeof(RadDiagramConnection), new PropertyMetadata(new Size(7, 7), OnGeometryAffectingPropertyChanged));

        /// <summary>Identifies the <see cref="BezierTension"/> dependency property.</summary>
        public static readonly DependencyProperty BezierTensionProperty = DependencyProperty.Register("BezierTension", typeof(double), typeof(RadDiagramConnection), new PropertyMetadata(1d, OnGeometryAffectingPropertyChanged), IsValidBezierTension);

        /// <summary>Identifies the <see cref="Geometry"/> dependency property.</summary>
        public static readonly DependencyProperty GeometryProperty = DependencyProperty.Register("Geometry", typeof(Geometry), typeof(RadDiagramConnection), null);

        private const string AutoConnector = "Auto";
        private const string GlidingConnector = "Gliding";

        private readonly List<Point> connectionPoints = new List<Point>();
        private IShape source;
        private IShape target;
        private Point startPoint;
        private Point endPoint;
        private string sourceConnectorPosition = AutoConnector;
        private string targetConnectorPosition = AutoConnector;
        private bool isUpdating;

        static RadDiagramConnection()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadDiagramConnection), new FrameworkPropertyMetadata(typeof(RadDiagramConnection)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RadDiagramConnection"/> class.
        /// </summary>
        public RadDiagramConnection()
        {
            StyleManager.SetDefaultStyleKey(this, typeof(RadDiagramConnection));
        }

        /// <summary>
        /// Occurs when one of the connection's edit points is pressed.
        /// </summary>
        public event EventHandler<ManipulationPointActivatedEventArgs<IConnectionEditPoint>> ManipulationPointActivated;

        /// <summary>Gets or sets the shape the connection starts from.</summary>
        public IShape Source
        {
            get { return this.source; }
            set { this.SetEnd(ref this.source, value, "Source"); }
        }

        /// <summary>Gets or sets the shape the connection ends at.</summary>
        public IShape Target
        {
            get { return this.target; }
            set { this.SetEnd(ref this.target, value, "Target"); }
        }

        /// <summary>Gets or sets the start point in diagram coordinates.</summary>
        public Point StartPoint
        {
            get { return this.startPoint; }
            set { this.SetPoint(ref this.startPoint, value, "StartPoint"); }
        }

        /// <summary>Gets or sets the end point in diagram coordinates.</summary>
        public Point EndPoint
        {
            get { return this.endPoint; }
            set { this.SetPoint(ref this.endPoint, value, "EndPoint"); }
        }

        /// <summary>Gets or sets the name of the source connector: a connector name, "Auto" (nearest) or "Gliding".</summary>
        public string SourceConnectorPosition
        {
            get { return this.sourceConnectorPosition; }
            set { this.SetConnectorPosition(ref this.sourceConnectorPosition, value, "SourceConnectorPosition"); }
        }

        /// <summary>Gets or sets the name of the target connector: a connector name, "Auto" (nearest) or "Gliding".</summary>
        public string TargetConnectorPosition
        {
            get { return this.targetConnectorPosition; }
            set { this.SetConnectorPosition(ref this.targetConnectorPosition, value, "TargetConnectorPosition"); }
        }

        /// <summary>Gets the source connector the connection is attached to after the last update.</summary>
        public IConnector SourceConnectorResult { get; private set; }

        /// <summary>Gets the target connector the connection is attached to after the last update.</summary>
        public IConnector TargetConnectorResult { get; private set; }

        /// <summary>Gets or sets the connection type.</summary>
        public ConnectionType ConnectionType
        {
            get { return (ConnectionType)this.GetValue(ConnectionTypeProperty); }
            set { this.SetValue(ConnectionTypeProperty, value); }
        }

        /// <summary>Gets the bend points (polyline, spline) or the two control points (Bezier) between the ends.</summary>
        public IList<Point> ConnectionPoints
        {
            get { return this.connectionPoints; }
        }

        /// <summary>Gets the line geometry, relative to <see cref="RadDiagramItem.Position"/>.</summary>
        public Geometry Geometry
        {
            get { return (Geometry)this.GetValue(GeometryProperty); }
            private set { this.SetValue(GeometryProperty, value); }
        }

        /// <summary>Gets or sets the cap at the source end.</summary>
        public CapType SourceCapType
        {
            get { return (CapType)this.GetValue(SourceCapTypeProperty); }
            set { this.SetValue(SourceCapTypeProperty, value); }
        }

        /// <summary>Gets or sets the cap at the target end.</summary>
        public CapType TargetCapType
        {
            get { return (CapType)this.GetValue(TargetCapTypeProperty); }
            set { this.SetValue(TargetCapTypeProperty, value); }
        }

        /// <summary>Gets or sets the size of the source cap.</summary>
        public Size SourceCapSize
        {
            get { return (Size)this.GetValue(SourceCapSizeProperty); }
            set { this.SetValue(SourceCapSizeProperty, value); }
        }

        /// <summary>Gets or sets the size of the target cap.</summary>
        public Size TargetCapSize
        {
            get { return (Size)this.GetValue(TargetCapSizeProperty); }
            set { this.SetValue(TargetCapSizeProperty, value); }
        }

        /// <summary>Gets or sets how far a Bezier curve pulls towards its control points.</summary>
        public double BezierTension
        {
            get { return (double)this.GetValue(BezierTensionProperty); }
            set { this.SetValue(BezierTensionProperty, value); }
        }

        /// <summary>Gets or sets a value indicating whether the user moved the connection points by hand (routing then keeps them).</summary>
        public bool IsModified { get; set; }

        /// <summary>Gets the edit points shown for this connection while it is selected alone.</summary>
        public IList<IConnectionEditPoint> ManipulationPoints
        {
            // A snapshot of the adorner's edit points; the points themselves are live.
            get { return this.Adorner != null ? this.Adorner.ConnectionEditors.Cast<IConnectionEditPoint>().ToList() : new List<IConnectionEditPoint>(); }
        }

        /// <summary>Gets the bounds of the connection in diagram coordinates.</summary>
        public override Rect Bounds
        {
            get { return new Rect(this.Position, new Size(this.Width.IsNanOrInfinity() ? 0 : this.Width, this.Height.IsNanOrInfinity() ? 0 : this.Height)); }
        }

        bool IDiagramItem.IsEnabled
        {
            get { return this.IsEnabled; }
            set { this.IsEnabled = value; }
        }

        Visibility IDiagramItem.Visibility
        {
            get { return this.Visibility; }
            set { this.Visibility = value; }
        }

        /// <summary>Gets or sets the connection adorner showing this connection's edit points.</summary>
        internal ConnectionManipulationAdorner Adorner { get; set; }

        /// <summary>
        /// Attaches the ends to the given connectors; a null connector leaves that end as it is.
        /// </summary>
        public void Attach(IConnector source = null, IConnector target = null)
        {
            if (source != null)
            {
                this.SourceConnectorPosition = source.Name;
                this.Source = source.Shape;
            }

            if (target != null)
            {
                this.TargetConnectorPosition = target.Name;
                this.Target = target.Shape;
            }

            this.Update();
        }

        /// <summary>
        /// Recomputes the attached ends from the shapes' connectors, the route and the geometry.
        /// </summary>
        /// <param name="isManipulating">True while items are dragged; routing then waits for the drop.</param>
        public void Update(bool isManipulating = false)
        {
            if (this.isUpdating)
            {
                return;
            }

            this.isUpdating = true;
            try
            {
                Point sourceHint = this.connectionPoints.Count > 0 ? this.connectionPoints[0] : this.Target != null ? this.Target.Bounds.Center() : this.endPoint;
                Point targetHint = this.connectionPoints.Count > 0 ? this.connectionPoints[this.connectionPoints.Count - 1] : this.Source != null ? this.Source.Bounds.Center() : this.startPoint;
                if (this.Source != null)
                {
                    this.SourceConnectorResult = this.ResolveEnd(this.Source, this.sourceConnectorPosition, sourceHint, ref this.startPoint);
                }

                if (this.Target != null)
                {
                    this.TargetConnectorResult = this.ResolveEnd(this.Target, this.targetConnectorPosition, targetHint, ref this.endPoint);
                }

                // A Bezier takes its two control points from its ends unless the user placed them.
                if (this.ConnectionType == ConnectionType.Bezier && (!this.IsModified || this.connectionPoints.Count != 2))
                {
                    double middle = (this.startPoint.X + this.endPoint.X) / 2;
                    this.connectionPoints.Clear();
                    this.connectionPoints.Add(new Point(middle, this.startPoint.Y));
                    this.connectionPoints.Add(new Point(middle, this.endPoint.Y));
                }

                if (!isManipulating)
                {
                    this.Route();
                }

                this.UpdateGeometry();
            }
            finally
            {
                this.isUpdating = false;
            }
        }

        /// <summary>
        /// Shows the connection moved by the given end offsets and with the given points (all relative to its position) while a manipulation is
        /// in progress, without committing them.
        /// </summary>
        public void UpdateDeferredGeometry(Point startPoint, Point endPoint, params Point[] connectionPoints)
        {
            Point start = this.Position.Add(startPoint);
            Point end = this.Position.Add(endPoint);
            var previous = new { Start = this.startPoint, End = this.endPoint, Points = this.connectionPoints.ToList() };
            this.startPoint = start;
            this.endPoint = end;
            this.connectionPoints.Clear();
            this.connectionPoints.AddRange(connectionPoints.Select(p => this.Position.Add(p)));
            this.UpdateGeometry();
            this.startPoint = previous.Start;
            this.endPoint = previous.End;
            this.connectionPoints.Clear();
            this.connectionPoints.AddRange(previous.Points);
        }

        /// <summary>
        /// Gets, per segment of this connection (relative to its position), the entry and exit points of the
        /// bridges over the connections that cross it, each list starting with the segment's start and ending
        /// with its end. A connection bridges over the connections added before it, so each crossing gets one bridge.
        /// </summary>
        public CrossingsData GetCrossings()
        {
            var points = this.AllPoints();
            var data = new CrossingsData(points.Count - 1);
            var others = this.Diagram != null ? this.Diagram.Connections.TakeWhile(c => c != this).Where(c => c.Visibility == Visibility.Visible).ToList() : new List<IConnection>();
            for (int i = 0; i < points.Count - 1; i++)
            {
                Point a = points[i].Substract(this.Position);
                Point b = points[i + 1].Substract(this.Position);
                var crossings = new List<Point>();
                foreach (var other in others)
                {
                    var otherPoints = other.ConnectionType == ConnectionType.Polyline ? AllPoints(other) : new List<Point> { other.StartPoint, other.EndPoint };
                    for (int j = 0; j < otherPoints.Count - 1; j++)
                    {
                        Point? crossing = SegmentIntersection(a, b, otherPoints[j].Substract(this.Position), otherPoints[j + 1].Substract(this.Position));
                        if (crossing.HasValue && (crossing.Value - a).Length > DiagramConstants.CrossingRadius && (crossing.Value - b).Length > DiagramConstants.CrossingRadius)
                        {
                            crossings.Add(crossing.Value);
                        }
                    }
                }

                // Each bridge spans the crossing by the crossing radius on both sides, so it adds its entry and exit
                // points; a crossing too close to the previous bridge shares it.
                double radius = DiagramConstants.CrossingRadius;
                Vector direction = b - a;
                direction.Normalize();
                data.SegmentCrossings[i].Add(a);
                Point? last = null;
                foreach (var crossing in crossings.OrderBy(c => (c - a).Length))
                {
                    if (last.HasValue && (crossing - last.Value).Length < 2 * radius)
                    {
                        continue;
                    }

                    data.SegmentCrossings[i].Add(crossing - (direction * radius));
                    data.SegmentCrossings[i].Add(crossing + (direction * radius));
                    last = crossing;
                }

                data.SegmentCrossings[i].Add(b);
            }

            return data;
        }

        /// <summary>
        /// Saves the connection: the common item state, ends, caps, type, points and tension.
        /// </summary>
        public override SerializationInfo Serialize()
        {
            SerializationInfo info = base.Serialize();
            info.Merge(this.GetSerializationInfo());
            info["ConnectionPoints"] = this.connectionPoints.ToInvariant();
            info["BezierTension"] = this.BezierTension.ToString(CultureInfo.InvariantCulture);
            info["IsModified"] = this.IsModified.ToString();
            return info;
        }

        /// <summary>
        /// Restores the connection saved by <see cref="Serialize"/>.
        /// </summary>
        public override void Deserialize(SerializationInfo info)
        {
            base.Deserialize(info);
            this.SetFromSerializationInfo(info);
            if (info["ConnectionType"] != null)
            {
                this.ConnectionType = info["ConnectionType"].ToEnum<ConnectionType>();
            }

            if (info["BezierTension"] != null)
            {
                this.BezierTension = double.Parse(info["BezierTension"].ToString(), CultureInfo.InvariantCulture);
            }

            if (info["IsModified"] != null)
            {
                this.IsModified = bool.Parse(info["IsModified"].ToString());
            }

            this.connectionPoints.Clear();
            if (info["ConnectionPoints"] != null)
            {
                this.connectionPoints.AddRange(Utils.ToPoints(info["ConnectionPoints"].ToString()));
            }

            this.Update();
        }

        /// <summary>
        /// Raises <see cref="ManipulationPointActivated"/> for a pressed edit point.
        /// </summary>
        internal void OnManipulationPointActivated(IConnectionEditPoint point)
        {
            var handler = this.ManipulationPointActivated;
            if (handler != null)
            {
                handler(this, new ManipulationPointActivatedEventArgs<IConnectionEditPoint>(point));
            }
        }

        /// <inheritdoc />
        protected override void Initialize(IGraphServiceLocator serviceLocator, IGraphInternal graph)
        {
            base.Initialize(serviceLocator, graph);
            this.Update();
        }

        /// <inheritdoc />
        protected override void OnStrokeThicknessChanged()
        {
            base.OnStrokeThicknessChanged();
            this.UpdateGeometry();
        }

        /// <summary>
        /// A connection's place comes from its points, so a new Position moves every point by the same offset.
        /// </summary>
        protected override void OnPositionChanged(Point oldPosition, Point newPosition)
        {
            base.OnPositionChanged(oldPosition, newPosition);
            if (this.isUpdating)
            {
                return;
            }

            Vector offset = newPosition - oldPosition;
            this.startPoint += offset;
            this.endPoint += offset;
            for (int i = 0; i < this.connectionPoints.Count; i++)
            {
                this.connectionPoints[i] += offset;
            }

            this.UpdateGeometry();
        }

        private static bool IsValidBezierTension(object value)
        {
            return (double)value >= 0;
        }

        private static void OnGeometryAffectingPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var connection = (RadDiagramConnection)d;
            connection.UpdateGeometry();
            connection.OnPropertyChanged(e.Property.Name);
        }

        private static void OnConnectionTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var connection = (RadDiagramConnection)d;
            if ((ConnectionType)e.OldValue == ConnectionType.Bezier && !connection.IsModified)
            {
                connection.connectionPoints.Clear();
            }

            connection.Update();
            connection.OnPropertyChanged(e.Property.Name);
        }

        private static List<Point> AllPoints(IConnection connection)
        {
            var points = new List<Point> { connection.StartPoint };
            points.AddRange(connection.ConnectionPoints);
            points.Add(connection.EndPoint);
            return points;
        }

        private static Point? SegmentIntersection(Point a, Point b, Point c, Point d)
        {
            Vector r = b - a;
            Vector s = d - c;
            double denominator = Vector.CrossProduct(r, s);
            if (Math.Abs(denominator) < 1e-9)
            {
                return null;
            }

            double t = Vector.CrossProduct(c - a, s) / denominator;
            double u = Vector.CrossProduct(c - a, r) / denominator;
            return t >= 0 && t <= 1 && u >= 0 && u <= 1 ? a + (t * r) : (Point?)null;
        }

        /// <summary>
        /// Where a ray from the shape's center towards <paramref name="toward"/> leaves the outline that the
        /// shape's gliding style describes (taking the rotation into account).
        /// </summary>
        private static Point GlidingPoint(IShape shape, Point toward)
        {
            Rect bounds = shape.Bounds;
            Point center = bounds.Center();
            var rotation = new Matrix();
            rotation.RotateAt(-shape.RotationAngle, center.X, center.Y);
            Point local = rotation.Transform(toward);
            Vector direction = local - center;
            if (direction.Length < 1e-9)
            {
                return center;
            }

            GlidingStyle style = shape is RadDiagramShapeBase ? ((RadDiagramShapeBase)shape).GlidingStyle : GlidingStyle.Rectangle;
            Point hit;
            if (style == GlidingStyle.Ellipse)
            {
                double rx = bounds.Width / 2, ry = bounds.Height / 2;
                double scale = 1 / Math.Sqrt((direction.X * direction.X / (rx * rx)) + (direction.Y * direction.Y / (ry * ry)));
                hit = center + (direction * scale);
            }
            else
            {
                Point[] outline;
                switch (style)
                {
                    case GlidingStyle.Diamond:
                        outline = new[] { bounds.TopLeft + new Vector(bounds.Width / 2, 0), new Point(bounds.Right, center.Y), new Point(center.X, bounds.Bottom), new Point(bounds.Left, center.Y) };
                        break;
                    case GlidingStyle.Triangle:
                        outline = new[] { new Point(center.X, bounds.Top), bounds.BottomRight, bounds.BottomLeft };
                        break;
                    case GlidingStyle.RightTriangle:
                        outline = new[] { bounds.TopLeft, bounds.BottomRight, bounds.BottomLeft };
                        break;
                    default:
                        outline = new[] { bounds.TopLeft, bounds.TopRight, bounds.BottomRight, bounds.BottomLeft };
                        break;
                }

                Point far = center + (direction * ((bounds.Width + bounds.Height) / direction.Length));
                hit = center;
                for (int i = 0; i < outline.Length; i++)
                {
                    Point? crossing = SegmentIntersection(center, far, outline[i], outline[(i + 1) % outline.Length]);
                    if (crossing.HasValue)
                    {
                        hit = crossing.Value;
                        break;
                    }
                }
            }

            rotation.Invert();
            return rotation.Transform(hit);
        }

        private IConnector ResolveEnd(IShape shape, string connectorName, Point toward, ref Point end)
        {
            // Auto picks the nearest real connector, so the Auto and Gliding entries are no candidates.
            var connectors = shape.Connectors.Where(c => c.Name != GlidingConnector && c.Name != AutoConnector).ToList();
            // A shape with a gliding connector takes Auto links on its outline as well.
            IConnector connector = shape.Connectors[GlidingConnector];
            if (connectorName == GlidingConnector || (connectorName == AutoConnector && connector != null))
            {
                end = GlidingPoint(shape, toward);
                return connector;
            }

            connector = null;

            if (connectorName != AutoConnector)
            {
                connector = shape.Connectors[connectorName];
            }

            if (connector == null)
            {
                connector = connectors.OrderBy(c => (c.AbsolutePosition - toward).Length).FirstOrDefault();
            }

            end = connector != null ? connector.AbsolutePosition : shape.Bounds.Center();
            return connector;
        }

        private void Route()
        {
            var diagram = this.Diagram;
            if (diagram == null || !diagram.RouteConnections || this.IsModified || this.ConnectionType != ConnectionType.Polyline || this.Source == null || this.Target == null || this.ServiceLocator == null)
            {
                return;
            }

            IRoutingService routing = this.ServiceLocator.RoutingService;
            IList<Point> route = routing != null ? routing.GetRoutePoints(this, true) : null;
            if (route != null)
            {
                this.connectionPoints.Clear();
                this.connectionPoints.AddRange(route);
            }
        }

        private List<Point> AllPoints()
        {
            return AllPoints(this);
        }

        private void UpdateGeometry()
        {
            // Position and size enclose every point plus room for the caps and the stroke.
            var points = this.AllPoints();
            double margin = Math.Max(Math.Max(this.SourceCapSize.Width, this.SourceCapSize.Height), Math.Max(this.TargetCapSize.Width, this.TargetCapSize.Height)) + this.StrokeThickness;
            Rect bounds = new Rect(points[0], points[0]);
            points.ForEach(p => bounds.Union(p));
            bounds.Inflate(margin, margin);

            bool wasUpdating = this.isUpdating;
            this.isUpdating = true;
            this.Position = bounds.TopLeft;
            this.isUpdating = wasUpdating;
            this.Width = bounds.Width;
            this.Height = bounds.Height;

            var diagram = this.Diagram;
            BridgeType bridge = diagram != null ? diagram.ConnectionBridge : BridgeType.None;
            bool rounded = diagram != null && diagram.ConnectionRoundedCorners && this.ConnectionType == ConnectionType.Polyline;
            this.Geometry = GeometryExtensions.CreateConnectionGeometry(this, bridge, rounded);
            this.OnPropertyChanged("Bounds");
        }

        private void SetEnd(ref IShape field, IShape value, string name)
        {
            if (field != value)
            {
                field = value;
                this.OnPropertyChanged(name);
                this.Update();
            }
        }

        private void SetPoint(ref Point field, Point value, string name)
        {
            if (field != value)
            {
                field = value;
                this.OnPropertyChanged(name);
                if (!this.isUpdating)
                {
                    this.UpdateGeometry();
                }
            }
        }

        private void SetConnectorPosition(ref string field, string value, string name)
        {
            if (field != value)
            {
                field = value ?? AutoConnector;
                this.OnPropertyChanged(name);
                this.Update();
            }
        }
    }
}
