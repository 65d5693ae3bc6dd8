/*
 * Provides an abstract diagram shape control that owns a collection of connectors, rotates itself
 * through a render transform group, and moves attached Bezier connection points when the shape is
 * moved or rotated. The connector set is kept either in default mode (Auto plus four side
 * connectors) or gliding mode (one Gliding connector), and custom connectors survive both. The
 * change callbacks of UseDefaultConnectors and UseGlidingConnector each turn the other flag off. A
 * single CollectionChanged handler on Connectors enforces unique names, applies themes and parent
 * shapes, and detaches links from removed connectors. Serialize and Deserialize round-trip the
 * connectors and both mode flags as strings.
 */
namespace Telerik.Windows.Controls.Diagrams
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Diagnostics;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using Telerik.Windows.Controls.Diagrams.Properties;
    using Telerik.Windows.Diagrams.Core;

    /// <summary>
    /// Describes the visual base class for all shapes.
    /// </summary>
    /// <example>
    ///     <code lang="XAML">
    /// &lt;Shapes:RadDiagramShape Content="Shape 1" /&gt;
    ///     </code>
    /// </example>
    /// <remarks>
    /// Use this class as a base class when you need to implement some advanced customization.
    /// </remarks>
    [DebuggerDisplay("Shape {Name} Bounds [{ActualBounds.X} {ActualBounds.Y} {ActualBounds.Width} {ActualBounds.Height}]")]
    [TemplatePart(Name = RotationalPart, Type = typeof(Grid))]
    public abstract class RadDiagramShapeBase : RadDiagramItem, IShape, ISupportRotation
    {
        /// <summary>
        /// Identifies the <see cref="RadDiagramShapeBase.IsActiveConnectionInside"/> property.
        /// </summary>
        public static readonly DependencyProperty IsActiveConnectionInsideProperty = DependencyPropertyExtensions.Register(
            "IsActiveConnectionInside",
            typeof(bool),
            typeof(RadDiagramShapeBase),
            new PropertyMetadata(false, OnIsActiveConnectionInsidePropertyChanged));

        /// <summary>
        /// Identifies the <see cref="RadDiagramShapeBase.RotationAngle" /> dependency property.
        /// </summary>
        public static readonly DependencyProperty RotationAngleProperty = DependencyPropertyExtensions.Register(
            "RotationAngle",
            typeof(double),
            typeof(RadDiagramShapeBase),
            new PropertyMetadata(0.0, OnRotationAnglePropertyChanged, OnRotationAngleCoerced));

        /// <summary>
        /// Identifies the <see cref="RadDiagramShapeBase.ConnectorStyle"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ConnectorStyleProperty =
           DependencyPropertyExtensions.Register(
                  "ConnectorStyle",
                  typeof(Style),
                  typeof(RadDiagramShapeBase), null);

        /// <summary>
        /// Identifies the <see cref="RadDiagramShapeBase.UseDefaultConnectors"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty UseDefaultConnectorsProperty = DependencyPropertyExtensions.Register(
            "UseDefaultConnectors",
            typeof(bool),
            typeof(RadDiagramShapeBase),
            new PropertyMetadata(true, OnUseDefaultConnectorsChanged));

        /// <summary>
        /// Identifies the <see cref="RadDiagramShapeBase.UseGlidingConnector"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty UseGlidingConnectorProperty = DependencyPropertyExtensions.Register(
            "UseGlidingConnector",
            typeof(bool),
            typeof(RadDiagramShapeBase),
            new PropertyMetadata(false, OnUseGlidingConnectorChanged));

        /// <summary>
        /// Identifies the <see cref="RadDiagramShapeBase.GlidingStyle"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty GlidingStyleProperty = DependencyPropertyExtensions.Register(
             "GlidingStyle",
             typeof(GlidingStyle),
             typeof(RadDiagramShapeBase),
             new PropertyMetadata(default(GlidingStyle), OnGlidingStyleChanged));

        /// <summary>
        /// Identifies the <see cref="RadDiagramShapeBase.Connectors"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ConnectorsProperty;

        /// <summary>
        /// Read-only key for Connectors, so only this class can assign the collection. The public
        /// ConnectorsProperty is taken from it in the static constructor.
        /// </summary>
        private static readonly DependencyPropertyKey ConnectorsPropertyKey = DependencyPropertyExtensions.RegisterReadOnly(
              "Connectors",
              typeof(ConnectorCollection),
              typeof(RadDiagramShapeBase), null);

        /// <summary>
        /// Name of the optional template part that gets its own rotation, applied in
        /// OnApplyTemplate and used during edit mode.
        /// </summary>
        private const string RotationalPart = "PART_RotationalPart";

        /// <summary>
        /// Template element found under RotationalPart, or null when the current template has none.
        /// Every use checks for null first.
        /// </summary>
        private FrameworkElement rotationalPart;

        /// <summary>
        /// Last coerced RotationAngle, written only by OnRotationAnglePropertyChanged. The getter
        /// returns it instead of calling GetValue, and the setter compares against it to skip
        /// near-equal writes.
        /// </summary>
        private double rotationAngleCache;

        /// <summary>
        /// Explicit request to show the connectors adorner, set through IShape. UpdateVisualStates
        /// ORs it with the selection state.
        /// </summary>
        private bool isConnectorsAdornerVisible;

        /// <summary>
        /// False until the first OnApplyTemplate finishes. Later template applications reload
        /// (clone and re-add) the connectors.
        /// </summary>
        private bool isInitialTemplateSet;

        static RadDiagramShapeBase()
        {
            // One class handler for every instance, so any connector's activation change that
            // routes through a shape refreshes that shape's visual states.
            EventManager.RegisterClassHandler(
               typeof(RadDiagramShapeBase),
               RadDiagramConnector.ActivationChangedEvent,
               new RadRoutedEventHandler(OnConnectorActivationChanged));

            ConnectorsProperty = ConnectorsPropertyKey.DependencyProperty;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RadDiagramShapeBase" /> class.
        /// </summary>
        protected RadDiagramShapeBase()
        {
            // The read-only key is required here because Connectors has no public setter. Each
            // instance gets its own collection instead of a shared default.
            this.SetValue(ConnectorsPropertyKey, new ConnectorCollection());

            // Subscribe before adding the defaults, so those connectors also pass through the
            // handler that checks names and sets theme and parent shape.
            this.Connectors.CollectionChanged += this.ConnectorsCollectionChanged;
            // UseDefaultConnectors defaults to true, so a new shape starts with Auto, Left, Top,
            // Right and Bottom. No links exist yet, so the gliding check cannot throw.
            this.EnsureDefaultConnectors();
            
            // Center origin so the rotate transform inside the group turns the shape about its
            // middle. The Transform property and OnRotationAngleChanged rely on RenderTransform
            // being this TransformGroup.
            this.RenderTransformOrigin = new Point(0.5, 0.5);
            this.RenderTransform = new TransformGroup();
            this.Transform.EnsureTransforms();
        }

        /// <summary>
        /// Gets or sets the rotation angle.
        /// </summary>
        /// <value>The rotation angle.</value>
        /// <remarks>
        /// This property is a dependency property.
        /// </remarks>
        public double RotationAngle
        {
            get
            {
                // Reads the cache rather than the dependency property. The cache is refreshed in
                // the change callback, so values set by SetValue or a binding are still reported.
                return this.rotationAngleCache;
            }

            set
            {
                // Writes only when the value differs from the cache by more than Utils.Epsilon.
                // With 45 cached, setting 45 plus a tiny fraction below the epsilon does nothing.
                // The stored value still goes through OnRotationAngleCoerced.
                if (Math.Abs(this.rotationAngleCache - value) > Utils.Epsilon)
                {
                    this.SetValue(RotationAngleProperty, value);
                }
            }
        }

        /// <summary>
        /// Gets the node's connectors.
        /// </summary>
        /// <value>The collection containing all connectors of the node.</value>
        public ConnectorCollection Connectors
        {
            get
            {
                // Returns the collection assigned once in the constructor through
                // ConnectorsPropertyKey.
                return (ConnectorCollection)this.GetValue(ConnectorsProperty);
            }
        }

        /// <summary>
        /// Gets the rotated boundaries of the node relative to the parent container or diagram.
        /// </summary>
        /// <value>The actual boundaries - rotated and with all the transformation applied to them.</value>
        public Rect ActualBounds
        {
            get
            {
                // Bounds are rotated by the current RotationAngle, so at angle 0 this equals
                // Bounds. OnRotationAngleChanged uses its center as the pivot for connection
                // points.
                return this.Bounds.Rotate(this.RotationAngle, default(Point));
            }
        }

        /// <summary>
        /// Gets or sets the style that is used for the Connector 
        /// </summary>
        public Style ConnectorStyle
        {
            get
            {
                return (Style)GetValue(ConnectorStyleProperty);
            }

            set
            {
                SetValue(ConnectorStyleProperty, value);
            }
        }

        /// <summary>
        /// Gets the collection of the incoming connections
        /// </summary>
        /// <value>The incoming connections.</value>
        public IEnumerable<IConnection> IncomingLinks
        {
            get
            {
                // Outside a diagram there is no connection graph, so an empty sequence is returned
                // instead of null.
                if (this.Diagram != null)
                {
                    return this.Diagram.GetIncomingConnectionsForShape(this);
                }

                return Enumerable.Empty<IConnection>();
            }
        }

        /// <summary>
        /// Gets the collection of the outgoing connections
        /// </summary>
        /// <value>The outgoing connections.</value>
        public IEnumerable<IConnection> OutgoingLinks
        {
            get
            {
                // Mirrors IncomingLinks. Callers such as AttemptToSetGlidingConnector can call
                // Any() without a null check.
                if (this.Diagram != null)
                {
                    return this.Diagram.GetOutgoingConnectionsForShape(this);
                }

                return Enumerable.Empty<IConnection>();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the manipulation adorners are autohidden.
        /// </summary>
        bool IShape.IsConnectorsAdornerVisible
        {
            get
            {
                return this.isConnectorsAdornerVisible;
            }

            set
            {
                // Acts only on a real change. Every connector is deactivated first, so no
                // connector stays active when the adorner is shown or hidden.
                if (this.isConnectorsAdornerVisible != value)
                {
                    this.isConnectorsAdornerVisible = value;
                    this.Connectors.ForEach(c =>
                    {
                        c.IsActive = false;
                    });

                    this.UpdateVisualStates();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the default connectors are used.
        /// </summary>
        /// <value>
        /// <c>true</c> if default connectors are used; otherwise, <c>false</c>.
        /// </value>
        /// <remarks>
        /// This property is a dependency property.
        /// </remarks>
        public bool UseDefaultConnectors
        {
            get
            {
                return (bool)this.GetValue(UseDefaultConnectorsProperty);
            }

            set
            {
                this.SetValue(UseDefaultConnectorsProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the gliding connector is used.
        /// </summary>
        /// <value>
        /// <c>true</c> if the gliding connector is used; otherwise, <c>false</c>.
        /// </value>
        /// <remarks>
        /// This property is a dependency property.
        /// </remarks>
        public bool UseGlidingConnector
        {
            get
            {
                return (bool)this.GetValue(UseGlidingConnectorProperty);
            }

            set
            {
                this.SetValue(UseGlidingConnectorProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the style of the gliding connector.
        /// </summary>
        /// <value>The style of the gliding connector.</value>
        /// <remarks>
        /// This property is a dependency property.
        /// </remarks>
        public GlidingStyle GlidingStyle
        {
            get
            {
                return (GlidingStyle)this.GetValue(GlidingStyleProperty);
            }

            set
            {
                this.SetValue(GlidingStyleProperty, value);
            }
        }

        /// <summary>
        /// Null when RenderTransform has been replaced by something other than a TransformGroup.
        /// OnRotationAngleChanged guards against that case.
        /// </summary>
        protected TransformGroup Transform
        {
            get
            {
                return this.RenderTransform as TransformGroup;
            }
        }

        /// <summary>
        /// Gets a value whether there is connector inside the shape that has an active connection.
        /// </summary>
        private bool IsActiveConnectionInside
        {
            get
            {
                // True when at least one active connector is named Auto. UpdateVisualStates maps
                // this to the ActiveConnectionInsideShape state.
                return this.Connectors.Any(c => c.IsActive && c.Name == ConnectorPosition.Auto.ToString());
            }
        }

        /// <summary>
        /// Gets the serialization info that represents the current object.
        /// </summary>
        public override SerializationInfo Serialize()
        {
            // Base item data is written first, then this class's own entries are merged on top.
            var element = base.Serialize();
            element.Merge(this.GetSerializationInfo());

            // Each connector becomes "Name:Offset" followed by a comma, so two connectors A and B
            // give "A:a,B:b," with a trailing comma. Deserialize drops the empty piece this
            // produces.
            var connectorsString = this.Connectors.Aggregate(string.Empty, (current, item) => current + (item.Name + ":" + item.Offset.ToInvariant()) + ",");
            element["Connectors"] = connectorsString;

            // Written only when set locally. Deserialize treats a missing entry as "clear the
            // local value", so the round trip keeps inherited or styled values.
            if (this.IsLocalValueSet(UseGlidingConnectorProperty))
            {
                element["UseGlidingConnector"] = this.UseGlidingConnector.ToString();
            }

            element["UseDefaultConnectors"] = this.UseDefaultConnectors.ToString();
            // GlidingStyle is stored only in gliding mode, so a shape in default mode does not
            // record it.
            if (this.UseGlidingConnector)
            {
                element["GlidingStyle"] = this.GlidingStyle.ToString();
            }

            return element;
        }

        /// <summary>
        /// Returns the shape instance as xml string.
        /// </summary>
        public string GetXml()
        {
            // Builds the same info as Serialize and renders it as XML text. Null is returned only
            // if Serialize yields null.
            var info = this.Serialize();
            if (info != null)
            {
                return info.GetXml().ToString();
            }

            return null;
        }

        /// <summary>
        /// Applies the latest visuals from the ControlTemplate.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // GetTemplateChild returns null when the template lacks the part. The cast also gives
            // null when the part is not a FrameworkElement.
            this.rotationalPart = this.GetTemplateChild(RotationalPart) as FrameworkElement;
            if (this.rotationalPart != null)
            {
                // A centered RotateTransform is created on each template application.
                // OnIsInEditModeChanged later sets its angle.
                this.rotationalPart.RenderTransformOrigin = new Point(0.5, 0.5);
                this.rotationalPart.RenderTransform = new RotateTransform();
            }

            base.OnApplyTemplate();
            // On re-templating, connectors are cloned and re-added so the collection-changed
            // handler sets their theme and parent shape again. The first application skips this
            // because the constructor already added them.
            if (this.isInitialTemplateSet)
            {
                this.ReloadConnectors();
            }

            // Refreshes every connector's theme from this shape, which may have changed with the
            // new template.
            foreach (var connector in this.Connectors)
            {
                this.SetThemeForConnector(connector);
            }

            this.isInitialTemplateSet = true;
        }

        /// <summary>
        /// Deserializes the current object from the specified info.
        /// </summary>
        /// <param name="info">Serialization info.</param>
        public override void Deserialize(SerializationInfo info)
        {
            base.Deserialize(info);
            // Base properties and this class's own serialization info are restored before the
            // connector-specific entries.
            this.SetFromSerializationInfo(info);

            if (info["Connectors"] != null)
            {
                // The trailing comma written by Serialize leaves a final empty string. Splitting
                // it on ':' gives one element, so the Length == 2 filter drops it.
                var connectorsStrings = info["Connectors"].ToString().Split(new[] { "," }, StringSplitOptions.None);

                // Existing connectors are removed before the saved ones are added. Links that
                // referenced a removed connector's name may be detached by
                // ConnectorsCollectionChanged.
                this.Connectors.Clear();

                // A piece "Left:p" yields a connector named Left with offset parsed from p. When
                // the offset text does not parse, GetValueOrDefault gives the default Point.
                var connectors = from connectorString in connectorsStrings
                                 select connectorString.Split(new[] { ":" }, StringSplitOptions.None) into pair
                                 where pair.Length == 2
                                 let name = pair[0]
                                 let offset = pair[1].ToPoint()
                                 select new RadDiagramConnector { Name = name, Offset = offset.GetValueOrDefault() };

                // Adding one at a time sends each connector through ConnectorsCollectionChanged. A
                // repeated name in the saved string makes that handler throw ArgumentException.
                foreach (var connector in connectors)
                {
                    this.Connectors.Add(connector);
                }
            }

            if (info["UseDefaultConnectors"] != null)
            {
                // bool.Parse accepts the "True"/"False" text written by Serialize. The change
                // callback then adds or removes the default connectors.
                this.UseDefaultConnectors = bool.Parse(info["UseDefaultConnectors"].ToString());
            }

            if (info["UseGlidingConnector"] != null)
            {
                this.UseGlidingConnector = bool.Parse(info["UseGlidingConnector"].ToString());
            }
            else
            {
                // Pairs with Serialize, which omits this entry when no local value was set.
                this.ClearIfNoBindingAndSet(UseGlidingConnectorProperty);
            }

            if (info["GlidingStyle"] != null)
            {
                this.GlidingStyle = info["GlidingStyle"].ToString().ToEnum<GlidingStyle>();
            }
        }

        /// <summary>
        /// Called to switch a shape to gliding mode. It throws when the shape still has standard
        /// connectors (neither Gliding nor custom) and any link at all. Otherwise it clears
        /// UseDefaultConnectors first, which removes those connectors, and then sets
        /// UseGlidingConnector.
        /// </summary>
        internal static void AttemptToSetGlidingConnector(IShape shape)
        {
            // Despite the name, this selects every connector that is neither Gliding nor custom by
            // ConnectorPosition.IsCustom.
            var customConnectors = shape.Connectors.Where(c => c.Name != ConnectorPosition.Gliding.ToString() && !ConnectorPosition.IsCustom(c)).ToArray();

            if (customConnectors.Any())
            {
                if (shape.IncomingLinks.Any() || shape.OutgoingLinks.Any())
                {
                    throw new InvalidOperationException(ExceptionResources.GlidingConnectorNotDefined);
                }
            }

            // Only RadDiagramShapeBase instances change mode. Any other IShape passes the check
            // and is left unchanged.
            var node = shape as RadDiagramShapeBase;
            if (node != null)
            {
                node.UseDefaultConnectors = false;
                node.UseGlidingConnector = true;
            }
        }

        /// <summary>
        /// Reverse of AttemptToSetGlidingConnector. It throws when a Gliding connector exists and
        /// the shape has any link. Otherwise it turns gliding off (removing that connector) before
        /// turning default connectors on.
        /// </summary>
        internal static void AttemptToSetDefaultConnector(IShape shape)
        {
            if (shape.Connectors.Contains(ConnectorPosition.Gliding.ToString()))
            {
                if (shape.IncomingLinks.Any() || shape.OutgoingLinks.Any())
                {
                    throw new InvalidOperationException(ExceptionResources.DefaultConnectorNotDefined);
                }
            }

            var node = shape as RadDiagramShapeBase;
            if (node != null)
            {
                node.UseGlidingConnector = false;
                node.UseDefaultConnectors = true;
            }
        }

        /// <summary>
        /// Updates the current visual state of the shape.
        /// </summary>
        protected internal override void UpdateVisualStates()
        {
            base.UpdateVisualStates();

            // Connectors are shown only inside a diagram with connector manipulation enabled, and
            // then only if explicitly requested or the shape is selected on its own. A shape
            // selected only as part of a group keeps them hidden.
            var showConnectors = this.Diagram != null && this.IsConnectorsManipulationEnabled && (this.isConnectorsAdornerVisible || (this.IsSelected && !this.IsSelectedInGroup));
            VisualStateManager.GoToState(this, showConnectors ? "ConnectorsAdornerVisible" : "ConnectorsAdornerCollapsed", false);

            // Recomputed on every call from the connectors' current active state. The connector
            // activation class handler and the IsActiveConnectionInside callback both land here.
            VisualStateManager.GoToState(this, IsActiveConnectionInside ? "ActiveConnectionInsideShape" : "NormalActiveConnectionState", false);
        }

        protected override void OnIsInEditModeChanged(bool oldIsInEditMode, bool isInEditMode)
        {
            base.OnIsInEditModeChanged(oldIsInEditMode, isInEditMode);
            // Only entering edit mode changes the part's rotation. Leaving edit mode, or a
            // template without the part, returns early.
            if (!isInEditMode || this.rotationalPart == null)
            {
                return;
            }

            var rotationTransform = this.rotationalPart.RenderTransform as RotateTransform;
            if (rotationTransform != null)
            {
                // Counter-rotates the part by the shape's angle. At 30 degrees the part gets -30,
                // so the two rotations cancel for that part.
                rotationTransform.Angle = -this.RotationAngle;
            }
        }

        /// <summary>
        /// Called when the <see cref="RotationAngle"/> changes.
        /// </summary>
        /// <param name="newValue">The new value.</param>
        /// <param name="oldValue">The old value.</param>
        protected virtual void OnRotationAngleChanged(double newValue, double oldValue)
        {
            // Either a missing TransformGroup or a missing rotate transform leaves the visual
            // rotation untouched.
            var rt = this.Transform == null ? null : this.Transform.GetRotateTransform();

            if (rt != null)
            {
                rt.Angle = newValue;
            }

            if (this.Diagram != null)
            {
                // Pivot is the center of the rotated bounds at the new angle. Modified Bezier
                // endpoints are swung around this point.
                var pt = this.ActualBounds.Center();
                #region Move the connections as well

                IShape shape = this;

                // Only Bezier connections are adjusted. ToList snapshots them before their points
                // are changed below.
                var connections = this.Diagram.GetConnectionsForShape(this).Where(c => c.ConnectionType == ConnectionType.Bezier).ToList();
                if (connections.Any())
                {
                    // Points are rotated by the difference, not the absolute angle. Going from 30
                    // to 90 rotates each affected point by 60 about the pivot.
                    var angle = newValue - oldValue;
                    foreach (var connection in connections.Where(connection => connection.IsModified))
                    {
                        // Index 0 is adjusted for the source end and index 1 for the target end. A
                        // connection from this shape to itself gets both.
                        if (shape == connection.Source)
                        {
                            connection.ConnectionPoints[0] = connection.ConnectionPoints[0].Rotate(pt, angle);
                        }

                        if (shape == connection.Target)
                        {
                            connection.ConnectionPoints[1] = connection.ConnectionPoints[1].Rotate(pt, angle);
                        }
                    }
                }

                #endregion
            }

            // Raised even outside a diagram so bindings to RotationAngle see every change.
            this.OnPropertyChanged("RotationAngle");
        }

        /// <summary>
        /// Called when the <see cref="DiagramItem.Position"/> property changes.
        /// </summary>
        /// <param name="oldPosition">The old value.</param>
        /// <param name="newPosition">The new value.</param>
        protected override void OnPositionChanged(Point oldPosition, Point newPosition)
        {
            base.OnPositionChanged(oldPosition, newPosition);
            if (this.Diagram != null)
            {
                #region Move the connections as well

                // Unlike rotation, every Bezier connection attached here is translated, whether or
                // not it is marked modified.
                var connections = this.Diagram.GetConnectionsForShape(this).Where(c => c.ConnectionType == ConnectionType.Bezier).ToList();
                if (connections.Count > 0)
                {
                    IShape shape = this;
                    // Delta between old and new position. Moving from (10,20) to (15,18) gives
                    // (5,-2), which is added to the affected connection point.
                    var xd = new Point(newPosition.X - oldPosition.X, newPosition.Y - oldPosition.Y);
                    foreach (var connection in connections)
                    {
                        if (shape == connection.Source)
                        {
                            connection.ConnectionPoints[0] = new Point(connection.ConnectionPoints[0].X + xd.X, connection.ConnectionPoints[0].Y + xd.Y);
                        }

                        if (shape == connection.Target)
                        {
                            connection.ConnectionPoints[1] = new Point(connection.ConnectionPoints[1].X + xd.X, connection.ConnectionPoints[1].Y + xd.Y);
                        }
                    }
                }

                #endregion
            }

            // Announces a Bounds change after the position and connection points are updated.
            this.UpdatePosition();
        }

        private static void OnUseDefaultConnectorsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var node = d as RadDiagramShapeBase;
            if (node != null)
            {
                // Adds or removes the standard connectors to match the new value and may throw if
                // links still use the ones being removed.
                node.EnsureDefaultConnectors();
            }
        }

        private static void OnUseGlidingConnectorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var shape = d as RadDiagramShapeBase;
            if (shape != null)
            {
                // Adds or removes the Gliding connector to match the new value and may throw if
                // links still use it.
                shape.EnsureGlidingConnector();
            }
        }

        private static void OnGlidingStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private static object OnRotationAngleCoerced(DependencyObject element, object baseValue)
        {
            // NaN and infinities become 0, and values at or above 360 wrap. For example, 450
            // becomes 90 and 720 becomes 0. Negative values are returned unchanged.
            var angle = Convert.ToDouble(baseValue);
            if (Utils.IsNanOrInfinity(angle))
            {
                angle = 0;
            }

            if (angle >= 360.0)
            {
                angle %= 360;
            }

            return angle;
        }

        private static void OnIsActiveConnectionInsidePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            var shape = d as RadDiagramShapeBase;
            if (shape != null)
            {
                shape.UpdateVisualStates();
            }
        }

        private static void OnRotationAnglePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var shape = d as RadDiagramShapeBase;
            if (shape != null)
            {
                // Reads back through GetValue so the cache holds the coerced angle, such as 90
                // rather than the 450 that was assigned.
                double rotationAngle = (double)shape.GetValue(e.Property);

                // The cache is updated before the virtual callback, so overrides reading
                // RotationAngle see the new value.
                shape.rotationAngleCache = rotationAngle;
                shape.OnRotationAngleChanged(rotationAngle, (double)e.OldValue);
            }
        }

        private static void OnConnectorActivationChanged(object sender, RadRoutedEventArgs e)
        {
            var node = sender as RadDiagramShapeBase;
            if (node != null)
            {
                // Activation affects IsActiveConnectionInside, so the active-connection visual
                // state is recomputed.
                node.UpdateVisualStates();
            }
        }

        private void ConnectorsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Handles additions (NewItems) and removals (OldItems) independently, so a Replace
            // action does both.
            if (e.NewItems != null)
            {
                var newConnectors = e.NewItems.OfType<IConnector>();

                // The new items are already in the collection at this point, so a count above one
                // for a name means a duplicate. Adding a second "Left" throws here.
                if (newConnectors.Any(nc => this.Connectors.Count(c => nc.Name == c.Name) > 1))
                {
                    throw new ArgumentException("Connectors must have unique names!");
                }

                foreach (var connector in newConnectors)
                {
                    this.SetThemeForConnector(connector);
                }

                // Only RadDiagramConnector instances get their Shape set. Other IConnector types
                // are themed but not parented.
                this.SetParentShape(e.NewItems.OfType<RadDiagramConnector>());
            }

            if (e.OldItems != null)
            {
                var connectors = e.OldItems.OfType<IConnector>();

                foreach (var removedConnector in connectors)
                {
                    var copiedConnector = removedConnector;
                    // Links are matched by connector name. Each outgoing link that used the
                    // removed connector's name loses its source, and each such incoming link loses
                    // its target. ToList snapshots them before the change.
                    var outgoings = this.OutgoingLinks.Where(l => l.SourceConnectorPosition == copiedConnector.Name).ToList();
                    outgoings.ForEach(l => l.Source = null);

                    var incomings = this.IncomingLinks.Where(l => l.TargetConnectorPosition == copiedConnector.Name).ToList();
                    incomings.ForEach(l => l.Target = null);
                }
            }
        }

        private void SetParentShape(IEnumerable<RadDiagramConnector> connectors)
        {
            // Links each connector back to its owning shape.
            connectors.ForEach(c => c.Shape = this);
        }

        #region DefaultConnectors
        /// <summary>
        /// Ensures that "Auto" and the standard connectors are added, if <see cref="UseDefaultConnectors"/> is set to true.
        /// Otherwise, removes all connectors connectors (if they are not used).
        /// </summary>
        private void EnsureDefaultConnectors()
        {
            // Default mode refuses to start while the Gliding connector carries links. It then
            // adds whichever of the five standard connectors are missing.
            if (this.UseDefaultConnectors)
            {
                if (this.GlidingConnectorHasConnections())
                {
                    throw new InvalidOperationException(ExceptionResources.CannotRemoveGlidingConnector);
                }

                this.EnsureConnector(ConnectorPosition.Auto.ToString());
                this.EnsureConnector(ConnectorPosition.Left.ToString());
                this.EnsureConnector(ConnectorPosition.Top.ToString());
                this.EnsureConnector(ConnectorPosition.Right.ToString());
                this.EnsureConnector(ConnectorPosition.Bottom.ToString());

                // Turning default mode on removes the Gliding connector and clears
                // UseGlidingConnector. That flag's callback then finds no Gliding connector and
                // does nothing further.
                if (this.Connectors.Contains(ConnectorPosition.Gliding.ToString()))
                {
                    this.Connectors.Remove(this.Connectors[ConnectorPosition.Gliding.ToString()]);
                    this.UseGlidingConnector = false;
                }
            }
            else
            {
                // Refuses to drop the standard connectors while any link ends at the Auto position
                // or at one of them.
                if (this.DefaultConnectorsHaveConnections())
                {
                    throw new InvalidOperationException(ExceptionResources.CannotRemoveDefaultConnector);
                }

                // Gliding and custom connectors are kept. ToArray avoids changing the collection
                // while enumerating it.
                var connectors = this.Connectors.Where(c => c.Name != ConnectorPosition.Gliding.ToString() && !ConnectorPosition.IsCustom(c)).ToArray();
                connectors.ForEach(c => this.Connectors.Remove(c));
            }
        }
        #endregion

        #region GlidingConnector
        /// <summary>
        /// Ensures the gliding connector is added or removed from the node.
        /// </summary>
        private void EnsureGlidingConnector()
        {
            // Order matters here. The Gliding connector is added and the links are moved onto it
            // before the standard connectors are removed. Otherwise the removal handler would
            // detach those links by name.
            if (this.UseGlidingConnector)
            {
                this.EnsureConnector(ConnectorPosition.Gliding.ToString());
                this.MoveConnectionEndPointsToGlidingConnector();

                var connectors =
                    this.Connectors.Where(c => c.Name != ConnectorPosition.Gliding.ToString() && !ConnectorPosition.IsCustom(c)).ToArray();
                connectors.ForEach(c => this.Connectors.Remove(c));

                // Clearing the flag after the removal means its callback finds no standard
                // connectors, so DefaultConnectorsHaveConnections returns false and nothing
                // throws.
                this.UseDefaultConnectors = false;
            }
            else
            {
                if (this.GlidingConnectorHasConnections())
                {
                    throw new InvalidOperationException(ExceptionResources.CannotRemoveGlidingConnector);
                }

                // SingleOrDefault relies on connector names being unique, which
                // ConnectorsCollectionChanged enforces.
                var gliding = this.Connectors.SingleOrDefault(c => c.Name == ConnectorPosition.Gliding.ToString());

                if (gliding != null)
                {
                    this.Connectors.Remove(gliding);
                }
            }
        }

        private bool GlidingConnectorHasConnections()
        {
            // False when there is no Gliding connector. Otherwise true when any link's resolved
            // connector is that exact instance.
            if (this.Connectors.Contains(ConnectorPosition.Gliding.ToString()))
            {
                var glider = this.Connectors[ConnectorPosition.Gliding.ToString()];

                return this.IncomingLinks.Any(l => l.TargetConnectorResult == glider) || this.OutgoingLinks.Any(l => l.SourceConnectorResult == glider);
            }

            return false;
        }

        private void MoveConnectionEndPointsToGlidingConnector()
        {
            if (this.Connectors.Any(c => c.Name != ConnectorPosition.Gliding.ToString() && !ConnectorPosition.IsCustom(c)))
            {
                var standards =
                    this.Connectors.Where(c => c.Name != ConnectorPosition.Gliding.ToString() && !ConnectorPosition.IsCustom(c)).
                        ToList();

                // Takes links that target the Auto position or resolve to a standard connector.
                // Each is renamed to Gliding and its target is reassigned to this shape.
                var IncomingToGlider = this.IncomingLinks.Where(l => l.TargetConnectorPosition == ConnectorPosition.Auto.ToString() || standards.Contains(l.TargetConnectorResult));
                foreach (var incomingToGlider in IncomingToGlider)
                {
                    incomingToGlider.TargetConnectorPosition = ConnectorPosition.Gliding.ToString();
                    incomingToGlider.Target = this;
                }

                // Same redirection for the source ends of outgoing links.
                var OutgoingFromGlider = this.OutgoingLinks.Where(l => l.SourceConnectorPosition == ConnectorPosition.Auto.ToString() || standards.Contains(l.SourceConnectorResult));
                foreach (var outgoingFromGlider in OutgoingFromGlider)
                {
                    outgoingFromGlider.SourceConnectorPosition = ConnectorPosition.Gliding.ToString();
                    outgoingFromGlider.Source = this;
                }
            }
        }

        private bool DefaultConnectorsHaveConnections()
        {
            // With no standard connectors left this is false. EnsureGlidingConnector relies on
            // that when it clears UseDefaultConnectors.
            if (this.Connectors.Any(c => c.Name != ConnectorPosition.Gliding.ToString() && !ConnectorPosition.IsCustom(c)))
            {
                var standards = this.Connectors.Where(c => c.Name != ConnectorPosition.Gliding.ToString() && !ConnectorPosition.IsCustom(c)).ToList();

                return this.IncomingLinks.Any(l => l.TargetConnectorPosition == ConnectorPosition.Auto.ToString() || standards.Contains(l.TargetConnectorResult)) ||
                        this.OutgoingLinks.Any(l => l.SourceConnectorPosition == ConnectorPosition.Auto.ToString() || standards.Contains(l.SourceConnectorResult));
            }

            return false;
        }
        #endregion
        private void ReloadConnectors()
        {
            // Clones are made before clearing, so names and offsets survive while new instances
            // pass through the collection-changed handler.
            var connectors = this.Connectors.Select(c => c.Clone() as IConnector).ToArray();
            this.Connectors.Clear();

            this.Connectors.AddRange(connectors);
        }

        private void UpdatePosition()
        {
            this.OnPropertyChanged("Bounds");
        }

        private void EnsureConnector(string name)
        {
            // Adds a connector only when no connector already has this name, so repeated calls are
            // harmless. The offset comes from ConnectorPosition.GetKnownOffset.
            if (this.Connectors.All(c => c.Name != name))
            {
                var connector = new RadDiagramConnector { Name = name, Offset = ConnectorPosition.GetKnownOffset(name) };
                StyleManager.SetThemeFromParent(connector, this);

                this.Connectors.Add(connector);
            }
        }

        private void SetThemeForConnector(IConnector connector)
        {
            // Only connectors that are DependencyObjects can take a theme. Others are skipped.
            var element = connector as DependencyObject;
            if (element != null)
            {
                StyleManager.SetThemeFromParent(element, this);
            }
        }
        /// <summary>
        /// Explicit IShape and IDiagramItem members forward straight to the inherited
        /// FrameworkElement and UIElement properties of the same names.
        /// </summary>
        double IShape.MinHeight
        {
            get
            {
                return this.MinHeight;
            }

            set
            {
                this.MinHeight = value;
            }
        }

        double IShape.MinWidth
        {
            get
            {
                return this.MinWidth;
            }

            set
            {
                this.MinWidth = value;
            }
        }

        double IShape.MaxHeight
        {
            get
            {
                return this.MaxHeight;
            }

            set
            {
                this.MaxHeight = value;
            }
        }

        double IShape.MaxWidth
        {
            get
            {
                return this.MaxWidth;
            }

            set
            {
                this.MaxWidth = value;
            }
        }

        bool IDiagramItem.IsEnabled
        {
            get { return this.IsEnabled; }
            set
            {
                this.IsEnabled = value;
            }
        }

        Visibility IDiagramItem.Visibility
        {
            get
            {
                return this.Visibility;
            }

            set
            {
                this.Visibility = value;
            }
        }
    }
}
