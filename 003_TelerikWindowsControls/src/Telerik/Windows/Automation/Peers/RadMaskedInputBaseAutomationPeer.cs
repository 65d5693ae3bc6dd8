using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Automation.Peers;

namespace Telerik.Windows.Automation.Peers
{
    /// <summary>
    /// Defines a <see cref="RadMaskedInputBaseAutomationPeer"/> derivative for internal purposes.
    /// </summary>
    public class RadMaskedInputBaseAutomationPeer : Telerik.Windows.Controls.Automation.Peers.RadMaskedInputBaseAutomationPeer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RadMaskedInputBaseAutomationPeer"/> class.
        /// </summary>
        /// <param name="owner">The owner.</param>
        public RadMaskedInputBaseAutomationPeer(RadMaskedInputBase owner)
            : base(owner)
        {
        }
    }
}
