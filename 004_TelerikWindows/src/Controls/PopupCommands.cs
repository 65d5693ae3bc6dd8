using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Represents commands specific to the Popup class.
    /// </summary>
    public static class PopupCommands
    {
        static PopupCommands()
        {
            EventManager.RegisterClassHandler(typeof(Popup), PopupCommands.CloseEvent, new EventHandler<RoutedEventCommandEventArgs>(PopupCommands.OnClose));
        }

        /// <summary>
        /// Represents a routed event command which closes an open Popup.
        /// </summary>
        public static ICommand Close
        {
            get
            {
                return PopupCommands.closeCommand;
            }
        }

        /// <summary>
        /// Represents a routed event command which closes all open Popup instances.
        /// </summary>
        public static ICommand CloseAll
        {
            get
            {
                return PopupCommands.closeAllCommand;
            }
        }

        /// <summary>
        /// Both commands raise this one bubbling event; the boolean given to each command is what
        /// separates Close from CloseAll.
        /// </summary>
        internal static readonly RoutedEvent CloseEvent = EventManager.RegisterRoutedEvent(
            "Close",
            RoutingStrategy.Bubble,
            typeof(EventHandler<RoutedEventCommandEventArgs>),
            typeof(PopupCommands));

        private static ICommand closeCommand = new RoutedEventCommand(PopupCommands.CloseEvent, false);
        private static ICommand closeAllCommand = new RoutedEventCommand(PopupCommands.CloseEvent, true);

        /// <summary>
        /// The event bubbles from the popup's content to the popup: it closes, and only CloseAll
        /// goes on to the popups around it.
        /// </summary>
        private static void OnClose(object sender, RoutedEventCommandEventArgs e)
        {
            ((Popup)sender).SetCurrentValue(Popup.IsOpenProperty, false);
            e.Handled = !e.CloseAll;
        }
    }
}
