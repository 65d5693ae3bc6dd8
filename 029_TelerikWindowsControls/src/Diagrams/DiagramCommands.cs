using System;
using System.Windows;
using System.Windows.Input;

namespace Telerik.Windows.Controls.Diagrams
{
    /// <summary>
    /// Represents the RadDiagram command collection.
    /// </summary>
    public static class DiagramCommands
    {
        /// <summary>
        /// Initializes static members of the <see cref="DiagramCommands"/> class. 
        /// </summary>
        static DiagramCommands()
        {
            // Every command is created once, when the type is first used. Handlers recognise a
            // command by its instance, so these must never be replaced after startup.
            Align = new RoutedUICommand("Aligns the selected shapes", "Align", typeof(DiagramCommands));
            Snap = new RoutedUICommand("Snaps the selected shapes", "Snap", typeof(DiagramCommands));
            AutoFit = new RoutedUICommand("Centers and zooms out the diagram to display all items", "AutoFit", typeof(DiagramCommands));
            Layout = new RoutedUICommand("Organizes the diagram automatically", "Layout", typeof(DiagramCommands));
            Copy = new RoutedUICommand("Copies selected diagram items", "Copy", typeof(DiagramCommands));
            Paste = new RoutedUICommand("Pastes selected diagram items", "Paste", typeof(DiagramCommands));
            Delete = new RoutedUICommand("Deletes selected diagram items", "Delete", typeof(DiagramCommands));
            Cut = new RoutedUICommand("Cuts selected diagram items", "Cut", typeof(DiagramCommands));
            Undo = new RoutedUICommand("Undoes the last action", "Undo", typeof(DiagramCommands));
            Redo = new RoutedUICommand("Redoes the last action", "Redo", typeof(DiagramCommands));
            BringToFront = new RoutedUICommand("Brings to front selected diagram items", "BringToFront", typeof(DiagramCommands));
            BringForward = new RoutedUICommand("Brings forward selected diagram items", "BringForward", typeof(DiagramCommands));
            SendToBack = new RoutedUICommand("Sends to back selected diagram items", "SendToBack", typeof(DiagramCommands));
            SendBackward = new RoutedUICommand("Sends backward selected diagram items", "SendBackward", typeof(DiagramCommands));
            Save = new RoutedUICommand("Save the current diagram", "Save", typeof(DiagramCommands));
            Clear = new RoutedUICommand("Clears the diagram", "Clear", typeof(DiagramCommands));
            Open = new RoutedUICommand("Opens a saved diagram", "Open", typeof(DiagramCommands));
            BeginEdit = new RoutedUICommand("Begins editing diagram item", "BeginEdit", typeof(DiagramCommands));
            CommitEdit = new RoutedUICommand("Commits the edited changes", "CommitEdit", typeof(DiagramCommands));
            CancelEdit = new RoutedUICommand("Cancels the edited changes", "CancelEdit", typeof(DiagramCommands));
            SelectAll = new RoutedUICommand("Selects all shapes in the diagram", "SelectAll", typeof(DiagramCommands));
            Group = new RoutedUICommand("Groups the selected items", "Group", typeof(DiagramCommands));
            Ungroup = new RoutedUICommand("Ungroups the selected groups.", "Ungroup", typeof(DiagramCommands));
            // The name argument is the identifier that input bindings and lookups use. The text
            // before it is only a description.
            SwitchGridVisibility = new RoutedUICommand("Hides or shows the background grid.", "SwitchGridVisibility", typeof(DiagramCommands));
            Load = new RoutedUICommand("Loads a diagram.", "Load", typeof(DiagramCommands));
            Export = new RoutedUICommand("Export a diagram.", "Export", typeof(DiagramCommands));
            Nudge = new RoutedUICommand("Nudges the selected items.", "Nudge", typeof(DiagramCommands));
            Duplicate = new RoutedUICommand("Duplicates the selected items.", "Duplicate", typeof(DiagramCommands));
        }

        /// <summary>
        /// Gets the align command.
        /// </summary>
        public static RoutedUICommand Align
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the switch grid visibility command.
        /// </summary>
        public static RoutedUICommand SwitchGridVisibility
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the snap command.
        /// </summary>
        public static RoutedUICommand Snap
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the auto fit command.
        /// </summary>
        public static RoutedUICommand AutoFit
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the copy command.
        /// </summary>
        public static RoutedUICommand Copy
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the layout command.
        /// </summary>
        public static RoutedUICommand Layout
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the paste command.
        /// </summary>
        public static RoutedUICommand Paste
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the delete command.
        /// </summary>
        public static RoutedUICommand Delete
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the cut command.
        /// </summary>
        public static RoutedUICommand Cut
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the undo command.
        /// </summary>
        public static RoutedUICommand Undo
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the redo command.
        /// </summary>
        public static RoutedUICommand Redo
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the bring to front command.
        /// </summary>
        public static RoutedUICommand BringToFront
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the bring forward command.
        /// </summary>
        public static RoutedUICommand BringForward
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the send to back command.
        /// </summary>
        public static RoutedUICommand SendToBack
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the send backward command.
        /// </summary>
        public static RoutedUICommand SendBackward
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the save command.
        /// </summary>
        public static RoutedUICommand Save
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the clear command.
        /// </summary>
        public static RoutedUICommand Clear
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the open command.
        /// </summary>
        public static RoutedUICommand Open
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the begin edit instance.
        /// </summary>
        public static RoutedUICommand BeginEdit
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the commit edit instance.
        /// </summary>
        public static RoutedUICommand CommitEdit
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the cancel edit instance.
        /// </summary>
        public static RoutedUICommand CancelEdit
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the select all instance.
        /// </summary>
        public static RoutedUICommand SelectAll
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the group command.
        /// </summary>
        public static RoutedUICommand Group
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the ungroup command.
        /// </summary>
        public static RoutedUICommand Ungroup
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the nudge command.
        /// </summary>
        public static RoutedUICommand Nudge
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the duplicate command.
        /// </summary>
        public static RoutedUICommand Duplicate
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the load command.
        /// </summary>
        public static RoutedUICommand Load
        {
            get;
            private set;
        }

        /// <summary>
        /// Print is never assigned in the static constructor, so it always returns null. The
        /// obsolete attribute sends callers to the extension commands instead.
        /// </summary>
        [Obsolete("Use Print command in the Telerik.Windows.Controls.Diagrams.Extensions.DiagramExtensionCommands class", false)]
        public static RoutedUICommand Print
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the export command.
        /// </summary>
        public static RoutedUICommand Export
        {
            get;
            private set;
        }
    }
}
