using System;

namespace Telerik.Windows.Controls.Sparklines
{
    /// <summary>
    /// Represents a ColumnDataPoint
    /// </summary>
    public class ColumnDataPoint : VisualDataPoint
    {
        #region Ctor
        /// <summary>
        /// Initializes a new instance of the <see cref="ColumnDataPoint"/> class.
        /// </summary>
        public ColumnDataPoint()
            : base()
        {
            // NaN marks the column as not yet scaled until the first rescale sets real
            // coordinates.
            this.YTopPoint = double.NaN;
            this.YBottomPoint = double.NaN;
            this.XRelativePoint = double.NaN;
        }
        #endregion

        #region Public Members
        /// <summary>
        /// Gets or sets the yTopPoint.
        /// </summary>
        public double YTopPoint { get; set; }

        /// <summary>
        /// Gets or sets the yBottomPoint.
        /// </summary>
        public double YBottomPoint { get; set; }

        /// <summary>
        /// Gets or sets the xPoint.
        /// </summary>
        public double XRelativePoint { get; set; }

        /// <summary>
        /// Gets the YRelativeHeight determined by the points
        /// </summary>
        public double YRelativeHeight
        {
            get
            {
                return this.YTopPoint - this.YBottomPoint;
            }
        }

        internal override void OnXIndexChanged()
        {
            base.OnXIndexChanged();
            this.ReScaleTopBottomPoints();
        }

        /// <summary>
        /// This method is called when DataRange for the Point is changed
        /// </summary>
        protected override void OnDataRangeChanged()
        {
            this.ReScaleTopBottomPoints();
        }

        /// <summary>
        /// This method is called when YValue for the Point is changed
        /// </summary>
        protected override void OnDataValueChanged()
        {
            this.ReScaleTopBottomPoints();
        }

        private void ReScaleTopBottomPoints()
        {
            double yTop, yBottom;
            var xRange = this.XRange;
            // XRange is expected to be set before an index change reaches this method; the
            // relative X is the value's position within that range.
            this.XRelativePoint = xRange.ScaleToRange(this.XValue.Value);

            //ColumnDataPoint is empty, when YValue is null
            yTop = CalculateGivenYValue();

            //The XAxis is always the reference to the 0
            yBottom = CalculateZeroPointOrMin();

            // Top and bottom are ordered so a negative value draws downward from the baseline,
            // e.g. a baseline of 0.4 and a value at 0.1 give top 0.4 and bottom 0.1.
            this.YTopPoint = Math.Max(yTop, yBottom);
            this.YBottomPoint = Math.Min(yTop, yBottom);
        }

        private double CalculateGivenYValue()
        {
            // With a nonzero range an empty point falls back to full height 1.0; with a flat range
            // every nonzero value is also drawn at full height.
            double yTop = 1.0;

            if (this.YRange.Delta != 0)
            {
                if (this.YValue != null)
                {
                    yTop = this.YRange.ScaleToRange(this.YValue.Value);
                }
            }
            else if (this.YValue == 0.0 && this.YValue != null)
            {
                yTop = 0.0;
            }

            return yTop;
        }

        private double CalculateZeroPointOrMin()
        {
            double yBottom = 0.0;

            if (this.YRange.Delta != 0)
            {
                // The baseline is the zero line when the range crosses zero, the minimum for
                // all-positive data, and the maximum for all-negative data.
                if (this.YRange.Contains(0d))
                {
                    yBottom = this.YRange.ScaleToRange(0d);
                }
                else
                {
                    if (this.YRange.Min > 0)
                    {
                        yBottom = this.YRange.ScaleToRange(this.YRange.Min);
                    }
                    else
                    {
                        yBottom = this.YRange.ScaleToRange(this.YRange.Max);
                    }
                }
            }
            return yBottom;
        }

        #endregion


    }
}
