/*
 * RadTileList is a Selector whose item containers are Tiles, and it keeps selection in step in
 * both directions. UpdateSelectedItem turns a tile's IsSelected into the list's SelectedItem,
 * using the data item that the TileListPanel's DataItems pairs map to that tile, or the tile
 * itself. OnSelectionChanged pushes the removed and added selection back onto the tiles'
 * IsSelected. Item collection changes are forwarded to the TileListPanel found in the visual tree.
 * OnApplyTemplate fetches the PART_PanoramaBackground and PART_ScrollViewer parts, and
 * OnHorizontalOffsetChanged uses the background part to scroll it at a tenth of the offset.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Telerik.Windows.Automation.Peers;
using Telerik.Windows.Input.Touch;

namespace Telerik.Windows.Controls
{
	/// <summary>
	/// <see cref="RadTileList"/> displays and manages <see cref="Tile"/>s.
	/// </summary>
	public class RadTileList : Selector
    {
        /// <summary>
        /// Defaults to true; the automation peer writes its value as the first field of the item
        /// status string.
        /// </summary>
        public static readonly DependencyProperty CanUserSelectProperty =
            DependencyProperty.Register("CanUserSelect", typeof(bool), typeof(RadTileList), new PropertyMetadata(true));

        /// <summary>
        /// Initializes a new instance of the <see cref="RadTileList"/> class.
        /// </summary>
        public RadTileList()
        {
        }

        /// <summary>
        /// Gets or sets if the user will be able to select items
        /// </summary>
        public bool CanUserSelect
        {
            get { return (bool)this.GetValue(CanUserSelectProperty); }
            set { this.SetValue(CanUserSelectProperty, value); }
        }

        /// <summary>
        /// Finds the owning list by searching the tile's ancestors, so a tile outside any
        /// RadTileList changes nothing.
        /// </summary>
        internal static void UpdateSelectedItem(Tile tile)
        {
            RadTileList tileList = tile.ParentOfType<RadTileList>();
            if (tileList != null)
            {
                if (tile.IsSelected)
                {
                    // Maps the tile to its data item; when the tile has no mapping, as when tiles
                    // are placed directly in Items, the tile itself becomes SelectedItem.
                    object item = tileList.GetDataItem(tile);
                    if (item != null)
                    {
                        tileList.SelectedItem = item;
                    }
                    else
                    {
                        tileList.SelectedItem = tile;
                    }
                }
                else
                {
                    // SelectedItem is cleared only when no tile in the list is selected, so
                    // deselecting one tile while another stays selected keeps the current
                    // SelectedItem.
                    Tile selectedTile = tileList.ChildrenOfType<Tile>().FirstOrDefault(t => t.IsSelected);
                    if (selectedTile == null)
                    {
                        tileList.SelectedItem = null;
                    }
                }
            }
        }

        /// <summary>
        /// Searches the panel's tile-to-item pairs for this tile; when none matches, FirstOrDefault
        /// yields a default pair whose Value is null. The result is therefore null both when the
        /// items panel is not a TileListPanel and when the tile is not mapped.
        /// </summary>
        internal object GetDataItem(Tile container)
        {
            TileListPanel panel = this.GetItemsPanel() as TileListPanel;
            if (panel != null)
            {
                KeyValuePair<Tile, object> pair = panel.DataItems.FirstOrDefault(k => k.Key == container);
                return pair.Value;
            }

            return null;
        }

        /// <summary>
        /// Reverse lookup of GetDataItem: both values are typed object, so == compares references.
        /// A different instance that merely Equals the stored item is not found, and the default
        /// pair gives a null Key.
        /// </summary>
        internal object GetContainerForItem(object dataItem)
        {
            TileListPanel panel = this.GetItemsPanel() as TileListPanel;
            if (panel != null)
            {
                KeyValuePair<Tile, object> pair = panel.DataItems.FirstOrDefault(k => k.Value == dataItem);
                return pair.Key;
            }

            return null;
        }

        /// <summary>
        /// Responsds to the SelectionChanged event.
        /// </summary>
        /// <param name="e">Event data for the event.</param>
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            // The base handling runs before any tile state is touched.
            base.OnSelectionChanged(e);

            // Removed items are cleared before added items are marked, so when selection moves
            // from tile A to tile B, A is unmarked first.
            if (e.RemovedItems != null && e.RemovedItems.Count > 0)
            {
                this.ClearSelectedItems(e.RemovedItems);
            }

            if (e.AddedItems != null && e.AddedItems.Count > 0)
            {
                this.UpdateTileState(e.AddedItems);
            }
        }

        /// <summary>
        /// Marks the tiles for the newly selected items. Without ItemsSource, only added items that
        /// are Tiles are marked.
        /// </summary>
        internal void UpdateTileState(IList addedItems)
        {
            // With an ItemsSource the selection holds data objects, so each tile comes from the
            // panel's mapping; items with no mapped tile are skipped.
            if (this.ItemsSource != null)
            {
                foreach (object item in addedItems)
                {
                    Tile tile = this.GetContainerForItem(item) as Tile;
                    if (tile != null)
                    {
                        tile.IsSelected = true;
                    }
                }
            }
            else
            {
                // Without an ItemsSource the selection holds the Tile objects themselves, and
                // anything that is not a Tile is ignored.
                foreach (object item in addedItems)
                {
                    Tile tile = item as Tile;
                    if (tile != null)
                    {
                        tile.IsSelected = true;
                    }
                }
            }
        }

        /// <summary>
        /// Marks the tile at position i when i equals SelectedIndex; it never clears. For example,
        /// with SelectedIndex 2, i = 2 sets IsSelected and i = 3 leaves the tile as it is;
        /// SelectedIndex -1 matches no non-negative i.
        /// </summary>
        internal void UpdateTileState(Tile tile, int i)
        {
            if (this.SelectedIndex == i)
            {
                tile.IsSelected = true;
            }
        }

        /// <summary>
        /// Mirror of UpdateTileState(IList): the same two lookups, but IsSelected is set to false.
        /// </summary>
        private void ClearSelectedItems(IList itemsToUnselect)
        {
            if (this.ItemsSource != null)
            {
                foreach (object item in itemsToUnselect)
                {
                    Tile tile = this.GetContainerForItem(item) as Tile;
                    if (tile != null)
                    {
                        tile.IsSelected = false;
                    }
                }
            }
            else
            {
                foreach (object item in itemsToUnselect)
                {
                    Tile tile = item as Tile;
                    if (tile != null)
                    {
                        tile.IsSelected = false;
                    }
                }
            }
        }

        /// <summary>
        /// Toggles the tile's selection on each tap; a null tile is ignored.
        /// </summary>
        internal static void OnTileTap(Tile tile)
        {
            if (tile != null)
            {
                tile.IsSelected = !tile.IsSelected;
            }
        }

        #region AutoGenerateTile

        /// <summary>
        /// Gets or sets whether the RadTileList should create Tiles for each item
        /// </summary>
        public bool AutoGenerateTile
        {
            get { return (bool)this.GetValue(AutoGenerateTileProperty); }
            set { this.SetValue(AutoGenerateTileProperty, value); }
        }

        /// <summary>
        /// Gets or sets the template of the GroupTag.
        /// </summary>
        /// <value>The template of the GroupTag.</value>
        public DataTemplate GroupTemplate
        {
            get { return (DataTemplate)this.GetValue(GroupTemplateProperty); }
            set { this.SetValue(GroupTemplateProperty, value); }
        }

        /// <summary>
        /// Defaults to true.
        /// </summary>
        public static readonly DependencyProperty AutoGenerateTileProperty =
            DependencyProperty.Register("AutoGenerateTile", typeof(bool), typeof(RadTileList), new PropertyMetadata(true));

        public static readonly DependencyProperty GroupTemplateProperty =
            DependencyProperty.Register("GroupTemplate", typeof(DataTemplate), typeof(RadTileList), new PropertyMetadata(null));

        /// <summary>
        /// Backing delegate for AutoGeneratingTile, changed only through the accessors below.
        /// </summary>
        private EventHandler<AutoGeneratingTileEventArgs> autoGeneratingTile;
        public event EventHandler<AutoGeneratingTileEventArgs> AutoGeneratingTile
        {
            // Lock-free add: combine the handler with the delegate just read and store the result
            // only if the field still holds that delegate. If another thread changed it meanwhile,
            // CompareExchange returns the newer value and the loop retries with it, so no
            // concurrent subscription is lost.
            add
            {
                EventHandler<AutoGeneratingTileEventArgs> handler = this.autoGeneratingTile;
                EventHandler<AutoGeneratingTileEventArgs> current;
                do
                {
                    current = handler;
                    EventHandler<AutoGeneratingTileEventArgs> value2 = (EventHandler<AutoGeneratingTileEventArgs>)Delegate.Combine(current, value);
                    handler = Interlocked.CompareExchange(ref this.autoGeneratingTile, value2, current);
                } while (handler != current);
            }
            remove
            {
                // Same compare-and-swap retry loop as add, using Delegate.Remove.
                EventHandler<AutoGeneratingTileEventArgs> handler = this.autoGeneratingTile;
                EventHandler<AutoGeneratingTileEventArgs> current;
                do
                {
                    current = handler;
                    EventHandler<AutoGeneratingTileEventArgs> value2 = (EventHandler<AutoGeneratingTileEventArgs>)Delegate.Remove(current, value);
                    handler = Interlocked.CompareExchange(ref this.autoGeneratingTile, value2, current);
                } while (handler != current);
            }
        }

        /// <summary>
        /// Raises AutoGeneratingTile with this list as sender; with no subscribers nothing happens.
        /// </summary>
        internal void OnAutoGeneratingTile(AutoGeneratingTileEventArgs e)
        {
            if (this.autoGeneratingTile != null)
            {
                this.autoGeneratingTile(this, e);
            }
        }

        #endregion

        #region PanoramaBackground

        /// <summary>
        /// Parallax ratio: the background moves a tenth as far as the content, in the opposite
        /// direction.
        /// </summary>
        private readonly double panoramaFactor = 0.1;
        /// <summary>
        /// Assigned in OnApplyTemplate; stays null when the template lacks a ContentControl named
        /// PART_PanoramaBackground.
        /// </summary>
        private ContentControl panoramaBackgroundContentControl;

        /// <summary>
        /// Gets or sets the background of the RadTileList
        /// </summary>
        public object PanoramaBackground
        {
            get { return this.GetValue(PanoramaBackgroundProperty); }
            set { this.SetValue(PanoramaBackgroundProperty, value); }
        }

        public static readonly DependencyProperty PanoramaBackgroundProperty =
            DependencyProperty.Register("PanoramaBackground", typeof(object), typeof(RadTileList), new PropertyMetadata(null));

        #endregion

        #region TilePlaceHolderSide

        /// <summary>
        /// Gets or sets the side of the placeholder for a Tile while it is being dragged over the RadTileList
        /// </summary>
        public double TilePlaceHolderSide
        {
            get { return (double)this.GetValue(TilePlaceHolderSideProperty); }
            set { this.SetValue(TilePlaceHolderSideProperty, value); }
        }

        /// <summary>
        /// Placeholder side defaults to 160.0.
        /// </summary>
        public static readonly DependencyProperty TilePlaceHolderSideProperty =
            DependencyProperty.Register("TilePlaceHolderSide", typeof(double), typeof(RadTileList), new PropertyMetadata(160.0));




        #endregion

        #region TileReorderMode

        /// <summary>
        /// Gets or sets the mode of the drag and drop operation for a Tile
        /// </summary>
        public TileReorderMode TileReorderMode
        {
            get { return (TileReorderMode)this.GetValue(TileReorderModeProperty); }
            set { this.SetValue(TileReorderModeProperty, value); }
        }

        /// <summary>
        /// Defaults to TileReorderMode.BetweenGroups.
        /// </summary>
        public static readonly DependencyProperty TileReorderModeProperty =
           DependencyProperty.Register("TileReorderMode", typeof(TileReorderMode), typeof(RadTileList), new PropertyMetadata(TileReorderMode.BetweenGroups));


        #endregion

        #region Overrides

        static RadTileList()
        {
            // Points the default style lookup at RadTileList's own type rather than Selector's.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(RadTileList), new FrameworkPropertyMetadata(typeof(RadTileList)));
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.FrameworkElement.Initialized"/> event. This method is invoked whenever <see cref="P:System.Windows.FrameworkElement.IsInitialized"/> is set to true internally.
        /// </summary>
        /// <param name="e">The <see cref="T:System.Windows.RoutedEventArgs"/> that contains the event data.</param>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            StyleManager.SetDefaultStyleKey(this, typeof(RadTileList));
        }

        /// <summary>
        /// Returns the class-specific <see cref="T:System.Windows.Automation.Peers.AutomationPeer"/> subclass to associate with the <see cref="RadTileList"/>.
        /// </summary>
        /// <returns>
        /// The class-specific subclass of <see cref="T:System.Windows.Automation.Peers.AutomationPeer"/>.
        /// </returns>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            // The AutomationId is copied only when the peer is created, so a later change to the
            // attached property is not seen in CachedAutomationId until a new peer is made.
            this.CachedAutomationId = AutomationProperties.GetAutomationId(this);
            return new RadTileListAutomationPeer(this);
        }

        internal string CachedAutomationId { get; set; }

        /// <summary>
        /// When overridden in a derived class and after the template contained by a <see cref="P:System.Windows.Controls.ControlTemplate"/> is applied to an element.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Both steps need the applied template's parts, so they run after the base call and
            // again each time a template is applied.
            this.InitializePanoramaBackground();
            this.RegisterTouch();
        }

        /// <summary>
        /// Returns a container used to visualize items in this <see cref="RadTileList"/> 
        /// </summary>
        /// <returns>Container used to visualize items in this <see cref="RadTileList"/></returns>
        protected override DependencyObject GetContainerForItemOverride()
        {
            // Every generated container is a new Tile, which is what lets the tile lookups cast
            // containers to Tile.
            return new Tile();
        }

        /// <summary>
        /// Returns a container used to visualize the dataItem.
        /// </summary>
        /// <param name="item">The data item.</param>
        /// <returns>Container used to visualize the dataItem.</returns>
        internal Tile GetTileForItem(object item)
        {
            // Builds a tile by hand: the item becomes its Content and its ContentTemplate is
            // picked by SetTemplate, as if the item were being prepared.
            Tile container = this.GetContainerForItemOverride() as Tile;
            container.Content = item;
            this.SetTemplate(container, item);
            return container;
        }

        private void SetTemplate(Tile tile, object dataItem)
        {
            // The selector is consulted only when ItemTemplate is null; if both are null the
            // tile's ContentTemplate becomes null.
            if (this.ItemTemplate == null && this.ItemTemplateSelector != null)
            {
                DataTemplate template = this.ItemTemplateSelector.SelectTemplate(dataItem, tile);
                tile.ContentTemplate = template;
            }
            else
            {
                tile.ContentTemplate = this.ItemTemplate;
            }
        }

        /// <summary>
        /// A new selector can pick different templates, so every item's container is prepared
        /// again.
        /// </summary>
        protected override void OnItemTemplateSelectorChanged(DataTemplateSelector oldItemTemplateSelector, DataTemplateSelector newItemTemplateSelector)
        {
            this.UpdateTilesTemplates();
        }

        /// <summary>
        /// For each item, the tile comes from the panel's item-to-tile mapping (GetContainerForItem
        /// above), not from the item container generator, and is then prepared again with that
        /// item.
        /// </summary>
        private void UpdateTilesTemplates()
        {
            if (this.Items.Count > 0)
            {
                foreach (object item in this.Items)
                {
                    Tile container = this.GetContainerForItem(item) as Tile;
                    this.PrepareContainerForItemOverride(container, item);
                }
            }
        }

        /// <summary>
        /// Cached TileListPanel; it stays null until one exists among the list's descendants, and
        /// the search is retried on each items change until it succeeds.
        /// </summary>
        private Panel panel;

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);

            if (this.panel == null)
            {
                // The panel is found by searching descendants, so changes made before the
                // template's panel exists are not forwarded to it.
                this.panel = this.ChildrenOfType<TileListPanel>().FirstOrDefault();
            }

            TileListPanel tileListPanel = this.panel as TileListPanel;
            if (tileListPanel != null)
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Reset:
                        // Reset rebuilds the panel's tiles from the items.
                        tileListPanel.OnItemsSourceChanged();
                        break;
                    case NotifyCollectionChangedAction.Add:
                        // Each added item is placed in the panel separately, with this list passed
                        // along for creating its tile.
                        if (e.NewItems != null && e.NewItems.Count > 0)
                        {
                            foreach (object item in e.NewItems)
                            {
                                tileListPanel.AddTileToVisualTree(this, item);
                            }
                        }

                        break;
                    // Replace rebuilds the panel from the items source, as Reset does.
                    // Move leaves the panel's tiles as they are.
                    case NotifyCollectionChangedAction.Replace:
                        tileListPanel.OnItemsSourceChanged();
                        break;
                    case NotifyCollectionChangedAction.Move:
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        if (e.OldItems != null && e.OldItems.Count > 0)
                        {
                            // Tiles leave the visual tree first, then the panel's realized tiles
                            // and data-item mapping are brought back in line with the removed
                            // items.
                            tileListPanel.RemoveTilesFromVisualTree(e.OldItems);
                            tileListPanel.SynchronizeRealizedAndDataItems(e.OldItems);
                        }

                        break;
                }
            }
        }

        #endregion

        #region PanoramaEffect

        /// <summary>
        /// Wraps the scroll viewer in a TileListTouchableElement, registers it with TouchManager,
        /// clears all registered handlers and installs a TilesTouchHandler as the single handler.
        /// </summary>
        protected void RegisterTouch()
        {
            //we must get the core scrollviewer and register the panoramatouchhandler on it,
            //because the scrollviewer from template does not have any layout information!

            ScrollViewer coreScrollViewer = this.GetTemplateChild("PART_ScrollViewer") as ScrollViewer;
        
            // Without a ScrollViewer named PART_ScrollViewer, no touch handling is registered.
            if (coreScrollViewer != null)
            {
                TileListTouchableElement tileListTouchableElement = new TileListTouchableElement(coreScrollViewer);
                TouchHandlersController controller = TouchManager.RegisterTouchableElement(tileListTouchableElement);
                TouchHandler handler = controller.Handlers.GetElementByName(DefaultTouchHandlers.DefaultTouchHandler) as TouchHandler;

                controller.Handlers.Clear();

                handler = new TilesTouchHandler(controller, tileListTouchableElement);
                controller.Handlers.Add(handler);
            }
        }

        /// <summary>
        /// Null when the part is missing or is not a ContentControl, which turns
        /// OnHorizontalOffsetChanged into a no-op.
        /// </summary>
        private void InitializePanoramaBackground()
        {
            this.panoramaBackgroundContentControl = this.GetTemplateChild("PART_PanoramaBackground") as ContentControl;
        }

        /// <summary>
        /// Does nothing while PART_PanoramaBackground is missing. A TranslateTransform is
        /// created on first use and reused after that, replacing any other RenderTransform.
        /// </summary>
        internal void OnHorizontalOffsetChanged(double horizontalOffset)
        {
            if (this.panoramaBackgroundContentControl == null)
            {
                return;
            }

            // Any RenderTransform that is not a TranslateTransform is not a match here, so it is
            // replaced below.
            TranslateTransform panoramaRenderTransform = this.panoramaBackgroundContentControl.RenderTransform as TranslateTransform;

            if (panoramaRenderTransform == null)
            {
                panoramaRenderTransform = new TranslateTransform();
                this.panoramaBackgroundContentControl.RenderTransform = panoramaRenderTransform;
            }

            // Example: a horizontal offset of 500 gives X = 500 × -0.1 = -50, moving the
            // background 50 units left while the content scrolls 500.
            panoramaRenderTransform.X = horizontalOffset * -this.panoramaFactor;
        }
        #endregion
    }
}
