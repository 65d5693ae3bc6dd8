namespace Telerik.Windows.Controls.Diagrams.Primitives
{
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using Telerik.Windows.Diagrams.Core;

    /// <summary>
    /// Defines the visual representation of a manipulation point of the <see cref="RadDiagramConnection"/>.
    /// </summary>
    [DebuggerDisplay("Type: {Type}, Position: {Position}")]
    public class ConnectionEditPointControl : Control, IConnectionEditPoint, ISupportMouseOver, IThemable
    {
        /// <summary>
        /// Identifies the Type dependency property.
        /// </summary>
        public static readonly DependencyProperty TypeProperty = DependencyPropertyExtensions.Register("Type", typeof(ManipulationPointType), typeof(ConnectionEditPointControl), new PropertyMetadata(ManipulationPointType.Midpoint));

        /// <summary>
        /// Identifies the Position backing <see cref="DependencyProperty"/>.
        /// </summary>
        public static readonly DependencyProperty PositionProperty = DependencyPropertyExtensions.Register("Position", typeof(Point), typeof(ConnectionEditPointControl), new PropertyMetadata(OnPositionPropertyChanged));

        /// <summary>
        /// The connection this <see cref="ConnectionEditPointControl"/> belongs to.
        /// </summary>
        private readonly RadDiagramConnection connection;

        /// <summary>
        /// Field indicating whether the point is manipulated.
        /// </summary>
        private bool isManipulating;

        /// <summary>
        /// Field indicating whether the point is connected to a shape (applicable only for Source and Destination points.
        /// </summary>
        private bool isConnected;

        /// <summary>
        /// Initializes static members of the <see cref="ConnectionEditPointControl"/> class.
        /// </summary>
        /// <remarks>The static constructor invokes the registration process.</remarks>
        static ConnectionEditPointControl()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ConnectionEditPointControl), new FrameworkPropertyMetadata(typeof(ConnectionEditPointControl)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionEditPointControl"/> class.
        /// </summary>
        /// <param name="type">The type of the manipulation point.</param>
        /// <param name="position">The initial position of the manipulation point.</param>
        /// <param name="connection">The connection this point belongs to.</param>
        public ConnectionEditPointControl(ManipulationPointType type, Point position, RadDiagramConnection connection)
            : this()
        {
            // The connection is dereferenced below without a null check, so this constructor
            // requires a non-null connection.
            this.Position = position;
            this.Type = type;
            this.connection = connection;

            // The control is centred on Position using its own size, so it has to be moved again
            // whenever that size changes.
            this.SizeChanged += (_, __) => this.UpdateDisplayElement();

            // Only Source and Target points track whether they are connected. Other point types
            // keep the default of false and show the Disconnected state.
            switch (type)
            {
                case ManipulationPointType.Source:
                    this.IsConnected = this.connection.Source != null;
                    break;
                case ManipulationPointType.Target:
                    this.IsConnected = this.connection.Target != null;
                    break;
            }

            // This subscription keeps IsConnected in step when the connection's Source or Target
            // is replaced later.
            this.connection.PropertyChanged += this.OnConnectionPropertyChanged;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionEditPointControl"/> class.
        /// </summary>
        protected ConnectionEditPointControl()
        {
        }

        #region Properties

        /// <summary>
        /// Gets or sets the position of the manipulation point.
        /// </summary>
        public Point Position
        {
            get
            {
                return (Point)this.GetValue(PositionProperty);
            }

            set
            {
                this.SetValue(PositionProperty, value);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the manipulation point is connected to a shape.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return this.isConnected;
            }

            private set
            {
                // Visual states are refreshed only when the value actually changes.
                if (this.isConnected != value)
                {
                    this.isConnected = value;
                    this.UpdateVisualStates();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is manipulating.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is manipulating, <c>false</c> otherwise.
        /// </value>
        public virtual bool IsManipulating
        {
            get
            {
                return this.isManipulating;
            }

            set
            {
                if (this.isManipulating != value)
                {
                    this.isManipulating = value;
                    this.UpdateVisualStates();
                }

                // This is called on every assignment, even when the value is the same, so
                // overrides must handle repeated calls.
                this.OnIsManipulatingChanged();
            }
        }

        /// <summary>
        /// Gets or sets the type of the manipulation point.
        /// </summary>
        public ManipulationPointType Type
        {
            get
            {
                return (ManipulationPointType)this.GetValue(TypeProperty);
            }

            set
            {
                this.SetValue(TypeProperty, value);
            }
        }

        /// <summary>
        /// Gets the underlying connection.
        /// </summary>
        public IConnection Connection
        {
            get
            {
                return this.connection;
            }
        }

        /// <summary>
        /// Gets the underlying connection adorner.
        /// </summary>
        public ConnectionManipulationAdorner Adorner
        {
            get
            {
                return this.connection.Adorner;
            }
        }

        #endregion

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            this.UpdateVisualStates();
        }

        #region IThemable implementation

        /// <summary>
        /// Resets the theme to the default.
        /// </summary>
        public void ResetTheme()
        {
            this.SetDefaultStyleKey();
        }

        #endregion

        void IConnectionEditPoint.UpdateDisplayElement()
        {
            this.UpdateDisplayElement();
        }

        /// <summary>
        /// Updates the visual appearance of the manipulation point.
        /// </summary>
        public void UpdateDisplayElement()
		{
            double verticalOffset, horizontalOffset;
            // Subtracting half the size centres the control on Position. For example, Position
            // (100, 50) with a size of 10 by 10 gives a translation of (95, 45).
            verticalOffset = this.Position.Y - (this.Height / 2);
            horizontalOffset = this.Position.X - (Width / 2);

			this.RenderTransform = new TranslateTransform()
			{
				X = horizontalOffset,
				Y = verticalOffset
			};
		}

        internal virtual void SetDefaultStyleKey()
        {
            StyleManager.SetDefaultStyleKey(this, typeof(ConnectionEditPointControl));
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.FrameworkElement.Initialized"/> event. This method is invoked whenever <see cref="P:System.Windows.FrameworkElement.IsInitialized"/> is set to true internally.
        /// </summary>
        /// <param name="e">The arguments of the event.</param>
        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
            this.SetDefaultStyleKey();
        }

        /// <summary>
        /// Invoked before the <see cref="E:System.Windows.UIElement.MouseLeftButtonDown"/> event occurs.
        /// </summary>
        /// <param name="e">The event data for the event.</param>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            if (this.connection != null)
            {
                connection.OnManipulationPointActivated(this);
            }
        }

        /// <summary>
        /// Invoked before an unhandled <see cref="E:System.Windows.UIElement.MouseEnter"/> event reaches this element in its route.
        /// </summary>
        /// <param name="e">The event data for the event.</param>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            this.UpdateVisualStates();
        }

        /// <summary>
        /// Invoked before an unhandled <see cref="E:System.Windows.UIElement.MouseLeave"/> event reaches this element in its route.
        /// </summary>
        /// <param name="e">The event data for the event.</param>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            this.UpdateVisualStates();
        }

        /// <summary>
        /// Called whenever <see cref="IsManipulating"/> is set.
        /// </summary>
        protected virtual void OnIsManipulatingChanged()
        {
        }

        /// <summary>
        /// Updates the visual states.
        /// </summary>
        protected virtual void UpdateVisualStates()
        {
            // Sets one state from each state group: mouse-over, connection and manipulation. The
            // call order therefore does not decide the final look.
            VisualStateManager.GoToState(this, this.IsMouseOver ? "MouseOver" : "Normal", true);

            if (this.IsConnected)
            {
                // A connected point that is neither Source nor Target gets no connection state
                // change here.
                switch (this.Type)
                {
                    case ManipulationPointType.Source:
                        VisualStateManager.GoToState(this, "ConnectedSource", true);
                        break;
                    case ManipulationPointType.Target:
                        VisualStateManager.GoToState(this, "ConnectedTarget", true);
                        break;
                }
            }
            else
            {
                VisualStateManager.GoToState(this, "Disconnected", true);
            }

            VisualStateManager.GoToState(this, this.IsManipulating ? "Manipulating" : "NotManipulating", true);
        }

        /// <summary>
        /// Called when the <see cref="Position"/> changes.
        /// </summary>
        protected virtual void OnPositionChanged()
        {
            // While the point is not being dragged, the display is updated through SizeChanged or
            // by the adorner instead.
            if (this.IsManipulating)
            {
                this.UpdateDisplayElement();
            }
        }

        /// <summary>
        /// Called when <see cref="PositionProperty" /> is changed.
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="args">The args.</param>
        private static void OnPositionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            (d as ConnectionEditPointControl).OnPositionChanged();
        }

        private void OnConnectionPropertyChanged(object sender, PropertyEventArgs e)
        {
            if (this.connection == null)
            {
                return;
            }

            // Each point reacts only to the end of the connection that matches its own Type.
            if (e.PropertyName == "Source" && this.Type == ManipulationPointType.Source)
            {
                this.IsConnected = (this.connection.Source != null);
            }
            else if (e.PropertyName == "Target" && this.Type == ManipulationPointType.Target)
            {
                this.IsConnected = (this.connection.Target != null);
            }
        }

        System.Windows.Visibility IConnectionEditPoint.Visibility
        {
            get { return this.Visibility; }
            set { this.Visibility = value; }
        }
    }
}
