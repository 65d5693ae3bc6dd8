using System;
using System.Windows;
using System.Windows.Media;

namespace Telerik.Windows.Controls.Sparklines
{
    /// <summary>
    /// Represents a data point in the visualization.
    /// </summary>
    public abstract class VisualDataPoint : SparkDataPoint
    {
        #region Fields

        internal const string VisibilityPropertyName = "Visibility";
        internal const string BrushPropertyName = "Brush";
        internal const string StylePropertyName = "Style";

        private Visibility visibility;
        private Brush brush;
        private Style style;

        #endregion Fields
        
        #region Public Properties

        /// <summary>
        /// Gets or sets the visibility.
        /// </summary>
        public Visibility Visibility
        {
            get { return this.visibility; }
            set 
            {
                // Change notifications are raised only on a real change, which avoids needless
                // re-templating when PopulateIndicators reassigns the same value.
                if (this.visibility != value)
                {
                    this.visibility = value;
                    this.OnPropertyChanged(VisibilityPropertyName);
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the brush.
        /// </summary>
        public Brush Brush
        {
            get { return this.brush; }
            set 
            {
                if (this.brush != value)
                {
                    this.brush = value;
                    this.OnPropertyChanged(BrushPropertyName);
                }
            }
        }

        /// <summary>
        /// Gets or sets the Style of the DataPoint
        /// </summary>
        public Style Style
        {
            get
            {
                return this.style;
            }
            set
            {
                if (this.style != value)
                {
                    this.style = value;
                    this.OnPropertyChanged(StylePropertyName);
                }
            }
        }

        /// <summary>
        /// Gets or sets the type of the data point.
        /// </summary>
        internal SparklineItemType Type { get; set; }

        #endregion Public Properties
    }
}
