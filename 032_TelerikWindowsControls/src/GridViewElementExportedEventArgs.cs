using System;
using System.Windows.Controls;
using System.IO;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Provides information for the <see cref="GridViewDataControl.ElementExported"/> event
    /// </summary>
    public class GridViewElementExportedEventArgs : EventArgs
    {
        /// <summary>
        /// Only the exporting code creates these arguments. The writer passed here is the one the
        /// export is writing to, so a handler can add its own output after the element.
        /// </summary>
        internal GridViewElementExportedEventArgs(ExportElement element, ExportFormat format, object context, StreamWriter writer)
        {
            this.Element = element;
            this.Format = format;
            this.Context = context;
            this.Writer = writer;
        }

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
        /// Gets the current StreamWriter
        /// </summary>
        public StreamWriter Writer { get; private set; }
    }
}
