using System;
using System.Windows;
using System.Windows.Input;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Represents commands specific to the Popup class.
    /// </summary>
    public static class PopupCommands
    {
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
    }
}
