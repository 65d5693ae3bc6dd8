/*
 * Wraps a WPF Popup so that, while it is open, the mouse stays captured by an owner element, and
 * clicks and focus changes decide whether the popup closes. The constructor hooks the popup's
 * Opened and Closed events and adds preview mouse, lost-capture and focus handlers to the owner
 * element. Dispose removes them and releases capture. Opening takes subtree capture and raises
 * Opened; closing releases capture and raises Closed. At each decision the wrapper asks the owner
 * interface, and IsInside decides what counts as within the owner or the popup.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Answers an <see cref="AutoClosePopupWrapper"/> about closing its popup.
    /// </summary>
    public interface IPopupWrapperOwner
    {
        /// <summary>
        /// Asked only when closing on focus loss was requested, the popup is open and keyboard
        /// focus has left the owner element. The argument is the newly focused element as a
        /// UIElement, which may be null.
        /// </summary>
        bool ShouldCloseOnKeyboardFocusWithinChanged(UIElement eventOriginalSource);

        /// <summary>
        /// Asked on a preview mouse-down only while the popup is open and only for a source inside
        /// the owner or popup, and true closes it. An outside click closes without asking.
        /// </summary>
        bool ShouldCloseOnMouseButtonDown(UIElement eventOriginalSource);

        /// <summary>
        /// Asked on a mouse-up only for a source inside the owner or popup, and true closes the
        /// popup.
        /// </summary>
        bool ShouldCloseOnMouseButtonUp(UIElement eventOriginalSource);

        /// <summary>
        /// Asked after capture was lost with nothing holding it, when the source is not inside, and
        /// true recaptures the mouse. The source may be null.
        /// </summary>
        bool ShouldRecaptureMouse(DependencyObject eventOriginalSource);
    }

    /// <summary>
    /// Opens and closes a popup.
    /// </summary>
    public interface IPopupWrapper : IDisposable
    {
        bool IsOpen { get; set; }

        event EventHandler Opened;

        event EventHandler Closed;
    }

    /// <summary>
    /// Keeps the mouse captured by the owner while the popup is open and closes the popup on a
    /// click outside the owner and the popup, on a click the owner says closes it, and (when asked
    /// to) when keyboard focus leaves the owner and the owner agrees.
    /// </summary>
    public class AutoClosePopupWrapper : IPopupWrapper
    {
        private readonly Popup popup;
        private readonly IPopupWrapperOwner owner;
        /// <summary>
        /// Holds capture and receives the mouse and focus handlers: the owner when it is a
        /// UIElement, else the popup's placement target, else the popup itself.
        /// </summary>
        private readonly UIElement ownerElement;
        private readonly bool closeOnKeyboardFocusLoss;

        public AutoClosePopupWrapper(Popup popup, IPopupWrapperOwner owner, bool closeOnKeyboardFocusLoss)
        {
            if (popup == null)
            {
                throw new ArgumentNullException("popup");
            }

            if (owner == null)
            {
                throw new ArgumentNullException("owner");
            }

            this.popup = popup;
            this.owner = owner;
            // Example: an owner that is not a UIElement and a popup with no PlacementTarget leave
            // the popup itself as the handling element.
            this.ownerElement = owner as UIElement ?? popup.PlacementTarget ?? popup;
            this.closeOnKeyboardFocusLoss = closeOnKeyboardFocusLoss;
            this.popup.Opened += this.OnPopupOpened;
            this.popup.Closed += this.OnPopupClosed;
            // The handlers pass true for handledEventsToo, so clicks that inner controls already
            // handled still reach the close logic.
            this.ownerElement.AddHandler(UIElement.PreviewMouseDownEvent, new MouseButtonEventHandler(this.OnPreviewMouseDown), true);
            this.ownerElement.AddHandler(UIElement.PreviewMouseUpEvent, new MouseButtonEventHandler(this.OnPreviewMouseUp), true);
            this.ownerElement.AddHandler(Mouse.LostMouseCaptureEvent, new MouseEventHandler(this.OnLostMouseCapture), true);
            this.ownerElement.IsKeyboardFocusWithinChanged += this.OnKeyboardFocusWithinChanged;
        }

        public event EventHandler Opened;

        public event EventHandler Closed;

        public bool IsOpen
        {
            get { return this.popup.IsOpen; }
            set { this.popup.IsOpen = value; }
        }

        public void Dispose()
        {
            this.popup.Opened -= this.OnPopupOpened;
            this.popup.Closed -= this.OnPopupClosed;
            this.ownerElement.RemoveHandler(UIElement.PreviewMouseDownEvent, new MouseButtonEventHandler(this.OnPreviewMouseDown));
            this.ownerElement.RemoveHandler(UIElement.PreviewMouseUpEvent, new MouseButtonEventHandler(this.OnPreviewMouseUp));
            this.ownerElement.RemoveHandler(Mouse.LostMouseCaptureEvent, new MouseEventHandler(this.OnLostMouseCapture));
            this.ownerElement.IsKeyboardFocusWithinChanged -= this.OnKeyboardFocusWithinChanged;
            // Capture is released only if the owner element still holds it, so another element's
            // capture is left alone.
            this.ReleaseCapture();
        }

        /// <summary>
        /// Counts the owner element, its visual descendants and whatever RadButton.HasChildOf
        /// reports under the popup's child or the popup as inside. A null source counts as outside,
        /// so a click whose source is not a DependencyObject closes the popup. The Visual test
        /// keeps IsAncestorOf from being called with non-visual sources.
        /// </summary>
        private bool IsInside(DependencyObject element)
        {
            if (element == null)
            {
                return false;
            }

            if (element == this.ownerElement || (element is Visual && this.ownerElement.IsAncestorOf(element)))
            {
                return true;
            }

            return RadButton.HasChildOf(this.popup.Child, element, true) || RadButton.HasChildOf(this.popup, element, true);
        }

        private void Close()
        {
            this.popup.IsOpen = false;
        }

        private void ReleaseCapture()
        {
            if (Mouse.Captured == this.ownerElement)
            {
                this.ownerElement.ReleaseMouseCapture();
            }
        }

        private void OnPopupOpened(object sender, EventArgs e)
        {
            // With SubTree capture, elements inside the owner still get mouse input, and clicks
            // elsewhere are routed to the owner element, where OnPreviewMouseDown sees them.
            Mouse.Capture(this.ownerElement, CaptureMode.SubTree);
            var handler = this.Opened;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void OnPopupClosed(object sender, EventArgs e)
        {
            // Releasing here covers every close path, including IsOpen set from outside or a close
            // in Close().
            this.ReleaseCapture();
            var handler = this.Closed;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!this.IsOpen)
            {
                return;
            }

            var source = e.OriginalSource as DependencyObject;
            // An outside click closes at once, and an inside click closes only if the owner
            // agrees. Example: a click on the window behind the popup makes IsInside false and
            // closes it.
            if (!this.IsInside(source) || this.owner.ShouldCloseOnMouseButtonDown(source as UIElement))
            {
                this.Close();
            }
        }

        private void OnPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Unlike mouse-down, a mouse-up outside never closes the popup.
            if (this.IsOpen && this.IsInside(e.OriginalSource as DependencyObject) && this.owner.ShouldCloseOnMouseButtonUp(e.OriginalSource as UIElement))
            {
                this.Close();
            }
        }

        private void OnLostMouseCapture(object sender, MouseEventArgs e)
        {
            // Returns when the popup is closed or another element now holds capture, so capture is
            // never taken from something that just claimed it.
            if (!this.IsOpen || Mouse.Captured != null)
            {
                return;
            }

            // A part inside (a scroll bar, a button) took and released the mouse: take it back.
            var source = e.OriginalSource as DependencyObject;
            // The owner may also ask to recapture for sources that are not inside.
            if (this.IsInside(source) || this.owner.ShouldRecaptureMouse(source))
            {
                Mouse.Capture(this.ownerElement, CaptureMode.SubTree);
            }
        }

        private void OnKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A NewValue of false means focus has left the owner element and all its descendants.
            if (this.closeOnKeyboardFocusLoss && this.IsOpen && !(bool)e.NewValue
                && this.owner.ShouldCloseOnKeyboardFocusWithinChanged(Keyboard.FocusedElement as UIElement))
            {
                this.Close();
            }
        }
    }
}
