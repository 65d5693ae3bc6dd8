namespace Telerik.Windows.Controls.RibbonView.AutomationPeers
{
    using System;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Automation.Peers;
    using System.Windows.Automation.Provider;
    using Telerik.Windows.Automation.Peers;

    /// <summary>
    /// Exposes <see cref="RadRibbonView"/> types to UI automation.
    /// </summary>
    [Obsolete("This class will be removed. Use Telerik.Windows.Automation.Peers.RibbonWindowAutomationPeer ustead.", false)]
    public class RibbonWindowAutomationPeer : FrameworkElementAutomationPeer, ITransformProvider, IWindowProvider
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RibbonWindowAutomationPeer"/> class.
        /// </summary>
        /// <param name="owner">The <see cref="RadRibbonWindow"/> instance.</param>
        public RibbonWindowAutomationPeer(RadRibbonWindow owner)
            : base(owner)
        {
        }

        #region IWindowProvider Members

        /// <summary>
        /// Gets the current state of the window. Read-only.
        /// </summary>
        public WindowInteractionState InteractionState
        {
            get
            {
                // Always reports Running; the owner's real state is not queried.
                return WindowInteractionState.Running;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the window is modal. Read-only.
        /// </summary>
        public bool IsModal
        {
            get
            {
                // Always reports not modal, whatever way the window was shown.
                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the window is the topmost element in the Z-order. Read-only.
        /// </summary>
        public bool IsTopmost
        {
            get
            {
                // Always reports topmost, whatever the owner's Topmost value is.
                return true;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the window can be maximized. Read-only.
        /// </summary>
        public bool Maximizable
        {
            get
            {
                // Only CanResize allows maximizing; CanResizeWithGrip, CanMinimize and NoResize
                // all report false.
                return this.OwnerAsRadRibbonWindow().ResizeMode == ResizeMode.CanResize;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the window can be minimized. Read-only.
        /// </summary>
        public bool Minimizable
        {
            get
            {
                // CanResize and CanMinimize allow minimizing; NoResize and CanResizeWithGrip do
                // not.
                return this.OwnerAsRadRibbonWindow().ResizeMode == ResizeMode.CanResize || this.OwnerAsRadRibbonWindow().ResizeMode == ResizeMode.CanMinimize;
            }
        }

        /// <summary>
        /// Gets the visual state of the window (that is, normal, maximized, or minimized). Read-only.
        /// </summary>
        public WindowVisualState VisualState
        {
            get
            {
                // Any window state other than maximized or minimized maps to Normal.
                switch (this.OwnerAsRadRibbonWindow().WindowState)
                {
                    case WindowState.Maximized:
                        return WindowVisualState.Maximized;
                    case WindowState.Minimized:
                        return WindowVisualState.Minimized;
                    default:
                        return WindowVisualState.Normal;
                }
            }
        }
        #endregion

        #region IMove, ITransformProvider

        /// <summary>
        /// Gets a value indicating whether the control can be moved. Read-only.
        /// </summary>
        public bool CanMove
        {
            get
            {
                // A maximized window reports it cannot be moved; Move checks this before changing
                // any position.
                return this.OwnerAsRadRibbonWindow().WindowState != WindowState.Maximized;
            }
        }
        #endregion

        #region IResize, ITransformProvider

        /// <summary>
        /// Gets a value indicating whether the control can be resized. Read-only.
        /// </summary>
        public bool CanResize
        {
            get
            {
                // Only CanResize counts as resizable; Resize throws for every other mode.
                return this.OwnerAsRadRibbonWindow().ResizeMode == ResizeMode.CanResize;
            }
        }
        #endregion

        #region IRotate, ITransformProvider

        /// <summary>
        /// Gets a value indicating whether the control can be rotated. Read-only.
        /// </summary>
        public bool CanRotate
        {
            get
            {
                return false;
            }
        }
        #endregion

        /// <summary>
        /// Returns the object that supports the specified control pattern of the element that is associated with this <see cref="T:System.Windows.Automation.Peers.AutomationPeer"/>.
        /// </summary>
        /// <param name="patternInterface">Identifies the control pattern implemented by the <see cref="T:System.Windows.Automation.Peers.AutomationPeer"/>.</param>
        /// <returns>The current <see cref="T:System.Windows.Automation.Peers.AutomationPeer"/> instance if <paramref name="patternInterface"/> is the control pattern intended for extension by the developer; otherwise, null.</returns>
        public override object GetPattern(PatternInterface patternInterface)
        {
            // This peer serves both the window and the transform patterns.
            if (patternInterface == PatternInterface.Window || patternInterface == PatternInterface.Transform)
            {
                return this;
            }
            else
            {
                return base.GetPattern(patternInterface);
            }
        }

        #region IWindow

        /// <summary>
        /// Sets the visual state.
        /// </summary>
        /// <param name="state">The state.</param>
        public void SetVisualState(WindowVisualState state)
        {
            // Unknown states fall through to Normal, as Normal does.
            switch (state)
            {
                case WindowVisualState.Maximized:
                    this.OwnerAsRadRibbonWindow().WindowState = WindowState.Maximized;
                    break;
                case WindowVisualState.Minimized:
                    this.OwnerAsRadRibbonWindow().WindowState = WindowState.Minimized;
                    break;
                case WindowVisualState.Normal:
                default:
                    this.OwnerAsRadRibbonWindow().WindowState = WindowState.Normal;
                    break;
            }
        }

        /// <summary>
        /// Waits the for input idle.
        /// </summary>
        /// <param name="milliseconds">The milliseconds.</param>
        /// <returns>Always false.</returns>
        public bool WaitForInputIdle(int milliseconds)
        {
            // Always false: the wait is never performed, whatever the timeout.
            return false;
        }
        #endregion

        #region ITransform

        /// <summary>
        /// Moves the specified control.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        public void Move(double x, double y)
        {
            // Checks run in order: enabled, movable, then each coordinate, so a disabled window
            // throws ElementNotEnabledException before any other check.
            this.GuarantyEnabled();
            if (!this.CanMove)
            {
                throw new InvalidOperationException("Can not move non movable windows.");
            }

            // Infinite and NaN coordinates are refused; negative ones are allowed, so the window
            // may be placed off the primary screen edge.
            if (double.IsInfinity(x) || double.IsNaN(x))
            {
                throw new ArgumentOutOfRangeException("x");
            }

            if (double.IsInfinity(y) || double.IsNaN(y))
            {
                throw new ArgumentOutOfRangeException("y");
            }

            // Left and Top are set one after the other, so the window may move twice.
            this.OwnerAsRadRibbonWindow().Left = x;
            this.OwnerAsRadRibbonWindow().Top = y;
        }

        /// <summary>
        /// Resizes the specified control.
        /// </summary>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        public void Resize(double width, double height)
        {
            this.GuarantyEnabled();
            if (!this.CanResize)
            {
                throw new InvalidOperationException("Can not resize non resizable windows.");
            }

            // Zero is accepted but negative, infinite and NaN sizes are refused.
            if (double.IsInfinity(width) || double.IsNaN(width) || 0 > width)
            {
                throw new ArgumentOutOfRangeException("width");
            }

            if (double.IsInfinity(height) || double.IsNaN(height) || 0 > height)
            {
                throw new ArgumentOutOfRangeException("height");
            }

            this.OwnerAsRadRibbonWindow().Width = width;
            this.OwnerAsRadRibbonWindow().Height = height;
        }

        /// <summary>
        /// Rotates the specified control.
        /// </summary>
        /// <param name="degrees">The degrees.</param>
        public void Rotate(double degrees)
        {
            // Always throws; CanRotate being false tells clients not to call this.
            throw new InvalidOperationException("The window still do not support rotation.");
        }

        /// <summary>
        /// Closes this instance.
        /// </summary>
        public void Close()
        {
            this.OwnerAsRadRibbonWindow().Close();
        }
        #endregion

        /// <summary>
        /// Gets the type of the automation.
        /// </summary>
        /// <returns>The automation control type.</returns>
        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.Window;
        }


        /// <summary>
        /// Gets the class name.
        /// </summary>
        /// <returns>The class name.</returns>
        protected override string GetClassNameCore()
        {
            return "RadRibbonWindow";
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <returns>The name of the owner's type.</returns>
        protected override string GetNameCore()
        {
            // Returns the runtime type name of the owner, so a subclass of the window reports its
            // own type name.
            return this.Owner.GetType().Name;
        }

        /// <summary>
        /// Every window member goes through this helper and throws when the owner is not a
        /// RadRibbonWindow.
        /// </summary>
        private RadRibbonWindow OwnerAsRadRibbonWindow()
        {
            RadRibbonWindow window = this.Owner as RadRibbonWindow;
            if (window == null)
            {
                throw new InvalidOperationException("The Owner have to be RadRibbonWindow");
            }

            return window;
        }

        private void GuarantyEnabled()
        {
            if (!this.IsEnabled())
            {
                throw new ElementNotEnabledException();
            }
        }
    }
}
