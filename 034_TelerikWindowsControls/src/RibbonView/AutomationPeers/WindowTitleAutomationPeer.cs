namespace Telerik.Windows.Controls.RibbonView.AutomationPeers
{
    using System;
    using System.Windows.Automation.Peers;
    using Telerik.Windows.Automation.Peers;
    using Telerik.Windows.Controls.RibbonView.Primitives;

    /// <summary>
    /// Exposes <see cref="WindowTitle"/> types to UI automation.
    /// </summary>
    [Obsolete("This class will be removed. Use Telerik.Windows.Automation.Peers.WindowTitleAutomationPeer ustead.", false)]
    public class WindowTitleAutomationPeer : FrameworkElementAutomationPeer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WindowTitleAutomationPeer"/> class.
        /// </summary>
        /// <param name="owner">The <see cref="T:System.Windows.FrameworkElement"/> that is associated with this <see cref="T:System.Windows.Automation.Peers.AutomationPeer"/>.</param>
        public WindowTitleAutomationPeer(WindowTitle owner)
            : base(owner)
        {
        }

        private WindowTitle TitleOwner
        {
            get
            {
                return this.Owner as WindowTitle;
            }
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <returns>The text of the window title.</returns>
        protected override string GetNameCore()
        {
            // The title text comes from the owner's ToString, so the automation name follows
            // however that type formats itself.
            return this.TitleOwner.ToString();
        }

        /// <summary>
        /// Gets the class name.
        /// </summary>
        /// <returns>The class name.</returns>
        protected override string GetClassNameCore()
        {
            return "WindowTitle";
        }

        /// <summary>
        /// Gets the type of the automation.
        /// </summary>
        /// <returns>The automation control type.</returns>
        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.TitleBar;
        }
    }
}
