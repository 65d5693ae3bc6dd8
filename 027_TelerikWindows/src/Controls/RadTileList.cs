using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Input;
using Telerik.Windows.Automation.Peers;
using Telerik.Windows.Input.Touch;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Represents a control that contains <see cref="Tile"/> controls.
    /// </summary>
    public class RadTileList : Selector
    {
        /// <summary>
        /// Identifies the <see cref="CanUserSelect"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CanUserSelectProperty = DependencyProperty.Register("CanUserSelect", typeof(bool), typeof(RadTileList), new PropertyMetadata(true));

        /// <summary>
        /// Identifies the <see cref="TilePlaceHolderSide"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TilePlaceHolderSideProperty = DependencyProperty.Register("TilePlaceHolderSide", typeof(double), typeof(RadTileList), new PropertyMetadata(160.0));

        /// <summary>
        /// Identifies the <see cref="GroupTemplate"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty GroupTemplateProperty = DependencyProperty.Register("GroupTemplate", typeof(DataTemplate), typeof(RadTileList), new PropertyMetadata(null));

        /// <summary>
        /// Identifies the <see cref="PanoramaBackground"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty PanoramaBackgroundProperty = DependencyProperty.Register("PanoramaBackground", typeof(object), typeof(RadTileList), new PropertyMetadata(null));
        /// <summary>
        /// The background moves at one tenth of the scroll speed, so scrolling 500 pixels shifts it
        /// 50 pixels the opposite way.
        /// </summary>
        private readonly double panoramaFactor = 0.1;
        private ContentControl panoramaBackgroundContentControl;
        private EventHandler<AutoGeneratingTileEventArgs> autoGeneratingTile;
        private Panel panel;
        private string cachedAutomationId;

        /// <summary>
        /// Initializes a new instance of the <see cref="RadTileList"/> class.
        /// </summary>
        public RadTileList()
        {
        }

        /// <summary>
        /// Identifies the <see cref="AutoGenerateTile"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty AutoGenerateTileProperty = DependencyProperty.Register("AutoGenerateTile", typeof(bool), typeof(RadTileList), new PropertyMetadata(true));

        /// <summary>
        /// Gets or sets a value that indicates whether the user can select tiles.
        /// </summary>
        public bool CanUserSelect
        {
            get { return (bool)this.GetValue(RadTileList.CanUserSelectProperty); }
            set { this.SetValue(RadTileList.CanUserSelectProperty, value); }
        }

        internal static void UpdateSelectedItem(Tile tile)
        {
            // A tile outside a list is ignored.
            RadTileList parent = tile.ParentOfType<RadTileList>();
            if (parent != null)
            {
                if (tile.IsSelected)
                {
                    // Bound lists select the data item; otherwise the tile itself is the selected
                    // item.
                    object dataItem = parent.GetDataItem(tile);

                    if (dataItem != null)
                    {
                        parent.SelectedItem = dataItem;
                    }
                    else
                    {
                        parent.SelectedItem = tile;
                    }
                }
                else
                {
                    // The selected item is cleared only when no tile in the list remains selected,
                    // so deselecting one tile keeps another's selection.
                    Tile selectedTile = parent.ChildrenOfType<Tile>().FirstOrDefault(t => t.IsSelected);
                    if (selectedTile == null)
                    {
                        parent.ClearValue(RadTileList.SelectedItemProperty);
                    }
                }
            }
        }

        internal object GetDataItem(Tile container)
        {
            TileListPanel panel = this.GetItemsPanel() as TileListPanel;
            if (panel != null)
            {
                // Looks the container up in the panel's item map; null when no panel or no match.
                return panel.DataItems.FirstOrDefault(k => k.Key == container).Value;
            }
            return null;
        }

        internal object GetContainerForItem(object dataItem)
        {
            TileListPanel panel = this.GetItemsPanel() as TileListPanel;
            if (panel != null)
            {
                // Reverse lookup by reference equality of the data item.
                return panel.DataItems.FirstOrDefault(k => k.Value == dataItem).Key;
            }
            return null;
        }

        /// <summary>
        /// Called when the selection changes; updates the selection state of the affected tiles.
        /// </summary>
        /// <param name="e">The event data associated with this event raised.</param>
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            // Removals are handled before additions so a tile that is both removed and added ends
            // up selected.
            base.OnSelectionChanged(e);
            if (e.RemovedItems != null && e.RemovedItems.Count > 0)
            {
                this.ClearSelectedItems(e.RemovedItems);
            }

            if (e.AddedItems != null && e.AddedItems.Count > 0)
            {
                this.UpdateTileState(e.AddedItems);
            }
        }

        internal void UpdateTileState(IList addedItems)
        {
            if (this.ItemsSource != null)
            {
                foreach (object item in addedItems)
                {
                    Tile container = this.GetContainerForItem(item) as Tile;
                    if (container != null)
                    {
                        container.IsSelected = true;
                    }
                }
            }
            else
            {
                // Without ItemsSource only added items that are tiles are marked.
                foreach (object item in addedItems)
                {
                    Tile container = item as Tile;
                    if (container != null)
                    {
                        container.IsSelected = true;
                    }
                }
            }
        }

        internal void UpdateTileState(Tile tile, int i)
        {
            // Marks a newly generated tile as selected when its position matches the current
            // selected index.
            if (this.SelectedIndex == i)
            {
                tile.IsSelected = true;
            }
        }

        private void ClearSelectedItems(IList itemsToUnselect)
        {
            if (this.ItemsSource != null)
            {
                foreach (object item in itemsToUnselect)
                {
                    Tile container = this.GetContainerForItem(item) as Tile;
                    if (container != null)
                    {
                        container.IsSelected = false;
                    }
                }
            }
            else
            {
                foreach (object item in itemsToUnselect)
                {
                    Tile container = item as Tile;
                    if (container != null)
                    {
                        container.IsSelected = false;
                    }
                }
            }
        }

        internal static void OnTileTap(Tile tile)
        {
            if (tile != null)
            {
                // A tap toggles selection rather than only selecting.
                tile.IsSelected = !tile.IsSelected;
            }
        }

        /// <summary>
        /// Gets or sets the side of the (rectangle) placeholder visual.
        /// </summary>
        public double TilePlaceHolderSide
        {
            get { return (double)this.GetValue(TilePlaceHolderSideProperty); }
            set { this.SetValue(TilePlaceHolderSideProperty, value); }
        }

        static RadTileList()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(RadTileList), new FrameworkPropertyMetadata(typeof(RadTileList)));
        }

        /// <summary>
        /// Raises the Initialized event and sets the default style key.
        /// </summary>
        /// <param name="e">An System.EventArgs that contains the event data.</param>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Also registers the default style key with the theming style manager.
            StyleManager.SetDefaultStyleKey(this, typeof(RadTileList));
        }

        /// <summary>
        /// Returns a System.Windows.DependencyObject that is used to display the given item.
        /// </summary>
        /// <returns>A System.Windows.DependencyObject that is used to display the given item.</returns>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new Tile();
        }

        internal Tile GetTileForItem(object item)
        {
            // Builds a tile for an item the same way the control builds its containers, applying
            // the item template.
            Tile container = this.GetContainerForItemOverride() as Tile;
            container.Content = item;
            container.ContentTemplate = this.ItemTemplate;
            return container;
        }

        /// <summary>
        /// Gets or sets an object that serves as the background content of the <see cref="RadTileList"/>. 
        /// </summary>
        public object PanoramaBackground
        {
            get
            {
                return this.GetValue(RadTileList.PanoramaBackgroundProperty);
            }
            set
            {
                this.SetValue(RadTileList.PanoramaBackgroundProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the group description template.
        /// </summary>
        public DataTemplate GroupTemplate
        {
            get
            {
                return (DataTemplate)this.GetValue(RadTileList.GroupTemplateProperty);
            }
            set
            {
                this.SetValue(RadTileList.GroupTemplateProperty, value);
            }
        }

        /// <summary>
        /// Initializes the panorama background and registers the touch handling when the template is applied.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The background part is resolved here so that offset changes can shift it;
            // OnHorizontalOffsetChanged ignores offsets while it is missing.
            this.InitializePanoramaBackground();

            this.RegisterTouch();
        }

        /// <summary>
        /// Gets or sets a value indicating whether tiles based on the item from the ItemsSource should be generated.
        /// </summary>
        public bool AutoGenerateTile
        {
            get { return (bool)this.GetValue(RadTileList.AutoGenerateTileProperty); }
            set { this.SetValue(RadTileList.AutoGenerateTileProperty, value); }
        }
        
        /// <summary>
        /// Occurs when a new <see cref="Telerik.Windows.Controls.Tile"/> is about to generated.
        /// </summary>
        public event EventHandler<AutoGeneratingTileEventArgs> AutoGeneratingTile
        {
            add
            {
                // Lock-free subscribe: retries the combine until no other thread has changed the
                // handler in between.
                EventHandler<AutoGeneratingTileEventArgs> handler2;
                EventHandler<AutoGeneratingTileEventArgs> autoGeneratingTile = this.autoGeneratingTile;
                do
                {
                    handler2 = autoGeneratingTile;
                    EventHandler<AutoGeneratingTileEventArgs> handler3 = (EventHandler<AutoGeneratingTileEventArgs>)Delegate.Combine(handler2, value);
                    autoGeneratingTile = Interlocked.CompareExchange<EventHandler<AutoGeneratingTileEventArgs>>(ref this.autoGeneratingTile, handler3, handler2);
                }
                while (autoGeneratingTile != handler2);
            }

            remove
            {
                // Lock-free unsubscribe using the same compare-and-retry loop.
                EventHandler<AutoGeneratingTileEventArgs> handler2;
                EventHandler<AutoGeneratingTileEventArgs> autoGeneratingTile = this.autoGeneratingTile;
                do
                {
                    handler2 = autoGeneratingTile;
                    EventHandler<AutoGeneratingTileEventArgs> handler3 = (EventHandler<AutoGeneratingTileEventArgs>)Delegate.Remove(handler2, value);
                    autoGeneratingTile = Interlocked.CompareExchange<EventHandler<AutoGeneratingTileEventArgs>>(ref this.autoGeneratingTile, handler3, handler2);
                }
                while (autoGeneratingTile != handler2);
            }
        }

        internal void OnAutoGeneratingTile(AutoGeneratingTileEventArgs e)
        {
            // Handler field is read twice, so a removal between the check and the call can race.
            if (this.autoGeneratingTile != null)
            {
                this.autoGeneratingTile(this, e);
            }
        }

        /// <summary>
        /// Registers a TilesTouchHandler in ScrollViewer TouchableElement. 
        /// </summary>
        protected void RegisterTouch()
        {
            ScrollViewer scrollViewer = this.GetTemplateChild("PART_ScrollViewer") as ScrollViewer;
            if (scrollViewer != null)
            {
                TileListTouchableElement element = new TileListTouchableElement(scrollViewer);
                TouchHandlersController controller = TouchManager.RegisterTouchableElement(element);
                TouchHandler touchHandler = controller.Handlers.GetElementByName(DefaultTouchHandlers.DefaultTouchHandler) as TouchHandler;
                // Default touch handlers are removed so only the tile handler processes touch on
                // the scroll viewer.
                controller.Handlers.Clear();
                touchHandler = new TilesTouchHandler(controller, element);
                controller.Handlers.Add(touchHandler);
            }
        }

        private void InitializePanoramaBackground()
        {
            this.panoramaBackgroundContentControl = this.GetTemplateChild("PART_PanoramaBackground") as ContentControl;
        }

        internal void OnHorizontalOffsetChanged(double horizontalOffset)
        {
            // Reuses an existing translate transform, or installs one, so the background can be
            // shifted.
            if (this.panoramaBackgroundContentControl == null)
            {
                return;
            }

            TranslateTransform transform = this.panoramaBackgroundContentControl.RenderTransform as TranslateTransform;
            if (transform == null)
            {
                transform = new TranslateTransform();
                this.panoramaBackgroundContentControl.RenderTransform = transform;
            }

            transform.X = horizontalOffset * -this.panoramaFactor;
        }

        /// <summary>
        /// Called when the items collection changes.
        /// </summary>
        /// <param name="e">Information about the change.</param>
        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            // The panel is looked up once and cached, since it exists only after the template and
            // items are generated.
            if (this.panel == null)
            {
                this.panel = this.ChildrenOfType<TileListPanel>().FirstOrDefault();
            }

            if (this.panel != null)
            {
                (this.panel as TileListPanel).OnItemsSourceChanged();
            }
        }

        internal string CachedAutomationId
        {
            get
            {
                return this.cachedAutomationId;
            }
            set
            {
                this.cachedAutomationId = value;
            }
        }
        
        /// <summary>
        /// Returns class-specific System.Windows.Automation.Peers.AutomationPeer subclass.
        /// </summary>
        /// <returns>The class-specific subclass that is returned by TileListAutomationPeer.</returns>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            // The automation id is captured when the peer is created, so later changes to it are
            // not seen by the peer.
            this.CachedAutomationId = AutomationProperties.GetAutomationId(this);
            return new RadTileListAutomationPeer(this);
        }
    }
}
