using System.IO;
using System.Text;
using System;

namespace Telerik.Windows.Controls.Map
{
    /// <summary>
    /// One instance carries the inputs for a single background read and is filled by
    /// AsyncShapeFileReader.ReadAsync.
    /// </summary>
    internal class BackgroundShapeFileReaderParameters : BackgroundFileReaderBaseParameters
    {
        /// <summary>
        /// Gets or sets a Uri determining the source location of a shapefile.
        /// </summary>
        public Uri DataSource
        {
            get { return this.Source; }
            set { this.Source = value; }
        }

        /// <summary>
        /// Gets or sets a stream that contains shapefile data.
        /// </summary>
        public Stream StreamDataSource
        {
            get { return this.StreamSource; }
            set { this.StreamSource = value; }
        }

        /// <summary>
        /// Gets or sets the content length of the stream data source.
        /// </summary>
        public int StreamDataSourceContentLength
        {
            // Not filled by AsyncShapeFileReader, so it keeps its default of zero unless set
            // elsewhere.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the encoding to be used when parsing the attributes file.
        /// </summary>
        public Encoding Encoding
        {
            get;
            set;
        }

        public bool WaitForData
        {
            get;
            set;
        }
    }
}
