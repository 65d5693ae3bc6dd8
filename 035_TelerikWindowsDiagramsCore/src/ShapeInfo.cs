/*
 * Holds a position, size and angle for a shape; the constructor sets all three, and none can
 * change from outside the class.
 */
using System.Windows;

namespace Telerik.Windows.Diagrams.Core
{
    public class ShapeInfo
    {
        public ShapeInfo(Point position, Size size, double angle)
        {        
            this.Position = position;
            this.Size = size;
            this.Angle=angle;
        }

        public Point Position { get; private set; }
        public Size Size { get; private set; }
        public double Angle { get; private set; }
    }
}
