/*
 * Gives each selected box an automation name taken from the property named by TextSearchPath on
 * its content; the parent peer assigns that path.
 */
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Reflection;

namespace Telerik.Windows.Automation.Peers {
    /// <summary>
    /// Represents a peer class that reveals <see cref="T:Telerik.Windows.Controls.RadAutoCompleteBoxItem"/> information to UI Automation clients.
    /// </summary>
    public class RadAutoCompleteBoxItemAutomationPeer : FrameworkElementAutomationPeer {
        internal string TextSearchPath {
            get;
            set;
        }

        internal Telerik.Windows.Controls.RadAutoCompleteBoxItem AutoCompleteBoxItemOwner {
            get {
                return (Telerik.Windows.Controls.RadAutoCompleteBoxItem)this.Owner;
            }
        }

        public RadAutoCompleteBoxItemAutomationPeer(System.Windows.FrameworkElement owner) : base(owner) {
        }

        protected override string GetNameCore() {
            if (!string.IsNullOrEmpty(this.TextSearchPath)) {
                // Reflection reads only a public property whose name equals the whole path, so a
                // dotted path finds nothing. When the path is empty, the property is missing or
                // its value is null, the default name is used.
                PropertyInfo pi = this.AutoCompleteBoxItemOwner.Content.GetType().GetProperty(this.TextSearchPath);
                if (!(pi is null)) {
                    object value = pi.GetValue(this.AutoCompleteBoxItemOwner.Content, null);
                    if (value != null) {
                        return value.ToString();
                    }
                }
            }

            return base.GetNameCore();
        }

        protected override string GetClassNameCore() {
            return "RadAutoCompleteBoxitem";
        }

        protected override string GetLocalizedControlTypeCore() {
            return "autocompletebox item";
        }
    }
}
