using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Telerik.Windows.Diagrams.Core;

namespace Telerik.Windows.Controls.Diagrams.Primitives
{
    /// <summary>
    /// Base class for the RadDiagram adorners.
    /// </summary>
    public abstract class DiagramAdornerBase : Control, IThemable
    {
        private Point position;

        private readonly RotateTransform rotation = new RotateTransform();

        /// <summary>
        /// Initializes a new instance of the <see cref="DiagramAdornerBase"/> class.
        /// </summary>
        protected DiagramAdornerBase()
        {
            // Rotation pivots on the centre of the adorner, not its top-left corner.
            this.RenderTransformOrigin = new Point(0.5, 0.5);
            this.RenderTransform = this.rotation;
        }

        /// <summary>
        /// Gets or sets the assocaited diagram.
        /// </summary>
        public virtual RadDiagram Diagram
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the adorner position.
        /// </summary>
        public Point Position
        {
            get
            {
                return this.position;
            }

            set
            {
                // SetLocation is only called when the point actually changes, which avoids
                // needless layout work.
                if (value != this.position)
                {
                    this.position = value;
                    this.SetLocation(this.position);
                }
            }
        }
        
        /// <summary>
        /// Gets the rotation transformation applied to the adorner.
        /// </summary>
        public RotateTransform Rotation
        {
            get
            {
                return this.rotation;
            }
        }

        /// <summary>
        /// Resets the theme to the default one.
        /// </summary>
        public void ResetTheme()
        {
            this.SetDefaultStyleKey();
        }

        internal void Rotate(double angle)
        {
            if (this.rotation.Angle != angle)
            {
                this.rotation.Angle = angle;
            }
        }

        internal void Move(Point newPosition)
        {
            // Infinite coordinates, such as those from an unbounded measure, are ignored. The
            // adorner keeps its last position in that case.
            if (!double.IsInfinity(newPosition.X) && !double.IsInfinity(newPosition.Y))
            {
                this.Position = newPosition;
            }
        }

        internal void Resize(double width, double height)
        {
            // Both sizes must be finite, or nothing changes. An infinite Width would break layout.
            if (!double.IsInfinity(width) && !double.IsInfinity(height))
            {
                if (this.Width != width || this.Height != height)
                {
                    this.Width = width;
                    this.Height = height;
                }
            }
        }

        internal virtual void SetDefaultStyleKey()
        {
            // Uses the runtime type, so each derived adorner picks up its own themed style.
            StyleManager.SetDefaultStyleKey(this, this.GetType());
        }

        /// <summary>
        /// Handler for the <see cref="FrameworkElement.Initialize"/> method. This method is invoked whenever <see cref="FrameworkElement.IsInitialized"/> is set to true internally.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
            this.SetDefaultStyleKey();
        }
    }
}
