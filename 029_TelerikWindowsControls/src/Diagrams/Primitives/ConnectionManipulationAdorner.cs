namespace Telerik.Windows.Controls.Diagrams.Primitives
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using Telerik.Windows.Diagrams.Core;

    /// <summary>
    /// Represents the adorner that displays connection editing points and updates the corresponding diagram connection.
    /// </summary>
    [TemplatePart(Name = ConnectionManipulationPointsSurfacePartName, Type = typeof(Canvas))]
    public class ConnectionManipulationAdorner : DiagramAdornerBase, IThemable
    {
        /// <summary>
        /// Identifies the connection manipulation points surface template part.
        /// </summary>
        private const string ConnectionManipulationPointsSurfacePartName = "ConnectionManipulationPointsSurface";

        /// <summary>
        /// Identifies the <see cref="IsConnectionAdornerActiveProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsConnectionAdornerActiveProperty = DependencyPropertyExtensions.Register(
            "IsConnectionAdornerActive", typeof(bool), typeof(ConnectionManipulationAdorner), new FrameworkPropertyMetadata(false, OnIsConnectionAdornerActiveChanged));

        /// <summary>
        /// Identifies the <see cref="StartPointProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty StartPointProperty = DependencyProperty.Register(
            "StartPoint", typeof(Point), typeof(ConnectionManipulationAdorner), new FrameworkPropertyMetadata(default(Point)));

        /// <summary>
        /// Identifies the <see cref="EndPointProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty EndPointProperty = DependencyProperty.Register(
            "EndPoint", typeof(Point), typeof(ConnectionManipulationAdorner), new FrameworkPropertyMetadata(default(Point)));

        /// <summary>
        /// Identifies the <see cref="StartBezierPointProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty StartBezierPointProperty = DependencyProperty.Register(
            "StartBezierPoint", typeof(Point), typeof(ConnectionManipulationAdorner), new FrameworkPropertyMetadata(default(Point)));

        /// <summary>
        /// Identifies the <see cref="EndBezierPointProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty EndBezierPointProperty = DependencyProperty.Register(
            "EndBezierPoint", typeof(Point), typeof(ConnectionManipulationAdorner), new FrameworkPropertyMetadata(default(Point)));

        /// <summary>
        /// Stores the canvas for the connection manipulation points.
        /// </summary>
        private Canvas connectionManipulationPointsSurface;

        /// <summary>
        /// Stores the connection editors.
        /// </summary>
        private List<ConnectionEditPointControl> connectionEditors = new List<ConnectionEditPointControl>();

        /// <summary>
        /// Initializes static members of the <see cref="ConnectionManipulationAdorner"/> class.
        /// </summary>
        /// <remarks>The static constructor invokes the registration process.</remarks>
        static ConnectionManipulationAdorner()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ConnectionManipulationAdorner), new FrameworkPropertyMetadata(typeof(ConnectionManipulationAdorner)));
        }

        #region Properties

        /// <summary>
        /// Gets a collection of the current connection editors.
        /// </summary>
        public IList<ConnectionEditPointControl> ConnectionEditors
        {
            get { return this.connectionEditors; }
        }

        /// <summary>
        /// Gets or sets whether the connection adorner is currently active.
        /// </summary>
        public bool IsConnectionAdornerActive
        {
            get { return (bool)this.GetValue(IsConnectionAdornerActiveProperty); }
            set { this.SetValue(IsConnectionAdornerActiveProperty, value); }
        }

        /// <summary>
        /// Gets or sets the starting point of the connection.
        /// </summary>
        public Point StartPoint
        {
            get { return (Point)GetValue(StartPointProperty); }
            set { SetValue(StartPointProperty, value); }
        }

        /// <summary>
        /// Gets or sets the ending point of the connection.
        /// </summary>
        public Point EndPoint
        {
            get { return (Point)GetValue(EndPointProperty); }
            set { SetValue(EndPointProperty, value); }
        }

        /// <summary>
        /// Gets or sets the controlling start point of the connection.
        /// </summary>
        public Point StartBezierPoint
        {
            get { return (Point)GetValue(StartBezierPointProperty); }
            set { SetValue(StartBezierPointProperty, value); }
        }

        /// <summary>
        /// Gets or sets the controlling end point of the connection.
        /// </summary>
        public Point EndBezierPoint
        {
            get { return (Point)GetValue(EndBezierPointProperty); }
            set { SetValue(EndBezierPointProperty, value); }
        }

        /// <summary>
        /// Gets or sets the active connection.
        /// </summary>
        protected RadDiagramConnection ActiveConnection { get; private set; }
        #endregion Properties

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            this.connectionManipulationPointsSurface = this.GetTemplateChild(ConnectionManipulationPointsSurfacePartName) as Canvas;
            if (this.connectionManipulationPointsSurface != null)
            {
                // When the surface is unloaded, its edit points are cleared and this handler is
                // detached again.
                this.connectionManipulationPointsSurface.Unloaded += this.OnConnectionManipulationPointsSurfaceUnloaded;
            }
        }

        /// <summary>
        /// Update the content displayed by the connection manipulation adorner.
        /// </summary>
        /// <param name="items">The currently selected diagram items.</param>
        /// <param name="show">True to show the adorner, False otherwise.</param>
        public virtual void Update(IEnumerable<object> items, bool show)
        {
            // Only the first item is inspected. If it is not a connection, the adorner clears its
            // points and shows nothing.
            RadDiagramConnection connection = items.FirstOrDefault() as RadDiagramConnection;

            if (connection == null)
            {
                this.IsConnectionAdornerActive = false;
                this.Clear();
                if (this.connectionManipulationPointsSurface != null)
                {
                    this.connectionManipulationPointsSurface.Children.Clear();
                }

                return;
            }

            // The adorner becomes active only when exactly one item, a connection, is selected,
            // and that connection allows connector manipulation and is enabled.
            bool shapeSelected = items.Count() == 1 && connection != null;

            this.IsConnectionAdornerActive = shapeSelected && connection.IsConnectorsManipulationEnabled && connection.IsEnabled;

            this.Visibility = show ? Visibility.Visible : Visibility.Collapsed;

            if (this.IsConnectionAdornerActive)
            {
                // Setting the connection's Adorner links it back to this adorner, so edit points
                // can reach it through ConnectionEditPointControl.Adorner.
                this.ActiveConnection = connection;
                this.ActiveConnection.Adorner = this;

                // Manipulation points 0 and 1 are synced to the connection's current start and end
                // before the edit points are rebuilt from them.
                if (this.ActiveConnection.ManipulationPoints.Count >= 2)
                {
                    this.ActiveConnection.ManipulationPoints[0].Position = this.ActiveConnection.StartPoint;
                    this.ActiveConnection.ManipulationPoints[1].Position = this.ActiveConnection.EndPoint;
                }

                this.UpdateConnectionEditPoints();
            }
            else
            {
                this.Clear();
            }
        }

        /// <summary>
        /// Updates the editor point positions.
        /// </summary>
        public void UpdateEditorPointPositions()
        {
            // Moves every edit point to its current Position, for example after the connection has
            // been moved.
            this.ConnectionEditors.ForEach(e => e.UpdateDisplayElement());
        }

        /// <summary>
        /// Updates the connection edit points.
        /// </summary>
        protected internal virtual void UpdateConnectionEditPoints()
        {
            if (this.ActiveConnection == null)
            {
                this.Clear();
                return;
            }

            this.CreateEditPoints();

            if (this.ActiveConnection.ManipulationPoints.Count >= 2)
            {
                this.StartPoint = this.ActiveConnection.ManipulationPoints[0].Position;
                this.EndPoint = this.ActiveConnection.ManipulationPoints[1].Position;

                // Only curved connections take their Bezier handles from ConnectionPoints 0 and 1.
                // Other types set the handles to the end points.
                bool isConnectionBezier = this.ActiveConnection.ConnectionType == ConnectionType.Curved && this.ActiveConnection.ConnectionPoints.Count >= 2;

                this.StartBezierPoint = isConnectionBezier ? this.ActiveConnection.ConnectionPoints[0] : this.StartPoint;
                this.EndBezierPoint = isConnectionBezier ? this.ActiveConnection.ConnectionPoints[1] : this.EndPoint;
            }
        }

        /// <summary>
        /// Executes when most of the instance properties needs to be cleared.
        /// </summary>
        protected virtual void Clear()
        {
            // Clearing the values returns all four points to their default, (0, 0).
            this.ClearValue(StartPointProperty);
            this.ClearValue(EndPointProperty);
            this.ClearValue(StartBezierPointProperty);
            this.ClearValue(EndBezierPointProperty);
        }

        /// <summary>
        /// Executes when <see cref="IsConnectionAdornerActiveProperty"/> is changed.
        /// </summary>
        /// <param name="d">The <see cref="DependencyObject"/>  that is being observed for changes.</param>
        /// <param name="e">The event data</param>
        private static void OnIsConnectionAdornerActiveChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var connectionAdorner = (ConnectionManipulationAdorner)d;
            connectionAdorner.OnIsConnectionAdornerActiveChanged();
        }

        /// <summary>
        /// Executes when <see cref="IsConnectionAdornerActiveProperty"/> is changed.
        /// </summary>
        private void OnIsConnectionAdornerActiveChanged()
        {
            // When the adorner deactivates, the connection's link back to it is removed before the
            // reference to the connection is dropped.
            if (!this.IsConnectionAdornerActive)
            {
                this.ActiveConnection.Adorner = null;
                this.ActiveConnection = null;
            }
        }

        /// <summary>
        /// Instantiates the connection edit points.
        /// </summary>
        private void CreateEditPoints()
        {
            if (this.ActiveConnection == null)
            {
                return;
            }

            if (this.connectionManipulationPointsSurface == null)
            {
                return;
            }

            // The canvas children and ConnectionEditors are cleared together so the two lists
            // always hold the same edit points.
            this.connectionManipulationPointsSurface.Children.Clear();
            this.ConnectionEditors.Clear();

            var startPoint = this.ActiveConnection.StartPoint;
            var endPoint = this.ActiveConnection.EndPoint;

            // Source and Target are always added first, at indices 0 and 1. Any control points or
            // midpoints follow.
            this.AddEditorPoint(ManipulationPointType.Source, startPoint);
            this.AddEditorPoint(ManipulationPointType.Target, endPoint);

            switch (this.ActiveConnection.ConnectionType)
            {
                case ConnectionType.Curved:
                    // Control points are added only when a curved connection has exactly two
                    // connection points.
                    if (this.ActiveConnection.ConnectionPoints.Count == 2)
                    {
                        this.AddEditorPoint(ManipulationPointType.StartControl, this.ActiveConnection.ConnectionPoints[0]);
                        this.AddEditorPoint(ManipulationPointType.EndControl, this.ActiveConnection.ConnectionPoints[1]);
                    }

                    break;
                case ConnectionType.Polyline:
                    foreach (var connectionPoint in this.ActiveConnection.ConnectionPoints)
                    {
                        this.AddEditorPoint(ManipulationPointType.Midpoint, connectionPoint);
                    }

                    break;
                case ConnectionType.Segmented:
                    foreach (var connectionPoint in this.ActiveConnection.ConnectionPoints)
                    {
                        this.AddEditorPoint(ManipulationPointType.Midpoint, connectionPoint);
                    }

                    break;
            }
        }

        /// <summary>
        /// Instantiates a specific editor point.
        /// </summary>
        /// <param name="type">The type of the edit point.</param>
        /// <param name="p">The position.</param>
        private void AddEditorPoint(ManipulationPointType type, Point p)
        {
            var editPointControl = new ConnectionEditPointControl(type, p, this.ActiveConnection);
            // The theme is taken from this adorner before the point is added to the canvas, so the
            // point first appears with the right style.
            StyleManager.SetThemeFromParent(editPointControl, this);
            this.ConnectionEditors.Add(editPointControl);
            // The point is placed before it is added to the canvas, so it does not first appear at
            // the canvas origin.
            editPointControl.UpdateDisplayElement();
            this.connectionManipulationPointsSurface.Children.Add(editPointControl);
        }

        private void OnConnectionManipulationPointsSurfaceUnloaded(object sender, RoutedEventArgs e)
        {
            if (this.connectionManipulationPointsSurface != null)
            {
                this.connectionManipulationPointsSurface.Children.Clear();
                // The handler is detached here, and OnApplyTemplate attaches it again when the
                // template is applied.
                this.connectionManipulationPointsSurface.Unloaded -= this.OnConnectionManipulationPointsSurfaceUnloaded;
            }
        }
    }
}
