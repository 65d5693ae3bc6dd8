/*
 * Provides a tab control for a ribbon backstage whose containers are RadRibbonBackstageItem
 * objects, whose default item is selected and focused on load, and which closes when Escape is
 * released. Closing goes through the parent ribbon view's IsBackstageOpen, so ParentRibbonView
 * must be set before Escape or CloseBackstage has any effect; setting it also moves the KeyUp
 * subscription to the new ribbon. Several inherited layout properties stay readable but throw
 * NotSupportedException when set. The preview selection handler intercepts selection of items that
 * are not selectable.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Telerik.Windows;
using Telerik.Windows.Automation.Peers;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// This is a specific <see cref="RadTabControl"/> container which is used in symbiosis with Backstage
    /// </summary>
    [TelerikToolboxCategory("Navigation")]
    public class RadRibbonBackstage : RadTabControl
    {
        /// <summary>
        /// Identifies the <see cref="WindowMinHeight"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty WindowMinHeightProperty = DependencyProperty.Register("WindowMinHeight", typeof(double), typeof(RadRibbonBackstage), new PropertyMetadata(400d));

        /// <summary>
        /// Identifies the <see cref="WindowMinWidth"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty WindowMinWidthProperty = DependencyProperty.Register("WindowMinWidth", typeof(double), typeof(RadRibbonBackstage), new PropertyMetadata(485d));

        /// <summary>
        /// Backing field of ParentRibbonView; only that setter should change it, so that the KeyUp
        /// subscription stays in step.
        /// </summary>
        private RadRibbonView parentRibbonView;

        static RadRibbonBackstage()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadRibbonBackstage), new FrameworkPropertyMetadata(typeof(RadRibbonBackstage)));
        }

        public RadRibbonBackstage()
            : base()
        {
            TelerikLicense.Verify(this);

            // Cleared here; on load, PrepareBackstage selects the item marked IsDefault.
            this.IsDefaultItemSelected = false;

            // Loaded can fire each time the control enters the element tree, so the default item
            // is reselected and focused each time.
            this.Loaded += this.OnBackstageLoaded;

            this.PreviewSelectionChanged += this.OnPreviewSelectionChanged;
        }

        /// <summary>
        /// Gets or sets the Backstage MinHeight.
        /// </summary>
        public double WindowMinHeight
        {
            get { return (double)this.GetValue(RadRibbonBackstage.WindowMinHeightProperty); }
            set { this.SetValue(RadRibbonBackstage.WindowMinHeightProperty, value); }
        }

        /// <summary>
        /// Gets or sets the Backstage MinWidth.
        /// </summary>
        public double WindowMinWidth
        {
            get { return (double)this.GetValue(RadRibbonBackstage.WindowMinWidthProperty); }
            set { this.SetValue(RadRibbonBackstage.WindowMinWidthProperty, value); }
        }

        /// <summary>
        /// Gets or sets a custom ControlTemplate that defines the Style for the bottom element
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public new ControlTemplate BottomTemplate
        {
            get
            {
                return base.BottomTemplate;
            }
            set
            {
                // Reading still returns the base value; any assignment, including one from XAML,
                // throws.
                throw new NotSupportedException("BottomTemplate is not supported by RadRibbonBackstage");
            }
        }

        /// <summary>
        /// Gets or sets a custom ControlTemplate that defines the Style for the left element
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public new ControlTemplate LeftTemplate
        {
            get
            {
                return base.LeftTemplate;
            }
            set
            {
                throw new NotSupportedException("LeftTemplate is not supported by RadRibbonBackstage");
            }
        }

        /// <summary>
        /// Gets or sets whether the tab rows will reorder to facilitate seeing an entire tab row at all times
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public override bool ReorderTabRows
        {
            get
            {
                return base.ReorderTabRows;
            }
            set
            {
                throw new NotSupportedException("ReorderTabRows is not supported by RadRibbonBackstage");
            }
        }

        /// <summary>
        /// Gets or sets a custom ControlTemplate that defines the Style for the right element
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public new ControlTemplate RightTemplate
        {
            get
            {
                return base.RightTemplate;
            }
            set
            {
                throw new NotSupportedException("RightTemplate is not supported by RadRibbonBackstage");
            }
        }

        /// <summary>
        /// Gets or sets whether the tab headers will scroll when the header row exceeds the available width
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public new TabControlScrollMode ScrollMode
        {
            get
            {
                return base.ScrollMode;
            }
            set
            {
                throw new NotSupportedException("ScrollMode is not supported by RadRibbonBackstage");
            }
        }

        /// <summary>
        /// Gets or sets a custom ControlTemplate that defines the Style for the top element
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public new ControlTemplate TopTemplate
        {
            get
            {
                return base.TopTemplate;
            }
            set
            {
                throw new NotSupportedException("TopTemplate is not supported by RadRibbonBackstage");
            }
        }

        internal RadRibbonView ParentRibbonView
        {
            get
            {
                return this.parentRibbonView;
            }
            set
            {
                // Skipping an equal value avoids subscribing the same handler twice, and
                // unsubscribing the old ribbon first means only the current ribbon's key releases
                // reach HandleKey.
                if (this.parentRibbonView != value)
                {
                    if (this.parentRibbonView != null)
                    {
                        this.parentRibbonView.KeyUp -= this.ParentRibbonView_KeyUp;
                    }

                    this.parentRibbonView = value;

                    if (this.parentRibbonView != null)
                    {
                        this.parentRibbonView.KeyUp += this.ParentRibbonView_KeyUp;
                    }
                }
            }
        }

        public override void OnApplyTemplate()
        {
            // The base template logic is not called. Only the two content parts are looked up, and
            // each is null when the template lacks it or it has another type.
            this.ClearContentSafely();

            this.ContentElement = this.GetTemplateChild("ContentElement") as ContentPresenter;
            this.ContentElementsPanel = this.GetTemplateChild("ContentElementsPanel") as Grid;

            this.TabStrip = null;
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

        internal override void SetDefaultStyleKey()
        {
            Theme currentTheme = StyleManager.GetTheme(this);
            this.DefaultStyleKey = ThemeResourceKey.GetDefaultStyleKey(currentTheme, typeof(RadRibbonBackstage));
        }

        /// <summary>
        /// Returns null when no ItemContainerStyleSelector is set or it selects nothing; the caller
        /// then leaves the container's style untouched.
        /// </summary>
        internal Style GetContainerStyle(object item, DependencyObject element)
        {
            Style style = null;

            if (this.ItemContainerStyleSelector != null)
            {
                style = this.ItemContainerStyleSelector.SelectStyle(item, element);
            }

            return style;
        }

        internal void CloseBackstage()
        {
            // Does nothing until a parent ribbon view has been assigned.
            if (this.ParentRibbonView != null)
            {
                this.ParentRibbonView.IsBackstageOpen = false;
            }
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            StyleManager.SetDefaultStyleKey(this, typeof(RadRibbonBackstage));
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            // The cast has no null check because GetContainerForItemOverride and
            // IsItemItsOwnContainerOverride make every container a RadRibbonBackstageItem. The
            // container gets a back reference and this control's theme before any selector style
            // is applied.
            base.PrepareContainerForItemOverride(element, item);

            RadRibbonBackstageItem container = element as RadRibbonBackstageItem;
            container.ParentBackstage = this;

            StyleManager.SetThemeFromParent(container, this);

            Style style = this.GetContainerStyle(item, element);

            if (style != null)
            {
                element.SetValue(RadRibbonBackstageItem.StyleProperty, style);
            }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new RadRibbonBackstageItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            // Items that are already backstage items are used directly; anything else is wrapped
            // in a new RadRibbonBackstageItem.
            return item is RadRibbonBackstageItem;
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);

            // Key releases inside the backstage and on the parent ribbon both end in HandleKey.
            this.HandleKey(e);
        }

        /// <summary>
        /// When implemented in a derived class, returns class-specific <see cref="T:System.Windows.Automation.Peers.AutomationPeer"/>
        /// subclass to return when <see cref="M:System.Windows.Automation.Peers.AutomationPeer.GetPattern(System.Windows.Automation.Peers.PatternInterface)"/>
        /// is invoked.
        /// </summary>
        /// <returns>
        /// The class-specific subclass that is used for the
        /// <see cref="T:System.Windows.Automation.Peers.AutomationPeer"/>.
        /// </returns>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new BackstageAutomationPeer(this);
        }

        private void ParentRibbonView_KeyUp(object sender, KeyEventArgs e)
        {
            this.HandleKey(e);
        }

        private void HandleKey(KeyEventArgs e)
        {
            // The check runs later through the dispatcher, so e.Handled is read after the current
            // key event has finished routing. Escape closes the backstage only if nothing has
            // marked the event handled by then.
            this.Dispatcher.BeginInvoke(new Action(() =>
                 {
                     if (!e.Handled && e.Key == Key.Escape && this.ParentRibbonView != null)
                     {
                         this.ParentRibbonView.IsBackstageOpen = false;
                     }
                 }));
        }

        private void SelectDefaultItem()
        {
            // Takes the first container marked IsDefault; null containers are skipped.
            RadRibbonBackstageItem defaultItem = ItemsControlExtensions.GetContainers<RadRibbonBackstageItem>(this)
                .FirstOrDefault(i => i != null && i.IsDefault);

            if (defaultItem != null)
            {
                // SelectedItem holds the data item, so the container is mapped back through the
                // generator; without a default item the selection is left as it is.
                this.SelectedItem = this.ItemContainerGenerator.ItemFromContainer(defaultItem);
            }
        }

        private void OnPreviewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RadRibbonBackstage backstage = sender as RadRibbonBackstage;

            // Only the first added item is looked at, and nothing happens if its container cannot
            // be found.
            if (backstage != null && e.AddedItems.Count > 0)
            {
                var selectedItem = backstage.ItemContainerGenerator.ContainerFromItem(e.AddedItems[0]) as RadRibbonBackstageItem;

                // For an item that is not selectable, the handler refreshes its visual state and
                // marks the event handled.
                if (selectedItem != null && !selectedItem.IsSelectable)
                {
                    selectedItem.ChangeVisualState(false);

                    e.Handled = true;
                }
                else if (selectedItem != null && selectedItem.IsSelectable && selectedItem.IsSelected)
                {
                    // For a selectable item that already reports IsSelected, its visual state is
                    // refreshed later through the dispatcher, while the previously selected item,
                    // if it is selectable, is refreshed at once.
                    this.Dispatcher.BeginInvoke(new Action(delegate
                    {
                        selectedItem.ChangeVisualState(false);
                    }));

                    if (e.RemovedItems.Count > 0)
                    {
                        RadRibbonBackstageItem lastSelectedItem = 
                            backstage.ItemContainerGenerator.ContainerFromItem(e.RemovedItems[0]) as RadRibbonBackstageItem;

                        if (lastSelectedItem != null && lastSelectedItem.IsSelectable)
                        {
                            lastSelectedItem.ChangeVisualState(false);
                        }
                    }
                }
            }
        }

        private void OnBackstageLoaded(object sender, RoutedEventArgs e)
        {
            this.PrepareBackstage();
        }

        private void PrepareBackstage()
        {
            this.SelectDefaultItem();
    
            // The cast succeeds only when the items themselves are RadRibbonBackstageItem objects;
            // for data items nothing is focused.
            RadRibbonBackstageItem selectedItem = this.SelectedItem as RadRibbonBackstageItem;

            if (selectedItem != null)
            {
                selectedItem.Focus();
            }
        }
    }
}
