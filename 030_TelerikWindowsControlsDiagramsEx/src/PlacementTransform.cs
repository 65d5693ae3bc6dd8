/*
 * Orients content laid out along a top edge so that it fits a Top, Left, Right or Bottom dock.
 * SetPlacement sets the flip, rotation and offset for an edge; SetPosition then slides the content
 * along that edge. GetTransform returns the one group instance, so later changes reach callers.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Telerik.Windows.Controls.Diagrams.Extensions
{
    internal class PlacementTransform
    {
        /// <summary>
        /// Set by SetPlacement; tells SetPosition which axis runs along the edge.
        /// </summary>
        private Dock placement;

        /// <summary>
        /// Children are scale, skew, rotate, translate; indices 0, 2 and 3 are read below, so
        /// CreateTransform must keep this order.
        /// </summary>
        private readonly TransformGroup transform = CreateTransform();

        internal Transform GetTransform()
        {
            return this.transform;
        }

        internal void SetPosition(Point position)
        {
            TranslateTransform translateTransform = this.transform.Children[3] as TranslateTransform;
            if (translateTransform == null)
            {
                return;
            }

            // Only the axis along the edge moves; the other offset set by SetPlacement is kept.
            if (this.placement == Dock.Top || this.placement == Dock.Bottom)
            {
                translateTransform.X = position.X;
                return;
            }
            translateTransform.Y = position.Y;
        }

        internal void SetPlacement(Dock placement, double width, double height)
        {
            this.placement = placement;
            ScaleTransform scaleTransform = this.transform.Children[0] as ScaleTransform;
            RotateTransform rotateTransform = this.transform.Children[2] as RotateTransform;
            TranslateTransform translateTransform = this.transform.Children[3] as TranslateTransform;
            if (scaleTransform == null || rotateTransform == null || translateTransform == null)
            {
                return;
            }

            if (this.placement == Dock.Top)
            {
                scaleTransform.ScaleY = 1;
                rotateTransform.Angle = 0;
                translateTransform.X = 0;
                translateTransform.Y = 0;
            }
            else if (this.placement == Dock.Left)
            {
                // Flipping Y and then rotating 90 degrees maps (x, y) to (y, x), so no offset is
                // needed.
                scaleTransform.ScaleY = -1;
                rotateTransform.Angle = 90;
                translateTransform.X = 0;
                translateTransform.Y = 0;
            }
            else if (this.placement == Dock.Right)
            {
                scaleTransform.ScaleY = 1;
                rotateTransform.Angle = 90;
                // Rotation maps (x, y) to (-y, x); shifting by width brings it back: (5, 10) with
                // width 30 ends at (20, 5).
                translateTransform.X = width;
                translateTransform.Y = 0;
            }
            else if (this.placement == Dock.Bottom)
            {
                scaleTransform.ScaleY = -1;
                rotateTransform.Angle = 0;
                translateTransform.X = 0;
                // Flipping Y and shifting by height mirrors content inside the area: y becomes
                // height - y.
                translateTransform.Y = height;
            }
        }

        private static TransformGroup CreateTransform()
        {
            return new TransformGroup
            {
                Children =
                {
                    new ScaleTransform(),
                    new SkewTransform(),
                    new RotateTransform(),
                    new TranslateTransform()
                }
            };
        }
    }
}
