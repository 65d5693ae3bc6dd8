/*
 * Shows Office-style key tips for a RadRibbonView and drives the ribbon from the keyboard. Each
 * ribbon gets one service, made through CreateKeyTipService. The service listens for KeyUp on the
 * ribbon's top visual, which is the window when there is one. The access key opens a session with
 * a root layer of tips for tabs, Quick Access Toolbar items, the application menu and the
 * backstage, each shown in its own Popup. Typed keys are matched against the tips, and a matched
 * tip either runs its element or pushes a new layer of tips for its children. Escape goes back one
 * layer, and clicks, window moves, resizes and deactivation end the session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Telerik.Windows.Controls.Animation;
using Telerik.Windows.Controls.RibbonView.KeyTips;
using Telerik.Windows.Controls.RibbonView.Primitives;

namespace Telerik.Windows.Controls.RibbonView
{
    /// <summary>
    /// Instances are not stored by their creator: each stays reachable through the handlers it
    /// subscribes on the ribbon and the root visual, and it reaches the ribbon only through a weak
    /// reference.
    /// </summary>
    public class KeyTipService : DependencyObject
    {
        /// <summary>
        /// Ribbons that already have a service, compared by reference, so CreateKeyTipService makes
        /// only one service per listed ribbon; DetachHandlers removes the entry again.
        /// </summary>
        private static WeakReferenceList<RadRibbonView> ribbonReferences = new WeakReferenceList<RadRibbonView>();

        /// <summary>
        /// Weak, so the service does not keep an unloaded ribbon alive; HandleKey detaches
        /// everything once the target is gone.
        /// </summary>
        private readonly WeakReference ribbonRef;
        /// <summary>
        /// Elements that got the KeyUp and MouseLeftButtonUp handlers: the root visual and any
        /// popup content opened during a session. DetachHandlers walks this list, then sets it to
        /// null.
        /// </summary>
        private List<UIElement> openedRootVisuals;
        /// <summary>
        /// Tips of the current layer; null means no session is active, which HandleKey uses to tell
        /// whether typed keys should be matched.
        /// </summary>
        private List<KeyTipControl> tips;
        /// <summary>
        /// Earlier layers, pushed by StartNewLayer and popped by Escape through BackToLayer.
        /// </summary>
        private Stack<List<KeyTipControl>> tipsStack = new Stack<List<KeyTipControl>>();
        /// <summary>
        /// Control that had keyboard focus when the session started; ClearSession gives focus back
        /// to it.
        /// </summary>
        private Control focusedElement;
        /// <summary>
        /// Lines handed to tips of a tab's layer; computed once per service by CalculateLineInfo
        /// and never reset.
        /// </summary>
        private KeyTipsLineInfo lineInfo;
        private UIElement rootElement;
        /// <summary>
        /// Set by StartNewLayer; only tips created while it is true receive lineInfo.
        /// </summary>
        private bool isRowsLayer;
        private bool isHandlersAttached;
        /// <summary>
        /// Prefix typed so far in the current layer; ClosePopUps resets it, so every re-layout
        /// starts matching from scratch.
        /// </summary>
        private string pressedKeys = string.Empty;
        /// <summary>
        /// Popups currently showing tips; HideVisualTips removes single entries and ClosePopUps
        /// empties the list.
        /// </summary>
        private List<Popup> openPopups;

        public static readonly DependencyProperty IsKeyTipsEnabledProperty = 
            DependencyProperty.RegisterAttached("IsKeyTipsEnabled", typeof(bool), typeof(KeyTipService), new PropertyMetadata(false));
        /// <summary>
        /// Key sequence of a tip, read by ShowTips for tabs, toolbar items, menu and backstage, and
        /// by CheckTip for everything else.
        /// </summary>
        public static readonly DependencyProperty AccessTextProperty =
            DependencyProperty.RegisterAttached("AccessText", typeof(string), typeof(KeyTipService), new PropertyMetadata(string.Empty));
        /// <summary>
        /// Fallback text when AccessText is empty; an expanded RadRibbonGroup gets a tip only from
        /// this property.
        /// </summary>
        public static readonly DependencyProperty AltAccessTextProperty =
            DependencyProperty.RegisterAttached("AltAccessText", typeof(string), typeof(KeyTipService), new PropertyMetadata(string.Empty));
        /// <summary>
        /// Attached KeyTipActivation whose activated event Execute raises before running the
        /// element through automation.
        /// </summary>
        public static readonly DependencyProperty ActivationProperty =
            DependencyProperty.RegisterAttached("Activation", typeof(KeyTipActivation), typeof(KeyTipService), new PropertyMetadata(null));
        /// <summary>
        /// Gesture read from the ribbon in HandleKey that opens or closes a session; default is a
        /// left Alt key gesture.
        /// </summary>
        public static readonly DependencyProperty AccessKeyProperty =
DependencyProperty.RegisterAttached("AccessKey", typeof(KeyGesture), typeof(KeyTipService), new PropertyMetadata(new KeyGesture(Key.LeftAlt)));

        /// <summary>
        /// Tries to attach right away; if the ribbon is not yet in a tree, the Loaded handler
        /// retries after layout.
        /// </summary>
        internal KeyTipService(RadRibbonView ribbon)
        {
            this.ribbonRef = new WeakReference(ribbon);
            this.openedRootVisuals = new List<UIElement>();

            this.openPopups = new List<Popup>();

            this.AttachHandlers();

            this.Ribbon.Loaded += this.Ribbon_Loaded;
            this.Ribbon.Unloaded += this.Ribbon_Unloaded;
        }

        /// <summary>
        /// Null once the ribbon has been collected, so callers check it before use.
        /// </summary>
        private RadRibbonView Ribbon
        {
            get
            {
                return this.ribbonRef.Target as RadRibbonView;
            }
        }

        public static bool GetIsKeyTipsEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(KeyTipService.IsKeyTipsEnabledProperty);
        }

        public static void SetIsKeyTipsEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(KeyTipService.IsKeyTipsEnabledProperty, value);
        }

        public static string GetAccessText(DependencyObject obj)
        {
            return (string)obj.GetValue(KeyTipService.AccessTextProperty);
        }

        public static void SetAccessText(DependencyObject obj, string value)
        {
            obj.SetValue(KeyTipService.AccessTextProperty, value);
        }

        public static string GetAltAccessText(DependencyObject obj)
        {
            return (string)obj.GetValue(KeyTipService.AltAccessTextProperty);
        }

        public static void SetAltAccessText(DependencyObject obj, string value)
        {
            obj.SetValue(KeyTipService.AltAccessTextProperty, value);
        }

        public static KeyGesture GetAccessKey(DependencyObject obj)
        {
            return (KeyGesture)obj.GetValue(KeyTipService.AccessKeyProperty);
        }

        public static void SetAccessKey(DependencyObject obj, KeyGesture value)
        {
            obj.SetValue(KeyTipService.AccessKeyProperty, value);
        }


        public static KeyTipActivation GetActivation(DependencyObject obj)
        {
            return (KeyTipActivation)obj.GetValue(KeyTipService.ActivationProperty);
        }

        public static void SetActivation(DependencyObject obj, KeyTipActivation value)
        {
            obj.SetValue(KeyTipService.ActivationProperty, value);
        }

        /// <summary>
        /// Registers the ribbon first in the static list, then relies on the new instance's own
        /// event subscriptions to keep it alive.
        /// </summary>
        internal static void CreateKeyTipService(RadRibbonView ribbon)
        {
            var element = ribbonReferences.FirstOrDefault(x => x == ribbon);
            if (element == null)
            {
                new KeyTipService(ribbon);
                ribbonReferences.Add(ribbon);
            }
        }

        /// <summary>
        /// Turns a key into the text compared with tip access texts: the lowercased enum name,
        /// except that top-row and numpad digits both become the bare digit. Key.D3 gives "3",
        /// Key.NumPad7 gives "7", Key.A gives "a".
        /// </summary>
        private static string GetString(Key key)
        {
            var keyString = key.ToString().ToLower();
            int intKey = (int)key;
            if (intKey >= (int)Key.NumPad0 && intKey <= (int)Key.NumPad9)
            {
                var digit = intKey - (int)Key.NumPad0;
                keyString = digit.ToString();
            }

            if (intKey >= (int)Key.D0 && intKey <= (int)Key.D9)
            {
                keyString = (intKey - (int)Key.D0).ToString();
            }

            return keyString;
        }

        /// <summary>
        /// Runs an element through its UI Automation peer, creating one if none exists yet.
        /// Patterns are tried in a fixed order: expand, select, toggle, invoke. It returns true
        /// only for toggle or invoke, and Execute then ends the session; expanding or selecting
        /// returns false so the session stays open for the next layer.
        /// </summary>
        private static bool ExecuteAutomation(UIElement element)
        {
            var peer = UIElementAutomationPeer.FromElement(element) as FrameworkElementAutomationPeer;

            if (peer == null)
            {
                peer = UIElementAutomationPeer.CreatePeerForElement(element) as FrameworkElementAutomationPeer;
            }

            if (peer != null)
            {
                element.Focus();

                //Expand/Collapse, eg - applicationbutton
                var expandProvider = peer.GetPattern(PatternInterface.ExpandCollapse) as IExpandCollapseProvider;
                // Checked first, so an element that both expands and invokes (an application
                // button, for one) opens instead of invoking.
                if (expandProvider != null)
                {
                    expandProvider.Expand();

                    return false;
                }

                var selectionProvicer = peer.GetPattern(PatternInterface.SelectionItem) as ISelectionItemProvider;
                if (selectionProvicer != null)
                {
                    selectionProvicer.Select();
                    return false;
                }

                var toggleProvider = peer.GetPattern(PatternInterface.Toggle) as IToggleProvider;
                if (toggleProvider != null)
                {
                    toggleProvider.Toggle();
                    return true;
                }

                var invokeProvider = peer.GetPattern(PatternInterface.Invoke) as IInvokeProvider;
                if (invokeProvider != null)
                {
                    invokeProvider.Invoke();
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Null when the focused element is not a Control.
        /// </summary>
        private static Control GetFocusedElement()
        {
            var focusedElement = Keyboard.FocusedElement as Control;

            return focusedElement;
        }

        /// <summary>
        /// Deferred to Loaded priority so the ribbon is in its final tree before the root is looked
        /// up.
        /// </summary>
        private void Ribbon_Loaded(object sender, RoutedEventArgs e)
        {
            this.Dispatch(this.AttachHandlers);
        }

        /// <summary>
        /// Hooks the window's move, state and deactivate events and the ribbon's resize so any of
        /// them ends a session, then adds key and mouse handlers to the root.
        /// </summary>
        private void AttachHandlers()
        {
            if (this.isHandlersAttached)
            {
                //already attached - do not add handlers again;
                return;
            }

            // Read before the root check; when found, the window replaces the top visual as root
            // so its events and handlers are used.
            var parentWindow = this.Ribbon.ParentOfType<Window>();

            this.rootElement = this.GetRootVisual();

            if (this.Ribbon != null && this.rootElement != null && (this.rootElement != this.Ribbon || this.Ribbon.IsLoaded))
            {
                // The flag is set only after the ribbon and a root were found. An attempt made
                // before the ribbon is in a tree, where the root is the ribbon itself, leaves it
                // false so the dispatched retry can attach.
                this.isHandlersAttached = true;

                if (parentWindow != null)
                {
                    parentWindow.LocationChanged += this.ClearSessionHandler;
                    parentWindow.StateChanged += this.ClearSessionHandler;
                    parentWindow.Deactivated += this.ClearSessionHandler;

                    this.rootElement = parentWindow;
                }

                this.Ribbon.SizeChanged += this.ClearSessionHandler;

                // Handlers go on the root, not the ribbon, so the access key works wherever focus
                // is inside the window.
                this.AttachGestureHandlers(this.rootElement);
            }
        }

        private void Ribbon_Unloaded(object sender, RoutedEventArgs e)
        {
            this.DetachHandlers();
        }

        /// <summary>
        /// Undoes AttachHandlers and resets session state; called on Unload and when the ribbon has
        /// been collected.
        /// </summary>
        private void DetachHandlers()
        {
            this.ClearSession();

            // Loaded and Unloaded are removed too, so this instance does not attach again when the
            // ribbon reloads.
            if (this.Ribbon != null)
            {
                this.Ribbon.SizeChanged -= this.ClearSessionHandler;
                this.Ribbon.Loaded -= this.Ribbon_Loaded;
                this.Ribbon.Unloaded -= this.Ribbon_Unloaded;
            }

            // Window events were only subscribed when the root was replaced by the parent window.
            var parentWindow = this.rootElement as Window;
            if (parentWindow != null)
            {
                parentWindow.LocationChanged -= this.ClearSessionHandler;
                parentWindow.StateChanged -= this.ClearSessionHandler;
                parentWindow.Deactivated -= this.ClearSessionHandler;
            }
            if (this.openedRootVisuals != null)
            {
                foreach (var item in this.openedRootVisuals)
                {
                    item.RemoveHandler(UIElement.KeyUpEvent, new KeyEventHandler(this.RibbonKeyUp));
                    item.RemoveHandler(UIElement.MouseLeftButtonUpEvent, new MouseButtonEventHandler(this.ClearSessionHandler));
                }
            }

            // Removing the entry lets a later CreateKeyTipService call build a fresh service for
            // the same ribbon.
            var ribbonRef = ribbonReferences.FirstOrDefault(x => x == this.Ribbon);
            if (ribbonRef != null)
            {
                ribbonReferences.Remove(this.Ribbon);
            }
            // tipsStack becomes null here, which is why StartNewLayer, BackToLayer, ClearSession
            // and HandleEscape all check it.
            this.openedRootVisuals = null;
            this.rootElement = null;
            this.tips = null;
            this.tipsStack = null;
            this.focusedElement = null;

            this.isHandlersAttached = false;
        }

        /// <summary>
        /// Maps the ribbon's bounds into the root's coordinates and places four lines at fixed
        /// fractions of its height, each lifted by 5 units. With bounds at top 0 and height 100:
        /// LineA 32, LineB 50, LineC 71, LineD 95.
        /// </summary>
        private void CalculateLineInfo()
        {
            if (this.lineInfo == null)
            {
                if (this.Ribbon != null)
                {
                    var ribbonBounds = Rect.Empty;

                    try
                    {
                        ribbonBounds = this.Ribbon.TransformToVisual(this.rootElement).TransformBounds(
                            new Rect(0, 0, this.Ribbon.ActualWidth, this.Ribbon.ActualHeight));
                    }
                    catch
                    {
                        //the transformation may fail; just do not crash.
                    }

                    // If the transform failed, the bounds stay Rect.Empty and the lines are built
                    // from it.
                    this.lineInfo = new KeyTipsLineInfo()
                    {
                        LineA = ribbonBounds.Top + (0.37 * ribbonBounds.Height) - 5,
                        LineB = ribbonBounds.Top + (0.55 * ribbonBounds.Height) - 5,
                        LineC = ribbonBounds.Top + (0.76 * ribbonBounds.Height) - 5,
                        LineD = ribbonBounds.Bottom - 5
                    };
                }
            }
        }

        private void ClearSessionHandler(object sender, EventArgs e)
        {
            this.ClearSession();
        }

        /// <summary>
        /// Setting Handled from HandleKey stops other handlers from acting on keys the service
        /// consumed.
        /// </summary>
        private void RibbonKeyUp(object sender, KeyEventArgs e)
        {
            e.Handled = this.HandleKey(e);
        }

        /// <summary>
        /// Returns whether the key was used: Escape goes to HandleEscape, the access key toggles a
        /// session, and other keys are matched only while a layer is active.
        /// </summary>
        private bool HandleKey(KeyEventArgs args)
        {
            // The ribbon has been collected, so remove every handler rather than work on a dead
            // ribbon.
            if (this.Ribbon == null)
            {
                this.DetachHandlers();
                return false;
            }

            bool isProcessed = false;

            if (args.Key == Key.Escape)
            {
                isProcessed = this.HandleEscape();
            }
            else
            {
                var isInLayer = this.tips != null;

                // Matching the gesture from KeyUp means tips appear when the access key is
                // released.
                if (KeyTipService.GetAccessKey(this.Ribbon).Matches(null, args))
                {
                    //do not activate the key tips from a textbox inside the ribbon or the backstage
                    var textBox = args.OriginalSource as TextBox;
                    if (textBox != null)
                    {
                        if (textBox.ParentOfType<RadRibbonView>() != null || textBox.ParentOfType<RadRibbonBackstage>() != null)
                        {
                            return false;
                        }
                    }

                    // With the application menu open, the access key only closes it (and ends any
                    // running session) instead of starting a new one.
                    if (this.Ribbon.IsApplicationMenuOpen && this.Ribbon.ApplicationMenu != null)
                    {
                        this.Ribbon.IsApplicationMenuOpen = false;

                        if (isInLayer)
                        {
                            this.ClearSession();
                        }
                    }
                    else if (isInLayer)
                    {
                        this.ClearSession();
                    }
                    else
                    {
                        this.ShowTips();
                    }

                    isProcessed = true;
                }
                else if (isInLayer)
                {
                    // Keys that match nothing are returned unhandled so they reach the focused
                    // control.
                    isProcessed = this.CheckTips(args.Key);
                }
            }

            return isProcessed;
        }

        /// <summary>
        /// Called only by ShowTips: opens an empty root layer (nothing to push since tips is null),
        /// fixes the line positions, saves the focus and moves it to the ribbon.
        /// </summary>
        private void StartSession()
        {
            this.StartNewLayer(false);
            this.CalculateLineInfo();
            this.focusedElement = GetFocusedElement();
            if (this.Ribbon != null)
            {
                this.Ribbon.Focus();
            }
        }

        /// <summary>
        /// Ends a session: drops tip handlers and all layers, gives focus back and closes every
        /// popup.
        /// </summary>
        private void ClearSession()
        {
            if (this.tips != null)
            {
                foreach (var item in this.tips)
                {
                    item.RemoveHandler(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler(ClearSessionHandler));
                }
            }
            this.tips = null;

            if (this.tipsStack != null)
            {
                this.tipsStack.Clear();
            }

            if (this.focusedElement != null)
            {
                this.focusedElement.Focus();
                this.focusedElement = null;
            }

            // ClosePopUps also clears pressedKeys.
            this.ClosePopUps();
        }

        /// <summary>
        /// Returns true when Escape was used. In order: leaves a focused TextBox, steps back one
        /// layer, or ends a root-layer session.
        /// </summary>
        private bool HandleEscape()
        {
            var focusedElement = GetFocusedElement();
            // Typing in a TextBox (for one, inside the backstage) ends the session and sends focus
            // back to the selected tab.
            if (focusedElement is TextBox)
            {
                if (this.Ribbon != null)
                {
                    Keyboard.Focus(this.Ribbon.SelectedTab);
                    if (this.Ribbon.IsBackstageOpen)
                    {
                        this.Ribbon.IsBackstageOpen = false;
                    }
                }
                this.ClearSession();

                return true;
            }

            // Pop throws on an empty stack, so the count is checked before BackToLayer.
            if (this.tipsStack != null && this.tipsStack.Count > 0)
            {
                this.BackToLayer();

                // Back at the root layer, nothing is left to navigate inside the backstage or
                // application menu, so both are closed.
                if (this.tipsStack.Count == 0 && this.Ribbon != null)
                {
                    if (this.Ribbon.IsBackstageOpen)
                    {
                        this.Ribbon.IsBackstageOpen = false;
                    }

                    if (this.Ribbon.IsApplicationMenuOpen)
                    {
                        this.Ribbon.IsApplicationMenuOpen = false;
                    }
                }

                return true;
            }

            if (this.tips != null)
            {
                this.ClearSession();

                return true;
            }

            // No session and no TextBox: Escape is left for other handlers.
            return false;
        }

        /// <summary>
        /// Adds the key to the typed prefix and looks for a visible tip whose AccessTextLower
        /// equals it; a disabled exact match is still consumed but does nothing. Otherwise tips
        /// that begin with the prefix stay shown and the rest are hidden. With tips "fa", "fb" and
        /// "h", pressing F hides "h" and keeps "f"; pressing B then runs "fb".
        /// </summary>
        private bool CheckTips(Key key)
        {
            if (this.tips == null)
            {
                return false;
            }

            // Stays true for an exact match, so the key counts as handled even when the tip is
            // disabled.
            bool hasMatches = true;
            var pressedKey = KeyTipService.GetString(key);
            var newPressedKeys = this.pressedKeys + pressedKey;

            var result = this.tips.FirstOrDefault(t => t.AccessTextLower == newPressedKeys && t.Element.Visibility == Visibility.Visible);
            if (result != null)
            {
                if (result.IsEnabled)
                {
                    result.Activated();
                }
            }
            else
            {
                // Hidden tips stay in the list, and a later key keeps matching against the full
                // layer.
                var matches = this.tips.Where(t => t.AccessTextLower.StartsWith(newPressedKeys));
                if (matches.Count() > 0)
                {
                    this.HideVisualTips(this.tips.Except(matches));

                    this.pressedKeys = newPressedKeys;
                }
                else
                {
                    hasMatches = false;
                }
            }

            // False leaves pressedKeys unchanged, so a wrong key does not reset a partly typed
            // sequence.
            return hasMatches;
        }

        /// <summary>
        /// Rebuilds the display of the current layer: every tip is initialised, then all popups are
        /// closed and one new popup is opened per tip.
        /// </summary>
        private void LayoutTips()
        {
            if (this.tips != null)
            {
                foreach (var item in this.tips)
                {
                    item.InitializeChild();
                }
                this.ClosePopUps();
                this.OpenPopUps();
            }
        }

        /// <summary>
        /// Closes the popups of the given tips only; they stay in tips and in the current layer.
        /// </summary>
        private void HideVisualTips(IEnumerable<KeyTipControl> tipsToHide)
        {
            foreach (var visual in tipsToHide)
            {
                visual.ParentPopup.Child = null;
                visual.ParentPopup.IsOpen = false;
                this.openPopups.Remove(visual.ParentPopup);
            }
        }

        /// <summary>
        /// ParentPopup is set so HideVisualTips can later find and close a single tip's popup.
        /// </summary>
        private void OpenPopUps()
        {
            foreach (var visual in this.tips)
            {
                var popup = new Popup();
                popup.Child = visual;
                visual.ParentPopup = popup;
                // Placement is relative to the root visual, the same element passed to each tip as
                // VisualRoot.
                popup.PlacementTarget = this.rootElement;
                popup.AllowsTransparency = true;
                popup.Placement = PlacementMode.Relative;

                popup.IsOpen = true;
                this.openPopups.Add(popup);
            }
        }

        /// <summary>
        /// Resetting pressedKeys here keeps the typed prefix tied to the tips being shown.
        /// </summary>
        private void ClosePopUps()
        {
            foreach (var popup in this.openPopups)
            {
                popup.Child = null;
                popup.IsOpen = false;
            }

            this.openPopups.Clear();
            this.pressedKeys = string.Empty;
        }

        private void ExecuteLayoutTips()
        {
            this.LayoutTips();
        }

        /// <summary>
        /// Loaded priority runs after queued work of higher priority, including layout, so newly
        /// selected tabs and opened popups have built their visuals before children are scanned.
        /// </summary>
        private void Dispatch(Action action)
        {
            this.Dispatcher.BeginInvoke(action, DispatcherPriority.Loaded);
        }

        private void Dispatch<T>(Action<T> action, T state)
        {
            this.Dispatcher.BeginInvoke(action, DispatcherPriority.Loaded, state);
        }

        /// <summary>
        /// Saves the current layer on the stack (if there is one) and starts an empty list. Callers
        /// then fill tips and call LayoutTips or ExecuteLayoutTips.
        /// </summary>
        private void StartNewLayer(bool rowLayer)
        {
            this.isRowsLayer = rowLayer;

            if (this.tips != null && this.tipsStack != null)
            {
                this.tipsStack.Push(this.tips);
            }

            this.tips = new List<KeyTipControl>();
        }

        /// <summary>
        /// Restores the previous layer and shows it again; callers make sure the stack is not
        /// empty.
        /// </summary>
        private void BackToLayer()
        {
            if (this.tipsStack != null)
            {
                this.tips = this.tipsStack.Pop();
            }

            this.LayoutTips();
            this.pressedKeys = string.Empty;
        }

        /// <summary>
        /// Builds the root layer and shows it; does nothing while the ribbon is missing or
        /// collapsed.
        /// </summary>
        private void ShowTips()
        {
            if (this.Ribbon == null || this.Ribbon.Visibility == Visibility.Collapsed)
            {
                return;
            }

            this.StartSession();

            // Contextual tabs count only while their IsContextualTabVisible is true; a null value
            // counts as hidden.
            foreach (var tab in this.Ribbon.GetContainers<RadRibbonTab>().Where(t => !string.IsNullOrEmpty(GetAccessText(t)) && (!t.IsContextualTab || t.IsContextualTabVisible.GetValueOrDefault())))
            {
                var closureTab = tab;
                // Activating a tab opens a layer that uses lineInfo, selects the tab and collects
                // tips from its containers after layout.
                Action processTabTask = delegate()
                {
                    this.StartNewLayer(true);
                    closureTab.IsSelected = true;
                    closureTab.Focus();
                    this.ProcessChildrenTips(closureTab.GetContainers<FrameworkElement>());
                };

                this.tips.Add(this.CreateKeyTip(closureTab, processTabTask, KeyTipType.TabItem));
            };

            //fill quick AccessToolBar items
            if (this.Ribbon.QuickAccessToolBar != null)
            {
                // Toolbar items are run at once when their tip matches, with no deeper layer.
                foreach (UIElement item in this.Ribbon.QuickAccessToolBar.ChildrenOfType<UIElement>().Where(e => !string.IsNullOrEmpty(GetAccessText(e))))
                {
                    var elementClosure = item;
                    Action executeTask = () => this.Execute(elementClosure, false);
                    this.tips.Add(this.CreateKeyTip(item, executeTask, KeyTipType.QuickAccessItem));
                }
            }

            // The application menu and backstage tips both sit on the application button;
            // CreateKeyTip reads their texts from the menu and backstage objects.
            if (this.Ribbon.ApplicationMenu != null && !string.IsNullOrEmpty(GetAccessText(this.Ribbon.ApplicationMenu)))
            {
                Action applicationMenuTips = delegate()
                {
                    this.StartNewLayer(false);
                    this.Ribbon.IsApplicationMenuOpen = true;
                    this.ProcessChildrenTips(this.Ribbon.ApplicationMenu.ChildrenOfType<FrameworkElement>());
                };

                this.tips.Add(this.CreateKeyTip(this.Ribbon.ApplicationButtonElement, applicationMenuTips, KeyTipType.ApplicationMenu));
            }

            // Activation clears keyboard focus, opens the backstage and lists its items as the
            // next layer.
            if (this.Ribbon.Backstage != null && !string.IsNullOrEmpty(GetAccessText(this.Ribbon.Backstage)))
            {
                Action backstageTips = delegate()
                {
                    Keyboard.Focus(null);
                    this.Ribbon.IsBackstageOpen = true;
                    this.ShowBackstageItemsTips();
                };

                this.tips.Add(this.CreateKeyTip(this.Ribbon.ApplicationButtonElement, backstageTips, KeyTipType.Backstage));

                // With the backstage already open, its access text is fed through CheckTips so the
                // session goes straight to the backstage layer. This only works when the text
                // parses as a Key name, such as a single letter.
                if (this.Ribbon.IsBackstageOpen)
                {
                    Key key;
                    if (Enum.TryParse(GetAccessText(this.Ribbon.Backstage), true, out key))
                    {
                        this.CheckTips(key);
                    }
                }
            }

            // Shows whatever is in tips at this point, which is the backstage layer if the step
            // above moved into it.
            this.LayoutTips();
        }

        /// <summary>
        /// The children sequence is enumerated only inside the deferred action, after the tab, menu
        /// or backstage item has been laid out.
        /// </summary>
        private void ProcessChildrenTips(IEnumerable<FrameworkElement> children)
        {
            // Each item is checked itself, then its direct visual children are checked too.
            this.Dispatch(() =>
            {
                foreach (var item in children)
                {
                    this.CheckTip(item);

                    this.CheckChildrenTips(item);
                }

                this.ExecuteLayoutTips();
            });
        }

        /// <summary>
        /// Opens the backstage layer now and fills it after layout, one tip per backstage item that
        /// has access text.
        /// </summary>
        private void ShowBackstageItemsTips()
        {
            this.StartNewLayer(false);

            this.Dispatch(() =>
            {
                foreach (var tab in this.Ribbon.Backstage.GetContainers<RadRibbonBackstageItem>().Where(i => !string.IsNullOrEmpty(GetAccessText(i))))
                {
                    var closureTab = tab;
                    Action processTabTask = delegate()
                    {
                        this.StartNewLayer(false);
                        // A selectable item opens a further layer from its content; any other item
                        // is clicked and ends the session.
                        if (closureTab.IsSelectable)
                        {
                            closureTab.IsSelected = true;
                            this.ProcessChildrenTips(this.Ribbon.Backstage.GetCurrentContentElement().ChildrenOfType<FrameworkElement>());                            
                        }
                        else
                        {
                            closureTab.ExecuteClick();
                            this.ClearSession();
                        }
                    };

                    this.tips.Add(this.CreateKeyTip(closureTab, processTabTask, KeyTipType.BackstageItem));
                }
                this.ExecuteLayoutTips();
            });
        }

        /// <summary>
        /// Runs a tip found by CheckTip; StartNewLayer was called before this was queued. A
        /// GroupChrome is pushed and ends the session. Any other element runs through Execute, and
        /// its tips are then collected from its popup, after layout, or from the element itself.
        /// </summary>
        private void ShowChildrenTips(UIElement element)
        {
            element.Focus();

            bool stopFurtherProcessing = false;

            var container = element as GroupChrome;
            if (container != null)
            {
                stopFurtherProcessing = true;
                container.IsPushed = true;
                this.ClearSession();
            }
            else
            {
                // Animation is turned off so an opening popup has its content at once; the saved
                // flag is restored after the children are scanned.
                var isAnimationEnabled = AnimationManager.GetIsAnimationEnabled(element);
                AnimationManager.SetIsAnimationEnabled(element, false);

                this.Execute(element, stopFurtherProcessing);

                if (stopFurtherProcessing == false)
                {
                    Action listener = null;
                    // Only the first Popup among the element's children is used.
                    var popup = element.ChildrenOfType<Popup>().FirstOrDefault();
                    if (popup != null)
                    {
                        // Handlers on the popup content let keys typed inside the popup reach
                        // RibbonKeyUp; the content is recorded so it is hooked only once.
                        this.AttachGestureHandlers(popup.Child);
                        listener = delegate()
                        {
                            this.CheckChildrenTips(popup.Child);
                            this.LayoutTips();

                            AnimationManager.SetIsAnimationEnabled(element, isAnimationEnabled);
                        };                        
                        this.Dispatch(listener);
                    }
                    else
                    {
                        // No popup: children are scanned at once.
                        this.CheckChildrenTips(element);
                        this.LayoutTips();

                        AnimationManager.SetIsAnimationEnabled(element, isAnimationEnabled);
                    }
                }
            }
        }

        /// <summary>
        /// Checks only direct visual children; CheckTip goes deeper on its own for children without
        /// text.
        /// </summary>
        private void CheckChildrenTips(UIElement element)
        {
            if (element != null)
            {
                var count = VisualTreeHelper.GetChildrenCount(element);
                for (int i = 0; i < count; i++)
                {
                    var childElement = VisualTreeHelper.GetChild(element, i) as UIElement;
                    if (childElement != null)
                    {
                        this.CheckTip(childElement);
                    }
                }
            }
        }

        /// <summary>
        /// Makes a tip for an element that has access text, or else goes down into its children, so
        /// the search along each branch stops at the first element with a tip. Type and target
        /// element depend on the control: groups, button sizes and galleries.
        /// </summary>
        private void CheckTip(UIElement child)
        {
            // AltAccessText is used only when AccessText is empty.
            var text = GetAccessText(child);
            if (string.IsNullOrEmpty(text))
            {
                text = KeyTipService.GetAltAccessText(child);
            }

            if (!string.IsNullOrEmpty(text))
            {
                KeyTipType type = KeyTipType.SmallButton;
                UIElement realElement = child;

                var ribbonGroup = child as RadRibbonGroup;
                if (ribbonGroup != null)
                {
                    type = KeyTipType.RibbonGroup;
                    // A collapsed group's tip sits on its collapsed button with the normal text.
                    // An expanded group's tip sits on its GroupChrome and uses only AltAccessText,
                    // so with AccessText "Z" and AltAccessText "ZC" the expanded group shows "ZC".
                    if (ribbonGroup.Variant == RibbonGroupVariant.Collapsed)
                    {
                        realElement = ribbonGroup.CollapsedButton;
                    }
                    else
                    {
                        realElement = ribbonGroup.GroupChrome;
                        var altAccessText = KeyTipService.GetAltAccessText(child);
                        if (string.IsNullOrEmpty(altAccessText))
                        {
                            return;
                        }
                        text = altAccessText;
                    }
                }
                else
                {
                    var ribbonButton = child as IRibbonButton;
                    if (ribbonButton != null)
                    {
                        if (ribbonButton.CurrentSize == ButtonSize.Large)
                        {
                            //set the button to be large
                            type = KeyTipType.LargeButton;
                        }
                        else if (ribbonButton.CurrentSize == ButtonSize.Small)
                        {
                            //set the button to be small
                            type = KeyTipType.SmallButton;
                        }
                        else
                        {
                            //set the button to be Medium
                            type = KeyTipType.MediumButton;
                        }
                    }

                    var gallery = child as RadGallery;
                    if (gallery != null)
                    {
                        type = KeyTipType.Gallery;
                    }
                }

                // Activation opens a layer and, after layout, runs ShowChildrenTips on the element
                // that carries the tip.
                Action listener = delegate()
                {
                    this.StartNewLayer(false);
                    this.Dispatch(this.ShowChildrenTips, realElement);
                };

                var keyTip = this.CreateKeyTip(realElement, listener, type, text);
                this.tips.Add(keyTip);
            }
            else
            {
                this.CheckChildrenTips(child);

                // An element without text resets the typed prefix.
                this.pressedKeys = string.Empty;
            }
        }

        private KeyTipControl CreateKeyTip(UIElement element, Action executed, KeyTipType type)
        {
            return this.CreateKeyTip(element, executed, type, string.Empty);
        }

        /// <summary>
        /// When no text is passed, the application menu and backstage types read it from those
        /// objects, because the element given is the application button. Other types keep the text
        /// passed in.
        /// </summary>
        private KeyTipControl CreateKeyTip(UIElement element, Action executed, KeyTipType type, string accessText)
        {
            if (string.IsNullOrEmpty(accessText))
            {
                switch (type)
                {
                    case KeyTipType.ApplicationMenu:
                        accessText = KeyTipService.GetAccessText(this.Ribbon.ApplicationMenu);
                        break;
                    case KeyTipType.Backstage:
                        accessText = KeyTipService.GetAccessText(this.Ribbon.Backstage);
                        break;
                }
            }

            // Only tips made in a tab's layer get lineInfo; for the other layers it is null.
            var keyTip = new KeyTipControl()
            {
                Element = element,
                Activated = executed,
                AccessText = accessText,
                Type = type,
                LineInfo = this.isRowsLayer ? this.lineInfo : null,
                VisualRoot = this.rootElement
            };
            // handledEventsToo is true, so clicking a tip ends the session even if the tip handles
            // the click.
            keyTip.AddHandler(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler(this.ClearSessionHandler), true);

            // The tip takes the ribbon's theme, since it lives in its own popup outside the
            // ribbon's tree.
            StyleManager.SetThemeFromParent(keyTip, this.Ribbon);

            return keyTip;
        }

        private void AttachGestureHandlers(UIElement element)
        {
            if (element != null && (this.openedRootVisuals == null || !this.openedRootVisuals.Contains(element)))
            {
                // handledEventsToo is true so keys and clicks already handled by controls still
                // reach the service. Each element is recorded so DetachHandlers can remove both
                // handlers, and a recorded element (a re-opened popup) is not attached twice.
                element.AddHandler(UIElement.KeyUpEvent, new KeyEventHandler(RibbonKeyUp), true);
                element.AddHandler(UIElement.MouseLeftButtonUpEvent, new MouseButtonEventHandler(ClearSessionHandler), true);
                if (this.openedRootVisuals != null)
                {
                    this.openedRootVisuals.Add(element);
                }
            }
        }

        /// <summary>
        /// executed set to true raises only the Activation event and skips automation.
        /// </summary>
        private void Execute(UIElement element, bool executed)
        {
            if (element == null)
            {
                return;
            }
            element.Focus();

            var activation = KeyTipService.GetActivation(element);
            if (activation != null)
            {
                activation.RaiseActivatedEvent(element);
            }

            // The session ends only when automation toggled or invoked the element; expanding or
            // selecting keeps it open.
            if (!executed && ExecuteAutomation(element))
            {
                this.ClearSession();
            }
        }

        /// <summary>
        /// Walks up the visual parents to the topmost FrameworkElement. It returns the ribbon
        /// itself when it has no parent, and AttachHandlers checks for that case.
        /// </summary>
        private UIElement GetRootVisual()
        {
            FrameworkElement root = this.Ribbon;
            while (root != null)
            {
                // The walk also stops at a parent that is not a FrameworkElement.
                FrameworkElement current = VisualTreeHelper.GetParent(root) as FrameworkElement;
                if (current == null)
                {
                    break;
                }

                root = current;
            }

            return root;
        }
    }
}
