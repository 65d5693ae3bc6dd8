/*
 * A RadRadioButton that also carries a Geometry value, which its template can draw. The static
 * constructor and OnInitialized both point styling at this type, so the control finds its own
 * default style both through WPF's DefaultStyleKey lookup and through Telerik's StyleManager. Two
 * visibility properties remain as instance dependency properties, marked obsolete in favour of the
 * GeometryButtons attached properties.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


namespace Telerik.Windows.Controls.Diagrams.Extensions
{
    /// <summary> A RadioButton featuring customizeable Geometry.
    /// </summary>
    public class RadGeometryRadioButton : RadRadioButton, IGeometryButton
    {
        #region Dependency properties

        /// <summary>
        /// No metadata is supplied, so an unset Geometry is null and changes trigger no callback.
        /// </summary>
        public static readonly DependencyProperty GeometryProperty = DependencyProperty.Register(
            "Geometry", 
            typeof(Geometry), 
            typeof(RadGeometryRadioButton), 
            null);

        /// <summary>
        /// Registered on this type, separate from GeometryButtons.EllipseVisibilityProperty; a
        /// value set on one is never seen through the other.
        /// </summary>
        [Obsolete("use the extensions:GeometryButtons.EllipseVisibility attached property.")]
        public static readonly DependencyProperty EllipseVisibilityProperty = DependencyProperty.Register(
            "EllipseVisibility", 
            typeof(Visibility), 
            typeof(RadGeometryRadioButton), 
            null);

        [Obsolete("use the extensions:GeometryButtons.GeometryVisibility attached property.")]
        public static readonly DependencyProperty GeometryVisibilityProperty = DependencyProperty.Register(
            "GeometryVisibility", 
            typeof(Visibility), 
            typeof(RadGeometryRadioButton), 
            null);

        #endregion

        /// <summary>
        /// Initializes the <see cref="RadGeometryRadioButton" /> class.
        /// </summary>
        static RadGeometryRadioButton()
        {
            // Without this override, WPF would resolve the implicit style for RadRadioButton and
            // the control would not get its own template.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(RadGeometryRadioButton), 
                new FrameworkPropertyMetadata(typeof(RadGeometryRadioButton)));
        }
        
        #region Properties

        public Geometry Geometry
        {
            get
            {
                return (Geometry)this.GetValue(GeometryProperty);
            }

            set
            {
                this.SetValue(GeometryProperty, value);
            }
        }

        [Obsolete("use the extensions:GeometryButtons.EllipseVisibility attached property.")]
        public Visibility EllipseVisibility
        {
            get
            {
                return (Visibility)this.GetValue(EllipseVisibilityProperty);
            }

            set
            {
                this.SetValue(EllipseVisibilityProperty, value);
            }
        }

        [Obsolete("use the extensions:GeometryButtons.GeometryVisibility attached property.")]
        public Visibility GeometryVisibility
        {
            get
            {
                return (Visibility)this.GetValue(GeometryVisibilityProperty);
            }

            set
            {
                this.SetValue(GeometryVisibilityProperty, value);
            }
        }

        #endregion Properties

        /// <summary>
        /// Initializes a new instance of the <see cref="RadGeometryRadioButton"/> class.
        /// </summary>
        public RadGeometryRadioButton()
        {
        }

        #region Private methods

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Runs after base initialization so the StyleManager theme lookup also uses this type
            // rather than the base radio button's key.
            StyleManager.SetDefaultStyleKey(this, typeof(RadGeometryRadioButton));
        }

        #endregion Private methods
    }
}
