/*
 * A templated control that displays one page thumbnail in the print preview. It holds the page
 * image and its display width and height as dependency properties for its template to bind to.
 * RadDiagramPrintPreview creates one item for each page and sets these values together with
 * Padding and Background.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace Telerik.Windows.Controls.Diagrams.Extensions
{
    public class RadDiagramPrintPreviewItem : Control
    {
        public static readonly DependencyProperty PagePreviewImageSourceProperty =
            DependencyPropertyExtensions.Register(
            "PagePreviewImageSource", typeof(ImageSource), typeof(RadDiagramPrintPreviewItem),
            new PropertyMetadata(null));

        /// <summary>
        /// Defaults to NaN, the WPF value for an unset size. RadDiagramPrintPreview replaces it
        /// with the page height divided by ScaleDownFactor and then floored.
        /// </summary>
        public static readonly DependencyProperty PagePreviewImageHeightProperty =
            DependencyPropertyExtensions.Register(
            "PagePreviewImageHeight", typeof(double), typeof(RadDiagramPrintPreviewItem),
            new PropertyMetadata(double.NaN));

        /// <summary>
        /// Defaults to NaN until RadDiagramPrintPreview sets it to the floored page width divided
        /// by ScaleDownFactor.
        /// </summary>
        public static readonly DependencyProperty PagePreviewImageWidthProperty =
            DependencyPropertyExtensions.Register(
            "PagePreviewImageWidth", typeof(double), typeof(RadDiagramPrintPreviewItem),
            new PropertyMetadata(double.NaN));

        static RadDiagramPrintPreviewItem()
        {
            // Points the default style lookup at this type, so its theme template is used in place
            // of the base Control template.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadDiagramPrintPreviewItem), new FrameworkPropertyMetadata(typeof(RadDiagramPrintPreviewItem)));
        }

        public RadDiagramPrintPreviewItem()
        {
        }

        public ImageSource PagePreviewImageSource
        {
            get
            {
                return (ImageSource)GetValue(PagePreviewImageSourceProperty);
            }
            set
            {
                this.SetValue(PagePreviewImageSourceProperty, value);
            }
        }

        public double PagePreviewImageHeight
        {
            get
            {
                return (double)GetValue(PagePreviewImageHeightProperty);
            }
            set
            {
                this.SetValue(PagePreviewImageHeightProperty, value);
            }
        }

        public double PagePreviewImageWidth
        {
            get
            {
                return (double)GetValue(PagePreviewImageWidthProperty);
            }
            set
            {
                this.SetValue(PagePreviewImageWidthProperty, value);
            }
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Also registers the default style key with StyleManager, so the themed style for this
            // type is used.
            StyleManager.SetDefaultStyleKey(this, typeof(RadDiagramPrintPreviewItem));
        }
    }
}
