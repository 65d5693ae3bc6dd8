using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;

namespace Telerik.Windows.Controls.Buttons
{
    /// <summary>
    /// Represents a peer class for <see cref="RadSplitButton"/>.
    /// </summary>
    public class RadSplitButtonAutomationPeer : FrameworkElementAutomationPeer, IInvokeProvider, IExpandCollapseProvider
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RadSplitButtonAutomationPeer"/> class.
        /// </summary>
        /// <param name="owner">The owner.</param>
        public RadSplitButtonAutomationPeer(RadSplitButton owner)
            : base(owner)
        {
        }

        /// <summary>
        /// Gets the state of the button.
        /// </summary>
        public ExpandCollapseState ExpandCollapseState
        {
            // Only Expanded and Collapsed are ever reported, following IsOpen.
            get
            {
                // The direct cast throws InvalidCastException for an owner that is not a
                // RadSplitButton.
                var radSplitButton = (RadSplitButton)this.Owner;

                return ConvertToExpandCollapseState(radSplitButton.IsOpen);
            }
        }

        /// <summary>
        /// Invokes the RaseButton
        /// </summary>
        public void Invoke()
        {
            ((RadSplitButton)this.Owner).OnClickInternal();
        }

        /// <summary>
        /// Collapses the RadSplitButton.
        /// </summary>
        public void Collapse()
        {
            ((RadSplitButton)this.Owner).IsOpen = false;
        }

        /// <summary>
        /// Expands the RadSplitButton.
        /// </summary>
        public void Expand()
        {
            ((RadSplitButton)this.Owner).IsOpen = true;
        }

        /// <summary>
        /// Returns a pattern interface that is implemented by this object.
        /// Called by <see cref="M:System.Windows.Automation.Peers.AutomationPeer.GetPattern(System.Windows.Automation.Peers.PatternInterface)"/>.
        /// </summary>
        /// <returns>
        /// The object that implements the pattern interface, or null if the specified pattern interface is not implemented by this peer.
        /// </returns>
        /// <param name="patternInterface">Specifies the pattern interface to return a wrapper for. Only ExpandCollapse and Invoke are handled here.</param>
        public override object GetPattern(PatternInterface patternInterface)
        {
            // This class declares IInvokeProvider itself, so the Invoke pattern reaches Invoke
            // above, which clicks the button part. ExpandCollapse drives only IsOpen, so clicking
            // and opening stay separate actions.
            if (patternInterface == PatternInterface.ExpandCollapse || patternInterface == PatternInterface.Invoke)
            {
                return this;
            }

            // The base is FrameworkElementAutomationPeer, so no button patterns are inherited from
            // it.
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
            // Fixed class name, so subclasses without their own peer report "RadSplitButton".
            return "RadSplitButton";
        }

        /// <summary>
        /// Gets the type in Automation of the <see cref="T:System.Windows.Controls.Control"/> that is associated with this <see cref="T:System.Windows.Automation.Peers.AutomationPeer"/>. Called by <see cref="M:System.Windows.Automation.Peers.AutomationPeer.GetAutomationControlType"/>.
        /// </summary>
        /// <returns>
        /// An <see cref="T:System.Windows.Automation.Peers.AutomationControlType"/> enumeration value.
        /// </returns>
        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            // SplitButton tells clients to expect both Invoke and ExpandCollapse on the same
            // element.
            return AutomationControlType.SplitButton;
        }

        /// <summary>
        /// Gets the collection of child elements of the <see cref="T:System.Windows.Controls.Control"/> that is associated with this <see cref="T:System.Windows.Automation.Peers.AutomationPeer"/>. Called by <see cref="M:System.Windows.Automation.Peers.AutomationPeer.GetChildren"/>.
        /// </summary>
        /// <returns>
        /// A list of child elements.
        /// </returns>
        protected override List<AutomationPeer> GetChildrenCore()
        {
            // Children are the base peer's children, with the drop-down content's peer placed
            // first when there is one.
            var children = base.GetChildrenCore();
            var splitButton = (RadSplitButton)this.Owner;

            if (splitButton != null)
            {
                // DropDownContent that is not a UIElement, such as a plain string or null, is not
                // exposed as a child.
                var dropDownContent = splitButton.DropDownContent as UIElement;
                if (dropDownContent == null)
                {
                    return children;
                }

                // When no peer can be made for the content, the base children are returned
                // unchanged.
                var dropDownPeer = UIElementAutomationPeer.CreatePeerForElement(dropDownContent);

                if (dropDownPeer == null)
                {
                    return children;
                }

                // The base may return null when there are no children. A new list is created so
                // the drop-down peer still appears.
                if (children == null)
                {
                    children = new List<AutomationPeer>();
                }

                // Index 0 puts the drop-down content ahead of the peers found by the base.
                children.Insert(0, dropDownPeer);
            }

            return children;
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

            var splitButton = this.Owner as RadSplitButton;
            if (splitButton != null)
            {
                var command = splitButton.Command as System.Windows.Input.RoutedCommand;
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

            var radRadioButton = this.Owner as RadSplitButton;
            if (radRadioButton != null && !string.IsNullOrEmpty(radRadioButton.Name))
            {
                return radRadioButton.Name;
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

            var radRadioButton = this.Owner as RadSplitButton;
            if (radRadioButton != null && radRadioButton.Content != null)
            {
                return radRadioButton.Content.ToString();
            }

            return string.Empty;
        }

        /// <summary>
        /// IsOpen true gives Expanded and false gives Collapsed. PartiallyExpanded and LeafNode are
        /// never produced.
        /// </summary>
        private static ExpandCollapseState ConvertToExpandCollapseState(bool value)
        {
            return value ? ExpandCollapseState.Expanded : ExpandCollapseState.Collapsed;
        }
    }
}
