/*
 * A horizontal guide at a fixed Y. It collects pairs of moving (dynamic) and stationary (static)
 * bounds snapped to it, and ApplySnap then computes the endpoints of the drawn segment. Start and
 * End stay null until ApplySnap runs, so pairs should be added first.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace Telerik.Windows.Diagrams.Core
{
    public class HorizontalSnappingLine
    {
        internal HorizontalSnappingLine(double y)
        {
            this.Y = y;
            this.Start = null;
            this.End = null;
            this.ListOfDynamicBounds = new HashSet<Rect>();
            this.ListOfStaticBounds = new HashSet<Rect>();
        }

        public Point? Start { get; private set; }

        public Point? End { get; private set; }

        internal double Y { get; private set; }

        internal HashSet<Rect> ListOfDynamicBounds { get; private set; }

        internal HashSet<Rect> ListOfStaticBounds { get; private set; }

        /// <summary>
        /// HashSet drops equal rectangles, so repeated pairs do not change the extent.
        /// </summary>
        internal void AddSnappedPair(Rect dynamicBounds, Rect staticBounds)
        {
            this.ListOfDynamicBounds.Add(dynamicBounds);
            this.ListOfStaticBounds.Add(staticBounds);
        }

        internal void ApplySnap(double deltaX, double deltaY, double deltaWidth, double deltaHeight)
        {
            // These extremes are replaced by the first rectangle; with both sets empty they
            // survive, leaving Start at X = double.MaxValue.
            double left = double.MaxValue;
            double right = double.MinValue;

            // A delta that IsNanOrInfinity reports is replaced with 0, so the dynamic rects are
            // used unshifted in that direction.
            deltaX = Utils.IsNanOrInfinity(deltaX) ? 0 : deltaX;
            deltaY = Utils.IsNanOrInfinity(deltaY) ? 0 : deltaY;
            deltaWidth = Utils.IsNanOrInfinity(deltaWidth) ? 0 : deltaWidth;
            deltaHeight = Utils.IsNanOrInfinity(deltaHeight) ? 0 : deltaHeight;

            foreach (Rect dynamicRect in this.ListOfDynamicBounds)
            {
                // Dynamic bounds are shifted by the pending change; static bounds are used as
                // stored. Example: dynamic (10,0,20,5) with deltaX 3 spans 13..33 and static
                // (0,0,10,5) spans 0..10, giving Start (0,Y) and End (33,Y).
                Rect snappedRect = new Rect(dynamicRect.Left + deltaX, dynamicRect.Top + deltaY, dynamicRect.Width + deltaWidth, dynamicRect.Height + deltaHeight);
                left = Math.Min(snappedRect.Left, left);
                right = Math.Max(snappedRect.Right, right);
            }

            foreach (Rect staticRect in this.ListOfStaticBounds)
            {
                left = Math.Min(staticRect.Left, left);
                right = Math.Max(staticRect.Right, right);
            }

            this.Start = new Point(left, this.Y);
            this.End = new Point(right, this.Y);
        }
    }
}
