namespace Telerik.Windows.Controls
{
    using System;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Windows;
    using System.Windows.Automation.Peers;
    using System.Windows.Controls;

    /// <summary>
    /// A tab control: the tab strip (part TabStrip, a panel that hosts the items) and the selected
    /// content (part ContentElement; with IsContentPreserved, one presenter per tab in part ContentElementsPanel).
    /// </summary>
    [TemplatePart(Name = "TabStrip", Type = typeof(Panel))]
    [TemplatePart(Name = "ContentElement", Type = typeof(ContentPresenter))]
    [TemplatePart(Name = "ContentElementsPanel", Type = typeof(Grid))]
    [TemplateVisualState(Name = "Normal", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "Disabled", GroupName = "CommonStates")]
    [Themable]
    [TelerikToolboxCategory("Navigation")]
    public class RadTabControl : RadTabControlBase, IThemable
    {
        /// <summary>
        /// Tunnels before a selection change is reported; a handler that sets Handled keeps the old selection.
        /// </summary>
        public static readonly RoutedEvent PreviewSelectionChangedEvent =
            EventManager.RegisterRoutedEvent("PreviewSelectionChanged", RoutingStrategy.Tunnel, typeof(SelectionChangedEventHandler), typeof(RadTabControl));

        private readonly TabControlFlags tabFlags = new TabControlFlags();

        private ContentPresenter contentElement;

        private Grid contentElementsPanel;

        private bool isRevertingSelection;

        public RadTabControl()
        {
            this.IsEnabledChanged += (sender, e) => this.ChangeVisualState(true);
        }

        public event SelectionChangedEventHandler PreviewSelectionChanged
        {
            add { this.AddHandler(PreviewSelectionChangedEvent, value); }
            remove { this.RemoveHandler(PreviewSelectionChangedEvent, value); }
        }

        internal TabControlFlags TabFlags
        {
            get { return this.tabFlags; }
        }

        /// <summary>
        /// Gets or sets the presenter of the selected content.
        /// </summary>
        internal ContentPresenter ContentElement
        {
            get
            {
                return this.contentElement;
            }

            set
            {
                this.contentElement = value;
                this.UpdateContentElements();
            }
        }

        /// <summary>
        /// Gets or sets the panel that holds one presenter per tab while IsContentPreserved.
        /// </summary>
        internal Grid ContentElementsPanel
        {
            get
            {
                return this.contentElementsPanel;
            }

            set
            {
                this.contentElementsPanel = value;
                this.UpdateContentElements();
            }
        }

        /// <summary>
        /// Gets or sets the panel that hosts the tab items.
        /// </summary>
        internal Panel TabStrip { get; set; }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            this.ClearContentSafely();
            this.ContentElement = this.GetTemplateChild("ContentElement") as ContentPresenter;
            this.ContentElementsPanel = this.GetTemplateChild("ContentElementsPanel") as Grid;

            this.TabStrip = this.GetTemplateChild("TabStrip") as Panel;
            if (this.TabStrip != null)
            {
                this.UpdateTabStrip();
            }
            else
            {
                this.TabFlags.IsTabStripUpdated = false;
            }

            this.TabFlags.IsLoaded = true;

            this.ChangeVisualState(false);
        }

        void IThemable.ResetTheme()
        {
            this.SetDefaultStyleKey();
        }

        internal virtual void SetDefaultStyleKey()
        {
            StyleManager.SetDefaultStyleKey(this, typeof(RadTabControl));
        }

        /// <summary>
        /// Takes the content out of the presenters, so it can be shown by a new template.
        /// </summary>
        internal void ClearContentSafely()
        {
            if (this.contentElement != null)
            {
                this.contentElement.Content = null;
            }

            if (this.contentElementsPanel != null)
            {
                this.ClearPreservedContent();
            }
        }

        /// <summary>
        /// Gets the presenter that shows the selected content.
        /// </summary>
        internal ContentPresenter GetCurrentContentElement()
        {
            if (this.IsContentPreserved && this.contentElementsPanel != null)
            {
                return this.contentElementsPanel.Children.OfType<ContentPresenter>().FirstOrDefault(p => p.Visibility == Visibility.Visible);
            }

            return this.contentElement;
        }

        /// <summary>
        /// Docks the tab strip at the placement and lays it out along that side.
        /// </summary>
        internal void UpdateTabStrip()
        {
            Dock placement = this.TabStripPlacement;
            DockPanel.SetDock(this.TabStrip, placement);

            StackPanel stackPanel = this.TabStrip as StackPanel;
            if (stackPanel != null)
            {
                stackPanel.Orientation = placement == Dock.Left || placement == Dock.Right ? Orientation.Vertical : Orientation.Horizontal;
            }

            this.TabFlags.IsTabStripUpdated = true;
        }

        internal override void OnSelectedContentChanged()
        {
            this.UpdateContentElements();
        }

        internal override void OnTabStripPlacementChanged()
        {
            base.OnTabStripPlacementChanged();

            this.TabFlags.IsTabStripUpdated = false;
            if (this.TabStrip != null)
            {
                this.UpdateTabStrip();
            }
        }

        /// <summary>
        /// Moves the control to its Normal or Disabled state.
        /// </summary>
        protected internal virtual void ChangeVisualState(bool useTransitions)
        {
            VisualStateManager.GoToState(this, this.IsEnabled ? "Normal" : "Disabled", useTransitions);
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            this.SetDefaultStyleKey();
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            if (this.isRevertingSelection)
            {
                return;
            }

            SelectionChangedEventArgs previewArgs = new SelectionChangedEventArgs(PreviewSelectionChangedEvent, e.RemovedItems, e.AddedItems);
            this.RaiseEvent(previewArgs);

            if (previewArgs.Handled)
            {
                this.isRevertingSelection = true;
                try
                {
                    this.SetCurrentValue(SelectedItemProperty, e.RemovedItems.Count > 0 ? e.RemovedItems[0] : null);
                }
                finally
                {
                    this.isRevertingSelection = false;
                }

                return;
            }

            base.OnSelectionChanged(e);
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);

            if (this.contentElementsPanel != null && e.Action != NotifyCollectionChangedAction.Add && e.Action != NotifyCollectionChangedAction.Move)
            {
                // The kept content of removed items is dropped.
                foreach (ContentPresenter presenter in this.contentElementsPanel.Children.OfType<ContentPresenter>().Where(p => !this.Items.Contains(p.Tag)).ToList())
                {
                    presenter.Content = null;
                    this.contentElementsPanel.Children.Remove(presenter);
                }
            }
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new RadTabControlAutomationPeer(this);
        }

        /// <summary>
        /// Shows the selected content in ContentElement, or, while IsContentPreserved, in the
        /// selected item's own presenter in ContentElementsPanel (the others stay, hidden).
        /// </summary>
        private void UpdateContentElements()
        {
            bool isPreserved = this.IsContentPreserved && this.contentElementsPanel != null;

            if (this.contentElement != null)
            {
                this.contentElement.Content = isPreserved ? null : this.SelectedContent;
                this.contentElement.ContentTemplate = isPreserved ? null : this.SelectedContentTemplate;
                this.contentElement.ContentTemplateSelector = isPreserved ? null : this.SelectedContentTemplateSelector;
            }

            if (this.contentElementsPanel == null)
            {
                return;
            }

            if (!isPreserved)
            {
                this.ClearPreservedContent();
                return;
            }

            object item = this.SelectedItem;
            ContentPresenter current = null;
            foreach (ContentPresenter presenter in this.contentElementsPanel.Children.OfType<ContentPresenter>())
            {
                bool isCurrent = item != null && Equals(presenter.Tag, item);
                presenter.Visibility = isCurrent ? Visibility.Visible : Visibility.Collapsed;
                if (isCurrent)
                {
                    current = presenter;
                }
            }

            if (current == null && item != null)
            {
                current = new ContentPresenter { Tag = item };
                this.contentElementsPanel.Children.Add(current);
            }

            if (current != null)
            {
                current.Content = this.SelectedContent;
                current.ContentTemplate = this.SelectedContentTemplate;
                current.ContentTemplateSelector = this.SelectedContentTemplateSelector;
            }
        }

        private void ClearPreservedContent()
        {
            foreach (ContentPresenter presenter in this.contentElementsPanel.Children.OfType<ContentPresenter>())
            {
                presenter.Content = null;
            }

            this.contentElementsPanel.Children.Clear();
        }
    }

    /// <summary>
    /// The state of a tab control's template.
    /// </summary>
    internal class TabControlFlags
    {
        /// <summary>
        /// Gets or sets whether the tab strip is laid out for the current placement.
        /// </summary>
        internal bool IsTabStripUpdated { get; set; }

        /// <summary>
        /// Gets or sets whether the template has been applied.
        /// </summary>
        internal bool IsLoaded { get; set; }
    }
}
