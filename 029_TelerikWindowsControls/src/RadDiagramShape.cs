/*
 * Defines a diagram shape control whose outline is a Geometry dependency property. Setting
 * Geometry runs the static property callback, which calls the virtual OnGeometryChanged, which
 * raises GeometryChanged. Serialize writes the geometry string and any bitmap image content as
 * base64 PNG; Deserialize reads the same keys back after the base class restores its own data.
 * Theme styling is keyed to RadDiagramShape in the static constructor and again after
 * initialization.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using Telerik.Windows.Controls.Diagrams;
using Telerik.Windows.Diagrams.Core;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Serves as a base class for shape controls. Adds support for Geometry which defines the outline of the control.
    /// </summary>
    [Themable]
    public class RadDiagramShape : RadDiagramShapeBase, IGeometryShape, ISerializable
    {
        /// <summary>
        /// Identifies the Geometry dependency property.
        /// </summary>
        public static readonly DependencyProperty GeometryProperty;
        /// <summary>
        /// Backing delegate for GeometryChanged; the add and remove accessors update it without
        /// locks.
        /// </summary>
        private EventHandler<PropertyEventArgs<Geometry>> geometryChanged;

        /// <summary>
        /// Initializes the <see cref="T:RadDiagramShape"/> class.
        /// </summary>
        static RadDiagramShape()
        {
            // The change callback turns every effective Geometry change, whether local, styled or
            // bound, into a call to OnGeometryChanged.
            GeometryProperty = DependencyPropertyExtensions.Register(
                "Geometry",
                typeof(Geometry),
                typeof(RadDiagramShape),
                new PropertyMetadata(new PropertyChangedCallback(RadDiagramShape.OnGeometryPropertyChanged)));

            // Makes the default template lookup use RadDiagramShape as its key instead of the base
            // class.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadDiagramShape), new FrameworkPropertyMetadata(typeof(RadDiagramShape)));          
        }

        /// <summary>
        /// Occurs when the Geometry dependency property changes.
        /// </summary>
        public event EventHandler<PropertyEventArgs<Geometry>> GeometryChanged
        {
            add
            {
                // Snapshot the field, build the combined delegate, and swap it in only if the
                // field still holds the snapshot; if another thread changed it meanwhile,
                // CompareExchange returns the newer value and the loop retries.
                EventHandler<PropertyEventArgs<Geometry>> eventHandler = this.geometryChanged;
                EventHandler<PropertyEventArgs<Geometry>> eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler<PropertyEventArgs<Geometry>> value2 = (EventHandler<PropertyEventArgs<Geometry>>)Delegate.Combine(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler<PropertyEventArgs<Geometry>>>(ref this.geometryChanged, value2, eventHandler2);
                }
                while (eventHandler != eventHandler2);
            }
            remove
            {
                // Same compare-and-swap retry as add, so concurrent subscriptions are not lost;
                // removing an unsubscribed handler leaves the delegate unchanged.
                EventHandler<PropertyEventArgs<Geometry>> eventHandler = this.geometryChanged;
                EventHandler<PropertyEventArgs<Geometry>> eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler<PropertyEventArgs<Geometry>> value2 = (EventHandler<PropertyEventArgs<Geometry>>)Delegate.Remove(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler<PropertyEventArgs<Geometry>>>(ref this.geometryChanged, value2, eventHandler2);
                }
                while (eventHandler != eventHandler2);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:RadDiagramShape"/> class.
        /// </summary>
        public RadDiagramShape()
        {
        }

        /// <summary>
        /// Gets or sets the geometry that describes the shape.
        /// </summary>
        /// <value>The geometry.</value>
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

        public override SerializationInfo Serialize()
        {
            SerializationInfo info = base.Serialize();

            // Only a locally set Geometry is written, so an outline supplied by a style is not
            // stored.
            if (this.IsLocalValueSet(RadDiagramShape.GeometryProperty))
            {
                info["Geometry"] = GeometryParser.GetString(this.Geometry);
            }

            // Image content is stored as PNG bytes, base64-encoded inside the CDATA of an Image
            // element under the Image key; for example 3 PNG bytes become 4 base64 characters.
            if (this.Content is System.Windows.Controls.Image)
            {
                System.Windows.Controls.Image image = Content as System.Windows.Controls.Image;

                if (image.Source != null)
                {
                    // Any failure while encoding is caught and ignored, so Serialize still returns
                    // the other entries, just without Image.
                    try
                    {
                        MemoryStream stream = new MemoryStream();
                        PngBitmapEncoder encoder = new PngBitmapEncoder();
                        // A source that is not a BitmapSource, such as a DrawingImage, cannot be
                        // framed for the encoder, so info is returned without an Image entry.
                        if (!(image.Source is BitmapSource))
                        {
                            return info;
                        }
                        encoder.Frames.Add(BitmapFrame.Create(image.Source as BitmapSource));
                        encoder.Save(stream);
                        stream.Flush();
                        byte[] imageBytes = stream.ToArray();
                        XElement xImage = new XElement("Image", new XCData(System.Convert.ToBase64String(imageBytes)));
                        info["Image"] = xImage;
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            return info;
        }

        public override void Deserialize(SerializationInfo info)
        {
            // The base class restores its data first, so the Geometry and Content set below are
            // applied last.
            base.Deserialize(info);

            if (info["Geometry"] != null)
            {
                this.Geometry = GeometryParser.GetGeometry(info["Geometry"].ToString());
            }

            if (info["Image"] != null)
            {
                try
                {
                    // ToString on the XElement stored by Serialize gives its XML text; reparsing
                    // it and taking Value yields the base64 text from the CDATA.
                    XElement imageElement = XElement.Parse(info["Image"].ToString());
                    string source = imageElement.Value;
                    byte[] imageBytes = System.Convert.FromBase64String(source);
                    MemoryStream stream = new MemoryStream(imageBytes);
                    // Only the first decoded frame is used; Serialize writes exactly one.
                    PngBitmapDecoder decoder = new PngBitmapDecoder(stream, BitmapCreateOptions.None, BitmapCacheOption.Default);
                    System.Windows.Controls.Image image = new System.Windows.Controls.Image()
                    {
                        Source = decoder.Frames[0]
                    };
                    // Content is replaced only after decoding succeeds; malformed base64 or PNG
                    // data throws before this, and the catch leaves the existing content in place.
                    this.Content = image;
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Resets the style to this instance to the values defined in the theme dictionary.
        /// </summary>
        public void ResetTheme()
        {
            StyleManager.SetDefaultStyleKey(this, typeof(RadDiagramShape));
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Applied after base initialization so StyleManager picks the RadDiagramShape theme
            // style for this instance.
            StyleManager.SetDefaultStyleKey(this, typeof(RadDiagramShape));
        }

        /// <summary>
        /// Called when <see cref="Geometry"/> property was changed.
        /// </summary>
        protected virtual void OnGeometryChanged(Geometry oldGeometry, Geometry newGeometry)
        {
            // The event carries the property name and the old and new values as received from the
            // property system callback.
            if (this.geometryChanged != null)
            {
                this.geometryChanged(this, new PropertyEventArgs<Geometry>("Geometry", oldGeometry, newGeometry));
            }
        }

        private static void OnGeometryPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            RadDiagramShape shape = sender as RadDiagramShape;
            if (shape != null)
            {
                shape.OnGeometryChanged((Geometry)args.OldValue, (Geometry)args.NewValue);
            }
        }

        /// <summary>
        /// Explicit IShape members forward to the FrameworkElement size limits, so the interface
        /// and the control read and write the same values.
        /// </summary>
        double IShape.MinHeight
        {
            get
            {
                return this.MinHeight;
            }

            set
            {
                this.MinHeight = value;
            }
        }

        double IShape.MinWidth
        {
            get
            {
                return this.MinWidth;
            }

            set
            {
                this.MinWidth = value;
            }
        }

        double IShape.MaxHeight
        {
            get
            {
                return this.MaxHeight;
            }

            set
            {
                this.MaxHeight = value;
            }
        }

        double IShape.MaxWidth
        {
            get
            {
                return this.MaxWidth;
            }

            set
            {
                this.MaxWidth = value;
            }
        }

        /// <summary>
        /// Explicit IDiagramItem members forward to the control's own IsEnabled and Visibility.
        /// </summary>
        bool IDiagramItem.IsEnabled
        {
            get { return this.IsEnabled; }
            set
            {
                this.IsEnabled = value;
            }
        }

        Visibility IDiagramItem.Visibility
        {
            get
            {
                return this.Visibility;
            }

            set
            {
                this.Visibility = value;
            }
        }
    }
}
