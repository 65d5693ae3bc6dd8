/*
 * Switches a control among the Normal, Center and Hidden visual states of its template, according
 * to a TouchSelectorState, and positions it by Canvas coordinates. The requested state is stored
 * and replayed when the template is applied, so a state set before the template exists still takes
 * effect.
 */
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace Telerik.Windows.Input.Touch
{
    [TemplateVisualState(Name = NormalState, GroupName = "Common")]
    [TemplateVisualState(Name = HiddenState, GroupName = "Common")]
    [TemplateVisualState(Name = CenterState, GroupName = "Common")]
    public class TouchSelector : Control
    {
        private const string NormalState = "Normal";

        private const string HiddenState = "Hidden";

        private const string CenterState = "Center";

        /// <summary>
        /// Last requested state; the visual state shown is derived from it.
        /// </summary>
        private TouchSelectorState currentState;

        static TouchSelector()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TouchSelector), new FrameworkPropertyMetadata(typeof(TouchSelector)));
        }

        internal TouchSelector()
        {
            this.Focusable = false;
            // Every new selector starts in the Hidden state.
            this.SetState(TouchSelectorState.Hidden);
        }

        internal TouchSelectorState State
        {
            get
            {
                return this.currentState;
            }
        }

        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
            global::Telerik.Windows.Controls.StyleManager.SetDefaultStyleKey(this, typeof(TouchSelector));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Replays the stored state, because GoToState has no states to move to before the
            // template exists.
            this.SetState(this.currentState);
        }

        internal void SetState(TouchSelectorState state)
        {
            this.currentState = state;

            switch (this.currentState)
            {
                case TouchSelectorState.Normal:
                    this.GoToState(NormalState);
                    break;

                case TouchSelectorState.Center:
                    this.GoToState(CenterState);
                    break;

                // Hidden and any other enum value map to the Hidden visual state.
                default:
                    this.GoToState(HiddenState);
                    break;
            }
        }

        internal void SetPosition(Point position)
        {
            // Canvas.Left and Canvas.Top only affect layout when the selector's parent is a
            // Canvas.
            Canvas.SetLeft(this, position.X);
            Canvas.SetTop(this, position.Y);
        }

        internal void Hide()
        {
            this.SetState(TouchSelectorState.Hidden);
        }

        private void GoToState(string state)
        {
            VisualStateManager.GoToState(this, state, true);
        }
    }
}
