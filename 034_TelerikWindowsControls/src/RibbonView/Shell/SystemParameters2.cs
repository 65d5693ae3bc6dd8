using System;
using System.ComponentModel;
using System.Windows;

namespace Telerik.Windows.Controls.RibbonView.Shell.Standard
{
    /// <summary>
    /// The system values the ribbon window chooses its chrome by. The non-client frame thickness
    /// starts from the system's and is shared by every ribbon window: a maximized window adds to
    /// its top and takes it back when restored. Templates bind to it.
    /// </summary>
    public class SystemParameters2 : INotifyPropertyChanged
    {
        private static SystemParameters2 current;

        private Thickness windowNonClientFrameThickness = SystemParameters.WindowNonClientFrameThickness;

        public event PropertyChangedEventHandler PropertyChanged;

        public static SystemParameters2 Current
        {
            get { return current ?? (current = new SystemParameters2()); }
        }

        public bool IsGlassEnabled
        {
            get { return SystemParameters.IsGlassEnabled; }
        }

        public Thickness WindowNonClientFrameThickness
        {
            get
            {
                return this.windowNonClientFrameThickness;
            }
            set
            {
                if (this.windowNonClientFrameThickness != value)
                {
                    this.windowNonClientFrameThickness = value;
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("WindowNonClientFrameThickness"));
                }
            }
        }
    }

    /// <summary>
    /// Operating system checks of the ribbon window.
    /// </summary>
    public static class Utility
    {
        /// <summary>
        /// Gets whether this is Windows 8 (NT 6.2) or newer.
        /// </summary>
        public static bool IsOSWindows8OrNewer
        {
            get { return Environment.OSVersion.Version >= new Version(6, 2); }
        }
    }
}
