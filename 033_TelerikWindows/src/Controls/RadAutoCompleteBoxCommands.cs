/*
 * Lazily builds and caches the routed commands for the autocomplete box in a static array with one
 * slot per CommandId value. The RemoveItem property asks EnsureCommand, which checks that the id
 * fits the array. Under a lock on the array's SyncRoot, it creates the command once, using
 * localized text from GetUIText, and stores it. Later reads return that same instance.
 */
using System.Windows.Input;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Provides access to the routed commands for the RadAutoCompleteBox.
    /// </summary>
    public static class RadAutoCompleteBoxCommands
    {
        /// <summary>
        /// Sizes InternalCommands and bounds the ids EnsureCommand accepts, so it must equal the
        /// number of CommandId values.
        /// </summary>
        private const int CommandsCount = 1;

        #region CommandId enum

        private enum CommandId : byte
        {
            /// <summary>
            /// RemoveItem command ID.
            /// </summary>
            RemoveItem
        }

        #endregion CommandId enum

        #region RemoveItem

        /// <summary>
        /// Gets the command that removes an item.
        /// </summary>
        public static RoutedUICommand RemoveItem
        {
            get
            {
                return EnsureCommand(CommandId.RemoveItem);
            }
        }

        #endregion RemoveItem

        private static RoutedUICommand EnsureCommand(CommandId commandId)
        {
            int id = (byte)commandId;

            // An id outside the array yields null instead of an index exception.
            if (id < 0 || id >= CommandsCount)
            {
                return null;
            }

            lock (RadAutoCompleteBoxCommands.InternalCommands.SyncRoot)
            {
                if (RadAutoCompleteBoxCommands.InternalCommands[id] == null)
                {
                    // The command name is the enum member's name, for example "RemoveItem", and
                    // this class is its owner type.
                    var command = new RoutedUICommand(RadAutoCompleteBoxCommands.GetUIText(commandId), commandId.ToString(), typeof(RadAutoCompleteBoxCommands));
                    RadAutoCompleteBoxCommands.InternalCommands[id] = command;
                }
            }

            return RadAutoCompleteBoxCommands.InternalCommands[id];
        }

        private static string GetUIText(CommandId commandId)
        {
            string resourceName = string.Empty;
            switch (commandId)
            {
                case CommandId.RemoveItem:
                    resourceName = Telerik.Windows.Controls.LocalizationManager.GetString("RemoveItem");
                    break;
            }

            // A null lookup result becomes an empty string, so the command text is never null.
            return resourceName ?? string.Empty;
        }

        private readonly static RoutedUICommand[] InternalCommands = new RoutedUICommand[CommandsCount];
    }
}
