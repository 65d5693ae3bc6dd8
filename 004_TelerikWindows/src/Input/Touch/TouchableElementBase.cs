/*
 * Base for touch wrappers around a weakly held UIElement. The explicit ITouchableElement tap
 * methods count rapid repeated taps before calling the overridable TapDown(position, taps), and
 * any move resets that count. Members a subclass does not support throw NotSupportedException or
 * NotImplementedException, so callers should check HandleTap and the Can* flags first.
 */
using System;
using System.Windows;
using Telerik.Windows.Documents.Utils;

namespace Telerik.Windows.Input.Touch
{
    internal abstract class TouchableElementBase : ITouchableElement, IStackCollectionElement 
    {
        /// <summary>
        /// A tap counts as a repeat when it comes within 400 ms of the previous tap and within 50
        /// units of the series' first tap.
        /// </summary>
        const double multipleTapTime = 400;
        const double multipleTapDistance = 50;
        readonly WeakReference ownerReference;
        Point? lastTapPoint;
        DateTime lastTapTime;
        /// <summary>
        /// Zero for the first tap of a series, one for the second, and so on.
        /// </summary>
        int subsequentTaps;

        public abstract bool HandleTap { get; }

        public abstract bool HandleTapAndHold { get; }

        public abstract bool CanHorizontallyScroll { get; }

        public abstract bool CanVerticallyScroll { get; }

        public abstract bool CanScale { get; }

        public TouchableElementBase(WeakReference owner)
        {
            this.ownerReference = owner;
        }

        /// <summary>
        /// Defaults to the HandleTap value unless a subclass overrides it.
        /// </summary>
        public virtual bool HandleTapAndMove
        {
            get { return this.HandleTap; }
        }

        public virtual double ExtentHeight
        {
            get { throw new NotSupportedException(); }
        }

        public virtual double ExtentWidth
        {
            get { throw new NotSupportedException(); }
        }

        public virtual double HorizontalOffset
        {
            get { throw new NotSupportedException(); }
        }

        public virtual double VerticalOffset
        {
            get { throw new NotSupportedException(); }
        }

        public virtual string Name
        {
            get { return this.ToString(); }
        }

        public virtual Size ScaleFactor
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Returns null once the owner has been collected, so callers must check for null.
        /// </summary>
        public UIElement Owner
        {
            get
            {
                if (this.ownerReference.IsAlive)
                    return (UIElement)this.ownerReference.Target;
                else
                    return null;
            }
        }

        #region Public Methods

        public virtual bool IsTouchInside(Point position)
        {
            return true;
        }

        public virtual void TapDown(Point position, int taps)
        {
            throw new NotImplementedException();
        }

        public virtual void TapMove(Point position)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The default chain ends in the parameterless TapUp, which throws unless a subclass
        /// overrides one of the two overloads.
        /// </summary>
        public virtual void TapUp(Point position)
        {
            this.TapUp();
        }

        public virtual void TapUp()
        {
            throw new NotImplementedException();
        }

        public virtual void TapAndHold(Point position)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The scroll notifications do nothing by default, so subclasses that never scroll need not
        /// override them.
        /// </summary>
        public virtual void StartScroll()
        {
        }

        public virtual void FinishScroll()
        {
        }

        public virtual void ScrollToHorizontalOffset(double offset)
        {
            throw new NotSupportedException();
        }

        public virtual void ScrollToVerticalOffset(double offset)
        {
            throw new NotSupportedException();
        }

        #endregion Public Methods

        #region Private Methods

        void ITouchableElement.TapDown(Point position)
        {
            // When taps are not handled, neither the counter nor the subclass sees the tap.
            if (!this.HandleTap)
                return;

            // Example: taps at (10,10) at 0 ms and (30,10) at 300 ms give taps 1. A tap at (55,10)
            // at 600 ms is 45 units from the first tap and 300 ms after the previous one, so taps
            // becomes 2. A tap at (70,10) is 60 units away and starts a new series at 0.
            if (this.IsMultipleTap(position))
            {
                this.subsequentTaps++;
            }
            else
            {
                this.lastTapPoint = position;
                this.subsequentTaps = 0;
            }

            this.lastTapTime = DateTime.Now;
            this.TapDown(position, this.subsequentTaps);
        }

        void ITouchableElement.TapMove(Point position)
        {
            if (!this.HandleTap)
                return;

            // A move clears the series, so the next tap starts counting from zero.
            this.lastTapPoint = null;
            this.subsequentTaps = 0;
            this.TapMove(position);
        }

        private bool IsMultipleTap(Point position)
        {
            // With no previous tap point, the counter is reset and a new series starts.
            if (!this.lastTapPoint.HasValue)
            {
                this.subsequentTaps = 0;
                return false;
            }

            var delta = DateTime.Now - this.lastTapTime;
            return delta <= TimeSpan.FromMilliseconds(multipleTapTime) &&
                TouchManager.GetDistance(this.lastTapPoint.Value, position) <= multipleTapDistance;
        }

        #endregion Private Methods
    }
}
