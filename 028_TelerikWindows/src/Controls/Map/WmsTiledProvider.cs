namespace Telerik.Windows.Controls.Map
{
    #region Usings

    using System.Linq;
    using System.Windows;

    #endregion

    /// <summary>
    /// Provides tiled imagery data through a WMS Service.
    /// </summary>
    public class WmsTiledProvider : TiledProvider, System.ICloneable
    {
        /// <summary>
        /// Identifies the BaseUri dependency property.
        /// </summary>
        public static readonly DependencyProperty BaseUriProperty = DependencyProperty.Register("BaseUri", typeof(string), typeof(WmsTiledProvider), new PropertyMetadata(null, BaseUriChanged));

        /// <summary>
        /// Identifies the Layers dependency property.
        /// </summary>
        public static readonly DependencyProperty LayersProperty = DependencyProperty.Register("Layers", typeof(string), typeof(WmsTiledProvider), new PropertyMetadata("Countries,Borders,Coastlines", LayersChanged));

        /// <summary>
        /// The mercator projection.
        /// </summary>
        private MercatorProjection projection = new MercatorProjection();
        /// <summary>
        /// Initializes a new instance of the <see cref="WmsTiledProvider"/> class.
        /// </summary>
        public WmsTiledProvider()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WmsTiledProvider"/> class.
        /// </summary>
        public WmsTiledProvider(string baseUri)
        {
            this.BaseUri = baseUri;
        }

        /// <summary>
        /// Gets or sets the base URI.
        /// </summary>
        /// <value>The base URI.</value>
        public string BaseUri
        {
            get { return (string)this.GetValue(BaseUriProperty); }
            set { this.SetValue(BaseUriProperty, value); }
        }

        /// <summary>
        /// Gets or sets the layers.
        /// </summary>
        public string Layers
        {
            get { return (string)this.GetValue(LayersProperty); }
            set { this.SetValue(LayersProperty, value); }
        }

        /// <summary>
        /// Gets the spatial reference.
        /// </summary>
        /// <value>The spatial reference.</value>
        public override ISpatialReference SpatialReference
        {
            get { return this.projection; }
        }

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>
        /// A new object that is a copy of this instance.
        /// </returns>
        public new object Clone()
        {
            // Cloning goes through the string constructor, so the copy builds its own tile source
            // from BaseUri, and then again when Layers is set, rather than sharing this instance's
            // MapSources.
            WmsTiledProvider copy = new WmsTiledProvider(this.BaseUri);
            copy.Layers = this.Layers;
            // Copies the shared TiledProvider settings onto the copy after both WMS properties are
            // set.
            base.InheritParameters(copy);
            return copy;
        }

        /// <summary>
        /// Handles the changed event of the BaseUri property.
        /// </summary>
        /// <param name="source">Information about the dependency property that has changed.</param>
        /// <param name="eventArgs">The event data.</param>
        private static void BaseUriChanged(DependencyObject source, DependencyPropertyChangedEventArgs eventArgs)
        {
            WmsTiledProvider wmsTiledProvider = source as WmsTiledProvider;
            if (wmsTiledProvider != null)
            {
                // Passes the current Layers alongside the new address, because one routine serves
                // both property changes and needs both values.
                wmsTiledProvider.OnBaseUriChanged((string)eventArgs.NewValue, wmsTiledProvider.Layers);
            }
        }

        /// <summary>
        /// Raises when the Layers dependency property changes.
        /// </summary>
        /// <param name="source">Information about the dependency property that has changed.</param>
        /// <param name="eventArgs">Event data.</param>
        private static void LayersChanged(DependencyObject source, DependencyPropertyChangedEventArgs eventArgs)
        {
            WmsTiledProvider provider = source as WmsTiledProvider;
            if (provider != null)
            {
                // A change of layers reuses the BaseUri handler; nothing happens until BaseUri is
                // also set, since that handler needs both values non-null.
                provider.OnBaseUriChanged(provider.BaseUri, (string)eventArgs.NewValue);
            }
        }

        /// <summary>
        /// Called when the base URI changes.
        /// </summary>
        /// <param name="newBaseUri">The new base URI.</param>
        /// <param name="newLayers">The new layers list.</param>
        private void OnBaseUriChanged(string newBaseUri, string newLayers)
        {
            // With either value null the call does nothing; a null BaseUri leaves any existing
            // tile source with its previous address.
            if (newBaseUri != null && newLayers != null)
            {
                // Only the first source is ever updated; later entries in MapSources are left as
                // they are.
                if (this.MapSources.Count > 0)
                {
                    // If the first source is not a WmsTileSource, the change is dropped and no new
                    // source is added.
                    WmsTileSource tileSource = this.MapSources[this.MapSources.Keys.FirstOrDefault()] as WmsTileSource;
                    if (tileSource != null)
                    {
                        tileSource.BaseUri = newBaseUri;
                        tileSource.Layers = newLayers;
                    }
                }
                else
                {
                    // Tiles are always requested at 256 by 256 pixels from this provider.
                    var wmsTileSource = new WmsTileSource(newBaseUri, 256, 256);
                    wmsTileSource.Layers = newLayers;
                    // Keyed by the source's UniqueId, so later changes find it as the first key
                    // instead of adding another source.
                    this.MapSources.Add(wmsTileSource.UniqueId, wmsTileSource);
                }
            }
        }
    }
}
