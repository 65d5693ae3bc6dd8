using System;
using System.ComponentModel;
using Telerik.Windows.Controls;

namespace Telerik.Windows.Controls.Map
{
    /// <summary>
    /// Provides settings related to <see cref="MapZoomBar"/> zoom presets.
    /// </summary>
#pragma warning disable 612, 618
    [Obsolete("MapZoomBarPresetsSettings class is obsolete. Use Command.Text property for the correspondent zoom level command in the RadMap.MapZoomBar.Commands collection.")]
    public class MapZoomBarPresetsSettings : INotifyPropertyChanged
#pragma warning restore 612, 618
    {
        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private string worldLevel;
        private string stateLevel;
        private string regionLevel;
        private string cityLevel;
        private string hoodLevel;

        /// <summary>
        /// Gets or sets the world level zoom preset displayed tooltip.
        /// </summary>        
        public string WorldLevel
        {
            get { return this.worldLevel; }
            set
            {
                // PropertyChanged is raised only when the value actually changes, using ordinal
                // string comparison, so setting the same text again notifies no listeners.
                if (this.worldLevel != value)
                {
                    this.worldLevel = value;
                    this.OnPropertyChanged("WorldLevel");
                }
            }
        }

        /// <summary>
        /// Gets or sets the state level zoom preset displayed tooltip.
        /// </summary>
        public string StateLevel
        {
            get { return this.stateLevel; }
            set
            {
                if (this.stateLevel != value)
                {
                    this.stateLevel = value;
                    this.OnPropertyChanged("StateLevel");
                }
            }
        }

        /// <summary>
        /// Gets or sets the region level zoom preset displayed tooltip.
        /// </summary>
        public string RegionLevel
        {
            get { return this.regionLevel; }
            set
            {
                if (this.regionLevel != value)
                {
                    this.regionLevel = value;
                    this.OnPropertyChanged("RegionLevel");
                }
            }
        }

        /// <summary>
        /// Gets or sets the city level zoom preset displayed tooltip.
        /// </summary>
        public string CityLevel
        {
            get { return this.cityLevel; }
            set
            {
                if (this.cityLevel != value)
                {
                    this.cityLevel = value;
                    this.OnPropertyChanged("CityLevel");
                }
            }
        }

        /// <summary>
        /// Gets or sets the neighborhood level zoom preset displayed tooltip.
        /// </summary>
        public string NeighborhoodLevel
        {
            get { return this.hoodLevel; }
            set
            {
                if (this.hoodLevel != value)
                {
                    this.hoodLevel = value;
                    this.OnPropertyChanged("NeighborhoodLevel");
                }
            }
        }

        /// <summary>
        /// Gets preset text by tag (internal use only).
        /// </summary>        
        public string this[string tag]
        {
            // Any tag that is not recognised, including null, falls through to the neighbourhood
            // text.
            get
            {
                switch (tag)
                {
                    case "WorldLevel":
                        return this.WorldLevel;
                    case "StateLevel":
                        return this.StateLevel;
                    case "RegionLevel":
                        return this.RegionLevel;
                    case "CityLevel":
                        return this.CityLevel;
                    default:
                        return this.NeighborhoodLevel;
                }
            }
        }

        /// <summary>
        /// Raises the <see cref="MapZoomBarPresetsSettings.PropertyChanged" /> event.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        internal void OnPropertyChanged(string propertyName)
        {
            this.OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises the <see cref="MapZoomBarPresetsSettings.PropertyChanged" /> event.
        /// </summary>
        /// <param name="args">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            // The handler is copied to a local first, so a subscriber removed on another thread
            // between the null check and the call cannot cause a null reference.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, args);
            }
        }
    }
}
