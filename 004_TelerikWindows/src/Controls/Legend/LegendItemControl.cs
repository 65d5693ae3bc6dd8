using System.ComponentModel;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Telerik.Windows.Automation.Peers;
using Telerik.Windows.Controls.ChartView;

namespace Telerik.Windows.Controls.Legend
{
    /// <summary>
    /// Represents an item inside a <see cref="RadLegend"/>.
    /// </summary>
    [TelerikToolboxCategory("Visualization")]
	public class LegendItemControl : ContentControl
	{
        #region Internal fields

        /// <summary>
        /// Names of the visual states, which a template is expected to define.
        /// </summary>
        internal const string NormalVisualStateName = "Normal";
        internal const string HighlightedVisualStateName = "Highlighted";
        internal const string FadedVisualStateName = "Faded";

        #endregion

        #region Fields

#pragma warning disable 108 // ignore the base class missing a 'new' keyword

        /// <summary>
        /// Identifies the <see cref="IsHovered"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsHoveredProperty = DependencyProperty.Register("IsHovered", typeof(bool), typeof(LegendItemControl), new PropertyMetadata());

        /// <summary>
        /// Identifies the <see cref="VisualState"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty VisualStateProperty = DependencyProperty.Register("VisualState", typeof(string), typeof(LegendItemControl), new PropertyMetadata(VisualStateChanged));

        /// <summary>
        /// Identifies <see cref="DefaultMarkerGeometryProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty DefaultMarkerGeometryProperty = DependencyProperty.Register("DefaultMarkerGeometry", typeof(Geometry), typeof(LegendItemControl), new PropertyMetadata(DefaultMarkerGeometryChanged));

        /// <summary>
        /// Identifies <see cref="MarkerGeometryProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MarkerGeometryProperty = DependencyProperty.Register("MarkerGeometry", typeof(Geometry), typeof(LegendItemControl), new PropertyMetadata(MarkerGeometryChanged));

        /// <summary>
        /// Read-only, and kept equal to MarkerGeometry when that is set, otherwise to
        /// DefaultMarkerGeometry.
        /// </summary>
        private static readonly DependencyPropertyKey ActualMarkerGeometryPropertyKey = DependencyPropertyExtensions.RegisterReadOnly("ActualMarkerGeometry", typeof(Geometry), typeof(LegendItemControl), new PropertyMetadata());

        /// <summary>
        /// Identifies <see cref="ActualMarkerGeometryProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ActualMarkerGeometryProperty = ActualMarkerGeometryPropertyKey.DependencyProperty;
#pragma warning restore 108

        #endregion

        /// <summary>
        /// Initializes static members of the <see cref="LegendItemControl"/> class.
        /// </summary>
		static LegendItemControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LegendItemControl), new FrameworkPropertyMetadata(typeof(LegendItemControl)));
        }

        #region Properties

        /// <summary>
        /// Gets or sets a value indicating whether this item is hovered.
        /// </summary>
        [Description("Gets or sets a value indicating whether this item is hovered.")]
        public bool IsHovered
        {
            get
            {
                return (bool)this.GetValue(IsHoveredProperty);
            }
            set
            {
                this.SetValue(IsHoveredProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the name of the visual state.
        /// </summary>
        [Description("Gets or sets the name of the visual state.")]
        public string VisualState
        {
            get
            {
                return (string)this.GetValue(VisualStateProperty);
            }
            set
            {
                this.SetValue(VisualStateProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the default Geometry of the marker.
        /// </summary>
        [Description("Gets or sets the default Geometry of the marker.")]
        public Geometry DefaultMarkerGeometry
        {
            get
            {
                return (Geometry)this.GetValue(DefaultMarkerGeometryProperty);
            }
            set
            {
                this.SetValue(DefaultMarkerGeometryProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the Geometry of the marker.
        /// </summary>
        [Description("Gets or sets the Geometry of the marker.")]
        public Geometry MarkerGeometry
        {
            get
            {
                return (Geometry)this.GetValue(MarkerGeometryProperty);
            }
            set
            {
                this.SetValue(MarkerGeometryProperty, value);
            }
        }

        /// <summary>
        /// Gets the actual Geometry of the marker. If the MarkerGeometry property is not null, the value of this property is the same as the MarkerGeometry property. Otherwise the value of this property is the same as the value of the DefaultMarkerGeometry property.
        /// </summary>
        [Description("Gets the actual Geometry of the marker. If the MarkerGeometry property is not null, the value of this property is the same as the MarkerGeometry property. Otherwise the value of this property is the same as the value of the DefaultMarkerGeometry property.")]
        public Geometry ActualMarkerGeometry
        {
            get
            {
                return (Geometry)this.GetValue(ActualMarkerGeometryProperty);
            }
        }

        #endregion

        #region Overriden methods

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            this.IsHovered = true;
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            this.IsHovered = false;
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new LegendItemControlAutomationPeer(this);
        }

        #endregion

        #region Static methods

		private static void VisualStateChanged(DependencyObject target, DependencyPropertyChangedEventArgs args)
		{
            LegendItemControl control = (LegendItemControl)target;
            // A null or non-string value falls back to the Normal state; a name the template lacks
            // is ignored by the visual state manager.
            string state = (args.NewValue as string) ?? LegendItemControl.NormalVisualStateName;
            VisualStateManager.GoToState(control, state, true);
        }

        /// <summary>
        /// A change to either geometry recomputes the actual geometry, so it stays in step whatever
        /// order the two are set in.
        /// </summary>
        private static void DefaultMarkerGeometryChanged(DependencyObject target, DependencyPropertyChangedEventArgs args)
        {
            LegendItemControl control = (LegendItemControl)target;
            control.UpdateActualMarkerGeometry();
        }

        private static void MarkerGeometryChanged(DependencyObject target, DependencyPropertyChangedEventArgs args)
        {
            LegendItemControl control = (LegendItemControl)target;
            control.UpdateActualMarkerGeometry();
        }

        #endregion

        #region Method

        private void UpdateActualMarkerGeometry()
        {
            // MarkerGeometry wins whenever it is not null; clearing it falls back to the default
            // geometry.
            if (this.MarkerGeometry != null)
            {
                this.SetValue(ActualMarkerGeometryPropertyKey, this.MarkerGeometry);
            }
            else
            {
                this.SetValue(ActualMarkerGeometryPropertyKey, this.DefaultMarkerGeometry);
            }
        }

        #endregion
    }
}
