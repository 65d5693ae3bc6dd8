/*
 * Runs the ribbon's application menu: an items control whose template has a left pane and a right
 * pane, and whose drop-down and split button items open their popups over the right pane at that
 * pane's size. Item containers get their opening handlers in PrepareContainerForItemOverride and
 * lose them in ClearContainerForItemOverride. Each opening closes the previously opened popup
 * through LastPopupOwner, and an unhandled left click closes it too. The right pane's height
 * follows the left pane's height, and the application button's popup is re-clipped whenever the
 * menu resizes. Escape closes the menu through the Ribbon reference, which must be set for closing
 * and clipping to happen.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using Telerik.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Automation.Peers;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Defines the ApplicationMenu control that represents the application menu in RadRibbonView.
    /// </summary>
    [ThemableAttribute]
    public class ApplicationMenu : ItemsControl, IThemable
    {
        /// <summary>
        /// Identifies the Content property.
        /// </summary>
        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register("Content", typeof(object), typeof(ApplicationMenu), null);

        /// <summary>
        /// Identifies the FooterContent property.
        /// </summary>
        public static readonly DependencyProperty FooterContentProperty =
            DependencyProperty.Register("FooterContent", typeof(object), typeof(ApplicationMenu), null);

        /// <summary>
        /// Identifies the RightPaneVisibility property.
        /// </summary>
        public static readonly DependencyProperty RightPaneVisibilityProperty =
            DependencyProperty.Register("RightPaneVisibility", typeof(Visibility), typeof(ApplicationMenu), null);

        /// <summary>
        /// Template parts found in OnApplyTemplate. Either one is null when the template has no
        /// element of that name and type, and the pane logic below then skips it.
        /// </summary>
        private Border rightPaneElement;
        private Border leftPaneElement;

        /// <summary>
        /// Initializes the <see cref="ApplicationMenu" /> class. 
        /// </summary>
        static ApplicationMenu()
        {
            // Makes the control look up its default style keyed by ApplicationMenu rather than the
            // inherited ItemsControl key.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ApplicationMenu), new FrameworkPropertyMetadata(typeof(ApplicationMenu)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationMenu" /> class. 
        /// </summary>
        public ApplicationMenu()
        {
            TelerikLicense.Verify(this);            
            // Re-clips the application button's popup on every size change, so the clip follows
            // the menu's current ActualWidth and ActualHeight.
            this.SizeChanged += (_, __) =>
                    {
                        this.UpdatePopupClipping();
                    };

            // Added without handledEventsToo, so Escape only reaches OnKeyDown when no inner
            // element has already marked the key as handled.
            this.AddHandler(ApplicationMenu.KeyDownEvent, new KeyEventHandler(this.OnKeyDown));
        }

        /// <summary>
        /// Gets or sets the large pane content of the ApplicationMenu. 
        /// </summary>
        public object Content
        {
            get
            {
                return this.GetValue(ApplicationMenu.ContentProperty);
            }
            set
            {
                this.SetValue(ApplicationMenu.ContentProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the footer of the ApplicationMenu.
        /// </summary>
        public object FooterContent
        {
            get
            {
                return this.GetValue(ApplicationMenu.FooterContentProperty);
            }
            set
            {
                this.SetValue(ApplicationMenu.FooterContentProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the right ribbon pane should be visible.
        /// </summary>
        public Visibility RightPaneVisibility
        {
            get
            {
                // No metadata is registered, so the default is default(Visibility), which is
                // Visible.
                return (Visibility)this.GetValue(ApplicationMenu.RightPaneVisibilityProperty);
            }
            set
            {
                this.SetValue(ApplicationMenu.RightPaneVisibilityProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the reference to the parent <see cref="RadRibbonView"/>.
        /// </summary>
        internal RadRibbonView Ribbon { get; set; }

        /// <summary>
        /// Handles the OnApplyTemplate event.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Detaches from the previous left pane first, so a re-applied template leaves no
            // handler on an element that is no longer shown.
            if (this.leftPaneElement != null)
            {
                this.leftPaneElement.SizeChanged -= this.LeftPaneElement_SizeChanged;
            }

            this.rightPaneElement = this.GetChildByName("RightPane") as Border;
            if (this.rightPaneElement != null)
            {
                // Starts at 1 and stays there until the left pane's first SizeChanged copies in
                // its ActualHeight. Without a LeftPane part it keeps this height.
                this.rightPaneElement.Height = 1;
            }

            this.leftPaneElement = this.GetChildByName("LeftPane") as Border;
            if (this.leftPaneElement != null)
            {
                this.leftPaneElement.SizeChanged += this.LeftPaneElement_SizeChanged;
            }
        }

        /// <summary>
        /// Closes the drop-down of the item whose popup was opened last.
        /// </summary>
        public void HideInternalPopups()
        {
            // Passing null closes the last opened button and clears LastPopupOwner. A drop-down
            // button is closed only if its KeepOpen is false.
            this.ReplaceLastPopupOwner(null);
        }

        /// <summary>
        /// Resets the theme.
        /// </summary>
        public void ResetTheme()
        {
            // Restores the same default style key that OnInitialized sets.
            StyleManager.SetDefaultStyleKey(this, typeof(ApplicationMenu));
        }

        /// <summary>
        /// Raises the Initialized event.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            StyleManager.SetDefaultStyleKey(this, typeof(ApplicationMenu));
        }

        /// <summary>
        /// Provides class handling for the System.Windows.UIElement.MouseLeftButtonDown event that occurs when the left mouse button is pressed while the mouse pointer is over this element. 
        /// </summary>
        protected override void OnMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // Only a click that no child has handled closes the open item popup, so clicks handled
            // inside items leave it open.
            if (!e.Handled)
            {
                this.HideInternalPopups();
            }
        }
        
        /// <summary>
        /// Protected method that prepares the container for item overriding.
        /// </summary>
        /// <param name="element">DependencyObject, container to prepare.</param>
        /// <param name="item">Object - the item that is passed.</param>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            CustomContainerStyleSelector.SetContainerStyle(this, item, element);

            RadMenuItem menuItem = element as RadMenuItem;
            if (menuItem != null)
            {
                // A local value outranks style setters, so this 25 on every side replaces any
                // Padding the container style just applied.
                menuItem.Padding = new Thickness(25);
            }
            
            RadDropDownButton dropDownButton =  element as RadDropDownButton;
            if (dropDownButton != null)
            {
                // These subscriptions are mirrored in ClearContainerForItemOverride. Without that
                // removal, a cleared container would keep calling into this menu.
                dropDownButton.DropDownOpening += this.DropDownButton_DropDownOpening;
                dropDownButton.DropDownOpened += this.OnDropDownOpened;
            }

            RadSplitButton splitButton = element as RadSplitButton;
            if (splitButton != null)
            {
                splitButton.DropDownOpening += this.SplitButton_DropDownOpening;
                splitButton.DropDownOpened += this.OnDropDownOpened;
            }
            
            Control itemControl = element as Control;
            if (itemControl != null)
            {
                // AppMenu's items should be stretched so they can follow the AutomationPeer recomendations.
                itemControl.HorizontalAlignment = HorizontalAlignment.Stretch;
            }

            // Items take this menu's theme.
            StyleManager.SetThemeFromParent(element, this);
        }

        /// <summary>
        /// Undoes only the event wiring done for drop-down and split buttons in
        /// PrepareContainerForItemOverride. Padding, alignment and theme set there stay on the
        /// element.
        /// </summary>
        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            base.ClearContainerForItemOverride(element, item);

            RadDropDownButton dropDownButton = element as RadDropDownButton;
            if (dropDownButton != null)
            {
                dropDownButton.DropDownOpening -= this.DropDownButton_DropDownOpening;
                dropDownButton.DropDownOpened -= this.OnDropDownOpened;
            }

            RadSplitButton splitButton = element as RadSplitButton;
            if (splitButton != null)
            {
                splitButton.DropDownOpening -= this.SplitButton_DropDownOpening;
                splitButton.DropDownOpened -= this.OnDropDownOpened;
            }
        }

        /// <summary>
        /// Builds a clip from two rectangles anchored at (0,0): the whole menu, and the application
        /// button less its bottom pixel. The Nonzero fill rule makes the clip their union. For a
        /// 400x300 menu and a 60x50 button, the clip is the union of 400x300 and 60x49. Nothing
        /// happens while Ribbon or its ApplicationButtonElement is null.
        /// </summary>
        private void UpdatePopupClipping()
        {
            if (this.Ribbon != null && this.Ribbon.ApplicationButtonElement != null)
            {
                GeometryGroup group = new GeometryGroup() { FillRule = FillRule.Nonzero };
                group.Children.Add(new RectangleGeometry() { Rect = new Rect(0, 0, this.ActualWidth, this.ActualHeight) });
                group.Children.Add(new RectangleGeometry() { Rect = new Rect(0, 0, this.Ribbon.ApplicationButtonElement.ActualWidth, this.Ribbon.ApplicationButtonElement.ActualHeight - 1) });

                this.Ribbon.ApplicationButtonElement.DropDownPopup.Child.Clip = group;
            }
        }

        /// <summary>
        /// Escape closes the whole menu through the ribbon, not just an inner popup. Nothing
        /// happens when Ribbon is null, and the event is not marked handled.
        /// </summary>
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape && this.Ribbon != null)
            {
                this.Ribbon.IsApplicationMenuOpen = false;
            }
        }

        /// <summary>
        /// Copies the left pane's ActualHeight into the right pane, so a left pane that grows to
        /// 320 makes the right pane 320 high.
        /// </summary>
        private void LeftPaneElement_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this.rightPaneElement != null)
            {
                this.rightPaneElement.Height = this.leftPaneElement.ActualHeight;
            }
        }

        /// <summary>
        /// First closes the previously opened item. It then places this button's popup relative to
        /// the right pane and sizes the popup content to the pane's RenderSize. Without a RightPane
        /// part, the popup opens to the right of the button instead.
        /// </summary>
        private void DropDownButton_DropDownOpening(object sender, RoutedEventArgs e)
        {
            var button = sender as RadDropDownButton;
            this.ReplaceLastPopupOwner(button);

            var rightPane = this.rightPaneElement;
            if (rightPane != null)
            {
                button.SetPopupPlacementTarget(rightPane);
                button.SetPopupPlacement(PlacementMode.Relative);

                FrameworkElement dropDownChild = button.DropDownPopup;

                if (button.DropDownPopup != null)
                {
                    dropDownChild = button.DropDownPopup.Child as FrameworkElement;
                }

                if (dropDownChild != null)
                {
                    dropDownChild.Width = rightPane.RenderSize.Width;
                    dropDownChild.Height = rightPane.RenderSize.Height;
                }
            }
            else
            {
                button.SetPopupPlacement(PlacementMode.Right);
            }
        }

        /// <summary>
        /// Releases whatever element holds mouse capture once a drop-down has opened.
        /// </summary>
        private void OnDropDownOpened(object sender, RoutedEventArgs e)
        {
            Mouse.Capture(null);
        }

        /// <summary>
        /// Follows the same steps as the drop-down handler, but sets DropDownPlacement directly on
        /// the split button.
        /// </summary>
        private void SplitButton_DropDownOpening(object sender, RoutedEventArgs e)
        {
            var button = sender as RadSplitButton;
            this.ReplaceLastPopupOwner(button);

            var rightPane = this.rightPaneElement;
            if (rightPane != null)
            {
                button.SetPopupPlacementTarget(rightPane);
                button.DropDownPlacement = PlacementMode.Relative;

                FrameworkElement dddChild = button.DropDownPopup.Child as FrameworkElement;
                if (dddChild != null)
                {
                    dddChild.Width = rightPane.RenderSize.Width;
                    dddChild.Height = rightPane.RenderSize.Height;
                }
            }
            else
            {
                button.DropDownPlacement = PlacementMode.Right;
            }
        }

        /// <summary>
        /// Closes the previous owner only when a different owner, or null, comes in, so reopening
        /// the same button does not close it. A drop-down button with KeepOpen set stays open but
        /// is forgotten all the same, so a later call will not close it.
        /// </summary>
        private void ReplaceLastPopupOwner(UIElement newOwner)
        {
            if (this.LastPopupOwner != null && this.LastPopupOwner != newOwner)
            {
                var ddButton = this.LastPopupOwner as RadDropDownButton;
                if (ddButton != null && !ddButton.KeepOpen)
                {
                    ddButton.IsOpen = false;
                }
                
                var splitButton = this.LastPopupOwner as RadSplitButton;
                if (splitButton != null)
                {
                    splitButton.IsOpen = false;
                }
            }

            this.LastPopupOwner = newOwner;
        }

        /// <summary>
        /// The button whose drop-down last began opening; null after HideInternalPopups.
        /// </summary>
        private UIElement LastPopupOwner { get; set; }
    }
}
