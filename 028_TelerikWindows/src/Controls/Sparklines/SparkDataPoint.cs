using System;
using System.ComponentModel;
using Telerik.Windows.Data;

namespace Telerik.Windows.Controls.Sparklines
{
    /// <summary>
    /// Represents a spark data point.
    /// </summary>
    public abstract class SparkDataPoint : DataItemBase, IComparable, IComparable<double>, IComparable<long>, IComparable<SparkDataPoint>
    {
        internal const string XValuePropertyName = "XValue";
        internal const string YValuePropertyName = "YValue";
        private const string XRangePropertyName = "XRange";
        private const string YRangePropertyName = "YRange";
        private const string EmptyPointBehaviorPropertyName = "EmptyPointBehavior";
        private string xValuePath;
        private string yValuePath;
        private DataRange xRange = DataRange.EmptyRange;
        private DataRange yRange = DataRange.EmptyRange;
        private EmptyPointBehavior emptyPointBehavior;
        private bool xValueCached;
        private bool yValueCached;
        private double? xValue;
        private double? yValue;
        private bool isEmpty;
        private int xIndex;

        #region Ctor

        /// <summary>
        /// Initializes a new instance of the SparkDataPoint class. 
        /// </summary>
        protected SparkDataPoint()
        {
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Gets or sets the x-coordinate path.
        /// </summary>
        public string XValuePath
        {
            get
            {
                return this.xValuePath;
            }
            set
            {
                if (this.xValuePath == value)
                {
                    return;
                }

                // The cache is invalidated before the registration change, so the next XValue read
                // resolves through the new path.
                this.xValueCached = false;

                this.UpdatePropertyRegistration(this.xValuePath, value, XValuePropertyName);

                this.xValuePath = value;
            }
        }

        /// <summary>
        /// Gets the x-coordinate of the data point.
        /// </summary>
        public double? XValue
        {
            get
            {
                if (!this.xValueCached)
                {
                    // Without a path, or when the path value is neither numeric nor a DateTime, X
                    // falls back to the point's index.
                    double? xValue = this.XIndex;
                    bool isDateTime = false;

                    if (!string.IsNullOrEmpty(this.XValuePath))
                    {
                        var value = this.GetValue(this.XValuePath);
                        if (value != null && value.GetType().IsNumericType())
                        {
                            xValue = Convert.ToDouble(value);
                        }
                        else if (value is DateTime)
                        {
                            // DateTime values are stored as ticks so they can be scaled like any
                            // other number, and IsDateTimePoint records this.
                            xValue = ((DateTime)value).Ticks;
                            isDateTime = true;
                        }
                    }

                    this.xValue = xValue;
                    this.xValueCached = true;
                    this.IsDateTimePoint = isDateTime;
                }

                return this.xValue;
            }
        }

        /// <summary>
        /// Gets or sets the y-coordinate path.
        /// </summary>
        public string YValuePath
        {
            get
            {
                return this.yValuePath;
            }
            set
            {
                if (this.yValuePath == value)
                {
                    return;
                }

                this.yValueCached = false;
                this.UpdatePropertyRegistration(this.yValuePath, value, YValuePropertyName);

                this.yValuePath = value;
            }
        }

        /// <summary>
        /// Gets the y-coordinate of the data point.
        /// </summary>
        public double? YValue
        {
            get
            {
                if (!this.yValueCached)
                {
                    double? yValue;
                    // Any value that is not numeric, including a missing path, gives a null
                    // YValue, and the point is then treated as empty.
                    var value = this.GetValue(this.YValuePath);

                    if (value != null && value.GetType().IsNumericType())
                    {
                        yValue = Convert.ToDouble(value);
                    }
                    else
                    {
                        yValue = null;
                    }

                    bool isEmpty = CheckIsEmpty(yValue);

                    // With ShowAsZero an empty point reports 0, but IsEmpty still records that it
                    // had no value.
                    this.yValue = this.EmptyPointBehavior == EmptyPointBehavior.ShowAsZero &&
                                  isEmpty ? 0.0 : yValue;

                    this.IsEmpty = isEmpty;
                    this.yValueCached = true;
                }

                return this.yValue;
            }
        }

        internal bool IsDateTimePoint { get; private set; }

        internal EmptyPointBehavior EmptyPointBehavior
        {
            get
            {
                return this.emptyPointBehavior;
            }
            set
            {
                if (value == this.emptyPointBehavior)
                {
                    return;
                }

                // The cached Y depends on this behaviour, so it has to be read again on next
                // access.
                this.yValueCached = false;
                this.emptyPointBehavior = value;
                this.OnPropertyChanged(EmptyPointBehaviorPropertyName);
            }
        }

        internal bool IsEmpty
        {
            get
            {
                if (!this.yValueCached)
                {
                    // Reading YValue refills the cache and sets isEmpty itself.
                    var yValue = this.YValue;
                }

                return this.isEmpty;
            }

            set
            {
                this.isEmpty = value;
            }
        }

        internal int XIndex
        {
            get
            {
                return this.xIndex;
            }
            set
            {
                // X falls back to the index, so any index change invalidates the cached X value.
                this.xValueCached = false;

                this.xIndex = value;
                this.OnXIndexChanged();
            }
        }

        internal DataRange XRange
        {
            get
            {
                return this.xRange;
            }
            set
            {
                if (value == this.xRange)
                {
                    return;
                }

                this.xRange = value;
                this.OnPropertyChanged(XRangePropertyName);
            }
        }

        internal DataRange YRange
        {
            get
            {
                return this.yRange;
            }
            set
            {
                if (value == this.yRange)
                {
                    return;
                }

                this.yRange = value;
                this.OnPropertyChanged(YRangePropertyName);
            }
        }       

        #endregion Public properties

        #region Overriden operators

        /// <summary>
        /// Implements equality operator.
        /// </summary>
        /// <param name="sparkDataPoint1">First spark data point.</param>
        /// <param name="sparkDataPoint2">Second spark data point.</param>
        /// <returns>Result of equality.</returns>
        public static bool operator ==(SparkDataPoint sparkDataPoint1, SparkDataPoint sparkDataPoint2)
        {
            if (object.Equals(sparkDataPoint1, null))
            {
                return object.Equals(sparkDataPoint2, null);
            }

            // The left-hand instance's Equals decides the result, so an X, Y and DataItem
            // comparison is used instead of reference identity.
            return sparkDataPoint1.Equals(sparkDataPoint2);
        }

        /// <summary>
        /// Implements inequality operator.
        /// </summary>
        /// <param name="sparkDataPoint1">First value.</param>
        /// <param name="sparkDataPoint2">Second value.</param>
        /// <returns>Result of inequality.</returns>
        public static bool operator !=(SparkDataPoint sparkDataPoint1, SparkDataPoint sparkDataPoint2)
        {
            return !(sparkDataPoint1 == sparkDataPoint2);
        }

        /// <summary>
        /// Implements less than operator.
        /// </summary>
        /// <param name="sparkDataPoint1">First value.</param>
        /// <param name="sparkDataPoint2">Second value.</param>
        /// <returns>Result of inequality.</returns>
        public static bool operator <(SparkDataPoint sparkDataPoint1, SparkDataPoint sparkDataPoint2)
        {
            var result = sparkDataPoint1.CompareTo(sparkDataPoint2);
            return result < 0;
        }

        /// <summary>
        /// Implements greater than operator.
        /// </summary>
        /// <param name="sparkDataPoint1">First value.</param>
        /// <param name="sparkDataPoint2">Second value.</param>
        /// <returns>Result of inequality.</returns>
        public static bool operator >(SparkDataPoint sparkDataPoint1, SparkDataPoint sparkDataPoint2)
        {
            var result = sparkDataPoint1.CompareTo(sparkDataPoint2);
            return result > 0;
        }

        /// <summary>
        /// Indicated whether the current object is equal to another object of the same type.
        /// </summary>
        /// <param name="obj">An object to compare with this object.</param>
        /// <returns>True if the current object is equal to the other parameter; false otherwise.</returns>
        public override bool Equals(object obj)
        {
            SparkDataPoint sparkDataPointRef = obj as SparkDataPoint;
            // Equality needs X, Y and DataItem to match, while GetHashCode uses only DataItem, so
            // equal points always share a hash code.
            return !object.Equals(sparkDataPointRef, null) && object.Equals(this.XValue, sparkDataPointRef.XValue) && object.Equals(this.YValue, sparkDataPointRef.YValue) && object.Equals(this.DataItem, sparkDataPointRef.DataItem);
        }

        /// <summary>
        /// Returns the hash code of the underlying data item.
        /// </summary>
        /// <returns>Hash code.</returns>
        public override int GetHashCode()
        {
            if (this.DataItem != null)
            {
                return this.DataItem.GetHashCode();
            }

            // Points without a data item all hash to 0.
            return 0;
        }

        /// <summary>
        /// Compares the current instance with another object of the same type and returns an integer 
        /// that indicates whether the current instance precedes, follows, or occurs in the same 
        /// position in the sort order as the other object. 
        /// </summary>
        /// <param name="obj">Object to compare with this instance.</param>
        /// <returns>A value that indicates the relative order of the objects being compared.</returns>
        public int CompareTo(object obj)
        {
            if (obj is long)
            {
                return this.CompareTo((long)obj);
            }
            if (obj is double)
            {
                return this.CompareTo((double)obj);
            }

            if (obj is SparkDataPoint)
            {
                return this.CompareTo((SparkDataPoint)obj);
            }

            // A null argument reaches obj.GetType() and throws there instead of producing this
            // message.
            throw new ArgumentException("SparkDataPoint instance cannot be compared to an object of type {0}.", obj.GetType().FullName);
        }

        /// <summary>
        /// Compares the current instance with another double and returns an integer
        /// that indicates whether the current instance precedes, follows, or occurs in the same
        /// position in the sort order as the other one.
        /// </summary>
        /// <param name="other">A double to compare with this instance.</param>
        /// <returns>A value that indicates the relative order of the objects being compared.</returns>
        public int CompareTo(double other)
        {
            // Comparisons read XValue.Value directly and so depend on XValue never being null; the
            // getter always produces an index or a parsed value.
            var thisValue = this.XValue.Value;
            return thisValue.CompareTo(other);
        }

        /// <summary>
        /// Compares the current instance with another long and returns an integer 
        /// that indicates whether the current instance precedes, follows, or occurs in the same 
        /// position in the sort order as the other one. 
        /// </summary>
        /// <param name="other">An long to compare with this instance.</param>
        /// <returns>A value that indicates the relative order of the objects being compared.</returns>
        public int CompareTo(long other)
        {
            var thisValue = (double)this.XValue.Value;
            return thisValue.CompareTo(other);
        }

        /// <summary>
        /// Compares the current instance with another SparkDataPoint and returns an integer 
        /// that indicates whether the current instance precedes, follows, or occurs in the same 
        /// position in the sort order as the other SparkDataPoint. 
        /// </summary>
        /// <param name="other">A SparkDataPoint to compare with this instance.</param>
        /// <returns>A value that indicates the relative order of the objects being compared.</returns>
        public int CompareTo(SparkDataPoint other)
        {
            var thisValue = this.XValue.Value;
            return thisValue.CompareTo(other.XValue.Value);
        }

        #endregion

        internal virtual void OnXIndexChanged()
        {
        }

        #region Protected methods

        /// <summary>
        /// Called when either XRange or YRange is changed.
        /// </summary>
        protected virtual void OnDataRangeChanged()
        {
        }

        /// <summary>
        /// Called when either XValue or YValue is changed.
        /// </summary>
        protected virtual void OnDataValueChanged()
        {
        }

        /// <summary>
        /// Handles changes made to a property of any child objects of this instance.
        /// Alerts any listeners for a refresh that this instance has been changed internally.
        /// </summary>
        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            string propertyName = args.PropertyName;

            bool isXValueChanged = propertyName == XValuePropertyName;
            bool isValueChanged = propertyName == YValuePropertyName;
            bool isEmptyPointBehaviorChanged = propertyName == EmptyPointBehaviorPropertyName;

            if (isXValueChanged)
            {
                // An X change only touches the X cache, while a Y or behaviour change resets the Y
                // cache so the next read reparses it.
                this.xValueCached = false;
            }
            else if (isValueChanged || isEmptyPointBehaviorChanged)
            {
                this.yValueCached = false;
            }

            if (propertyName == XRangePropertyName || propertyName == YRangePropertyName)
            {
                this.OnDataRangeChanged();
            }

            if (isXValueChanged || isValueChanged || isEmptyPointBehaviorChanged)
            {
                this.OnDataValueChanged();
            }

            base.OnPropertyChanged(sender, args);
        }        

        #endregion
        private static bool CheckIsEmpty(object value)
        {
            // Both null and NaN count as empty, so NaN data is handled the same way as a missing
            // value.
            return value == null || (value is double && double.IsNaN((double)value));
        }
    }
}
