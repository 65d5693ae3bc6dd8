/*
 * Ribbon split button that reuses the ribbon size, image and two-row caption handling and adds
 * visual-state refreshes, a drop-down position tied to size, and rules for closing its popup.
 * Size, CollapseToSmall, CollapseToMedium and SetVariant recompute CurrentSize. A change of
 * CurrentSize reapplies the image, re-splits the text, updates the text state and refreshes visual
 * states. The constructor routes six activation events, including already-handled ones, to
 * HidePopupOnChildItemActivated. That handler decides from the event source and the KeepOpen,
 * CloseOnChildActivity and BrakeCloseOnChildActivity settings whether to close the popup and
 * whether to mark the event handled.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Telerik.Windows.Controls.Input;
using Telerik.Windows.Controls.RibbonView;
using Telerik.Windows.Controls.Primitives;
using System.Windows.Media.Animation;


namespace Telerik.Windows.Controls
{
    ///// <summary>
    ///// Represents a RadRibbonSplitButton control.
    ///// </summary>
    [System.Windows.TemplatePart(Name = "ButtonPart", Type = typeof(RadButton))]
    [TemplatePart(Name = "DropDownPart", Type = typeof(RadToggleButton))]
    [TemplatePart(Name = "DropDownPanel", Type = typeof(StackPanel))]
    [TemplatePart(Name = "Image", Type = typeof(System.Windows.Controls.Image))]
    [TemplatePart(Name = "ContentGrid", Type = typeof(System.Windows.Controls.Grid))]
    [TemplatePart(Name = "textRow1", Type= typeof(TextBlock))]
    [TemplatePart(Name="textRow2", Type= typeof(TextBlock))]
    [TemplatePart(Name = "isCheckedIndicator", Type = typeof(Border))]
    [TemplatePart(Name = "SeparatorPart", Type = typeof(System.Windows.Shapes.Rectangle))]
    [TemplatePart(Name = "DropDownIndicator", Type = typeof(System.Windows.Shapes.Path))]
    [TelerikToolboxCategory("Navigation")]
    public class RadRibbonSplitButton : RadSplitButton, IRibbonButton, IVariantControl
    {
        #region Fields

        /// <summary>
        /// Output of ApplyText, written only through the private setter.
        /// </summary>
        public static readonly DependencyProperty TextRow2Property = DependencyProperty.Register("TextRow2", typeof(string), typeof(RadRibbonSplitButton), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty TextRow1Property = DependencyProperty.Register("TextRow1", typeof(string), typeof(RadRibbonSplitButton), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(RadRibbonSplitButton), new PropertyMetadata(string.Empty, OnTextChanged));
        public static readonly DependencyProperty SmallImageProperty = DependencyProperty.Register("SmallImage", typeof(ImageSource), typeof(RadRibbonSplitButton), new PropertyMetadata(null, OnSmallImageChanged));
        public static readonly DependencyProperty LargeImageProperty = DependencyProperty.Register("LargeImage", typeof(ImageSource), typeof(RadRibbonSplitButton), new PropertyMetadata(null, OnLargeImageChanged));
        public static readonly DependencyProperty SizeProperty = DependencyProperty.Register("Size", typeof(ButtonSize), typeof(RadRibbonSplitButton), new PropertyMetadata(ButtonSize.Medium, OnButtonSizeChanged));
        public static readonly DependencyProperty CurrentSizeProperty = DependencyProperty.Register("CurrentSize", typeof(ButtonSize), typeof(RadRibbonSplitButton), new PropertyMetadata(ButtonSize.Medium, OnButtonCurrentSizeChanged));
        public static readonly DependencyProperty IsAutoSizeProperty = DependencyProperty.Register("IsAutoSize", typeof(bool), typeof(RadRibbonSplitButton), new PropertyMetadata(true, OnIsAutoSizeChanged));
        /// <summary>
        /// Shares OnTextChanged with Text, so toggling it re-splits the caption and refreshes
        /// visual states.
        /// </summary>
        public static readonly DependencyProperty IsTextInMiddleButtonProperty = DependencyProperty.Register("IsTextInMiddleButton", typeof(bool), typeof(RadRibbonSplitButton), new PropertyMetadata(true, OnTextChanged));
        /// <summary>
        /// Read only by the popup handler. When true, qualifying activations are marked handled and
        /// the popup stays open.
        /// </summary>
        public static readonly DependencyProperty KeepOpenProperty = DependencyProperty.Register("KeepOpen", typeof(bool), typeof(RadRibbonSplitButton), new PropertyMetadata(false));
        public static readonly DependencyProperty SplitTextProperty = DependencyProperty.Register("SplitText", typeof(bool), typeof(RadRibbonSplitButton), new PropertyMetadata(true, OnSplitTextChanged));
        public static readonly DependencyProperty CollapseToSmallProperty = DependencyProperty.Register("CollapseToSmall", typeof(CollapseThreshold), typeof(RadRibbonSplitButton), new PropertyMetadata(CollapseThreshold.Never, OnButtonSizeChanged));
        public static readonly DependencyProperty CollapseToMediumProperty = DependencyProperty.Register("CollapseToMedium", typeof(CollapseThreshold), typeof(RadRibbonSplitButton), new PropertyMetadata(CollapseThreshold.Never, OnButtonSizeChanged));

        #endregion

        #region Constructors

        public RadRibbonSplitButton()
            : base()
        {
            // handledEventsToo is true for every registration, so the handler also receives events
            // that an inner control already handled. The handler itself returns early on those.
            this.AddHandler(Selector.SelectionChangedEvent, new RoutedEventHandler(this.HidePopupOnChildItemActivated), true);
            this.AddHandler(RadButton.ActivateEvent, new RoutedEventHandler(this.HidePopupOnChildItemActivated), true);
            this.AddHandler(RadToggleButton.ActivateEvent, new RoutedEventHandler(this.HidePopupOnChildItemActivated), true);
            this.AddHandler(RadSplitButton.ActivateEvent, new RoutedEventHandler(this.HidePopupOnChildItemActivated), true);
            this.AddHandler(RadMenuItem.ClickEvent, new RoutedEventHandler(this.HidePopupOnChildItemActivated), true);
            this.AddHandler(RadListBox.SelectionChangedWithClickEvent, new RoutedEventHandler(this.HidePopupOnChildItemActivated), true);
        }

        static RadRibbonSplitButton()
        {
            // Makes the theme lookup use RadRibbonSplitButton instead of the RadSplitButton base
            // type.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadRibbonSplitButton), new FrameworkPropertyMetadata(typeof(RadRibbonSplitButton)));
        }

        #endregion

        /// <summary>
        /// Cached template TextBlock. It is null until OnApplyTemplate finds a part with that name.
        /// </summary>
        TextBlock IRibbonButton.TextRow1Element
        {
            get
            {
                return this.textRow1;
            }
        }

        TextBlock IRibbonButton.TextRow2Element
        {
            get
            {
                return this.textRow2;
            }
        }

        #region Public Properties

        /// <summary>
        /// Gets or sets the Text for the RadRibbonSplitButton.
        /// Text is displayed if not empty.
        /// </summary>
        public string Text
        {
            get { return (string)this.GetValue(TextProperty); }
            set { this.SetValue(TextProperty, value); }
        }

        /// <summary>
        /// Gets the SmallImage for the RadRibbonSplitButton.
        /// SmallImage is displayed in Small and SmallWithText states.
        /// </summary>
        public ImageSource SmallImage
        {
            get { return (ImageSource)this.GetValue(SmallImageProperty); }
            set { this.SetValue(SmallImageProperty, value); }
        }

        /// <summary>
        /// Gets or sets the LargeImage for the RadRibbonSplitButton.
        /// LargeImage is displayed in Medium and Large states.
        /// </summary>
        public ImageSource LargeImage
        {
            get { return (ImageSource)this.GetValue(LargeImageProperty); }
            set { this.SetValue(LargeImageProperty, value); }
        }

        /// <summary>
        /// Gets or sets the size of the RadRibbonSplitButton.
        /// </summary>
        public ButtonSize Size
        {
            get { return (ButtonSize)this.GetValue(SizeProperty); }
            set { this.SetValue(SizeProperty, value); }
        }

        /// <summary>
        /// Defines the splitting of the text in the middle after a space - no matter the Size of the button.
        /// </summary>
        public bool SplitText
        {
            get { return (bool)GetValue(SplitTextProperty); }
            set { SetValue(SplitTextProperty, value); }
        }

        /// <summary>
        /// Gets or sets the RibbonView Width threshold when the groupVariant should switch to a Small.
        /// </summary>
        public CollapseThreshold CollapseToSmall
        {
            get { return (CollapseThreshold)GetValue(CollapseToSmallProperty); }
            set { SetValue(CollapseToSmallProperty, value); }
        }

        /// <summary>
        /// Gets or sets the RibbonView Width threshold when the groupVariant should switch to a Medium.
        /// </summary>
        public CollapseThreshold CollapseToMedium
        {
            get { return (CollapseThreshold)GetValue(CollapseToMediumProperty); }
            set { SetValue(CollapseToMediumProperty, value); }
        }
        /// <summary>
        /// Determines whether the RadRibbonSplitButton will automatically update its LargeImage according to its size;
        /// </summary>
        public bool IsAutoSize
        {
            get { return (bool)this.GetValue(IsAutoSizeProperty); }
            set { this.SetValue(IsAutoSizeProperty, value); }
        }

        /// <summary>
        /// Determines whether the Text will be shown only in the middle button or also in the DropDown buttons if they are NOT at the end. 
        /// </summary>
        public bool IsTextInMiddleButton
        {
            get { return (bool)this.GetValue(IsTextInMiddleButtonProperty); }
            set { this.SetValue(IsTextInMiddleButtonProperty, value); }
        }

        /// <summary>
        /// Computed by ApplyText. In Medium size with IsTextInMiddleButton false, this row stays
        /// empty.
        /// </summary>
        public string TextRow1
        {
            get { return (string)this.GetValue(TextRow1Property); }
            private set { this.SetValue(TextRow1Property, value); }
        }

        public string TextRow2
        {
            get { return (string)this.GetValue(TextRow2Property); }
            private set { this.SetValue(TextRow2Property, value); }
        }

        /// <summary>
        /// Plain dependency property with no changed callback. Its value is only read when an
        /// activation arrives.
        /// </summary>
        public bool KeepOpen
        {
            get { return (bool)GetValue(KeepOpenProperty); }
            set { SetValue(KeepOpenProperty, value); }
        }
        /// <summary>
        /// Gets or sets the current RibbonView variant.
        /// </summary>
        public ButtonSize CurrentSize
        {
            // Set only by SetVariant and OnButtonSizeChanged. Its changes drive the image, text
            // and visual-state refresh.
            get { return (ButtonSize)this.GetValue(CurrentSizeProperty); }
            internal set { this.SetValue(CurrentSizeProperty, value); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes
        /// (such as a rebuilding layout pass) call ApplyTemplate. In simplest terms, this means the method
        /// is called just before a UI element displays in an application. For more information, see
        /// Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Parts are looked up with as casts, so any missing part leaves its field null. The
            // drop-down toggle is cached so the popup handler can ignore its own events.
            base.OnApplyTemplate();
            this.imageElement = this.GetTemplateChild("Image") as System.Windows.Controls.Image;
            this.dropDownPart = this.GetTemplateChild("DropDownPart") as RadToggleButton;
            this.textRow1 = this.GetTemplateChild("textRow1") as TextBlock;
            this.textRow2 = this.GetTemplateChild("textRow2") as TextBlock;
            this.firstRowContainer = this.GetTemplateChild("FirstRowContainer") as FrameworkElement;
            RibbonButtonUtils.ChangeTextState(this, firstRowContainer);
            RibbonButtonUtils.ApplyImage(this.imageElement, this, this.IsAutoSize);
            // Runs after the parts are cached and the text state is set, so the first visual-state
            // pass sees the template elements.
            this.UpdateVisualState();
        }

        public void SetVariant(RibbonGroupVariant variant)
        {
            this.groupVariant = variant;
            // The variant is kept for later recomputation when Size or the CollapseTo thresholds
            // change.
            this.CurrentSize = RibbonButtonUtils.GetButtonSize(this, this.groupVariant);
        }

        /// <summary>
        /// Large puts the drop-down part below the action part. Every other size, Small or Medium,
        /// puts it on the right. Transitions are off, so the switch is immediate.
        /// </summary>
        internal override void ApplyDropDownButtonPositionState()
        {
            if (this.CurrentSize == ButtonSize.Large)
            {
                VisualStateManager.GoToState(this, "DropDownButtonAtBottom", false);
                DropDownButtonPosition = DropDownButtonPosition.Bottom;
            }
            else
            {
                VisualStateManager.GoToState(this, "DropDownButtonAtRight", false);
                DropDownButtonPosition = DropDownButtonPosition.Right;
            }
        }

        #endregion

        #region Private Properties

        private System.Windows.Controls.Image imageElement;
        private RibbonGroupVariant groupVariant;
        private RadToggleButton dropDownPart;
        private TextBlock textRow1;
        private TextBlock textRow2;
        private FrameworkElement firstRowContainer;

        #endregion

        /// <summary>
        /// Checks run in a fixed order. A null argument, the drop-down toggle as source, a
        /// RadListBox SelectionChanged, an already handled event, or this control as source each
        /// end the handler with no change. Only later cases close the popup or mark the event
        /// handled.
        /// </summary>
        protected void HidePopupOnChildItemActivated(object sender, RoutedEventArgs e)
        {
            var eventArgs = e;
            if (eventArgs == null)
            {
                return;
            }

            // Activations of the drop-down toggle itself never close the popup here.
            if (eventArgs.OriginalSource == this.dropDownPart)
            {
                return;
            }
            object originalSource = eventArgs.OriginalSource;
            // Only the plain SelectionChanged from a RadListBox is ignored. Its
            // SelectionChangedWithClick event still goes on to the closing logic.
            if ((originalSource is RadListBox)
                && e.RoutedEvent == Selector.SelectionChangedEvent)
            {
                return;
            }
           
            if (eventArgs.Handled)
            {
                return;
            }
            else
            {
                if (originalSource == this)
                {
                    return;
                }
                else
                {
                    // Clicking the action part is marked handled, but the popup is not closed.
                    if (originalSource == this.ActionButton)
                    {
                        eventArgs.Handled = true;
                        return;
                    }

                    // With KeepOpen true, every activation that reaches this point is swallowed
                    // and the popup is left open.
                    if (this.KeepOpen)
                    {
                        eventArgs.Handled = true;
                        return;
                    }

                    // True when the source lies inside the popup's content, as reported by
                    // RadButton.HasChildOf.
                    bool hasChildItemActivated = RadButton.HasChildOf(this.DropDownPopup.Child, originalSource as DependencyObject, true);

                    // Example: with CloseOnChildActivity false, its default, any qualifying
                    // activation from a descendant closes the popup. With it true, only sources
                    // inside the popup content close it.
                    if (!this.CloseOnChildActivity || hasChildItemActivated)
                    {
                        if (this.IsOpen)
                        {
                            this.IsOpen = false;
                        }
                    }
                    // When true, activations from popup content are also marked handled, so
                    // ordinary handlers on ancestors do not receive them.
                    if (this.BrakeCloseOnChildActivity)
                    {
                        if (hasChildItemActivated)
                        {
                            eventArgs.Handled = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Internal switch, false by default. When true, only activations from inside the popup
        /// content close the popup.
        /// </summary>
        internal bool CloseOnChildActivity
        {
            get;
            set;
        }

        /// <summary>
        /// Internal switch, false by default. When true, activations from popup content are stopped
        /// after they close the popup.
        /// </summary>
        internal bool BrakeCloseOnChildActivity
        {
            get;
            set;
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            StyleManager.SetDefaultStyleKey(this, typeof(RadRibbonSplitButton));
        }

        #region Image changed handlers

        private static void OnIsAutoSizeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            RadRibbonSplitButton source = sender as RadRibbonSplitButton;
            RibbonButtonUtils.ApplyImage(source.imageElement, source, source.IsAutoSize);
        }

        /// <summary>
        /// Unlike the plain ribbon button, a Text or IsTextInMiddleButton change refreshes visual
        /// states here instead of calling RibbonButtonUtils.ChangeTextState.
        /// </summary>
        private static void OnTextChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            RadRibbonSplitButton source = sender as RadRibbonSplitButton;
            if (source != null)
            {
                source.ApplyText();
                source.UpdateVisualState();
            }
        }

        private static void OnSmallImageChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            RadRibbonSplitButton source = (RadRibbonSplitButton)sender;
            RibbonButtonUtils.ApplyImage(source.imageElement, source, source.IsAutoSize);
        }

        private static void OnLargeImageChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            RadRibbonSplitButton source = (RadRibbonSplitButton)sender;
            RibbonButtonUtils.ApplyImage(source.imageElement, source, source.IsAutoSize);
        }

        private static void OnButtonSizeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            RadRibbonSplitButton source = (RadRibbonSplitButton)sender;
            source.CurrentSize = RibbonButtonUtils.GetButtonSize(source, source.groupVariant);
        }

        /// <summary>
        /// ApplyText runs before ChangeTextState and UpdateVisualState, so both see the rows for
        /// the new size.
        /// </summary>
        private static void OnButtonCurrentSizeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            RadRibbonSplitButton source = sender as RadRibbonSplitButton;
            if (source!= null)
            {
                RibbonButtonUtils.ApplyImage(source.imageElement, source, source.IsAutoSize);
                source.ApplyText();
                RibbonButtonUtils.ChangeTextState(source, source.firstRowContainer);
                source.UpdateVisualState();
            }
        }

        private static void OnSplitTextChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            RadRibbonSplitButton source = sender as RadRibbonSplitButton;
            if (source != null)
            {
                source.ApplyText();
                source.UpdateVisualState();
            }
        }

        #endregion

        #region Private members

        /// <summary>
        /// Medium size with IsTextInMiddleButton false skips splitting. TextRow1 becomes empty and
        /// TextRow2 gets the RemoveSpaces result. In every other case the original Text, not the
        /// space-removed copy, is passed to SplitText together with CurrentSize and SplitText.
        /// </summary>
        private void ApplyText()
        {
            string text = RibbonButtonUtils.RemoveSpaces(this.Text);
            if (this.CurrentSize == ButtonSize.Medium && !this.IsTextInMiddleButton)
            {
                this.TextRow1 = string.Empty;
                this.TextRow2 = text;
                return;
            }

            string row1 = string.Empty;
            string row2 = string.Empty;
            RibbonButtonUtils.SplitText(this.Text, this.CurrentSize, this.SplitText, out row1, out row2);
            this.TextRow1 = row1;
            this.TextRow2 = row2;
        }

        /// <summary>
        /// Small hides both rows. Medium shows row 1 only when it is non-empty and
        /// IsTextInMiddleButton is true, and shows row 2 only when it is non-empty and
        /// IsTextInMiddleButton is false. Any other size shows both rows. Example: Medium,
        /// IsTextInMiddleButton true, TextRow1 "Paste" and TextRow2 empty gives Text1Show and
        /// Text2Hide.
        /// </summary>
        private void ChangeTextState()
        {
            bool row1StateisEmpty = false;
            bool row2StateisEmpty = false;
            if (this.CurrentSize == ButtonSize.Small)
            {
                row1StateisEmpty = true;
                row2StateisEmpty = true;
            }
            else if (this.CurrentSize == ButtonSize.Medium)
            {
                row1StateisEmpty = this.TextRow1.Length == 0 || this.IsTextInMiddleButton == false;
                row2StateisEmpty = this.TextRow2.Length == 0 || this.IsTextInMiddleButton == true;
            }

            string row1StateName = row1StateisEmpty ? "Text1Hide" : "Text1Show";
            string row2StateName = row2StateisEmpty ? "Text2Hide" : "Text2Show";

            // Transitions are off, so both text states switch at once.
            VisualStateManager.GoToState(this, row1StateName, false);
            VisualStateManager.GoToState(this, row2StateName, false);
        }

        #endregion
    }
}
