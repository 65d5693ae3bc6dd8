using System;
using System.IO;
using System.Windows;
using System.Text;

namespace Telerik.Windows.Controls.Map
{
    /// <summary>
    /// Provides asynchronous background reader for shapefiles.
    /// </summary>
    public class AsyncShapeFileReader : AsyncFileReaderBase
    {
        /// <summary>
        /// Identifies the DataSourceProperty.
        /// </summary>
        public static readonly DependencyProperty DataSourceProperty = DependencyProperty.Register(
            "DataSource",
            typeof(Uri),
            typeof(AsyncShapeFileReader),
            new PropertyMetadata(null, ReaderPropertyChanged));

        /// <summary>
        /// Gets or sets the URI of the file to read.
        /// </summary>
        /// <value>The data source.</value>
        public Uri DataSource
        {
            get
            {
                return (Uri)this.GetValue(DataSourceProperty);
            }
            set
            {
                this.SetValue(DataSourceProperty, value);
            }
        }

        /// <summary>
        /// Identifies the StreamDataSource dependency property.
        /// </summary>
        public static readonly DependencyProperty StreamDataSourceProperty = DependencyProperty.Register(
            "StreamDataSource",
            typeof(Stream),
            typeof(AsyncShapeFileReader),
            new PropertyMetadata(null, ReaderPropertyChanged));

        /// <summary>
        /// Gets or sets a Stream source for the reader.
        /// </summary>
        public Stream StreamDataSource
        {
            get
            {
                return (Stream)this.GetValue(StreamDataSourceProperty);
            }
            set
            {
                this.SetValue(StreamDataSourceProperty, value);
            }
        }

        /// <summary>
        /// Identifies the Encoding dependency property.
        /// </summary>
        public static readonly DependencyProperty EncodingProperty = DependencyProperty.Register(
            "Encoding",
            typeof(Encoding),
            typeof(AsyncShapeFileReader),
            new PropertyMetadata());

        /// <summary>
        /// Gets or sets the encoding to be used when reading a dbf attributes file.
        /// </summary>
        public Encoding Encoding
        {
            get
            {
                return (Encoding)this.GetValue(EncodingProperty);
            }
            set
            {
                // Unlike the two source properties, Encoding registers no change callback, so
                // setting it only affects the next ReadAsync call.
                this.SetValue(EncodingProperty, value);
            }
        }

        /// <summary>
        /// Starts an asynchronous operation that read all data. 
        /// </summary>
        /// <returns>Id of the asynchronous operation.</returns>
        public override int ReadAsync()
        {
            return this.ReadAsync(null);
        }

        /// <summary>
        /// Starts an asynchronous operation that read all data.
        /// </summary>
        /// <param name="userState">User state passed to the background reader.</param>
        /// <returns>Id of the asynchronous operation.</returns>
        public override int ReadAsync(object userState)
        {
            // Property values are captured into a new parameters object on each call, so later
            // changes to DataSource, StreamDataSource or Encoding do not retarget a read that has
            // already started.
            BackgroundShapeFileReaderParameters parameters = new BackgroundShapeFileReaderParameters()
            {
                DataSource = this.DataSource,
                StreamDataSource = this.StreamDataSource,
                Encoding = this.Encoding,
                UserState = userState
            };

            this.SetBaseParameters(parameters);

            // RequestCacheLevel is assigned after SetBaseParameters, so this value is the one the
            // background reader receives.
            parameters.RequestCacheLevel = this.RequestCacheLevel;

            return this.ReadAsyncBegin(parameters);
        }

        /// <summary>
        /// Returns -1 without registering or starting a reader when neither Source nor StreamSource
        /// is set, so callers must treat -1 as "nothing started" rather than as an operation id.
        /// </summary>
        private int ReadAsyncBegin(BackgroundShapeFileReaderParameters parameters)
        {
            Uri uri = parameters.Source;
            bool isUriSet = uri != null;

            if (!isUriSet && parameters.StreamSource == null)
            {
                return -1;
            }

            // AddReader must run first because it assigns parameters.BackgroundReader; the next
            // line calls that reader and would fail if it were still unset.
            this.AddReader(parameters);
            parameters.BackgroundReader.ReadAsync(parameters);

            // The id is read from the parameters after registration, so it is the value attached
            // to this particular read.
            return parameters.ReaderId;
        }

        private void AddReader(BackgroundReaderBaseParameters parameters)
        {
            // Every read gets a fresh stream reader, whether the input came from a Uri or a
            // Stream.
            BackgroundMapShapeDataReader newReader = new BackgroundShapeFileStreamReader();

            parameters.BackgroundReader = newReader;

            this.RegisterBackgroundReader(parameters);
        }
    }
}
