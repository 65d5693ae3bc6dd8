using System;
using System.Collections.Generic;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows;
using Telerik.Windows.Automation.Peers;
using System.Windows.Automation;

namespace Telerik.Windows.Automation.Peers
{
    /// <summary>
    /// Automation peer of the date time picker.
    /// </summary>
    public class RadDateTimePickerAutomationPeer : FrameworkElementAutomationPeer, IValueProvider, IExpandCollapseProvider
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RadDateTimePickerAutomationPeer"/> class.
        /// </summary>
        public RadDateTimePickerAutomationPeer(Telerik.Windows.Controls.RadDateTimePicker owner)
                : base(owner)
        {
        }

        /// <summary>
        /// Gets whether the value cannot be changed.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                // A disabled picker is reported as read-only even when IsReadOnly is false.
                if (!this.RadDateTimePickerOwner.IsEnabled)
                {
                    return true;
                }

                return RadDateTimePickerOwner.IsReadOnly;
            }
        }

        /// <summary>
        /// Gets the value as text.
        /// </summary>
        public string Value
        {
            get
            {
                // Reports SelectedValue, date and time together, whatever the input mode. A null
                // value gives an empty string.
                return RadDateTimePickerOwner.SelectedValue.ToString();
            }
        }

        #region IExpandCollapseProvider
        
        /// <summary>
        /// Gets whether the drop down is expanded.
        /// </summary>
        public ExpandCollapseState ExpandCollapseState
        {
            get
            {
                if (!RadDateTimePickerOwner.IsDropDownOpen)
                {
                    return ExpandCollapseState.Collapsed;
                }

                return ExpandCollapseState.Expanded;
            }
        }
        #endregion

        private Telerik.Windows.Controls.RadDateTimePicker RadDateTimePickerOwner
        {
            get
            {
                return (Telerik.Windows.Controls.RadDateTimePicker)this.Owner;
            }
        }

        #region IValueProvider

        /// <summary>
        /// Gets the control pattern for the specified pattern interface.
        /// </summary>
        public override object GetPattern(PatternInterface patternInterface)
        {
            if (patternInterface == PatternInterface.Value || patternInterface == PatternInterface.ExpandCollapse)
            {
                return this;
            }

            return base.GetPattern(patternInterface);
        }
        
        /// <summary>
        /// Sets the text of the picker.
        /// </summary>
        public void SetValue(string value)
        {
            // The read-only check runs first, so a null value on a read-only picker throws
            // InvalidOperationException, not ArgumentNullException.
            if (this.IsReadOnly)
            {
                throw new InvalidOperationException("Read-only TimePicker");
            }

            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            // The text is handed to the picker, which does the parsing; no parsing is done here.
            RadDateTimePickerOwner.DateTimeText = value;
        }
        
        #endregion

        #region IExpandCollapseProvider

        /// <summary>
        /// Closes the drop down.
        /// </summary>
        public void Collapse()
        {
            RadDateTimePickerOwner.IsDropDownOpen = false;
        }

        /// <summary>
        /// Opens the drop down.
        /// </summary>
        public void Expand()
        {
            RadDateTimePickerOwner.IsDropDownOpen = true;
        }
        #endregion

        /// <summary>
        /// Gets the automation control type.
        /// </summary>
        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.Custom;
        }

        /// <summary>
        /// Gets the child peers.
        /// </summary>
        protected override List<AutomationPeer> GetChildrenCore()
        {
            List<AutomationPeer> children = new List<AutomationPeer>();
            // The template's own children come first, followed by the calendar, the clock and the
            // close button in that order.
            List<AutomationPeer> parentsChildren = base.GetChildrenCore();

            if (parentsChildren != null)
            {
                children.AddRange(parentsChildren);
            }

            RadCalendarAutomationPeer calendarAutomationPeer = null;
            RadClockAutomationPeer clockAutomationPeer = null;
            AutomationPeer closeButtonAutomationPeer = null;

            if (this.RadDateTimePickerOwner.Calendar != null)
            {
                // A new peer is created for each call. The "as" cast drops the calendar when its
                // peer is not a RadCalendarAutomationPeer.
                calendarAutomationPeer = CreatePeerForElement(this.RadDateTimePickerOwner.Calendar) as RadCalendarAutomationPeer;
            }

            if (this.RadDateTimePickerOwner.Clock != null)
            {
                clockAutomationPeer = CreatePeerForElement(this.RadDateTimePickerOwner.Clock) as RadClockAutomationPeer;
            }

            if (this.RadDateTimePickerOwner.CloseButton != null)
            {
                // FromElement returns only an existing peer, so a button that has none yet is left
                // out.
                closeButtonAutomationPeer = FromElement(this.RadDateTimePickerOwner.CloseButton);
            }

            if (calendarAutomationPeer != null)
            {
                children.Add(calendarAutomationPeer);
            }

            if (clockAutomationPeer != null)
            {
                children.Add(clockAutomationPeer);
            }

            if (closeButtonAutomationPeer != null)
            {
                children.Add(closeButtonAutomationPeer);
            }

            return children;
        }

        #region Text Methods

        /// <summary>
        /// Gets the localized control type.
        /// </summary>
        protected override string GetLocalizedControlTypeCore()
        {
            return "RadDateTimePicker";
        }

        /// <summary>
        /// Gets the class name.
        /// </summary>
        protected override string GetClassNameCore()
        {
            return "RadDateTimePicker";
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        protected override string GetNameCore()
        {
            // The name is fixed and ignores any AutomationProperties.Name set on the control.
            return "date time picker";
        }

        #endregion
    }
}
