/*
 * Records a shape's move, resize and rotation so it can be undone and redone. The old position,
 * size and angle come from the caller at construction. Execute changes nothing; it reads the
 * shape's current values as the new state, so it must be called after the manipulation has been
 * applied. Undo and Redo then write one of the two snapshots back onto the shape.
 */
using System.Windows;

namespace Telerik.Windows.Diagrams.Core
{
    public class ManipulateShapeCommand : GraphCommandBase
    {
        /// <summary>
        /// Nullable, but the constructor always supplies a value, so Undo can read .Value.
        /// </summary>
        private readonly double? oldAngle;
        private readonly Point oldPosition;
        private readonly Size oldSize;

        /// <summary>
        /// Default until Execute runs; calling Redo before Execute would set the width, height,
        /// angle and position to zero values.
        /// </summary>
        private Point newPosition;
        private Size newSize;
        private double newAngle;

        public ManipulateShapeCommand(string name, IShape shape, Point oldPosition, Size oldSize, double oldAngle) 
            : base(name, shape)
        {
            this.oldPosition = oldPosition;
            this.oldSize = oldSize;
            this.oldAngle = oldAngle;
        }

        private IShape Shape
        {
            get
            {
                return (IShape)this.DiagramItem;
            }
        }

        /// <summary>
        /// Captures the shape's state after the manipulation rather than applying anything.
        /// </summary>
        public override void Execute(object state = null)
        {
            this.newAngle = this.Shape.RotationAngle;
            this.newSize = new Size(this.Shape.Width, this.Shape.Height);
            this.newPosition = this.Shape.Position;
        }

        public override void Redo()
        {
            // Restores the size, then the angle, then the position, the same order Undo uses.
            this.Shape.Width = this.newSize.Width;
            this.Shape.Height = this.newSize.Height;
            this.Shape.RotationAngle = this.newAngle;
            this.Shape.Position = this.newPosition;
        }

        public override void Undo(object state = null)
        {
            this.Shape.Width = this.oldSize.Width;
            this.Shape.Height = this.oldSize.Height;
            this.Shape.RotationAngle = this.oldAngle.Value;
            this.Shape.Position = this.oldPosition;
        }
    }
}
