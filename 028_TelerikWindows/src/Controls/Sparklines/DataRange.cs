/*
 * Holds a min and max pair and maps values into a 0..1 fraction of that span, which callers
 * multiply by a pixel height or width. The constructor stores both values as given, with no
 * ordering check.
 */
namespace Telerik.Windows.Controls.Sparklines
{
    internal struct DataRange
    {
        private double max;
        private double min;

        public DataRange(double min, double max)
        {
            this.min = min;
            this.max = max;
        }

        public static DataRange EmptyRange
        {
            get
            {
                // With NaN bounds, Contains returns false for every value and ScaleToRange returns
                // 0.5.
                return new DataRange(double.NaN, double.NaN);
            }
        }

        public double Delta
        {
            get
            {
                return this.max - this.min;
            }
        }

        public double Max
        {
            get
            {
                return this.max;
            }
        }

        public double Min
        {
            get
            {
                return this.min;
            }
        }

        public static bool operator ==(DataRange range1, DataRange range2)
        {
            return range1.min == range2.min && range1.max == range2.max;
        }

        public static bool operator !=(DataRange range1, DataRange range2)
        {
            return !(range1 == range2);
        }

        public bool Contains(double value)
        {
            return value >= this.Min && value <= this.Max;
        }

        public override bool Equals(object obj)
        {
            if (obj == null || !(obj is DataRange))
            {
                return false;
            }

            var other = (DataRange)obj;
            return this == other;
        }

        public override int GetHashCode()
        {
            return this.min.GetHashCode() ^ this.max.GetHashCode();
        }

        /// <summary>
        /// For min 10 and max 30, the point 25 gives 15 / 20 = 0.75; values outside the range give
        /// results below 0 or above 1. A zero or NaN span yields 0.5, which centres the value.
        /// </summary>
        public double ScaleToRange(double point)
        {
            if (this.Delta == 0 || double.IsNaN(this.Delta))
            {
                return 0.5;
            }

            return (point - this.Min) / this.Delta;
        }
    }
}
