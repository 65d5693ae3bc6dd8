using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Sparklines;

namespace Telerik.Windows.Controls
{
	/// <summary>
	/// AreaSparkline represents a special case of a Sparklines which are linear with two line areas filled.
	/// </summary>
	[TelerikToolboxCategoryAttribute("Visualization")]
	[StyleTypedProperty(Property = "NegativeAreaShapeStyle", StyleTargetType = typeof(Polyline))]
	[StyleTypedProperty(Property = "PositiveLineShapeStyle", StyleTargetType = typeof(Polyline))]
	[StyleTypedProperty(Property = "PositiveAreaShapeStyle", StyleTargetType = typeof(Polyline))]
	[StyleTypedProperty(Property = "NegativeLineShapeStyle", StyleTargetType = typeof(Polyline))]
	[TemplatePart(Name = "PART_IndicatorsContainer", Type = typeof(IndicatorsContainer))]
	public class RadAreaSparkline : RadLinearSparklineBase
	{
		/// <summary>
		/// Identifies the <see cref="BottomClipRect"/> property.
		/// </summary>
		public static readonly DependencyProperty BottomClipRectProperty = DependencyProperty.Register(
			"BottomClipRect",
			typeof(Rect),
			typeof(RadAreaSparkline),
			new PropertyMetadata(Rect.Empty));

        /// <summary>
        /// Identifies the <see cref="BottomLineVisibility"/> property.
        /// </summary>
		public static readonly DependencyProperty BottomLineVisibilityProperty = DependencyProperty.Register(
			"BottomLineVisibility",
			typeof(Visibility),
			typeof(RadAreaSparkline),
			new PropertyMetadata());

		/// <summary>
		/// Identifies the <see cref="NegativeAreaFill"/> property.
		/// </summary>
		public static readonly DependencyProperty NegativeAreaFillProperty = DependencyProperty.Register(
			"NegativeAreaFill",
			typeof(Brush),
			typeof(RadAreaSparkline),
			new PropertyMetadata());

		/// <summary>
		/// Identifies the <see cref="NegativeAreaStroke"/> property.
		/// </summary>
		public static readonly DependencyProperty NegativeAreaStrokeProperty = DependencyProperty.Register(
			"NegativeAreaStroke",
			typeof(Brush),
			typeof(RadAreaSparkline),
			new PropertyMetadata());

		/// <summary>
		/// Identifies the <see cref="PositiveAreaFill"/> property.
		/// </summary>
		public static readonly DependencyProperty PositiveAreaFillProperty = DependencyProperty.Register(
			"PositiveAreaFill",
			typeof(Brush),
			typeof(RadAreaSparkline),
			new PropertyMetadata());

		/// <summary>
		/// Identifies the <see cref="PositiveAreaStroke"/> property.
		/// </summary>
		public static readonly DependencyProperty PositiveAreaStrokeProperty = DependencyProperty.Register(
			"PositiveAreaStroke",
			typeof(Brush),
			typeof(RadAreaSparkline),
			new PropertyMetadata());

		/// <summary>
		/// Identifies the <see cref="TopClipRect"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty TopClipRectProperty = DependencyProperty.Register(
			"TopClipRect",
			typeof(Rect),
			typeof(RadAreaSparkline),
			new PropertyMetadata(Rect.Empty));

		/// <summary>
		/// Identifies the <see cref="TopLineVisibility" /> dependency property.
		/// </summary>
		public static readonly DependencyProperty TopLineVisibilityProperty = DependencyProperty.Register(
			"TopLineVisibility",
			typeof(Visibility),
			typeof(RadAreaSparkline),
			new PropertyMetadata());

		/// <summary>
		/// Identifies the <see cref="AreaPoints"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty AreaPointsProperty =
			DependencyProperty.Register("AreaPoints", typeof(PointCollection), typeof(RadAreaSparkline), new PropertyMetadata());

		/// <summary>
		/// Identifies the <see cref="PositiveAreaShapeStyle"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty PositiveAreaShapeStyleProperty =
			DependencyProperty.Register("PositiveAreaShapeStyle", typeof(Style), typeof(RadAreaSparkline), new PropertyMetadata());

		/// <summary>
		/// Identifies the <see cref="PositiveLineShapeStyle"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty PositiveLineShapeStyleProperty =
			DependencyProperty.Register("PositiveLineShapeStyle", typeof(Style), typeof(RadAreaSparkline), new PropertyMetadata());

		/// <summary>
		/// Identifies the <see cref="NegativeAreaShapeStyle"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty NegativeAreaShapeStyleProperty =
			DependencyProperty.Register("NegativeAreaShapeStyle", typeof(Style), typeof(RadAreaSparkline), new PropertyMetadata());

		/// <summary>
		/// Identifies the <see cref="NegativeLineShapeStyle"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty NegativeLineShapeStyleProperty =
			DependencyProperty.Register("NegativeLineShapeStyle", typeof(Style), typeof(RadAreaSparkline), new PropertyMetadata());

		static RadAreaSparkline()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(RadAreaSparkline), new FrameworkPropertyMetadata(typeof(RadAreaSparkline)));
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="RadAreaSparkline"/> class.
		/// </summary>
		public RadAreaSparkline()
		{
		}

		/// <summary>
		/// Gets or sets the negative value area fill
		/// </summary>
		[Description("Gets or sets the negative value area fill")]
		public Brush NegativeAreaFill
		{
			get
			{
				return (Brush)this.GetValue(NegativeAreaFillProperty);
			}
			set
			{
				this.SetValue(NegativeAreaFillProperty, value);
			}
		}

		/// <summary>
		/// Gets or sets the negative value line stroke
		/// </summary>
		[Description("Gets or sets the negative value line stroke")]
		public Brush NegativeAreaStroke
		{
			get
			{
				return (Brush)this.GetValue(NegativeAreaStrokeProperty);
			}
			set
			{
				this.SetValue(NegativeAreaStrokeProperty, value);
			}
		}

		/// <summary>
		/// Gets or sets the positive value area fill
		/// </summary>
		[Description("Gets or sets the positive value area fill")]
		public Brush PositiveAreaFill
		{
			get
			{
				return (Brush)this.GetValue(PositiveAreaFillProperty);
			}
			set
			{
				this.SetValue(PositiveAreaFillProperty, value);
			}
		}

		/// <summary>
		/// Gets or sets the positive value line stroke
		/// </summary>
		[Description("Gets or sets the positive value line stroke")]
		public Brush PositiveAreaStroke
		{
			get
			{
				return (Brush)this.GetValue(PositiveAreaStrokeProperty);
			}
			set
			{
				this.SetValue(PositiveAreaStrokeProperty, value);
			}
		}

		/// <summary>
		/// Gets or sets the NegativeAreaShapeStyle
		/// </summary>
		[Description("Gets or sets the NegativeAreaShapeStyle")]
		public Style NegativeAreaShapeStyle
		{
			get
			{
				return (Style)this.GetValue(NegativeAreaShapeStyleProperty);
			}
			set
			{
				this.SetValue(NegativeAreaShapeStyleProperty, value);
			}
		}

		/// <summary>
		/// Gets or sets the NegativeLineShapeStyle
		/// </summary>
		[Description("Gets or sets the NegativeLineShapeStyle")]
		public Style NegativeLineShapeStyle
		{
			get
			{
				return (Style)this.GetValue(NegativeLineShapeStyleProperty);
			}
			set
			{
				this.SetValue(NegativeLineShapeStyleProperty, value);
			}
		}

		/// <summary>
		/// Gets or sets the PositiveAreaShapeStyle
		/// </summary>
		[Description("Gets or sets the PositiveAreaShapeStyle")]
		public Style PositiveAreaShapeStyle
		{
			get
			{
				return (Style)this.GetValue(PositiveAreaShapeStyleProperty);
			}
			set
			{
				this.SetValue(PositiveAreaShapeStyleProperty, value);
			}
		}

		/// <summary>
		/// Gets or sets the PositiveLineShapeStyle
		/// </summary>
		[Description("Gets or sets the PositiveLineShapeStyle")]
		public Style PositiveLineShapeStyle
		{
			get
			{
				return (Style)this.GetValue(PositiveLineShapeStyleProperty);
			}
			set
			{
				this.SetValue(PositiveLineShapeStyleProperty, value);
			}
		}

		/// <summary>
		/// Gets the rectangle of the bottom clip geometry which represents the bottom area fill.
		/// </summary>
		public Rect BottomClipRect
		{
			get
			{
				return (Rect)this.GetValue(BottomClipRectProperty);
			}
			private set
			{
				this.SetValue(BottomClipRectProperty, value);
			}
		}

        /// <summary>
        /// Gets a <see cref="Visibility"/> value of the bottom line.
        /// </summary>
        public Visibility BottomLineVisibility
        {
            get
            {
                return (Visibility)this.GetValue(BottomLineVisibilityProperty);
            }

            private set
            {
                this.SetValue(BottomLineVisibilityProperty, value);
            }
        }

		/// <summary>
		/// Gets the rectangle of the top clip geometry.
		/// </summary>
		/// <value>The rectangle of the top clip geometry.</value>
		public Rect TopClipRect
		{
			get
			{
				return (Rect)this.GetValue(TopClipRectProperty);
			}

			private set
			{
				this.SetValue(TopClipRectProperty, value);
			}
		}

		/// <summary>
		/// Gets a <see cref="Visibility"/> value of the top line.
		/// </summary>
		public Visibility TopLineVisibility
		{
			get
			{
				return (Visibility)this.GetValue(TopLineVisibilityProperty);
			}

			private set
			{
				this.SetValue(TopLineVisibilityProperty, value);
			}
		}

		/// <summary>
		/// Gets the points used to construct the area geometry.
		/// </summary>
		/// <value>The area points.</value>
		public PointCollection AreaPoints
		{
			get
			{
				return (PointCollection)this.GetValue(AreaPointsProperty);
			}

			private set
			{
				this.SetValue(AreaPointsProperty, value);
			}
		}

		/// <summary>
		/// Raises the <see cref="FrameworkElement.Initialized"/> event. This method is invoked whenever <see cref="FrameworkElement.IsInitialized"/> is set to true internally.
		/// </summary>
		[Description("Raises the E:System.Windows.FrameworkElement.Initialized event. This method is invoked whenever P:System.Windows.FrameworkElement.IsInitialized is set to true internally.")]
		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);
			StyleManager.SetDefaultStyleKey(this, typeof(RadAreaSparkline));
		}

		/// <summary>
		/// Calculates the points of the sparkline.
		/// </summary>
		protected override void SynchronizePoints()
		{
			base.SynchronizePoints();

			PointCollection newPoints = this.LinePoints;
			// Points are added only when data exist; with no data AreaPoints is LinePoints as it
			// stands.
			if (this.VisualDataPoints != null && this.VisualDataPoints.Count() > 0)
			{
				// The extra points change LinePoints itself, because newPoints is the same
				// collection, not a copy.
				this.CalculateAreaPoints(newPoints);
			}

			// AreaPoints then refers to the same collection as LinePoints.
			this.AreaPoints = newPoints;
		}

		/// <summary>
		/// Updates the visibility of the top and bottom lines.
		/// </summary>
		protected override void UpdateLineVisibility()
		{
			// One point cannot form a line, so both lines are hidden and the clip rectangles keep
			// their old values.
			if (this.LinePoints.Count < 2)
			{
				this.TopLineVisibility = Visibility.Collapsed;
				this.BottomLineVisibility = Visibility.Collapsed;

				return;
			}

			// All data at or above the axis origin: only the top line shows and it needs no clip.
			if (this.YRange.Max > this.AxisOriginValue && this.YRange.Min >= this.AxisOriginValue)
			{
				this.TopLineVisibility = Visibility.Visible;
				this.BottomLineVisibility = Visibility.Collapsed;
				this.TopClipRect = Rect.Empty;

				return;
			}

			// All data at or below the axis origin: only the bottom line shows, unclipped.
			if (this.YRange.Max <= this.AxisOriginValue && this.YRange.Min < this.AxisOriginValue)
			{
				this.TopLineVisibility = Visibility.Collapsed;
				this.BottomLineVisibility = Visibility.Visible;
				this.BottomClipRect = Rect.Empty;

				return;
			}

			// Both lines are visible
			this.TopLineVisibility = Visibility.Visible;
			this.BottomLineVisibility = Visibility.Visible;

			// The data cross the origin, so the control is split at the origin's screen y; with
			// height 100 and the origin at 0.25 of the range, the split lies at y = 75.
			double clipRangeY = this.ActualHeight - (this.ActualHeight * this.YRange.ScaleToRange(this.AxisOriginValue));
			this.TopClipRect = new Rect(0, 0, this.ActualWidth, clipRangeY);
			// The bottom height equals ActualHeight minus clipRangeY, so the two rectangles meet
			// exactly and together cover the control.
			this.BottomClipRect = new Rect(0, clipRangeY, this.ActualWidth, this.ActualHeight * this.YRange.ScaleToRange(this.AxisOriginValue));
		}

		/// <summary>
		/// Closes the line into an area by adding baseline points below the first and last X; it
		/// expects at least one visual data point.
		/// </summary>
		private void CalculateAreaPoints(PointCollection newPoints)
		{
			var verticalPositions = this.VisualDataPoints;
			double controlActualWidth = this.ActualWidth * this.ZoomFactor;
			// X uses the zoomed width shifted by the visible origin, so the area follows the line
			// while zooming and panning.
			var x1 = controlActualWidth * (this.XRange.ScaleToRange(verticalPositions.First().XValue.Value) - this.VisibleXRangeOrigin);
			var x2 = controlActualWidth * (this.XRange.ScaleToRange(verticalPositions.Last().XValue.Value) - this.VisibleXRangeOrigin);
			double yPos;
			// All data above the origin: the area is filled down to the data minimum, which is the
			// bottom edge, not to the origin.
			if (this.YRange.Max > this.AxisOriginValue && this.YRange.Min >= this.AxisOriginValue)
			{
				yPos = this.ActualHeight - (this.ActualHeight * this.YRange.ScaleToRange(this.YRange.Min));
			}
			else if (this.YRange.Max <= this.AxisOriginValue && this.YRange.Min < this.AxisOriginValue)
			{
				// All data below the origin: the area is filled up to the data maximum, which is
				// the top edge.
				yPos = this.ActualHeight - (this.ActualHeight * this.YRange.ScaleToRange(this.YRange.Max));
			}
			else
			{
				yPos = this.ActualHeight - (this.ActualHeight * this.YRange.ScaleToRange(this.AxisOriginValue));
			}

			var x1yPos = new Point(x1, yPos);
			var x2yPos = new Point(x2, yPos);
			// The end point is added before the start point is inserted, so indexes taken at the
			// start stay correct and the polygon runs start, line, end.
			newPoints.Add(x2yPos);
			newPoints.Insert(0, x1yPos);
		}
	}
}
