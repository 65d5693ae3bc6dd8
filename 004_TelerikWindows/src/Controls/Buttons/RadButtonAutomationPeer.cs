using System.Windows.Automation.Peers;
using System.Windows.Controls;
using Telerik.Windows.Controls.Primitives;

namespace Telerik.Windows.Controls.Buttons
{
    /// <summary>
    /// Represents a peer class for <see cref="RadButton"/>.
    /// </summary>
    public class RadButtonAutomationPeer : ButtonAutomationPeer, System.Windows.Automation.Provider.IInvokeProvider
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RadButtonAutomationPeer"/> class.
        /// </summary>
        /// <param name="owner">The owner.</param>
        public RadButtonAutomationPeer(RadButton owner)
            : base(owner)
        {
        }

        /// <summary>
        /// Invokes the RaseButton
        /// </summary>
        public void Invoke()
        {
            ((RadButton)this.Owner).OnClickInternal();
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
            // Answers the Invoke pattern with this peer. Every other pattern comes from
            // ButtonAutomationPeer.
            if (patternInterface == PatternInterface.Invoke)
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
            // The class name is fixed, so a subclass without its own peer also reports
            // "RadButton".
            return "RadButton";
        }

        /// <summary>
        /// Gets the type in Automation of the <see cref="T:System.Windows.Controls.Control"/> that is associated with this <see cref="T:System.Windows.Automation.Peers.AutomationPeer"/>. Called by <see cref="M:System.Windows.Automation.Peers.AutomationPeer.GetAutomationControlType"/>.
        /// </summary>
        /// <returns>
        /// An <see cref="T:System.Windows.Automation.Peers.AutomationControlType"/> enumeration value.
        /// </returns>
        protected override AutomationControlType GetAutomationControlTypeCore()
        {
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
            // AutomationId order: the base id (such as AutomationProperties.AutomationId) comes
            // first, then the Name of a RoutedCommand bound to Command, otherwise an empty string.
            var result = base.GetAutomationIdCore();
            if (!string.IsNullOrEmpty(result))
            {
                return result;
            }

            var radButton = this.Owner as RadButton;
            if (radButton != null)
            {
                // The "as" cast gives null both for a null Command and for commands that are not
                // RoutedCommand. Both cases fall through to an empty id, because only
                // RoutedCommand carries a Name here.
                var command = radButton.Command as System.Windows.Input.RoutedCommand;
                if (command != null && !string.IsNullOrEmpty(command.Name))
                {
                    return command.Name;
                }
            }

            // The result is empty, never null, when nothing identifies the button.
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
            // Name order: the base peer's name first, then the element's Name, otherwise an empty
            // string.
            var result = base.GetNameCore();
            if (!string.IsNullOrEmpty(result))
            {
                return result;
            }

            var radButton = this.Owner as RadButton;
            // Name is the element's identifier rather than display text, so it is used only as a
            // last resort.
            if (radButton != null && !string.IsNullOrEmpty(radButton.Name))
            {
                return radButton.Name;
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
            // type name rather than readable text.
            var result = base.GetHelpTextCore();
            if (!string.IsNullOrEmpty(result))
            {
                return result;
            }

            var radButton = this.Owner as RadButton;
            if (radButton != null && radButton.Content != null)
            {
                return radButton.Content.ToString();
            }

            return string.Empty;
        }
    }
}
