using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using Telerik.Windows.Automation.Peers;
using Telerik.Windows.Controls.Diagrams.AdvancedLayout;
using Telerik.Windows.Diagrams.Core;

namespace Telerik.Windows.Controls.Diagrams
{
    /// <summary>
    /// Represents a Diagram RadDiagramItemBase which is the base for Shape and Connection.
    /// </summary>
    [TemplatePart(Name = PartEditTextBox, Type = typeof(TextBox))]
    public abstract class RadDiagramItem : ContentControl, IDiagramItem, IGroupable, ISupportVirtualization, ICollapsible
    {
        private const string PartEditTextBox = "EditTextBox";

        private TextBox editTextBox;

        private bool cancelEdit;

        private bool commitChanges;

        private Size lastActualSize;

        private Point positionCache;

        private bool isCollapsed;

        /// <summary>
        /// Initializes a new instance of the <see cref="RadDiagramItem"/> class.
        /// </summary>
        protected RadDiagramItem()
        {
            // Size changes are filtered in DiagramItemSizeChanged before OnSizeChanged is called.
            this.SizeChanged += this.DiagramItemSizeChanged;
            // Every new item gets a fresh GUID as its id, and Deserialize overwrites it.
            this.Id = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event EventHandler<PropertyEventArgs> PropertyChanged;

        /// <summary>
        /// Occurs when the parent group changes.
        /// </summary>
        public event EventHandler<PropertyEventArgs<IGroup>> ParentGroupChanged;

        /// <summary>
        /// Occurs before the item enters edit mode.
        /// </summary>
        public event RadRoutedEventHandler PreviewBeginEdit
        {
            add { this.AddHandler(PreviewBeginEditEvent, value); }
            remove { this.RemoveHandler(PreviewBeginEditEvent, value); }
        }

        /// <summary>
        /// Occurs when the item enters edit mode.
        /// </summary>
        public event RadRoutedEventHandler BeginEdit
        {
            add { this.AddHandler(BeginEditEvent, value); }
            remove { this.RemoveHandler(BeginEditEvent, value); }
        }

        /// <summary>
        /// Occurs before the item leaves edit mode.
        /// </summary>
        public event EventHandler<RadRoutedEditEventArgs> PreviewEndEdit
        {
            add { this.AddHandler(PreviewEndEditEvent, value); }
            remove { this.RemoveHandler(PreviewEndEditEvent, value); }
        }

        /// <summary>
        /// Occurs when the item leaves edit mode.
        /// </summary>
        public event EventHandler<RadRoutedEditEventArgs> EndEdit
        {
            add { this.AddHandler(EndEditEvent, value); }
            remove { this.RemoveHandler(EndEditEvent, value); }
        }

        /// <summary>
        /// Gets or sets the editing template.
        /// </summary>
        public DataTemplate EditTemplate
        {
            get { return (DataTemplate)this.GetValue(EditTemplateProperty); }
            set { this.SetValue(EditTemplateProperty, value); }
        }

        /// <summary>
        ///  Gets or sets the brush that will be used to show the outlines of shapes.(Shapes in WPF are drawn by filling in their outlines with Stroke(brush)).
        /// </summary>
        public Brush Stroke
        {
            get { return (Brush)this.GetValue(StrokeProperty); }
            set { this.SetValue(StrokeProperty, value); }
        }

        /// <summary>
        ///  Gets or sets the width of the Stroke brush that is used to fill in a shape's outlines.
        /// </summary>
        public double StrokeThickness
        {
            get { return (double)this.GetValue(StrokeThicknessProperty); }
            set { this.SetValue(StrokeThicknessProperty, value); }
        }

        /// <summary>
        ///  Gets or sets the DoubleCollection of values that specify the style of the dashes and gaps that comprise the dashed pattern of the Line.
        /// </summary>
        public DoubleCollection StrokeDashArray
        {
            get { return (DoubleCollection)this.GetValue(StrokeDashArrayProperty); }
            set { this.SetValue(StrokeDashArrayProperty, value); }
        }
        /// <summary>
        /// Gets or sets the ZIndex property. If it is not set, it will be put on top.
        /// </summary>
        public int ZIndex
        {
            get { return (int)this.GetValue(ZIndexProperty); }
            set { this.SetValue(ZIndexProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the RadDiagramItem is selected.
        /// </summary>
        public bool IsSelected
        {
            get { return (bool)this.GetValue(IsSelectedProperty); }
            set { this.SetValue(IsSelectedProperty, value); }
        }

        /// <summary>
        /// Gets or sets the Position of the item.
        /// </summary>
        public Point Position
        {
            // Position is served from the cache kept by the change callback, not from GetValue.
            get { return this.positionCache; }
            set
            {
                // Setting the current value again is skipped, so no change callback or coercion
                // runs for it.
                if (this.positionCache != value)
                {
                    this.SetValue(PositionProperty, value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the X coordinate of the item.
        /// </summary>
        public double X
        {
            get { return this.Position.X; }

            set
            {
                this.Position = new Point(value, this.Position.Y);
            }
        }

        /// <summary>
        /// Gets or sets the Y coordinate of the item.
        /// </summary>
        public double Y
        {
            get { return this.Position.Y; }
            set { this.Position = new Point(this.Position.X, value); }
        }

        /// <summary>
        /// Gets the bounds of the element.
        /// </summary>
        public virtual Rect Bounds
        {
            get
            {
                // The bounds are the top-left Position combined with ActualSize, so they keep the
                // last positive size while the item is not measured.
                return new Rect(this.Position, this.ActualSize);
            }
        }

        /// <summary>
        /// Gets or sets a value indication whether the item is dynamic.
        /// </summary>
        public bool IsDynamic { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the RadDiagramItem editing mode is enabled.
        /// </summary>
        public bool IsInEditMode
        {
            get { return (bool)this.GetValue(IsInEditModeProperty); }
            set { this.SetValue(IsInEditModeProperty, value); }
        }
        
        /// <summary>
        /// Gets a value indicating whether this instance is collapsed.
        /// </summary>
        /// <returns>true/false.</returns>
        bool ICollapsible.IsCollapsed
        {
            get { return this.isCollapsed; }
            set
            {
                if (this.isCollapsed != value)
                {
                    this.isCollapsed = value;
                    // Collapsing sets Visibility directly. The flag check means repeated sets with
                    // the same value do nothing.
                    this.Visibility = this.isCollapsed ? Visibility.Collapsed : Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether RadDiagramItem is editable.
        /// </summary>
        public bool IsEditable
        {
            get { return (bool)this.GetValue(IsEditableProperty); }
            set { this.SetValue(IsEditableProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether RadDiagramItem is resizing enabled.
        /// </summary>
        public bool IsResizingEnabled
        {
            get { return (bool)this.GetValue(IsResizingEnabledProperty); }
            set { this.SetValue(IsResizingEnabledProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether RadDiagramItem is rotation enabled.
        /// </summary>
        public bool IsRotationEnabled
        {
            get { return (bool)this.GetValue(IsRotationEnabledProperty); }
            set { this.SetValue(IsRotationEnabledProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether RadDiagramItem is dragging enabled.
        /// </summary>
        public bool IsDraggingEnabled
        {
            get { return (bool)this.GetValue(IsDraggingEnabledProperty); }
            set { this.SetValue(IsDraggingEnabledProperty, value); }
        }
        /// <summary>
        /// Gets or sets a value indicating whether RadDiagramItem is connectors enabled. 
        /// </summary>
        public bool IsConnectorsManipulationEnabled
        {
            get { return (bool)this.GetValue(IsConnectorsManipulationEnabledProperty); }
            set { this.SetValue(IsConnectorsManipulationEnabledProperty, value); }
        }
        /// <summary>
        /// Gets or sets a value indicating whether RadDiagramItem is manipulation adorner enabled.
        /// </summary>
        public bool IsManipulationAdornerVisible
        {
            get { return (bool)this.GetValue(IsManipulationAdornerVisibleProperty); }
            set { this.SetValue(IsManipulationAdornerVisibleProperty, value); }
        }

        /// <summary>
        /// Gets the id of the shape.
        /// </summary>
        public string Id { get; private set; }

        /// <summary>
        /// Gets or sets the parent group.
        /// </summary>
        public IGroup ParentGroup
        {
            get { return (IGroup)this.GetValue(GroupProperty); }
            set { this.SetValue(GroupProperty, value); }
        }

        /// <summary>
        /// Gets the parent container of this <see cref="IDiagramItem"/>.
        /// </summary>
        public IContainerShape ParentContainer
        {
            get
            {
                // The container is looked up on each access through RadDiagramContainerShape, not
                // stored on the item.
                return RadDiagramContainerShape.GetParentContainer(this);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether shape can be deleted.
        /// </summary>
        public bool AllowDelete
        {
            get { return (bool)this.GetValue(AllowDeleteProperty); }
            set { this.SetValue(AllowDeleteProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether shape can be cut.
        /// </summary>
        public bool AllowCut
        {
            get { return (bool)this.GetValue(AllowCutProperty); }
            set { this.SetValue(AllowCutProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether shape can be copied.
        /// </summary>
        public bool AllowCopy
        {
            get { return (bool)this.GetValue(AllowCopyProperty); }
            set { this.SetValue(AllowCopyProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether shape can be pasted.
        /// </summary>
        public bool AllowPaste
        {
            get { return (bool)this.GetValue(AllowPasteProperty); }
            set { this.SetValue(AllowPasteProperty, value); }
        }

        ItemVisibility ISupportVirtualization.VirtualizationState
        {
            // The state is kept in the DiagramSurface ItemVisibility attached property on this
            // item. That is the same value the Visibility binding reads.
            get { return DiagramSurface.GetItemVisibility(this); }
            set { DiagramSurface.SetItemVisibility(this, value); }
        }

        /// <summary>
        /// Gets a value indicating whether is selected as a part of a group.
        /// </summary>
        protected bool IsSelectedInGroup
        {
            // This is true only when the item is one of several selected items. For example, with
            // 2 items selected it is true and the SelectedInGroup state is used instead of
            // Selected. With 1 item selected it is false.
            get { return this.IsSelected && this.SelectionService != null && this.SelectionService.SelectedItemsCount > 1; }
        }

        /// <summary>
        /// Gets the parent Diagram for this object.
        /// </summary>
        protected IGraphInternal Diagram { get; private set; }

        /// <summary>
        /// Gets the graph service locator for this object.
        /// </summary>
        protected IGraphServiceLocator ServiceLocator { get; private set; }

        /// <summary>
        /// ZIndex dependency property.
        /// </summary>
        public static readonly DependencyProperty ZIndexProperty = DependencyPropertyExtensions.Register(
            "ZIndex", typeof(int), typeof(RadDiagramItem), new PropertyMetadata(-1, OnZIndexPropertyChanged));

        /// <summary>
        /// IsSelected dependency property.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty =
            DependencyPropertyExtensions.Register(
            "IsSelected", typeof(bool), typeof(RadDiagramItem), new PropertyMetadata(false, OnIsSelectedPropertyChanged, CoerceIsSelected));

        /// <summary>
        /// Position dependency property.
        /// </summary>
        public static readonly DependencyProperty PositionProperty =
            DependencyPropertyExtensions.Register(
            "Position", typeof(Point), typeof(RadDiagramItem), new FrameworkPropertyMetadata(default(Point), OnPositionPropertyChanged, OnPositionPropertyCoerced));

        /// <summary>
        /// IsInEditMode dependency property.
        /// </summary>
        public static readonly DependencyProperty IsInEditModeProperty =
            DependencyPropertyExtensions.Register(
            "IsInEditMode", typeof(bool), typeof(RadDiagramItem), new PropertyMetadata(false, OnIsInEditModePropertyChanged, CoerceIsInEditMode));

        /// <summary>
        /// IsEditable dependency property.
        /// </summary>
        public static readonly DependencyProperty IsEditableProperty =
            DependencyPropertyExtensions.Register(
            "IsEditable", typeof(bool), typeof(RadDiagramItem), new PropertyMetadata(true, OnIsEditablePropertyChanged));

        /// <summary>
        /// EditTemplate dependency property.
        /// </summary>
        public static readonly DependencyProperty EditTemplateProperty =
            DependencyPropertyExtensions.Register(
            "EditTemplate", typeof(DataTemplate), typeof(RadDiagramItem), new PropertyMetadata(null));

        /// <summary>
        /// Stroke dependency property.
        /// </summary>
        public static readonly DependencyProperty StrokeProperty =
            DependencyPropertyExtensions.Register(
            "Stroke", typeof(Brush), typeof(RadDiagramItem));

        /// <summary>
        /// StrokeThickness dependency property.
        /// </summary>
        public static readonly DependencyProperty StrokeThicknessProperty =
            DependencyPropertyExtensions.Register(
            "StrokeThickness", typeof(double), typeof(RadDiagramItem), new PropertyMetadata(1.0, OnStrokeThicknessPropertyChangedChanged));

        /// <summary>
        /// StrokeDashArray dependency property.
        /// </summary>
        public static readonly DependencyProperty StrokeDashArrayProperty =
            DependencyPropertyExtensions.Register(
            "StrokeDashArray", typeof(DoubleCollection), typeof(RadDiagramItem), new PropertyMetadata(new DoubleCollection()));

        /// <summary>
        /// Group dependency property.
        /// </summary>
        public static readonly DependencyProperty GroupProperty =
            DependencyProperty.Register(
            "Group", typeof(IGroup), typeof(RadDiagramItem), new PropertyMetadata(null, OnGroupPropertyChanged));

        /// <summary>
        /// IsResizingEnabled dependency property.
        /// </summary>
        public static readonly DependencyProperty IsResizingEnabledProperty = DependencyPropertyExtensions.Register(
            "IsResizingEnabled", typeof(bool), typeof(RadDiagramItem), new PropertyMetadata(true));

        /// <summary>
        /// IsRotationEnabled dependency property.
        /// </summary>
        public static readonly DependencyProperty IsRotationEnabledProperty = DependencyPropertyExtensions.Register(
            "IsRotationEnabled", typeof(bool), typeof(RadDiagramItem), new PropertyMetadata(true));

        /// <summary>
        /// IsDraggingEnabled dependency property.
        /// </summary>
        public static readonly DependencyProperty IsDraggingEnabledProperty = DependencyPropertyExtensions.Register(
            "IsDraggingEnabled", typeof(bool), typeof(RadDiagramItem), new PropertyMetadata(true));

        /// <summary>
        /// IsConnectorsManipulationEnabled dependency property.
        /// </summary>
        public static readonly DependencyProperty IsConnectorsManipulationEnabledProperty = DependencyPropertyExtensions.Register(
            "IsConnectorsManipulationEnabled", typeof(bool), typeof(RadDiagramItem), new PropertyMetadata(true));

        /// <summary>
        /// IsManipulationAdornerVisible dependency property.
        /// </summary>
        public static readonly DependencyProperty IsManipulationAdornerVisibleProperty = DependencyPropertyExtensions.Register(
            "IsManipulationAdornerVisible", typeof(bool), typeof(RadDiagramItem), new PropertyMetadata(true));

        /// <summary>
        /// AllowDelete dependency property.
        /// </summary>
        public static readonly DependencyProperty AllowDeleteProperty = DependencyPropertyExtensions.Register(
            "AllowDelete", typeof(bool), typeof(RadDiagramItem), new PropertyMetadata(true));

        /// <summary>
        /// AllowCut dependency property.
        /// </summary>
        public static readonly DependencyProperty AllowCutProperty = DependencyPropertyExtensions.Register(
            "AllowCut", typeof(bool), typeof(RadDiagramItem), new PropertyMetadata(true));
        

        /// <summary>
        /// AllowCopy dependency property.
        /// </summary>
        public static readonly DependencyProperty AllowCopyProperty = DependencyPropertyExtensions.Register(
            "AllowCopy", typeof(bool), typeof(RadDiagramItem), new PropertyMetadata(true));

        /// <summary>
        /// AllowPaste dependency property.
        /// </summary>
        public static readonly DependencyProperty AllowPasteProperty = DependencyPropertyExtensions.Register(
            "AllowPaste", typeof(bool), typeof(RadDiagramItem), new PropertyMetadata(true));

        /// <summary>
        /// PreviewBeginEdit routed event.
        /// </summary>
        public static readonly RoutedEvent PreviewBeginEditEvent = EventManager.RegisterRoutedEvent(
            "PreviewBeginEdit", RoutingStrategy.Tunnel, typeof(RadRoutedEventHandler), typeof(RadDiagramItem));

        /// <summary>
        /// BeginEdit routed event.
        /// </summary>
        public static readonly RoutedEvent BeginEditEvent = EventManager.RegisterRoutedEvent(
            "BeginEdit", RoutingStrategy.Bubble, typeof(RadRoutedEventHandler), typeof(RadDiagramItem));

        /// <summary>
        /// PreviewEndEdit routed event.
        /// </summary>
        public static readonly RoutedEvent PreviewEndEditEvent = EventManager.RegisterRoutedEvent(
            "PreviewEndEdit", RoutingStrategy.Tunnel, typeof(EventHandler<RadRoutedEditEventArgs>), typeof(RadDiagramItem));

        /// <summary>
        /// EndEdit routed event.
        /// </summary>
        public static readonly RoutedEvent EndEditEvent = EventManager.RegisterRoutedEvent(
            "EndEdit", RoutingStrategy.Bubble, typeof(EventHandler<RadRoutedEditEventArgs>), typeof(RadDiagramItem));

        /// <summary>
        /// Gets the Visual bounds.
        /// </summary>
        protected virtual Size ActualSize
        {
            // An explicit Width or Height is never reported below its minimum. For example, Width
            // 50 with MinWidth 80 gives 80. A NaN Width or Height falls back to the rendered size.
            get
            {
                double width = double.IsNaN(this.Width) ? this.ActualWidth : Math.Max(this.Width, this.MinWidth);
                double height = double.IsNaN(this.Height) ? this.ActualHeight : Math.Max(this.Height, this.MinHeight);

                // Only a size with both sides positive is cached. Before layout, or while the item
                // is collapsed, the rendered size can be zero, and then the last good size is
                // returned instead. Until one is seen, the result is the default Size of 0 by 0.
                if (height > 0 && width > 0)
                {
                    this.lastActualSize = new Size(width, height);
                }

                return this.lastActualSize;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the edit state should use the inplace TextBox editor template.
        /// </summary>
        /// <value><c>true</c> if the EditTemplate is not set and the content is string; otherwise, <c>false</c>.</value>
        private bool UseTextBoxEditor
        {
            get
            {
                // Null content counts as text, so an empty item can still be edited with the
                // TextBox.
                return this.EditTemplate == null && (this.Content == null || this.Content is string);
            }
        }

        private string ContentString
        {
            get
            {
                if (this.Content != null)
                {
                    return this.Content.ToString();
                }

                return string.Empty;
            }
        }

        private IUndoRedoService UndoRedoService
        {
            get
            {
                if (this.ServiceLocator != null)
                {
                    return this.ServiceLocator.UndoRedoService;
                }

                return null;
            }
        }

        private ISelectionService<IDiagramItem> SelectionService
        {
            get
            {
                if (this.ServiceLocator != null)
                {
                    return this.ServiceLocator.SelectionService;
                }

                return null;
            }
        }

        /// <summary>
        /// Invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            this.editTextBox = this.GetTemplateChild(PartEditTextBox) as TextBox;
            // If IsInEditMode was already true when the template is applied, the new TextBox is
            // filled and focused here. BeginEdit is not raised again.
            if (this.IsInEditMode)
            {
                this.GoToEditMode();
            }

            this.UpdateVisualStates();
        }

        /// <summary>
        /// Restores the state of the shape.
        /// </summary>
        /// <param name="info">The serialization info.</param>
        public virtual void Deserialize(SerializationInfo info)
        {
            // The "Id" entry is required, because ToString is called on it directly. It replaces
            // the GUID created in the constructor. Every other key is optional.
            this.Id = info["Id"].ToString();

            // A missing Content entry leaves the current content untouched. Unlike the style keys
            // below, it is not cleared.
            if (info["Content"] != null)
            {
                this.Content = info["Content"];
            }

            if (info["Stroke"] != null)
            {
                this.Stroke = SerializationExtensions.GetBrush(info["Stroke"], "Stroke");
            }
            else
            {
                // When a key is missing, the property is reset through ClearIfNoBindingAndSet
                // rather than being left at a value from before the load.
                this.ClearIfNoBindingAndSet(StrokeProperty);
            }

            if (info["StrokeThickness"] != null)
            {
                // Numbers are parsed with the invariant culture, to match the ToInvariant calls
                // used in Serialize.
                this.StrokeThickness = Convert.ToDouble(info["StrokeThickness"], CultureInfo.InvariantCulture);
            }
            else
            {
                this.ClearIfNoBindingAndSet(StrokeThicknessProperty);
            }

            if (info["StrokeDashArray"] != null)
            {
                this.StrokeDashArray = info["StrokeDashArray"].ToString().ToDoubleCollection();
            }
            else
            {
                this.ClearIfNoBindingAndSet(StrokeDashArrayProperty);
            }
            
            if (info["Background"] != null)
            {
                this.Background = SerializationExtensions.GetBrush(info["Background"], "Background");
            }
            else
            {
                this.ClearIfNoBindingAndSet(BackgroundProperty);
            }

            if (info["Foreground"] != null)
            {
                this.Foreground = SerializationExtensions.GetBrush(info["Foreground"], "Foreground");
            }
            else
            {
                this.ClearIfNoBindingAndSet(ForegroundProperty);
            }

            if (info["BorderBrush"] != null)
            {
                this.BorderBrush = SerializationExtensions.GetBrush(info["BorderBrush"], "BorderBrush");
            }
            else
            {
                this.ClearIfNoBindingAndSet(BorderBrushProperty);
            }

            if (info["Thickness"] != null) 
            {
                this.BorderThickness = SerializationExtensions.GetThickness(info["Thickness"].ToString());
            }
            else 
            {
                this.ClearIfNoBindingAndSet(BorderThicknessProperty);
            }

            if (info["IsEditable"] != null)
            {
                this.IsEditable = SerializationExtensions.GetBoolean(info["IsEditable"].ToString());
            }
            else
            {
                this.ClearIfNoBindingAndSet(IsEditableProperty);
            }

            if (info["FontSize"] != null)
            {
                this.FontSize = double.Parse(info["FontSize"].ToString(), CultureInfo.InvariantCulture);
            }
            else
            {
                this.ClearIfNoBindingAndSet(FontSizeProperty);
            }

            if (info["FontWeight"] != null)
            {
                this.FontWeight = FontWeight.FromOpenTypeWeight(int.Parse(info["FontWeight"].ToString()));
            }
            else
            {
                this.ClearIfNoBindingAndSet(FontWeightProperty);
            }

            if (info["FontFamily"] != null)
            {
                this.FontFamily = new FontFamily(info["FontFamily"].ToString());
            }
            else
            {
                this.ClearIfNoBindingAndSet(FontFamilyProperty);
            }
        }

        /// <summary>
        /// Saves the state of the shape.
        /// </summary>
        /// <returns>Serialization info.</returns>
        public virtual SerializationInfo Serialize()
        {
            // Only values set locally are written. Values that come from styles, themes or
            // defaults are left out, and they are supplied again by the same source when loaded.
            SerializationInfo info = ((IDiagramItem)this).GetSerializationInfo();

            // UIElement content is not stored. Any other content is stored as its ToString text,
            // so it comes back as a string.
            if (!(this.Content is UIElement) && this.Content != null)
            {
                info["Content"] = this.Content.ToString();
            }

            // Stroke
            if (this.IsLocalValueSet(StrokeProperty) && this.Stroke != null)
            {
                info["Stroke"] = this.Stroke.GetBrushInfo("Stroke");
            }

            // IsEditable
            if (this.IsLocalValueSet(IsEditableProperty))
            {
                info["IsEditable"] = this.IsEditable;
            }
            
            // StrokeThickness
            if (this.IsLocalValueSet(StrokeThicknessProperty))
            {
                info["StrokeThickness"] = this.StrokeThickness.ToInvariant();
            }

            // StrokeDashArray
            if (this.IsLocalValueSet(StrokeDashArrayProperty) && this.StrokeDashArray != null)
            {
                info["StrokeDashArray"] = this.StrokeDashArray.ToInvariant();
            }
            
            // Background
            if (this.IsLocalValueSet(BackgroundProperty) && this.Background != null)
            {
                info["Background"] = this.Background.GetBrushInfo("Background");
            }

            // Foreground
            if (this.IsLocalValueSet(ForegroundProperty) && this.Foreground != null)
            {
                info["Foreground"] = this.Foreground.GetBrushInfo("Foreground");
            }

            // BorderBrush
            if (this.IsLocalValueSet(BorderBrushProperty) && this.BorderBrush != null)
            {
                info["BorderBrush"] = this.BorderBrush.GetBrushInfo("BorderBrush");
            }

            // BorderThickness
            if (this.IsLocalValueSet(BorderThicknessProperty))
            {
                // BorderThickness is stored under the key "Thickness", and Deserialize reads the
                // same key.
                info["Thickness"] = this.BorderThickness.GetThicknessInfo();
            }

            // FontSize
            if (this.IsLocalValueSet(FontSizeProperty))
            {
                info["FontSize"] = this.FontSize.ToInvariant();
            }

            // Fontweight
            if (this.IsLocalValueSet(FontWeightProperty))
            {
                // The font weight is stored as its OpenType integer, and Deserialize reads it back
                // with FontWeight.FromOpenTypeWeight.
                info["FontWeight"] = this.FontWeight.ToOpenTypeWeight();
            }

            // FontFamily
            if (this.IsLocalValueSet(FontFamilyProperty))
            {
                info["FontFamily"] = this.FontFamily.ToString();
            }

            return info;
        }

        void IDiagramItem.Initialize(IGraphServiceLocator serviceLocator, IGraphInternal graph)
        {
            this.Initialize(serviceLocator, graph);
        }

        /// <summary>
        /// Cancels edit mode, if it is in progress.
        /// </summary>
        internal void CancelEdit()
        {
            if (this.IsInEditMode)
            {
                // The cancel flag is raised only for the duration of the IsInEditMode change. This
                // makes the change callback skip writing back the TextBox text and report EndEdit
                // as not committed. The finally block resets the flag even if a handler throws. If
                // a PreviewEndEdit handler marks the event handled, coercion keeps the item in
                // edit mode despite the cancel.
                try
                {
                    this.cancelEdit = true;
                    this.IsInEditMode = false;
                    // Takes focus back to the item itself, away from the edit TextBox.
                    this.Focus();
                }
                finally
                {
                    this.cancelEdit = false;
                }
            }
        }

        private Binding visibilityBinding;
        /// <summary>
        /// Binds visibility to virtualization visibility.
        /// </summary>
        internal void BindVisibilityToVirtualizationVisibility()
        {
            // Binding is done at most once. The field marks whether the binding is active, and a
            // second call leaves the existing binding in place.
            if (this.visibilityBinding == null)
            {
                // Visibility follows the item's own ItemVisibility attached value, through the
                // converter, in both directions.
                this.visibilityBinding = new Binding();
                this.visibilityBinding.Path = new PropertyPath(DiagramSurface.ItemVisibilityProperty);
                this.visibilityBinding.Source = this;
                this.visibilityBinding.Mode = BindingMode.TwoWay;
                this.visibilityBinding.Converter = ItemVisibilityToVisibilityConverter.Instance;
                this.SetBinding(VisibilityProperty, this.visibilityBinding);
            }
        }

        /// <summary>
        /// Removes the bind for visibility to virtualization visibility.
        /// </summary>
        internal void UnBindVisibilityToVirtualizationVisibility()
        {
            if (this.visibilityBinding != null)
            {
                // The bound value is dropped first. Then Visibility is set as a local value taken
                // from the virtualization state, so the item keeps showing or hiding as it did. A
                // Collapsed state maps to Collapsed, and every other state maps to Visible.
                this.SetValue(VisibilityProperty, DependencyProperty.UnsetValue);
                this.visibilityBinding = null;
                var itemVisibility = ((ISupportVirtualization)this).VirtualizationState == ItemVisibility.Collapsed ? Visibility.Collapsed : Visibility.Visible;
                this.SetValue(VisibilityProperty, itemVisibility);
            }
        }

        /// <summary>
        /// Updates the visual states configuration.
        /// </summary>
        protected internal virtual void UpdateVisualStates()
        {
            // The edit state name depends on the editor in use. TextBoxEditMode is used for the
            // built-in TextBox, and NormalEditMode is used for an EditTemplate or non-string
            // content.
            if (this.UseTextBoxEditor)
            {
                VisualStateManager.GoToState(this, this.IsInEditMode ? "TextBoxEditMode" : "NormalMode", true);
            }
            else
            {
                VisualStateManager.GoToState(this, this.IsInEditMode ? "NormalEditMode" : "NormalMode", true);
            }

            // The hover state and the selection state are applied without transitions. Only the
            // edit-mode state is applied with them.
            VisualStateManager.GoToState(this, this.IsMouseOver ? "MouseOver" : "Normal", false);
            if (this.IsSelectedInGroup)
            {
                VisualStateManager.GoToState(this, "SelectedInGroup", false);
            }
            else
            {
                VisualStateManager.GoToState(this, this.IsSelected ? "Selected" : "Unselected", false);
            }
        }

        /// <summary>
        /// Initializes the specified service locator.
        /// </summary>
        /// <param name="serviceLocator">The service locator.</param>
        /// <param name="graph">The diagram UI.</param>
        protected virtual void Initialize(IGraphServiceLocator serviceLocator, IGraphInternal graph)
        {
            this.ServiceLocator = serviceLocator;
            this.Diagram = graph;

            // Visibility is tied to virtualization only when the diagram virtualizes at the moment
            // of initialization.
            if (this.Diagram.IsVirtualizing)
            {
                this.BindVisibilityToVirtualizationVisibility();
            }
        }

        /// <summary>
        /// Raises the <see cref="Telerik.Windows.Diagrams.Core.IPropertyChanged.PropertyChanged"/> event.
        /// </summary>
        /// <param name="name">The name.</param>
        protected virtual void OnPropertyChanged(string name)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyEventArgs(name));
            }
        }

        /// <summary>
        /// Called when <see cref="IsEditable"/> is changed.
        /// </summary>
        /// <param name="oldIsEditable">Old Is Editable.</param>
        /// <param name="isEditable">current value.</param>
        protected virtual void OnIsEditableChanged(bool oldIsEditable, bool isEditable)
        {
        }

        /// <summary>
        /// Called when <see cref="IsInEditMode"/> is changed.
        /// </summary>
        /// <param name="oldIsInEditMode">old status.</param>
        /// <param name="isInEditMode">current status.</param>
        protected virtual void OnIsInEditModeChanged(bool oldIsInEditMode, bool isInEditMode)
        {
            // Nothing below runs if either the diagram or the item is not editable. That means no
            // BeginEdit or EndEdit, no PropertyChanged and no visual state update, even though
            // IsInEditMode itself has changed. Diagram must already be set by Initialize.
            if (!this.Diagram.IsEditable || !this.IsEditable)
            {
                return;
            }

            if (isInEditMode)
            {
                this.GoToEditMode();
                this.RaiseEvent(new RadRoutedEventArgs(BeginEditEvent, this));
            }
            else
            {
                // The TextBox text is written back only for the built-in TextBox editor, only when
                // this is not a cancel and only when PreviewEndEdit left CommitChanges true.
                if (this.UseTextBoxEditor && this.editTextBox != null && !this.cancelEdit)
                {
                    if (this.commitChanges)
                    {
                        // The old content is captured before the command runs, so undo restores
                        // it. The change goes through the undo service so it can be undone. This
                        // needs ServiceLocator to have been set.
                        var oldContent = this.Content;
                        this.UndoRedoService.ExecuteCommand(new UndoableDelegateCommand("Edit Item", x => this.Content = this.editTextBox.Text, x => this.Content = oldContent));
                    }
                }

                object editedContent = this.GetEditedContent();
                // The commit flag in EndEdit is the inverse of the cancel flag. A plain exit
                // reports true even when PreviewEndEdit turned CommitChanges off.
                this.RaiseEvent(new RadRoutedEditEventArgs(EndEditEvent, this, editedContent, !this.cancelEdit));
            }

            this.OnPropertyChanged("IsInEditMode");
            this.UpdateVisualStates();
        }

        /// <summary>
        /// Called when <see cref="IsSelected"/> is changed.
        /// </summary>
        /// <param name="oldValue">old value.</param>
        /// <param name="newValue">new value.</param>
        protected virtual void OnIsSelectedChanged(bool oldValue, bool newValue)
        {
            if (newValue)
            {
                this.Focus();
            }
            else
            {
                // Deselecting ends edit mode. This goes through the same coercion, so a handled
                // PreviewEndEdit can keep the item in edit mode. Selecting takes keyboard focus.
                this.IsInEditMode = false;
            }

            this.NotifyChangedSelection(newValue);
            this.UpdateVisualStates();
        }

        /// <summary>
        /// Called when <see cref="ZIndex"/> is changed.
        /// </summary>
        /// <param name="newValue">new value.</param>
        protected virtual void OnZIndexChanged(int newValue)
        {
            // The value is copied to Panel.ZIndex, which decides the drawing order inside the
            // hosting panel. The registered default for ZIndex is -1.
            Panel.SetZIndex(this, newValue);
            this.OnPropertyChanged("ZIndex");
        }

        /// <summary>
        /// Called when Size is changed.
        /// </summary>
        /// <param name="newSize">The new size.</param>
        /// <param name="oldSize">The old size.</param>
        protected virtual void OnSizeChanged(Size newSize, Size oldSize)
        {
            this.OnPropertyChanged("Bounds");
        }

        /// <summary>
        /// Called when <see cref="ParentGroup"/> name is changed.
        /// </summary>
        protected virtual void OnGroupNameChanged()
        {
            this.OnPropertyChanged("GroupName");
        }
        
        /// <summary>
        /// Called when <see cref="StrokeThickness"/> is changed.
        /// </summary>
        protected virtual void OnStrokeThicknessChanged()
        {
        }

        /// <summary>
        /// Called after <see cref="Position"/> is changed.
        /// </summary>
        /// <param name="oldPosition">The old position.</param>
        /// <param name="newPosition">The new position.</param>
        protected virtual void OnPositionChanged(Point oldPosition, Point newPosition)
        {
            this.SetLocation(this.Position);
        }

        /// <summary>
        /// Called when Position property changes start. Use it to catch change and return new value when needed.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <returns>The coerced value.</returns>
        protected virtual object OnPositionCoerced(Point position)
        {
            // A coordinate that is NaN or infinite rejects the whole point, and the current
            // position is kept. For example, setting X to NaN leaves both X and Y unchanged.
            if (position.X.IsNanOrInfinity() || position.Y.IsNanOrInfinity())
            {
                return this.Position;
            }

            return position;
        }

        /// <summary>
        /// When overridden in a derived class, returns class-specific <see cref="T:System.Windows.Automation.Peers.AutomationPeer"/> subclass instances for the DiagramItem base classes.
        /// </summary>
        /// <returns>
        /// The class-specific subclass instance.
        /// </returns>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            // Diagram is null before Initialize, and also when it is not a RadDiagram, and the
            // peer receives null in those cases.
            return new RadDiagramItemAutomationPeer(this, this.Diagram as RadDiagram);
        }

        private static void OnPositionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadDiagramItem shape = (RadDiagramItem)d;
            // The cache is updated before OnPositionChanged runs, so overrides that read Position
            // see the new value.
            shape.positionCache = (Point)e.NewValue;
            shape.OnPositionChanged((Point)e.OldValue, (Point)e.NewValue);
        }

        private static void OnIsSelectedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadDiagramItem shape = (RadDiagramItem)d;
            shape.OnIsSelectedChanged((bool)e.OldValue, (bool)e.NewValue);
        }

        private static object CoerceIsSelected(DependencyObject d, object value)
        {
            var diagramItem = (RadDiagramItem)d;
            // While the diagram's selection mode is None, the item can never be selected. Before
            // Initialize, when Diagram is null, any value is accepted.
            if (diagramItem.Diagram != null && diagramItem.Diagram.SelectionMode == Telerik.Windows.Diagrams.Core.SelectionMode.None)
            {
                return false;
            }

            return value;
        }

        private static void OnIsInEditModePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadDiagramItem shape = (RadDiagramItem)d;
            // The current effective value is read back from the object, after coercion, and passed
            // as the new value.
            var newValue = shape.GetValue(e.Property);
            shape.OnIsInEditModeChanged((bool)e.OldValue, (bool)newValue);
        }

        private static void OnIsEditablePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadDiagramItem shape = (RadDiagramItem)d;
            var newValue = shape.GetValue(e.Property);
            shape.OnIsEditableChanged((bool)e.OldValue, (bool)newValue);
        }

        private static void OnStrokeThicknessPropertyChangedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as RadDiagramItem).OnStrokeThicknessChanged();
        }

        private static void OnGroupPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadDiagramItem graphItem = d as RadDiagramItem;
            if (graphItem != null && graphItem.ParentGroupChanged != null)
            {
                // Subscribers receive both the old and the new group. Either one can be null when
                // the item joins its first group or leaves a group.
                graphItem.ParentGroupChanged(graphItem, new PropertyEventArgs<IGroup>("ParentGroup", (IGroup)e.OldValue, (IGroup)e.NewValue));
            }
        }

        private static object OnPositionPropertyCoerced(DependencyObject d, object value)
        {
            RadDiagramItem shape = (RadDiagramItem)d;
            Point position = (Point)value;
            if (shape != null)
            {
                return shape.OnPositionCoerced(position);
            }

            return position;
        }

        /// <summary>
        /// Coercion is where edit mode can be refused. A request to start editing is turned back to
        /// false when the content is a UIElement and no EditTemplate is set, or when a
        /// PreviewBeginEdit handler marks the event handled. A request to stop editing is turned
        /// back to true when a PreviewEndEdit handler marks it handled, so the item stays in edit
        /// mode. Coercion runs before the change callback, so commitChanges is already set when
        /// OnIsInEditModeChanged reads it.
        /// </summary>
        private static object CoerceIsInEditMode(DependencyObject d, object value)
        {
            RadDiagramItem item = (RadDiagramItem)d;
            bool startEdit = (bool)value;

            if (startEdit)
            {
                if (item.Content is UIElement && item.EditTemplate == null)
                {
                    // Validate Shape -> Image.
                    return false;
                }

                if (item.RaisePreviewStartEdit(new RadRoutedEventArgs(PreviewBeginEditEvent, item)))
                {
                    return false;
                }
            }
            else
            {
                object editedContent = item.GetEditedContent();
                if (item.RaisePreviewEndEdit(new RadRoutedEditEventArgs(PreviewEndEditEvent, item, editedContent, true)))
                {
                    return true;
                }
            }

            return startEdit;
        }

        private static void OnZIndexPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var sender = d as RadDiagramItem;
            if (sender != null)
            {
                sender.OnZIndexChanged((int)e.NewValue);
            }
        }

        private bool RaisePreviewStartEdit(RadRoutedEventArgs args)
        {
            this.RaiseEvent(args);
            return args.Handled;
        }

        private bool RaisePreviewEndEdit(RadRoutedEditEventArgs args)
        {
            this.RaiseEvent(args);
            // Records the handlers' commit decision for the change callback that follows. The args
            // are created with CommitChanges true, so the edit commits unless a handler sets it to
            // false.
            this.commitChanges = args.CommitChanges;
            return args.Handled;
        }

        private void DiagramItemSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // A size change event that reports the same size is ignored, so OnSizeChanged runs
            // only on a real change.
            if (e.NewSize != e.PreviousSize)
            {
                this.OnSizeChanged(e.NewSize, e.PreviousSize);
            }
        }

        private void NotifyChangedSelection(bool isSelected)
        {
            this.OnPropertyChanged("IsSelected");
            RadRoutedEventArgs x = isSelected
                                  ? new RadRoutedEventArgs(RadDiagram.SelectedEvent, this)
                                  : new RadRoutedEventArgs(RadDiagram.UnselectedEvent, this);

            this.RaiseEvent(x);
        }

        private object GetEditedContent()
        {
            object editedContent;
            if (this.UseTextBoxEditor)
            {
                editedContent = this.editTextBox != null ? editTextBox.Text : null;
            }
            else
            {
                editedContent = this.Content;
            }
            return editedContent;
        }

        private void GoToEditMode()
        {
            if (this.UseTextBoxEditor && this.editTextBox != null)
            {
                // The TextBox is always refilled from the current content, so an edit never starts
                // from text left over from a previous one. Null content gives an empty box.
                editTextBox.Text = this.ContentString;
                Action editAction = () =>
                {
                    this.editTextBox.Focus();
                    this.editTextBox.SelectAll();
                };

                // Focus and select-all are queued at Input priority rather than run now. That way
                // they happen after the caller has finished, including the UpdateVisualStates call
                // that switches to the TextBoxEditMode state.
                this.Dispatcher.BeginInvoke(editAction, System.Windows.Threading.DispatcherPriority.Input);
            }
        }
    }
}
