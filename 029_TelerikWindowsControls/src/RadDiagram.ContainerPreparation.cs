/*
 * Prepares the containers that RadDiagram generates for its items and maps between items and
 * containers. PrepareContainerForItemBase initializes each diagram item with the diagram's
 * services. It copies manipulation and clipboard flags that the diagram has changed from their
 * defaults, applies the theme, and sets DataContext and Content. UpdateContainerStyleAndTemplate
 * then picks a style and display and edit templates by container kind, using GetCorrectTemplate to
 * choose between an explicit template, a template built from DisplayMemberPath, and a selector.
 * GetItemFromContainer and GetContainerFromItem both go through the shared containerGenerator.
 */
using Point = System.Windows.Point;

namespace Telerik.Windows.Controls {
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Markup;
    using System.Windows.Shapes;
    using Telerik.Windows.Controls.Diagrams;
    using Telerik.Windows.Controls.Diagrams.Primitives;
    using Telerik.Windows.Diagrams.Commands;
    using Telerik.Windows.Diagrams.Core;

    /// <summary> 
    /// Represents a layoutable canvas through which a RadDiagram can be displayed.
    /// </summary> 
    public partial class RadDiagram : Control, ISupportContainerGenerator < RadDiagramItem >, IThemable , IGraphInternal, IGraph, ISerializable, ISupportManipulation
    {
        /// <summary>
        /// A style is assigned only when the container has no Style value yet. In that case the
        /// templates read right after applying it are kept as fallbacks, so they are written back
        /// as values when no new template is found.
        /// </summary>
        private void UpdateContainerStyleAndTemplate(FrameworkElement container, object item) {
            var radContainer = container as RadDiagramItem;
            DataTemplate oldTemplate = null;
            DataTemplate oldEditTemplate = null;

            if (container.GetValue(FrameworkElement.StyleProperty) == null) {
                var style = this.GetContainerStyle(item, container);

                if (style != null) {
                    container.SetValue(FrameworkElement.StyleProperty, style);
                    oldTemplate = radContainer.ContentTemplate;
                    oldEditTemplate = radContainer.EditTemplate;
                }
            }

            DataTemplate newTemplate = null;
            DataTemplate newEditTemplate = null;
            DataTemplateSelector templateSelector = null;
            DataTemplateSelector editTemplateSelector = null;

            // Shape-base containers get the shape selectors, but only RadDiagramShape also gets
            // ShapeTemplate and ShapeEditTemplate. Other shape-base kinds are left to
            // DisplayMemberPath or the selectors.
            if (radContainer is RadDiagramShapeBase) {
                templateSelector = this.ShapeTemplateSelector;
                editTemplateSelector = this.ShapeEditTemplateSelector;

                if (radContainer is RadDiagramShape) {
                    newTemplate = this.ShapeTemplate;
                    newEditTemplate = this.ShapeEditTemplate;
                }
            } else if (radContainer is RadDiagramConnection) {
                templateSelector = this.ConnectionTemplateSelector;
                editTemplateSelector = this.ConnectionEditTemplateSelector;
                newTemplate = this.ConnectionTemplate;
                newEditTemplate = this.ConnectionEditTemplate;
            }

            newTemplate = GetCorrectTemplate(newTemplate, templateSelector, container, item, false);
            newEditTemplate = GetCorrectTemplate(newEditTemplate, editTemplateSelector, container, item, true);

            // Containers that are not RadDiagramItem get a style at most and no templates.
            if (radContainer != null) {
                if (newTemplate != null) {
                    radContainer.ContentTemplate = newTemplate;
                } else {
                    if (oldTemplate != null) {
                        radContainer.ContentTemplate = oldTemplate;
                    }
                }

                if (newEditTemplate != null) {
                    radContainer.EditTemplate = newEditTemplate;
                } else {
                    if (oldEditTemplate != null) {
                        radContainer.EditTemplate = oldEditTemplate;
                    }
                }
            }
        }

        /// <summary>
        /// Priority is explicit template, then DisplayMemberPath, then selector, and setting both
        /// of the first two throws. For example, with ShapeTemplate null and DisplayMemberPath
        /// "Name", a TextBlock template bound to Name is returned and the selector is never asked.
        /// With neither set, the selector's answer, possibly null, is returned.
        /// </summary>
        private DataTemplate GetCorrectTemplate(DataTemplate dataTemplate, DataTemplateSelector templateSelector, FrameworkElement container, object item, bool isEditTemplate) {
            DataTemplate returnValue = null;

            if (dataTemplate != null && this.DisplayMemberPath != null) {
                throw new InvalidOperationException("Can not set DataTemplate and DisplayMemberPath simultaneously.");
            }

            if (dataTemplate != null) {
                returnValue = dataTemplate;
            } else if (this.DisplayMemberPath != null) {
                if (isEditTemplate) {
                    returnValue = this.GetEditTemplate();
                } else {
                    returnValue = this.GetDataTemplate();
                }
            } else if (templateSelector != null) {
                returnValue = templateSelector.SelectTemplate(item, container);
            }

            return returnValue;
        }

        /// <summary>
        /// Builds a fresh template on each call, showing the DisplayMemberPath value of the item in
        /// a TextBlock. Sealing makes it read-only before it is handed to a container.
        /// </summary>
        private DataTemplate GetDataTemplate() {
            var template = new DataTemplate();
            var factory = new FrameworkElementFactory(typeof(TextBlock));
            var binding = new Binding { Path = new PropertyPath(this.DisplayMemberPath) };

            factory.SetBinding(TextBlock.TextProperty, binding);
            template.VisualTree = factory;
            template.Seal();

            return template;
        }

        /// <summary>
        /// The TwoWay TextBox binding writes edits back to the item's property at
        /// DisplayMemberPath. The read-only TextBlock template only displays it.
        /// </summary>
        private DataTemplate GetEditTemplate() {
            var template = new DataTemplate();
            var factory = new FrameworkElementFactory(typeof(TextBox));
            var binding = new Binding { Path = new PropertyPath(this.DisplayMemberPath), Mode = BindingMode.TwoWay };

            factory.SetBinding(TextBox.TextProperty, binding);
            template.VisualTree = factory;
            template.Seal();

            return template;
        }

        /// <summary>
        /// Initialize runs before the flags are copied, and the theme is taken from the diagram,
        /// only for containers that implement IDiagramItem.
        /// </summary>
        private void PrepareContainerForItemBase(DependencyObject container, object item) {
            var diagramItem = container as IDiagramItem;

            if (diagramItem != null) {
                diagramItem.Initialize(this.Services, this);
                this.PrepareDiagramItemProperties(diagramItem);
                StyleManager.SetThemeFromParent(container, this);
            }

            // A UIElement item keeps its inherited DataContext, while data items become the
            // DataContext of their container.
            if (!(item is UIElement)) {
                container.SetValue(FrameworkElement.DataContextProperty, item);
            }

            // When the item is its own shape or connection container, it is not placed as its own
            // Content.
            if (!this.IsItemItsOwnConnectionContainerOverride(item) && !this.IsItemItsOwnShapeContainerOverride(item)) {
                container.SetValue(ContentControl.ContentProperty, item);
            }
            
        }

        /// <summary>
        /// Each flag is pushed to the item only when the diagram's value differs from the
        /// property's default. For example, if AllowDelete on the diagram still equals its default,
        /// every item keeps its own AllowDelete. If it was changed, every prepared item receives
        /// the diagram's value.
        /// </summary>
        private void PrepareDiagramItemProperties(IDiagramItem diagramItem) {
            if (this.IsDraggingEnabled != this.GetDefaultValueAsBool(IsDraggingEnabledProperty)) {
                diagramItem.IsDraggingEnabled = this.IsDraggingEnabled;
            }

            if (this.IsResizingEnabled != this.GetDefaultValueAsBool(IsResizingEnabledProperty)) {
                diagramItem.IsResizingEnabled = this.IsResizingEnabled;
            }

            if (this.IsRotationEnabled != this.GetDefaultValueAsBool(IsRotationEnabledProperty)) {
                diagramItem.IsRotationEnabled = this.IsRotationEnabled;
            }

            if (this.IsConnectorsManipulationEnabled != this.GetDefaultValueAsBool(IsConnectorsManipulationEnabledProperty)) {
                diagramItem.IsConnectorsManipulationEnabled = this.IsConnectorsManipulationEnabled;
            }

            if (this.IsManipulationAdornerVisible != this.GetDefaultValueAsBool(IsManipulationAdornerVisibleProperty)) {
                diagramItem.IsManipulationAdornerVisible = this.IsManipulationAdornerVisible;
            }

            if (this.AllowCut != this.GetDefaultValueAsBool(AllowCutProperty))
            {
                diagramItem.AllowCut = this.AllowCut;
            }

            if (this.AllowCopy != this.GetDefaultValueAsBool(AllowCopyProperty))
            {
                diagramItem.AllowCopy = this.AllowCopy;
            }

            if (this.AllowPaste != this.GetDefaultValueAsBool(AllowPasteProperty))
            {
                diagramItem.AllowPaste = this.AllowPaste;
            }

            if (this.AllowDelete != this.GetDefaultValueAsBool(AllowDeleteProperty))
            {
                diagramItem.AllowDelete = this.AllowDelete;
            }
        }

        /// <summary>
        /// Shape-base views use ShapeStyleSelector, with ShapeStyle for RadDiagramShape and
        /// ContainerShapeStyle for RadDiagramContainerShape. Connections use
        /// ConnectionStyleSelector and ConnectionStyle. GetCorrectStyle makes the final choice
        /// between the style and the selector.
        /// </summary>
        private Style GetContainerStyle(object item, DependencyObject view) {
            Style style = null;
            StyleSelector styleSelector = null;

            if (view is RadDiagramShapeBase) {
                styleSelector = this.ShapeStyleSelector;

                if (view is RadDiagramShape) {
                    style = this.ShapeStyle;
                } else if (view is RadDiagramContainerShape) {
                    style = this.ContainerShapeStyle;
                }
            }

            if (view is RadDiagramConnection) {
                styleSelector = this.ConnectionStyleSelector;
                style = this.ConnectionStyle;
            }

            return this.GetCorrectStyle(style, styleSelector, item, view);
        }

        /// <summary>
        /// If the generator has no item for the container, the container itself is returned. A null
        /// container gives null.
        /// </summary>
        private object GetItemFromContainer(RadDiagramItem container) {
            return container != null ? this.containerGenerator.ItemFromContainer(container) ?? container : null;
        }

        /// <summary>
        /// A null item gives null without asking the generator.
        /// </summary>
        private FrameworkElement GetContainerFromItem(object item) {
            return item != null ? this.containerGenerator.ContainerFromItem(item) : null;
        }
    }
}
