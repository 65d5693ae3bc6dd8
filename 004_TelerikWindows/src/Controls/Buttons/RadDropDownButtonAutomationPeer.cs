using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;

namespace Telerik.Windows.Controls.Buttons
{
    /// <summary>
    /// Represents a peer class for <see cref="RadDropDownButton"/>.
    /// </summary>
    public class RadDropDownButtonAutomationPeer : RadButtonAutomationPeer, IExpandCollapseProvider
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RadDropDownButtonAutomationPeer"/> class.
        /// </summary>
        /// <param name="owner">The owner.</param>
        public RadDropDownButtonAutomationPeer(RadDropDownButton owner)
            : base(owner)
        {
        }

        /// <summary>
        /// Gets to state of RadDropDownButton
        /// </summary>
        public ExpandCollapseState ExpandCollapseState
        {
            get
            {
                // An owner that is not a RadDropDownButton reads as Collapsed. Only Collapsed and
                // Expanded are ever reported.
                var dropDownButton = this.Owner as RadDropDownButton;
                if (dropDownButton == null || !dropDownButton.IsOpen)
                {
                    return ExpandCollapseState.Collapsed;
                }
                return ExpandCollapseState.Expanded;
            }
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
            // Adds ExpandCollapse on top of the patterns the button peer already answers.
            if (patternInterface == PatternInterface.ExpandCollapse)
            {
                return this;
            }

            return base.GetPattern(patternInterface);
        }

        /// <summary>
        /// Invokes the RaseButton
        /// </summary>
        public new void Invoke()
        {
            // Declared with new, so this runs only when called through a
            // RadDropDownButtonAutomationPeer reference. It toggles the drop-down instead of
            // clicking: an open drop-down closes and a closed one opens.
            var dropDownButton = this.Owner as RadDropDownButton;
            if (dropDownButton != null)
            {
                dropDownButton.IsOpen = !dropDownButton.IsOpen;
            }
        }

        /// <summary>
        /// Collapses the PopupContentControl.
        /// </summary>
        public void Collapse()
        {
            // Setting IsOpen to false when it is already false just repeats the state. No
            // exception is raised for an already collapsed button.
            var dropDownButton = this.Owner as RadDropDownButton;
            if (dropDownButton != null)
            {
                dropDownButton.IsOpen = false;
            }
        }

        /// <summary>
        /// Expands the PopupContentControl.
        /// </summary>
        public void Expand()
        {
            // Setting IsOpen to true when it is already true just repeats the state. No exception
            // is raised for an already expanded button.
            var dropDownButton = this.Owner as RadDropDownButton;
            if (dropDownButton != null)
            {
                dropDownButton.IsOpen = true;
            }
        }

        /// <summary>
        /// Gets a character string that states what control type the <see cref="T:System.Windows.Controls.Control"/> associated with this <see cref="T:System.Windows.Automation.Peers.AutomationPeer"/> expects.
        /// </summary>
        /// <returns>
        /// A control type string.
        /// </returns>
        protected override string GetClassNameCore()
        {
            // Fixed class name, which overrides the "RadButton" reported by the base peer.
            return "RadDropDownButton";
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
            var dropDownButton = (RadDropDownButton)this.Owner;

            if (dropDownButton != null)
            {
                // DropDownContent that is not a UIElement, such as a plain string or null, is not
                // exposed as a child.
                var dropDownContent = dropDownButton.DropDownContent as UIElement;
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
            // Same lookup order as the button peer: base id first, then the RoutedCommand name,
            // then an empty string.
            var result = base.GetAutomationIdCore();
            if (!string.IsNullOrEmpty(result))
            {
                return result;
            }

            var dropDownButton = this.Owner as RadDropDownButton;
            if (dropDownButton != null)
            {
                var command = dropDownButton.Command as System.Windows.Input.RoutedCommand;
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
            // Same order as the button peer: base name first, then the element Name, then an empty
            // string.
            var result = base.GetNameCore();
            if (!string.IsNullOrEmpty(result))
            {
                return result;
            }

            var dropDownButton = this.Owner as RadDropDownButton;
            if (dropDownButton != null && !string.IsNullOrEmpty(dropDownButton.Name))
            {
                return dropDownButton.Name;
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
            // Falls back to Content.ToString(). For non-string content this may be a type name.
            var result = base.GetHelpTextCore();
            if (!string.IsNullOrEmpty(result))
            {
                return result;
            }

            var dropDownButton = this.Owner as RadDropDownButton;
            if (dropDownButton != null && dropDownButton.Content != null)
            {
                return dropDownButton.Content.ToString();
            }

            return string.Empty;
        }
    }
}
