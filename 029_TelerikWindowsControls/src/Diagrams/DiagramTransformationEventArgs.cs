/*
 * Event data for a diagram transformation, holding the required transform group, whether the
 * transformation runs asynchronously and its type, and mapping rectangles from transformed
 * coordinates back to base coordinates.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace Telerik.Windows.Controls.Diagrams
{
    internal class DiagramTransformationEventArgs : EventArgs
    {
        private readonly TransformGroup transformAgent;

        internal DiagramTransformationEventArgs(TransformGroup transformAgent, bool isAsynch, DiagramTransformationType type)
        {
            if (transformAgent == null)
            {
                throw new ArgumentException("Parameter transformAgent must not be null.");
            }

            this.transformAgent = transformAgent;
            this.IsAsync = isAsynch;
            this.TransformationType = type;
        }

        internal bool IsAsync { get; private set; }

        internal DiagramTransformationType TransformationType { get; private set; }

        /// <summary>
        /// Applies the inverse of the whole group and returns axis-aligned bounds, so a rect at
        /// (10,10) sized 20x20 under a scale of 2 maps to (5,5) sized 10x10.
        /// </summary>
        internal Rect FromTransformedToBase(Rect boundsInTransformedCoordinateSystem)
        {
            return this.transformAgent.Inverse.TransformBounds(boundsInTransformedCoordinateSystem);
        }
    }
}
