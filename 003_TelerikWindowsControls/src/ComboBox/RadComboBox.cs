/*
 * A selector that wraps each item in a RadComboBoxItem container. Releasing the left mouse button
 * on a container hands it to NotifyComboBoxItemMouseUp on the owning combo box. That method maps
 * the container back to its data item, selects it with IsUISelection raised only for the
 * assignment, then closes the drop-down. Every selection change copies the selected item's
 * content, or the item itself, into the read-only SelectionBoxItem shown by the closed box. F4 and
 * Alt+Down toggle the drop-down and Escape closes an open one, while the automation peer reports a
 * combo box whose items use list box item peers.
 */
using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Telerik.Windows.Input.Touch;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// A drop-down list: a click (or a tap) on an item selects it and closes the drop-down.
    /// While such a user pick is applied, <see cref="IsUISelection"/> is true.
    /// </summary>
    [Themable]
    [TemplatePart(Name = "PART_Popup", Type = typeof(Popup))]
    [TemplatePart(Name = "PART_ItemsPresenter", Type = typeof(ItemsPresenter))]
    public class RadComboBox : Selector, IThemable
    {
        /// <summary>Identifies the IsDropDownOpen dependency property.</summary>
        public static readonly DependencyProperty IsDropDownOpenProperty = DependencyProperty.Register("IsDropDownOpen", typeof(bool), typeof(RadComboBox), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// The key stays private so only this class can write SelectionBoxItem; OnSelectionChanged
        /// sets it through this key.
        /// </summary>
        private static readonly DependencyPropertyKey SelectionBoxItemPropertyKey = DependencyProperty.RegisterReadOnly("SelectionBoxItem", typeof(object), typeof(RadComboBox), new PropertyMetadata(null));

        /// <summary>Identifies the SelectionBoxItem dependency property.</summary>
        public static readonly DependencyProperty SelectionBoxItemProperty = SelectionBoxItemPropertyKey.DependencyProperty;

        /// <summary>
        /// Presenter from the last template application, compared with the new one so a presenter
        /// already registered for touch is not registered again when the template is reapplied.
        /// </summary>
        private ItemsPresenter itemsPresenter;

        static RadComboBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadComboBox), new FrameworkPropertyMetadata(typeof(RadComboBox)));
        }

        /// <summary>Gets or sets whether the drop-down is open.</summary>
        public bool IsDropDownOpen
        {
            get { return (bool)this.GetValue(IsDropDownOpenProperty); }
            set { this.SetValue(IsDropDownOpenProperty, value); }
        }

        /// <summary>Gets what the closed box shows: the selected item's content.</summary>
        public object SelectionBoxItem
        {
            get { return this.GetValue(SelectionBoxItemProperty); }
        }

        /// <summary>
        /// True only while NotifyComboBoxItemMouseUp assigns SelectedItem, so code running inside
        /// that assignment can tell a mouse or touch pick from a programmatic selection.
        /// </summary>
        internal bool IsUISelection { get; private set; }

        /// <summary>Resets the theme.</summary>
        public void ResetTheme()
        {
            StyleManager.SetDefaultStyleKey(this, typeof(RadComboBox));
        }

        /// <summary>Registers the touch handling of the drop-down's items.</summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            var presenter = this.GetTemplateChild("PART_ItemsPresenter") as ItemsPresenter;
            // A template without the part yields null and registers nothing, and the field below
            // then becomes null as well.
            if (presenter != null && presenter != this.itemsPresenter)
            {
                TouchManager.RegisterTouchableElement(new ComboBoxTouchableElement(presenter));
            }

            this.itemsPresenter = presenter;
        }

        /// <summary>
        /// A user picked the item: it is selected as a user selection and the drop-down closes.
        /// </summary>
        internal void NotifyComboBoxItemMouseUp(RadComboBoxItem item)
        {
            // When the generator knows no item for this container it returns UnsetValue, and the
            // container itself is selected instead.
            object data = this.ItemContainerGenerator.ItemFromContainer(item);
            if (data == DependencyProperty.UnsetValue)
            {
                data = item;
            }

            // The flag is cleared in finally so an exception thrown by selection handlers cannot
            // leave it stuck at true.
            this.IsUISelection = true;
            try
            {
                this.SelectedItem = data;
            }
            finally
            {
                this.IsUISelection = false;
            }

            // Closing happens after the flag is cleared, so handlers reacting to IsDropDownOpen
            // see IsUISelection as false.
            this.IsDropDownOpen = false;
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            StyleManager.SetDefaultStyleKey(this, typeof(RadComboBox));
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            // Items that already are RadComboBoxItem serve as their own containers; any other item
            // gets a new one from GetContainerForItemOverride.
            return item is RadComboBoxItem;
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new RadComboBoxItem();
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            var item = this.SelectedItem;
            var container = item as ContentControl;
            // A selected RadComboBoxItem with Content "Red" shows "Red", a plain string "Red"
            // shows itself, and no selection shows null; this is set before the base raises
            // SelectionChanged, so handlers already see the new box content.
            this.SetValue(SelectionBoxItemPropertyKey, container != null ? container.Content : item);
            base.OnSelectionChanged(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // Modifiers must equal Alt exactly, so Ctrl+Alt+Down does not toggle; the key is
            // marked handled only when it acts.
            if (e.Key == Key.F4 || (e.Key == Key.Down && Keyboard.Modifiers == ModifierKeys.Alt))
            {
                this.IsDropDownOpen = !this.IsDropDownOpen;
                e.Handled = true;
            }
            else if (e.Key == Key.Escape && this.IsDropDownOpen)
            {
                this.IsDropDownOpen = false;
                e.Handled = true;
            }
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new Telerik.Windows.Automation.Peers.RadComboBoxAutomationPeer(this);
        }
    }

    /// <summary>
    /// An item of a <see cref="RadComboBox"/>; releasing the mouse on it picks it.
    /// </summary>
    public class RadComboBoxItem : ContentControl
    {
        /// <summary>Identifies the IsSelected dependency property.</summary>
        public static readonly DependencyProperty IsSelectedProperty = Selector.IsSelectedProperty.AddOwner(typeof(RadComboBoxItem));

        static RadComboBoxItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadComboBoxItem), new FrameworkPropertyMetadata(typeof(RadComboBoxItem)));
        }

        /// <summary>Gets or sets whether the item is selected.</summary>
        public bool IsSelected
        {
            get { return (bool)this.GetValue(IsSelectedProperty); }
            set { this.SetValue(IsSelectedProperty, value); }
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            StyleManager.SetDefaultStyleKey(this, typeof(RadComboBoxItem));
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            // An item not hosted by a RadComboBox leaves the event unhandled and selects nothing.
            var comboBox = ItemsControl.ItemsControlFromItemContainer(this) as RadComboBox;
            if (comboBox != null)
            {
                comboBox.NotifyComboBoxItemMouseUp(this);
                e.Handled = true;
            }
        }
    }
}

namespace Telerik.Windows.Automation.Peers
{
    /// <summary>
    /// UI automation peer of a <see cref="Telerik.Windows.Controls.RadComboBox"/>.
    /// </summary>
    public class RadComboBoxAutomationPeer : SelectorAutomationPeer
    {
        public RadComboBoxAutomationPeer(Telerik.Windows.Controls.RadComboBox owner)
            : base(owner)
        {
        }

        protected override ItemAutomationPeer CreateItemAutomationPeer(object item)
        {
            // Each item gets a list box item peer, whatever its container type.
            return new ListBoxItemAutomationPeer(item, this);
        }

        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.ComboBox;
        }

        protected override string GetClassNameCore()
        {
            return "RadComboBox";
        }
    }
}
