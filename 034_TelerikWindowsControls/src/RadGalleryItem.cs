using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System;
using Telerik.Windows.Controls.RibbonView;

namespace Telerik.Windows.Controls
{    
    /// <summary>
    /// Represents an item of the <see cref="RadGallery">RadGallery</see> control. 
    /// </summary>
    public class RadGalleryItem : RadListBoxItem
    {
        /// <summary>
        /// Identifies the <see cref="Image"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ImageProperty = DependencyProperty.Register("Image", typeof(ImageSource), typeof(RadGalleryItem), new PropertyMetadata(null, new PropertyChangedCallback(OnImageChanged)));

        /// <summary>
        /// Identifies the <see cref="ActivatePreview"/> routed event.
        /// </summary>
        public static readonly RoutedEvent ActivatePreviewEvent = EventManager.RegisterRoutedEvent("ActivatePreview", RoutingStrategy.Bubble, typeof(EventHandler<Telerik.Windows.RadRoutedEventArgs>), typeof(RadGalleryItem));

        /// <summary>
        /// Identifies the <see cref="DeactivatePreview"/> routed event.
        /// </summary>
        public static readonly RoutedEvent DeactivatePreviewEvent = EventManager.RegisterRoutedEvent("DeactivatePreview", RoutingStrategy.Bubble, typeof(EventHandler<Telerik.Windows.RadRoutedEventArgs>), typeof(RadGalleryItem));

        private Image imageElement;

        static RadGalleryItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadGalleryItem), new FrameworkPropertyMetadata(typeof(RadGalleryItem)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RadGalleryItem"/> class.
        /// </summary>
        public RadGalleryItem()
        {
        }
        /// <summary>
        /// Occurs when the mouse pointer no longer rests over the item.
        /// </summary>
        public event System.EventHandler<Telerik.Windows.RadRoutedEventArgs> DeactivatePreview
        {
            add
            {
                AddHandler(DeactivatePreviewEvent, value);
            }
            remove
            {
                RemoveHandler(DeactivatePreviewEvent, value);
            }
        }

        /// <summary>
        /// Occurs when the mouse pointer is over the item.
        /// </summary>
        public event System.EventHandler<Telerik.Windows.RadRoutedEventArgs> ActivatePreview
        {
            add
            {
                AddHandler(ActivatePreviewEvent, value);
            }
            remove
            {
                RemoveHandler(ActivatePreviewEvent, value);
            }
        }

        /// <summary>
        /// Gets or sets the image element.
        /// </summary>
        public ImageSource Image
        {
            get { return (ImageSource)GetValue(ImageProperty); }
            set { this.SetValue(ImageProperty, value); }
        }

        /// <summary>
        /// Invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The template part is optional. Without an Image part named "Image", the Image
            // property has no visual effect.
            this.imageElement = GetTemplateChild("Image") as Image;

            this.ApplayImage();
        }

        /// <summary>
        /// Called when the mouse pointer is over the item.
        /// </summary>
        /// <param name="e"> The event data.</param>
        /// <returns>True if the event was handled, otherwise false.</returns>
        protected internal virtual bool OnActivatePreview(Telerik.Windows.RadRoutedEventArgs e)
        {
            // The event is raised as it is passed in. Its Handled flag, as set by the bubbling
            // handlers, is reported to the caller.
            this.RaiseEvent(e);
            return e.Handled;
        }

        /// <summary>
        /// Called when the mouse pointer no longer rests over the item.
        /// </summary>
        /// <param name="e"> The event data.</param>
        /// <returns>True if the event was handled, otherwise false.</returns>
        protected internal virtual bool OnDeactivatePreview(Telerik.Windows.RadRoutedEventArgs e)
        {
            this.RaiseEvent(e);
            return e.Handled;
        }

        /// <summary>
        /// Raises the Initialized event.
        /// </summary>
        /// <param name="e">The <see cref="T:System.Windows.RoutedEventArgs"/> that contains the event data.</param>
        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
            StyleManager.SetDefaultStyleKey(this, typeof(RadGalleryItem));
        }

        /// <summary>
        /// Invoked before the <see cref="E:System.Windows.UIElement.MouseLeave"/> event occurs.
        /// </summary>
        /// <param name="e"> The event data.</param>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            this.OnDeactivatePreview(new Telerik.Windows.RadRoutedEventArgs(RadGalleryItem.DeactivatePreviewEvent, this));
        }

        /// <summary>
        /// Called when a control either loses or gains mouse capture by using the mouse.
        /// </summary>
        /// <param name="e"> The event data.</param>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Invoked before the <see cref="E:System.Windows.UIElement.MouseEnter"/> event occurs.
        /// </summary>
        /// <param name="e"> The event data.</param>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            this.OnActivatePreview(new Telerik.Windows.RadRoutedEventArgs(RadGalleryItem.ActivatePreviewEvent, this));
        }

        /// <summary>
        /// This can run before the template is applied. ApplayImage then does nothing, and
        /// OnApplyTemplate applies the image later.
        /// </summary>
        private static void OnImageChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ((RadGalleryItem)sender).ApplayImage();
        }

        private void ApplayImage()
        {
            if (this.imageElement != null)
            {
                // A null Image does not clear a Source that was set earlier, so the old picture
                // stays and keeps the element visible.
                if (this.Image != null)
                {
                    this.imageElement.Source = this.Image;
                }

                // The element collapses whenever it has no source, so an item without an image
                // takes no space for it.
                this.imageElement.Visibility = this.imageElement.Source != null ? Visibility.Visible : Visibility.Collapsed;
            }
        }
    }
}
