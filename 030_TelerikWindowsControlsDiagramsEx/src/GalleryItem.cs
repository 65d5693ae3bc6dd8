/*
 * Gallery is a named, growing list of GalleryItem entries, and GalleryItem is a notifying view
 * model that pairs a header and a type string with a diagram shape and two toolbox brushes. Each
 * GalleryItem setter stores the new value and raises OnPropertyChanged with the property's name,
 * but only when the value differs from the stored one. The constructors assign the fields
 * directly, so building an item raises no notifications.
 */
namespace Telerik.Windows.Controls.Diagrams.Extensions
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Collections.ObjectModel;
    using System.Windows.Media;

    public class Gallery
    {
        /// <summary>
        /// Created once in the constructor and exposed only through a getter, so callers can add or
        /// remove items but never swap the collection a binding is already watching.
        /// </summary>
        private readonly ObservableCollection<GalleryItem> items;

        public Gallery()
        {
            this.items = new ObservableCollection<GalleryItem>();
        }

        public string Header { get; set; }

        public ObservableCollection<GalleryItem> Items
        {
            get
            {
                return this.items;
            }
        }
    }

    public class GalleryItem : ViewModelBase
    {
        private string header;
        private string itemType;
        private RadDiagramShapeBase shape;
        private SolidColorBrush toolboxItemBackground;
        private SolidColorBrush toolboxItemForeground;

        /// <summary>
        /// The parameterless form still gives the item a fresh RadDiagramShape and empty strings,
        /// so Shape, Header and ItemType start non-null.
        /// </summary>
        public GalleryItem() : this(String.Empty, new RadDiagramShape(), String.Empty)
        {
        }

        public GalleryItem(string header, RadDiagramShapeBase shape) : this(header, shape, String.Empty)
        {            
        }

        /// <summary>
        /// Fields are written directly rather than through the properties, so no change
        /// notification is raised during construction.
        /// </summary>
        public GalleryItem(string header, RadDiagramShapeBase shape, string type)
        {
            this.header = header;
            this.shape = shape;
            this.itemType = type;
        }

        public string Header 
        {
            get
            {
                return this.header;
            }

            set
            {
                // Strings compare by value here, so assigning an equal header raises nothing.
                if (this.header != value)
                {
                    this.header = value;
                    this.OnPropertyChanged("Header");
                }
            }
        }

        public string ItemType
        {
            get 
            {
                return this.itemType;
            }

            set
            {
                if (this.itemType != value)
                {
                    this.itemType = value;
                    this.OnPropertyChanged("ItemType");
                }
            }
        }
        
        public RadDiagramShapeBase Shape
        {
            get
            {
                return this.shape;
            }

            set
            {
                if (this.shape != value)
                {
                    this.shape = value;
                    this.OnPropertyChanged("Shape");
                }
            }
        }

        public SolidColorBrush ToolboxItemBackground
        {
            get
            {
                return this.toolboxItemBackground;
            }

            set
            {
                // Brushes compare by reference, so assigning a different brush object with the
                // same colour still raises the notification.
                if (this.toolboxItemBackground != value)
                {
                    this.toolboxItemBackground = value;
                    this.OnPropertyChanged("ToolboxItemBackground");
                }
            }
        }

        public SolidColorBrush ToolboxItemForeground
        {
            get
            {
                return this.toolboxItemForeground;
            }

            set
            {
                if (this.toolboxItemForeground != value)
                {
                    this.toolboxItemForeground = value;
                    this.OnPropertyChanged("ToolboxItemForeground");
                }
            }
        }
    }
}
