namespace Telerik.Windows.Automation.Peers
{
    using System.Windows.Automation.Peers;
    using Telerik.Windows.Controls;

    /// <summary>
    /// Exposes a tree map to UI Automation as a tree.
    /// </summary>
    public class RadTreeMapAutomationPeer : FrameworkElementAutomationPeer
    {
        public RadTreeMapAutomationPeer(RadTreeMap owner)
            : base(owner)
        {
        }

        protected override string GetClassNameCore()
        {
            return "RadTreeMap";
        }

        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.Tree;
        }
    }

    /// <summary>
    /// Exposes a pivot map to UI Automation as a tree.
    /// </summary>
    public class RadPivotMapAutomationPeer : FrameworkElementAutomationPeer
    {
        public RadPivotMapAutomationPeer(RadPivotMap owner)
            : base(owner)
        {
        }

        protected override string GetClassNameCore()
        {
            return "RadPivotMap";
        }

        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.Tree;
        }
    }
}
