using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows
{
    /// <summary>
    /// Arguments of the controls' routed events.
    /// </summary>
    public class RadRoutedEventArgs : RoutedEventArgs
    {
        public RadRoutedEventArgs()
        {
        }

        public RadRoutedEventArgs(RoutedEvent routedEvent)
            : base(routedEvent)
        {
        }

        public RadRoutedEventArgs(RoutedEvent routedEvent, object source)
            : base(routedEvent, source)
        {
        }
    }

    /// <summary>
    /// Handles a routed event with <see cref="RadRoutedEventArgs"/>.
    /// </summary>
    public delegate void RadRoutedEventHandler(object sender, RadRoutedEventArgs e);

    /// <summary>
    /// A routed event that a handler may cancel.
    /// </summary>
    public class CancelRoutedEventArgs : RadRoutedEventArgs
    {
        public CancelRoutedEventArgs()
        {
        }

        public CancelRoutedEventArgs(RoutedEvent routedEvent, object source)
            : base(routedEvent, source)
        {
        }

        public bool Cancel { get; set; }
    }

    /// <summary>
    /// A routed event that reports the old and new value of a property.
    /// </summary>
    public class RadRoutedPropertyChangedEventArgs<T> : RadRoutedEventArgs
    {
        public RadRoutedPropertyChangedEventArgs(T oldValue, T newValue, RoutedEvent routedEvent)
            : base(routedEvent)
        {
            this.OldValue = oldValue;
            this.NewValue = newValue;
        }

        public T OldValue { get; private set; }

        public T NewValue { get; private set; }
    }

    /// <summary>
    /// Selection change of the controls' selectors.
    /// </summary>
    public class RadSelectionChangedEventArgs : SelectionChangedEventArgs
    {
        public RadSelectionChangedEventArgs(RoutedEvent routedEvent, IList removedItems, IList addedItems)
            : base(routedEvent, removedItems, addedItems)
        {
        }
    }
}
