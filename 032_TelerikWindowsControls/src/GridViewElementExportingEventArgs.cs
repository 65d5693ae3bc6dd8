using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Provides information for the <see cref="GridViewDataControl.ElementExporting"/> event
    /// </summary>
    public class GridViewElementExportingEventArgs : EventArgs
    {
        private IDictionary<string, string> styles;
        private IDictionary<string, string> attributes;

        internal GridViewElementExportingEventArgs(ExportElement element, ExportFormat format, object value, object context)
        {
            this.Element = element;
            this.Format = format;
            this.Value = value;
            this.Context = context;

            // Width is only filled in for header cells whose context is a column. All other
            // elements start with no width, and the exporter then keeps its own width unless a
            // handler sets one.
            if (this.Context is GridViewColumn && this.Element == ExportElement.HeaderCell)
            {
                // The column width is read once, when the arguments are built. If the column is
                // resized later, this value does not change.
                this.Width = ((GridViewColumn)this.Context).Width.DisplayValue;
            }

            // Values are encoded by default. A handler that wants to write raw markup has to set
            // this to false itself.
            this.ShouldEncodeValue = true;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the exporting of the element should be cancelled
        /// </summary>
        public bool Cancel { get; set; }

        /// <summary>
        /// Gets the context.
        /// </summary>
        /// <value>The context.</value>
        public object Context { get; private set; }

        /// <summary>
        /// Gets the element that is exported.
        /// </summary>
        /// <value>The element.</value>
        public ExportElement Element { get; private set; }

        /// <summary>
        /// Gets the format of the export
        /// </summary>
        public ExportFormat Format { get; private set; }

        /// <summary>
        /// Gets or sets the TextAlignment of the element that is currently exported
        /// </summary>
        public TextAlignment? TextAlignment { get; set; }

        /// <summary>
        /// Gets or sets the VerticalAlignment of the element that is currently exported
        /// </summary>
        public VerticalAlignment? VerticalAlignment { get; set; }

        /// <summary>
        /// Gets or sets the resolved Background color of the element that is currently exported
        /// </summary>
        public Color? Background { get; set; }

        /// <summary>
        /// Gets or sets the Foreground color of the element that is currently exported
        /// </summary>
        public Color? Foreground { get; set; }

        /// <summary>
        /// Gets or sets the FontFamily of the element that is currently exported
        /// </summary>
        public FontFamily FontFamily { get; set; }

        /// <summary>
        /// Gets or sets the FontSize of the element that is currently exported
        /// </summary>
        public double? FontSize { get; set; }

        /// <summary>
        /// Gets or sets the FontWeight of the element that is currently exported
        /// </summary>
        public FontWeight? FontWeight { get; set; }

        /// <summary>
        /// Gets or sets the value of the element that is currently exported
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the value of the cell should be HTML encoded.
        /// The default value is true
        /// </summary>
        public bool ShouldEncodeValue { get; set; }

        /// <summary>
        /// Gets or sets the width of the Cell of the Element that is currently exported.
        /// </summary>
        public double? Width { get; set; }

        /// <summary>
        /// Gets or sets the height of the Cell of the Element that is currently exported.
        /// </summary>
        public double? Height { get; set; }

        /// <summary>
        /// Gets the collection of style values of the exported HTML element.
        /// </summary>
        /// <returns>Returns the collection of style values of the exported HTML element</returns>
        public IDictionary<string, string> Styles
        {
            get
            {
                // The dictionary is created the first time it is read, so elements that no handler
                // styles never allocate one. Because of this, callers always get a dictionary
                // back, never null.
                if (this.styles == null)
                {
                    this.styles = new Dictionary<string, string>();
                }
                return this.styles;
            }
        }

        /// <summary>
        /// Gets the custom attributes of the element that is currently exported.
        /// </summary>
        /// <returns>Returns the collection of the custom attributes of the element that is currently exported.</returns>
        public IDictionary<string, string> Attributes
        {
            get
            {
                // Attributes are created on first use, in the same way as Styles. Entries added
                // here stay on this one element only, because each element gets a new arguments
                // object.
                if (this.attributes == null)
                {
                    this.attributes = new Dictionary<string, string>();
                }
                return this.attributes;
            }
        }
    }
}
