using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Xml.Linq;
using Telerik.Windows.Controls.Diagrams;
using Telerik.Windows.Controls.Diagrams.Primitives;
using Telerik.Windows.Diagrams.Core;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// RadDiagram represents a powerful and intuitive user interface element that allows to create rich 2-dimensional diagrams, edit, select and manipulate their built-in items.
    /// </summary>
    public partial class RadDiagram : Control, ISupportContainerGenerator<RadDiagramItem>, IThemable, IGraphInternal, ISerializable, ISupportManipulation
    {
        /// <summary>
        /// Simulates dropping the data into the diagram control.
        /// </summary>
        /// <param name="data">The data to add.</param>
        /// <param name="dropPosition">The drop position.</param>
        /// <param name="isDrop">Specifies if it is real drop operation.</param>
        private void AddDataTransferData(object data, Point dropPosition, bool isDrop = false)
        {
            IContainerShape selectedShapeContainer = null;
            // A container shape is only chosen for a simulated transfer; on a real drop (isDrop
            // true) the new shape is added with no container, whatever is selected.
            if (SelectionService.SelectedShapes.Any() &&
                SelectionService.SelectedShapes.OfType<IContainerShape>().Any() &&
                !isDrop)
            {
                // When several container shapes are selected, only the first one in selection
                // order takes the new shape.
                selectedShapeContainer = SelectionService.SelectedShapes.OfType<IContainerShape>().First();
            }

            if (this.ObservableGraphSource != null)
            {
                // With an observable graph source, the raw data is wrapped in a shape and passed
                // to the source, so the node it returns is what gets added, not the original data.
                data = this.ObservableGraphSource.CreateNode(new RadDiagramShape { Content = data });
            }

            // The final argument is true here, which affects how AddShape places the new shape.
            IShape shape = this.AddShape(data, null, dropPosition, true);
            // A null container is passed on unchanged when no container shape was selected.
            this.AddShapeToContainer(shape, selectedShapeContainer);
        }

        /// <summary>
        /// Simulates dropping the items into the diagram control.
        /// </summary>
        /// <param name="elementDrop">The DataTransfer data.</param>
        /// <param name="dropPosition">The drop position.</param>
        /// <param name="usePosition">Specifies if position from the drag operation will be used for the visual items.</param>
        private void AddDataTransferItems(DataTransferResult elementDrop, Point dropPosition, bool usePosition)
        {
            this.controller.MergeItems(elementDrop.Items, elementDrop.DiagramId, usePosition, dropPosition, elementDrop.ShapeSize);
        }

        private void OnDrop(object sender, Telerik.Windows.DragDrop.DragEventArgs args)
        {
            Point dropPosition;

            // A drop already handled by another listener is ignored, so the same data cannot be
            // added twice.
            if (args.Handled)
            {
                return;
            }

            // The mouse position is turned into diagram coordinates, so zoom and pan are taken
            // into account.
            Point currentPosition = this.TransformPoint(args.GetPosition(this));
            // The position is copied into a separate local, which the lambdas passed to HandleDrop
            // capture.
            dropPosition = new Point(currentPosition.X, currentPosition.Y);

            var graphServiceLocator = this.ServiceLocator as IGraphServiceLocator;
            if (graphServiceLocator == null)
            {
                // Failing here, rather than skipping the drop, makes a missing service locator
                // visible at once.
                throw new InvalidOperationException("The service locator is null.");
            }

            if (graphServiceLocator.DataTransferService == null)
            {
                throw new InvalidOperationException("The DataTransferService is null, most probably because of a failed custom service registration.");
            }

            // File drops and element drops go to separate callbacks; element transfers pass true
            // so the position recorded during the drag is used.
            graphServiceLocator.DataTransferService.HandleDrop(args.Data as System.Windows.DataObject, f => this.FileTransfer(f, dropPosition), e => this.ElementTransfer(e, true, dropPosition));

            // The drop is marked handled even when HandleDrop found nothing it could use.
            args.Handled = true;
        }

        #region IGraphInternal implementation

        /// <summary>Gets a value indicating whether the diagram is virtualizing.</summary>
        /// <value><see langword="true" /> if the diagram is virtualizing; otherwise, <see langword="false" />.</value>
        bool IGraph.IsVirtualizing
        {
            get { return DiagramSurface.GetIsVirtualizing(this); }
        }

        /// <summary>Gets a value indicating whether the graph is in a moment of internal items change.</summary>
        /// <value><see langword="true" /> if the graph is in the moment of internal item change; otherwise, <see langword="false" />.</value>
        /// <remarks>This is used by the model to ignore changes from the UI, which were initiated by itself.</remarks>
        bool IGraphInternal.IsInternalItemsChange { get; set; }

        /// <summary>Gets the segmentation service.</summary>
        ISegmentationService IGraphInternal.Segmentation
        {
            // This cast gives null when the locator is not an IGraphServiceLocator, and reading
            // the property then throws NullReferenceException.
            get { return (this.ServiceLocator as IGraphServiceLocator).SegmentationService; }
        }

        /// <summary>Gets the active connector.</summary>
        /// <value>The active connector.</value>
        IConnector IGraphInternal.ActiveConnector
        {
            get { return this.activeConnector; }
        }
        #endregion
    
        /// <summary>Gets the value of the data binding.</summary>
        /// <value>The value of the binding.</value>
        private ISerializableGraphSource SerializableGraphSource
        {
            get
            {
                return this.GraphSource as ISerializableGraphSource;
            }
        }

        /// <summary>Gets the value of the data binding.</summary>
        /// <value>The value of the binding.</value>
        private IObservableGraphSource ObservableGraphSource
        {
            get
            {
                return this.GraphSource as IObservableGraphSource;
            }
        }

        /// <summary>Gets the item containers which corespond to the specified collection of items.</summary>
        /// <param name="item">The data item.</param>
        /// <returns>An item container.</returns>
        IDiagramItem IGraphInternal.GetContainerFromItem(object item)
        {
            // A null item returns null without asking the container generator.
            return item != null ? this.containerGenerator.ContainerFromItem(item) : null;
        }

        /// <summary>
        /// Gets the item corespond to the specified container.
        /// </summary>
        /// <param name="container">The item container.</param>
        object IGraphInternal.GetItemFromContainer(IDiagramItem container)
        {
            // A container that is not a RadDiagramItem reaches the lookup as null after the cast.
            return this.GetItemFromContainer(container as RadDiagramItem);
        }

        /// <summary>
        /// Updates the selection rectangle.
        /// </summary>
        void IGraphInternal.UpdateRectSelection(Rect bounds)
        {
            this.UpdateRectSelection(bounds);
        }

        /// <summary>Publishes a diagram event.</summary>
        /// <param name="diagramEvent">The <see cref="DiagramEvent"/>.</param>
        /// <param name="args">The arguments associated with this event.</param>
        /// <returns></returns>
        bool IGraphInternal.PublishDiagramEvent(DiagramEvent diagramEvent, object args)
        {
            return this.PublishDiagramEvent(diagramEvent, args);
        }

        /// <summary>
        /// Gets the instance that is capable of resolving content for adorners.
        /// </summary>
        IAdornerPartResolver IGraphInternal.GetAdornerPartResolver()
        {
            return this.manipulationAdorner;
        }

        /// <summary>Gets the <see cref="SerializationInfo"/> for this graph.</summary>
        SerializationInfo IGraphInternal.GetSerializationInfo()
        {
            // The metadata is published through the MetadataSerialized event before it is merged, so listeners
            // can add or change entries before they reach the result.
            SerializationInfo info = new SerializationInfo("Metadata", this.GetType());

            SerializationInfo metadataInfo = this.Metadata.GetSerializationInfo(false);
            this.PublishDiagramEvent(DiagramEvent.MetadataSerialized, metadataInfo);
            info.Merge(metadataInfo);

            // Only properties set locally on this control are written; values that are still
            // default, or that come from a style or template, leave their key out, so loading
            // keeps whatever default is in force at that point.
            if (this.ReadLocalValue(ZoomProperty) != DependencyProperty.UnsetValue)
            {
                // Doubles and points are written in invariant form so that a saved diagram reads
                // back the same on a machine with a different culture.
                info["Zoom"] = this.Zoom.ToInvariant();
            }

            if (this.ReadLocalValue(PositionProperty) != DependencyProperty.UnsetValue)
            {
                info["Position"] = this.Position.ToInvariant();
            }

            if (this.ReadLocalValue(IsRotationEnabledProperty) != DependencyProperty.UnsetValue)
            {
                info["IsRotationEnabled"] = this.IsRotationEnabled;
            }

            if (this.ReadLocalValue(IsResizingEnabledProperty) != DependencyProperty.UnsetValue)
            {
                info["IsResizingEnabled"] = this.IsResizingEnabled;
            }

            if (this.ReadLocalValue(IsManipulationAdornerVisibleProperty) != DependencyProperty.UnsetValue)
            {
                info["IsManipulationAdornerVisible"] = this.IsManipulationAdornerVisible;
            }

            if (this.ReadLocalValue(SelectionModeProperty) != DependencyProperty.UnsetValue)
            {
                info["SelectionMode"] = this.SelectionMode;
            }

            if (this.ReadLocalValue(IsSnapToGridEnabledProperty) != DependencyProperty.UnsetValue)
            {
                // The key "IsSnapEnabled" differs from the property name; a loader that looks for
                // "IsSnapToGridEnabled" would not find the value.
                info["IsSnapEnabled"] = this.IsSnapToGridEnabled;
            }

            if (this.ReadLocalValue(SnapXProperty) != DependencyProperty.UnsetValue)
            {
                info["SnapX"] = this.SnapX.ToInvariant();
            }

            if (this.ReadLocalValue(SnapYProperty) != DependencyProperty.UnsetValue)
            {
                info["SnapY"] = this.SnapY.ToInvariant();
            }

            if (this.ReadLocalValue(ConnectionBridgeProperty) != DependencyProperty.UnsetValue)
            {
                // The enum settings are stored by name through ToString, so renaming an enum
                // member would break loading of diagrams saved before the rename.
                info["Bridges"] = this.ConnectionBridge.ToString();
            }

            if (this.ReadLocalValue(ConnectionRoundedCornersProperty) != DependencyProperty.UnsetValue)
            {
                info["RoundedCorners"] = this.ConnectionRoundedCorners.ToString();
            }

            if (this.ReadLocalValue(RouteConnectionsProperty) != DependencyProperty.UnsetValue)
            {
                info["Routing"] = this.RouteConnections.ToString();
            }

            if (this.ReadLocalValue(IsBackgroundSurfaceVisibleProperty) != DependencyProperty.UnsetValue)
            {
                info["IsBackgroundSurfaceVisible"] = this.IsBackgroundSurfaceVisible;
            }

            if (this.ReadLocalValue(IsEditableProperty) != DependencyProperty.UnsetValue)
            {
                info["IsEditable"] = this.IsEditable;
            }

            if (this.ReadLocalValue(IsDraggingEnabledProperty) != DependencyProperty.UnsetValue)
            {
                info["IsDraggingEnabled"] = this.IsDraggingEnabled;
            }

            if (this.ReadLocalValue(IsPanEnabledProperty) != DependencyProperty.UnsetValue)
            {
                info["IsPanEnabled"] = this.IsPanEnabled;
            }

            if (this.ReadLocalValue(IsZoomEnabledProperty) != DependencyProperty.UnsetValue)
            {
                info["IsZoomEnabled"] = this.IsZoomEnabled;
            }

            if (this.ReadLocalValue(IsConnectorsManipulationEnabledProperty) != DependencyProperty.UnsetValue)
            {
                info["IsConnectorsManipulationEnabled"] = this.IsConnectorsManipulationEnabled;
            }

            if (this.ReadLocalValue(AllowDeleteProperty) != DependencyProperty.UnsetValue)
            {
                info["AllowDelete"] = this.AllowDelete;
            }

            if (this.ReadLocalValue(AllowCutProperty) != DependencyProperty.UnsetValue)
            {
                info["AllowCut"] = this.AllowCut;
            }

            if (this.ReadLocalValue(AllowCopyProperty) != DependencyProperty.UnsetValue)
            {
                info["AllowCopy"] = this.AllowCopy;
            }

            if (this.ReadLocalValue(AllowPasteProperty) != DependencyProperty.UnsetValue)
            {
                info["AllowPaste"] = this.AllowPaste;
            }

            return info;
        }

        /// <summary>
        /// Updates the the selection and routes adorners.
        /// </summary>
        void IGraphInternal.UpdateAdorners()
        {
            var bounds = Rect.Empty;
            var connection = this.SelectionService.SelectedItems.FirstOrDefault() as IConnection;
            // A lone selected connection takes its own bounds instead of the inflated adorner
            // bounds; when one connection is selected together with other items, the general
            // adorner bounds are used.
            bool updateForConnection = connection != null && this.SelectionService.IsSingleSelected(connection);
            if (updateForConnection)
            {
                bounds = ((IDiagramItem)connection).Bounds;
            }
            else
            {
                bounds = this.AdornerService.InflatedAdornerBounds;
            }

            // Every adorner gets the same bounds, so the manipulation and connection adorners stay
            // lined up; the angle comes from the adorner service in both cases.
            this.UpdateManipulationAdorner(bounds, this.AdornerService.AdornerAngle);
            this.UpdateConnectionManipulationAdorner(bounds);
            this.UpdateGroupsAdorner();
            this.UpdateItemInformationAdornerPosition();
        }

        /// <summary>Transforms the given viewport point into a content(measured relative to the underlying data-source) point.</summary>
        /// <param name="point">The viewport point to translate.</param>
        /// <returns><see cref="Point"/> containing the translated items.</returns>
        Point IGraphInternal.TransformPoint(Point point)
        {
            return this.TransformPoint(point);
        }

        /// <summary>Raises the items changing event.</summary>
        void IGraphInternal.RaiseItemsChangingEvent(NotifyCollectionChangedAction action, IEnumerable newItems, IEnumerable oldItems)
        {
            // The event is raised before the collection change takes effect, as the "changing" in
            // its name says.
            var eventArgs = new DiagramItemsChangingEventArgs(ItemsChangingEvent, newItems, oldItems, action);

            this.RaiseEvent(eventArgs);
        }
        
        /// <summary>
        /// Sets the rectangle that holds the selection to the specified bounds.
        /// </summary>
        /// <param name="bounds">The bounds.</param>
        protected void UpdateRectSelection(Rect bounds)
        {
            // The selection visual can still be null here, before the template part has been
            // found, so updates that arrive earlier are ignored.
            if (this.rectangleSelectionVisual == null)
            {
                return;
            }
            // Rect.Empty marks "no selection area", and the rectangle is hidden in that case.
            // Reading Left, Top, Width or Height from an empty rect would give infinities that
            // cannot be set as a size.
            if (bounds == Rect.Empty)
            {
                this.rectangleSelectionVisual.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.rectangleSelectionVisual.Visibility = Visibility.Visible;
                this.rectangleSelectionVisual.SetLocation(bounds.Left, bounds.Top);
                this.rectangleSelectionVisual.Width = bounds.Width;
                this.rectangleSelectionVisual.Height = bounds.Height;
            }
        }
    }
}
