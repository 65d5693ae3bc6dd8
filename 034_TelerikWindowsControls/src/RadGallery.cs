using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls.RibbonView;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Represents a specialized list box control that displays a gallery of items with strictly defined size.
    /// </summary>
    [StyleTypedProperty(Property  = "ItemContainerStyle", StyleTargetType = typeof(RadGalleryItem))]
    public class RadGallery : RadListBox
    {
        /// <summary>
        /// Occurs when the mouse pointer no longer rests over any item in the gallery.
        /// </summary>
        public event System.EventHandler<Telerik.Windows.RadRoutedEventArgs> DeactivatePreview
        {
            add
            {
                // These are bubbling events raised by the items, so handlers here receive events
                // from every item and e.Source identifies which item.
                AddHandler(RadGalleryItem.DeactivatePreviewEvent, value);
            }
            remove
            {
                RemoveHandler(RadGalleryItem.DeactivatePreviewEvent, value);
            }
        }

        /// <summary>
        /// Occurs when the mouse pointer is over an item in the gallery.
        /// </summary>
        public event System.EventHandler<Telerik.Windows.RadRoutedEventArgs> ActivatePreview
        {
            add
            {
                AddHandler(RadGalleryItem.ActivatePreviewEvent, value);
            }
            remove
            {
                RemoveHandler(RadGalleryItem.ActivatePreviewEvent, value);
            }
        }

        /// <summary>
        /// Identifies the <see cref="ItemHeight"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ItemHeightProperty = DependencyProperty.Register("ItemHeight", typeof(double), typeof(RadGallery), new PropertyMetadata(double.NaN));

        /// <summary>
        /// Gets or sets the height of the items in the gallery.
        /// </summary>
        public double ItemHeight
        {
            get { return (double)GetValue(ItemHeightProperty); }
            set { SetValue(ItemHeightProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="ItemWidth"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ItemWidthProperty = DependencyProperty.Register("ItemWidth", typeof(double), typeof(RadGallery), new PropertyMetadata(double.NaN));

        /// <summary>
        /// Gets or sets the width of the items in the gallery.
        /// </summary>
        public double ItemWidth
        {
            get { return (double)GetValue(ItemWidthProperty); }
            set { SetValue(ItemWidthProperty, value); }
        }

        /// <summary>
        /// Identifies the ViewportHeight dependency property.
        /// </summary>
        [System.Obsolete("This property will be removed, use the Height property instead.")]
        public static readonly DependencyProperty ViewportHeightProperty = DependencyProperty.Register("ViewportHeight", typeof(double), typeof(RadGallery), null);

        /// <summary>
        /// Gets or sets the height of the gallery viewport.
        /// </summary>
        [System.Obsolete("This property will be removed, use the Height property instead.")]
        public double ViewportHeight
        {
            get { return (double)GetValue(ViewportHeightProperty); }
            set { SetValue(ViewportHeightProperty, value); }
        }

        /// <summary>
        /// Identifies the ViewportWidth dependency property.
        /// </summary>
        public static readonly DependencyProperty ViewportWidthProperty = DependencyProperty.Register("ViewportWidth", typeof(double), typeof(RadGallery), new PropertyMetadata(double.NaN));

        /// <summary>
        /// Gets or sets the width of the gallery viewport.
        /// </summary>
        public double ViewportWidth
        {
            get { return (double)GetValue(ViewportWidthProperty); }
            set { SetValue(ViewportWidthProperty, value); }
        }

        static RadGallery()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadGallery), new FrameworkPropertyMetadata(typeof(RadGallery)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RadGallery"/> class.
        /// </summary>
        public RadGallery()
        {
            TelerikLicense.Verify(this);
        }

        /// <summary>
        /// Resets the theme property to a default value.
        /// </summary>
        public void ResetTheme()
        {
            StyleManager.SetDefaultStyleKey(this, typeof(RadGallery));
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new RadGalleryItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return (item is RadGalleryItem);
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            RadGalleryItem galleryItem = (RadGalleryItem)element;

            // The size is copied into each container as it is prepared. Changing ItemHeight or
            // ItemWidth later does not resize containers that already exist.
            galleryItem.Height = this.ItemHeight;
            galleryItem.Width = this.ItemWidth;

            // Sizes are assigned before the base preparation, so a value the base call sets for
            // Height or Width would override them.
            base.PrepareContainerForItemOverride(element, item);
        }

        protected override bool CanPerformSelection()
        {
            // Selection is always enabled, whatever conditions the base class would apply.
            return true;
        }

        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
            StyleManager.SetDefaultStyleKey(this, typeof(RadGallery));
        }
    }
}
