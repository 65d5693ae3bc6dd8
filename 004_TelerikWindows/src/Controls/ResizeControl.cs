/*
 * Lets the user resize a parent element that implements ISupportsResize by dragging this control
 * with the mouse or touch, or by pressing arrow keys. Mouse and touch input both pass through the
 * nested DragValidator, which records the press point, turns later positions into floored offsets
 * from that point and calls OnDragStarted, OnDragDelta and OnDragComplete. A drag creates a
 * ResizeData, which reads the allowed range from the parent once and then either resizes the
 * parent live or moves the PART_PreviewControl part, applying the total change only on release.
 * Keyboard moves skip ResizeData and resize the parent in fixed steps, and only while no drag is
 * active.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Telerik.Windows.Controls.Internal;
using Telerik.Windows.Input.Touch;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Represents a control that allows resizing of target element by user. The user is able to drag the resizer
    /// to increase/decrease the size of the target element.
    /// </summary>    
    [TemplatePart(Name = "PART_PreviewControl", Type = typeof(FrameworkElement))]
    public class ResizeControl : ResizerBase
    {
        /// <summary>
        /// Identifies the ShowsPreview dependency property.
        /// </summary>
        public static readonly DependencyProperty ShowsPreviewProperty = 
            DependencyProperty.Register("ShowsPreview", typeof(bool), typeof(ResizeControl), new PropertyMetadata(true));

        /// <summary>
        /// Identifies the PreviewStyle dependency property.
        /// </summary>
        public static readonly DependencyProperty PreviewStyleProperty =
            DependencyProperty.Register("PreviewStyle", typeof(Style), typeof(ResizeControl), null);

        /// <summary>
        /// Internal property that sets the drag axis. Its changed callback also swaps the cursor,
        /// and GetOffset uses it to decide whether the X or the Y part of a drag offset counts.
        /// </summary>
        internal static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation",
           typeof(Orientation), typeof(ResizeControl), new PropertyMetadata(Orientation.Horizontal, OnOrientationPropertyChanged));

        /// <summary>
        /// Step size for each arrow-key press, in the same units the parent's Resize accepts. Left
        /// and Up pass -10, and Right and Down pass +10.
        /// </summary>
        private const double KeyboardIncrement = 10;

        /// <summary>
        /// Taken from the template in OnApplyTemplate. It is null when the template has no
        /// PART_PreviewControl, and ResizeData then has nothing to move.
        /// </summary>
        private FrameworkElement previewControl;
        /// <summary>
        /// Non-null only between a drag start that found an ISupportsResize parent and the drag's
        /// completion. It also serves as the "drag in progress" flag: Escape only cancels when it
        /// is set, and keyboard moves are refused while it is set.
        /// </summary>
        private ResizeData resizeData;

        private static void OnOrientationPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ResizeControl resizeControl = d as ResizeControl;
            Orientation value = (Orientation)e.NewValue;

            if (resizeControl != null)
            {
                // Horizontal resizing shows the west-east cursor; any other orientation shows
                // north-south.
                resizeControl.Cursor = value == Orientation.Horizontal ? Cursors.SizeWE : Cursors.SizeNS;
            }
        }

        /// <summary>
        /// Initializes a new instance of the ResizeControl class.
        /// </summary>
        public ResizeControl()
        {
            this.DefaultStyleKey = typeof(ResizeControl);
            // The validator subscribes to this control's mouse events. Those subscriptions keep it
            // alive, because the touch element below holds it only through a WeakReference.
            DragValidator validator = DragValidator.Attach(this);
            TouchableResizeControl touchableElement = new TouchableResizeControl(new WeakReference(this), validator);
            TouchManager.RegisterTouchableElement(touchableElement);

            // A property-changed callback does not run for the default value, so the cursor for
            // the initial Horizontal orientation has to be set here.
            this.Cursor = this.Orientation == Orientation.Horizontal ? Cursors.SizeWE : Cursors.SizeNS;
        }

        /// <summary>
        /// Gets or sets whether the preview control is currently displayed or not.
        /// </summary>
        public bool ShowsPreview
        {
            get { return (bool)this.GetValue(ShowsPreviewProperty); }
            set { this.SetValue(ShowsPreviewProperty, value); }
        }

        /// <summary>
        /// Gets or sets the style that is used when rendering the element.
        /// </summary>
        public Style PreviewStyle
        {
            get { return (Style)this.GetValue(PreviewStyleProperty); }
            set { this.SetValue(PreviewStyleProperty, value); }
        }

        internal Orientation Orientation
        {
            get { return (Orientation)this.GetValue(OrientationProperty); }
            set { this.SetValue(OrientationProperty, value); }
        }

        /// <summary>
        /// Called when the template has been applied.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Read again on every template application. If the part is missing while ShowsPreview
            // is true, a drag moves nothing on screen and the parent is resized only once, on
            // release.
            this.previewControl = this.GetPreviewControl();
        }

        internal virtual FrameworkElement GetPreviewControl()
        { 
            return this.GetTemplateChild("PART_PreviewControl") as FrameworkElement;
        }

        /// <summary>
        /// Handles the KeyDown event.
        /// </summary>
        /// <param name="e">The data for the event.</param>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            // Arrow keys work the same way in either orientation. The event is marked handled only
            // when OnKeyboardMoveSplitter actually resized the parent.
            switch (e.Key)
            {
                case Key.Left:
                case Key.Up:
                    e.Handled = this.OnKeyboardMoveSplitter(-KeyboardIncrement);
                    break;

                case Key.Right:
                case Key.Down:
                    e.Handled = this.OnKeyboardMoveSplitter(KeyboardIncrement);
                    break;

                // Escape cancels an active drag. In live mode this reverts the change already
                // applied; in preview mode nothing is applied. The Point is ignored on cancel.
                case Key.Escape:
                    if (this.resizeData != null)
                    {
                        this.OnDragComplete(new Point(), true);
                        e.Handled = true;
                    }
                    break;
            }
        }

        /// <summary>
        /// Limits value to the inclusive range [Item1, Item2], with Item1 as the lower bound. For
        /// example, range (-30, 50) turns 70 into 50, -40 into -30 and 12 into 12.
        /// </summary>
        private static T Clamp<T>(Tuple<T, T> range, T value) where T : IComparable 
        {
            if (value.CompareTo(range.Item1) < 0)
            {
                return range.Item1;
            }

            if (value.CompareTo(range.Item2) > 0)
            {
                return range.Item2;
            }

            return value;
        }

        /// <summary>
        /// True for right-to-left flow, unless the control is inside a Popup. Callers negate
        /// horizontal changes when this holds, for both keyboard steps and drag offsets.
        /// </summary>
        private bool ShouldReverseResizerDirection()
        {
            bool reverseCondition = this.FlowDirection == FlowDirection.RightToLeft;
            reverseCondition = reverseCondition && this.ParentOfType<Popup>() == null;
            return reverseCondition;
        }

        private void InitializeData()
        { 
            // When no ISupportsResize ancestor exists, resizeData stays null, and every later drag
            // delta and completion does nothing except refresh the visual state.
            ISupportsResize parent = this.GetParent();
            if (parent != null)
            {
                this.resizeData = new ResizeData(parent, this, this.previewControl);
            }
        }

        /// <summary>
        /// Needs no active drag, keyboard focus within the control and an enabled state. Example: a
        /// horizontal right-to-left resizer pressed with Right gives 10 × -1 = -10; with an allowed
        /// range of (-5, 40) that is clamped to -5 before Resize. It returns true even when
        /// clamping reduces the change to zero.
        /// </summary>
        internal virtual bool OnKeyboardMoveSplitter(double change)
        {
            if (this.resizeData == null && FocusManagerHelper.IsKeyboardFocusWithin(this) && this.IsEnabled)
            {
                if (this.Orientation == Orientation.Horizontal && this.ShouldReverseResizerDirection())
                {
                    change *= -1;                
                }

                ISupportsResize parent = this.GetParent();
                if (parent != null)
                {
                    Tuple<double, double> allowedChange = parent.GetAllowedChange(this);
                    parent.Resize(this, Clamp(allowedChange, change));
                    return true;
                }
            }

            return false;
        }

        internal virtual ISupportsResize GetParent()
        {
            // The parent is looked up again on every drag start and key press, as the first
            // ISupportsResize that GetParents yields. Nothing is cached between uses.
            return this.GetParents().OfType<ISupportsResize>().FirstOrDefault();
        }

        internal virtual void OnDragStarted()
        {
            if (this.IsEnabled)
            {
                // Focusing the control lets OnKeyDown receive Escape during the drag, and it lets
                // ChangeVisualState show the Focused state.
                this.Focus();

                this.InitializeData();
            }
        }     

        internal virtual void OnDragDelta(Point offset)
        {
            if (this.resizeData != null)
            {
                // The offset is the total distance since the press, not the step since the last
                // move. ResizeData turns it into the incremental amount the parent needs.
                this.resizeData.ResizeControl(this.GetOffset(offset));
            }
        }

        internal virtual void OnDragComplete(Point offset, bool isCanceled)
        {
            if (this.resizeData != null)
            { 
                // A normal completion applies the final offset before finishing. A cancel skips
                // it, so FinishResize works from the last delta only.
                if (!isCanceled)
                { 
                    this.resizeData.ResizeControl(this.GetOffset(offset));
                }

                this.resizeData.FinishResize(isCanceled);
                // Clearing the drag data re-enables keyboard resizing and stops further deltas
                // from having any effect.
                this.resizeData = null;
            }

            // Runs even when no drag data existed, so the visual state is refreshed after any drag
            // ends or is cancelled.
            this.ChangeVisualState(true);
        }

        private double GetOffset(Point offset)
        {
            if (this.Orientation == Orientation.Horizontal)
            {
                return offset.X;
            }
            else
            {
                return offset.Y;
            }
        }

        /// <summary>
        /// Holds the state of a single drag: the parent and its allowed range, the preview mode
        /// chosen at the start, and the running change. It is created in InitializeData and dropped
        /// in OnDragComplete.
        /// </summary>
        private class ResizeData
        {
            /// <summary>
            /// The (minimum, maximum) change read from the parent once, at drag start. Every offset
            /// is clamped to it, even if the parent's limits change during the drag.
            /// </summary>
            private Tuple<double, double> allowedChange = new Tuple<double, double>(0, 0);
            private bool showsPreview;

            /// <summary>
            /// In live mode this is the total the parent reports as applied; in preview mode it is
            /// the clamped offset shown by the preview. FinishResize uses it to revert or commit.
            /// </summary>
            private double currentChange;

            private ISupportsResize parent;
            private ResizeControl target;
            private FrameworkElement previewControl;
            private TranslateTransform previewControlTransform;
            /// <summary>
            /// Set only when a preview is shown. It holds either the parent's local ZIndex or
            /// DependencyProperty.UnsetValue. It stays null otherwise, and then FinishResize leaves
            /// ZIndex alone.
            /// </summary>
            private object parentOriginalZIndex;

            public ResizeData(ISupportsResize parent, ResizeControl splitter, FrameworkElement previewControl)
            {
                this.parent = parent;
                this.target = splitter;
                this.previewControl = previewControl;

                this.allowedChange = this.parent.GetAllowedChange(this.target);

                // Read once, so changing ShowsPreview during a drag does not affect the drag
                // already running.
                this.showsPreview = this.target.ShowsPreview;
                this.InitializePreviewControl();
            }

            public void ResizeControl(double newChange)
            {
                // In live mode only the difference from the change applied so far is sent, and the
                // parent's return value decides the new total. Example: range (-50, 100), current
                // 20, offset 130: the offset clamps to 100, Resize receives 80, and if it returns
                // 60 the total becomes 80.
                newChange = Clamp(this.allowedChange, newChange);

                if (!this.showsPreview)
                {
                    double oldChange = this.parent.Resize(this.target, newChange - this.currentChange);
                    newChange = this.currentChange + oldChange;
                }
                else if (this.previewControlTransform != null)
                {
                    if (this.target.Orientation == Orientation.Horizontal)
                    {
                        this.previewControlTransform.X = newChange;
                    }
                    else
                    {
                        this.previewControlTransform.Y = newChange;
                    }
                }

                this.currentChange = newChange;
            }

            /// <summary>
            /// Live cancel undoes the accumulated change. Preview commit applies the whole change
            /// in one call. Live commit and preview cancel need no further Resize, because the
            /// parent already matches the result.
            /// </summary>
            public void FinishResize(bool isCanceled)
            {
                if (!this.showsPreview && isCanceled != false)
                {
                    this.parent.Resize(this.target, -this.currentChange);
                }
                else if (this.showsPreview && !isCanceled)
                {
                    this.parent.Resize(this.target, this.currentChange);
                }

                if (this.previewControl != null)
                {
                    this.previewControl.Visibility = Visibility.Collapsed;
                }

                DependencyObject dependencyObject = this.parent as DependencyObject;
                if (dependencyObject != null)
                {
                    // UnsetValue means the parent had no local ZIndex, so the value is cleared
                    // instead of being written back. Any inherited or styled value then applies
                    // again.
                    if (this.parentOriginalZIndex == DependencyProperty.UnsetValue)
                    {
                        dependencyObject.ClearValue(Panel.ZIndexProperty);
                    }
                    else if (this.parentOriginalZIndex is int)
                    {
                        dependencyObject.SetValue(Panel.ZIndexProperty, this.parentOriginalZIndex);
                    }
                }

                this.previewControlTransform = null;
                this.previewControl = null;
            }

            /// <summary>
            /// Reuses an existing TranslateTransform. Any other kind of RenderTransform on the
            /// element is replaced.
            /// </summary>
            private static TranslateTransform EnsureTranslateTransform(UIElement target)
            {
                TranslateTransform translateTransform = target.RenderTransform as TranslateTransform;
                if (translateTransform == null)
                {
                    translateTransform = new TranslateTransform();
                    target.RenderTransform = translateTransform;
                }

                return translateTransform;
            }

            private void InitializePreviewControl()
            {
                // Also resets the offset to zero, so each drag starts from the resizer's own
                // position. The parent's ZIndex is saved, then raised to 10000 for the duration of
                // the drag.
                if (this.previewControl != null && this.showsPreview)
                {
                    this.previewControl.Visibility = Visibility.Visible;

                    this.previewControlTransform = EnsureTranslateTransform(this.previewControl);
                    this.previewControlTransform.X = 0;
                    this.previewControlTransform.Y = 0;

                    DependencyObject dependencyObject = this.parent as DependencyObject;
                    if (dependencyObject != null)
                    {
                        this.parentOriginalZIndex = dependencyObject.ReadLocalValue(Panel.ZIndexProperty);
                        dependencyObject.SetValue(Panel.ZIndexProperty, 10000);
                    }
                }                
            }
        }

        /// <summary>
        /// Turns press, move, release and capture loss into drag calls on the resizer. Touch
        /// reaches it through TouchableResizeControl, which calls the internal Handle methods
        /// directly.
        /// </summary>
        private class DragValidator
        {
            /// <summary>
            /// True only between a press that may start dragging and the matching release or
            /// capture loss.
            /// </summary>
            private bool isDragging;
            private Point start;
            private ResizeControl target;

            private DragValidator(ResizeControl target)
            {
                this.target = target;
                this.target.MouseLeftButtonDown += this.OnTargetMouseLeftButtonDown;
                this.target.MouseLeftButtonUp += this.OnTargetMouseLeftButtonUp;
                this.target.LostMouseCapture += this.OnTargetLostMouseCapture;
                this.target.MouseMove += this.OnTargetMouseMove;
            }

            public static DragValidator Attach(ResizeControl resizer)
            {
                return new DragValidator(resizer);
            }

            private void OnTargetMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
            {
                // Dragging begins only if the mouse could be captured. Positions are taken
                // relative to the root (null), so offsets stay valid while the control moves.
                this.HandleTargetMouseLeftButtonDown(e.GetPosition(null), this.target.CaptureMouse());
            }

            internal void HandleTargetMouseLeftButtonDown(Point position, bool canStartDragging)
            {
                this.start = position;
                this.isDragging = canStartDragging;
                if (this.isDragging)
                {
                    this.target.OnDragStarted();
                }
            }

            private void OnTargetMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
            {
                this.HandleTargetMouseLeftButtonUp(e.GetPosition(null));
            }

            /// <summary>
            /// Losing capture to anything other than this validator's own release cancels the drag.
            /// </summary>
            private void OnTargetLostMouseCapture(object sender, MouseEventArgs e)
            {
                if (this.isDragging)
                {
                    this.isDragging = false;
                    this.target.OnDragComplete(new Point(), true);
                }
            }

            internal void HandleTargetMouseLeftButtonUp(Point position)
            {
                if (this.isDragging)
                {
                    // The flag is cleared before ReleaseMouseCapture. The LostMouseCapture raised
                    // by that release then sees false, so it does not cancel a drag that has just
                    // completed.
                    this.isDragging = false;                    

                    this.target.OnDragComplete(this.GetOffset(position), false);
                    this.target.ReleaseMouseCapture();
                }
            }

            private Point GetOffset(Point position)
            {
                // Floored distance from the press point. For example, start X 100 and current X
                // 87.6 give Floor(-12.4) = -13, which becomes +13 when the direction is reversed
                // for right-to-left. Y is never reversed.
                double x = Math.Floor(position.X - this.start.X);
                double y = Math.Floor(position.Y - this.start.Y);

                bool shouldReverse = this.target.ShouldReverseResizerDirection();
                x = shouldReverse ? -x : x;
                return new Point(x, y);
            }

            internal void HandleTargetMouseMove(Point position)
            {
                // This method does not check isDragging. The mouse path checks it in
                // OnTargetMouseMove, and OnDragDelta ignores moves when no drag data exists.
                this.target.OnDragDelta(this.GetOffset(position));
            }

            private void OnTargetMouseMove(object sender, MouseEventArgs e)
            {
                if (this.isDragging)
                {
                    this.HandleTargetMouseMove(e.GetPosition(null));
                }
            }
        }

        /// <summary>
        /// Registered with TouchManager in the constructor. It maps touch tap down, move and up
        /// onto the same DragValidator logic used for the mouse, and it declares that the element
        /// does not scroll, scale or use tap-and-hold.
        /// </summary>
        private class TouchableResizeControl : TouchableElementBase
        {
            private WeakReference validatorReference;

            public TouchableResizeControl(WeakReference owner, DragValidator validator)
                : base(owner)
            {
                // Both the owner and the validator are held through weak references, so this
                // registration alone does not keep either one alive.
                this.validatorReference = new WeakReference(validator);  
            }

            public DragValidator DragValidator
            {
                get 
                {
                    // Returns null once the validator has been collected.
                    if (!this.validatorReference.IsAlive)
                    {
                        return null;
                    }
                    return this.validatorReference.Target as DragValidator; 
                }
            }

            public override bool HandleTap
            {
                get
                {
                    return true;
                }
            }

            public override bool HandleTapAndHold
            {
                get
                {
                    return false;
                }
            }

            public override bool CanHorizontallyScroll
            {
                get
                {
                    return false;
                }
            }

            public override bool CanVerticallyScroll
            {
                get
                {
                    return false;
                }
            }

            public override bool CanScale
            {
                get
                {
                    return false;
                }
            }

            public override void TapDown(Point position, int taps)
            {
                // Touch always passes true for canStartDragging, because touch involves no mouse
                // capture.
                this.DragValidator.HandleTargetMouseLeftButtonDown(position, true);
            }

            public override void TapUp(Point position)
            {
                this.DragValidator.HandleTargetMouseLeftButtonUp(position);
            }

            public override void TapMove(Point position)
            {
                this.DragValidator.HandleTargetMouseMove(position);
            }
        }
    }
}
