using System.Windows.Controls;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Automation.Peers;
using Telerik.Windows.Automation.Peers;
using Telerik.Windows.DragDrop;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// The tile is the content container of <see cref="RadTileList"/>.
    /// </summary>
    [TemplateVisualState(GroupName = "SelectionStates", Name = "Selected")]
    [TemplateVisualState(GroupName = "SelectionStates", Name = "Unselected")]

    [TemplateVisualState(GroupName = "CommonStates", Name = "Normal")]
    [TemplateVisualState(GroupName = "CommonStates", Name = "MouseOver")]
    public class Tile : ContentControl
    {
        /// <summary>
        /// Identifies the <see cref="TileType"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TileTypeProperty =
            DependencyProperty.Register("TileType", typeof(TileType), typeof(Tile), new PropertyMetadata(TileType.Single));

        /// <summary>
        /// Filled when the automation peer is created, so it holds the id set at that moment, not
        /// later changes.
        /// </summary>
        private string cachedAutomationId;

        /// <summary>
        /// Identifies the <see cref="IsSelected"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register(
            "IsSelected", typeof(bool), typeof(Tile), new PropertyMetadata(false, OnIsSelectedChanged));

        /// <summary>
        /// Identifies the <see cref="Group"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty GroupProperty = DependencyProperty.Register(
            "Group", typeof(object), typeof(Tile), new PropertyMetadata(null));

        /// <summary>
        /// Initializes static members of the <see cref="Tile"/> class.
        /// </summary>
        static Tile()
        {
            // Points the default style lookup at Tile so derived tiles pick up the Tile template
            // unless they override it.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Tile), new FrameworkPropertyMetadata(typeof(Tile)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Tile"/> class.
        /// </summary>
        public Tile()
        {
            // Every tile is both a drag source and a drop target, which is what lets tiles be
            // reordered by dragging onto each other.
            DragDropManager.SetAllowDrag(this, true);
            this.AllowDrop = true;
        }

        /// <summary>
        /// Called before the OnInitialized event occurs.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
            StyleManager.SetDefaultStyleKey(this, typeof(Tile));
        }

        /// <summary>
        /// Gets or sets the index of the tile in the RadTileList.
        /// </summary>
        public int? DisplayIndex { get; set; }

        /// <summary>
        /// Row and Column hold the settled slot; NewRow and NewColumn hold the slot computed during
        /// a reorder, before the move is animated.
        /// </summary>
        internal int Row { get; set; }

        internal int Column { get; set; }

        /// <summary>
        /// Gets or sets the type of the tile.
        /// </summary>
        public TileType TileType
        {
            get
            {
                return (TileType)this.GetValue(TileTypeProperty);
            }
            set
            {
                this.SetValue(TileTypeProperty, value);
            }
        }

        internal int NewRow { get; set; }

        internal int NewColumn { get; set; }

        internal Point OldLocation { get; set; }

        internal string CachedAutomationId
        {
            get
            {
                return this.cachedAutomationId;
            }
            set
            {
                this.cachedAutomationId = value;
            }
        }

        /// <summary>
        /// Called when a derived class applies a new ControlTemplate.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            this.ChangeVisualState(true);
        }

        /// <summary>
        /// Returns class-specific <see cref="T:System.Windows.Automation.Peers.AutomationPeer"/> subclass to potentially be used by the automation infrastructure.
        /// </summary>
        /// <returns>The class-specific subclass of <see cref="T:System.Windows.Automation.Peers.AutomationPeer"/>.</returns>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            this.CachedAutomationId = AutomationProperties.GetAutomationId(this);
            return new TileAutomationPeer(this);
        }

        /// <summary>
        /// Called when the <see cref="E:System.Windows.UIElement.MouseEnter"/> event occurs.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            this.ChangeVisualState(true);
        }

        /// <summary>
        /// Called before the <see cref="E:System.Windows.UIElement.MouseLeave"/> event occurs.
        /// </summary>
        /// <param name="e">The data for the event.</param>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            this.ChangeVisualState(true);
        }

        /// <summary>
        /// Changes the visual state of the <see cref="Tile"/>.
        /// </summary>
        /// <param name="useTransitions">Determines whether transitions should be used.</param>
        protected virtual void ChangeVisualState(bool useTransitions)
        {
            // A disabled tile only goes to Disabled and skips the mouse and selection groups.
            if (this.IsEnabled)
            {
                if (this.IsMouseOver)
                {
                    this.GoToState(useTransitions, "MouseOver");
                }
                else
                {
                    this.GoToState(useTransitions, "Normal");
                }

                // Hover and selection sit in separate state groups, so both states are applied one
                // after the other.
                if (this.IsSelected == true)
                {
                    this.GoToState(useTransitions, "Selected");
                }
                else
                {
                    this.GoToState(useTransitions, "Unselected");
                }
            }
            else
            {
                this.GoToState(useTransitions, "Disabled");
            }
        }

        /// <summary>
        /// Transitions the control to the state with the specified name.
        /// </summary>
        /// <param name="useTransitions">
        /// Determines whether to use transitions when going to the new state.
        /// </param>
        /// <param name="stateNames">The name of the state to go to.</param>
        protected void GoToState(bool useTransitions, params string[] stateNames)
        {
            // Tries the names in order and stops at the first state the template defines, so later
            // names act as fallbacks.
            foreach (string name in stateNames)
            {
                if (VisualStateManager.GoToState(this, name, useTransitions))
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is selected.
        /// </summary>
        public bool IsSelected
        {
            get { return (bool)this.GetValue(IsSelectedProperty); }
            set { this.SetValue(IsSelectedProperty, value); }
        }

        /// <summary>
        /// Forwards to the virtual instance method so derived tiles can react to selection changes.
        /// </summary>
        private static void OnIsSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Tile tile = d as Tile;
            if (tile == null)
            {
                return;
            }

            tile.OnIsSelectedChanged();
        }

        /// <summary>
        /// Called before the <see cref="E:System.Windows.UIElement.MouseLeftButtonUp"/> event occurs.
        /// </summary>
        /// <param name="e">The data for the event.</param>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            // Selection by mouse is ignored outside a RadTileList or when the list disallows it.
            base.OnMouseLeftButtonUp(e);
            RadTileList tileList = this.ParentOfType<RadTileList>();
            if (tileList != null && tileList.CanUserSelect)
            {
                this.OnMouseLeftButtonUp();
            }
        }

        internal void OnMouseLeftButtonUp()
        {
            // Each click toggles selection; a second click on a selected tile unselects it.
            this.IsSelected = !this.IsSelected;
        }

        /// <summary>
        /// Called when the IsSelected property has changed.
        /// </summary>
        protected virtual void OnIsSelectedChanged()
        {
            // The list is updated before the visual state changes, so it already knows the new
            // selection when the tile redraws.
            RadTileList.UpdateSelectedItem(this);
            this.ChangeVisualState(true);
        }

        /// <summary>
        /// Gets or sets the object which defines the group of the tile.
        /// </summary>
        public object Group
        {
            get
            {
                return this.GetValue(GroupProperty);
            }
            set
            {
                this.SetValue(GroupProperty, value);
            }
        }

        /// <summary>
        /// Called when the Content property has changed.
        /// </summary>
        /// <param name="oldContent">The old content.</param>
        /// <param name="newContent">The new content.</param>
        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);

            // The first content assignment has nothing to slide out, so it is shown without
            // animation.
            if (oldContent == null)
            {
                return;
            }

            // Both presenters are looked up by name in the template; a template lacking either
            // shows the new content with no animation.
            var oldContentPresenter = this.GetTemplateChild("oldContentPresenter") as ContentPresenter;
            if (oldContentPresenter == null)
            {
                return;
            }

            oldContentPresenter.Content = oldContent;

            var contentPresenter = this.GetTemplateChild("contentPresenter") as ContentPresenter;
            if (contentPresenter == null)
            {
                return;
            }

            // The new content slides down from one height above into place while the old content
            // slides down one height out of view.
            AnimateContentChange(contentPresenter, -contentPresenter.ActualHeight, 0);
            AnimateContentChange(oldContentPresenter, 0, oldContentPresenter.ActualHeight);
        }

        private static void AnimateContentChange(ContentPresenter contentPresenter, double from, double to)
        {
            // The start value is set directly on the transform, because the animation below has
            // only a To value and starts from the current value.
            contentPresenter.RenderTransform = new TranslateTransform() { Y = from, X = 0 };

            // The clip keeps the sliding content from drawing outside its own box.
            var clip = new RectangleGeometry();
            clip.Rect = new Rect(0, 0, contentPresenter.ActualWidth, contentPresenter.ActualHeight);
            contentPresenter.Clip = clip;
            var clipTransform = new TranslateTransform();
            clip.Transform = clipTransform;

            Storyboard storyboard = new Storyboard();
            DoubleAnimation animation = new DoubleAnimation();
            DoubleAnimation clipAnimation = new DoubleAnimation();
            // The clip moves the opposite way to the content so the visible window stays still; at
            // 100 high, the new content's clip goes from 100 to 0 while it moves from -100 to 0.
            clipAnimation.From = System.Math.Abs(from);
            clipAnimation.To = -contentPresenter.ActualHeight - from;

            animation.To = to;

            animation.Duration = new Duration(System.TimeSpan.FromSeconds(1));
            clipAnimation.Duration = new Duration(System.TimeSpan.FromSeconds(1));

            storyboard.Children.Add(animation);
            storyboard.Children.Add(clipAnimation);

            Storyboard.SetTarget(animation, contentPresenter.RenderTransform);
            Storyboard.SetTargetProperty(animation, new PropertyPath("Y"));
            Storyboard.SetTarget(clipAnimation, clipTransform);
            Storyboard.SetTargetProperty(clipAnimation, new PropertyPath("Y"));

            animation.EasingFunction = new QuinticEase() { EasingMode = EasingMode.EaseOut };
            clipAnimation.EasingFunction = new QuinticEase() { EasingMode = EasingMode.EaseOut };

            // The animations run straight on the transforms; the storyboard is never begun and
            // only holds the target settings.
            contentPresenter.RenderTransform.BeginAnimation(TranslateTransform.YProperty, animation);
            contentPresenter.Clip.Transform.BeginAnimation(TranslateTransform.YProperty, clipAnimation);
        }
    }
}
