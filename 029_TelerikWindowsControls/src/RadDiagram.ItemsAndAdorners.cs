/*
 * Implements the part of RadDiagram that keeps selection, items and adorners consistent with each
 * other and turns drops into diagram content. Selection is coerced and reconciled against Items,
 * and routed select/unselect events are forwarded to the controller. A bound GraphSource's item
 * and link collections are mirrored into Items. The flag isItemsChangingFromGraphSource lets those
 * writes pass the guard in OnItemsCollectionChanged, which otherwise throws. Item changes set
 * shouldLayout when AutoLayout is on, and OnItemsHostLayoutUpdated consumes it once the host has
 * laid out. The template-resolved adorners are repositioned from the selection bounds, and each
 * method null-checks its adorner.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Diagrams;
using Telerik.Windows.Controls.Diagrams.Primitives;
using Telerik.Windows.DragDrop;
using Telerik.Windows.Diagrams.Core;

namespace Telerik.Windows.Controls
{
    public partial class RadDiagram
    {
        /// <summary>
        /// Raised by OnViewportChanged with the property name "Viewport" and the previous and new
        /// viewport rectangles.
        /// </summary>
        public event EventHandler<PropertyEventArgs<Rect>> ViewportChanged;
        /// <summary>
        /// GraphSourceChanging and GraphSourceChanged are raised with empty arguments by
        /// RaiseGraphSourceChangingEvent and RaiseGraphSourceChangedEvent.
        /// </summary>
        public event EventHandler GraphSourceChanging;
        public event EventHandler GraphSourceChanged;

        /// <summary>
        /// Coercion for SelectedItem. Before the Loaded event any value passes unchanged, because
        /// Items may not be filled yet; UpdateSelectionPropertiesInitially reconciles the value
        /// after loading. Null always passes.
        /// </summary>
        private static object CoerceSelectedItem(DependencyObject d, object value)
        {
            var diagram = (RadDiagram)d;

            if (!diagram.isLoaded)
            {
                return value;
            }

            // In Multiple mode the current SelectedItem is returned, so a direct set of
            // SelectedItem has no effect.
            if (diagram.SelectionMode == Telerik.Windows.Diagrams.Core.SelectionMode.Multiple)
            {
                return diagram.SelectedItem;
            }

            if (value != null)
            {
                // Fast path that skips the Contains scan: with SelectedIndex 2 and Items[2] being
                // the value, the value is accepted at once.
                var index = diagram.SelectedIndex;
                if (index > -1 && index < diagram.Items.Count && diagram.Items[index] == value)
                {
                    return value;
                }

                // In single selection, a value that is not in Items is coerced to null.
                if (!diagram.Items.Contains(value))
                {
                    return null;
                }
            }

            return value;
        }

        /// <summary>
        /// Static routed-event handler. The container that raised the event arrives as
        /// OriginalSource and is passed on as an IDiagramItem. Events whose sender is not a
        /// diagram, or whose arguments are not RadRoutedEventArgs, are ignored.
        /// </summary>
        private static void OnSelected(object sender, RoutedEventArgs e)
        {
            var diagram = sender as RadDiagram;
            var args = e as RadRoutedEventArgs;

            if (diagram != null && args != null)
            {
                diagram.controller.SelectItem(args.OriginalSource as IDiagramItem, true);
            }
        }

        /// <summary>
        /// Mirror of OnSelected: the container that raised the event is handed to the controller
        /// for deselection, under the same type checks.
        /// </summary>
        private static void OnUnselected(object sender, RoutedEventArgs e)
        {
            var diagram = sender as RadDiagram;
            var args = e as RadRoutedEventArgs;

            if (diagram != null && args != null)
            {
                diagram.controller.DeselectItem(args.OriginalSource as IDiagramItem);
            }
        }

        /// <summary>
        /// Replaces a shape's connector style only when the shape has no local value or still
        /// carries the old diagram-wide style. A style set individually on a shape therefore
        /// survives a diagram-wide change. Containers that are not shapes are ignored.
        /// </summary>
        private void UpdateShapeConnectorStyle(FrameworkElement container, Style oldStyle, Style newStyle)
        {
            var shape = container as RadDiagramShapeBase;
            if (shape != null)
            {
                if (shape.ReadLocalValue(RadDiagramShapeBase.ConnectorStyleProperty) == DependencyProperty.UnsetValue || shape.ConnectorStyle == oldStyle)
                {
                    shape.SetValue(RadDiagramShapeBase.ConnectorStyleProperty, newStyle);
                }
            }
        }

        /// <summary>
        /// Reapplies the prepare overrides to every item that has a container, so new styles and
        /// templates reach existing containers. Items whose container is missing or of another type
        /// are skipped.
        /// </summary>
        private void UpdateStylesAndTemplates()
        {
            foreach (var item in this.Items)
            {
                var container = this.GetContainerFromItem(item);
                if (container is RadDiagramShapeBase)
                {
                    this.PrepareShapeContainerForItemOverride(container, item);
                }
                else if (container is RadDiagramConnection)
                {
                    this.PrepareConnectionContainerForItemOverride(container, item);
                }
            }
        }

        /// <summary>
        /// The parameters are taken as (new, old) and passed to the helper as (old, new). The
        /// containers are looked up lazily, one per shape, while the loop runs.
        /// </summary>
        private void UpdateShapesConnectorStyle(Style newStyle, Style oldStyle)
        {
            var shapesContainers = this.Shapes.Select(s => this.GetContainerFromItem(s));
            foreach (var container in shapesContainers)
            {
                UpdateShapeConnectorStyle(container as FrameworkElement, oldStyle, newStyle);
            }
        }

        /// <summary>
        /// Whenever a new tip is set, the adorner's additional content is hidden.
        /// </summary>
        private void UpdateInformationTip(object tip)
        {
            if (this.itemInformationAdorner != null)
            {
                this.itemInformationAdorner.InformationTip = tip;
                this.itemInformationAdorner.IsAdditionalContentVisible = false;
            }
        }

        /// <summary>
        /// SelectedItem becomes the first selected item, or null when nothing is selected. IndexOf
        /// then gives -1 for null. shouldChangeSelection is held false while both properties are
        /// written and set back to true afterwards.
        /// </summary>
        private void UpdateSelectionProperties()
        {
            this.shouldChangeSelection = false;
            this.SelectedItem = SelectedItems.FirstOrDefault();
            this.SelectedIndex = Items.IndexOf(SelectedItem);
            this.shouldChangeSelection = true;
        }

        private void OnActiveToolChanged()
        {
            this.controller.ActivateTool(this.ActiveTool);
        }

        /// <summary>
        /// Clips rendering to the control's own size, so content panned or zoomed past the edges is
        /// not drawn outside the control. A new geometry is built on every resize.
        /// </summary>
        private void RadDiagramSizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.Clip = new RectangleGeometry { Rect = new Rect(0, 0, this.ActualWidth, this.ActualHeight) };
        }

        private void MainPanelSizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.UpdateViewport();
        }

        /// <summary>
        /// Sizes the information adorner to cover the selection in current view coordinates. An
        /// empty selection rectangle is replaced by a zero rectangle at the origin.
        /// </summary>
        private void UpdateItemInformationAdornerPosition()
        {
            if (this.itemInformationAdorner == null)
            {
                return;
            }

            Rect bounds = ((IGraph)this).SelectionService.GetSelectionBounds(((IGraph)this).IsVirtualizing, true);
            Rect transformedBounds = this.transformationService.TransformToCurrent(bounds);

            Rect rect = transformedBounds == Rect.Empty ? new Rect(0, 0, 0, 0) : transformedBounds;

            // Snaps to whole pixels without shrinking the area. With X=10.4 and Width=20.3, x
            // becomes 10 and width becomes ceil(20.3+0.4)=21, so the span 10..31 contains
            // 10.4..30.7.
            double x = Math.Floor(rect.X);
            double y = Math.Floor(rect.Y);
            double width = Math.Ceiling(rect.Width + (rect.X - x));
            double height = Math.Ceiling(rect.Height + (rect.Y - y));

            this.itemInformationAdorner.Width = width;
            this.itemInformationAdorner.Height = height;
            this.itemInformationAdorner.SetLocation(x, y);

            // When the adorner angle is strictly between 60 and 120 degrees and something is
            // selected, the size is widened to include the rotation handle. UpdateLayout forces a
            // layout pass before the handle bounds are read. Only width and height change here;
            // the location set above stays.
            if(AdornerService.AdornerAngle > 60 && AdornerService.AdornerAngle < 120 && SelectionService.SelectedItemsCount != 0 && this.manipulationAdorner != null )
            {
                this.itemInformationAdorner.UpdateLayout();
                Rect rotationHandlerBounds = this.transformationService.TransformToCurrent(this.manipulationAdorner.PartResolver.GetRotationElementBounds(false));
                rect = Utils.Union(rect, rotationHandlerBounds);
                width = Math.Ceiling(rect.Width);
                height = Math.Ceiling(rect.Height);
                this.itemInformationAdorner.Width = width;
                this.itemInformationAdorner.Height = height;
            }
        }

        /// <summary>
        /// No-op until the information adorner has been resolved from the template.
        /// </summary>
        private void UpdateItemInformationAdornerAdditionalContentVisiblity(bool isVisible)
        {
            if (this.itemInformationAdorner != null)
            {
                this.itemInformationAdorner.IsAdditionalContentVisible = isVisible;
            }
        }

        private void UpdateItemInformationAdornerInformationTipVisiblity(bool isVisible)
        {
            if (this.itemInformationAdorner != null)
            {
                this.itemInformationAdorner.IsInformationTipVisible = isVisible;
            }
        }

        /// <summary>
        /// Skipped in the designer. It acts only after a click on the diagram or during an items
        /// collection change; the caller clears isItemsCollectionChanged afterwards.
        /// </summary>
        private void UpdateFocusedElement()
        {
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

            if (this.isDiagramClicked || this.isItemsCollectionChanged)
            {
                if (this.Items.Count > 0)
                {
                    bool hasSelectedContainer = false;

                    // With no selected index, the first item inside the viewport that is a
                    // FrameworkElement receives focus.
                    if (this.SelectedIndex == -1)
                    {
                        IDiagramItem item = this.DiagramItems().FirstOrDefault(x => this.IsInViewport(x));

                        if (item != null)
                        {
                            var container = item as FrameworkElement;
                            if (container != null)
                            {
                                container.Focus();
                                hasSelectedContainer = true;
                            }
                        }
                    }

                    // Otherwise the diagram itself takes focus, unless some item is in edit mode,
                    // so an open editor keeps its focus.
                    if (!hasSelectedContainer)
                    {
                        if (!this.DiagramItems().Any(x => x.IsInEditMode))
                        {
                            this.Focus();
                        }
                    }
                }
                else
                {
                    // An empty diagram always focuses itself.
                    this.Focus();
                }

                this.isDiagramClicked = false;
            }
        }

        /// <summary>
        /// Pulls the named adorner parts from the template. Each part is optional: a missing one
        /// leaves its field null, and the update methods check for that. Diagram is assigned before
        /// ApplyTemplate on each adorner.
        /// </summary>
        private void ResolveAdorners()
        {
            this.drawingAdorner = this.GetTemplateChild(PartDrawingAdorner) as DrawingAdorner;
            if (this.drawingAdorner != null)
            {
                this.drawingAdorner.Diagram = this;
                this.drawingAdorner.ApplyTemplate();
            }

            this.manipulationAdorner = this.GetTemplateChild(PartManipulationAdorner) as ManipulationAdorner;
            if (this.manipulationAdorner != null)
            {
                this.manipulationAdorner.Diagram = this;
                this.manipulationAdorner.ApplyTemplate();
                // The manipulation adorner's state is synced right after its template is applied.
                this.UpdateManipulationAdornerState();
            }

            this.connectionManipulationAdorner = this.GetTemplateChild(PartConnectionManipulationAdorner) as ConnectionManipulationAdorner;
            if (this.connectionManipulationAdorner != null)
            {
                this.connectionManipulationAdorner.Diagram = this;
                this.connectionManipulationAdorner.ApplyTemplate();
            }

            groupsAdorner = GetTemplateChild(PartGroupsAdorner) as GroupsAdorner;
            if (groupsAdorner != null)
            {
                // The groups adorner lists the group service's groups. Its container style is
                // bound to the diagram's GroupStyle, so later changes to that property flow
                // through.
                groupsAdorner.ItemsSource = GroupService.Groups;
                groupsAdorner.SetBinding(ItemsControl.ItemContainerStyleProperty, new Binding("GroupStyle")
                {
                    Source = this
                });
            }

            this.itemInformationAdorner = this.GetTemplateChild(PartItemInformationAdorner) as ItemInformationAdorner;
            if (this.itemInformationAdorner != null)
            {
                this.itemInformationAdorner.Diagram = this;
                // Relays the adorner's flag to the diagram's read-only IsAdditionalContentVisible
                // property through its property key.
                this.itemInformationAdorner.IsAdditionalContentVisibleChanged += (_, __) => this.SetValue(IsAdditionalContentVisiblePropertyKey, this.itemInformationAdorner.IsAdditionalContentVisible);
            }

            this.alignmentAdorner = this.GetTemplateChild(PartAlignmentAdorner) as AlignmentAdorner;
            if (this.alignmentAdorner != null)
            {
                this.alignmentAdorner.Diagram = this;
            }
        }

        /// <summary>
        /// Unsubscribes from the previous scrollbars before replacing them. Reapplying the template
        /// therefore neither leaves handlers on old scrollbars nor subscribes twice.
        /// </summary>
        private void ResolveScrollbars()
        {
            if (this.horizontalScrollbar != null)
            {
                this.horizontalScrollbar.ValueChanged -= this.OnHorizontalScrollbarValueChanged;
            }

            this.horizontalScrollbar = this.GetTemplateChild(HorizontalScrollbar) as ScrollBar;

            if (this.horizontalScrollbar != null)
            {
                this.horizontalScrollbar.ValueChanged += this.OnHorizontalScrollbarValueChanged;
            }

            if (this.verticalScrollbar != null)
            {
                this.verticalScrollbar.ValueChanged -= this.OnVerticalScrollbarValueChanged;
            }

            this.verticalScrollbar = this.GetTemplateChild(VerticalScrollbar) as ScrollBar;

            if (this.verticalScrollbar != null)
            {
                this.verticalScrollbar.ValueChanged += this.OnVerticalScrollbarValueChanged;
            }
        }

        /// <summary>
        /// If exactly one item is selected and it is a connection, the connection's own bounds are
        /// used. Otherwise the inflated adorner bounds are used, in both cases with the adorner
        /// service's angle.
        /// </summary>
        private void UpdateManipulationAdorner()
        {
            var connection = SelectionService.SelectedItems.FirstOrDefault() as IConnection;
            bool shouldUseConnectionBounds = connection != null && SelectionService.IsSingleSelected(connection);
            Rect manipulationAdornerBounds = shouldUseConnectionBounds ? connection.Bounds : this.AdornerService.InflatedAdornerBounds;
            this.UpdateManipulationAdorner(manipulationAdornerBounds, AdornerService.AdornerAngle);
        }

        /// <summary>
        /// Update runs even when bounds are skipped, so the adorner always receives the current
        /// selection.
        /// </summary>
        private void UpdateManipulationAdorner(Rect adornerBounds, double rotationAngle)
        {
            if (this.manipulationAdorner == null)
            {
                return;
            }

            // All returns true for an empty selection. A single selected item with the adorner
            // turned off makes isVisible false.
            bool isVisible = this.SelectionService.SelectedItems.All(d => d.IsManipulationAdornerVisible);
            // Bounds are rejected when they equal the zero rectangle or contain NaN or infinity.
            // Rect.Empty has infinite coordinates, so it is rejected as well.
            bool updateBounds = adornerBounds != default(Rect) && isVisible && !adornerBounds.X.IsNanOrInfinity() && !adornerBounds.Y.IsNanOrInfinity() && !adornerBounds.Width.IsNanOrInfinity() && !adornerBounds.Height.IsNanOrInfinity();

            this.manipulationAdorner.Update(SelectionService.SelectedItems, updateBounds);

            if (updateBounds)
            {
                // Same pixel snapping as the information adorner. X=5.7 and Width=10 give x=5 and
                // width=ceil(10.7)=11.
                double x = Math.Floor(adornerBounds.X);
                double y = Math.Floor(adornerBounds.Y);
                double width = Math.Ceiling(adornerBounds.Width + (adornerBounds.X - x));
                double height = Math.Ceiling(adornerBounds.Height + (adornerBounds.Y - y));

                // Move, resize and rotate are applied only when the bounds passed every check.
                this.manipulationAdorner.Move(new Point(x, y));
                this.manipulationAdorner.Resize(width, height);
                this.manipulationAdorner.Rotate(rotationAngle);
            }
        }

        /// <summary>
        /// The bounds only decide whether the adorner is updated with bounds. Nothing is positioned
        /// here, and there is no NaN check.
        /// </summary>
        private void UpdateConnectionManipulationAdorner(Rect adornerBounds)
        {
            if (this.connectionManipulationAdorner == null)
            {
                return;
            }

            bool isVisible = this.SelectionService.SelectedItems.All(d => d.IsManipulationAdornerVisible);
            bool updateBounds = adornerBounds.IsEmpty == false && adornerBounds != default(Rect) && isVisible;

            this.connectionManipulationAdorner.Update(SelectionService.SelectedItems, updateBounds);
        }

        /// <summary>
        /// Only a visible groups adorner is updated, and only for the selected groups.
        /// </summary>
        private void UpdateGroupsAdorner()
        {
            if (this.groupsAdorner != null && this.groupsAdorner.Visibility == Visibility.Visible)
            {
                this.GroupService.SelectedGroups.ForEach(g =>
                {
                    this.groupsAdorner.UpdateGroupPosition(g);
                });
            }
        }

        /// <summary>
        /// Direct edits to Items throw while a GraphSource is set. Edits made by the GraphSource
        /// handlers, or marked as internal, pass.
        /// </summary>
        private void OnItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (!this.isItemsChangingFromGraphSource && !((IGraphInternal)this).IsInternalItemsChange && this.GraphSource != null)
            {
                throw new InvalidOperationException("Cannot modify the Items collection when the GraphSource is set.");
            }

            // isItemsCollectionChanged stays true across the controller update, the event and the
            // focus update, so UpdateFocusedElement acts during this change.
            this.isItemsCollectionChanged = true;

            this.controller.OnItemsChanged(e);
            this.RaiseItemsChangedEvent(e);
            this.UpdateFocusedElement();

            // With AutoLayout on, the layout is deferred to OnItemsHostLayoutUpdated rather than
            // run here.
            if (this.AutoLayout)
            {
                this.shouldLayout = true;
            }

            this.isItemsCollectionChanged = false;
        }

        /// <summary>
        /// Only collections that implement INotifyCollectionChanged are tracked. Changes to plain
        /// lists are not mirrored.
        /// </summary>
        private void AttachCollectionChangedEvent(IGraphSource source)
        {
            INotifyCollectionChanged itemsCollection = source.Items as INotifyCollectionChanged;
            if (itemsCollection != null)
            {
                itemsCollection.CollectionChanged += this.OnGraphSourceItemsChanged;
            }

            INotifyCollectionChanged linksCollection = source.Links as INotifyCollectionChanged;
            if (linksCollection != null)
            {
                linksCollection.CollectionChanged += this.OnGraphSourceLinksChanged;
            }
        }

        /// <summary>
        /// Mirrors AttachCollectionChangedEvent. It must receive the same source that was attached,
        /// or the old handlers stay subscribed.
        /// </summary>
        private void DetachCollectionChangedEvent(IGraphSource source)
        {
            INotifyCollectionChanged itemsCollection = source.Items as INotifyCollectionChanged;
            if (itemsCollection != null)
            {
                itemsCollection.CollectionChanged -= this.OnGraphSourceItemsChanged;
            }

            INotifyCollectionChanged linksCollection = source.Links as INotifyCollectionChanged;
            if (linksCollection != null)
            {
                linksCollection.CollectionChanged -= this.OnGraphSourceLinksChanged;
            }
        }

        /// <summary>
        /// Mirrors the source's node collection into Items. The flag lets OnItemsCollectionChanged
        /// accept these writes while a GraphSource is set.
        /// </summary>
        private void OnGraphSourceItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.isItemsChangingFromGraphSource = true;

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (var item in e.NewItems)
                    {
                        this.Items.Add(item);
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (var item in e.OldItems)
                    {
                        this.Items.Remove(item);
                    }
                    break;
                case NotifyCollectionChangedAction.Reset:
                    // A Reset removes every non-link item and leaves links to the links handler.
                    // ToList takes a snapshot, because removing from Items while enumerating it
                    // would break the enumeration.
                    foreach (var item in this.Items.Where(i => !(i is ILink)).ToList())
                    {
                        this.Items.Remove(item);
                    }
                    break;
            }

            // Replace and Move actions fall through the switch without changing Items.
            this.isItemsChangingFromGraphSource = false;
        }

        /// <summary>
        /// Same pattern as OnGraphSourceItemsChanged, applied to links.
        /// </summary>
        private void OnGraphSourceLinksChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.isItemsChangingFromGraphSource = true;

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (var item in e.NewItems)
                    {
                        this.Items.Add(item);
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (var item in e.OldItems)
                    {
                        this.Items.Remove(item);
                    }
                    break;
                case NotifyCollectionChangedAction.Reset:
                    // A Reset removes only ILink items; shapes stay.
                    foreach (var item in this.Items.OfType<ILink>().ToList())
                    {
                        this.Items.Remove(item);
                    }
                    break;
            }

            this.isItemsChangingFromGraphSource = false;
        }

        /// <summary>
        /// Rebuilds the host's children from Items: the host is cleared, then each item's container
        /// is added. Without an items host this does nothing.
        /// </summary>
        private void AddItemsToCanvas()
        {
            if (this.itemsHost != null)
            {
                this.itemsHost.Children.Clear();
                foreach (var item in Items.ToList())
                {
                    this.AddItemToCanvas(this.containerGenerator.ContainerFromItem(item));
                }
            }
        }

        private void AddItemToCanvas(IDiagramItem container)
        {
            var element = container as FrameworkElement;
            if (element == null)
            {
                return;
            }

            // Adding an element that a panel already holds would throw, so existing children are
            // skipped. VisualChildrenChanged fires only when a child is actually added.
            if (this.itemsHost != null && !this.itemsHost.Children.Contains(element))
            {
                this.itemsHost.Children.Add(element);
                this.OnVisualChildrenChanged();
            }
        }

        /// <summary>
        /// Removes the container only when the host holds it, and raises VisualChildrenChanged only
        /// on a real removal.
        /// </summary>
        private void RemoveItemFromCanvas(IDiagramItem item)
        {
            if (this.itemsHost != null)
            {
                var element = item as FrameworkElement;

                if (element != null && this.itemsHost.Children.Contains(element))
                {
                    this.itemsHost.Children.Remove(element);
                    this.OnVisualChildrenChanged();
                }
            }
        }

        private void OnVisualChildrenChanged()
        {
            if (this.VisualChildrenChanged != null)
            {
                this.VisualChildrenChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Setting isLoaded makes CoerceSelectedItem start validating values against Items.
        /// </summary>
        private void RadDiagramLoaded(object sender, RoutedEventArgs e)
        {
            this.isLoaded = true;
            this.InitializeDragAndDrop();
            this.UpdateSelectionPropertiesInitially();
        }

        /// <summary>
        /// Skipped when isItemSelected is set. Otherwise SelectedIndex wins over SelectedItem.
        /// </summary>
        private void UpdateSelectionPropertiesInitially()
        {
            if (!this.isItemSelected)
            {
                if (this.SelectedIndex > -1)
                {
                    // An index beyond the items is dropped. With 3 items and SelectedIndex 5, the
                    // index becomes -1 and SelectedItem is left as it was.
                    if (this.SelectedIndex >= this.Items.Count)
                    {
                        this.SelectedIndex = -1;
                        return;
                    }
                    this.SelectedItem = this.Items[this.SelectedIndex];
                    return;
                }

                // Without an index, the index is found by an Equals scan. It stays -1 when the
                // item is not in Items.
                if (this.SelectedItem != null && this.Items.Contains(this.SelectedItem))
                {
                    for (var i = 0; i < this.Items.Count; i++)
                    {
                        if (this.SelectedItem.Equals(this.Items[i]))
                        {
                            this.SelectedIndex = i;
                            return;
                        }
                    }
                }
            }
        }

        private void DrawAligningLines(IEnumerable<Rect> logicalLines)
        {
            if (this.alignmentAdorner != null)
            {
                this.alignmentAdorner.DrawAligningLines(logicalLines);
            }
        }

        private void OnViewportChanged(Rect oldValue, Rect newValue)
        {
            if (this.ViewportChanged != null)
            {
                this.ViewportChanged(this, new PropertyEventArgs<Rect>("Viewport", oldValue, newValue));
            }
        }

        /// <summary>
        /// Applies the transformation to the main panel, restores the stored Position and Zoom, and
        /// resets the render origin to (0,0). The animation flags are read from the
        /// DiagramAnimations attached properties on the diagram.
        /// </summary>
        private void InitializePanAndZoomTransformation()
        {
            if (this.mainPanel != null)
            {
                this.transformationService.ApplyTransform(this.mainPanel);

                var panAnimationEnabled = (bool)GetValue(DiagramAnimations.IsPanAnimationEnabledProperty);
                var zoomAnimationEnabled = (bool)GetValue(DiagramAnimations.IsZoomAnimationEnabledProperty);

                // The pan runs with viewport updates suppressed. Only the absolute zoom around
                // (0,0) then runs without that suppression.
                this.suppressViewportUpdate = true;
                this.PanInternal(this.Position, panAnimationEnabled);
                this.suppressViewportUpdate = false;

                this.ZoomInternal(this.Zoom, new Point(0, 0), ZoomType.Absolute, zoomAnimationEnabled);
                this.mainPanel.RenderTransformOrigin = default(Point);
            }
        }

        private void RaiseGraphSourceChangingEvent()
        {
            if (this.GraphSourceChanging != null)
            {
                this.GraphSourceChanging(this, EventArgs.Empty);
            }
        }

        private void RaiseGraphSourceChangedEvent()
        {
            if (this.GraphSourceChanged != null)
            {
                this.GraphSourceChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Converts a point from the current view back to diagram coordinates.
        /// </summary>
        private Point TransformPoint(Point p)
        {
            return this.transformationService.TransformToOriginal(p);
        }

        /// <summary>
        /// Runs after every host layout pass. shouldLayout makes the deferred auto-layout run once
        /// per change.
        /// </summary>
        private void OnItemsHostLayoutUpdated(object sender, EventArgs e)
        {
            if (this.shouldLayout && this.Items.Count > 0)
            {
                var lastShape = this.Shapes.OfType<RadDiagramContainerShape>().LastOrDefault();

                // Waits until the last container shape has loaded, when one exists, and runs the
                // layout with the stored type and settings.
                if (lastShape == null || lastShape.IsLoaded)
                {
                    this.Layout(this.asyncLayoutType, this.asyncLayoutSettings);
                    this.shouldLayout = false;
                }
            }
        }

        #region DataTransfer

        /// <summary>
        /// Creates and adds an image shape with the specified source to the specified position on the diagram.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="position">The position.</param>
        public void AddImageShape(System.IO.Stream source, Point position)
        {
            // Both the service locator and its DataTransferService must exist. The image shape is
            // built by the service and added at the given position.
            var serviceLocator = this.ServiceLocator as IGraphServiceLocator;
            if (serviceLocator == null)
            {
                throw new InvalidOperationException("The service locator is null.");
            }

            if (serviceLocator.DataTransferService == null)
            {
                throw new InvalidOperationException("The DataTransferService is null, most probably because of a failed custom service registration.");
            }

            this.AddShape(serviceLocator.DataTransferService.CreateImage(source), null, position, true);
        }

        /// <summary>
        /// A shape with NaN or infinite size goes to the top-left of the container's content.
        /// Otherwise it is centred: container at (100,50) with bounds 200x100 and a 40x20 shape
        /// gives (180,90).
        /// </summary>
        private void AddShapeToContainer(IShape shape, IContainerShape container)
        {
            if (container != null)
            {
                if (shape.Width.IsNanOrInfinity() || shape.Height.IsNanOrInfinity())
                {
                    container.AddItem(shape, container.ContentBounds.TopLeft());
                }
                else
                {
                    container.AddItem(shape, new Point(container.Position.X + (container.Bounds.Width / 2) - (shape.Width / 2), container.Position.Y + (container.Bounds.Height / 2) - (shape.Height / 2)));
                }
            }
        }

        /// <summary>
        /// Removes the drop handler before adding it, because Loaded can fire more than once and
        /// would otherwise attach duplicate handlers.
        /// </summary>
        private void InitializeDragAndDrop()
        {
            DragDropManager.RemoveDropHandler(this, this.OnDrop);
            this.AllowDrop = true;
            DragDropManager.AddDropHandler(this, this.OnDrop);
        }

        /// <summary>
        /// Tries each payload in turn: image, then items, then a serialized diagram passed to Load
        /// with no drop position, then text. Only the first payload found is used.
        /// </summary>
        private void FileTransfer(DataTransferResult fileDrop, Point dropPosition)
        {
            if (fileDrop.Image != null)
            {
                this.AddDataTransferData(fileDrop.Image, dropPosition, false);
            }
            else if (fileDrop.Items != null)
            {
                this.AddDataTransferItems(fileDrop, dropPosition, true);
            }
            else if (!string.IsNullOrEmpty(fileDrop.SerializedDiagram))
            {
                this.Load(fileDrop.SerializedDiagram);
            }
            else if (!string.IsNullOrEmpty(fileDrop.Text))
            {
                this.AddDataTransferData(fileDrop.Text, dropPosition, false);
            }
        }

        /// <summary>
        /// If the position is not used and the drop point is (0,0), the viewport centre is used
        /// instead. A real drop at (0,0) cannot be told apart from no point.
        /// </summary>
        private void ElementTransfer(DataTransferResult elementDrop, bool usePosition, Point dropPosition = default(Point))
        {
            if (!usePosition)
            {
                if (dropPosition == default(Point))
                {
                    dropPosition = Viewport.Center();
                }
            }

            // Size.Empty is normalised to a zero size before the items are added.
            if (elementDrop.ShapeSize == Size.Empty)
            {
                elementDrop.ShapeSize = default(Size);
            }

            // Items take priority over an image here, and text must contain more than whitespace.
            if (elementDrop.Items != null)
            {
                this.AddDataTransferItems(elementDrop, dropPosition, usePosition);
            }
            else if (elementDrop.Image != null)
            {
                this.AddDataTransferData(elementDrop.Image, dropPosition, usePosition);
            }
            else if (!string.IsNullOrWhiteSpace(elementDrop.Text))
            {
                this.AddDataTransferData(elementDrop.Text, dropPosition, usePosition);
            }
        }

        #endregion
    }
}
