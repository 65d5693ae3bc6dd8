using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.ComponentModel;
using Telerik.Windows.Controls.TimeBar;

namespace Telerik.Windows.Controls.Timeline
{
    /// <summary>
    /// Implement the display of a highlight region for the <see cref="VirtualizingFlowLayoutPanel"/>.
    /// </summary>
    public class SelectionRegion : Control, ISelectionRegion
    {
        /// <summary>
        /// Identifies the <see cref="OriginPoint"/> property.
        /// </summary>
        public static readonly DependencyProperty OriginPointProperty;

        /// <summary>
        /// Identifies the <see cref="CurrentPoint"/> property.
        /// </summary>
        public static readonly DependencyProperty CurrentPointProperty;

        #region Constructors

        /// <summary>
        /// Initializes the <see cref="SelectionRegion"/> class. 
        /// </summary>
        static SelectionRegion()
        {
            OriginPointProperty = DependencyPropertyExtensions.Register(
                "OriginPoint", typeof(Point), typeof(SelectionRegion), new PropertyMetadata(
                    new PropertyChangedCallback(OnPointPropertyChanged)));
            CurrentPointProperty = DependencyPropertyExtensions.Register(
                "CurrentPoint", typeof(Point), typeof(SelectionRegion), new PropertyMetadata(
                    new PropertyChangedCallback(OnPointPropertyChanged)));

            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(SelectionRegion), new FrameworkPropertyMetadata(typeof(SelectionRegion)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SelectionRegion"/> class.
        /// </summary>
        public SelectionRegion()
        {
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets or sets the OriginPoint property. This dependency property indicates the OriginPoint property of SelectionRegion. 
        /// The value from which we start the horizontal/vertical selection.
        /// </summary>
        public Point OriginPoint
        {
            get { return (Point)this.GetValue(SelectionRegion.OriginPointProperty); }
            set { this.SetValue(SelectionRegion.OriginPointProperty, value); }
        }

        /// <summary>
        /// Gets or sets the CurrentPoint property. This dependency property indicates the CurrentPoint property of SelectionRegion.
        /// The value where the current horizontal/vertical selection currently ends.
        /// </summary>
        public Point CurrentPoint
        {
            get { return (Point)this.GetValue(SelectionRegion.CurrentPointProperty); }
            set { this.SetValue(SelectionRegion.CurrentPointProperty, value); }
        }
        #endregion

        #region Protected methods

        /// <summary>
        /// Overrides the behavior for Silverlight/WPF.
        /// </summary>
        [Description("Raises the E:System.Windows.FrameworkElement.Initialized event. This method is invoked whenever P:System.Windows.FrameworkElement.IsInitialized is set to true internally.")]
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // The default style key is set again on initialization so StyleManager themes resolve
            // this type's style.
            StyleManager.SetDefaultStyleKey(this, typeof(SelectionRegion));
        }
        #endregion

        private static void OnPointPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            (sender as SelectionRegion).InvalidatePanel();
        }

        private void InvalidatePanel()
        {
            // Only the nearest panel ancestor is invalidated; with none, a point change causes no
            // layout pass.
            Panel panel = this.GetParent<Panel>();
            if (panel != null)
            {
                panel.InvalidateMeasure();
            }
        }
    }
}
