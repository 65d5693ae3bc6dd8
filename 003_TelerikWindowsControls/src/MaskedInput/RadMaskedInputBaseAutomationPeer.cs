/*
 * Exposes a masked input to UI automation as an Edit control with the Value pattern. GetPattern
 * returns the peer itself for that pattern, Value reads the owner's internal text, and SetValue
 * writes only while the owner is enabled.
 */
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;

namespace Telerik.Windows.Controls.Automation.Peers
{
    /// <summary>
    /// UI automation peer of a masked input: an edit control whose value is its text.
    /// </summary>
    public class RadMaskedInputBaseAutomationPeer : FrameworkElementAutomationPeer, IValueProvider
    {
        public RadMaskedInputBaseAutomationPeer(RadMaskedInputBase owner)
            : base(owner)
        {
        }

        public bool IsReadOnly
        {
            // Read-only comes only from IsEnabled, so a disabled owner reports true and refuses
            // SetValue.
            get { return !this.Owner.IsEnabled; }
        }

        public string Value
        {
            get { return this.MaskedInput.TextInternal; }
        }

        private RadMaskedInputBase MaskedInput
        {
            get { return (RadMaskedInputBase)this.Owner; }
        }

        public override object GetPattern(PatternInterface patternInterface)
        {
            return patternInterface == PatternInterface.Value ? this : base.GetPattern(patternInterface);
        }

        public void SetValue(string value)
        {
            if (this.IsReadOnly)
            {
                throw new ElementNotEnabledException();
            }

            // Only a RadMaskedTextInput owner takes the new value. For any other owner the call
            // returns without changing anything.
            var editor = this.MaskedInput as RadMaskedTextInput;
            if (editor != null)
            {
                editor.Value = value;
            }
        }

        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.Edit;
        }

        protected override string GetClassNameCore()
        {
            // The runtime type is used, so a subclass reports its own name.
            return this.Owner.GetType().Name;
        }
    }
}
