/*
 * Draws a soft shadow around its content from eight Rectangle template parts: four edges filled
 * with linear gradients and four corners filled with radial gradients. Every fill fades from
 * ShadowColor to fully transparent through the same six gradient stops. ShadowSize sets each
 * rectangle's thickness, and negative margins push the rectangles outward from the control's
 * bounds. The parts are looked up in OnApplyTemplate. Before that, and for any part the template
 * lacks, the color and size callbacks change nothing; OnApplyTemplate then applies the current
 * values.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Telerik.Windows.Controls.RibbonView.Primitives
{
    /// <summary>
    /// Represents a custom DropShadow.
    /// </summary>
    public class DropShadow : ContentControl
    {
        /// <summary>
        /// Identifies the ShadowColor dependency property.
        /// </summary>
        public static readonly DependencyProperty ShadowColorProperty =
            DependencyProperty.Register("ShadowColor", typeof(Color), typeof(DropShadow), 
            new PropertyMetadata(Color.FromArgb(113, 0, 0, 0), OnShadowColorChanged));

        /// <summary>
        /// Identifies the ShadowSize dependency property.
        /// </summary>
        public static readonly DependencyProperty ShadowSizeProperty =
             DependencyProperty.Register("ShadowSize", typeof(double), typeof(DropShadow), 
             new PropertyMetadata(8.0, OnShadowSizeChanged));

        /// <summary>
        /// Pixels by which each rectangle overlaps inward: it is subtracted from ShadowSize to get
        /// the outward margin and is used as the end margins of the edge rectangles.
        /// </summary>
        private int offset = 1;
        /// <summary>
        /// Template parts; any of them is null when the template has no Rectangle of that name, and
        /// every use checks for null.
        /// </summary>
        private Rectangle bottomRectangleElement;
        private Rectangle rightRectangleElement;
        private Rectangle leftRectangleElement;
        private Rectangle bottomRightRectangleElement;
        private Rectangle topRightRectangleElement;
        private Rectangle topRectangleElement;
        private Rectangle bottomLeftRectangleElement;
        private Rectangle topLeftRectangleElement;

        static DropShadow()
        {
            // Points the default style key at this type so a theme style keyed on DropShadow is
            // applied.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(DropShadow), new FrameworkPropertyMetadata(typeof(DropShadow)));
        }

        /// <summary>
        /// Initializes a new instance of the DropShadow class.
        /// </summary>
        public DropShadow()
        {
        }

        /// <summary>
        /// Gets or sets the shadow color.
        /// </summary>
        /// <value>The shadow color.</value>
        public Color ShadowColor
        {
            get
            {
                return (Color)this.GetValue(ShadowColorProperty);
            }
            set
            {
                this.SetValue(ShadowColorProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the shadow size.
        /// </summary>
        /// <value>The shadow size.</value>
        public double ShadowSize
        {
            get
            {
                return (double)this.GetValue(ShadowSizeProperty);
            }
            set
            {
                this.SetValue(ShadowSizeProperty, value);
            }
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Controls.Control.ApplyTemplate"/> event.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Parts are resolved by name and cast with as, so an element of another type counts as
            // missing.
            this.leftRectangleElement = this.GetTemplateChild("Left") as Rectangle;
            this.topLeftRectangleElement = this.GetTemplateChild("TopLeft") as Rectangle;
            this.topRectangleElement = this.GetTemplateChild("Top") as Rectangle;
            this.topRightRectangleElement = this.GetTemplateChild("TopRight") as Rectangle;
            this.rightRectangleElement = this.GetTemplateChild("Right") as Rectangle;
            this.bottomRightRectangleElement = this.GetTemplateChild("BottomRight") as Rectangle;
            this.bottomRectangleElement = this.GetTemplateChild("Bottom") as Rectangle;
            this.bottomLeftRectangleElement = this.GetTemplateChild("BottomLeft") as Rectangle;
            // Colors and sizes are applied after all eight lookups, because property changes made
            // before the template was applied had no parts to update.
            this.ColorizeRectangles();
            this.ResizeRectangles();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Also registers the default style key with StyleManager, alongside the key set in the
            // static constructor.
            StyleManager.SetDefaultStyleKey(this, typeof(DropShadow));
        }
        
        /// <summary>
        /// Called when ShadowSize is changed.
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="args">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnShadowSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            DropShadow dropShadow = (DropShadow)d;
            // Only geometry changes; the existing fills are kept.
            dropShadow.ResizeRectangles();
        }

        /// <summary>
        /// Called when ShadowColor is changed.
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="args">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnShadowColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            DropShadow dropShadow = (DropShadow)d;
            // Every fill is rebuilt with new brushes; sizes are kept.
            dropShadow.ColorizeRectangles();
        }

        /// <summary>
        /// Creates the gradient stops.
        /// </summary>
        /// <param name="initialColor">Color of the gradient.</param>
        /// <returns></returns>
        private static GradientStopCollection CreateGradientStops(Color initialColor)
        {
            // Stop 0 at offset 0 carries the full color; the later stops keep its RGB, scale only
            // alpha, and end at alpha 0 at offset 1.
            GradientStopCollection gradientStops = new GradientStopCollection();
            GradientStop gradientStop1 = new GradientStop();
            gradientStop1.Color = initialColor;
            gradientStop1.Offset = 0.0;
            gradientStops.Add(gradientStop1);

            // Color is a struct, so updatedColor is a copy, and changing its A leaves initialColor
            // and the stops already added unchanged.
            Color updatedColor = initialColor;
            // The byte cast truncates: with the default alpha 113, the six stops come out as 113,
            // 83, 42, 13, 2 and 0.
            updatedColor.A = (byte)(0.74336 * initialColor.A);

            GradientStop gradientStop2 = new GradientStop();
            gradientStop2.Color = updatedColor;
            gradientStop2.Offset = 0.2;
            gradientStops.Add(gradientStop2);

            updatedColor.A = (byte)(0.38053 * initialColor.A);

            GradientStop gradientStop3 = new GradientStop();
            gradientStop3.Color = updatedColor;
            gradientStop3.Offset = 0.4;
            gradientStops.Add(gradientStop3);

            updatedColor.A = (byte)(0.12389 * initialColor.A);

            GradientStop gradientStop4 = new GradientStop();
            gradientStop4.Color = updatedColor;
            gradientStop4.Offset = 0.6;
            gradientStops.Add(gradientStop4);

            updatedColor.A = (byte)(0.02654 * initialColor.A);

            GradientStop gradientStop5 = new GradientStop();
            gradientStop5.Color = updatedColor;
            gradientStop5.Offset = 0.8;
            gradientStops.Add(gradientStop5);

            updatedColor.A = 0;

            GradientStop gradientStop6 = new GradientStop();
            gradientStop6.Color = updatedColor;
            gradientStop6.Offset = 1.0;
            gradientStops.Add(gradientStop6);

            return gradientStops;
        }

        /// <summary>
        /// Resizes the rectangles.
        /// </summary>
        private void ResizeRectangles()
        {
            // Outward extent of each rectangle. With the defaults, 8 - 1 = 7, so the left
            // rectangle is 8 wide with a left margin of -7 and top and bottom margins of 1. A
            // ShadowSize below 1 makes this negative, which turns the outward margins into inward
            // ones.
            double offsetToUse = this.ShadowSize - this.offset;

            if (this.leftRectangleElement != null)
            {
                this.leftRectangleElement.Width = this.ShadowSize;
                this.leftRectangleElement.Margin = new Thickness(-offsetToUse, this.offset, 0, this.offset);
            }
            if (this.topLeftRectangleElement != null)
            {
                this.topLeftRectangleElement.Width = this.ShadowSize;
                this.topLeftRectangleElement.Height = this.ShadowSize;
                // Corners are square, ShadowSize on each side, and are pushed out by the same
                // amount on both outer sides.
                this.topLeftRectangleElement.Margin = new Thickness(-offsetToUse, -offsetToUse, 0, 0);
            }
            if (this.topRectangleElement != null)
            {
                this.topRectangleElement.Height = this.ShadowSize;
                // Edge rectangles are inset by offset at both ends and pushed out only on their
                // outer side.
                this.topRectangleElement.Margin = new Thickness(this.offset, -offsetToUse, this.offset, 0);
            }
            if (this.topRightRectangleElement != null)
            {
                this.topRightRectangleElement.Width = this.ShadowSize;
                this.topRightRectangleElement.Height = this.ShadowSize;
                this.topRightRectangleElement.Margin = new Thickness(0, -offsetToUse, -offsetToUse, 0);
            }
            if (this.rightRectangleElement != null)
            {
                this.rightRectangleElement.Width = this.ShadowSize;
                this.rightRectangleElement.Margin = new Thickness(0, this.offset, -offsetToUse, this.offset);
            }
            if (this.bottomRightRectangleElement != null)
            {
                this.bottomRightRectangleElement.Width = this.ShadowSize;
                this.bottomRightRectangleElement.Height = this.ShadowSize;
                this.bottomRightRectangleElement.Margin = new Thickness(0, 0, -offsetToUse, -offsetToUse);
            }
            if (this.bottomRectangleElement != null)
            {
                this.bottomRectangleElement.Height = this.ShadowSize;
                this.bottomRectangleElement.Margin = new Thickness(this.offset, 0, this.offset, -offsetToUse);
            }
            if (this.bottomLeftRectangleElement != null)
            {
                this.bottomLeftRectangleElement.Width = this.ShadowSize;
                this.bottomLeftRectangleElement.Height = this.ShadowSize;
                this.bottomLeftRectangleElement.Margin = new Thickness(-offsetToUse, 0, 0, -offsetToUse);
            }
        }

        /// <summary>
        /// Creates the radial gradient brush.
        /// </summary>
        /// <param name="gradientOrigin">The gradient origin.</param>
        /// <returns></returns>
        private RadialGradientBrush CreateRadialBrush(Point gradientOrigin)
        {
            RadialGradientBrush radialGradientBrush = new RadialGradientBrush();
            // Each brush gets its own stop collection, built from the current ShadowColor.
            radialGradientBrush.GradientStops = DropShadow.CreateGradientStops(this.ShadowColor);
            // Center and origin sit on the corner nearest the content. With the default relative
            // mapping, a radius of 1 makes the color reach transparent one full rectangle width
            // and height away from that corner.
            radialGradientBrush.Center = gradientOrigin;
            radialGradientBrush.GradientOrigin = gradientOrigin;
            radialGradientBrush.RadiusX = 1.0;
            radialGradientBrush.RadiusY = 1.0;
            return radialGradientBrush;
        }

        /// <summary>
        /// Colorizes the rectangles.
        /// </summary>
        private void ColorizeRectangles()
        {
            if (this.leftRectangleElement != null)
            {
                // Linear fills start at the side facing the content and end at the outer side. The
                // left part runs from (1,0) to (0,0), so it is darkest at its right edge.
                this.leftRectangleElement.Fill = this.CreateGradientBrush(new Point(1, 0), new Point(0, 0));
            }
            if (this.rightRectangleElement != null)
            {
                this.rightRectangleElement.Fill = this.CreateGradientBrush(new Point(0, 0), new Point(1, 0));
            }
            if (this.topRectangleElement != null)
            {
                this.topRectangleElement.Fill = this.CreateGradientBrush(new Point(0, 1), new Point(0, 0));
            }
            if (this.bottomRectangleElement != null)
            {
                this.bottomRectangleElement.Fill = this.CreateGradientBrush(new Point(0, 0), new Point(0, 1));
            }
            if (this.topLeftRectangleElement != null)
            {
                // Each corner's radial origin is its inner corner; (1,1) is the bottom-right of
                // the top-left part.
                this.topLeftRectangleElement.Fill = this.CreateRadialBrush(new Point(1, 1));
            }
            if (this.topRightRectangleElement != null)
            {
                this.topRightRectangleElement.Fill = this.CreateRadialBrush(new Point(0, 1));
            }
            if (this.bottomRightRectangleElement != null)
            {
                this.bottomRightRectangleElement.Fill = this.CreateRadialBrush(new Point(0, 0));
            }
            if (this.bottomLeftRectangleElement != null)
            {
                this.bottomLeftRectangleElement.Fill = this.CreateRadialBrush(new Point(1, 0));
            }
        }

        /// <summary>
        /// Creates the gradient brush.
        /// </summary>
        /// <param name="startPoint">The start point.</param>
        /// <param name="endPoint">The end point.</param>
        /// <returns></returns>
        private LinearGradientBrush CreateGradientBrush(Point startPoint, Point endPoint)
        {
            LinearGradientBrush linearGradientBrush = new LinearGradientBrush();
            // StartPoint gets the full-color stop and EndPoint gets the transparent one.
            linearGradientBrush.GradientStops = DropShadow.CreateGradientStops(this.ShadowColor);
            linearGradientBrush.StartPoint = startPoint;
            linearGradientBrush.EndPoint = endPoint;
            return linearGradientBrush;
        }
    }
}
