using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls.Primitives;
using Telerik.Windows.Controls.Primitives;

namespace Telerik.Windows.Controls.Buttons
{
    /// <summary>
    /// Represents a peer class for <see cref="RadToggleButton"/>.
    /// </summary>
    public class RadToggleButtonAutomationPeer : ToggleButtonAutomationPeer, System.Windows.Automation.Provider.IToggleProvider
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RadToggleButtonAutomationPeer"/> class.
        /// </summary>
        /// <param name="owner">The owner.</param>
        public RadToggleButtonAutomationPeer(RadToggleButton owner)
            : base(owner)
        {
        }

        /// <summary>
        /// Gets the state of the button.
        /// </summary>
        /// <returns>The toggle state.</returns>
        public ToggleState ToggleState
        {
            // Read through the WPF ToggleButton type, so reading the state needs only a
            // ToggleButton owner. Toggle below needs a RadToggleButton.
            get
            {
                var toggleButton = (ToggleButton)this.Owner;

                // A null IsChecked reads as Indeterminate. See ConvertToToggleState.
                return ConvertToToggleState(toggleButton.IsChecked);
            }
        }

        /// <summary>
        /// Toggles the state of the button.
        /// </summary>
        public void Toggle()
        {
            ((RadToggleButton)this.Owner).OnToggleInternal();
        }

        /// <summary>
        /// Returns a pattern interface that is implemented by this object.
        /// </summary>
        /// <param name="patternInterface">Pattern interface.</param>
        /// <returns>
        /// The object that implements the pattern interface, or null if the specified pattern interface is not implemented
        /// by this peer.
        /// </returns>
        public override object GetPattern(PatternInterface patternInterface)
        {
            // Answers Toggle with this peer. Remaining patterns come from
            // ToggleButtonAutomationPeer.
            if (patternInterface == PatternInterface.Toggle)
            {
                return this;
            }

            return base.GetPattern(patternInterface);
        }

        /// <summary>
        /// Gets a character string that states what control type the <see cref="T:System.Windows.Controls.Control"/> associated with this <see cref="T:System.Windows.Automation.Peers.AutomationPeer"/> expects.
        /// </summary>
        /// <returns>
        /// A control type string.
        /// </returns>
        protected override string GetClassNameCore()
        {
            // Fixed class name, so subclasses without their own peer report "RadToggleButton".
            return "RadToggleButton";
        }

        /// <summary>
        /// Gets the type in Automation of the <see cref="T:System.Windows.Controls.Control"/> that is associated with this <see cref="T:System.Windows.Automation.Peers.AutomationPeer"/>. Called by <see cref="M:System.Windows.Automation.Peers.AutomationPeer.GetAutomationControlType"/>.
        /// </summary>
        /// <returns>
        /// An <see cref="T:System.Windows.Automation.Peers.AutomationControlType"/> enumeration value.
        /// </returns>
        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            // Reported as a plain Button, so the checked state is visible only through the Toggle
            // pattern.
            return AutomationControlType.Button;
        }

        /// <summary>
        /// Gets the string that uniquely identifies the <see cref="T:System.Windows.UIElement"/> that is associated with this <see cref="T:System.Windows.Automation.Peers.AutomationPeer"/>. Called by <see cref="M:System.Windows.Automation.Peers.AutomationPeer.GetAutomationId"/>.
        /// </summary>
        /// <returns>
        /// The string that contains the <see cref="P:System.Windows.Automation.AutomationProperties.AutomationId"/>.
        /// </returns>
        protected override string GetAutomationIdCore()
        {
            // AutomationId order: base id first, then the Name of a bound RoutedCommand, otherwise
            // an empty string. Other command types are ignored.
            var result = base.GetAutomationIdCore();
            if (!string.IsNullOrEmpty(result))
            {
                return result;
            }

            var radToggleButton = this.Owner as RadToggleButton;
            if (radToggleButton != null)
            {
                var command = radToggleButton.Command as System.Windows.Input.RoutedCommand;
                if (command != null && !string.IsNullOrEmpty(command.Name))
                {
                    return command.Name;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets the text label of the <see cref="T:System.Windows.UIElement"/> that corresponds to this <see cref="T:System.Windows.Automation.Peers.AutomationPeer"/>. Called by <see cref="M:System.Windows.Automation.Peers.AutomationPeer.GetName"/>.
        /// </summary>
        /// <returns>
        /// The text label.
        /// </returns>
        protected override string GetNameCore()
        {
            // Name order: base name first, then the element Name, otherwise an empty string.
            var result = base.GetNameCore();
            if (!string.IsNullOrEmpty(result))
            {
                return result;
            }

            var radToggleButton = this.Owner as RadToggleButton;
            if (radToggleButton != null && !string.IsNullOrEmpty(radToggleButton.Name))
            {
                return radToggleButton.Name;
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets the string that describes the functionality of the <see cref="T:System.Windows.Controls.Control"/> that is associated with this <see cref="T:System.Windows.Automation.Peers.AutomationPeer"/>. Called by <see cref="M:System.Windows.Automation.Peers.AutomationPeer.GetHelpText"/>.
        /// </summary>
        /// <returns>
        /// The help text, usually from the <see cref="P:System.Windows.Automation.AutomationProperties.HelpText"/> property.
        /// </returns>
        protected override string GetHelpTextCore()
        {
            // Help text falls back to Content.ToString(). For non-string content this may be a
            // type name.
            var result = base.GetHelpTextCore();
            if (!string.IsNullOrEmpty(result))
            {
                return result;
            }

            var toggleButton = this.Owner as RadToggleButton;
            if (toggleButton != null && toggleButton.Content != null)
            {
                return toggleButton.Content.ToString();
            }

            return string.Empty;
        }

        /// <summary>
        /// Maps the nullable check state: true gives On, false gives Off, and null gives
        /// Indeterminate. For example, a three-state button with IsChecked = null reads
        /// Indeterminate.
        /// </summary>
        private static ToggleState ConvertToToggleState(bool? value)
        {
            const bool CHECKED = true;
            if (value.HasValue)
            {
                var result = value.GetValueOrDefault();
                if (!result)
                {
                    return ToggleState.Off;
                }
                if (result == CHECKED)
                {
                    return ToggleState.On;
                }
            }
            // Reached only when the value is null.
            return ToggleState.Indeterminate;
        }
    }
}
