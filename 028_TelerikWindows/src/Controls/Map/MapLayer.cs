namespace Telerik.Windows.Controls.Map
{
    #region Usings

    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using Telerik.Windows.Controls;

    #endregion

    /// <summary>
    /// Represents an abstract MapLayer.
    /// </summary>
    public abstract class MapLayer : ItemsControl, ILayer
    {
        #region Private Properties

        /// <summary>
        /// The base zoom level property
        /// </summary>
        public static readonly DependencyProperty BaseZoomLevelProperty = DependencyProperty.RegisterAttached("BaseZoomLevel", typeof(double), typeof(MapLayer), new PropertyMetadata(double.NaN, LocationChangedHandler));

        /// <summary>
        /// Identifies the HotSpot attached property.
        /// </summary>
        public static readonly DependencyProperty HotSpotProperty = DependencyProperty.RegisterAttached("HotSpot", typeof(HotSpot), typeof(MapLayer), new PropertyMetadata(null, LocationChangedHandler));

        /// <summary>
        /// Identifies the GeographicalSize attached property.
        /// </summary>
        public static readonly DependencyProperty GeographicalSizeProperty = DependencyProperty.RegisterAttached("GeographicalSize", typeof(Location), typeof(MapLayer), new PropertyMetadata(Location.Empty, GeographicalSizeChangedHandler));

        /// <summary>
        /// Identifies the Location attached property.
        /// </summary>
        public static readonly DependencyProperty LocationProperty = DependencyProperty.RegisterAttached("Location", typeof(Location), typeof(MapLayer), new PropertyMetadata(Location.Empty, LocationChangedHandler));

        /// <summary>
        /// Identifies the MaxScale attached property.
        /// </summary>
        public static readonly DependencyProperty MaxScaleProperty = DependencyProperty.RegisterAttached("MaxScale", typeof(double), typeof(MapLayer), new PropertyMetadata(Double.NaN, LocationChangedHandler));

        /// <summary>
        /// Identifies the MinScale attached property.
        /// </summary>
        public static readonly DependencyProperty MinScaleProperty = DependencyProperty.RegisterAttached("MinScale", typeof(double), typeof(MapLayer), new PropertyMetadata(Double.NaN, LocationChangedHandler));

        /// <summary>
        /// Identifies the ZoomRange attached property.
        /// </summary>
        public static readonly DependencyProperty ZoomRangeProperty = DependencyProperty.RegisterAttached("ZoomRange", typeof(ZoomRange), typeof(MapLayer), new PropertyMetadata(ZoomRange.Empty, LocationChangedHandler));

        /// <summary>
        /// The map control
        /// </summary>
        private WeakReference mapControl;
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="MapLayer"/> class.
        /// </summary>
        protected MapLayer()
        {
            // The clip is set again on Loaded because MapControl may already be assigned before
            // the layer has been arranged.
            this.Loaded += new RoutedEventHandler(this.BaseLayer_Loaded);
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets or sets the map control.
        /// </summary>
        /// <value>The map control.</value>
        public RadMap MapControl
        {
            get
            {
                // The map is held weakly so the layer does not keep a discarded map alive; a
                // collected map reads as null.
                if (this.mapControl != null && this.mapControl.IsAlive)
                {
                    return this.mapControl.Target as RadMap;
                }

                return null;
            }

            set
            {
                RadMap oldValue = null;
                // The old value is read before the reference is replaced so OnMapChanged can
                // detach from it.
                if (this.mapControl != null && this.mapControl.IsAlive)
                {
                    oldValue = this.mapControl.Target as RadMap;
                }

                // Null clears the reference rather than wrapping null in a WeakReference.
                this.mapControl = value != null ? new WeakReference(value) : null;
                this.OnMapChanged(oldValue, value);
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the base zoom level.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>Munber describing the zoom level</returns>
        public static double GetBaseZoomLevel(DependencyObject element)
        {
            return (double)element.GetValue(BaseZoomLevelProperty);
        }

        /// <summary>
        /// Gets the hot spot.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>The hot spot.</returns>
        public static HotSpot GetHotSpot(DependencyObject element)
        {
            return (HotSpot)element.GetValue(HotSpotProperty);
        }

        /// <summary>
        /// Gets the size of the geographical.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>The geographical size.</returns>
        public static Location GetGeographicalSize(DependencyObject element)
        {
            return (Location)element.GetValue(GeographicalSizeProperty);
        }

        /// <summary>
        /// Gets the location.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>The location.</returns>
        public static Location GetLocation(DependencyObject element)
        {
            return (Location)element.GetValue(LocationProperty);
        }

        /// <summary>
        /// Gets the max scale.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>The max scale.</returns>
        public static Double GetMaxScale(DependencyObject element)
        {
            return (Double)element.GetValue(MaxScaleProperty);
        }

        /// <summary>
        /// Gets the min scale.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>The min scale.</returns>
        public static Double GetMinScale(DependencyObject element)
        {
            return (Double)element.GetValue(MinScaleProperty);
        }

        /// <summary>
        /// Gets the zoom range.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>The zoom range.</returns>
        public static ZoomRange GetZoomRange(DependencyObject element)
        {
            return (ZoomRange)element.GetValue(ZoomRangeProperty);
        }

        /// <summary>
        /// Sets the base zoom level.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="value">The value.</param>
        public static void SetBaseZoomLevel(DependencyObject element, double value)
        {
            element.SetValue(BaseZoomLevelProperty, value);
        }

        /// <summary>
        /// Sets the hot spot.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="value">The value.</param>
        public static void SetHotSpot(DependencyObject element, HotSpot value)
        {
            element.SetValue(HotSpotProperty, value);
        }

        /// <summary>
        /// Sets the size of the geographical.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="value">The value.</param>
        public static void SetGeographicalSize(DependencyObject element, Location value)
        {
            element.SetValue(GeographicalSizeProperty, value);
        }

        /// <summary>
        /// Sets the location.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="value">The value.</param>
        public static void SetLocation(DependencyObject element, Location value)
        {
            element.SetValue(LocationProperty, value);
        }

        /// <summary>
        /// Sets the max scale.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="value">The value.</param>
        public static void SetMaxScale(DependencyObject element, Double value)
        {
            element.SetValue(MaxScaleProperty, value);
        }

        /// <summary>
        /// Sets the min scale.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="value">The value.</param>
        public static void SetMinScale(DependencyObject element, Double value)
        {
            element.SetValue(MinScaleProperty, value);
        }

        /// <summary>
        /// Sets the zoom range.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="value">The value.</param>
        public static void SetZoomRange(DependencyObject element, ZoomRange value)
        {
            element.SetValue(ZoomRangeProperty, value);
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public virtual void Dispose()
        {
            // Clearing the map runs OnMapChanged with a null new map so derived layers can detach.
            this.MapControl = null;
        }

        /// <summary>
        /// Called when the RadMap's MultiScale Image fired the MultiScale.MotionFinished event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        public virtual void MultiscaleImage_MotionFinished(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Called when the RadMap's MultiScale Image fired the MultiScale.ViewportChanged event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        public virtual void MultiscaleImage_ViewportChanged(object sender, RoutedEventArgs e)
        {
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Sets the clip to the final size and arranges the layer.
        /// </summary>
        /// <param name="finalSize">The final area provided for the layer.</param>
        /// <returns>The actual size used.</returns>
        protected override System.Windows.Size ArrangeOverride(System.Windows.Size finalSize)
        {
            // The clip is set before the base arrange so children are laid out inside the final
            // size.
            this.SetClip(finalSize);
            return base.ArrangeOverride(finalSize);
        }

        /// <summary>
        /// Called when map changed.
        /// </summary>
        /// <param name="oldMap">The old map.</param>
        /// <param name="newMap">The new map.</param>
        protected abstract void OnMapChanged(RadMap oldMap, RadMap newMap);

        /// <summary>
        /// Sets the clip of the layer.
        /// </summary>
        /// <param name="size">The size of the clip.</param>
        protected abstract void SetClip(Size size);

        private static void HotspotChangedHandler(DependencyObject source)
        {
            FrameworkElement element = source as FrameworkElement;
        }

        private static void GeographicalSizeChangedHandler(DependencyObject source, DependencyPropertyChangedEventArgs eventArgs)
        {
            FrameworkElement element = source as FrameworkElement;
        }

        /// <summary>
        /// Returns the parent of type.
        /// </summary>
        /// <typeparam name="T1">A certain map type.</typeparam>
        /// <typeparam name="T2">A certain map type.</typeparam>
        /// <param name="element">The element.</param>
        /// <returns>The parent of a certain map type</returns>
        private static T1 ParentOfType<T1, T2>(UIElement element) where T1 : DependencyObject
        {
            // A null element gives null rather than walking the tree.
            if (element == null)
            {
                return null;
            }

            DependencyObject parent = VisualTreeHelper.GetParent(element);
            while (parent != null &&
                 !(parent is T1) &&
                 !(parent is T2))
            {
                // Prefers the visual parent; where the visual chain ends, falls back to the
                // logical Parent so elements not yet in the visual tree are still found.
                DependencyObject next = VisualTreeHelper.GetParent(parent);
                if (next != null)
                {
                    parent = next;
                    continue;
                }

                FrameworkElement frameworkParent = parent as FrameworkElement;
                if (frameworkParent == null)
                {
                    // Stops when neither a visual nor a FrameworkElement logical parent exists;
                    // the loop then returns whatever is left in parent.
                    break;
                }
                parent = frameworkParent.Parent;
            }
            // Returns null when the walk stopped at T2 rather than T1, so T2 acts as a boundary
            // for the search.
            return parent as T1;
        }

        private static void LocationChangedHandler(DependencyObject source, DependencyPropertyChangedEventArgs eventArgs)
        {
            // MapShape items are handled separately: their change is forwarded to their container
            // instead of arranging the shape itself.
            MapShape mapShape = source as MapShape;

            if (mapShape == null)
            {
                FrameworkElement element = source as FrameworkElement;

                VisualizationLayer layer;
                if (element != null)
                {
                    layer = element.GetParent<VisualizationLayer>();
                    // Items inside a VisualizationLayer are arranged directly unless the layer is
                    // still allocating items, in which case the later steps run instead.
                    if (layer != null && !layer.IsInItemAllocationStage)
                    {
                        layer.ArrangeItem(element);
                        return;
                    }
                }

                ContentPresenter presenter = source as ContentPresenter;
                // Other elements go on only if they wrap a MapShape or have already been measured
                // to a non-zero size.
                if (((presenter != null) && presenter.Content is MapShape) ||
                    ((element != null) && element.ActualWidth > 0.0 && element.ActualHeight > 0.0))
                {
                    // Here element can be null when source is a ContentPresenter that is not a
                    // FrameworkElement match, so this call relies on element being set.
                    InformationLayer infoLayer = element.GetParent<InformationLayer>();
                    if (infoLayer != null)
                    {
                        // The region is recomputed from all items; when it stays the same, only
                        // this item needs rearranging.
                        LocationRect regionOfAllItemsBeforeArrangeItem = infoLayer.Region;
                        infoLayer.SetRegionFromItems();
                        LocationRect regionOfAllItemsAfterArrangeItem = infoLayer.Region;
                        // When the region changes, no single item is arranged here; the region
                        // change is left to handle layout.
                        if (regionOfAllItemsBeforeArrangeItem == regionOfAllItemsAfterArrangeItem)
                        {
                            // The enclosing container is arranged when there is one, since the
                            // layer places containers rather than their contents.
                            presenter = ParentOfType<ContentPresenter, InformationLayer>(element);
                            if (presenter != null)
                            {
                                infoLayer.ArrangeItem(presenter);
                            }
                            else
                            {
                                infoLayer.ArrangeItem(element);
                            }
                        }
                    }

                    // An item in a DynamicLayer is moved rather than arranged: to the new Location,
                    // or, when another attached property changed, to where it stands now.
                    DynamicLayer dynamicLayer = element.GetParent<DynamicLayer>();
                    if (dynamicLayer != null)
                    {
                        // Searching stops at the DynamicLayer, so a presenter outside it is never
                        // used.
                        presenter = ParentOfType<ContentPresenter, DynamicLayer>(element);
                        if (presenter != null)
                        {
                            dynamicLayer.MoveItem(presenter, eventArgs.Property == LocationProperty ? GetLocation(element) : MapMathHelper.GetLocationFromContentPresenter(presenter));
                        }
                        else
                        {
                            dynamicLayer.MoveItem(element, GetLocation(element));
                        }
                    }
                }
            }
            else
            {
                // A MapShape not yet placed on a canvas has nothing to forward to.
                if (mapShape.MapCanvas != null)
                {
                    InformationLayer informationLayer = mapShape.MapCanvas.Layer;
                    if (informationLayer == null)
                    {
                        // Falls back to the visual parent when the canvas has no layer set.
                        informationLayer = mapShape.GetParent<InformationLayer>();
                    }

                    if (informationLayer != null)
                    {
                        // The container is looked up by the shape first, then by its DataContext
                        // for data-bound items.
                        ContentPresenter presenter = informationLayer.ItemContainerGenerator.ContainerFromItem(mapShape) as ContentPresenter;
                        if (presenter == null && mapShape.DataContext != null)
                        {
                            presenter = informationLayer.ItemContainerGenerator.ContainerFromItem(mapShape.DataContext) as ContentPresenter;
                        }

                        if (presenter != null)
                        {
                            // Copies the same attached property and value to the container, which
                            // in turn raises this handler on the presenter itself.
                            presenter.SetValue(eventArgs.Property, eventArgs.NewValue);
                        }
                    }
                }
            }
        }

        private void BaseLayer_Loaded(object sender, RoutedEventArgs e)
        {
            // Without a map yet the clip is left until ArrangeOverride sets it.
            if (this.MapControl != null)
            {
                var clip = new Size(this.MapControl.ActualWidth, this.MapControl.ActualHeight);
                this.SetClip(clip);
            }
        }
        #endregion
    }
}
