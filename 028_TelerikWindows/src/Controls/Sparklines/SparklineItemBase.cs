/*
 * Base control for the visual of a single sparkline point, exposing a Fill brush and choosing an
 * automation peer from the Type of the VisualDataPoint in its DataContext. That Type is written by
 * the indicator passes of the linear sparkline, so the peer reflects whichever pass last claimed
 * the point.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Media;
using Telerik.Windows.Automation.Peers;

namespace Telerik.Windows.Controls.Sparklines
{
    /// <summary>
    /// Represents a visual element that represents a single SparkDataPoint in terms of UI representation.
    /// </summary>
    public abstract class SparklineItemBase : Control
    {
        #region Dependency Properties

        /// <summary>
        /// Identifies the Fill dependency property.
        /// </summary>
        public static readonly DependencyProperty FillProperty
            = DependencyProperty.Register("Fill", typeof(Brush), typeof(SparklineItemBase), new PropertyMetadata());

        #endregion Dependency Properties

        #region Public Properties

        /// <summary>
        /// Gets or sets Fill brush
        /// </summary>
        [Description("Gets or sets the Fill")]
        public Brush Fill
        {
            get { return (Brush)this.GetValue(FillProperty); }
            set { this.SetValue(FillProperty, value); }
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            // The DataContext must be a VisualDataPoint by the time the peer is created, since its
            // Type is read without a null check.
            VisualDataPoint visualPoint = this.DataContext as VisualDataPoint;

            switch (visualPoint.Type)
            {
                case SparklineItemType.First:
                    return new SparklineFirstPointAutomationPeer(this);
                case SparklineItemType.Last:
                    return new SparklineLastPointAutomationPeer(this);
                case SparklineItemType.High:
                    return new SparklineHighPointAutomationPeer(this);
                case SparklineItemType.Low:
                    return new SparklineLowPointAutomationPeer(this);
                case SparklineItemType.Negative:
                    return new SparklineNegativePointAutomationPeer(this);
                // Marker and any other Type not listed above get the generic point peer.
                default:
                    return new SparklinePointAutomationPeer(this);
            }
        }
        #endregion Public Properties

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SparklineItemBase"/> class.
        /// </summary>
        protected SparklineItemBase()
            : base()
        {
        }

        #endregion
    }
}
