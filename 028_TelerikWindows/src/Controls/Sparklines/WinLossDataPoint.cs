using System;

namespace Telerik.Windows.Controls.Sparklines
{
	/// <summary>
	/// Win Loss datapoint gets different methods for updating.
	/// </summary>
    public class WinLossDataPoint : ColumnDataPoint
    {
        protected override void OnDataRangeChanged()
        {
            this.ReScaleTopBottomPoints();
        }

        protected override void OnDataValueChanged()
        {
            this.ReScaleTopBottomPoints();
        }

        private void ReScaleTopBottomPoints()
        {
            double rangeCenter = 0.5;
            // A null YValue matches none of these branches and leaves the bar at the centre line,
            // because rangeCenter stays 0.5, the same as the centre line below.
            if (this.YValue > 0 && this.YValue.HasValue)
            {
                // When all values are equal the scale cannot be used, so a positive bar is drawn
                // up to the top.
                if (this.YRange.Delta == 0)
                {
                    rangeCenter = 1;
                }
                else
                {
                    // Positive values always reach the range maximum, so every win bar has the
                    // same height whatever its size.
                    rangeCenter = this.YRange.ScaleToRange(this.YRange.Max);
                }
            }
            else if (this.YValue < 0 && this.YValue.HasValue)
            {
                if (this.YRange.Delta == 0)
                {
                    rangeCenter = 0;
                }
                else
                {
                    // Loss bars always reach the range minimum; this scales to 0 unless the range
                    // is empty.
                    rangeCenter = this.YRange.ScaleToRange(this.YRange.Min);
                }
            }
            else if (this.YValue == 0 && this.YValue.HasValue)
            {
                rangeCenter = 0.5;
            }

            // Bars grow up or down from a fixed centre line at half height, and Max/Min keep top
            // above bottom.
            double lineCenterY = 0.5;
            this.YTopPoint = Math.Max(rangeCenter, lineCenterY);
            this.YBottomPoint = Math.Min(rangeCenter, lineCenterY);
            // XValue must have a value here, otherwise .Value throws.
            this.XRelativePoint = this.XRange.ScaleToRange(this.XValue.Value);
        }
    }
}
