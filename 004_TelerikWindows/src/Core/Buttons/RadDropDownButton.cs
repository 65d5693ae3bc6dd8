/*
 * Buttons whose drop-down content appears in a Popup taken from their template, plus a busy
 * indicator. RadDropDownButton and RadSplitButton each own a DropDownPopupHelper that holds the
 * popup and its placement. The helper turns IsOpen changes into popup state with opening, opened
 * and closed events, and writes IsOpen back to false when the popup closes on its own. The
 * drop-down button toggles IsOpen on click and closes when an Activate bubbles up from inside its
 * popup, unless KeepOpen is set. The split button runs its command from a separate action part and
 * switches visual state by drop-down position. RadBusyIndicator switches between Busy and Idle
 * visual states as IsBusy changes.
 */
using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Telerik.Windows.Controls.Buttons;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Where the drop-down arrow of a <see cref="RadSplitButton"/> stands.
    /// </summary>
    public enum DropDownButtonPosition
    {
        Right,
        Left,
        Top,
        Bottom
    }

    /// <summary>
    /// Opens and closes the drop-down popup (template part <c>PART_DropDownPopup</c>) of the
    /// drop-down buttons, raises their opening/opened/closed events and closes the popup when an
    /// item inside is activated, unless KeepOpen is set.
    /// </summary>
    internal sealed class DropDownPopupHelper
    {
        /// <summary>
        /// Both owners look up their Popup by this name; a missing or non-Popup part leaves the
        /// helper with no popup, and all popup steps are then skipped.
        /// </summary>
        internal const string PopupPartName = "PART_DropDownPopup";

        /// <summary>
        /// The control whose IsOpen the helper mirrors and on which it raises the events.
        /// </summary>
        private readonly Control owner;
        /// <summary>
        /// The owner passes its own registered events, so each control's handlers receive events of
        /// its own type.
        /// </summary>
        private readonly RoutedEvent openingEvent;
        private readonly RoutedEvent openedEvent;
        private readonly RoutedEvent closedEvent;
        /// <summary>
        /// Null means the owner itself is the placement target.
        /// </summary>
        private UIElement placementTarget;
        /// <summary>
        /// Null until a placement is set; until then the popup keeps the Placement its template
        /// gave it.
        /// </summary>
        private PlacementMode? placement;

        public DropDownPopupHelper(Control owner, RoutedEvent openingEvent, RoutedEvent openedEvent, RoutedEvent closedEvent)
        {
            this.owner = owner;
            this.openingEvent = openingEvent;
            this.openedEvent = openedEvent;
            this.closedEvent = closedEvent;
        }

        /// <summary>
        /// Null until Attach receives a popup from the owner's template.
        /// </summary>
        public Popup Popup { get; private set; }

        /// <summary>
        /// Gets whether the popup just closed itself because the owner was pressed: the click that
        /// follows must not open it again.
        /// </summary>
        public bool ClosedByPressOnOwner { get; private set; }

        /// <summary>
        /// Reads and clears <see cref="ClosedByPressOnOwner"/>.
        /// </summary>
        public bool TakeClosedByPressOnOwner()
        {
            bool value = this.ClosedByPressOnOwner;
            // Clearing on read limits the flag to the next click; a later click toggles normally.
            this.ClosedByPressOnOwner = false;
            return value;
        }

        public void Attach(Popup popup)
        {
            // The old popup is unhooked so that, after a template change, it no longer writes
            // IsOpen through this helper.
            if (this.Popup != null)
            {
                this.Popup.Closed -= this.OnPopupClosed;
            }

            this.Popup = popup;
            if (popup != null)
            {
                popup.Closed += this.OnPopupClosed;
                this.ApplyPlacement();
                // Matches the new popup to the owner's current IsOpen, so a drop-down already open
                // when the template is applied shows at once; no events are raised for this.
                popup.IsOpen = (bool)this.owner.GetValue(IsOpenOf(this.owner));
            }
        }

        public void SetPlacement(PlacementMode mode)
        {
            this.placement = mode;
            // Applied at once if a popup exists; otherwise it is stored and applied when Attach
            // receives one.
            this.ApplyPlacement();
        }

        public void SetPlacementTarget(UIElement target)
        {
            this.placementTarget = target;
            this.ApplyPlacement();
        }

        /// <summary>
        /// Runs when IsOpen changes: raises the events and opens or closes the popup.
        /// </summary>
        public void OnIsOpenChanged(bool isOpen)
        {
            if (isOpen)
            {
                // Opening is raised before the popup shows, and placement is applied again so a
                // target or mode set meanwhile takes effect; Opened follows once the popup is
                // open.
                this.owner.RaiseEvent(new RadRoutedEventArgs(this.openingEvent, this.owner));
                this.ApplyPlacement();
                if (this.Popup != null)
                {
                    this.Popup.IsOpen = true;
                }

                this.owner.RaiseEvent(new RadRoutedEventArgs(this.openedEvent, this.owner));
            }
            else
            {
                if (this.Popup != null)
                {
                    // When the popup's Closed event then arrives, OnPopupClosed sets IsOpen to
                    // false, which it already is, so no further change runs; Closed is raised here
                    // whichever side closed it.
                    this.Popup.IsOpen = false;
                }

                this.owner.RaiseEvent(new RadRoutedEventArgs(this.closedEvent, this.owner));
            }
        }

        private void ApplyPlacement()
        {
            if (this.Popup == null)
            {
                return;
            }

            // Falls back to the owner on every call, so SetPlacementTarget(null) restores the
            // default target.
            this.Popup.PlacementTarget = this.placementTarget ?? this.owner;
            if (this.placement.HasValue)
            {
                this.Popup.Placement = this.placement.Value;
            }
        }

        private void OnPopupClosed(object sender, EventArgs e)
        {
            // The popup closes itself on an outside click (StaysOpen false): IsOpen follows.
            this.ClosedByPressOnOwner = Mouse.LeftButton == MouseButtonState.Pressed && this.owner.IsMouseOver;
            // SetCurrentValue keeps any binding on IsOpen in place; since IsOpen binds two-way by
            // default, a bound source also sees false.
            this.owner.SetCurrentValue(IsOpenOf(this.owner), false);
        }

        private static DependencyProperty IsOpenOf(Control control)
        {
            // Each owner type registers its own IsOpen property; any owner that is not a split
            // button is read as a drop-down button.
            return control is RadSplitButton ? RadSplitButton.IsOpenProperty : RadDropDownButton.IsOpenProperty;
        }
    }

    /// <summary>
    /// A button that opens <see cref="DropDownContent"/> in a popup when clicked.
    /// </summary>
    [TemplatePart(Name = DropDownPopupHelper.PopupPartName, Type = typeof(Popup))]
    public class RadDropDownButton : RadButton
    {
        /// <summary>
        /// Bubbling events raised by the helper: Opening before the popup shows, Opened after it is
        /// open, and Closed after it hides.
        /// </summary>
        public static readonly RoutedEvent DropDownOpeningEvent = EventManager.RegisterRoutedEvent("DropDownOpening", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(RadDropDownButton));
        public static readonly RoutedEvent DropDownOpenedEvent = EventManager.RegisterRoutedEvent("DropDownOpened", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(RadDropDownButton));
        public static readonly RoutedEvent DropDownClosedEvent = EventManager.RegisterRoutedEvent("DropDownClosed", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(RadDropDownButton));

        public static readonly DependencyProperty DropDownContentProperty =
            DependencyProperty.Register("DropDownContent", typeof(object), typeof(RadDropDownButton), new PropertyMetadata(null));

        /// <summary>
        /// Binds two-way by default so a bound value follows the popup both ways; every change goes
        /// through OnIsOpenChanged to the helper.
        /// </summary>
        public static readonly DependencyProperty IsOpenProperty =
            DependencyProperty.Register("IsOpen", typeof(bool), typeof(RadDropDownButton), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsOpenChanged));

        public static readonly DependencyProperty KeepOpenProperty =
            DependencyProperty.Register("KeepOpen", typeof(bool), typeof(RadDropDownButton), new PropertyMetadata(false));

        /// <summary>
        /// NaN by default, the WPF value for an automatic size; this class only stores the width
        /// and height.
        /// </summary>
        public static readonly DependencyProperty DropDownWidthProperty =
            DependencyProperty.Register("DropDownWidth", typeof(double), typeof(RadDropDownButton), new PropertyMetadata(double.NaN));

        public static readonly DependencyProperty DropDownHeightProperty =
            DependencyProperty.Register("DropDownHeight", typeof(double), typeof(RadDropDownButton), new PropertyMetadata(double.NaN));

        /// <summary>
        /// Created in the constructor, so it exists before OnApplyTemplate or any IsOpen change
        /// reaches it.
        /// </summary>
        private readonly DropDownPopupHelper popupHelper;

        static RadDropDownButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadDropDownButton), new FrameworkPropertyMetadata(typeof(RadDropDownButton)));
        }

        public RadDropDownButton()
        {
            this.popupHelper = new DropDownPopupHelper(this, DropDownOpeningEvent, DropDownOpenedEvent, DropDownClosedEvent);
            // handledEventsToo is true, so an Activate from inside the popup is seen even if a
            // nested control marked it handled; this button's own Activate, raised from
            // RadButton.OnClick, also arrives here and is filtered out in OnChildActivated.
            this.AddHandler(RadButton.ActivateEvent, new RadRoutedEventHandler(this.OnChildActivated), true);
        }

        public event RoutedEventHandler DropDownOpening
        {
            add { this.AddHandler(DropDownOpeningEvent, value); }
            remove { this.RemoveHandler(DropDownOpeningEvent, value); }
        }

        public event RoutedEventHandler DropDownOpened
        {
            add { this.AddHandler(DropDownOpenedEvent, value); }
            remove { this.RemoveHandler(DropDownOpenedEvent, value); }
        }

        public event RoutedEventHandler DropDownClosed
        {
            add { this.AddHandler(DropDownClosedEvent, value); }
            remove { this.RemoveHandler(DropDownClosedEvent, value); }
        }

        public object DropDownContent
        {
            get { return this.GetValue(DropDownContentProperty); }
            set { this.SetValue(DropDownContentProperty, value); }
        }

        public bool IsOpen
        {
            get { return (bool)this.GetValue(IsOpenProperty); }
            set { this.SetValue(IsOpenProperty, value); }
        }

        public bool KeepOpen
        {
            get { return (bool)this.GetValue(KeepOpenProperty); }
            set { this.SetValue(KeepOpenProperty, value); }
        }

        public double DropDownWidth
        {
            get { return (double)this.GetValue(DropDownWidthProperty); }
            set { this.SetValue(DropDownWidthProperty, value); }
        }

        public double DropDownHeight
        {
            get { return (double)this.GetValue(DropDownHeightProperty); }
            set { this.SetValue(DropDownHeightProperty, value); }
        }

        /// <summary>
        /// Gets the popup that shows the drop-down content.
        /// </summary>
        public Popup DropDownPopup
        {
            get { return this.popupHelper.Popup; }
        }

        /// <summary>
        /// The mode is stored in the helper and applied to the popup now or when it is attached.
        /// </summary>
        public void SetPopupPlacement(PlacementMode mode)
        {
            this.popupHelper.SetPlacement(mode);
        }

        public void SetPopupPlacementTarget(UIElement target)
        {
            this.popupHelper.SetPlacementTarget(target);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // A template without the popup part yields null here, and the helper then skips all
            // popup work.
            this.popupHelper.Attach(this.GetTemplateChild(DropDownPopupHelper.PopupPartName) as Popup);
        }

        protected override void OnClick()
        {
            base.OnClick();
            // A click whose press has just closed the popup is swallowed, so the popup does not
            // reopen at once; any other click flips IsOpen, for example from closed to open.
            if (!this.popupHelper.TakeClosedByPressOnOwner())
            {
                // SetCurrentValue rather than the setter keeps any binding on IsOpen alive.
                this.SetCurrentValue(IsOpenProperty, !this.IsOpen);
            }
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new RadDropDownButtonAutomationPeer(this);
        }

        private static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((RadDropDownButton)d).popupHelper.OnIsOpenChanged((bool)e.NewValue);
        }

        private void OnChildActivated(object sender, RadRoutedEventArgs e)
        {
            // An item inside the drop-down was clicked: close, unless asked to stay open.
            if (e.OriginalSource != this && this.IsOpen && !this.KeepOpen && this.DropDownPopup != null
                && RadButton.HasChildOf(this.DropDownPopup.Child, e.OriginalSource as DependencyObject, true))
            {
                // The source check drops this button's own Activate, and HasChildOf, walking up
                // the logical tree too, admits only sources under the popup's child. Only an
                // activation inside the drop-down content closes it, and nothing happens while
                // closed or when KeepOpen is set.
                this.SetCurrentValue(IsOpenProperty, false);
            }
        }
    }

    /// <summary>
    /// An action button (template part <c>PART_ActionButton</c>) beside a drop-down part that
    /// opens <see cref="DropDownContent"/> in a popup.
    /// </summary>
    [TemplatePart(Name = ActionButtonPartName, Type = typeof(ButtonBase))]
    [TemplatePart(Name = DropDownPopupHelper.PopupPartName, Type = typeof(Popup))]
    public class RadSplitButton : ContentControl
    {
        /// <summary>
        /// Activate and Click are raised by OnClickInternal, which a click on the action part
        /// reaches through OnActionButtonClick.
        /// </summary>
        public static readonly RoutedEvent ActivateEvent = EventManager.RegisterRoutedEvent("Activate", RoutingStrategy.Bubble, typeof(RadRoutedEventHandler), typeof(RadSplitButton));
        public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent("Click", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(RadSplitButton));
        public static readonly RoutedEvent DropDownOpeningEvent = EventManager.RegisterRoutedEvent("DropDownOpening", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(RadSplitButton));
        public static readonly RoutedEvent DropDownOpenedEvent = EventManager.RegisterRoutedEvent("DropDownOpened", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(RadSplitButton));
        public static readonly RoutedEvent DropDownClosedEvent = EventManager.RegisterRoutedEvent("DropDownClosed", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(RadSplitButton));

        public static readonly DependencyProperty DropDownContentProperty =
            DependencyProperty.Register("DropDownContent", typeof(object), typeof(RadSplitButton), new PropertyMetadata(null));

        public static readonly DependencyProperty IsOpenProperty =
            DependencyProperty.Register("IsOpen", typeof(bool), typeof(RadSplitButton), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsOpenChanged));

        public static readonly DependencyProperty KeepOpenProperty =
            DependencyProperty.Register("KeepOpen", typeof(bool), typeof(RadSplitButton), new PropertyMetadata(false));

        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(RadSplitButton), new PropertyMetadata(null));

        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register("CommandParameter", typeof(object), typeof(RadSplitButton), new PropertyMetadata(null));

        /// <summary>
        /// Each change moves the control to the matching visual state through UpdateVisualState.
        /// </summary>
        public static readonly DependencyProperty DropDownButtonPositionProperty =
            DependencyProperty.Register("DropDownButtonPosition", typeof(DropDownButtonPosition), typeof(RadSplitButton), new PropertyMetadata(DropDownButtonPosition.Right, OnDropDownButtonPositionChanged));

        /// <summary>
        /// Bottom by default; each change goes straight to the helper's placement.
        /// </summary>
        public static readonly DependencyProperty DropDownPlacementProperty =
            DependencyProperty.Register("DropDownPlacement", typeof(PlacementMode), typeof(RadSplitButton), new PropertyMetadata(PlacementMode.Bottom, OnDropDownPlacementChanged));

        private const string ActionButtonPartName = "PART_ActionButton";

        private readonly DropDownPopupHelper popupHelper;

        static RadSplitButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadSplitButton), new FrameworkPropertyMetadata(typeof(RadSplitButton)));
        }

        public RadSplitButton()
        {
            // Only the helper is created here; IsOpen closes through the popup's own Closed event
            // or when code sets it.
            this.popupHelper = new DropDownPopupHelper(this, DropDownOpeningEvent, DropDownOpenedEvent, DropDownClosedEvent);
        }

        public event RadRoutedEventHandler Activate
        {
            add { this.AddHandler(ActivateEvent, value); }
            remove { this.RemoveHandler(ActivateEvent, value); }
        }

        public event RoutedEventHandler Click
        {
            add { this.AddHandler(ClickEvent, value); }
            remove { this.RemoveHandler(ClickEvent, value); }
        }

        public event RoutedEventHandler DropDownOpening
        {
            add { this.AddHandler(DropDownOpeningEvent, value); }
            remove { this.RemoveHandler(DropDownOpeningEvent, value); }
        }

        public event RoutedEventHandler DropDownOpened
        {
            add { this.AddHandler(DropDownOpenedEvent, value); }
            remove { this.RemoveHandler(DropDownOpenedEvent, value); }
        }

        public event RoutedEventHandler DropDownClosed
        {
            add { this.AddHandler(DropDownClosedEvent, value); }
            remove { this.RemoveHandler(DropDownClosedEvent, value); }
        }

        public object DropDownContent
        {
            get { return this.GetValue(DropDownContentProperty); }
            set { this.SetValue(DropDownContentProperty, value); }
        }

        public bool IsOpen
        {
            get { return (bool)this.GetValue(IsOpenProperty); }
            set { this.SetValue(IsOpenProperty, value); }
        }

        public bool KeepOpen
        {
            get { return (bool)this.GetValue(KeepOpenProperty); }
            set { this.SetValue(KeepOpenProperty, value); }
        }

        public ICommand Command
        {
            get { return (ICommand)this.GetValue(CommandProperty); }
            set { this.SetValue(CommandProperty, value); }
        }

        public object CommandParameter
        {
            get { return this.GetValue(CommandParameterProperty); }
            set { this.SetValue(CommandParameterProperty, value); }
        }

        public DropDownButtonPosition DropDownButtonPosition
        {
            get { return (DropDownButtonPosition)this.GetValue(DropDownButtonPositionProperty); }
            set { this.SetValue(DropDownButtonPositionProperty, value); }
        }

        public PlacementMode DropDownPlacement
        {
            get { return (PlacementMode)this.GetValue(DropDownPlacementProperty); }
            set { this.SetValue(DropDownPlacementProperty, value); }
        }

        /// <summary>
        /// Gets the action part (the button that runs the command).
        /// </summary>
        public ButtonBase ActionButton { get; private set; }

        public Popup DropDownPopup
        {
            get { return this.popupHelper.Popup; }
        }

        public void SetPopupPlacement(PlacementMode mode)
        {
            // Goes through the DropDownPlacement property, so its change callback hands the mode
            // to the helper and the property stays in step with the popup.
            this.DropDownPlacement = mode;
        }

        public void SetPopupPlacementTarget(UIElement target)
        {
            // The target is kept in the helper and reapplied whenever the popup is attached or
            // opened.
            this.popupHelper.SetPlacementTarget(target);
        }

        public override void OnApplyTemplate()
        {
            // The previous action part is unhooked first, so after a template change it no longer
            // runs the command.
            if (this.ActionButton != null)
            {
                this.ActionButton.Click -= this.OnActionButtonClick;
            }

            base.OnApplyTemplate();
            this.ActionButton = this.GetTemplateChild(ActionButtonPartName) as ButtonBase;
            if (this.ActionButton != null)
            {
                this.ActionButton.Click += this.OnActionButtonClick;
            }

            this.popupHelper.Attach(this.GetTemplateChild(DropDownPopupHelper.PopupPartName) as Popup);
            // Pushed here because the change callback does not run while DropDownPlacement keeps
            // its default Bottom, and Attach applies only a placement the helper already holds.
            this.popupHelper.SetPlacement(this.DropDownPlacement);
            // Applies the position state now that the template's visual states exist.
            this.UpdateVisualState();
        }

        /// <summary>
        /// Moves the control to the visual state of its drop-down position.
        /// </summary>
        public void UpdateVisualState()
        {
            this.ApplyDropDownButtonPositionState();
        }

        /// <summary>
        /// Goes to the "DropDownButtonAt{Position}" visual state.
        /// </summary>
        internal virtual void ApplyDropDownButtonPositionState()
        {
            // The state name comes from the enum value's name; for example, Left gives
            // "DropDownButtonAtLeft". A state the template lacks changes nothing.
            VisualStateManager.GoToState(this, "DropDownButtonAt" + this.DropDownButtonPosition, false);
        }

        /// <summary>
        /// Does what a click on the action part does: runs the command and raises Click and Activate.
        /// </summary>
        internal void OnClickInternal()
        {
            // Click is raised first, then the command runs if CanExecute allows it with
            // CommandParameter, then Activate is raised, so Activate handlers run after the
            // command.
            this.RaiseEvent(new RoutedEventArgs(ClickEvent, this));
            ICommand command = this.Command;
            if (command != null && command.CanExecute(this.CommandParameter))
            {
                command.Execute(this.CommandParameter);
            }

            this.RaiseEvent(new RadRoutedEventArgs(ActivateEvent, this));
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new RadSplitButtonAutomationPeer(this);
        }

        private static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((RadSplitButton)d).popupHelper.OnIsOpenChanged((bool)e.NewValue);
        }

        private static void OnDropDownButtonPositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((RadSplitButton)d).UpdateVisualState();
        }

        private static void OnDropDownPlacementChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((RadSplitButton)d).popupHelper.SetPlacement((PlacementMode)e.NewValue);
        }

        private void OnActionButtonClick(object sender, RoutedEventArgs e)
        {
            // Marking the action part's Click handled stops it bubbling further, so outer
            // listeners see only the split button's own Click.
            e.Handled = true;
            this.OnClickInternal();
        }
    }

    /// <summary>
    /// Shows <see cref="BusyContent"/> over its content while <see cref="IsBusy"/> is set.
    /// </summary>
    public class RadBusyIndicator : ContentControl
    {
        public static readonly DependencyProperty IsBusyProperty =
            DependencyProperty.Register("IsBusy", typeof(bool), typeof(RadBusyIndicator), new PropertyMetadata(false, OnIsBusyChanged));

        /// <summary>
        /// Defaults to the text "Loading...", shown until other busy content is set.
        /// </summary>
        public static readonly DependencyProperty BusyContentProperty =
            DependencyProperty.Register("BusyContent", typeof(object), typeof(RadBusyIndicator), new PropertyMetadata("Loading..."));

        public static readonly DependencyProperty ProgressValueProperty =
            DependencyProperty.Register("ProgressValue", typeof(double), typeof(RadBusyIndicator), new PropertyMetadata(0d));

        static RadBusyIndicator()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadBusyIndicator), new FrameworkPropertyMetadata(typeof(RadBusyIndicator)));
        }

        public bool IsBusy
        {
            get { return (bool)this.GetValue(IsBusyProperty); }
            set { this.SetValue(IsBusyProperty, value); }
        }

        public object BusyContent
        {
            get { return this.GetValue(BusyContentProperty); }
            set { this.SetValue(BusyContentProperty, value); }
        }

        public double ProgressValue
        {
            get { return (double)this.GetValue(ProgressValueProperty); }
            set { this.SetValue(ProgressValueProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Applies the state for the current IsBusy now that the template exists; a change
            // before this found no states to go to.
            this.ChangeVisualState();
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new Telerik.Windows.Automation.Peers.RadBusyIndicatorAutomationPeer(this);
        }

        private static void OnIsBusyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((RadBusyIndicator)d).ChangeVisualState();
        }

        private void ChangeVisualState()
        {
            // Busy and Idle are the only two states this control uses; the template needs both for
            // IsBusy to show.
            VisualStateManager.GoToState(this, this.IsBusy ? "Busy" : "Idle", false);
        }
    }
}
