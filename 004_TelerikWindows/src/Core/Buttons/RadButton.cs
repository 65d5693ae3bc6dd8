/*
 * Button classes that get their look through default style keys and their own automation peers.
 * The plain and toggle buttons also raise a bubbling Activate event after each click. Ancestors
 * listen for Activate to learn that something inside them was pressed, and HasChildOf lets them
 * check whether the event's source lies under a given element, crossing from popup content to its
 * owner through the logical tree. The internal OnClickInternal and OnToggleInternal methods let
 * other code in the assembly run the protected click and toggle handlers.
 */
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Telerik.Windows.Controls.Buttons;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// A button that raises the bubbling <see cref="ActivateEvent"/> when clicked.
    /// </summary>
    public class RadButton : Button
    {
        /// <summary>
        /// Registered as bubbling, so any ancestor, such as a drop-down button, can react to a
        /// click on a button anywhere inside it.
        /// </summary>
        public static readonly RoutedEvent ActivateEvent =
            EventManager.RegisterRoutedEvent("Activate", RoutingStrategy.Bubble, typeof(RadRoutedEventHandler), typeof(RadButton));

        static RadButton()
        {
            // Points default style lookup at this type, so the theme's RadButton style applies
            // instead of the Button one.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadButton), new FrameworkPropertyMetadata(typeof(RadButton)));
        }

        public event RadRoutedEventHandler Activate
        {
            add { this.AddHandler(ActivateEvent, value); }
            remove { this.RemoveHandler(ActivateEvent, value); }
        }

        /// <summary>
        /// Tells whether <paramref name="child"/> is <paramref name="parent"/> or below it, walking
        /// visual parents and, when <paramref name="useLogicalTree"/> is set, logical parents where
        /// there is no visual one (popup content reaches its owner).
        /// </summary>
        public static bool HasChildOf(DependencyObject parent, DependencyObject child, bool useLogicalTree)
        {
            // A null parent contains nothing; a null child skips the loop and also yields false.
            if (parent == null)
            {
                return false;
            }

            for (DependencyObject current = child; current != null;)
            {
                if (current == parent)
                {
                    return true;
                }

                // VisualTreeHelper.GetParent accepts only Visual or Visual3D, so any other object
                // gets no visual parent here and goes to the logical lookup, or ends the walk when
                // useLogicalTree is false.
                DependencyObject next = current is Visual || current is System.Windows.Media.Media3D.Visual3D ? VisualTreeHelper.GetParent(current) : null;
                if (next == null && useLogicalTree)
                {
                    // Used only where no visual parent exists, such as at the root of popup
                    // content, whose logical parent leads back to the element hosting the popup.
                    next = LogicalTreeHelper.GetParent(current);
                }

                current = next;
            }

            return false;
        }

        internal void OnClickInternal()
        {
            this.OnClick();
        }

        protected override void OnClick()
        {
            base.OnClick();
            // Raised after base.OnClick, which raises Click and runs the command, so Activate
            // handlers see a click that has fully happened.
            this.RaiseEvent(new RadRoutedEventArgs(ActivateEvent, this));
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new RadButtonAutomationPeer(this);
        }
    }

    /// <summary>
    /// A toggle button that raises <see cref="ActivateEvent"/> when clicked.
    /// </summary>
    public class RadToggleButton : ToggleButton
    {
        public static readonly RoutedEvent ActivateEvent =
            EventManager.RegisterRoutedEvent("Activate", RoutingStrategy.Bubble, typeof(RadRoutedEventHandler), typeof(RadToggleButton));

        static RadToggleButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadToggleButton), new FrameworkPropertyMetadata(typeof(RadToggleButton)));
        }

        public event RadRoutedEventHandler Activate
        {
            add { this.AddHandler(ActivateEvent, value); }
            remove { this.RemoveHandler(ActivateEvent, value); }
        }

        internal void OnToggleInternal()
        {
            this.OnToggle();
        }

        protected override void OnClick()
        {
            base.OnClick();
            // ToggleButton.OnClick toggles the state first, so Activate handlers already see the
            // new IsChecked value.
            this.RaiseEvent(new RadRoutedEventArgs(ActivateEvent, this));
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new RadToggleButtonAutomationPeer(this);
        }
    }

    /// <summary>
    /// A radio button with the controls' look and peer.
    /// </summary>
    public class RadRadioButton : RadioButton
    {
        static RadRadioButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadRadioButton), new FrameworkPropertyMetadata(typeof(RadRadioButton)));
        }

        /// <summary>
        /// Runs RadioButton.OnToggle, which checks the button; unlike the other two buttons, this
        /// one raises no Activate event.
        /// </summary>
        internal void OnToggleInternal()
        {
            this.OnToggle();
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new RadRadioButtonAutomationPeer(this);
        }
    }
}
