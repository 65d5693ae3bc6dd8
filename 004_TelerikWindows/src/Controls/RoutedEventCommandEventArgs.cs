/*
 * Carries a command parameter and a close-all flag along with a routed event, and calls handlers
 * as EventHandler<RoutedEventCommandEventArgs>.
 */
using System.Windows;
namespace Telerik.Windows.Controls
{
    internal sealed class RoutedEventCommandEventArgs : RadRoutedEventArgs
    {
        internal RoutedEventCommandEventArgs(RoutedEvent routedEvent, object parameter, bool closeAllEvent)
            : base(routedEvent)
        {
            this.CommandParameter = parameter;
            this.CloseAll = closeAllEvent;
        }

        protected override void InvokeEventHandler(System.Delegate genericHandler, object target)
        {
            var handler = (System.EventHandler<RoutedEventCommandEventArgs>) genericHandler;
            // A handler of another delegate type fails the cast above, and a target that is not a
            // DependencyObject reaches the handler as null.
            handler(target as DependencyObject, this);
        }

        public object CommandParameter { get; private set; }
        public bool CloseAll { get; private set; }
    }
}
