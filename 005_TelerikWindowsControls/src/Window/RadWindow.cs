namespace Telerik.Windows.Controls
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// A window-like control: <see cref="ShowDialog"/> shows it in a modal WPF window (its header as
    /// the title) until <see cref="Close"/> is called or the user closes that window.
    /// </summary>
    [TelerikToolboxCategory("Navigation")]
    public class RadWindow : HeaderedContentControl
    {
        public static readonly DependencyProperty ResizeModeProperty =
            DependencyProperty.Register("ResizeMode", typeof(ResizeMode), typeof(RadWindow), new PropertyMetadata(ResizeMode.CanResize));

        public static readonly DependencyProperty WindowStartupLocationProperty =
            DependencyProperty.Register("WindowStartupLocation", typeof(WindowStartupLocation), typeof(RadWindow), new PropertyMetadata(WindowStartupLocation.Manual));

        private Window hostWindow;

        static RadWindow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadWindow), new FrameworkPropertyMetadata(typeof(RadWindow)));
        }

        public ResizeMode ResizeMode
        {
            get { return (ResizeMode)this.GetValue(ResizeModeProperty); }
            set { this.SetValue(ResizeModeProperty, value); }
        }

        public WindowStartupLocation WindowStartupLocation
        {
            get { return (WindowStartupLocation)this.GetValue(WindowStartupLocationProperty); }
            set { this.SetValue(WindowStartupLocationProperty, value); }
        }

        /// <summary>
        /// Shows the control in a modal window owned by the active window and returns when it closes.
        /// The window takes the control's size (when set), resize mode and startup location.
        /// </summary>
        public void ShowDialog()
        {
            Window owner = Application.Current != null ? Application.Current.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive) : null;

            Window window = new Window
            {
                Title = Convert.ToString(this.Header),
                ResizeMode = this.ResizeMode,
                WindowStartupLocation = this.WindowStartupLocation,
                SizeToContent = (double.IsNaN(this.Width) ? SizeToContent.Manual : SizeToContent.Width) | (double.IsNaN(this.Height) ? SizeToContent.Manual : SizeToContent.Height),
            };

            if (owner != null)
            {
                window.Owner = owner;
            }

            window.Closed += this.OnHostWindowClosed;
            window.Content = this;
            this.hostWindow = window;
            window.ShowDialog();
        }

        /// <summary>
        /// Closes the window that shows the control.
        /// </summary>
        public void Close()
        {
            if (this.hostWindow != null)
            {
                this.hostWindow.Close();
            }
        }

        private void OnHostWindowClosed(object sender, EventArgs e)
        {
            Window window = (Window)sender;
            window.Closed -= this.OnHostWindowClosed;

            // The control leaves the closed window, so it can be shown again.
            window.Content = null;
            this.hostWindow = null;
        }
    }
}
