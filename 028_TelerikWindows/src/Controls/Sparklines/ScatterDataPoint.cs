namespace Telerik.Windows.Controls.Sparklines
{
    /// <summary>
    /// Represents the sparkline data points for the scatter sparkline.
    /// </summary>
    public class ScatterDataPoint : VisualDataPoint
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ScatterDataPoint"/> class.
        /// </summary>
        public ScatterDataPoint()
        {
            // NaN marks the point as not yet scaled, until ReScaleRelativePoint runs with a value
            // and a range.
            this.YRelativePoint = double.NaN;
            this.XRelativePoint = double.NaN;
        }

        /// <summary>
        /// Gets or sets the Y relative point.
        /// </summary>
        public double YRelativePoint
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the X relative point.
        /// </summary>
        public double XRelativePoint
        {
            get;
            set;
        }

        internal override void OnXIndexChanged()
        {
            base.OnXIndexChanged();
            // A new X index can change the point's scaling, so both relative coordinates are
            // recomputed.
            this.ReScaleRelativePoint();
        }

        /// <summary>
        /// This method is called when the data range changes and is the method responsible
        /// for updating the values depending on the range changes.
        /// </summary>
        protected override void OnDataRangeChanged()
        {
            this.ReScaleRelativePoint();
        }

        /// <summary>
        /// This method is called when the data value changes and is the method responsible for
        /// updating the values depending on the value changes.
        /// </summary>
        protected override void OnDataValueChanged()
        {
            this.ReScaleRelativePoint();
        }

        /// <summary>
        /// Calculate the relative values of the X and Y axis points.
        /// </summary>
        private void ReScaleRelativePoint()
        {
            // A null value is skipped, so the previous relative value is kept (NaN for a new
            // point).
            if (this.YValue != null)
            {
                DataRange yRange = this.YRange;
                // The result is the value's position within yRange, with 0 at the minimum and 1 at
                // the maximum, which ScatterPanel turns into pixels.
                this.YRelativePoint = yRange.ScaleToRange((double)this.YValue);
            }

            if (this.XValue != null)
            {
                DataRange xRange = this.XRange;
                this.XRelativePoint = xRange.ScaleToRange((double)this.XValue);
            }
        }
    }
}
