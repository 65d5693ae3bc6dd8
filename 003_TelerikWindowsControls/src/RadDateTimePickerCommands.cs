/*
 * Lazily creates and caches the picker's routed UI commands, with one array slot per CommandId
 * value and SetToday as the only one. The first read of a command property builds it under a lock,
 * with localized display text. Later reads return the same cached instance.
 */
using System.Text;
using System.Windows.Input;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Contains a number of command helpers for the DateTimePicker control.
    /// </summary>
    public static class RadDateTimePickerCommands
    {
        private enum CommandId : byte
        {
            SetToday,
        }

        /// <summary>
        /// Must equal the number of CommandId members, because each member's numeric value indexes
        /// InternalCommands.
        /// </summary>
        private const int CommandsCount = 1;

        private static readonly RoutedUICommand[] InternalCommands = new RoutedUICommand[CommandsCount];

        /// <summary>
        /// Gets a <see cref="RoutedUICommand"/> that, when invoked, sets the current date to today.
        /// </summary>
        public static RoutedUICommand SetToday
        {
            get
            {
                return RadDateTimePickerCommands.EnsureCommand(CommandId.SetToday);
            }
        }

        private static RoutedUICommand EnsureCommand(CommandId commandId)
        {
            int commandIndex = (byte)commandId;

            // An id outside the array yields null instead of throwing.
            if (commandIndex < 0 || commandIndex >= CommandsCount)
            {
                return null;
            }

            // The lock keeps two threads from each creating a different instance for the same
            // slot.
            lock (InternalCommands.SyncRoot)
            {
                if (InternalCommands[commandIndex] == null)
                {
                    RoutedUICommand command = new RoutedUICommand(GetUIText(commandId), commandId.ToString(), typeof(RadDateTimePickerCommands));
                    InternalCommands[commandIndex] = command;
                }
            }

            return InternalCommands[commandIndex];
        }

        private static string GetUIText(CommandId commandId)
        {
            string result = string.Empty;
            switch (commandId)
            {
                case CommandId.SetToday:
                    result = LocalizationManager.GetString("SetToday");
                    break;
                default:
                    break;
            }

            // A missing localized string, or an id that falls to the default case, becomes an
            // empty display text.
            if (result == null)
            {
                result = string.Empty;
            }

            return result;
        }
    }
}
