/*
 * A RadButton whose template can draw a Geometry, exposed through the IGeometryButton interface.
 * It also keeps two visibility properties that are marked obsolete in favor of attached
 * properties. All three dependency properties are registered without metadata, so they have no
 * change callbacks and start at their type defaults: null for the geometry and Visible for the
 * visibilities.
 */
namespace Telerik.Windows.Controls.Diagrams.Extensions
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Automation.Peers;

    public class RadGeometryButton : RadButton, IGeometryButton
    {
        /// <summary>
        /// Registering without metadata means a change to Geometry triggers no code here. Any
        /// effect comes from template bindings.
        /// </summary>
        public static readonly DependencyProperty GeometryProperty = DependencyProperty.Register(
            "Geometry", typeof(Geometry), typeof(RadGeometryButton), null);

        /// <summary>
        /// Setting this property still stores the value, but the compiler warns on every use.
        /// </summary>
        [Obsolete("use the extensions:GeometryButtons.EllipseVisibility attached property.")]
        public static readonly DependencyProperty EllipseVisibilityProperty = DependencyProperty.Register(
           "EllipseVisibility", typeof(Visibility), typeof(RadGeometryButton), null);

        /// <summary>
        /// Like EllipseVisibility, this property is kept only for existing callers and defaults to
        /// Visible.
        /// </summary>
        [Obsolete("use the extensions:GeometryButtons.GeometryVisibility attached property.")]
        public static readonly DependencyProperty GeometryVisibilityProperty = DependencyProperty.Register(
           "GeometryVisibility", typeof(Visibility), typeof(RadGeometryButton), null);

        static RadGeometryButton()
        {
            // Points the default style lookup at this type, so its template is used in place of
            // the RadButton template.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadGeometryButton), new FrameworkPropertyMetadata(typeof(RadGeometryButton)));
        }

        public RadGeometryButton()
        {
        }

        public Geometry Geometry
        {
            get
            {
                return (Geometry)GetValue(GeometryProperty);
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
                return (Visibility)GetValue(EllipseVisibilityProperty);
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
                return (Visibility)GetValue(GeometryVisibilityProperty);
            }
            set
            {
                this.SetValue(GeometryVisibilityProperty, value);
            }
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Also registers the default style key with StyleManager, so the themed style for this
            // button is used.
            StyleManager.SetDefaultStyleKey(this, typeof(RadGeometryButton));
        }
    }
}
