/*
 * Connects the diagram's routed commands to a RadDiagram and supplies the containers that display
 * its items. RegisterCommands binds each DiagramCommands command to a static CanExecute/Executed
 * pair for the whole RadDiagram class, and then registers the input bindings. Each handler finds
 * the diagram by casting the sender. It then checks or acts on the SelectionService, the
 * UndoRedoService, the controller or the diagram's own methods. Nudge parameters are parsed into a
 * Point offset that follows the snap grid. The explicit ISupportContainerGenerator members forward
 * to protected virtual overrides, so a subclass can change how shape, text, container and
 * connection containers are created, prepared and cleaned.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Diagrams;
using Telerik.Windows.Controls.Diagrams.Primitives;
using Telerik.Windows.Diagrams.Core;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Represents a surface for displaying and manipulating interconnected objects. 
    /// </summary>
    public partial class RadDiagram : Control, ISupportContainerGenerator<RadDiagramItem>, IThemable, IGraphInternal, IGraph, ISerializable, ISupportManipulation
    {
        /// <summary>
        /// When the sender is not a RadDiagram, CanExecute is never set and keeps the default false
        /// of CanExecuteRoutedEventArgs. The other sender-casting CanExecute handlers below work
        /// the same way.
        /// </summary>
        private static void OnCanCutCommandExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var diagram = sender as RadDiagram;
            if (diagram != null)
            {
                // "allowCut" is true when no selected item forbids cutting. For an empty selection it is
                // also true, so the count check on the next line is what disables the command in
                // that case.
                var allowCut = diagram.SelectionService.SelectedItems.Any(d => !d.AllowCut) == false;
                e.CanExecute = diagram.SelectionService.SelectedItemsCount > 0 && allowCut;
            }
        }

        /// <summary>
        /// Save, Open, Clear and Load report the command as available for any sender and any
        /// selection. Whether anything happens is left entirely to the matching Executed handler.
        /// </summary>
        private static void OnCanSaveDiagramCommandExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private static void OnCanOpenDiagramCommandExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private static void OnCanClearDiagramCommandExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private static void OnCanLoadDiagramCommandExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Nudge is always available, even with nothing selected. The offset is computed in
        /// OnNudgeCommandExecuted and handed to controller.Nudge without any selection check here.
        /// </summary>
        private static void OnNudgeCommandExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Duplicate is likewise always available, so diagram.Duplicate is called even when the
        /// selection is empty.
        /// </summary>
        private static void OnDuplicateCommandExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Cut is only reachable after OnCanCutCommandExecute has seen a non-empty selection in
        /// which no item has AllowCut set to false.
        /// </summary>
        private static void OnCutCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var diagram = sender as RadDiagram;
            if (diagram != null)
            {
                diagram.Cut();
            }
        }

        /// <summary>
        /// Undo availability follows UndoRedoService.CanUndo. The command therefore turns on and
        /// off as the undo history changes, each time WPF re-queries CanExecute.
        /// </summary>
        private static void OnCanUndoCommandExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var diagram = sender as RadDiagram;
            if (diagram != null)
            {
                e.CanExecute = diagram.UndoRedoService.CanUndo();
            }
        }

        private static void OnUndoCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var diagram = sender as RadDiagram;
            if (diagram != null)
            {
                diagram.UndoRedoService.Undo(null);
            }
        }

        private static void OnCanRedoCommandExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var diagram = sender as RadDiagram;
            if (diagram != null)
            {
                e.CanExecute = diagram.UndoRedoService.CanRedo();
            }
        }

        private static void OnRedoCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var diagram = sender as RadDiagram;
            if (diagram != null)
            {
                diagram.UndoRedoService.Redo();
            }
        }

        /// <summary>
        /// Shared by BringToFront, BringForward, SendBackward and SendToBack. All four z-order
        /// commands need at least one selected item and do not check any per-item permission.
        /// </summary>
        private static void OnCanChangeZIndexCommandExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var diagram = sender as RadDiagram;
            if (diagram != null)
            {
                e.CanExecute = diagram.SelectionService.SelectedItemsCount > 0;
            }
        }

        /// <summary>
        /// The current selection collection is passed to the controller as it stands. Only
        /// BringToFront passes the extra true argument.
        /// </summary>
        private static void OnBringToFrontCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var diagram = sender as RadDiagram;
            if (diagram != null)
            {
                diagram.controller.BringToFront(diagram.SelectionService.SelectedItems, true);
            }
        }

        private static void OnBringForwardCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var diagram = sender as RadDiagram;
            if (diagram != null)
            {
                diagram.controller.BringForward(diagram.SelectionService.SelectedItems);
            }
        }

        private static void OnSendBackwardCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var diagram = sender as RadDiagram;
            if (diagram != null)
            {
                diagram.controller.SendBackward(diagram.SelectionService.SelectedItems);
            }
        }

        private static void OnDuplicateCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var diagram = sender as RadDiagram;
            if (diagram != null)
            {
                diagram.Duplicate();
            }
        }

        /// <summary>
        /// The command parameter is turned into text through ToString, so a string, an enum value
        /// or any other object can be given. A null parameter becomes null, which GetNudgeValue
        /// treats as a default step to the right.
        /// </summary>
        private static void OnNudgeCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var diagram = sender as RadDiagram;
            var offset = GetNudgeValue(e.Parameter == null ? null : e.Parameter.ToString(), diagram);
            if (diagram != null)
            {
                diagram.controller.Nudge(offset);
            }
        }

        /// <summary>
        /// Turns text such as "Right", "Left;15", "Top;Small" or "Bottom;Large" into a Point
        /// offset. Exactly one of X and Y is non-zero, except when a snapped amount rounds down to
        /// zero. Malformed text throws instead of returning a zero offset.
        /// </summary>
        private static Point GetNudgeValue(string parameter, RadDiagram diagram)
        {
            // Null or empty text becomes "Right". The recursive call has no ';', so it is
            // rewritten again as "right;small", a small step to the right.
            if (string.IsNullOrEmpty(parameter))
            {
                return GetNudgeValue("Right", diagram);
            }

            // The whole string is trimmed and lowercased with the invariant culture, so
            // "TOP;SMALL" matches the keyword cases below. Spaces around the ';' are not removed.
            var nudgeText = parameter.Trim().ToLower(CultureInfo.InvariantCulture);
            // Text without a ';' is read as a direction alone and is sent back through the
            // small-step form at the end of the method.
            if (nudgeText.Contains(";"))
            {
                var parts = nudgeText.Split(new[] { ';' });
                // Exactly one ';' is accepted. "left;15;3" throws below. "left;" splits into
                // "left" and an empty amount, which matches no keyword, fails double.TryParse and
                // throws.
                if (parts.Length == 2)
                {
                    Direction direction;

                    // The Enum.TryParse overload used here is case-sensitive, which is why the
                    // lowercased direction has its first letter upper-cased first. Enum.TryParse
                    // also accepts numeric text, so "2;small" parses to whatever Direction value 2
                    // is.
                    var directionText = Utils.UppercaseFirstLetter(parts[0]);
                    var amountText = parts[1];
                    if (!Enum.TryParse(directionText, out direction))
                    {
                        throw new InvalidOperationException("The specified nudge parameter is not valid. Use e.g. 'Right' 'Left;15' or 'Top;Small'.");
                    }

                    double xSign;
                    double ySign;

                    // The two values set here are unit multipliers, not distances. "xSign" is the X
                    // sign and "ySign" is the Y sign. Exactly one of them is non-zero for each
                    // direction.
                    switch (direction)
                    {
                        case Direction.Top:
                            {
                                xSign = 0;
                                ySign = -1;
                                break;
                            }
                        case Direction.Bottom:
                            {
                                xSign = 0;
                                ySign = 1;
                                break;
                            }
                        case Direction.Right:
                            {
                                xSign = 1;
                                ySign = 0;
                                break;
                            }
                        case Direction.Left:
                            {
                                xSign = -1;
                                ySign = 0;
                                break;
                            }
                        // Reached by any parsed Direction value other than the four handled here,
                        // including numeric text that maps to no handled member. Such input throws
                        // ArgumentOutOfRangeException, while other bad input throws
                        // InvalidOperationException.
                        default:
                            throw new ArgumentOutOfRangeException("parameter", "The specified nudge parameter is not valid. Use e.g. 'Right' 'Left;15' or 'Top;Small'.");
                    }

                    // The keywords are compared with the lowercased amount text. " small" with a
                    // leading space does not match and falls through to numeric parsing, which
                    // fails.
                    switch (amountText)
                    {
                        case "small":
                            {
                                // A small step is one grid cell when snapping is on. For example,
                                // with SnapX 20 "right;small" gives (20, 0). With snapping off it
                                // is 5 units, so "top;small" gives (0, -5).
                                if (diagram.IsSnapToGridEnabled)
                                {
                                    return new Point(xSign * diagram.SnapX, ySign * diagram.SnapY);
                                }
                                else
                                {
                                    return new Point(xSign * 5, ySign * 5);
                                }
                            }
                        // A large step is ten small steps. With SnapY 20 "bottom;large" gives (0,
                        // 200). With snapping off "left;large" gives (-50, 0).
                        case "large":
                            {
                                if (diagram.IsSnapToGridEnabled)
                                {
                                    return new Point(xSign * 10 * diagram.SnapX, ySign * 10 * diagram.SnapY);
                                }
                                else
                                {
                                    return new Point(xSign * 10 * 5, ySign * 10 * 5);
                                }
                            }
                    }

                    // Any other amount must be a number. double.TryParse here uses the current
                    // culture and allows leading and trailing whitespace, so "left; 15" parses. A
                    // decimal separator that does not fit the current culture fails and throws.
                    double amount;

                    if (!double.TryParse(amountText, out amount))
                    {
                        throw new InvalidOperationException("The specified nudge parameter is not valid. Use e.g. 'Right' 'Left;15' or 'Top;Small'.");
                    }

                    // A snapped amount is rounded down to whole grid cells. For example, with
                    // SnapX 10 "right;25" gives 20 and "right;7" gives 0. Math.Floor rounds toward
                    // negative infinity, so "right;-5" gives Floor(-0.5) * 10 = -10.
                    if (diagram.IsSnapToGridEnabled)
                    {
                        return new Point(xSign * Math.Floor(amount / diagram.SnapX) * diagram.SnapX, ySign * Math.Floor(amount / diagram.SnapY) * diagram.SnapY);
                    }

                    // With snapping off the amount is used exactly. "left;15" gives (-15, 0), and
                    // a negative amount reverses the direction, so "left;-15" gives (15, 0).
                    return new Point(xSign * amount, ySign * amount);
                }

                // Reached when the text held more than one ';'.
                throw new InvalidOperationException("The specified nudge parameter is not valid. Use e.g. 'Right' 'Left;15' or 'Top;Small'.");
            }

            // A bare direction such as "bottom" becomes "bottom;small". The recursive call then
            // returns a one-cell or 5-unit step.
            return GetNudgeValue(nudgeText + ";small", diagram);
        }


        private static void OnSaveDiagramCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
        }

        private static void OnOpenDiagramCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
        }

        private static void OnLoadDiagramCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
        }

        /// <summary>
        /// Clearing the diagram is delegated to diagram.Clear. Its CanExecute handler reports true
        /// even when the diagram is already empty.
        /// </summary>
        private static void OnClearDiagramCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var diagram = sender as RadDiagram;
            if (diagram != null)
            {
                diagram.Clear();
            }
        }

        private static void OnSendToBackCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var diagram = sender as RadDiagram;
            if (diagram != null)
            {
                diagram.controller.SendToBack(diagram.SelectionService.SelectedItems);
            }
        }

        /// <summary>
        /// Binds every diagram command at class level, so every RadDiagram instance handles them
        /// without per-instance bindings. Because the handlers are static, each one finds its
        /// diagram through the sender. Some of the bound handlers, such as those for Align, Copy,
        /// Paste, Group and editing, are defined in other parts of this partial class.
        /// </summary>
        private static void RegisterCommands()
        {
            var alignCommandBinding = new CommandBinding(DiagramCommands.Align, OnAlignCommandExecuted, OnCanAlignCommandExecute);
            CommandManager.RegisterClassCommandBinding(typeof(RadDiagram), alignCommandBinding);

            var gridCommandBinding = new CommandBinding(DiagramCommands.SwitchGridVisibility, OnGridVisibilityCommandExecuted, OnCanGridVisibilityCommandExecute);
            CommandManager.RegisterClassCommandBinding(typeof(RadDiagram), gridCommandBinding);

            var snapCommandBinding = new CommandBinding(DiagramCommands.Snap, OnSnapCommandExecuted, OnCanSnapCommandExecute);
            CommandManager.RegisterClassCommandBinding(typeof(RadDiagram), snapCommandBinding);

            var autoFitCommandBinding = new CommandBinding(DiagramCommands.AutoFit, OnAutoFitCommandExecuted, OnCanAutoFitCommandExecute);
            CommandManager.RegisterClassCommandBinding(typeof(RadDiagram), autoFitCommandBinding);

            var layoutCommandBinding = new CommandBinding(DiagramCommands.Layout, OnLayoutCommandExecuted, OnCanLayoutCommandExecute);
            CommandManager.RegisterClassCommandBinding(typeof(RadDiagram), layoutCommandBinding);

            var copyCommandBinding = new CommandBinding(DiagramCommands.Copy, OnCopyCommandExecuted, OnCanCopyCommandExecute);
            CommandManager.RegisterClassCommandBinding(typeof(RadDiagram), copyCommandBinding);

            var pasteCommandBinding = new CommandBinding(DiagramCommands.Paste, OnPasteCommandExecuted, OnCanPasteCommandExecute);
            CommandManager.RegisterClassCommandBinding(typeof(RadDiagram), pasteCommandBinding);

            var deleteCommandBinding = new CommandBinding(DiagramCommands.Delete, OnDeleteCommandExecuted, OnCanDeleteCommandExecute);
            CommandManager.RegisterClassCommandBinding(typeof(RadDiagram), deleteCommandBinding);

            var cutCommandBinding = new CommandBinding(DiagramCommands.Cut, OnCutCommandExecuted, OnCanCutCommandExecute);
            CommandManager.RegisterClassCommandBinding(typeof(RadDiagram), cutCommandBinding);

            var undoCommandBinding = new CommandBinding(DiagramCommands.Undo, OnUndoCommandExecuted, OnCanUndoCommandExecute);
            CommandManager.RegisterClassCommandBinding(typeof(RadDiagram), undoCommandBinding);

            var redoCommandBinding = new CommandBinding(DiagramCommands.Redo, OnRedoCommandExecuted, OnCanRedoCommandExecute);
            CommandManager.RegisterClassCommandBinding(typeof(RadDiagram), redoCommandBinding);

            // The four z-order commands all share OnCanChangeZIndexCommandExecute as their
            // CanExecute handler.
            var bringToFrontCommandBinding = new CommandBinding(DiagramCommands.BringToFront, OnBringToFrontCommandExecuted, OnCanChangeZIndexCommandExecute);
            CommandManager.RegisterClassCommandBinding(typeof(RadDiagram), bringToFrontCommandBinding);

            var bringForwardCommandBinding = new CommandBinding(DiagramCommands.BringForward, OnBringForwardCommandExecuted, OnCanChangeZIndexCommandExecute);
            CommandManager.RegisterClassCommandBinding(typeof(RadDiagram), bringForwardCommandBinding);

            var sendBackwardCommandBinding = new CommandBinding(DiagramCommands.SendBackward, OnSendBackwardCommandExecuted, OnCanChangeZIndexCommandExecute);
            CommandManager.RegisterClassCommandBinding(typeof(RadDiagram), sendBackwardCommandBinding);

            var saveDiagramCommandBinding = new CommandBinding(DiagramCommands.Save, OnSaveDiagramCommandExecuted, OnCanSaveDiagramCommandExecute);
            CommandManager.RegisterClassCommandBinding(typeof(RadDiagram), saveDiagramCommandBinding);

            var clearDiagramCommandBinding = new CommandBinding(DiagramCommands.Clear, OnClearDiagramCommandExecuted, OnCanClearDiagramCommandExecute);
            CommandManager.RegisterClassCommandBinding(typeof(RadDiagram), clearDiagramCommandBinding);

            var openDiagramCommandBinding = new CommandBinding(DiagramCommands.Open, OnOpenDiagramCommandExecuted, OnCanOpenDiagramCommandExecute);
            CommandManager.RegisterClassCommandBinding(typeof(RadDiagram), openDiagramCommandBinding);

            var sendToBackCommandBinding = new CommandBinding(DiagramCommands.SendToBack, OnSendToBackCommandExecuted, OnCanChangeZIndexCommandExecute);
            CommandManager.RegisterClassCommandBinding(typeof(RadDiagram), sendToBackCommandBinding);

            var selectAllBinding = new CommandBinding(DiagramCommands.SelectAll, OnSelectAllCommandExecuted, OnCanSelectAllCommandExecute);
            CommandManager.RegisterClassCommandBinding(typeof(RadDiagram), selectAllBinding);

            var groupCommandBinding = new CommandBinding(DiagramCommands.Group, OnGroupCommandExecuted, OnCanGroupCommandExecute);
            CommandManager.RegisterClassCommandBinding(typeof(RadDiagram), groupCommandBinding);

            var ungroupCommandBinding = new CommandBinding(DiagramCommands.Ungroup, OnUngroupCommandExecuted, OnCanUngroupCommandExecute);
            CommandManager.RegisterClassCommandBinding(typeof(RadDiagram), ungroupCommandBinding);

            // Export is the only command here bound without a CanExecute handler.
            var exportCommandBinding = new CommandBinding(DiagramCommands.Export, OnExportCommandExecuted);
            CommandManager.RegisterClassCommandBinding(typeof(RadDiagram), exportCommandBinding);

            var beginEditCommandBinding = new CommandBinding(DiagramCommands.BeginEdit, OnBeginEditExecuted, OnBeginEditCanExecute);
            CommandManager.RegisterClassCommandBinding(typeof(RadDiagram), beginEditCommandBinding);

            var cancelEditCommandBinding = new CommandBinding(DiagramCommands.CancelEdit, OnCancelEditExecuted, OnCancelEditCanExecute);
            CommandManager.RegisterClassCommandBinding(typeof(RadDiagram), cancelEditCommandBinding);

            var commitEditCommandBinding = new CommandBinding(DiagramCommands.CommitEdit, OnCommitEditExecuted, OnCommitEditCanExecute);
            CommandManager.RegisterClassCommandBinding(typeof(RadDiagram), commitEditCommandBinding);

            var loadDiagramCommandBinding = new CommandBinding(DiagramCommands.Load, OnLoadDiagramCommandExecuted, OnCanLoadDiagramCommandExecute);
            CommandManager.RegisterClassCommandBinding(typeof(RadDiagram), loadDiagramCommandBinding);

            var nudgeBinding = new CommandBinding(DiagramCommands.Nudge, OnNudgeCommandExecuted, OnNudgeCommandExecute);
            CommandManager.RegisterClassCommandBinding(typeof(RadDiagram), nudgeBinding);

            var duplicateBinding = new CommandBinding(DiagramCommands.Duplicate, OnDuplicateCommandExecuted, OnDuplicateCommandExecute);
            CommandManager.RegisterClassCommandBinding(typeof(RadDiagram), duplicateBinding);

            // Input bindings are registered only after all command bindings are in place. Each
            // binding returned by GetInputBindings is registered for the RadDiagram class as a
            // whole.
            GetInputBindings().ForEach(b => CommandManager.RegisterClassInputBinding(typeof(RadDiagram), b));
        }

        /// <summary>
        /// Each explicit interface member forwards to the protected virtual member of the same
        /// name, so subclasses override the virtual members rather than the interface. Overloads
        /// are chosen at compile time: an item typed as object reaches the object overload here
        /// even if it implements IContainerItem.
        /// </summary>
        IShape ISupportContainerGenerator<RadDiagramItem>.GetShapeContainerForItemOverride(object item)
        {
            return this.GetShapeContainerForItemOverride(item);
        }

        IShape ISupportContainerGenerator<RadDiagramItem>.GetTextShapeContainerForItemOverride(object item)
        {
            return this.GetTextShapeContainerForItemOverride(item);
        }

        /// <summary>
        /// The IContainerItem overload is picked by the caller's static type and creates a
        /// container shape instead of a plain shape.
        /// </summary>
        IContainerShape ISupportContainerGenerator<RadDiagramItem>.GetShapeContainerForItemOverride(IContainerItem item)
        {
            return this.GetShapeContainerForItemOverride(item);
        }

        IConnection ISupportContainerGenerator<RadDiagramItem>.GetConnectionContainerForItemOverride(object item)
        {
            return this.GetConnectionContainerForItemOverride(item);
        }

        bool ISupportContainerGenerator<RadDiagramItem>.IsItemItsOwnConnectionContainerOverride(object item)
        {
            return this.IsItemItsOwnConnectionContainerOverride(item);
        }

        bool ISupportContainerGenerator<RadDiagramItem>.IsItemItsOwnShapeContainerOverride(object item)
        {
            return this.IsItemItsOwnShapeContainerOverride(item);
        }

        void ISupportContainerGenerator<RadDiagramItem>.PrepareShapeContainerForItemOverride(RadDiagramItem container, object item)
        {
            this.PrepareShapeContainerForItemOverride(container, item);
        }

        void ISupportContainerGenerator<RadDiagramItem>.PrepareConnectionContainerForItemOverride(RadDiagramItem container, object item)
        {
            this.PrepareConnectionContainerForItemOverride(container, item);
        }

        void ISupportContainerGenerator<RadDiagramItem>.CleanContainerForItemOverride(RadDiagramItem container, object item)
        {
            this.CleanContainerForItemOverride(container, item);
        }

        /// <summary>
        /// A null container is ignored. An item that is itself a UIElement is not set as its
        /// container's DataContext. Any other item, including null, becomes the DataContext.
        /// </summary>
        void ISupportContainerGenerator<RadDiagramItem>.UpdateDataContext(RadDiagramItem container, object item)
        {
            if (container != null && !(item is UIElement))
            {
                container.SetValue(RadDiagramItem.DataContextProperty, item);
            }
        }

        /// <summary>
        /// Returns a <see cref="IShape"/> that is used to display the given item.
        /// </summary>
        protected virtual IShape GetShapeContainerForItemOverride(object item)
        {
            // A new RadDiagramShape is created on each call, and the item is not looked at.
            // Containers are not reused here.
            return new RadDiagramShape();
        }

        /// <summary>
        /// Returns a <see cref="IShape"/> that is used to display the given Text item.
        /// </summary>
        protected virtual IShape GetTextShapeContainerForItemOverride(object item)
        {
            // Text items get a RadDiagramTextShape. Choosing between text and plain shapes is up
            // to the caller.
            return new RadDiagramTextShape();
        }

        /// <summary>
        /// Returns a <see cref="IContainerShape"/> that is used to display the given item.
        /// </summary>
        protected virtual IContainerShape GetShapeContainerForItemOverride(IContainerItem item)
        {
            return new RadDiagramContainerShape();
        }

        /// <summary>
        /// Returns a <see cref="IConnection"/> that is used to display the given item.
        /// </summary>
        protected virtual IConnection GetConnectionContainerForItemOverride(object item)
        {
            return new RadDiagramConnection();
        }

        /// <summary>
        /// Determines whether the specified item is its own connection container.
        /// </summary>
        protected virtual bool IsItemItsOwnConnectionContainerOverride(object item)
        {
            // Only RadDiagramConnection instances count as their own connection container. Any
            // other item, including other IConnection implementations, gets a container from
            // GetConnectionContainerForItemOverride.
            return item is RadDiagramConnection;
        }

        /// <summary>
        /// Determines whether the specified item is (or is eligible to be) its own container.
        /// </summary>
        protected virtual bool IsItemItsOwnShapeContainerOverride(object item)
        {
            // Unlike the connection check, any IShape implementation counts as its own shape
            // container.
            return item is IShape;
        }

        /// <summary>
        /// Prepares the container for the given item.
        /// </summary>
        protected virtual void PrepareShapeContainerForItemOverride(FrameworkElement container, object item)
        {
            // The base preparation runs first, then style and template, then selection. The
            // connector style is applied last, with the same ConnectorStyle passed as both the old
            // and the new value.
            this.PrepareContainerForItemBase(container, item);
            this.UpdateContainerStyleAndTemplate(container, item);
            this.UpdateSelection(container);
            this.UpdateShapeConnectorStyle(container, this.ConnectorStyle, this.ConnectorStyle);
        }

        /// <summary>
        /// Prepares the container for the given item.
        /// </summary>
        protected virtual void PrepareConnectionContainerForItemOverride(FrameworkElement container, object item)
        {
            // Connections go through the same steps as shapes, except that no connector style is
            // applied.
            this.PrepareContainerForItemBase(container, item);
            this.UpdateContainerStyleAndTemplate(container, item);
            this.UpdateSelection(container);
        }

        /// <summary>
        /// Cleans the container of unnecessary bindings to conserve memory.
        /// </summary>
        protected virtual void CleanContainerForItemOverride(FrameworkElement container, object item)
        {
            // Clearing the local DataContext value removes what UpdateDataContext set, so a
            // cleaned container no longer holds on to its item.
            if (container != null)
            {
                container.ClearValue(RadDiagramItem.DataContextProperty);
            }
        }

        /// <summary>
        /// An explicit style always wins. The selector is only consulted when no style is given.
        /// When both are null the result is null.
        /// </summary>
        private Style GetCorrectStyle(Style style, StyleSelector styleSelector, object item, DependencyObject view)
        {
            var correctStyle = style;
            if (null == correctStyle && null != styleSelector)
            {
                correctStyle = styleSelector.SelectStyle(item, view);
            }

            return correctStyle;
        }

        /// <summary>
        /// The property must be registered with bool default metadata for RadDiagram. Otherwise the
        /// unboxing cast throws instead of returning false.
        /// </summary>
        private bool GetDefaultValueAsBool(DependencyProperty property)
        {
            return (bool)property.GetMetadata(typeof(RadDiagram)).DefaultValue;
        }

        /// <summary>
        /// Only containers that are IDiagramItem and are already marked IsSelected are processed.
        /// Unselected containers and other elements are left unchanged.
        /// </summary>
        private void UpdateSelection(FrameworkElement container)
        {
            var item = container as IDiagramItem;
            if (item != null && item.IsSelected)
            {
                // With SelectionMode None a container that arrives selected is deselected, and the
                // controller and the isItemSelected flag are not touched.
                if (this.SelectionMode == Telerik.Windows.Diagrams.Core.SelectionMode.None)
                {
                    item.IsSelected = false;
                    return;
                }

                // The pre-selected item is passed to the controller, and isItemSelected is set so
                // that the diagram records that a container came in selected.
                this.controller.SelectItem(item, true);
                this.isItemSelected = true;
            }
        }
    }
}
