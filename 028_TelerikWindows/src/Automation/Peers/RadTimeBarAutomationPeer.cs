using System.Windows;
using System.Windows.Automation.Peers;
using Telerik.Windows.Automation.Peers;
using Telerik.Windows.Controls.TimeBar;

namespace Telerik.Windows.Automation.Peers
{
    /// <summary>
    /// Represents an automation peer that exposes specific information about the RadTimeBar Control.
    /// </summary>
    public class RadTimeBarAutomationPeer : FrameworkElementAutomationPeer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RadTimeBarAutomationPeer"/> class.
        /// </summary>
        /// <param name="owner">The RadTimeBar owner.</param>
        public RadTimeBarAutomationPeer(Controls.RadTimeBar owner)
            : base(owner)
        {
        }

        /// <summary>
        /// Gets the name of the class for the associated System.Windows.Automation.Peers.FrameworkElementAutomationPeer.
        /// </summary>
        /// <returns>
        /// A string containing the name.
        /// </returns>
        protected override string GetClassNameCore()
        {
            // UI Automation clients and test tools read this fixed class name to identify the
            // control, so changing it breaks existing automation scripts.
            return "RadTimeBar";
        }

        /// <summary>
        /// Gets the localized control type for the associated System.Windows.Automation.Peers.FrameworkElementAutomationPeer.
        /// </summary>
        /// <returns>
        /// A string localized by the UI Automation client.
        /// </returns>
        protected override string GetLocalizedControlTypeCore()
        {
            // Screen readers announce this string as the control type; Custom is used because no
            // standard control type fits.
            return "time bar";
        }

        /// <summary>
        /// Gets the System.Windows.Automation.Peers.AutomationControlType.
        /// </summary>
        /// <returns>
        /// Custom.
        /// </returns>
        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            // Custom is reported because the time bar has no matching standard UI Automation
            // control type; the localized type string describes it instead.
            return AutomationControlType.Custom;
        }
    }
}
