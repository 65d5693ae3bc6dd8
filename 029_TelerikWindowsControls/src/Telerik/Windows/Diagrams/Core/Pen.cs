using System.Windows.Media;

namespace Telerik.Windows.Diagrams.Core
{
    /// <summary>
    /// Object that represents the pen of a sketch of a shape.
    /// </summary>
    public class Pen
    {
        /// <summary>
        /// Intializes a new instance of the <see cref="Pen" /> class.
        /// </summary>
        public Pen()
        {
            // The defaults are a 1-unit solid black line. The other constructors chain here, so
            // DashStyle is never left null by them.
            this.Thickness = 1;
            this.Brush = KnownBrushes.Black;
            this.DashStyle = new DashStyle();
        }

        /// <summary>
        /// Intializes a new instance of the <see cref="Pen" /> class.
        /// </summary>       
        public Pen(Brush brush)
            : this()
        {
            this.Brush = brush;
        }

        /// <summary>
        /// Intializes a new instance of the <see cref="Pen" /> class.
        /// </summary>       
        public Pen(Brush brush, double thickness)
            : this()
        {
            this.Thickness = thickness;
            this.Brush = brush; 
        }

        /// <summary>
        /// Intializes a new instance of the <see cref="Pen" /> class.
        /// </summary>
        public Pen(Brush brush, double thickness, DashStyle dashStyle)
            : this(brush, thickness)
        {
            // The chained constructor has already set thickness and brush, so only the dash style
            // adds anything here.
            this.Thickness = thickness;
            this.Brush = brush; 
            this.DashStyle = dashStyle; 
        }

        public Brush Brush { get; set; }

        public double Thickness { get; set; }       

        public DashStyle DashStyle { get; set; }

        public Pen Clone()
        {
            // Brush is shared with the clone, not copied. Only the dash style gets its own copy.
            return new Pen(this.Brush, this.Thickness, this.DashStyle.Clone());
        }

        public override string ToString()
        {
            // Only the thickness appears in the text. A pen of thickness 2 prints as "Pen [2]".
            return string.Format("Pen [{0}]", this.Thickness);
        }
    }
}
