/*
 * Provides a headered group whose content area is shown or hidden through Expanded and Collapsed
 * visual states, with optional animation. A change of IsExpanded first raises a preview event that
 * can cancel and revert the change. It then raises Expanded or Collapsed and hands the group to
 * its parent ExpandableHeaderedItemsContainer, which animates the group alone or together with
 * other groups. For coordinated animations, the container calls PrepareForAnimation,
 * BeginAnimation, PlayAnimation and EndAnimation in that order; BeginAnimation pins the content
 * height and EndAnimation restores automatic height. The Content and Header template parts are
 * looked up when the template is applied, and the current state is reapplied without animation on
 * template application and on load.
 */
namespace Telerik.Windows.Controls.Timeline
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using Telerik.Windows.Controls.Animation;

    /// <summary>
    /// Represents an ItemsControl that can be expanded and collapsed.
    /// </summary>
    [TemplateVisualState(Name = "Collapsed", GroupName = "ExpandStateGroup")]
    [TemplateVisualState(Name = "Normal", GroupName = "CommonStateGroup")]
    [TemplateVisualState(Name = "Expanded", GroupName = "ExpandStateGroup")]
    [DefaultEvent("Expanded")]
    public class ExpandableHeaderedItemsControl : HeaderedItemsControl
    {
        internal const string IsExpandedPropertyName = "IsExpanded";
        /// <summary>
        /// Names of the three animations the AnimationManager plays; PlayAnimation dispatches on
        /// these exact strings.
        /// </summary>
        internal const string ExpandAnimationName = "Expand";
        internal const string CollapseAnimationName = "Collapse";
        internal const string ResizeAnimationName = "Resize";

        /// <summary>
        /// Defaults to false; every change goes through OnIsExpandedChanged.
        /// </summary>
        public static readonly DependencyProperty IsExpandedProperty =
            DependencyProperty.Register(ExpandableHeaderedItemsControl.IsExpandedPropertyName, typeof(bool), typeof(ExpandableHeaderedItemsControl), new PropertyMetadata(false, OnIsExpandedChanged));

        public static readonly DependencyProperty ExpandModeProperty =
            DependencyPropertyExtensions.Register("ExpandMode", typeof(GroupExpandMode), typeof(ExpandableHeaderedItemsControl), new PropertyMetadata(GroupExpandMode.None));

        /// <summary>
        /// Raised after a change is accepted; both events bubble up the element tree.
        /// </summary>
        public static readonly RoutedEvent CollapsedEvent = EventManager.RegisterRoutedEvent("Collapsed", RoutingStrategy.Bubble, typeof(RadRoutedEventHandler), typeof(ExpandableHeaderedItemsControl));
        public static readonly RoutedEvent ExpandedEvent = EventManager.RegisterRoutedEvent("Expanded", RoutingStrategy.Bubble, typeof(RadRoutedEventHandler), typeof(ExpandableHeaderedItemsControl));
 
        /// <summary>
        /// Raised first on each change of a linked group; marking the arguments handled reverts
        /// IsExpanded.
        /// </summary>
        public static readonly RoutedEvent PreviewCollapsedEvent = EventManager.RegisterRoutedEvent("PreviewCollapsed", RoutingStrategy.Bubble, typeof(RadRoutedEventHandler), typeof(ExpandableHeaderedItemsControl));
        public static readonly RoutedEvent PreviewExpandedEvent = EventManager.RegisterRoutedEvent("PreviewExpanded", RoutingStrategy.Bubble, typeof(RadRoutedEventHandler), typeof(ExpandableHeaderedItemsControl));

        /// <summary>
        /// True only while a cancelled change is being undone, so the reverting set raises no
        /// events.
        /// </summary>
        private bool isPreviewReverting;
        /// <summary>
        /// Cache for the Container property, filled on the first successful lookup.
        /// </summary>
        private ExpandableHeaderedItemsContainer container;

        static ExpandableHeaderedItemsControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ExpandableHeaderedItemsControl), new FrameworkPropertyMetadata(typeof(ExpandableHeaderedItemsControl)));
        }

        /// <summary>
        /// Occurs when <see cref="IsExpanded"/> becomes <c>false</c>.
        /// </summary>
        public event RadRoutedEventHandler Collapsed
        {
            add
            {
                this.AddHandler(CollapsedEvent, value);
            }
            remove
            {
                this.RemoveHandler(CollapsedEvent, value);
            }
        }
        
        /// <summary>
        /// Occurs when <see cref="IsExpanded"/> becomes <c>true</c>.
        /// </summary>
        public event RadRoutedEventHandler Expanded
        {
            add
            {
                this.AddHandler(ExpandedEvent, value);
            }
            remove
            {
                this.RemoveHandler(ExpandedEvent, value);
            }
        }

        public event RadRoutedEventHandler PreviewCollapsed
        {
            add
            {
                this.AddHandler(PreviewCollapsedEvent, value);
            }
            remove
            {
                this.RemoveHandler(PreviewCollapsedEvent, value);
            }
        }

        public event RadRoutedEventHandler PreviewExpanded
        {
            add
            {
                this.AddHandler(PreviewExpandedEvent, value);
            }
            remove
            {
                this.RemoveHandler(PreviewExpandedEvent, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the child items are expanded.
        /// </summary>
        public bool IsExpanded
        {
            get
            {
                return (bool)this.GetValue(IsExpandedProperty);
            }
            set
            {
                this.SetValue(IsExpandedProperty, value);
            }
        }

        public GroupExpandMode ExpandMode
        {
            get
            {
                return (GroupExpandMode)this.GetValue(ExpandModeProperty);
            }
            set
            {
                this.SetValue(ExpandModeProperty, value);
            }
        }

        internal bool IsAnimated
        {
            get
            {
                // Requires animation to be enabled both globally and on this element.
                return AnimationManager.IsGlobalAnimationEnabled && AnimationManager.GetIsAnimationEnabled(this);
            }
        }

        /// <summary>
        /// Set when the container prepares this group as an item container and cleared when it
        /// clears it; unlinked groups ignore IsExpanded changes.
        /// </summary>
        internal bool IsLinked { get; set; }

        internal bool ShouldPlayAnimation
        {
            get
            {
                // Every condition must hold: animations enabled, control loaded, not in design
                // mode, linked to a container and not suspended.
                return this.IsAnimated && this.IsLoaded && !DesignerProperties.GetIsInDesignMode(this) && this.IsLinked && !this.IsAnimationSuspended;
            }
        }

        /// <summary>
        /// True from BeginAnimation until EndAnimation; the container uses it to tell when all
        /// animations in its panel have finished.
        /// </summary>
        internal bool IsPlayingAnimation { get; set; }

        internal FrameworkElement HeaderControl { get; set; }

        internal FrameworkElement ContentControl { get; set; }

        private ExpandableHeaderedItemsContainer Container
        {
            get
            {
                // A null result is not cached, so the lookup repeats on each access until a parent
                // container is found.
                if (this.container == null)
                {
                    this.container = this.GetParent<ExpandableHeaderedItemsContainer>();
                }

                return this.container;
            }
        }

        private bool IsAnimationSuspended { get; set; }

        public ExpandableHeaderedItemsControl()
        {
            // Applies the current state without animation once loaded, so a value set before
            // loading shows in the visual state.
            this.Loaded += (_, __) => this.ChangeExpandCollapseStates(false);
        }

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Missing template parts leave these properties null; the methods of this class that
            // touch ContentControl check for null first.
            this.ContentControl = this.GetTemplateChild("Content") as FrameworkElement;
            this.HeaderControl = this.GetTemplateChild("Header") as FrameworkElement;
            this.ChangeExpandCollapseStates(false);
        }

        internal void SuspendAnimation()
        {
            this.IsAnimationSuspended = true;
        }

        internal void ResumeAnimation()
        {
            this.IsAnimationSuspended = false;
        }

        /// <summary>
        /// Applies the target state and updates the layout, so the container can then read each
        /// group's final height.
        /// </summary>
        internal void PrepareForAnimation()
        {
            if (this.IsExpanded)
            {
                this.PrepareForExpandAnimation();
            }
            else
            {
                this.PrepareForCollapseAnimation();
            }
        }

        /// <summary>
        /// Marks the animation as running, shows the content and pins its height at startHeight, so
        /// the animation starts from that height rather than the laid-out one.
        /// </summary>
        internal void BeginAnimation(double startHeight)
        {
            this.IsPlayingAnimation = true;
            var contentControl = this.ContentControl;
            if (contentControl != null)
            {
                contentControl.Visibility = Visibility.Visible;
                contentControl.Height = startHeight;
            }
        }

        /// <summary>
        /// Names other than the three animation names do nothing; args reach only the resize
        /// animation, where the container passes the start and end heights.
        /// </summary>
        internal void PlayAnimation(Action completeCallback, string animationName, params object[] args)
        {
            switch (animationName)
            {
                case ExpandableHeaderedItemsControl.ExpandAnimationName:
                    this.PlayExpandAnimation(completeCallback);
                    break;
                case ExpandableHeaderedItemsControl.CollapseAnimationName:
                    this.PlayCollapseAnimation(completeCallback);
                    break;
                case ExpandableHeaderedItemsControl.ResizeAnimationName:
                    this.PlayResizeAnimation(completeCallback, args);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// A group that ends collapsed has its content hidden, and the content Height goes back to
        /// NaN so that layout sizes it automatically again.
        /// </summary>
        internal void EndAnimation()
        {
            this.IsPlayingAnimation = false;
            var contentControl = this.ContentControl;
            if (contentControl != null)
            {
                if (!this.IsExpanded)
                {
                    contentControl.Visibility = Visibility.Collapsed;
                }

                contentControl.Height = double.NaN;
            }
        }

        /// <summary>
        /// Used when the container does not coordinate the change; it animates only if
        /// ShouldPlayAnimation is true at this moment.
        /// </summary>
        internal void ExpandCollapse()
        {
            this.ChangeExpandCollapseStates(this.ShouldPlayAnimation);
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            StyleManager.SetDefaultStyleKey(this, typeof(ExpandableHeaderedItemsControl));
        }
        
        private static void OnIsExpandedChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var groupControl = sender as ExpandableHeaderedItemsControl;
            if (groupControl != null)
            {
                groupControl.OnIsExpandedChanged();
            }
        }

        private void OnIsExpandedChanged()
        {
            // Changes on a group that is not linked or has no parent container are ignored: no
            // events are raised and the container is not called.
            if (!this.IsLinked || this.Container == null)
            {
                return;
            }

            // Skips the second change caused by undoing a cancelled change.
            if (this.isPreviewReverting)
            {
                return;
            }

            // Example: setting IsExpanded to true raises PreviewExpanded; if a handler marks it
            // handled, IsExpanded is set back to false, and neither Expanded nor the container is
            // notified.
            RadRoutedEventArgs previewArgs = new RadRoutedEventArgs(this.IsExpanded ? PreviewExpandedEvent : PreviewCollapsedEvent, this);
            this.RaiseEvent(previewArgs);

            if (previewArgs.Handled)
            {
                this.isPreviewReverting = true;
                this.IsExpanded = !this.IsExpanded;
                this.isPreviewReverting = false;
                return;
            }

            // Expanded or Collapsed is raised before the container changes the visual state or
            // starts animations.
            RadRoutedEventArgs args = new RadRoutedEventArgs(this.IsExpanded ? ExpandedEvent : CollapsedEvent, this);
            this.RaiseEvent(args);
            this.Container.ExpandCollapseGroup(this);
        }

        private void ChangeExpandCollapseStates(bool isAnimated)
        {
            if (this.IsExpanded)
            {
                this.Expand(isAnimated);
            }
            else
            {
                this.Collapse(isAnimated);
            }
        }

        private void SetExpandedState()
        {
            VisualStateManager.GoToState(this, "Expanded", false);
        }

        private void SetCollapsedState()
        {
            VisualStateManager.GoToState(this, "Collapsed", false);
        }

        /// <summary>
        /// The content is made visible and laid out before the switch to the Expanded state, so its
        /// full height is known when heights are read afterward.
        /// </summary>
        private void PrepareForExpandAnimation()
        {
            var contentControl = this.ContentControl;
            if (contentControl != null)
            {
                contentControl.Visibility = Visibility.Visible;
                contentControl.UpdateLayout();
            }

            this.SetExpandedState();
        }

        /// <summary>
        /// Reverses the expand order: the Collapsed state is applied first, then the content is
        /// hidden and laid out.
        /// </summary>
        private void PrepareForCollapseAnimation()
        {
            this.SetCollapsedState();
            var contentControl = this.ContentControl;
            if (contentControl != null)
            {
                contentControl.Visibility = Visibility.Collapsed;
                contentControl.UpdateLayout();
            }
        }

        private void PlayExpandAnimation(Action completeCallback)
        {
            AnimationManager.Play(this, ExpandableHeaderedItemsControl.ExpandAnimationName, completeCallback);
        }

        private void PlayCollapseAnimation(Action completeCallback)
        {
            AnimationManager.Play(this, ExpandableHeaderedItemsControl.CollapseAnimationName, completeCallback);
        }

        private void PlayResizeAnimation(Action completeCallback, params object[] args)
        {
            AnimationManager.Play(this, ExpandableHeaderedItemsControl.ResizeAnimationName, completeCallback, args);
        }

        private void EndCollapseAnimation()
        {
            var contentControl = this.ContentControl;
            if (contentControl != null)
            {
                contentControl.Visibility = Visibility.Collapsed;
            }
        }

        private void Expand(bool isAnimated)
        {
            if (isAnimated)
            {
                this.PrepareForExpandAnimation();
                // This self-run expand animation has no completion callback, so nothing runs when
                // it ends.
                this.PlayExpandAnimation(null);
            }
            else
            {
                var contentControl = this.ContentControl;
                if (contentControl != null)
                {
                    contentControl.Visibility = Visibility.Visible;
                }

                this.SetExpandedState();
            }
        }

        private void Collapse(bool isAnimated)
        {
            // The Collapsed state is set first in both branches; the content is hidden either at
            // once or when the collapse animation completes.
            this.SetCollapsedState();
            if (isAnimated)
            {
                Action endAnimationCallback = () => this.EndCollapseAnimation();
                this.PlayCollapseAnimation(endAnimationCallback);
            }
            else
            {
                this.EndCollapseAnimation();
            }
        }
    }
}
