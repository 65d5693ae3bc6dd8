using System.Windows;

namespace Telerik.Windows.Controls.MaskedInput
{
    /// <summary>
    /// Event arguments for the <see cref="RadMaskedInputBase.ValueChanging"/> event.
    /// </summary>
    public class RadMaskedInputValueChangingEventArgs : Telerik.Windows.RadRoutedEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RadMaskedInputValueChangingEventArgs"/> class.
        /// </summary>
        /// <param name="newValue">The new value.</param>
        /// <param name="maskedText">The new masked text. </param>
        /// <param name="routedEvent">The routed event.</param>
        /// <param name="source">The source.</param>
        public RadMaskedInputValueChangingEventArgs(object newValue, string maskedText, RoutedEvent routedEvent, object source)
            : base(routedEvent, source)
        {
            // Both values are stored as given, without null checks, so either may be null.
            this.NewValue = newValue;
            this.MaskedText = maskedText;
        }

        /// <summary>
        /// Gets the new regular value of the <see cref="RadMaskedInputBase"/>.
        /// </summary>
        /// <value>The new value.</value>
        public object NewValue
        {
            // The private setter means NewValue is fixed by the constructor and event handlers can
            // only read it.
            get;
            private set;
        }

        /// <summary>
        /// Gets the new masked text of the <see cref="RadMaskedInputBase"/>.
        /// </summary>
        /// <value>The new masked text.</value>
        public string MaskedText
        {
            get;
            private set;
        }
        
        /// <summary>
        /// Unlike NewValue and MaskedText, this has an internal setter, so code in the same
        /// assembly can assign it after the arguments are created and read it back once handlers
        /// have run.
        /// </summary>
        internal object ReverseValue
        {
            get;
            set;
        }
    }
}
