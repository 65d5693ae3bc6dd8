/*
 * Draws circular touch feedback from two template arcs whose EndAngle is animated to 360: the
 * inner arc for tap-and-move and the outer arc for tap-and-hold. ShowPopup places the control near
 * a point. When DragDropManager.IsFullTrust is true it uses a Popup positioned in screen
 * coordinates; otherwise it uses an adorner over the owner's root visual. ShowIndicator then
 * starts one delay timer per requested animation, and each timer begins its storyboard when it
 * fires. HidePopup stops the timers, removes the animations and takes the control out of its host.
 * Nothing animates until OnApplyTemplate has found both arc parts and built the storyboards.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Telerik.Windows.Controls;
using Telerik.Windows.DragDrop;
using Telerik.Windows.Shapes;

namespace Telerik.Windows.Input.Touch
{
    [TemplatePart(Name = InnerArcPart, Type = typeof(Arc))]
    [TemplatePart(Name = OuterArcPart, Type = typeof(Arc))]
    public class TouchIndicator : Control
    {
        /// <summary>
        /// Default delay in milliseconds before the tap-and-move sweep begins; ShowIndicator uses
        /// it as the default for that animation.
        /// </summary>
        internal const int PlayAnimationDelay = 200;

        internal const int InnerAnimationDuration = 200;

        internal const int OuterAnimationDuration = 300;

        private const string InnerArcPart = "PART_InnerArc";

        private const string OuterArcPart = "PART_OuterArc";

        /// <summary>
        /// Fixed arc sizes and margins in device-independent units. The inner arc with its margins
        /// spans 74 + 2 × 23 = 120 and the outer arc spans 100 + 2 × 10 = 120, so both boxes are
        /// the same size.
        /// </summary>
        private const int InnerArcSize = 74;

        private const int OuterArcSize = 100;

        private const int InnerArcMargin = 23;

        private const int OuterArcMargin = 10;

        /// <summary>
        /// Delay timers. Each starts its storyboard at most once per start, because its Tick
        /// handler stops it first.
        /// </summary>
        private readonly DispatcherTimer playTapAndMoveAnimationTimer;

        private readonly DispatcherTimer playTapAndHoldAnimationTimer;

        /// <summary>
        /// Host used when full trust is available; the control is made its child once, in the
        /// constructor.
        /// </summary>
        private readonly Popup popup;

        private Storyboard innerArcStoryboard;

        private Storyboard outerArcStoryboard;

        private Arc innerArc;

        private Arc outerArc;

        /// <summary>
        /// Guards the tick and stop paths, because the arcs and storyboards are null until
        /// OnApplyTemplate runs.
        /// </summary>
        private bool hasAppliedTemplate;

        /// <summary>
        /// Used instead of the popup without full trust. The adorner is created once and reused,
        /// while the layer is looked up again on each show.
        /// </summary>
        private AdornerLayer adornerLayer;

        private DragHelper.UIElementAdorner adorner;

        static TouchIndicator()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TouchIndicator), new FrameworkPropertyMetadata(typeof(TouchIndicator)));
        }

        public TouchIndicator()
        {
            this.popup = new Popup();
            this.Focusable = false;
            this.popup.Child = this;
            this.hasAppliedTemplate = false;

            this.playTapAndMoveAnimationTimer = new DispatcherTimer();
            this.playTapAndMoveAnimationTimer.Tick += (s, e) =>
            {
                // A tick before the template is applied returns without stopping the timer, so the
                // timer keeps ticking until the template exists or HidePopup stops it.
                if (!this.hasAppliedTemplate)
                {
                    return;
                }

                // The timer is stopped here, so the storyboard fills once instead of restarting
                // on each tick.
                this.playTapAndMoveAnimationTimer.Stop();
                this.innerArcStoryboard.Begin();
            };

            this.playTapAndHoldAnimationTimer = new DispatcherTimer();
            this.playTapAndHoldAnimationTimer.Tick += (s, e) =>
            {
                if (!this.hasAppliedTemplate)
                {
                    return;
                }

                this.playTapAndHoldAnimationTimer.Stop();
                this.outerArcStoryboard.Begin();
            };
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Sets the default style key through StyleManager after initialization, in addition to
            // the static metadata override.
            global::Telerik.Windows.Controls.StyleManager.SetDefaultStyleKey(this, typeof(TouchIndicator));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            this.innerArc = this.GetTemplateChildOfType<Arc>(InnerArcPart);
            this.outerArc = this.GetTemplateChildOfType<Arc>(OuterArcPart);

            // Metrics and storyboards are ready before the flag is raised, so a tick that passes
            // the flag check always finds built storyboards.
            this.SetMetrics();
            this.InitializeStoryboards();

            this.hasAppliedTemplate = true;
        }

        internal void ShowPopup(UIElement owner, Point position)
        {
            // Moves the point up and left by half of 74 + 2 × 23 = 120, which is 60. A touch at
            // (200, 150) gives a placement point of (140, 90).
            double offset = (InnerArcSize + InnerArcMargin * 2) / 2d;

            position.X -= offset;
            position.Y -= offset;

            if (DragDropManager.IsFullTrust)
            {
                // An Absolute popup offset is measured from the screen, so the point is converted
                // from owner coordinates first.
                position = owner.PointToScreen(position);
                this.popup.AllowsTransparency = true;
                this.popup.Placement = PlacementMode.Absolute;
                this.popup.HorizontalOffset = position.X;
                this.popup.VerticalOffset = position.Y;
                this.popup.IsOpen = true;
            }
            else
            {
                // A missing root visual throws, but a root without an adorner layer just shows
                // nothing.
                UIElement rootVisual = DragOperation.GetRootVisual(owner) as UIElement;
                if (rootVisual == null)
                {
                    throw new ArgumentException("owner should have UIElement as parent in the visual tree.");
                }

                this.adornerLayer = AdornerLayer.GetAdornerLayer(rootVisual);
                if (this.adornerLayer != null)
                {
                    if (this.adorner == null)
                    {
                        // The adorner is bound to the owner passed on the first show and reused
                        // afterwards; only its offsets change.
                        this.adorner = new DragHelper.UIElementAdorner(this, owner);
                    }

                    this.adorner.LeftOffset = position.X;
                    this.adorner.TopOffset = position.Y;

                    this.adornerLayer.Add(this.adorner);
                }
            }
        }

        internal void HidePopup()
        {
            // Stops both timers and removes both storyboards before taking down the hosts, so an
            // already applied template cannot start a pending sweep after hiding.
            this.StopTapAndMoveAnimation();
            this.StopTapAndHoldAnimation();
            this.popup.IsOpen = false;

            if (this.adornerLayer != null && this.adorner != null)
            {
                this.adornerLayer.Remove(this.adorner);
            }

            // The adorner is kept for reuse and only the layer reference is dropped; the next
            // ShowPopup looks the layer up again.
            this.adornerLayer = null;
        }

        /// <summary>
        /// Either animation can be requested alone, each after its own delay. With the defaults of
        /// 200 and 400 ms, the inner sweep begins 200 ms before the outer one.
        /// </summary>
        internal void ShowIndicator(bool shouldPlayTapAndMove, bool shouldPlayTapAndHold, int tapAndMoveDelay = PlayAnimationDelay, int tapAndHoldDelay = 400)
        {
            if (shouldPlayTapAndMove)
            {
                this.PlayTapAndMoveAnimation(tapAndMoveDelay);
            }

            if (shouldPlayTapAndHold)
            {
                this.PlayTapAndHoldAnimation(tapAndHoldDelay);
            }
        }

        private void InitializeStoryboards()
        {
            this.innerArcStoryboard = new Storyboard();
            var innerDoubleAnimationUsingKeyFrames = new DoubleAnimationUsingKeyFrames();
            // Both storyboards animate EndAngle from its current value to 360 with an exponential
            // ease-in: the inner sweep takes 200 ms and the outer 300 ms.
            Storyboard.SetTargetProperty(innerDoubleAnimationUsingKeyFrames, new PropertyPath(Arc.EndAngleProperty));
            Storyboard.SetTarget(innerDoubleAnimationUsingKeyFrames, this.innerArc);
            EasingDoubleKeyFrame innerEasingDoubleKeyFrame = new EasingDoubleKeyFrame();
            innerEasingDoubleKeyFrame.Value = 360;
            innerEasingDoubleKeyFrame.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(200));
            innerEasingDoubleKeyFrame.EasingFunction = new ExponentialEase() { EasingMode = EasingMode.EaseIn };
            innerDoubleAnimationUsingKeyFrames.KeyFrames.Add(innerEasingDoubleKeyFrame);
            this.innerArcStoryboard.Children.Add(innerDoubleAnimationUsingKeyFrames);

            this.outerArcStoryboard = new Storyboard();
            var outerDoubleAnimationUsingKeyFrames = new DoubleAnimationUsingKeyFrames();
            Storyboard.SetTargetProperty(outerDoubleAnimationUsingKeyFrames, new PropertyPath(Arc.EndAngleProperty));
            Storyboard.SetTarget(outerDoubleAnimationUsingKeyFrames, this.outerArc);
            EasingDoubleKeyFrame outerEasingDoubleKeyFrame = new EasingDoubleKeyFrame();
            outerEasingDoubleKeyFrame.Value = 360;
            outerEasingDoubleKeyFrame.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(300));
            outerEasingDoubleKeyFrame.EasingFunction = new ExponentialEase() { EasingMode = EasingMode.EaseIn };
            outerDoubleAnimationUsingKeyFrames.KeyFrames.Add(outerEasingDoubleKeyFrame);
            this.outerArcStoryboard.Children.Add(outerDoubleAnimationUsingKeyFrames);
        }

        private T GetTemplateChildOfType<T>(string name) where T : DependencyObject
        {
            // A missing part throws NotSupportedException, while a part of the wrong type fails at
            // the cast.
            var element = (T)this.GetTemplateChild(name);
            if (element == null)
            {
                throw new NotSupportedException();
            }

            return element;
        }

        private void StopTapAndMoveAnimation()
        {
            if (!this.hasAppliedTemplate)
            {
                return;
            }

            this.playTapAndMoveAnimationTimer.Stop();
            // Removing the storyboard lets EndAngle return to its non-animated value, so the next
            // show sweeps again from the start.
            this.innerArcStoryboard.Remove();
        }

        private void StopTapAndHoldAnimation()
        {
            if (!this.hasAppliedTemplate)
            {
                return;
            }

            this.playTapAndHoldAnimationTimer.Stop();
            this.outerArcStoryboard.Remove();
        }

        private void SetMetrics()
        {
            // Each arc's Diameter equals its width, which is set here regardless of what the
            // template declares.
            this.innerArc.Width = this.innerArc.Height = InnerArcSize;
            this.outerArc.Width = this.outerArc.Height = OuterArcSize;

            this.innerArc.Margin = new Thickness(InnerArcMargin);
            this.outerArc.Margin = new Thickness(OuterArcMargin);

            this.innerArc.Diameter = InnerArcSize;
            this.outerArc.Diameter = OuterArcSize;
        }

        private void PlayTapAndMoveAnimation(int delay)
        {
            // Reuses the single timer for this animation, so repeated requests do not create a
            // second pending timer.
            this.playTapAndMoveAnimationTimer.Interval = TimeSpan.FromMilliseconds(delay);
            this.playTapAndMoveAnimationTimer.Start();
        }

        private void PlayTapAndHoldAnimation(int delay)
        {
            this.playTapAndHoldAnimationTimer.Interval = TimeSpan.FromMilliseconds(delay);
            this.playTapAndHoldAnimationTimer.Start();
        }
    }
}
