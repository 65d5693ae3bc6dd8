/*
 * Routes events reported by the diagram core into the control, branching on the DiagramEvent
 * value. Depending on the case, it keeps the shapes and connections lists and the canvas in step,
 * raises routed or plain CLR events on the control, and refreshes adorners and the information tip
 * during rotate, resize and drag. It also passes shape and connection serialization to
 * SerializableGraphSource, using the container generator to link containers with their data items.
 * The fields finalRemovedItems and finalAddedItems are shared between the preview-selection and
 * selection cases. DeserializeDiagramMetadata restores diagram-level visual settings from saved
 * metadata.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.Specialized;

using Telerik.Windows.Controls.Diagrams;
using Telerik.Windows.Controls.Diagrams.Primitives;
using Telerik.Windows.Diagrams.Core;
using SelectionChangedEventArgs = System.Windows.Controls.SelectionChangedEventArgs;
using ManipulationEventArgs = Telerik.Windows.Diagrams.Core.ManipulationEventArgs;
using System.Windows.Media.Animation;
using Telerik.Windows.Controls.Diagrams.Automation.Peers;
using System.Windows.Automation.Peers;

namespace Telerik.Windows.Controls
{
    #region Properties

    public partial class RadDiagram : Control, ISupportContainerGenerator<RadDiagramItem>, IThemable, IGraphInternal, ISerializable,
                                      ISupportManipulation
    {
        /// <summary>
        /// Maps one core event to its effect on the control. It returns true only when a routed
        /// event was raised for this call and a handler set Handled on it. For example, a
        /// ShapeClicked whose handler marks Handled returns true. Pan, RotateDelta,
        /// TextShapeCreated and unknown values never create routed args, so they return false.
        /// </summary>
        protected virtual bool PublishDiagramEvent(DiagramEvent diagramEvent, object args)
        {
            // Stays null in every branch that raises no routed event, which makes the final check
            // return false for those branches.
            RoutedEventArgs routedEventArgs = null;
            switch (diagramEvent)
            {
                case DiagramEvent.ShapeAdding:
                    // The Adding variants only put the item on the canvas, while the Added
                    // variants also register it in the shapes or connections list.
                    this.OnShapeAdding(args as GenericEventArgs<IShape>);
                    break;
                case DiagramEvent.ShapeAdded:
                    this.OnShapeAdded(args as GenericEventArgs<IShape>);
                    break;
                case DiagramEvent.ShapeRemoved:
                    this.OnShapeRemoved(args as GenericEventArgs<IShape>);
                    break;
                case DiagramEvent.ConnectionAdding:
                    this.OnConnectionAdding(args as GenericEventArgs<IConnection>);
                    break;
                case DiagramEvent.ConnectionAdded:
                    this.OnConnectionAdded(args as GenericEventArgs<IConnection>);
                    break;
                case DiagramEvent.ConnectionRemoved:
                    this.OnConnectionRemoved(args as GenericEventArgs<IConnection>);
                    break;
                case DiagramEvent.ConnectionManipulationStarted:
                    // The ManipulationEventArgs carry the manipulation point, connector, position
                    // and status. Both manipulation branches copy these unchanged into a routed
                    // event, differing only in which RadDiagram event identifier they use.
                    var manipulationArgs = args as ManipulationEventArgs;
                    routedEventArgs = new ManipulationRoutedEventArgs(RadDiagram.ConnectionManipulationStartedEvent, manipulationArgs.ManipulationPoint, manipulationArgs.Connector, manipulationArgs.CurrentPosition, manipulationArgs.ManipulationStatus);
                    this.RaiseEvent(routedEventArgs);
                    break;
                case DiagramEvent.ConnectionManipulationCompleted:
                    var completedArgs = args as ManipulationEventArgs;
                    routedEventArgs = new ManipulationRoutedEventArgs(RadDiagram.ConnectionManipulationCompletedEvent, completedArgs.ManipulationPoint, completedArgs.Connector, completedArgs.CurrentPosition, completedArgs.ManipulationStatus);
                    this.RaiseEvent(routedEventArgs);
                    break;
                case DiagramEvent.ConnectionManipulationDelta:
                    // A delta raises nothing; it only moves the editing points of the connection
                    // adorner, when that adorner exists.
                    if (this.connectionManipulationAdorner != null)
                    {
                        this.connectionManipulationAdorner.UpdateEditorPointPositions();
                    }
                    break;
                case DiagramEvent.ConnectionDeserialized:
                    // The same args object is read as both GenericEventArgs and
                    // SerializationEventArgs, so it must be a SerializationEventArgs<IConnection>,
                    // or the cast throws InvalidCastException. The routed event is raised before
                    // the graph source runs, so handlers see the SerializationInfo first.
                    routedEventArgs = new ConnectionSerializationRoutedEventArgs(RadDiagram.ConnectionDeserializedEvent, ((GenericEventArgs<IConnection>)args).Entity, ((SerializationEventArgs<IConnection>)args).SerializationInfo);
                    this.RaiseEvent(routedEventArgs);

                    if (this.SerializableGraphSource != null)
                    {
                        var deserializedLinkArgs = (SerializationEventArgs<IConnection>)args;
                        // The graph source rebuilds its own link object from the info. Mapping
                        // that object to the deserialized container lets later ItemFromContainer
                        // lookups, such as the one in the serialize branch, find it again.
                        ILink deserializedLink = this.SerializableGraphSource.DeserializeLink(deserializedLinkArgs.Entity, deserializedLinkArgs.SerializationInfo);
                        this.containerGenerator.MapItemToContainer(deserializedLink, deserializedLinkArgs.Entity as RadDiagramItem);
                    }
                    break;
                case DiagramEvent.ConnectionSerialized:
                    routedEventArgs = new ConnectionSerializationRoutedEventArgs(RadDiagram.ConnectionSerializedEvent, ((GenericEventArgs<IConnection>)args).Entity, ((SerializationEventArgs<IConnection>)args).SerializationInfo);
                    this.RaiseEvent(routedEventArgs);

                    if (this.SerializableGraphSource != null)
                    {
                        var serializedLinkArgs = (SerializationEventArgs<IConnection>)args;
                        // The reverse of the deserialize branch: the container is turned back into
                        // its data item, and the graph source writes that item into the same
                        // SerializationInfo the routed event handlers saw. If the item found is
                        // not an ILink, the as-cast passes null.
                        this.SerializableGraphSource.SerializeLink((this.ContainerGenerator.ItemFromContainer(serializedLinkArgs.Entity)) as ILink, serializedLinkArgs.SerializationInfo);
                    }
                    break;
                case DiagramEvent.ShapeDeserialized:
                    routedEventArgs = new ShapeSerializationRoutedEventArgs(RadDiagram.ShapeDeserializedEvent, ((GenericEventArgs<IShape>)args).Entity, ((SerializationEventArgs<IShape>)args).SerializationInfo);
                    this.RaiseEvent(routedEventArgs);

                    if (this.SerializableGraphSource != null)
                    {
                        var deserializedNodeArgs = (SerializationEventArgs<IShape>)args;
                        // Nodes follow the same order as links: raise the routed event, then let
                        // the graph source build the data item and map it to the shape container.
                        object deserializedNode = this.SerializableGraphSource.DeserializeNode(deserializedNodeArgs.Entity, deserializedNodeArgs.SerializationInfo);
                        this.containerGenerator.MapItemToContainer(deserializedNode, deserializedNodeArgs.Entity as RadDiagramItem);
                    }
                    break;
                case DiagramEvent.ShapeSerialized:
                    routedEventArgs = new ShapeSerializationRoutedEventArgs(RadDiagram.ShapeSerializedEvent, ((GenericEventArgs<IShape>)args).Entity, ((SerializationEventArgs<IShape>)args).SerializationInfo);
                    this.RaiseEvent(routedEventArgs);

                    if (this.SerializableGraphSource != null)
                    {
                        var serializedNodeArgs = (SerializationEventArgs<IShape>)args;
                        // The node item is passed as a plain object, with no ILink-style cast,
                        // because SerializeNode takes whatever ItemFromContainer returns.
                        this.SerializableGraphSource.SerializeNode(this.ContainerGenerator.ItemFromContainer(serializedNodeArgs.Entity), serializedNodeArgs.SerializationInfo);
                    }
                    break;
                case DiagramEvent.ShapeClicked:
                    // Click and double-click both wrap the clicked shape from the generic args
                    // into a ShapeRoutedEventArgs. Only the routed event identifier differs.
                    routedEventArgs = new ShapeRoutedEventArgs(RadDiagram.ShapeClickedEvent, (args as GenericEventArgs<IShape>).Entity);
                    this.RaiseEvent(routedEventArgs);
                    break;
                case DiagramEvent.ShapeDoubleClicked:
                    routedEventArgs = new ShapeRoutedEventArgs(RadDiagram.ShapeDoubleClickedEvent, (args as GenericEventArgs<IShape>).Entity);
                    this.RaiseEvent(routedEventArgs);
                    break;
                case DiagramEvent.RotatePreview:
                    // At the start of a rotation, the information tip is shown and the additional
                    // content is hidden until the rotation ends.
                    this.UpdateItemInformationAdornerInformationTipVisiblity(true);
                    this.UpdateItemInformationAdornerAdditionalContentVisiblity(false);

                    var infoRotatePreview = args as CancelingManipulationEventArgs;
                    // ToList copies the current selection, so the event's item list stays fixed
                    // even if the selection changes later.
                    routedEventArgs = new RotateRoutedEventArgs(RadDiagram.PreviewRotateEvent, this.SelectionService.SelectedItems.ToList(), infoRotatePreview.MousePosition);
                    this.RaiseEvent(routedEventArgs);
                    // The groups adorner is hidden while rotating. The SelectionChanged branch
                    // makes it visible again.
                    if (this.groupsAdorner != null && this.groupsAdorner.Visibility != Visibility.Collapsed)
                    {
                        this.groupsAdorner.Visibility = Visibility.Collapsed;
                    }
                    break;
                case DiagramEvent.Rotate:
                    // When the rotation is committed, additional content activation is raised
                    // again, the tip is hidden, and the old and new angles are reported for the
                    // rotated items.
                    this.RaiseAdditionalContentActivationEvents();
                    this.UpdateItemInformationAdornerInformationTipVisiblity(false);

                    RotatingEventArgs infoRotate = (RotatingEventArgs)args;
                    routedEventArgs = new RotateRoutedEventArgs(RadDiagram.RotateEvent, infoRotate.Items, infoRotate.OldAngle, infoRotate.NewAngle, infoRotate.MousePosition);
                    this.RaiseEvent(routedEventArgs);
                    break;
                case DiagramEvent.RotateDelta:
                    // Each rotation step moves the manipulation adorner and the item information
                    // adorner, then shows the adorner's current angle in the tip.
                    this.UpdateManipulationAdorner();
                    this.UpdateItemInformationAdornerPosition();
                    this.UpdateInformationTip(this.AdornerService.AdornerAngle);
                    break;
                case DiagramEvent.ResizePreview:
                    this.UpdateItemInformationAdornerAdditionalContentVisiblity(false);
                    this.UpdateItemInformationAdornerInformationTipVisiblity(true);

                    var infoResizePreview = args as CancelingManipulationEventArgs;
                    // Rect.Empty stands in for the bounds because the preview is raised before any
                    // new size is known.
                    routedEventArgs = new ResizeRoutedEventArgs(RadDiagram.PreviewResizeEvent, this.SelectionService.SelectedItems.ToList(), Rect.Empty, infoResizePreview.MousePosition);
                    this.RaiseEvent(routedEventArgs);
                    break;
                case DiagramEvent.ResizeDelta:
                    // During a resize, the tip shows the adorner's current size. During a drag, it
                    // shows the adorner's top-left corner instead.
                    this.UpdateInformationTip(this.AdornerService.AdornerBounds.ToSize());
                    break;
                case DiagramEvent.Resize:
                    this.RaiseAdditionalContentActivationEvents();
                    this.UpdateItemInformationAdornerInformationTipVisiblity(false);
                    
                    var infoResize = args as ResizingEventArgs;
                    // The committed resize reports the new bounds of the resized items. The
                    // manipulation adorner is refreshed only after handlers have run.
                    routedEventArgs = new ResizeRoutedEventArgs(RadDiagram.ResizeEvent, (args as ResizingEventArgs).Items, infoResize.NewBounds, infoResize.MousePosition);
                    this.RaiseEvent(routedEventArgs);
                    
                    this.UpdateManipulationAdorner();
                    break;
                case DiagramEvent.DragPreview:
                    this.UpdateItemInformationAdornerInformationTipVisiblity(true);
                    this.UpdateItemInformationAdornerAdditionalContentVisiblity(false);
                    var infoDragPreview = args as CancelingPositionChangedEventArgs;
                    // The preview drag reports the mouse position at which the drag started
                    // together with the current one, and the selection at that moment.
                    routedEventArgs = new DragRoutedEventArgs(RadDiagram.PreviewDragEvent, this.SelectionService.SelectedItems.ToList(), infoDragPreview.StartMousePosition, infoDragPreview.MousePosition);
                    this.RaiseEvent(routedEventArgs);
                    break;
                case DiagramEvent.Drag:
                    this.RaiseAdditionalContentActivationEvents();
                    this.UpdateItemInformationAdornerInformationTipVisiblity(false);

                    var infoDrag = args as PositionChangedEventArgs;
                    
                    // The committed drag reports the old and new positions. The items listed are
                    // the current selection, not a list taken from the args.
                    routedEventArgs = new DragRoutedEventArgs(RadDiagram.DragEvent, this.SelectionService.SelectedItems.ToList(), infoDrag.OldPosition, infoDrag.NewPosition);
                    this.RaiseEvent(routedEventArgs);
                    break;
                case DiagramEvent.DragDelta:
                    this.UpdateInformationTip(this.AdornerService.AdornerBounds.TopLeft());
                    break;
                case DiagramEvent.PanPreview:
                    var infoPanPreview = args as CancelingPositionChangedEventArgs;
                    routedEventArgs = new PositionChangedRoutedEventArgs(RadDiagram.PreviewPanEvent, infoPanPreview.StartMousePosition, infoPanPreview.MousePosition);
                    this.RaiseEvent(routedEventArgs);
                    break;
                case DiagramEvent.Pan:
                    var infoPan = args as PositionChangedEventArgs;
                    // The panning animation flag is read from the diagram's own attached property
                    // value. Pan raises no routed event here; the routed PanEvent is raised from
                    // PanDelta.
                    bool isPanAnimationEnabled = (bool)this.GetValue(DiagramAnimations.IsPanAnimationEnabledProperty);

                    this.PanInternal(infoPan.NewPosition, isPanAnimationEnabled);
                    break;
                case DiagramEvent.PanDelta:
                    var panDelta = args as PositionChangedEventArgs;
                    // Each pan step raises the PanEvent with the old and new positions. The
                    // PreviewPanEvent comes from the PanPreview branch.
                    routedEventArgs = new PositionChangedRoutedEventArgs(RadDiagram.PanEvent, panDelta.OldPosition, panDelta.NewPosition);
                    this.RaiseEvent(routedEventArgs);
                    break;
                // A text shape made by the text tool takes the text shape style set locally on the
                // diagram. Inherited or styled values of the property are ignored because only a
                // local value counts.
                case DiagramEvent.TextShapeCreated:
                    var diagramItemEventArgs = args as DiagramItemEventArgs;
                    if (diagramItemEventArgs != null && diagramItemEventArgs.Item != null &&
                        this.IsLocalValueSet(ToolsProperties.TextShapeStyleProperty))
                    {
                        (diagramItemEventArgs.Item as FrameworkElement).Style = ToolsProperties.GetTextShapeStyle(this);
                    }
                    break;
                case DiagramEvent.PositionChanged:
                    var positionChangedEventArgs = args as PositionChangedEventArgs;
                    // The old and new positions are copied into a PositionChangedRoutedEventArgs
                    // under PositionChangedEvent.
                    Point oldPosition = positionChangedEventArgs.OldPosition;
                    Point newPosition = positionChangedEventArgs.NewPosition;
                    routedEventArgs = new PositionChangedRoutedEventArgs(RadDiagram.PositionChangedEvent, oldPosition, newPosition);
                    this.RaiseEvent(routedEventArgs);
                    break;
                case DiagramEvent.DiagramCleared:
                    // Raises the plain CLR event, if anyone has subscribed, and then refreshes the
                    // adorners, so nothing stays drawn for items that are gone.
                    if (this.DiagramCleared != null)
                    {
                        this.DiagramCleared(this, EventArgs.Empty);
                    }

                    (this as IGraphInternal).UpdateAdorners();
                    break;
                case DiagramEvent.SelectionBoundsChanged:
                    if (this.SelectionBoundsChanged != null)
                    {
                        this.SelectionBoundsChanged(this, EventArgs.Empty);
                    }
                    break;
                case DiagramEvent.CommandExecuted:
                    var commandEventArgs = (CommandEventArgs)args;
                    // For any action other than Execute, additional content is shown only when
                    // something is still selected. For example, zero selected items hides it.
                    if (commandEventArgs.ExecuteAction != ExecuteAction.Execute)
                    {
                        var additionalContentIsShown = !(this.selectedItems.Count == 0);
                    
                        this.UpdateItemInformationAdornerAdditionalContentVisiblity(additionalContentIsShown);
                    }
                    routedEventArgs = new CommandRoutedEventArgs(RadDiagram.CommandExecutedEvent, commandEventArgs.Entity, commandEventArgs.ExecuteAction);
                    this.RaiseEvent(routedEventArgs);
                    // Makes WPF query CanExecute again, so command states such as enabled buttons
                    // follow the diagram's new state.
                    CommandManager.InvalidateRequerySuggested();
                    break;
                case DiagramEvent.PreviewSelectionChanged:
                    var previewSelectionEventArgs = (SelectionEventArgs)args;
                    // Fills the shared finalRemovedItems and finalAddedItems lists with the
                    // effective changes, which the preview event then reports. These lists are not
                    // cleared here.
                    this.GetActualRemovedAndAddedItems(previewSelectionEventArgs.RemovedItems, previewSelectionEventArgs.AddedItems);
                    routedEventArgs = new SelectionChangedEventArgs(RadDiagram.PreviewSelectionChangedEvent, this.finalRemovedItems, this.finalAddedItems);
                    this.RaiseEvent(routedEventArgs);
                    break;
                case DiagramEvent.SelectionChanged:
                    var selectionEventArgs = (SelectionEventArgs)args;                                       
                    this.UpdateSelectedItemsProperty(selectionEventArgs.RemovedItems, selectionEventArgs.AddedItems);
                    this.UpdateSelectionProperties();
                    routedEventArgs = new SelectionChangedEventArgs(RadDiagram.SelectionChangedEvent, this.finalRemovedItems, this.finalAddedItems);
                    // The shared lists are emptied after the args have been built, so items
                    // gathered for this round do not carry into the next selection change.
                    this.finalRemovedItems.Clear();
                    this.finalAddedItems.Clear();
                    this.RaiseEvent(routedEventArgs);

                    // An empty selection clears the information tip. The manipulation adorner
                    // state is then updated, and the groups adorner hidden during rotation is made
                    // visible again.
                    if (this.selectedItems.Count == 0)
                    {
                        this.UpdateInformationTip(null);
                    }
                    this.RaiseAdditionalContentActivationEvents();
                    this.UpdateManipulationAdornerState();
                    if (this.groupsAdorner != null)
                    {
                        this.groupsAdorner.Visibility = Visibility.Visible;
                    }
                    // Selection affects which commands can run, so WPF is asked to query command
                    // availability again.
                    CommandManager.InvalidateRequerySuggested();
                    break;
                case DiagramEvent.SnappingLinesCalculated:
                    var snappingLinesCalculatedArgs = (SnappingLinesCalculatedEventArgs)args;
                    // Each snapping line becomes a Rect spanned by its start and end points. If
                    // Start is (10,0) and End is (10,50), the result is a zero-width Rect at x 10,
                    // 50 high. Start and End must have values, or Value throws.
                    var verticalLines = snappingLinesCalculatedArgs.VerticalSnappingLines.Select<VerticalSnappingLine, Rect>((line) =>
                    {
                        return new Rect(line.Start.Value, line.End.Value);
                    });
                    var horizontalLines = snappingLinesCalculatedArgs.HorizontalSnappingLines.Select<HorizontalSnappingLine, Rect>((line) =>
                    {
                        return new Rect(line.Start.Value, line.End.Value);
                    });
                    // Union merges the vertical and horizontal boxes and drops equal duplicates,
                    // so a box present in both sets is drawn once.
                    this.DrawAligningLines(verticalLines.Union(horizontalLines));
                    break;
                case DiagramEvent.GroupedItemsChanged:
                    var argsCollectionChanged = args as NotifyCollectionChangedEventArgs;
                    // The new items, old items and action of the collection change are passed on
                    // as a routed GroupsChangedEvent.
                    this.RaiseEvent(new DiagramItemsChangedEventArgs(GroupsChangedEvent, argsCollectionChanged.NewItems, argsCollectionChanged.OldItems, argsCollectionChanged.Action));
                    break;
                case DiagramEvent.Layout:
                    var layoutArgs = args as DiagramLayoutEventArgs;
                    // The core layout args are wrapped as they are, and the routed event is set
                    // afterwards to the layout-completed event.
                    this.RaiseEvent(new DiagramLayoutRoutedEventArgs(layoutArgs) { RoutedEvent = RadDiagram.DiagramLayoutCompletedEvent });
                    break;
                case DiagramEvent.MetadataDeserialized:
                    var metadataInfo = args as SerializationInfo;
                    // Anything other than a SerializationInfo is ignored. No metadata is applied,
                    // no event is raised and false is returned.
                    if (metadataInfo != null)
                    {
                        this.DeserializeDiagramMetadata(metadataInfo);
                        routedEventArgs = new DiagramSerializationRoutedEventArgs(RadDiagram.MetadataDeserializedEvent, this, metadataInfo);
                        this.RaiseEvent(routedEventArgs);
                    }
                    break;
                case DiagramEvent.MetadataSerialized:
                    var serializationInfo = args as SerializationInfo;
                    if (serializationInfo != null)
                    {
                        // The diagram writes its own metadata into the info first, so
                        // MetadataSerialized handlers can read it or add to it.
                        this.SerializeDiagramMetadata(serializationInfo);
                        routedEventArgs = new DiagramSerializationRoutedEventArgs(RadDiagram.MetadataSerializedEvent, this, serializationInfo);
                        this.RaiseEvent(routedEventArgs);
                    }
                    break;

                default:
                    break;
            }
            return routedEventArgs != null && routedEventArgs.Handled;
        }
        

        /// <summary>
        /// Takes a removed connection out of the connections list when present. It removes the
        /// connection from the canvas in every case.
        /// </summary>
        private void OnConnectionRemoved(GenericEventArgs<IConnection> connectionArgs)
        {
            if (this.connections.Contains(connectionArgs.Entity))
            {
                this.connections.Remove(connectionArgs.Entity);
            }
            this.RemoveItemFromCanvas(connectionArgs.Entity);
        }

        /// <summary>
        /// The Contains check keeps the connections list free of duplicates when the same
        /// connection is reported as added more than once. The canvas add runs every time.
        /// </summary>
        private void OnConnectionAdded(GenericEventArgs<IConnection> connectionArgs)
        {
            if (!this.connections.Contains(connectionArgs.Entity))
            {
                this.connections.Add(connectionArgs.Entity);
            }
            this.AddItemToCanvas(connectionArgs.Entity);
        }

        /// <summary>
        /// Puts the connection on the canvas before it is registered, so it can be shown before the
        /// Added event puts it in the list.
        /// </summary>
        private void OnConnectionAdding(GenericEventArgs<IConnection> connectionArgs)
        {
            this.AddItemToCanvas(connectionArgs.Entity);
        }

        /// <summary>
        /// Same as connection removal: the list is updated only when the shape is present, and the
        /// canvas removal always runs.
        /// </summary>
        private void OnShapeRemoved(GenericEventArgs<IShape> shapeArgs)
        {
            if (this.shapes.Contains(shapeArgs.Entity))
            {
                this.shapes.Remove(shapeArgs.Entity);
            }
            this.RemoveItemFromCanvas(shapeArgs.Entity);
        }

        /// <summary>
        /// Shows the shape on the canvas without adding it to the shapes list. That happens in
        /// OnShapeAdded.
        /// </summary>
        private void OnShapeAdding(GenericEventArgs<IShape> shapeArgs)
        {
            this.AddItemToCanvas(shapeArgs.Entity);
        }

        /// <summary>
        /// Registers the shape at most once in the shapes list, then adds it to the canvas.
        /// </summary>
        private void OnShapeAdded(GenericEventArgs<IShape> shapeArgs)
        {
            if (!this.shapes.Contains(shapeArgs.Entity))
            {
                this.shapes.Add(shapeArgs.Entity);
            }
            this.AddItemToCanvas(shapeArgs.Entity);
        }
    
        /// <summary>
        /// Applies each known metadata key that is present. For a missing key it falls back to
        /// ClearIfNoBindingAndSet for the matching property. A null info changes nothing.
        /// </summary>
        private void DeserializeDiagramMetadata(SerializationInfo metadataInfo)
        {
            if (metadataInfo == null)
            {
                return;
            }

            if (metadataInfo["Background"] != null)
            {
                this.Background = metadataInfo["Background"].GetBrush("Background");
            }
            else
            {
                this.ClearIfNoBindingAndSet(RadDiagram.BackgroundProperty);
            }
            if (metadataInfo["GraphPaperCellSize"] != null)
            {
                // ToSize gives a nullable result. If the text cannot be read as a size, the cell
                // size is neither set nor cleared and keeps its current value.
                var graphPaperCellSize = metadataInfo["GraphPaperCellSize"].ToString().ToSize();
                if (graphPaperCellSize.HasValue)
                {
                    GraphPaper.SetCellSize(this, graphPaperCellSize.Value);    
                }
                
            }
            else
            {
                this.ClearIfNoBindingAndSet(GraphPaper.CellSizeProperty);
            }
            if (metadataInfo["GraphPaperLineStroke"] != null)
            {
                GraphPaper.SetLineStroke(this, metadataInfo["GraphPaperLineStroke"].GetBrush("GraphPaperLineStroke"));
            }
            else
            {
                this.ClearIfNoBindingAndSet(GraphPaper.LineStrokeProperty);
            }
            if (metadataInfo["GraphPaperLineThickness"] != null)
            {
                GraphPaper.SetLineThickness(this, Convert.ToDouble(metadataInfo["GraphPaperLineThickness"].ToString(), System.Globalization.CultureInfo.InvariantCulture));
            }
            else
            {
                this.ClearIfNoBindingAndSet(GraphPaper.LineThicknessProperty);
            }
            if (metadataInfo["GraphPaperLineStrokeDashArray"] != null)
            {
                GraphPaper.SetLineStrokeDashArray(this, metadataInfo["GraphPaperLineStrokeDashArray"].ToString().ToDoubleCollection());
            }
            else
            {
                this.ClearIfNoBindingAndSet(GraphPaper.LineStrokeDashArrayProperty);
            }
            
        }
    }

    #endregion
}
