namespace Telerik.Windows.Automation.Peers
{
    using System.Reflection;
    using System.Windows;
    using System.Windows.Automation.Peers;
    using Telerik.Windows.Controls;

    /// <summary>
    /// Represents the Automation Peer of the <see cref="RadAutoCompleteBoxItem"/> control.
    /// </summary>
    public class RadAutoCompleteBoxItemAutomationPeer : FrameworkElementAutomationPeer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RadAutoCompleteBoxItemAutomationPeer"/> class.
        /// </summary>
        /// <param name="owner">The automation peer owner.</param>
        public RadAutoCompleteBoxItemAutomationPeer(FrameworkElement owner)
            : base(owner)
        {
        }

        internal RadAutoCompleteBoxItem AutoCompleteBoxItemOwner
        {
            get
            {
                return (RadAutoCompleteBoxItem)this.Owner;
            }
        }

        internal string TextSearchPath { get; set; }

        protected override string GetNameCore()
        {
            // The name is read by reflection from the public property named by TextSearchPath on
            // the item's content; it falls back to the base name when the path is empty, the
            // property is missing or its value is null.
            if (!string.IsNullOrEmpty(this.TextSearchPath))
            {
                // Only a plain property name works here, since GetProperty does not follow dotted
                // paths.
                PropertyInfo property = this.AutoCompleteBoxItemOwner.Content.GetType().GetProperty(this.TextSearchPath);

                if (property != null)
                {
                    var value = property.GetValue(this.AutoCompleteBoxItemOwner.Content, null);

                    if (value != null)
                    {
                        return value.ToString();
                    }
                }
            }

            return base.GetNameCore();
        }

        /// <summary>
        /// Returns the class name for this System.Windows.Automation.Peers.AutomationPeer.
        /// </summary>
        /// <returns>The name of the owner type that is associated with this System.Windows.Automation.Peers.AutomationPeer.</returns>
        protected override string GetClassNameCore()
        {
            // The class name is returned with a lowercase "item".
            return "RadAutoCompleteBoxitem";
        }

        /// <summary>
        /// Gets a human readable string that describes the type of control that is associated with the UI automation peer.
        /// </summary>
        /// <returns>A string that contains the string "autocompletebox item".</returns>
        protected override string GetLocalizedControlTypeCore()
        {
            return "autocompletebox item";
        }
    }
}
