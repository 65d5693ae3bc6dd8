/*
 * UI Automation peers for sparklines. The control reports itself as an Image, and each drawn point
 * reports as a Custom element. A point's name joins a kind label with the point's X and Y values.
 * The point subclasses change only that label, so one point can read, for example, "High point: 3,
 * 12.5".
 */
namespace Telerik.Windows.Automation.Peers
{
    using System.Globalization;
    using System.Windows;
    using System.Windows.Automation.Peers;
    using Telerik.Windows.Controls.Sparklines;

    /// <summary>
    /// Exposes a sparkline to UI Automation as an image.
    /// </summary>
    public class RadSparklineBaseAutomationPeer : FrameworkElementAutomationPeer
    {
        public RadSparklineBaseAutomationPeer(RadSparklineBase owner)
            : base(owner)
        {
        }

        protected override string GetClassNameCore()
        {
            // Uses the runtime type, so a subclass of the sparkline reports its own class name.
            return this.Owner.GetType().Name;
        }

        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.Image;
        }
    }

    /// <summary>
    /// Exposes one drawn sparkline point; its name tells the point's kind and values.
    /// </summary>
    public class SparklinePointAutomationPeer : FrameworkElementAutomationPeer
    {
        public SparklinePointAutomationPeer(SparklineItemBase owner)
            : base(owner)
        {
        }

        /// <summary>
        /// The label that starts the point's name. Each subclass overrides only this.
        /// </summary>
        protected virtual string PointKind
        {
            get { return "Point"; }
        }

        protected override string GetClassNameCore()
        {
            return this.Owner.GetType().Name;
        }

        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.Custom;
        }

        protected override string GetNameCore()
        {
            // The point's values come from the element's DataContext. When that is not a
            // SparkDataPoint, the name is the kind label alone.
            SparkDataPoint point = ((FrameworkElement)this.Owner).DataContext as SparkDataPoint;
            if (point == null)
            {
                return this.PointKind;
            }

            // Formatting follows the current culture. Under a German culture, X 2 and Y 3.5 give
            // "Point: 2, 3,5".
            return string.Format(CultureInfo.CurrentCulture, "{0}: {1}, {2}", this.PointKind, point.XValue, point.YValue);
        }
    }

    /// <summary>
    /// The five point-kind peers below differ only in their label.
    /// </summary>
    public class SparklineFirstPointAutomationPeer : SparklinePointAutomationPeer
    {
        public SparklineFirstPointAutomationPeer(SparklineItemBase owner) : base(owner)
        {
        }

        protected override string PointKind { get { return "First point"; } }
    }

    public class SparklineLastPointAutomationPeer : SparklinePointAutomationPeer
    {
        public SparklineLastPointAutomationPeer(SparklineItemBase owner) : base(owner)
        {
        }

        protected override string PointKind { get { return "Last point"; } }
    }

    public class SparklineHighPointAutomationPeer : SparklinePointAutomationPeer
    {
        public SparklineHighPointAutomationPeer(SparklineItemBase owner) : base(owner)
        {
        }

        protected override string PointKind { get { return "High point"; } }
    }

    public class SparklineLowPointAutomationPeer : SparklinePointAutomationPeer
    {
        public SparklineLowPointAutomationPeer(SparklineItemBase owner) : base(owner)
        {
        }

        protected override string PointKind { get { return "Low point"; } }
    }

    public class SparklineNegativePointAutomationPeer : SparklinePointAutomationPeer
    {
        public SparklineNegativePointAutomationPeer(SparklineItemBase owner) : base(owner)
        {
        }

        protected override string PointKind { get { return "Negative point"; } }
    }
}
