/*
 * Exposes the diagram's routed events as CLR event wrappers and holds the static command handlers
 * and default key bindings for its built-in commands. Each event accessor forwards subscribe and
 * unsubscribe calls to the routed-event store through AddHandler and RemoveHandler, so there is no
 * delegate field to keep in sync. Every command has a CanExecute/Executed pair that casts the
 * sender to RadDiagram, reads the selection or group services, and then calls a diagram method or
 * sets an item property. The edit commands only ever look at the first selected item, while
 * grouping, alignment and copy work on the whole selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Telerik.Windows.Controls.Diagrams;
using Telerik.Windows.Controls.Diagrams.Connections;
using Telerik.Windows.Controls.Diagrams.Primitives;
using Telerik.Windows.Diagrams.Core;
using Telerik.Windows.Diagrams.Core.Serialization;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// RadDiagram control is designed to read, represent, and interact with nodes and edges using flow charts, connections, layouts, shapes, animation, styles, UI, menus, tools, commands, etc.
    /// </summary>
    public partial class RadDiagram : Control, ISupportContainerGenerator<RadDiagramItem>, IThemable, IGraphInternal, ISerializable, ISupportManipulation
    {
        #region Events

        /// <summary>
        /// Occurs when a <see cref="RadDiagramItem" /> is rotated by the user.
        /// </summary>
        public event EventHandler<RotateRoutedEventArgs> Rotate
        {
            // Adding through the routed-event system means handlers attached here and handlers
            // attached by routed-event name share one list, so removing through either path works.
            add { AddHandler(RotateEvent, value); }
            remove { RemoveHandler(RotateEvent, value); }
        }

        /// <summary>
        /// Occurs when the selection state of some item in the diagram has changed.
        /// </summary>
        public event SelectionChangedEventHandler SelectionChanged
        {
            add { AddHandler(SelectionChangedEvent, value); }
            remove { RemoveHandler(SelectionChangedEvent, value); }
        }

        /// <summary>
        /// Occurs when the selection state of some item in the diagram has changing.
        /// </summary>
        public event SelectionChangedEventHandler PreviewSelectionChanged
        {
            // Pairs with SelectionChanged: both use the same handler type, with this one routed
            // under a separate event identifier.
            add { AddHandler(PreviewSelectionChangedEvent, value); }
            remove { RemoveHandler(PreviewSelectionChangedEvent, value); }
        }

        /// <summary>
        /// Occurs when the position of an item has changed.
        /// </summary>
        public event EventHandler<PositionChangedRoutedEventArgs> PositionChanged
        {
            add { AddHandler(PositionChangedEvent, value); }
            remove { RemoveHandler(PositionChangedEvent, value); }
        }

        /// <summary>
        /// Occurs when the zoom level is being changed.
        /// </summary>
        public event EventHandler<DiagramZoomEventArgs> PreviewZoom
        {
            // Pairs with ZoomChanged, which carries the old and new double zoom values, while this
            // one carries DiagramZoomEventArgs.
            add { AddHandler(PreviewZoomEvent, value); }
            remove { RemoveHandler(PreviewZoomEvent, value); }
        }

        /// <summary>
        /// Occurs when the zoom level has changed.
        /// </summary>
        public event EventHandler<Telerik.Windows.RadRoutedPropertyChangedEventArgs<double>> ZoomChanged
        {
            add { AddHandler(ZoomChangedEvent, value); }
            remove { RemoveHandler(ZoomChangedEvent, value); }
        }

        /// <summary>
        /// Occurs when user completes manipulations with connections.
        /// </summary>
        public event EventHandler<ManipulationRoutedEventArgs> ConnectionManipulationCompleted
        {
            add { AddHandler(ConnectionManipulationCompletedEvent, value); }
            remove { RemoveHandler(ConnectionManipulationCompletedEvent, value); }
        }

        /// <summary>
        /// Occurs when user start manipulating with connections.
        /// </summary>
        public event EventHandler<ManipulationRoutedEventArgs> ConnectionManipulationStarted
        {
            add { AddHandler(ConnectionManipulationStartedEvent, value); }
            remove { RemoveHandler(ConnectionManipulationStartedEvent, value); }
        }

        /// <summary>
        /// Occurs when the diagram layout is completed;
        /// </summary>
        public event RoutedEventHandler DiagramLayoutComplete
        {
            add { AddHandler(DiagramLayoutCompletedEvent, value); }
            remove { RemoveHandler(DiagramLayoutCompletedEvent, value); }            
        }

        /// <summary>
        /// Occurs when the user clicks on some <see cref="AdditionalContentInfo"/> item's additional button  of a <see cref="RadDiagramItem"/>.
        /// </summary>
        public event EventHandler<AdditionalContentActivatedEventArgs> PreviewAdditionalContentActivated
        {
            add { AddHandler(PreviewAdditionalContentActivatedEvent, value); }
            remove { RemoveHandler(PreviewAdditionalContentActivatedEvent, value); }
        }

        /// <summary>
        /// Occurs when the user clicks on some <see cref="AdditionalContentInfo"/> item's additional button of a <see cref="RadDiagramItem"/> element.
        /// </summary>
        public event EventHandler<AdditionalContentActivatedEventArgs> AdditionalContentActivated
        {
            add { AddHandler(AdditionalContentActivatedEvent, value); }
            remove { RemoveHandler(AdditionalContentActivatedEvent, value); }
        }

        #endregion
               
        #region DiagramCommands

        /// <summary>
        /// Returns a new list on every call, so each caller gets its own InputBinding instances.
        /// Nudge is bound eight times, once for each arrow key, with Ctrl giving "Right", "Down",
        /// "Left" or "Up" and Ctrl+Shift adding ";Large" (for example "Up;Large") as the
        /// CommandParameter string passed to the Nudge handler.
        /// </summary>
        private static List<InputBinding> GetInputBindings()
        {
            var bindings = new List<InputBinding>
            {
                new KeyBinding(DiagramCommands.Cut, new KeyGesture(Key.X, ModifierKeys.Control)),                
                new KeyBinding(DiagramCommands.Copy, new KeyGesture(Key.C, ModifierKeys.Control)),
                new KeyBinding(DiagramCommands.Paste, new KeyGesture(Key.V, ModifierKeys.Control)),
                new KeyBinding(DiagramCommands.Undo, new KeyGesture(Key.Z, ModifierKeys.Control)),
                new KeyBinding(DiagramCommands.Redo, new KeyGesture(Key.Y, ModifierKeys.Control)),
                new KeyBinding(DiagramCommands.SelectAll, new KeyGesture(Key.A, ModifierKeys.Control)),
                new KeyBinding(DiagramCommands.CancelEdit, new KeyGesture(Key.Escape)),
                new KeyBinding(DiagramCommands.Delete, new KeyGesture(Key.Delete)),
                new KeyBinding(DiagramCommands.BeginEdit, new KeyGesture(Key.F2)),
                new KeyBinding(DiagramCommands.CommitEdit, new KeyGesture(Key.Return)),
                new KeyBinding(DiagramCommands.Group, new KeyGesture(Key.G, ModifierKeys.Control)),
                new KeyBinding(DiagramCommands.Ungroup, new KeyGesture(Key.U, ModifierKeys.Control)),
                new KeyBinding(DiagramCommands.Duplicate, new KeyGesture(Key.D, ModifierKeys.Control)),
                new KeyBinding(DiagramCommands.Nudge, new KeyGesture(Key.Right,ModifierKeys.Control)){CommandParameter = "Right"},
                new KeyBinding(DiagramCommands.Nudge, new KeyGesture(Key.Right,ModifierKeys.Control|ModifierKeys.Shift)){CommandParameter = "Right;Large"},
                new KeyBinding(DiagramCommands.Nudge, new KeyGesture(Key.Down,ModifierKeys.Control)){CommandParameter = "Down"},
                new KeyBinding(DiagramCommands.Nudge, new KeyGesture(Key.Down,ModifierKeys.Control|ModifierKeys.Shift)){CommandParameter = "Down;Large"},
                new KeyBinding(DiagramCommands.Nudge, new KeyGesture(Key.Left,ModifierKeys.Control)){CommandParameter = "Left"},
                new KeyBinding(DiagramCommands.Nudge, new KeyGesture(Key.Left,ModifierKeys.Control|ModifierKeys.Shift)){CommandParameter = "Left;Large"},
                new KeyBinding(DiagramCommands.Nudge, new KeyGesture(Key.Up,ModifierKeys.Control)){CommandParameter = "Up"},
                new KeyBinding(DiagramCommands.Nudge, new KeyGesture(Key.Up,ModifierKeys.Control|ModifierKeys.Shift)){CommandParameter = "Up;Large"}
            };

            return bindings;
        }

        /// <summary>
        /// BeginEdit is enabled only when something is selected and the first selected item can
        /// enter edit mode. If the first selected object is not a RadDiagramItem, CanExecute is
        /// left at the value it already had.
        /// </summary>
        static void OnBeginEditCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            RadDiagram diagram = sender as RadDiagram;
            if (diagram != null)
            {
                // The empty-selection check reads diagram.SelectedItems, while the item is then
                // taken from SelectionService.SelectedItems.
                if (!diagram.SelectedItems.Any())
                {
                    e.CanExecute = false;
                    return;
                }

                RadDiagramItem item = diagram.SelectionService.SelectedItems.FirstOrDefault() as RadDiagramItem;
                if (item != null)
                {
                    // Plain content such as a string can always be edited, but content that is
                    // itself a UIElement needs an EditTemplate. For example, a string gives true,
                    // and a Button with no EditTemplate gives false.
                    var canEditContent = !(item.Content is UIElement) || item.EditTemplate != null;
                    // All five conditions must hold. An item already in edit mode gives false, so
                    // pressing F2 twice does not start editing again.
                    e.CanExecute = item.IsEnabled && item.IsInEditMode == false && diagram.IsEditable && item.IsEditable && canEditContent;                    
                }
            }
        }

        static void OnBeginEditExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            RadDiagram diagram = sender as RadDiagram;
            if (diagram != null)
            {
                RadDiagramItem item = diagram.SelectionService.SelectedItems.FirstOrDefault() as RadDiagramItem;
                if (item != null)
                {
                    // Setting the flag is the whole action here; whatever happens when edit mode
                    // starts is driven by the item's property.
                    item.IsInEditMode = true;
                }
            }
        }

        /// <summary>
        /// CancelEdit is enabled only while the first selected RadDiagramItem is in edit mode. An
        /// empty selection disables it outright.
        /// </summary>
        static void OnCancelEditCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            RadDiagram diagram = sender as RadDiagram;
            if (diagram != null)
            {
                if (!diagram.SelectedItems.Any())
                {
                    e.CanExecute = false;
                    return;
                }

                RadDiagramItem item = diagram.SelectionService.SelectedItems.FirstOrDefault() as RadDiagramItem;
                if (item != null)
                {
                    e.CanExecute = item.IsInEditMode;
                }
            }
        }

        static void OnCancelEditExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            RadDiagram diagram = sender as RadDiagram;
            if (diagram != null)
            {
                RadDiagramItem item = diagram.SelectionService.SelectedItems.FirstOrDefault() as RadDiagramItem;
                if (item != null)
                {
                    // Cancelling goes through CancelEdit(), whereas committing only clears
                    // IsInEditMode, so the two paths differ in what the item does.
                    item.CancelEdit();
                }
            }
        }

        static void OnCommitEditCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            RadDiagram diagram = sender as RadDiagram;
            if (diagram != null)
            {
                if (!diagram.SelectedItems.Any())
                {
                    e.CanExecute = false;
                    return;
                }

                RadDiagramItem item = diagram.SelectionService.SelectedItems.FirstOrDefault() as RadDiagramItem;
                if (item != null)
                {
                    // Same rule as CancelEdit: Return commits only while the first selected item
                    // is being edited.
                    e.CanExecute = item.IsInEditMode;
                }
            }
        }

        static void OnCommitEditExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            RadDiagram diagram = sender as RadDiagram;
            if (diagram != null)
            {
                RadDiagramItem item = diagram.SelectionService.SelectedItems.FirstOrDefault() as RadDiagramItem;
                if (item != null)
                {
                    // Committing is done by clearing the edit-mode flag, in contrast to the
                    // explicit CancelEdit() call in the cancel handler.
                    item.IsInEditMode = false;
                }
            }
        }

        static void OnCanSelectAllCommandExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            RadDiagram diagram = sender as RadDiagram;
            if (diagram != null)
            {
                // Only shapes are counted, so a diagram that holds only connections cannot run
                // Select All from this command.
                e.CanExecute = diagram.Shapes.Count > 0;
            }
        }

        static void OnSelectAllCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            RadDiagram diagram = sender as RadDiagram;
            if (diagram != null)
            {
                diagram.SelectAll();
            }
        }

        static void OnCanGroupCommandExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var diagram = sender as RadDiagram;
            if (diagram != null)
            {
                // Flattens every selected group into all of its nested items and removes
                // duplicates, so members of a selected group are not grouped a second time on
                // their own.
                IDiagramItem[] removingItems = diagram.GroupService.SelectedGroups.SelectMany(g => g.GetItemsRecursively()).Distinct().ToArray();
                // The candidates are the selected groups plus the selected items that are not
                // inside them, and Union drops duplicates. Example: group G containing A and B,
                // with G, A, B and C selected, gives removingItems {A, B} and items {G, C}, a
                // count of 2, so the command is enabled. Selecting only G and its members gives
                // {G}, a count of 1, so it is disabled.
                var items = diagram.GroupService.SelectedGroups.OfType<IGroupable>().Union(diagram.SelectionService.SelectedItems.Except(removingItems));

                // At least two distinct groupable entries are needed for grouping to produce a new
                // group.
                e.CanExecute = items.Count() > 1;
            }
        }

        static void OnGroupCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var diagram = sender as RadDiagram;
            if (diagram != null)
            {
                IDiagramItem[] removingItems = diagram.GroupService.SelectedGroups.SelectMany(g => g.GetItemsRecursively()).Distinct().ToArray();
                // Repeats the candidate calculation from the CanExecute handler so the same set is
                // grouped, here reading the selection through diagram.Services.
                IEnumerable<IGroupable> items = diagram.GroupService.SelectedGroups.OfType<IGroupable>().Union(diagram.Services.SelectionService.SelectedItems.Except(removingItems));

                var group = diagram.Group(null, true, items.ToArray());
                // The new group is selected right after it is created.
                group.IsSelected = true;
            }
        }

        static void OnCanUngroupCommandExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var diagram = sender as RadDiagram;
            if (diagram != null)
            {
                // Enabled as soon as at least one group is selected, whatever else is in the
                // selection.
                e.CanExecute = diagram.GroupService.SelectedGroups.Any();
            }
        }

        static void OnUngroupCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var diagram = sender as RadDiagram;
            if (diagram != null && diagram.SelectionService != null)
            {
                // All selected groups are materialized into one array and ungrouped in a single
                // call.
                diagram.Ungroup(true, diagram.GroupService.SelectedGroups.ToArray());
            }
        }

        static void OnExportCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var diagram = sender as RadDiagram;
            if (diagram != null)
            {
                // A missing parameter falls back to "PNG"; any other parameter object is passed on
                // as its ToString() text.
                string format = e.Parameter != null ? e.Parameter.ToString() : "PNG";
                diagram.Export(format);
            }
        }

        static void OnCanAlignCommandExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var diagram = sender as RadDiagram;
            if (diagram != null)
            {
                // Only selected shapes are counted, so at least two shapes are needed and selected
                // connections do not help.
                e.CanExecute = diagram.SelectionService.SelectedShapes.Count() > 1;
            }
        }

        static void OnAlignCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var diagram = sender as RadDiagram;
            if (diagram != null)
            {
                Alignment alignment = Alignment.Bottom;
                // Enum.TryParse is case-sensitive here and sets the out value to the enum default
                // when it fails, which is why the else branch passes Bottom explicitly. For
                // example, "Left" aligns left, while "left" or a null parameter aligns to the
                // bottom.
                if (e.Parameter != null && Enum.TryParse<Alignment>(e.Parameter.ToString(), out alignment))
                {
                    diagram.controller.AlignShapes(alignment, diagram.SelectionService.SelectedShapes);
                }
                else
                {
                    diagram.controller.AlignShapes(Alignment.Bottom, diagram.SelectionService.SelectedShapes);
                }
            }
        }

        static void OnCanSnapCommandExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var diagram = sender as RadDiagram;
            // Enabled when at least one shape is selected.
            e.CanExecute = diagram.SelectionService.SelectedShapes.Count() > 0;
        }

        static void OnSnapCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var diagram = sender as RadDiagram;
            if (diagram != null)
            {
                // Snaps only the selected shapes, through the diagram's controller.
                diagram.controller.SnapShapes(diagram.SelectionService.SelectedShapes);
            }
        }

        static void OnGridVisibilityCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var diagram = sender as RadDiagram;
            if (diagram != null)
            {
                // Each run flips the background surface visibility, so running it twice restores
                // the original state.
                diagram.IsBackgroundSurfaceVisible = !diagram.IsBackgroundSurfaceVisible;
            }
        }

        static void OnCanGridVisibilityCommandExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The grid toggle is always available, even when the sender is not a diagram.
            e.CanExecute = true;
        }

        static void OnCanAutoFitCommandExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var diagram = sender as RadDiagram;
            if (diagram != null)
            {
                // AutoFit is enabled for any diagram, even an empty one.
                e.CanExecute = true;
            }
        }

        static void OnAutoFitCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var diagram = sender as RadDiagram;
            if (diagram != null)
            {
                diagram.AutoFit();
            }
        }

        static void OnCanCopyCommandExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var diagram = sender as RadDiagram;
            if (diagram != null)
            {
                // All() returns true for an empty selection, so the count check on the next line
                // is what disables Copy when nothing is selected. Each selected item is cast
                // directly to ISupportManipulation, so an item that does not implement it throws
                // InvalidCastException.
                bool allowCopy = diagram.SelectionService.SelectedItems.All(d => ((ISupportManipulation)d).AllowCopy == true);
                e.CanExecute = diagram.SelectionService.SelectedItemsCount > 0 && allowCopy;
            }
        }

        static void OnCanLayoutCommandExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var diagram = sender as RadDiagram;
            if (diagram != null)
            {
                // Layout needs at least one shape; connections alone do not enable it.
                e.CanExecute = diagram.Shapes.Count > 0;
            }
        }

        static void OnLayoutCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var diagram = sender as RadDiagram;
            if (diagram != null)
            {
                // Always runs a Sugiyama layout with null settings and ignores the command
                // parameter.
                diagram.Layout(LayoutType.Sugiyama, null);
            }
        }

        static void OnCopyCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var diagram = sender as RadDiagram;
            if (diagram != null)
            {
                diagram.Copy();
            }
        }

        static void OnCanPasteCommandExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var diagram = sender as RadDiagram;
            if (diagram != null)
            {
                // Enabled unless some selected item has AllowPaste set to false. An empty
                // selection therefore enables Paste, because Any() on an empty set is false.
                bool allowPaste = diagram.SelectionService.SelectedItems.Any(d => ((ISupportManipulation)d).AllowPaste == false) == false;
                e.CanExecute = allowPaste;
            }
        }

        static void OnPasteCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var diagram = sender as RadDiagram;
            if (diagram != null)
            {
                diagram.Paste();
            }
        }

        static void OnCanDeleteCommandExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var diagram = sender as RadDiagram;
            if (diagram != null)
            {
                // The static handler only checks the sender type; the actual decision is made by
                // the instance method, which receives the original sender and arguments.
                diagram.OnCanExecuteDeleteCommandOverride(sender, e);
            }            
        }

        static void OnDeleteCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var diagram = sender as RadDiagram;
            if (diagram != null)
            {
                // Execution is passed to the instance method in the same way as the CanExecute
                // handler, with the original sender and arguments.
                diagram.OnDeleteCommandExecutedOverride(sender, e);              
            }            
        }

        #endregion
    }
}
