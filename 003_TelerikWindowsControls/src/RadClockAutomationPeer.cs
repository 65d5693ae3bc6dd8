using System;
using System.Windows;
using System.Windows.Automation.Peers;
using Telerik.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls.Primitives;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Automation peer of the clock control.
    /// </summary>
#pragma warning disable 618
    [Obsolete("Use the RadClockAutomationPeer that is under the Telerik.Windows.Automation.Peers namespace")]
    public class RadClockAutomationPeer : Telerik.Windows.Automation.Peers.RadListBoxAutomationPeer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RadClockAutomationPeer"/> class.
        /// </summary>
        public RadClockAutomationPeer(RadClock owner)
            : base(owner)
        {
        }

        /// <summary>
        /// Gets the name of the owner.
        /// </summary>
        protected override string GetNameCore()
        {
            // An empty or null name from the base peer becomes "clock", so screen readers never
            // get a blank name.
            string name = base.GetNameCore();

            if (string.IsNullOrEmpty(name))
            {
                name = "clock";
            }

            return name;
        }

        /// <summary>
        /// Gets the localized control type.
        /// </summary>
        protected override string GetLocalizedControlTypeCore()
        {
            // Fixed text, not localized.
            return "rad clock";
        }
    }
#pragma warning restore 618
}

namespace Telerik.Windows.Automation.Peers
{
    /// <summary>
    /// Automation peer of the clock control.
    /// </summary>
    public class RadClockAutomationPeer : Telerik.Windows.Controls.RadClockAutomationPeer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RadClockAutomationPeer"/> class.
        /// </summary>
        public RadClockAutomationPeer(Controls.RadClock owner)
            : base(owner)
        {
        }

        /// <summary>
        /// Each time of the clock gets a clock item peer.
        /// </summary>
        protected override ItemAutomationPeer CreateItemAutomationPeer(object item)
        {
            return new Telerik.Windows.Controls.RadClockItemAutomationPeer(item, this);
        }
    }
}
