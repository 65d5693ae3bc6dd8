using System.ComponentModel;
using System.Windows.Media;

namespace Telerik.Windows.Controls.Legend
{
    /// <summary>
    /// Represents the information that the RadLegend uses to display the different legend items.
    /// </summary>
    public class LegendItem : INotifyPropertyChanged
    {
        /// <summary>
        /// RadLegend compares item change notifications against this name to decide when to
        /// recompute visual states, so the raised name and this constant must stay identical.
        /// </summary>
        internal const string IsHoveredPropertyName = "IsHovered";

        private object presenter;
        /// <summary>
        /// Starts as "Normal", the state the legend assigns when nothing is hovered, so a new item
        /// is correct before any update runs.
        /// </summary>
        private string visualState = "Normal";
        private string title;
        private Brush markerFill;
        private Brush markerStroke;
        private Geometry markerGeometry;
        private bool isHovered;

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets or sets a reference to an object that will be queried for legend information.
        /// For instance the current chart series.
        /// </summary>
        public object Presenter
        {
            get
            {
                return this.presenter;
            }
            set
            {
                // Each setter notifies only on an actual change; brushes, geometries and the
                // presenter compare by reference, strings by value, so assigning an equal title
                // raises nothing.
                if (this.presenter != value)
                {
                    this.presenter = value;
                    this.RaisePropertyChanged("Presenter");
                }
            }
        }

        /// <summary>
        /// Gets or sets the title of the current legend item.
        /// </summary>
        public string Title
        {
            get
            {
                return this.title;
            }
            set
            {
                if (this.title != value)
                {
                    this.title = value;
                    this.RaisePropertyChanged("Title");
                }
            }
        }

        /// <summary>
        /// Gets or sets the Brush that will be used to fill the marker of the item.
        /// </summary>
        public Brush MarkerFill
        {
            get
            {
                return this.markerFill;
            }
            set
            {
                if (this.markerFill != value)
                {
                    this.markerFill = value;
                    this.RaisePropertyChanged("MarkerFill");
                }
            }
        }

        /// <summary>
        /// Gets or sets the Brush that will be used to stroke the marker of the item.
        /// </summary>
        public Brush MarkerStroke
        {
            get
            {
                return this.markerStroke;
            }
            set
            {
                if (this.markerStroke != value)
                {
                    this.markerStroke = value;
                    this.RaisePropertyChanged("MarkerStroke");
                }
            }
        }

        /// <summary>
        /// Gets or sets the Geometry of the legend marker.
        /// </summary>
        public Geometry MarkerGeometry
        {
            get
            {
                return this.markerGeometry;
            }
            set
            {
                if (this.markerGeometry != value)
                {
                    this.markerGeometry = value;
                    this.RaisePropertyChanged("MarkerGeometry");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the user pointer is hovering above the LegendItem.
        /// </summary>
        public bool IsHovered
        {
            get
            {
                return this.isHovered;
            }
            set
            {
                // A change here travels through LegendItemCollection.ItemChanged to RadLegend,
                // which then recomputes VisualState for every item, not just this one.
                if (this.isHovered != value)
                {
                    this.isHovered = value;
                    this.RaisePropertyChanged(IsHoveredPropertyName);
                }
            }
        }

        /// <summary>
        /// Gets the visual state name.
        /// </summary>
        public string VisualState
        {
            get
            {
                return this.visualState;
            }
            
            // Only the legend assigns the state from the hover flags; outside code can read it but
            // not set it.
            internal set
            {
                if (this.visualState != value)
                {
                    this.visualState = value;
                    this.RaisePropertyChanged("VisualState");
                }
            }
        }

        private void RaisePropertyChanged(string propertyName)
        {
            this.RaisePropertyChanged(this.PropertyChanged, propertyName);
        }

        /// <summary>
        /// The delegate is read once into a parameter, so a handler removed between the null check
        /// and the call cannot cause a null dereference.
        /// </summary>
        private void RaisePropertyChanged(PropertyChangedEventHandler handler, string propertyName)
        {
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
