/*
 * A vertical guide at a fixed X. It collects pairs of moving (dynamic) and stationary (static)
 * bounds snapped to it, and ApplySnap then computes the endpoints of the drawn segment. Start and
 * End stay null until ApplySnap runs, so pairs should be added first.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace Telerik.Windows.Diagrams.Core
{
    public class VerticalSnappingLine
    {
        internal VerticalSnappingLine(double x)
        {
            this.X = x;
            this.Start = null;
            this.End = null;
            this.ListOfDynamicBounds = new HashSet<Rect>();
            this.ListOfStaticBounds = new HashSet<Rect>();
        }

        public Point? Start { get; private set; }

        public Point? End { get; private set; }

        internal double X { get; private set; }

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
            // survive, leaving Start at Y = double.MaxValue.
            double top = double.MaxValue;
            double bottom = double.MinValue;

            // A delta that IsNanOrInfinity reports is replaced with 0, so the dynamic rects are
            // used unshifted in that direction.
            deltaX = Utils.IsNanOrInfinity(deltaX) ? 0 : deltaX;
            deltaY = Utils.IsNanOrInfinity(deltaY) ? 0 : deltaY;
            deltaWidth = Utils.IsNanOrInfinity(deltaWidth) ? 0 : deltaWidth;
            deltaHeight = Utils.IsNanOrInfinity(deltaHeight) ? 0 : deltaHeight;

            foreach (Rect dynamicRect in this.ListOfDynamicBounds)
            {
                // Dynamic bounds are shifted by the pending change; static bounds are used as
                // stored. Example: dynamic (0,10,5,20) with deltaY 3 spans 13..33 and static
                // (0,0,5,10) spans 0..10, giving Start (X,0) and End (X,33).
                Rect snappedRect = new Rect(dynamicRect.Left + deltaX, dynamicRect.Top + deltaY, dynamicRect.Width + deltaWidth, dynamicRect.Height + deltaHeight);
                top = Math.Min(snappedRect.Top, top);
                bottom = Math.Max(snappedRect.Bottom, bottom);
            }

            foreach (Rect staticRect in this.ListOfStaticBounds)
            {
                top = Math.Min(staticRect.Top, top);
                bottom = Math.Max(staticRect.Bottom, bottom);
            }

            this.Start = new Point(this.X, top);
            this.End = new Point(this.X, bottom);
        }
    }
}
