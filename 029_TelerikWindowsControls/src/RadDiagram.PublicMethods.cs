using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Telerik.Windows;
using Telerik.Windows.Controls.Diagrams;
using Telerik.Windows.Controls.Diagrams.Primitives;
using Telerik.Windows.Controls.TransitionEffects;
using Telerik.Windows.Diagrams.Core;

namespace Telerik.Windows.Controls
{
    public partial class RadDiagram : Control, ISupportContainerGenerator<RadDiagramItem>, IThemable, IGraphInternal, ISerializable, ISupportManipulation
    {
        #region Public members

        /// <summary>
        /// Adds a shape of the specified type with the given content to the diagram.
        /// </summary>
        /// <param name="content">The content of the shape.</param>
        /// <param name="type">The type of the shape.</param>
        /// <param name="position">The position of the shape on the diagram.</param>
        /// <param name="isUndoable">If the addition should be undoable.</param>
        public IShape AddShape(object content, CommonShapeType type, Point? position = null, bool isUndoable = false)
        {
            var shapeGeometry = ShapeFactory.GetShapeGeometry(type);
            var shape = this.AddShape(content, shapeGeometry, position, isUndoable) as RadDiagramShape;
            // The as-cast result is dereferenced without a check. This requires the geometry
            // overload to return a RadDiagramShape, or it throws NullReferenceException.
            shape.GlidingStyle = ShapeFactory.GetGlidingStyle(type);

            return shape;
        }

        public IShape AddShape(object content, FlowChartShapeType type, Point? position = null, bool isUndoable = false)
        {
            var shapeGeometry = ShapeFactory.GetShapeGeometry(type);
            var shape = this.AddShape(content, shapeGeometry, position, isUndoable) as RadDiagramShape;
            shape.GlidingStyle = ShapeFactory.GetGlidingStyle(type);

            return shape;
        }

        public IShape AddShape(object content, ArrowShapeType type, Point? position = null, bool isUndoable = false)
        {
            var shapeGeometry = ShapeFactory.GetShapeGeometry(type);
            var shape = this.AddShape(content, shapeGeometry, position, isUndoable) as RadDiagramShape;
            shape.GlidingStyle = ShapeFactory.GetGlidingStyle(type);

            return shape;
        }

        /// <summary>
        /// Adds a shape to the diagram, that is already part of another diagram or not.
        /// </summary>
        /// <param name="shape">The shape to be added.</param>
        /// <param name="position">The position of the shape on the diagram.</param>
        /// <param name="isUndoable">If the addition should be undoable.</param>
        public IShape AddShape(IShape shape, Point? position = null, bool isUndoable = false)
        {
            // The shape is added before it is positioned. The position change is therefore applied
            // to a shape the diagram already owns and is not part of the recorded add.
            this.controller.AddShape(shape, isUndoable);
            if (position != null)
            {
                shape.Position = position.Value;
            }

            return shape;
        }

        /// <summary>
        /// Scrolls the diagram to the specified position.
        /// </summary>
        /// <param name="horizontalOffset">The horizontal position to be set.</param>
        /// <param name="verticalOffset">The vertical position to be set.</param>
        public void Scroll(double horizontalOffset, double verticalOffset)
        {
            Point newPostion = this.Position;

            newPostion.X += horizontalOffset;
            newPostion.Y += verticalOffset;

            // Position is assigned only when it actually changes, which avoids a redundant
            // property-changed pass and pan. Zero offsets are a no-op.
            if (newPostion != this.Position)
            {
                this.Position = newPostion;
            }
        }

        /// <summary>
        /// Loads a SerializationInfo to a diagram.
        /// </summary>
        /// <param name="info">The diagram SerializationInfo to be deserialized.</param>
        public virtual void Deserialize(SerializationInfo info)
        {
            this.controller.Deserialize(info);
            // Deserialized is raised only after the controller has finished loading. Handlers
            // therefore see the loaded items.
            this.RaiseEvent(new RadRoutedEventArgs(DeserializedEvent, this));
        }

        /// <summary>
        /// Saves a diagram to a SerializationInfo.
        /// </summary>
        /// <returns>A SerializationInfo object.</returns>
        public virtual SerializationInfo Serialize()
        {
            SerializationInfo result = this.controller.Serialize();
            // Serialized is raised before the result is returned, so handlers can still add to the
            // same SerializationInfo.
            this.RaiseEvent(new RadRoutedEventArgs(SerializedEvent, this));
            return result;
        }

        /// <summary>
        /// Removes the specified connection from the diagram.
        /// </summary>
        /// <param name="connection">The connection to be removed.</param>
        /// <param name="isUndoable">If the removal should be undoable.</param>
        public void RemoveConnection(IConnection connection, bool isUndoable = false)
        {
            this.controller.RemoveConnection(connection, isUndoable);
        }

        /// <summary>
        /// Removes the specified shape from the diagram.
        /// </summary>
        /// <param name="shape">The shape to be removed.</param>
        /// <param name="isUndoable">If the removal should be undoable.</param>
        public void RemoveShape(IShape shape, bool isUndoable = false)
        {
            this.controller.RemoveShape(shape, isUndoable);
        }

        /// <summary>
        /// Aligns the specified shapes according to the specified alignment.
        /// </summary>
        /// <param name="alignment">The alignment to use.</param>
        public void Align(Alignment alignment, IEnumerable<IShape> shapes)
        {
            if (shapes == null)
            {
                return;
            }

            this.controller.AlignShapes(alignment, shapes);
        }

        /// <summary>
        /// Snaps the specified shapes edges and center points to one another.
        /// </summary>
        public void Snap(IEnumerable<IShape> shapes)
        {
            if (shapes == null)
            {
                return;
            }

            this.controller.SnapShapes(shapes);
        }

        /// <summary>
        /// Removes everything from the diagram.
        /// The undo stack is automatically cleared before the removal.
        /// </summary>
        public void Clear()
        {
            // The controller is passed false, and the undo stack is cleared as described above.
            // Requery then makes command bindings such as Undo and Paste refresh their enabled
            // state.
            this.controller.Clear(false);

            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Cuts the diagram currently selected items.
        /// </summary>
        [DebuggerStepThrough]
        public void Cut()
        {
            CutInternal();
        }

        /// <summary>
        /// Copies the diagram currently selected items.
        /// </summary>
        public void Copy()
        {
            CopyInternal();
        }

        /// <summary>
        /// Deletes the diagram currently selected items.
        /// This operation removes the items but no change is exported to the clipboard.
        /// </summary>
        public void Delete()
        {
            this.controller.DeleteItems(this.SelectionService.SelectedItems, true);
        }

        /// <summary>
        /// Pastes the contents of the clipboard.
        /// </summary>
        public void Paste()
        {
            IGraphServiceLocator graphServiceLocator = this.ServiceLocator as IGraphServiceLocator;
            if (graphServiceLocator == null)
            {
                // Paste fails loudly when services are missing, because there would be nowhere to
                // send the clipboard data.
                throw new InvalidOperationException("The service locator is null.");
            }

            if (graphServiceLocator.DataTransferService == null)
            {
                throw new InvalidOperationException("The DataTransferService is null, most probably because of a failed custom service registration.");
            }

            // The clipboard object is cast with as, so non-DataObject clipboard content reaches
            // HandlePaste as null.
            graphServiceLocator.DataTransferService.HandlePaste(Clipboard.GetDataObject() as System.Windows.DataObject, result =>
            {
                this.ElementTransfer(result, false);
            });
        }

        /// <summary>
        /// Undoes the previous operation.
        /// </summary>
        public void Undo()
        {
            this.UndoRedoService.Undo();
        }

        /// <summary>
        /// Redoes the previously performed operation.
        /// </summary>
        public void Redo()
        {
            this.UndoRedoService.Redo();
        }

        /// <summary>
        /// Sets the Z index of the diagram items to a value greater than the one of the diagram shapes with greater Z index.
        /// </summary>
        /// <param name="items">The diagram items to be processed.</param>
        public void BringForward(IEnumerable<IDiagramItem> items)
        {
            this.controller.BringForward(items);
        }

        /// <summary>
        /// Sets the Z index of the diagram items to be greater than all diagram shapes on the diagram.
        /// </summary>
        /// <param name="items">The diagram items to be processed.</param>
        public void BringToFront(IEnumerable<IDiagramItem> items)
        {
            this.controller.BringToFront(items, true);
        }

        /// <summary>
        /// Sets the Z index of the diagram items to a value lower than the one of the diagram shapes with lower Z index.
        /// </summary>
        /// <param name="items">The diagram items to be processed.</param>
        public void SendBackward(IEnumerable<IDiagramItem> items)
        {
            this.controller.SendBackward(items);
        }

        /// <summary>
        /// Sets the Z index of the diagram items to be smaller than all diagram shapes on the diagram.
        /// </summary>
        /// <param name="items">The diagram items to be processed.</param>
        public void SendToBack(IEnumerable<IDiagramItem> items)
        {
            this.controller.SendToBack(items);
        }

        /// <summary>
        /// Groups the provided diagram shapes.
        /// The undo/redo is not affected by the operation.
        /// </summary>
        /// <param name="groupName">A name to be used to what the group represents.</param>
        /// <param name="items">The shapes to be grouped.</param>
        /// <returns>A group element that contains the specified shapes</returns>
        public IGroup Group(string groupName = null, params IGroupable[] items)
        {
            return this.Group(groupName, false, items);
        }

        /// <summary>
        /// Groups the provided diagram shapes.
        /// </summary>
        /// <param name="groupName">A name to be used to what the group represents.</param>
        /// <param name="items">The shapes to be grouped.</param>
        /// <param name="isUndoable">Specifies if the operation should be undoable.</param>
        /// <returns>A group element that contains the specified shapes</returns>
        public IGroup Group(string groupName = null, bool isUndoable = false, params IGroupable[] items)
        {
            if (items == null)
            {
                // Null is rejected, but an empty array is passed on to the controller.
                throw new ArgumentNullException("items");
            }
            
            return this.controller.Group(groupName, isUndoable, items);
        }

        /// <summary>
        /// Ungroups the provided groups.
        /// </summary>
        /// <param name="groups">Receives the items to be ungrouped.</param>
        public void Ungroup(params IGroup[] groups)
        {
            this.controller.Ungroup(false, groups);
        }

        /// <summary>
        /// Ungroups the provided groups.
        /// </summary>
        /// <param name="groups">Receives the items to be ungrouped.</param>
        public void Ungroup(bool isUndoable, params IGroup[] groups)
        {
            this.controller.Ungroup(isUndoable, groups);
        }

        /// <summary>
        /// Starts batch transformations on diagram shapes and connections.
        /// </summary>
        /// <returns>The diagram's LayoutState instance.</returns>
        public DiagramLayoutState BeginBatchTransformation()
        {
            // All containers are realized first, so every shape and connection is present in
            // Shapes and Connections and gets an initial state. Items left virtualized would be
            // missing, and the commit would then fail on their keys.
            this.VirtualizationService.ForceRealization();

            DiagramLayoutState initialState = new DiagramLayoutState();

            foreach (IShape shape in this.Shapes)
            {
                // Dictionary.Add throws on a duplicate key. Each shape and connection is expected
                // to appear only once in the collections.
                initialState.ShapeStates.Add(shape, new ShapeLayoutState
                {
                    Position = shape.Position
                });
            }

            foreach (IConnection connection in this.Connections)
            {
                // The connection's own points collection is stored here. It is not an explicit
                // copy.
                initialState.ConnectionStates.Add(connection, new ConnectionLayoutState
                {
                    Points = connection.ConnectionPoints
                });
            }

            return initialState;
        }

        /// <summary>
        /// Commits batch transformations on diagram shapes and connections.
        /// </summary>
        /// <param name="initialState">The diagram's LayoutState instance retrieved by the BeginBatchTransformation method.</param>
        /// <param name="finalState">The diagram's final LayoutState instance.</param>
        /// <param name="animate">A flag indicating whether to animate the position translations of the diagram shapes.</param>
        /// <param name="execute">The command should or should not be executed</param>
        public void CommitBatchTransformation(DiagramLayoutState initialState, DiagramLayoutState finalState, bool animate = false, bool execute = true)
        {
            CompositeCommand all = new CompositeCommand("Diagram Layout");

            if (animate)
            {
                // Each shape is first snapped back to its initial position, so the tween starts
                // from where the batch began and not from wherever the caller left it. Every key
                // in finalState must also exist in initialState, or the indexer throws
                // KeyNotFoundException.
                foreach (IShape key in finalState.ShapeStates.Keys)
                {
                    // The loop variable is copied into a local so each closure captures its own
                    // shape. Under C# 4 a foreach variable would otherwise be shared by all the
                    // lambdas.
                    var cachedShape = key;
                    var oldPosition = initialState.ShapeStates[key].Position;
                    cachedShape.Position = oldPosition;

                    UndoableDelegateCommand command = new UndoableDelegateCommand(
                        "Move Item",
                        s =>
                            Tween.To(cachedShape, new Dictionary<string, double>
                                                  {
                                                      {
                                                          "X", finalState.ShapeStates[cachedShape].Position.X
                                                      },
                                                      {
                                                          "Y", finalState.ShapeStates[cachedShape].Position.Y
                                                      }
                                                  }),
                        s =>
                            Tween.To(cachedShape, new Dictionary<string, double>
                                                  {
                                                      {
                                                          "X", oldPosition.X
                                                      },
                                                      {
                                                          "Y", oldPosition.Y
                                                      }
                                                  }));

                    all.AddCommand(command);
                }

                // The animated path always executes the composite and ignores the execute flag. It
                // also records no connection changes, only shape moves.
                this.UndoRedoService.ExecuteCommand(all);
            }
            else
            {
                foreach (IShape key in finalState.ShapeStates.Keys)
                {
                    Point itemOldPosition = initialState.ShapeStates[key].Position;

                    MoveItemCommand moveItem = new MoveItemCommand("Move Items", key, itemOldPosition, finalState.ShapeStates[key].Position);
                    all.AddCommand(moveItem);
                }

                foreach (IConnection connection in finalState.ConnectionStates.Keys)
                {
                    Action<object> redo = null;
                    // The connection's points are captured now, before any command runs, and undo
                    // restores them. If ConnectionPoints returns the live list, later edits to it
                    // also show up in this snapshot.
                    IList<Point> oldPositions = connection.ConnectionPoints;

                    // The redo delegate is built inline through the null-coalescing assignment, so
                    // the same instance is passed as the command's do action.
                    UndoableDelegateCommand modifyConnection = new UndoableDelegateCommand("Modify Connection", redo ?? (redo = (o) =>
                    {
                        // A null Points value in the final state means the route has no explicit
                        // points. A polyline then has its points cleared and is re-routed by
                        // Update.
                        if (finalState.ConnectionStates[connection].Points != null)
                        {
                            ConnectionUtilities.SetConnectionPoints(connection, finalState.ConnectionStates[connection].Points);

                            connection.Update();
                        }
                        else
                        {
                            if (connection.ConnectionType == ConnectionType.Polyline)
                            {
                                connection.ConnectionPoints.Clear();
                            }

                            connection.Update();
                        }
                    }), x =>
                    {
                        // Undo restores the old points only when the final state carried explicit
                        // points. When the redo only cleared a polyline, undo does not put the old
                        // points back.
                        if (finalState.ConnectionStates[connection].Points != null)
                        {
                            ConnectionUtilities.SetConnectionPoints(connection, oldPositions);

                            connection.Update();
                        }
                    });
                    all.AddCommand(modifyConnection);
                }

                if (execute)
                {
                    this.UndoRedoService.ExecuteCommand(all);
                }
                else
                {
                    // With execute false, the composite is only pushed onto the undo stack. This
                    // suits changes that were already applied to the items.
                    this.UndoRedoService.AddCommand(all);
                }
            }

            // This pairs with ForceRealization in BeginBatchTransformation. Items realized for the
            // batch are virtualized again once the commands are queued or run.
            this.VirtualizationService.Virtualize();
        }

        /// <summary>
        /// Selects all diagram items and displays their selection state.
        /// </summary>
        public void SelectAll()
        {
            if (this.SelectionMode == Telerik.Windows.Diagrams.Core.SelectionMode.None)
            {
                return;
            }

            var items = this.DiagramItems();
            if (this.SelectionMode == Telerik.Windows.Diagrams.Core.SelectionMode.Single)
            {
                // In single selection mode only the last item is selected. An empty diagram passes
                // null to SelectItem.
                this.SelectionService.SelectItem(items.LastOrDefault(), false);
            }
            else
            {
                this.SelectionService.SelectItems(items, false);
            }
        }

        /// <summary>
        /// Clears the selection state of the diagram.
        /// </summary>
        public void DeselectAll()
        {
            // With nothing selected, this returns early and raises no selection change.
            if (this.SelectedIndex == -1)
            {
                return;
            }

            this.SelectionService.ClearSelection();
        }

        /// <summary>
        /// Saves the diagram to the SerilizationValue and returns it
        /// </summary>
        /// <returns>diagram serialization value</returns>
        public string Save()
        {
            return this.Serialize().GetString();
        }

        /// <summary>
        /// Loads the diagram from the serializationValue
        /// </summary>
        /// <param name="serializationValue">The serializationValue</param>
        public void Load(string serializationValue)
        {
            SerializationInfo info = SerializationInfo.CreateDiagramInfo(serializationValue);
            // A value that CreateDiagramInfo cannot parse gives null, and the diagram is left
            // unchanged with no Deserialized event.
            if (info != null)
            {
                this.Deserialize(info);
            }
        }

        /// <summary>
        /// Exports the diagram to a specified stream.
        /// </summary>
        /// <param name="stream">The stream to be used.</param>
        /// <param name="encoder">The encoder to use.</param>
        /// <param name="enclosingBounds">Dimensions in the diagram coordinate system</param>
        /// <param name="returnImageSize">The size of the resulting image.</param>
        /// <param name="backgroundBrush">The brush used for the image background.</param>
        /// <param name="margin">The margin around the exported content.</param>
        /// <param name="dpi">The resolution of the image.</param>
        public void ExportToImage(Stream stream, BitmapEncoder encoder = null, Rect? enclosingBounds = null, Size returnImageSize = new Size(), Brush backgroundBrush = null, Thickness margin = new Thickness(), double dpi = 96)
        {
            if (!enclosingBounds.HasValue)
            {
                enclosingBounds = this.CalculateEnclosingBounds();
            }

            if (encoder == null)
            {
                encoder = new PngBitmapEncoder();
            }

            WriteableBitmap image = this.CreateDiagramImage(enclosingBounds.Value, returnImageSize, backgroundBrush, margin, dpi);
            // A null image means there was nothing to render, and then nothing is written to the
            // stream.
            if (image != null)
            {
                encoder.Frames.Add(BitmapFrame.Create(image));
                encoder.Save(stream);
            }
        }

        public void Export(string exportFormat)
        {
            var dialog = new Microsoft.Win32.SaveFileDialog();
            // Any format other than png is written as BMP, even though the dialog shows the
            // requested extension.
            string currentFormat = string.IsNullOrEmpty(exportFormat) ? "PNG" : exportFormat;
            string lowerCaseFormat = currentFormat.ToLower(CultureInfo.InvariantCulture);
            dialog.DefaultExt = lowerCaseFormat;
            dialog.Filter = string.Format("{1} File (*.{0}) | *.{0}", lowerCaseFormat, currentFormat);
            // ShowDialog returns null only if the dialog was never shown. Here .Value treats
            // cancel as false.
            if (dialog.ShowDialog().Value)
            {
                var fileStream = dialog.OpenFile();
                using (fileStream)
                {
                    if (lowerCaseFormat == "png")
                    {
                        this.ExportToImage(fileStream, null, null, new Size(), this.Background, new Thickness(20));
                    }
                    else
                    {
                        this.ExportToImage(fileStream, new BmpBitmapEncoder(), null, new Size(), this.Background, new Thickness(20));
                    }
                }
            }
        }

        public bool IsInViewport(IDiagramItem item)
        {
            return this.controller.IsInViewport(item);
        }

        /// <summary>
        /// Prints the diagram.
        /// </summary>
        /// <param name="printSettings">The settings for printing.</param>
        public bool Print(RadDiagramPrintSettings printSettings = null)
        {
            RadDiagramPrintService service = new RadDiagramPrintService(this);
            bool result = service.Print(printSettings);
            return result;
        }
        /// <summary>
        /// Changes the zoom level of the diagram to the specified value using the optional target point as zoom center.
        /// </summary>
        public void ZoomIn(double? factor = null, Point? targetPoint = null, bool useAnimation = true)
        {
            this.ChangeZoom(factor, targetPoint, useAnimation, true);
        }

        /// <summary>
        /// Changes the zoom level of the diagram to the specified value using the optional target point as zoom center.
        /// </summary>
        public void ZoomOut(double? factor = null, Point? targetPoint = null, bool useAnimation = true)
        {
            this.ChangeZoom(factor, targetPoint, useAnimation, false);
        }

        /// <summary>
        /// Transforms the diagram to fit the enclosing bounds of its diagram shapes and diagram connections.
        /// </summary>
        public void AutoFit()
        {
            var margin = new Thickness(10);
            this.AutoFit(margin);
        }

        /// <summary>
        /// Transforms the diagram to fit the enclosing bounds of its diagram shapes and diagram connections with the specified thickness.
        /// </summary>
        public void AutoFit(Thickness margin, bool useAnimation = true)
        {
            Rect enclosingBounds = this.CalculateEnclosingBounds();
            Rect currentViewportBounds = new Rect(0, 0, this.ItemsSurfaceActualWidth, this.ItemsSurfaceActualHeight);
            // Nothing is done when there is no content, when the surface has no size, or when the
            // margins use up the whole width or height. Fitting into zero or negative space would
            // produce an invalid zoom.
            if (enclosingBounds.IsEmpty || currentViewportBounds.IsEmpty || currentViewportBounds.Width - margin.Left - margin.Right <= 0 || currentViewportBounds.Height - margin.Top - margin.Bottom <= 0)
            {
                return;
            }

            DiagramTransformationInfo transformationInfo = DiagramTransformationService.CalculateFit(enclosingBounds, currentViewportBounds, margin);
            // Viewport updates are suppressed only during the pan. The zoom that follows then
            // triggers a single update for the combined transform.
            this.suppressViewportUpdate = true;
            this.PanInternal(transformationInfo.PanOffset, useAnimation);
            this.suppressViewportUpdate = false;
            this.ZoomInternal(transformationInfo.ZoomLevel, transformationInfo.ZoomCenter, ZoomType.Absolute, useAnimation);
        }

        /// <summary>
        /// Transforms the diagram to fit the new viewport. New @Position@ is restricted by the current viewport dimensions.
        /// </summary>
        [Obsolete("This method will be removed. Use BringIntoView instead.")]
        public bool FitTo(Rect newViewport, bool useAnimation = true)
        {
            Point position = newViewport.TopLeft;

            // Only the width drives the zoom here, so the height of newViewport is ignored.
            double zoom = this.ItemsSurfaceActualWidth / newViewport.Width;

            if (Utils.IsNanOrInfinity(position))
            {
                return false;
            }

            var currentOffset = position;
            var zoomCenter = new Point(0, 0);

            // The zoom goes through the same coercion as the Zoom property, so it stays within the
            // allowed range before the fit is computed.
            var coercedZoom = (double)OnZoomPropertyCoerced(null, zoom);
            DiagramTransformationInfo transformationInfo = DiagramTransformationService.CalculateFit(currentOffset, zoomCenter, coercedZoom);

            this.suppressViewportUpdate = true;
            this.PanInternal(transformationInfo.PanOffset, useAnimation);
            this.suppressViewportUpdate = false;
            this.ZoomInternal(transformationInfo.ZoomLevel, transformationInfo.ZoomCenter, ZoomType.Absolute, useAnimation);

            return true;
        }
        public bool BringIntoView(Rect newViewPort, bool useAnimation = true)
        {
            if (newViewPort.IsEmpty)
            {
                // An empty rect has infinite negative dimensions and cannot be fitted, so false is
                // returned with no change.
                return false;
            }

            double actualWidth = this.ItemsSurfaceActualWidth;
            double actualHeight = this.ItemsSurfaceActualHeight;
            // The smaller of the two ratios is taken, so the whole rectangle fits on both axes.
            // For example, an 800x600 surface and a 400x200 rect give 2 and 3, so the zoom is 2. A
            // zero width or height yields infinity, which coercion then clamps.
            double zoomFactorX = actualWidth / newViewPort.Width;
            double zoomFactorY = actualHeight / newViewPort.Height;
            var zoomValue = Math.Min(zoomFactorX, zoomFactorY);

            var elementCenter = newViewPort.Center();
            // The pan offset is the rect's center. The zoom center is the surface center, so the
            // rect ends up centered in the view.
            var currentOffset = new Point(elementCenter.X, newViewPort.Center().Y);
            var zoomCenter = new Point(actualWidth / 2, actualHeight / 2);

            double newZoomValue = (double)OnZoomPropertyCoerced(null, zoomValue);
            DiagramTransformationInfo transformationInfo = DiagramTransformationService.CalculateFit(currentOffset, zoomCenter, newZoomValue);

            this.suppressViewportUpdate = true;
            this.PanInternal(transformationInfo.PanOffset, useAnimation);
            this.suppressViewportUpdate = false;
            this.ZoomInternal(transformationInfo.ZoomLevel, transformationInfo.ZoomCenter, ZoomType.Absolute, useAnimation);
            return true;
        }

        public bool BringIntoView(Point position, double zoomLevel = 1, bool useAnimation = true)
        {
            if (Utils.IsNanOrInfinity(position))
            {
                return false;
            }

            var currentOffset = position;
            var zoomCenter = new Point(0, 0);

            var coercedZoom = (double)OnZoomPropertyCoerced(null, zoomLevel);
            DiagramTransformationInfo transformationInfo = DiagramTransformationService.CalculateFit(currentOffset, zoomCenter, coercedZoom);

            this.suppressViewportUpdate = true;
            this.PanInternal(transformationInfo.PanOffset, useAnimation);
            this.suppressViewportUpdate = false;
            this.ZoomInternal(transformationInfo.ZoomLevel, transformationInfo.ZoomCenter, ZoomType.Absolute, useAnimation);

            return true;
        }

        public bool BringIntoView(object item, double zoomLevel = 1, bool useAnimation = true)
        {
            var itemContainer = this.ContainerGenerator.ContainerFromItem(item);

            // A missing container maps to Rect.Empty's center, which is not finite. The NaN check
            // below then returns false instead of panning.
            Point elementCenter = itemContainer == null ? Rect.Empty.Center() : itemContainer.Bounds.Center();
            if (Utils.IsNanOrInfinity(elementCenter))
            {
                return false;
            }

            var currentOffset = elementCenter;
            var zoomCenter = this.ItemsSurfaceCenter;

            double zoomValue = (double)OnZoomPropertyCoerced(null, zoomLevel);
            DiagramTransformationInfo transformationInfo = DiagramTransformationService.CalculateFit(currentOffset, zoomCenter, zoomValue);

            this.suppressViewportUpdate = true;
            this.PanInternal(transformationInfo.PanOffset, useAnimation);
            this.suppressViewportUpdate = false;
            this.ZoomInternal(transformationInfo.ZoomLevel, transformationInfo.ZoomCenter, ZoomType.Absolute, useAnimation);

            return true;
        }

        public void ResetViewport(bool useAnimation = true)
        {
            // The view is reset to origin (0,0) at zoom 1.
            this.BringIntoView(new Point(0, 0), 1, useAnimation);
        }

        #endregion

        #region Overrides

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            if (IsZoomEnabled)
            {
                var useAnimation = (bool)this.GetValue(DiagramAnimations.IsZoomAnimationEnabledProperty);
                // A zero delta is ignored. Positive deltas zoom in and negative deltas zoom out,
                // each by the default step and centered on the pointer.
                if (e.Delta > 0)
                {
                    this.ZoomIn(null, e.GetPosition(this), useAnimation);
                }
                else if (e.Delta < 0)
                {
                    this.ZoomOut(null, e.GetPosition(this), useAnimation);
                }
            }
        }

        protected virtual void OnPositionChanged(Point oldPosition, Point newPosition)
        {
            // Panning is applied without animation, since a Position change is already the final
            // value.
            this.PanInternal(newPosition, false);
        }

        protected virtual void OnZoomChanged(double oldZoom, double newZoom)
        {
            Point oldZoomCenter = this.ItemsSurfaceCenter;
            // The surface center is mapped back into diagram coordinates before zooming, so the
            // zoom stays anchored on what is currently in the middle of the view.
            Point newZoomCenter = this.transformationService.TransformToOriginal(oldZoomCenter);

            // Animation is off here because the property has already changed. This call only
            // applies the transform.
            this.ZoomInternal(newZoom, newZoomCenter, ZoomType.Incremental, false);

            var routedEvent = new RadRoutedPropertyChangedEventArgs<double>(oldZoom, newZoom, RadDiagram.ZoomChangedEvent);
            this.RaiseEvent(routedEvent);
        }

        #endregion

        #region Private Members

        private static object OnPositionPropertyCoerced(DependencyObject d, object baseValue)
        {
            var diagram = (RadDiagram)d;

            var position = (Point)baseValue;

            // A NaN or infinite position is rejected by coercing back to the current Position, so
            // the viewport never moves to an invalid point.
            if (Utils.IsNanOrInfinity(position))
            {
                return diagram.Position;
            }
            else
            {
                return position;
            }
        }

        private static void OnRoutingPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadDiagram diagram = (RadDiagram)d;
            // Only polyline connections are updated, because routing, bridges and corner rounding
            // affect only their geometry.
            diagram.connections
                .Where(connection => connection.ConnectionType == ConnectionType.Polyline)
                .ForEach(connection => connection.Update());
        }

        private static void OnBridgesPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadDiagram diagram = (RadDiagram)d;
            diagram.connections
                .Where(connection => connection.ConnectionType == ConnectionType.Polyline)
                .ForEach(connection => connection.Update());
        }

        private static void OnCornerRoundingPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadDiagram diagram = (RadDiagram)d;
            diagram.connections
                .Where(connection => connection.ConnectionType == ConnectionType.Polyline)
                .ForEach(connection => connection.Update());
        }

        private static void OnPositionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadDiagram diagram = (RadDiagram)d;
            if (diagram != null)
            {
                object value = diagram.GetValue(e.Property);
                diagram.OnPositionChanged((Point)e.OldValue, (Point)value);
            }
        }

        private static object OnZoomPropertyCoerced(DependencyObject d, object baseValue)
        {
            double value = System.Convert.ToDouble(baseValue);

            double result = DiagramTransformationService.CoerceZoom(value);
            return result;
        }

        private static void OnZoomPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadDiagram diagram = (RadDiagram)d;
            if (diagram != null)
            {
                object value = diagram.GetValue(e.Property);
                diagram.OnZoomChanged(System.Convert.ToDouble(e.OldValue), System.Convert.ToDouble(value));
            }
        }

        private double CalculateNewZoom(double oldZoom, double? factor, bool isZoomIn)
        {
            double result = double.NaN;
            // A factor is used only when it is present, greater than zero and finite. A null,
            // zero, negative, NaN or infinite factor falls through to the default step.
            if (factor.HasValue && factor.Value > 0.00d && !Utils.IsNanOrInfinity(factor.Value))
            {
                var newZoom = isZoomIn ? oldZoom + factor.Value : oldZoom - factor.Value;
                result = DiagramTransformationService.CoerceZoom(newZoom);
            }
            else
            {
                // The default step adds or subtracts DiagramConstants.ZoomFactor linearly and
                // clamps with CoerceZoom. For example, 1.0 zoomed in by 0.25 gives 1.25 before
                // coercion.
                if (Telerik.Windows.Diagrams.Core.DiagramConstants.ZoomFactor != 0.5)
                {
                    var newZoom = isZoomIn ? oldZoom + Telerik.Windows.Diagrams.Core.DiagramConstants.ZoomFactor : oldZoom - Telerik.Windows.Diagrams.Core.DiagramConstants.ZoomFactor;
                    result = DiagramTransformationService.CoerceZoom(newZoom);
                }
                else
                {
                    // When DiagramConstants.ZoomFactor is exactly 0.5 and no usable factor is
                    // passed, zoom scales by ZoomScaleFactor (multiplied in, divided out) instead
                    // of stepping by a fixed amount. The result is checked against CoerceZoom, and
                    // if coercion clamped it, the old zoom is kept unchanged. The zoom then never
                    // jumps onto the limit by a partial step.
                    var newZoom = isZoomIn ? oldZoom * Telerik.Windows.Diagrams.Core.DiagramConstants.ZoomScaleFactor : oldZoom / Telerik.Windows.Diagrams.Core.DiagramConstants.ZoomScaleFactor;
                    result = DiagramTransformationService.CoerceZoom(newZoom);
                    result = (result != newZoom) ? oldZoom : newZoom;
                }
            }

            return result;
        }

        #endregion
    }
}
