using System.ComponentModel;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls.Sparklines;

namespace Telerik.Windows.Controls
{
	/// <summary>
	/// The sparkline that represents columns
	/// </summary>
	[TelerikToolboxCategoryAttribute("Visualization")]
	[TemplatePart(Name = "PART_IndicatorsContainer", Type = typeof(ColumnsContainer))]
    public class RadColumnSparkline : RadItemDrawnSparklineBase
    {
        /// <summary>
        /// Identifies the <see cref="ColumnWidthPercent"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ColumnWidthPercentProperty =
            DependencyProperty.Register("ColumnWidthPercent", typeof(double), typeof(RadColumnSparkline), new PropertyMetadata(0.9, OnColumnWidthPercentPropertyChanged));

        /// <summary>
        /// Identifies the <see cref="ColumnLayoutMode"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ColumnLayoutModeProperty =
            DependencyProperty.Register("ColumnLayoutMode", typeof(ColumnLayoutMode), typeof(RadColumnSparkline), new PropertyMetadata());

		static RadColumnSparkline()
        {
			DefaultStyleKeyProperty.OverrideMetadata(typeof(RadColumnSparkline), new FrameworkPropertyMetadata(typeof(RadColumnSparkline)));
        }

		/// <summary>
		/// Initializes a new instance of the <see cref="RadColumnSparkline"/> class.
		/// </summary>
		public RadColumnSparkline()
		{
		}

        #region public properties

        /// <summary>
        /// Gets or sets the ColumnWidthPercent
        /// </summary>
        [Description("Gets or sets the ColumnWidthPercent")]
        public double ColumnWidthPercent
        {
            get { return (double)GetValue(ColumnWidthPercentProperty); }
            set { SetValue(ColumnWidthPercentProperty, value); }
        }

        /// <summary>
        /// Gets or sets the ColumnLayoutMode
        /// </summary>
        [Description("Gets or sets the ColumnLayoutMode")]
        public ColumnLayoutMode ColumnLayoutMode
        {
            get
            {
                return (ColumnLayoutMode)GetValue(ColumnLayoutModeProperty);
            }
            set
            {
                SetValue(ColumnLayoutModeProperty, value);
            }
        }

        #endregion

        private Telerik.Windows.Controls.Sparklines.ColumnsPanel ColumnsPanel
        {
            get
            {
                if (this.IndicatorsContainer != null)
                {
                    // A template whose indicators container is not a ColumnsContainer makes the
                    // 'as' give null, and reading ColumnsPanel from it throws.
                    return ((this.IndicatorsContainer) as ColumnsContainer).ColumnsPanel;
                }

                return null;
            }
        }

		/// <summary>
		/// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
		/// </summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			var columnsPanel = this.ColumnsPanel;
			var dataPoints = this.VisualDataPoints;

			if (columnsPanel != null && dataPoints != null)
			{
				// The panel divides by this count, so it must be set again whenever the template
				// or the data change.
				columnsPanel.DataPointsCount = dataPoints.Count();
			}
		}

		internal override IDataPointsCollectionView<SparkDataPoint> GenerateDataPointsView(IEnumerable newSource)
		{
			// Column sparklines need ColumnDataPoint items, because ColumnsPanel only lays out
			// children whose DataContext is a ColumnDataPoint.
			return new DataPointsCollectionView<ColumnDataPoint>(newSource);
		}

		internal override void UpdateItemsPanelsZoomSettings()
        {
            base.UpdateItemsPanelsZoomSettings();

            Telerik.Windows.Controls.Sparklines.ColumnsPanel columnsPanel = this.ColumnsPanel;
            if (columnsPanel != null)
            {
                // The panel keeps its own copies of zoom, offset and virtualization, so they must
                // be pushed here before arrange.
                columnsPanel.IsVirtualizationEnabled = this.IsVirtualizationEnabled;
                columnsPanel.ZoomFactor = this.ZoomFactor;
                columnsPanel.PanelOffset = this.VisibleXRangeOrigin;
            }
        }

        protected override void UpdateItemsPanels()
        {
            Panel indicatorsPanels = this.ColumnsPanel;
			if (indicatorsPanels != null)
			{
				// Only arrange is invalidated, so column widths from the last measure pass are
				// kept while positions are recomputed.
				indicatorsPanels.InvalidateArrange();
			}
		}

		/// <summary>
		/// Indicates that <see cref="RadItemDrawnSparklineBase.Data"/> has changed. <seealso cref="RadItemDrawnSparklineBase.OnSourceChanged"/> for the distinction between these two.
		/// </summary>
		protected override void OnDataChanged()
		{
			base.OnDataChanged();

			Telerik.Windows.Controls.Sparklines.ColumnsPanel columnsPanel = this.ColumnsPanel;
			var dataPoints = this.VisualDataPoints;
			if (columnsPanel != null && dataPoints != null)
			{
				// The count is updated before the panel is invalidated so the arrange pass divides
				// by the new number of points.
				columnsPanel.DataPointsCount = dataPoints.Count();
				this.UpdateItemsPanels();
			}
		}

		protected override void OnVisibleDataChanged()
		{
			base.OnVisibleDataChanged();

			if (this.VisualDataPoints != null)
			{
				this.UpdateItemsPanels();
			}
		}

		[Description("Raises the E:System.Windows.FrameworkElement.Initialized event. This method is invoked whenever P:System.Windows.FrameworkElement.IsInitialized is set to true internally.")]
		protected override void OnInitialized(System.EventArgs e)
		{
			base.OnInitialized(e);
			StyleManager.SetDefaultStyleKey(this, typeof(RadColumnSparkline));
		}

		private static void OnColumnWidthPercentPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			RadColumnSparkline columnSparkline = sender as RadColumnSparkline;
			// This runs only on a change from the default, and a sender of another type would fail
			// here.
			columnSparkline.UpdateItemsPanels();
		}
    }
}
