/*
 * Pans and zooms a diagram element through two parallel transform trees: a live group assigned to
 * the target's RenderTransform, which storyboards animate, and a finished-state group that takes
 * the end values of each request at once. Pan and Zoom coerce their input, then the internal
 * methods compute a delta against the live transforms and add it to the finished state. They then
 * either animate the live transform by that delta or write it directly. While an animation of one
 * kind runs, a new request of that kind is only recorded; the completion handler copies the
 * finished values into the live transforms and then replays the recorded request. Coordinate
 * conversions and event arguments use the finished state, so they reflect where a transformation
 * will end, and ApplyTransform must be called before any request has an effect.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Telerik.Windows.Diagrams.Core;

namespace Telerik.Windows.Controls.Diagrams
{
    /// <summary>
    /// Provides functionality to handle panning and zooming operations on <see cref="FrameworkElement"/>.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "The complexity needed cannot be reduced.")]
    internal class DiagramTransformationService
    {
        /// <summary>
        /// Live tree: an inner group holding the scale at child 0 and the scale offset at child 3,
        /// then skew, rotate and translation at children 1 to 3. The storyboard property paths
        /// index into this exact layout, so reordering these children breaks the animations.
        /// </summary>
        private readonly TransformGroup transform;
        /// <summary>
        /// Same layout as transform, but holding the end values of every requested transformation;
        /// conversions and event arguments read this one.
        /// </summary>
        private readonly TransformGroup transformFinishedState;
        private readonly ScaleTransform scalingLevel;
        private readonly TranslateTransform scalingOffset;
        private readonly TranslateTransform translation;
        private readonly ScaleTransform finishedScalingLevel;
        private readonly TranslateTransform finishedScalingOffset;
        private readonly TranslateTransform finishedTranslation;

        private FrameworkElement target;

        /// <summary>
        /// Count of running storyboards; pan and zoom each add one while animating and cannot start
        /// a second of their kind, so it stays between 0 and 2.
        /// </summary>
        private int numberOfSimultaneousTransformations;

        /// <summary>
        /// Last requested pan position, already coerced; it is kept when the pan is deferred or
        /// there is no target, and PanAnimationCompleted replays it.
        /// </summary>
        private double newPanX;
        private double newPanY;
        /// <summary>
        /// Set when a pan arrives during a pan animation; only the latest request survives because
        /// newPanX and newPanY are overwritten each time.
        /// </summary>
        private bool isPanPending;
        private bool isPanAnimationEnabled = true;
        private Storyboard currentPanAnimation;

        /// <summary>
        /// Last requested zoom centre, level and type; newZoom is reported by TargetZoom even
        /// before it has been applied.
        /// </summary>
        private Point newZoomCenter;
        private double newZoom;
        private ZoomType zoomType;
        /// <summary>
        /// Zoom counterpart of isPanPending, replayed by ZoomAnimationCompleted.
        /// </summary>
        private bool isZoomPending;
        private bool isZoomAnimationEnabled = true;
        private Storyboard currentZoomAnimation;

        /// <summary>
        /// Initializes a new instance of the <see cref="DiagramTransformationService"/> class.
        /// </summary>
        /// <param name="initialZoom">The initial zoom to be applied.</param>
        /// <param name="animationDuration">The duration of the (sync) transformation animation.</param>
        internal DiagramTransformationService(double initialZoom, double animationDuration)
        {
            this.AnimationDuration = animationDuration;

            // Only newZoom is set here, so TargetZoom returns a valid value before any Zoom call;
            // the scale transforms are not set to this zoom by the constructor.
            this.newZoom = CoerceZoom(initialZoom);

            TransformGroup tempTransformGroup = new TransformGroup();
            // The casts below expect this group to hold a ScaleTransform at index 0 and a
            // TranslateTransform at index 3.
            tempTransformGroup.EnsureTransforms();
            this.transform = new TransformGroup();
            this.transform.Children.Add(tempTransformGroup);
            this.transform.Children.Add(new SkewTransform());
            this.transform.Children.Add(new RotateTransform());
            this.transform.Children.Add(new TranslateTransform());

            // Cached references into the live tree, so reads and direct writes skip the index
            // lookups that the storyboard paths use.
            this.scalingLevel = ((this.transform.Children[0] as TransformGroup).Children[0] as ScaleTransform);
            this.scalingOffset = ((this.transform.Children[0] as TransformGroup).Children[3] as TranslateTransform);
            this.translation = (this.transform.Children[3] as TranslateTransform);

            var temporaryTransformGroup = new TransformGroup();
            temporaryTransformGroup.EnsureTransforms();
            this.transformFinishedState = new TransformGroup();
            this.transformFinishedState.Children.Add(temporaryTransformGroup);
            this.transformFinishedState.Children.Add(new SkewTransform());
            this.transformFinishedState.Children.Add(new RotateTransform());
            this.transformFinishedState.Children.Add(new TranslateTransform());

            this.finishedScalingLevel = ((this.transformFinishedState.Children[0] as TransformGroup).Children[0] as ScaleTransform);
            this.finishedScalingOffset = ((this.transformFinishedState.Children[0] as TransformGroup).Children[3] as TranslateTransform);
            this.finishedTranslation = (this.transformFinishedState.Children[3] as TranslateTransform);
        }

        /// <summary>
        /// Both events are raised for every pan or zoom that reaches a target, including requests
        /// that change nothing.
        /// </summary>
        public event EventHandler<DiagramTransformationEventArgs> DiagramTransformationStarted;

        public event EventHandler<DiagramTransformationEventArgs> DiagramTransformationCompleted;

        internal double TargetZoom
        {
            get
            {
                return this.newZoom;
            }
        }
        
        /// <summary>
        /// True only between creating a zoom storyboard and running its completion handler.
        /// </summary>
        internal bool IsZoomTransformationRunning
        {
            get
            {
                return !(this.currentZoomAnimation == null);
            }
        }

        internal bool IsTransformationRunning
        {
            get
            {
                return this.numberOfSimultaneousTransformations > 0;
            }
        }

        internal double AnimationDuration { get; set; }
        /// <summary>
        /// These read the live transforms, not the finished state, so during an animation they can
        /// differ from what the conversions use.
        /// </summary>
        internal double TranslationX { get { return this.translation.X; } }
        internal double TranslationY { get { return this.translation.Y; } }
        internal double ScaleX { get { return this.scalingLevel.ScaleX; } }
        internal double ScaleY { get { return this.scalingLevel.ScaleY; } }
        internal double ScaleOffsetX { get { return this.scalingOffset.X; } }
        internal double ScaleOffsetY { get { return this.scalingOffset.Y; } }

        /// <summary>
        /// Non-finite positions become 0 so they never reach a transform.
        /// </summary>
        internal static double CoercePosition(double baseValue)
        {
            double coercedValue = Utils.IsNanOrInfinity(baseValue) ? 0.0 : baseValue;
            return coercedValue;
        }

        /// <summary>
        /// Clamps to the DiagramConstants range; NaN fails both comparisons and is caught by the
        /// last check, which maps it, and any non-positive value, to 1.
        /// </summary>
        internal static double CoerceZoom(double baseValue)
        {
            double coercedValue = baseValue;
            if (coercedValue < DiagramConstants.MinimumZoom)
            {
                coercedValue = DiagramConstants.MinimumZoom;
            }

            if (coercedValue > DiagramConstants.MaximumZoom)
            {
                coercedValue = DiagramConstants.MaximumZoom;
            }

            if (Utils.IsNanOrInfinity(coercedValue) || coercedValue <= 0)
            {
                coercedValue = 1;
            }

            return coercedValue;
        }

        /// <summary>
        /// Falls back to the origin when the point fails the Utils check.
        /// </summary>
        internal static Point CoerceZoomCenter(Point baseValue)
        {
            Point coercedValue = baseValue;
            if (Utils.IsNanOrInfinity(coercedValue))
            {
                coercedValue = new Point(0,0);
            }

            return coercedValue;
        }

        /// <summary>
        /// Returns the translation that, with the scale applied about the origin, carries
        /// sourcePoint onto targetPoint; this simplifies to target - source * zoom. Example: source
        /// (50,50), target (200,100), zoom 0.5 gives (75,25) - (-100,-50) = (175,75), and 50 * 0.5
        /// + 175 = 200. Non-finite input or a zoom of 0 or less yields zero translation at zoom 1.
        /// </summary>
        internal static DiagramTransformationInfo CalculateFit(Point sourcePoint, Point targetPoint, double zoom)
        {
            if (Utils.IsNanOrInfinity(sourcePoint.X) || 
                Utils.IsNanOrInfinity(sourcePoint.Y) || 
                Utils.IsNanOrInfinity(targetPoint.X) || 
                Utils.IsNanOrInfinity(targetPoint.Y) || 
                Utils.IsNanOrInfinity(zoom) || 
                zoom <= 0)
            {
                return new DiagramTransformationInfo(new Point(0,0), 1d, new Point(0,0));
            }

            Point sourceTranslationVector = new Point((targetPoint.X - sourcePoint.X) * zoom, (targetPoint.Y - sourcePoint.Y) * zoom);
            Point zoomOffset = new Point(
                targetPoint.X * (zoom - 1),
                targetPoint.Y * (zoom - 1));
            Point newTranslateVector = sourceTranslationVector.Substract(zoomOffset);
            // Rounded to whole units, like the zoom offsets in ZoomInternal.
            newTranslateVector = new Point(Math.Round(newTranslateVector.X),
                Math.Round(newTranslateVector.Y));

            return new DiagramTransformationInfo(newTranslateVector, zoom, new Point(0,0));
        }

        /// <summary>
        /// Fits sourceBounds into targetBounds less the margin: it zooms out when needed but never
        /// in, then centres the source in the remaining area.
        /// </summary>
        internal static DiagramTransformationInfo CalculateFit(Rect sourceBounds, Rect targetBounds, Thickness targetBoundsMargin)
        {
            double zoom = 1.0;

            double localTargetBoundsWidth = targetBounds.Width - targetBoundsMargin.Left - targetBoundsMargin.Right;
            double localTargetBoundsHeight = targetBounds.Height - targetBoundsMargin.Top - targetBoundsMargin.Bottom;

            // Empty rectangles, or a margin that leaves no positive width or height, give the
            // identity fit.
            if (targetBounds.IsEmpty || sourceBounds.IsEmpty || localTargetBoundsWidth <= 0 || localTargetBoundsHeight <= 0)
            {
                return new DiagramTransformationInfo(new Point(0, 0), zoom, new Point(0, 0));
            }

            Rect localTargetBounds = targetBounds;
            localTargetBounds.Width = localTargetBoundsWidth;
            localTargetBounds.Height = localTargetBoundsHeight;
            localTargetBounds.X = targetBounds.X + targetBoundsMargin.Left;
            localTargetBounds.Y = targetBounds.Y + targetBoundsMargin.Top;

            // Example: an 800x600 target with 10 on every side leaves 780x580; a 1560x290 source
            // gives zoomX 0.5 and zoomY 2, so zoom is 0.5. A source that already fits keeps zoom
            // 1.
            if (localTargetBounds.Width < sourceBounds.Width || localTargetBounds.Height < sourceBounds.Height)
            {
                // need zooming
                double zoomX = localTargetBounds.Width / sourceBounds.Width;
                double zoomY = localTargetBounds.Height / sourceBounds.Height;
                zoom = Math.Min(zoomX, zoomY);
            }

            Point sourcePoint = sourceBounds.Center();
            Point targetPoint = localTargetBounds.Center();
            return CalculateFit(sourcePoint, targetPoint, zoom);
        }

        /// <summary>
        /// Null is ignored. PanInternal and ZoomInternal return early without a target, and the
        /// storyboards address the target's RenderTransform, so this must run first.
        /// </summary>
        internal void ApplyTransform(FrameworkElement targetElement)
        {
            if (targetElement != null)
            {
                this.target = targetElement;
                this.target.RenderTransform = this.transform;
            }
        }

        /// <summary>
        /// Conversions use the finished state, so during an animation they map through where the
        /// view will end rather than where it is currently drawn.
        /// </summary>
        internal Point TransformToOriginal(Point point)
        {
            Point inversed = this.transformFinishedState.Inverse.Transform(point);
            return inversed;
        }

        internal Point TransformToCurrent(Point point)
        {
            Point current = this.transformFinishedState.Transform(point);
            return current;
        }

        /// <summary>
        /// Rect.Empty is returned unchanged instead of being transformed.
        /// </summary>
        internal Rect TransformToOriginal(Rect bounds)
        {
            if (bounds != Rect.Empty)
            {
                Rect newBounds = this.transformFinishedState.Inverse.TransformBounds(bounds);
                return newBounds;
            }
            return Rect.Empty;
        }

        internal Rect TransformToCurrent(Rect bounds)
        {
            if (bounds != Rect.Empty)
            {
                Rect newBounds = this.transformFinishedState.TransformBounds(bounds);
                return newBounds;
            }
            return Rect.Empty;
        }

        /// <summary>
        /// Non-finite coordinates become 0. The values are an absolute translation that PanInternal
        /// turns into a delta.
        /// </summary>
        internal void Pan(double newX, double newY, bool useAnimation = false)
        {
            this.newPanX = CoercePosition(newX);
            this.newPanY = CoercePosition(newY);
            this.isPanAnimationEnabled = useAnimation;
            this.PanInternal();
        }

        /// <summary>
        /// The zoom is clamped and a non-finite centre falls back to the origin before ZoomInternal
        /// uses them.
        /// </summary>
        internal void Zoom(double newZoom, Point newZoomCenter, ZoomType zoomType, bool useAnimation)
        {
            this.newZoom = CoerceZoom(newZoom);
            this.newZoomCenter = CoerceZoomCenter(newZoomCenter);
            this.zoomType = zoomType;
            this.isZoomAnimationEnabled = useAnimation;
            this.ZoomInternal();
        }

        private void PanInternal()
        {
            if (this.target == null)
            {
                return;
            }

            // Only one pan storyboard runs at a time; later requests wait on the pending flag.
            if (this.currentPanAnimation == null)
            {
                // Deltas are taken against the live translation, which equals the finished one
                // whenever no pan is animating.
                double deltaPanX = this.newPanX - this.translation.X;
                double deltaPanY = this.newPanY - this.translation.Y;

                if (Utils.IsNotEqual(deltaPanX, 0.0) || Utils.IsNotEqual(deltaPanY, 0.0))
                {
                    // The finished state moves at once so conversions and event arguments see the
                    // end position before the animation plays.
                    this.finishedTranslation.X = this.finishedTranslation.X + deltaPanX;
                    this.finishedTranslation.Y = this.finishedTranslation.Y + deltaPanY;

                    if (this.isPanAnimationEnabled)
                    {
                        this.currentPanAnimation = CreatePanAnimation(deltaPanX, deltaPanY, this.AnimationDuration);
                        this.OnDiagramTransformationStarted(true, DiagramTransformationType.Pan);

                        // Paired with the decrement in PanAnimationCompleted.
                        this.numberOfSimultaneousTransformations++;
                        this.currentPanAnimation.Begin();
                    }
                    else
                    {
                        this.OnDiagramTransformationStarted(false, DiagramTransformationType.Pan);
                        // Without animation the live transform is written directly, so live and
                        // finished values stay equal.
                        this.translation.X = this.translation.X + deltaPanX;
                        this.translation.Y = this.translation.Y + deltaPanY;
                        this.OnDiagramTransformationCompleted(false, DiagramTransformationType.Pan);
                    }
                }
                else
                {
                    // A request that changes nothing still raises both events, reported with the
                    // requested animation flag.
                    this.OnDiagramTransformationStarted(this.isPanAnimationEnabled, DiagramTransformationType.Pan);
                    this.OnDiagramTransformationCompleted(this.isPanAnimationEnabled, DiagramTransformationType.Pan);
                }
            }
            else
            {
                // The coerced position is already stored; the completion handler replays it.
                this.isPanPending = true;
            }
        }

        /// <summary>
        /// FillBehavior.Stop drops the animated value when the storyboard ends, so the live
        /// translation is set from the finished state to hold the end position. Only after that is
        /// a pending pan started.
        /// </summary>
        private void PanAnimationCompleted(object sender, EventArgs e)
        {
            this.numberOfSimultaneousTransformations--;

            // Detaching the handler and clearing the field let PanInternal start a new storyboard.
            this.currentPanAnimation.Completed -= this.PanAnimationCompleted;
            this.currentPanAnimation.Stop();
            this.currentPanAnimation = null;

            this.translation.X = this.finishedTranslation.X;
            this.translation.Y = this.finishedTranslation.Y;

            this.OnDiagramTransformationCompleted(true, DiagramTransformationType.Pan);

            if (this.isPanPending)
            {
                this.isPanPending = false;
                this.PanInternal();
            }
        }

        private void ZoomInternal()
        {
            if (this.target == null)
            {
                return;
            }

            if (this.currentZoomAnimation == null)
            {
                // The delta is measured on ScaleX only, and both axes receive the same delta
                // below.
                double deltaZoom = this.newZoom - this.scalingLevel.ScaleX;
                double deltaOffsetX = 0;
                double deltaOffsetY = 0;
                double localZoomDuration = this.AnimationDuration;

                // Absolute: the offset target is c - c * zoom, which keeps centre c fixed; centre
                // (100,50), zoom 2 and offset 0 give deltas -100 and -50. Relative: the offset
                // moves by -c * deltaZoom, so going from 1 to 1.5 about x = 100 gives -50. Any
                // other zoom type leaves the offset unchanged.
                if (this.zoomType == ZoomType.Absolute)
                {
                    deltaOffsetX = -(this.newZoomCenter.X * this.newZoom - this.newZoomCenter.X) - this.scalingOffset.X;
                    deltaOffsetY = -(this.newZoomCenter.Y * this.newZoom - this.newZoomCenter.Y) - this.scalingOffset.Y;
                }
                else if (this.zoomType == ZoomType.Relative)
                {
                    deltaOffsetX = -this.newZoomCenter.X * deltaZoom;
                    deltaOffsetY = -this.newZoomCenter.Y * deltaZoom;
                }

                // Offsets are kept whole, so an offset change under half a unit rounds to 0 and,
                // with no zoom change, counts as no change.
                deltaOffsetX = Math.Round(deltaOffsetX);
                deltaOffsetY = Math.Round(deltaOffsetY);

                if (Utils.IsNotEqual(deltaZoom, 0.0) || Utils.IsNotEqual(deltaOffsetX, 0.0) || Utils.IsNotEqual(deltaOffsetY, 0.0))
                {
                    // As with pan, the finished state takes the end values immediately.
                    this.finishedScalingLevel.ScaleX = this.finishedScalingLevel.ScaleX + deltaZoom;
                    this.finishedScalingLevel.ScaleY = this.finishedScalingLevel.ScaleY + deltaZoom;
                    this.finishedScalingOffset.X = this.finishedScalingOffset.X + deltaOffsetX;
                    this.finishedScalingOffset.Y = this.finishedScalingOffset.Y + deltaOffsetY;

                    if (this.isZoomAnimationEnabled)
                    {
                        this.OnDiagramTransformationStarted(true, DiagramTransformationType.Zoom);
                        this.currentZoomAnimation = this.CreateZoomAnimation(deltaZoom, deltaOffsetX, deltaOffsetY, localZoomDuration);

                        this.numberOfSimultaneousTransformations++;
                        this.currentZoomAnimation.Begin();
                    }
                    else
                    {
                        this.OnDiagramTransformationStarted(false, DiagramTransformationType.Zoom);
                        this.scalingLevel.ScaleX = this.scalingLevel.ScaleX + deltaZoom;
                        this.scalingLevel.ScaleY = this.scalingLevel.ScaleY + deltaZoom;
                        this.scalingOffset.X = this.scalingOffset.X + deltaOffsetX;
                        this.scalingOffset.Y = this.scalingOffset.Y + deltaOffsetY;
                        this.OnDiagramTransformationCompleted(false, DiagramTransformationType.Zoom);
                    }
                }
                else
                {
                    this.OnDiagramTransformationStarted(this.isZoomAnimationEnabled, DiagramTransformationType.Zoom);
                    this.OnDiagramTransformationCompleted(this.isZoomAnimationEnabled, DiagramTransformationType.Zoom);
                }
            }
            else
            {
                // The coerced zoom, centre, type and animation flag are already stored for the
                // replay.
                this.isZoomPending = true;
            }
        }

        /// <summary>
        /// Mirrors PanAnimationCompleted for the scale and scale offset.
        /// </summary>
        private void ZoomAnimationCompleted(object sender, EventArgs e)
        {
            this.numberOfSimultaneousTransformations--;

            this.currentZoomAnimation.Completed -= this.ZoomAnimationCompleted;
            this.currentZoomAnimation.Stop();
            this.currentZoomAnimation = null;

            this.scalingLevel.ScaleX = this.finishedScalingLevel.ScaleX;
            this.scalingLevel.ScaleY = this.finishedScalingLevel.ScaleY;
            this.scalingOffset.X = this.finishedScalingOffset.X;
            this.scalingOffset.Y = this.finishedScalingOffset.Y;

            this.OnDiagramTransformationCompleted(true, DiagramTransformationType.Zoom);

            if (this.isZoomPending)
            {
                this.isZoomPending = false;
                this.ZoomInternal();
            }
        }

        /// <summary>
        /// Both events pass the finished-state transform itself, and isAsync tells whether a
        /// storyboard is involved.
        /// </summary>
        private void OnDiagramTransformationStarted(bool isAsync, DiagramTransformationType transformationType)
        {
            if (this.DiagramTransformationStarted != null)
            {
                this.DiagramTransformationStarted(this, new DiagramTransformationEventArgs(this.transformFinishedState, isAsync, transformationType));
            }
        }

        private void OnDiagramTransformationCompleted(bool isAsync, DiagramTransformationType transformationType)
        {
            if (this.DiagramTransformationCompleted != null)
            {
                this.DiagramTransformationCompleted(this, new DiagramTransformationEventArgs(this.transformFinishedState, isAsync, transformationType));
            }
        }

        /// <summary>
        /// Builds By animations relative to the current live translation; with FillBehavior.Stop
        /// the completion handler must write the final value. The path targets child 3 of the
        /// target's RenderTransform, which is the outer translation only while ApplyTransform's
        /// group is assigned.
        /// </summary>
        private Storyboard CreatePanAnimation(double deltaX, double deltaY, double duration)
        {
            var animationDoubleEaseMode = FillBehavior.Stop;

            DoubleAnimation translateTransformTranslationXAnimation = new DoubleAnimation()
            {
                By = deltaX,
                FillBehavior = animationDoubleEaseMode,
                Duration = TimeSpan.FromSeconds(duration),
            };

            DoubleAnimation translateTransformTranslationYAnimation = new DoubleAnimation()
            {
                By = deltaY,
                FillBehavior = animationDoubleEaseMode,
                Duration = TimeSpan.FromSeconds(duration),
            };

            Storyboard panAnimationStoryboard = new Storyboard();
            panAnimationStoryboard.Completed += this.PanAnimationCompleted;
            panAnimationStoryboard.Children.Add(translateTransformTranslationXAnimation);
            panAnimationStoryboard.Children.Add(translateTransformTranslationYAnimation);

            Storyboard.SetTarget(translateTransformTranslationXAnimation, this.target);
            Storyboard.SetTargetProperty(translateTransformTranslationXAnimation, new PropertyPath("RenderTransform.Children[3].(TranslateTransform.X)"));

            Storyboard.SetTarget(translateTransformTranslationYAnimation, this.target);
            Storyboard.SetTargetProperty(translateTransformTranslationYAnimation, new PropertyPath("RenderTransform.Children[3].(TranslateTransform.Y)"));

            return panAnimationStoryboard;
        }

        /// <summary>
        /// Animates scale and scale offset together over one duration; the paths point into the
        /// inner group at child 0, matching scalingLevel and scalingOffset.
        /// </summary>
        private Storyboard CreateZoomAnimation(double deltaZoom, double deltaX, double deltaY, double duration)
        {
            var animationDoubleEaseMode = FillBehavior.Stop;

            DoubleAnimation scaleTransformScaleXAnimation = new DoubleAnimation()
            {
                By = deltaZoom,
                FillBehavior = animationDoubleEaseMode,
                Duration = TimeSpan.FromSeconds(duration),
            };

            DoubleAnimation scaleTransformScaleYAnimation = new DoubleAnimation()
            {
                By = deltaZoom,
                FillBehavior = animationDoubleEaseMode,
                Duration = TimeSpan.FromSeconds(duration),
            };

            DoubleAnimation translateTransformTranslationXAnimation = new DoubleAnimation()
            {
                By = deltaX,
                FillBehavior = animationDoubleEaseMode,
                Duration = TimeSpan.FromSeconds(duration),
            };

            DoubleAnimation translateTransformTranslationYAnimation = new DoubleAnimation()
            {
                By = deltaY,
                FillBehavior = animationDoubleEaseMode,
                Duration = TimeSpan.FromSeconds(duration),
            };

            Storyboard zoomAnimationStoryboard = new Storyboard();
            zoomAnimationStoryboard.Completed += this.ZoomAnimationCompleted;
            zoomAnimationStoryboard.Children.Add(scaleTransformScaleXAnimation);
            zoomAnimationStoryboard.Children.Add(scaleTransformScaleYAnimation);
            zoomAnimationStoryboard.Children.Add(translateTransformTranslationXAnimation);
            zoomAnimationStoryboard.Children.Add(translateTransformTranslationYAnimation);

            Storyboard.SetTarget(scaleTransformScaleXAnimation, this.target);
            Storyboard.SetTargetProperty(scaleTransformScaleXAnimation, new PropertyPath("RenderTransform.Children[0].Children[0].(ScaleTransform.ScaleX)"));

            Storyboard.SetTarget(scaleTransformScaleYAnimation, this.target);
            Storyboard.SetTargetProperty(scaleTransformScaleYAnimation, new PropertyPath("RenderTransform.Children[0].Children[0].(ScaleTransform.ScaleY)"));

            Storyboard.SetTarget(translateTransformTranslationXAnimation, this.target);
            Storyboard.SetTargetProperty(translateTransformTranslationXAnimation, new PropertyPath("RenderTransform.Children[0].Children[3].(TranslateTransform.X)"));

            Storyboard.SetTarget(translateTransformTranslationYAnimation, this.target);
            Storyboard.SetTargetProperty(translateTransformTranslationYAnimation, new PropertyPath("RenderTransform.Children[0].Children[3].(TranslateTransform.Y)"));

            return zoomAnimationStoryboard;
        }
    }
}
