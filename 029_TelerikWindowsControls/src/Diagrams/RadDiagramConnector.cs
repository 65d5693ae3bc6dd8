/*
 * Marks one point on a shape, placed by Offset as fractions of the shape's width and height, and
 * turns it into a diagram position that follows the shape's bounds and rotation. GetPosition
 * stores the offset scaled to the shape's size in relativePosition; AbsolutePosition calls it
 * first and then reads that field, so the two must stay in that order. The active flag drives the
 * visual states and a bubbling ActivationChanged event. A change to Offset makes links that
 * resolved to this connector update, then raises OffsetChanged.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using Telerik.Windows.Diagrams.Core;
using System.Diagnostics;

namespace Telerik.Windows.Controls.Diagrams
{
    /// <summary>
    /// Represents a visual shape endpoint.
    /// </summary>
    [DebuggerDisplay("Offset: {Offset}; Name: {Name}")]
    public class RadDiagramConnector : Control, IConnector, ISupportMouseOver, ICloneable, IThemable
    {
        /// <summary>
        /// Identifies the <see cref="E:Telerik.Windows.Controls.Diagrams.RadDiagramConnector.ActivationChanged" /> routed event.
        /// </summary>
        public static readonly RoutedEvent ActivationChangedEvent = EventManager.RegisterRoutedEvent("ActivationChanged", RoutingStrategy.Bubble, typeof(RadRoutedEventHandler), typeof(RadDiagramConnector));

        /// <summary>
        /// Identifies the <see cref="P:Telerik.Windows.Controls.Diagrams.RadDiagramConnector.Offset" /> dependency property.
        /// </summary>
        public static readonly DependencyProperty OffsetProperty = DependencyProperty.Register("Offset", typeof(Point), typeof(RadDiagramConnector), new PropertyMetadata(default(Point), OnOffsetPropertyChanged));

        /// <summary>
        /// Holds the result of the most recent GetPosition call, in the shape's own coordinates
        /// before rotation.
        /// </summary>
        private Point relativePosition;
        private bool isActive;

        static RadDiagramConnector()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(RadDiagramConnector), new FrameworkPropertyMetadata(typeof(RadDiagramConnector)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RadDiagramConnector" /> class.
        /// </summary>
        public RadDiagramConnector()
        {
        }

        /// <summary>
        /// Occurs when the activation state of this connector changes.
        /// </summary>
        public event RadRoutedEventHandler ActivationChanged
        {
            add
            {
                AddHandler(ActivationChangedEvent, value);
            }
            remove
            {
                RemoveHandler(ActivationChangedEvent, value);
            }
        }

        /// <summary>
        /// Occurs when the offset coordinates are changed.
        /// </summary>
        public event EventHandler<OffsetEventArgs> OffsetChanged;

        /// <summary>
        /// Gets or sets the offset relative to <see cref="Shape" />. Offset defines where the connector is placed in the shape.
        /// </summary>
        public Point Offset
        {
            get
            {
                return (Point)GetValue(OffsetProperty);
            }
            set
            {
                SetValue(OffsetProperty, value);
            }
        }

        /// <summary>
        /// Gets the Shape to which this connector is attached.
        /// </summary>
        public IShape Shape { get; internal set; }

        /// <summary>
        /// The equality guard means an unchanged value neither redraws nor raises
        /// ActivationChanged, so repeated left clicks raise it once until something sets it back to
        /// false.
        /// </summary>
        bool IConnector.IsActive
        {
            get
            {
                return this.isActive;
            }
            set
            {
                if (this.isActive != value)
                {
                    this.isActive = value;

                    this.UpdateVisualStates();

                    this.RaiseEvent(new RadRoutedEventArgs(ActivationChangedEvent, this));
                }
            }
        }

        Point IConnector.AbsolutePosition
        {
            get
            {
                // With no shape attached the position is the origin (0,0).
                if (this.Shape == null)
                {
                    return new Point();
                }

                var parentShape = this.Shape.ParentContainer;
                // Inside a collapsed container the position is taken from the container's
                // connector with the same Name, so the Name must match a key in the container's
                // Connectors.
                if (parentShape != null && parentShape.IsCollapsed)
                {
                    return parentShape.Connectors[this.Name].AbsolutePosition;
                }

                var shapeBounds = this.Shape.Bounds;

                var shapeTopLeft = shapeBounds.TopLeft;
                // Called only to refresh relativePosition; its centered return value is not needed
                // here.
                this.GetPosition(shapeBounds.ToSize());

                var absolute = new Point(shapeTopLeft.X + this.relativePosition.X, shapeTopLeft.Y + this.relativePosition.Y);
                
                // Example: bounds (100,50) size 200x100 with Offset (1,0.5) gives relative
                // (200,50) and absolute (300,100), which is then rotated about the center
                // (200,100) by RotationAngle; at angle 0 it stays (300,100).
                return absolute.Rotate(shapeBounds.Center(), this.Shape.RotationAngle);
            }
        }

        /// <summary>
        /// The clone gets Name, Offset and Shape but starts inactive, because isActive is not
        /// copied.
        /// </summary>
        object ICloneable.Clone()
        {
            return new RadDiagramConnector() 
            { 
                Name = Name, 
                Offset = this.Offset, 
                Shape = this.Shape 
            };
        }

        void IThemable.ResetTheme()
        {
            this.SetDefaultStyleKey();
        }

        /// <summary>
        /// Example: a 200x100 shape with Offset (0.5,1) gives relativePosition (100,100); with
        /// DesiredSize 10x10 the result is (95,95), the top-left that centers the connector on that
        /// point. The result depends on the connector having been measured first.
        /// </summary>
        internal Point GetPosition(Size shapeSize)
        {
            this.relativePosition = new Point(shapeSize.Width * this.Offset.X, shapeSize.Height * this.Offset.Y);

            var size = this.DesiredSize;

            return new Point(this.relativePosition.X - size.Width / 2, this.relativePosition.Y - size.Height / 2);
        }

        internal virtual void SetDefaultStyleKey()
        {
            StyleManager.SetDefaultStyleKey(this, typeof(RadDiagramConnector));
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            this.SetDefaultStyleKey();
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            ((IConnector)this).IsActive = true;
        }

        protected virtual void UpdateVisualStates()
        {
            // The two calls set two separate state groups; MouseOver is shown only while the
            // connector is inactive, so the Active look takes precedence.
            VisualStateManager.GoToState(this, !isActive && this.IsMouseOver ? "MouseOver" : "Normal", true);
            VisualStateManager.GoToState(this, isActive ? "Active" : "Inactive", true);
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            this.UpdateVisualStates();
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            this.UpdateVisualStates();
        }

        protected virtual void OnOffsetChanged(Point oldOffset, Point newOffset)
        {
            // Only links whose resolved source connector (for outgoing links) or target connector
            // (for incoming links) is this instance are updated; other links on the same shape are
            // left alone.
            if (this.Shape != null)
            {
                this.Shape.OutgoingLinks.ForEach(c =>
                {
                    if (this.Equals(c.SourceConnectorResult))
                    {
                        c.Update(false);
                    } 
                });

                this.Shape.IncomingLinks.ForEach(c =>
                {
                    if (this.Equals(c.TargetConnectorResult))
                    {
                        c.Update(false);
                    }
                });
            }

            // Subscribers are notified after the attached links have been updated.
            if (this.OffsetChanged != null)
            {
                this.OffsetChanged(this, new OffsetEventArgs(oldOffset, newOffset));
            }
        }

        /// <summary>
        /// Forwards the dependency property change to the virtual instance method so subclasses can
        /// override the reaction.
        /// </summary>
        private static void OnOffsetPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var connector = d as RadDiagramConnector;
            if (connector != null)
            {
                connector.OnOffsetChanged((Point)e.OldValue, (Point)e.NewValue);
            }
        }
    }
}
