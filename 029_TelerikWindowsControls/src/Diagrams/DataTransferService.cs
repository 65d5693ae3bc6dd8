namespace Telerik.Windows.Controls.Diagrams
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    using Telerik.Windows.Diagrams.Core;
    using DragEventArgs = Telerik.Windows.DragDrop.DragEventArgs;

    /// <summary>
    /// Represents a data transfer service that provides import/copy/paste functionality.
    /// </summary>
    public class DataTransferService : IDataTransferService
    {
        /// <summary>
        /// Extensions are lower case with a leading dot, matching FileInfo.Extension after
        /// lower-casing.
        /// </summary>
        private static readonly string[] supportedImageFileExtensions = new[] { ".jpg", ".jpeg", ".bmp", ".tiff", ".png", ".gif", ".ico" };

        private readonly ISerializationService serializationService;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataTransferService" /> class.
        /// </summary>
        public DataTransferService(IGraphInternal graph)
        {
            // The serialization service is fetched once from the graph and used for all element
            // drops.
            this.serializationService = graph.ServiceLocator.GetService<ISerializationService>();
        }

        /// <summary>
        /// Gets the Supported image file extensions.
        /// </summary>
        public static IEnumerable<string> SupportedImageFileExtensions
        {
            get
            {
                return supportedImageFileExtensions;
            }
        }

        /// <summary>
        /// Handle a drag drop of a file.
        /// </summary>
        /// <param name="dataObject">The data object.</param>
        /// <param name="fileDropAction">The action to invoke when the data object contains a diagram shape, e.g. an image.</param>
        /// <param name="elementDropAction">The action to invoke when the data object contains diagram items.</param>
        public virtual void HandleDrop(DataObject dataObject, Action<DataTransferResult> fileDropAction, Action<DataTransferResult> elementDropAction)
        {
            // A file drop is checked first; a data object with file paths never reaches the
            // element path, which throws for file drops.
            if (IsFileSystemDrop(dataObject))
            {
                DataTransferResult info = HandleFileDrop(dataObject);
                // The action is only skipped when null; an empty result with no item, image or
                // text is still passed on.
                if (fileDropAction != null && info != null)
                {
                    fileDropAction(info);
                }
            }
            else
            {
                DataTransferResult info = HandleDiagramElementDrop(dataObject);
                if (elementDropAction != null && info != null)
                {
                    elementDropAction(info);
                }
            }
        }

        /// <summary>
        /// Handles a paste.
        /// </summary>
        /// <param name="dataObject">The data object.</param>
        /// <param name="action">The action to invoke when data has been processed.</param>
        public virtual void HandlePaste(DataObject dataObject, Action<DataTransferResult> action)
        {
            // Paste uses the same branching as drop, but both results go to the one action.
            if (IsFileSystemDrop(dataObject))
            {
                DataTransferResult info = HandleFileDrop(dataObject);
                if (action != null && info != null)
                {
                    action(info);
                }
            }
            else
            {
                DataTransferResult info = HandleDiagramElementDrop(dataObject);
                if (action != null && info != null)
                {
                    action(info);
                }
            }
        }

        /// <summary>
        /// Creates the image.
        /// </summary>
        /// <param name="imageStream">The image stream.</param>
        /// <returns>A new Image instance.</returns>
        public Image CreateImage(Stream imageStream)
        {
            // The stream is read while initialising, and freezing makes the bitmap usable from
            // other threads.
            BitmapImage imageSource = new BitmapImage();
            imageSource.BeginInit();
            imageSource.StreamSource = imageStream;
            imageSource.EndInit();
            imageSource.Freeze();

            return CreateImage(imageSource);
        }

        /// <summary>
        /// Gets the diagram serialization info if the serialized diagram string is not empty.
        /// </summary>
        /// <param name="diagramXML">The serialized diagram.</param>
        /// <param name="serializationInfo">The serialization info of the diagram.</param>
        /// <returns><c>true</c> when the string is not empty, otherwise <c>false</c>.</returns>
        public bool TryGetDiagramSerializationInfo(string diagramXML, ref SerializationInfo serializationInfo)
        {
            // Null or empty strings give false without parsing and leave serializationInfo
            // unchanged.
            if (!string.IsNullOrEmpty(diagramXML))
            {
                // get serialization info from provided string
                serializationInfo = SerializationInfo.CreateDiagramInfo(diagramXML);

                // if serialization info is not null return true;
                if (serializationInfo != null)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Creates a new shape from an image.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <returns>The created shape.</returns>
        public virtual IShape CreateShapeFromImage(Image image)
        {
            return new RadDiagramShape { Content = image };
        }

        /// <summary>
        /// Gets serialization info from DataObject.
        /// </summary>
        /// <param name="dataObject">The DataObject instance.</param>
        /// <param name="serializationInfo">The serialization info.</param>
        /// <returns><c>true</c> when a serialization info object is found, otherwise <c>false</c>.</returns>
        public bool TryGetDiagramSerializationInfo(DataObject dataObject, ref SerializationInfo serializationInfo)
        {
            // A stored SerializationInfo object is preferred; the string format is tried only when
            // none is present.
            if (dataObject == null)
            {
                return false;
            }

            // try find serialization info
            object serializationData = dataObject.GetData(typeof(SerializationInfo));
            if (serializationData != null)
            {
                serializationInfo = (SerializationInfo)serializationData;
                return true;
            }

            // try to find diagram xml string
            string diagramXML = dataObject.GetData(typeof(string)) as string;

            return this.TryGetDiagramSerializationInfo(diagramXML, ref serializationInfo);
        }

        /// <summary>
        /// Gets serialization info from drag event args.
        /// </summary>
        /// <param name="args">The args.</param>
        /// <param name="serializationInfo">The serialization info.</param>
        /// <returns><c>true</c> when a serialization info object is found, otherwise <c>false</c>.</returns>
        public bool TryGetDiagramSerializationInfo(DragEventArgs args, ref SerializationInfo serializationInfo)
        {
            // The drag data may be a DataObject, a SerializationInfo, or a raw XML string, tried
            // in that order.
            DataObject dataObject = args.Data as DataObject;
            if (dataObject != null)
            {
                return this.TryGetDiagramSerializationInfo(dataObject, ref serializationInfo);
            }

            SerializationInfo serializedData = args.Data as SerializationInfo;
            if (serializedData != null)
            {
                serializationInfo = serializedData;
                return true;
            }

            // Any other data type gives null here, which the string overload reports as false.
            string diagramXML = args.Data as string;

            return this.TryGetDiagramSerializationInfo(diagramXML, ref serializationInfo);
        }

        private static bool TryGetDiagramDropInfo(DataObject dataObject, ref DiagramDropInfo dropInfo)
        {
            object diagramDropInfoObject = dataObject.GetData(typeof(DiagramDropInfo));
            if (diagramDropInfoObject != null)
            {
                dropInfo = (DiagramDropInfo)diagramDropInfoObject;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Stretch.Fill makes the image fill whatever size the shape is given, ignoring aspect
        /// ratio.
        /// </summary>
        private static Image CreateImage(BitmapImage imageSource)
        {
            return new Image
            {
                Source = imageSource,
                Stretch = Stretch.Fill,
            };
        }

        private static bool IsFileSystemDrop(DataObject dataObject)
        {
            return dataObject != null && dataObject.GetData(DataFormats.FileDrop) != null;
        }

        /// <summary>
        /// Bitmaps copied from Office apps arrive as a DeviceIndependentBitmap stream; any other
        /// payload type, or a decoding failure, returns false.
        /// </summary>
        private static bool TryGetOfficeInfo(DataObject dataObject, ref Image image)
        {
            if (dataObject == null)
            {
                return false;
            }

            //// DeviceIndependentBitmap is Office format
            List<string> formats = dataObject.GetFormats().ToList();

            if (formats.Contains("DeviceIndependentBitmap"))
            {
                try
                {
                    if (!(dataObject.GetData("DeviceIndependentBitmap") is MemoryStream))
                    {
                        return false;
                    }

                    // The data is read a second time here after the type check above.
                    BitmapImage imageFromDib = BitmapUtils.ImageFromDib(dataObject.GetData("DeviceIndependentBitmap") as MemoryStream);
                    if (imageFromDib != null)
                    {
                        image = CreateImage(imageFromDib);
                        return true;
                    }
                }
                catch (Exception)
                {
                    //// swallow exception
                }
            }

            return false;
        }

        /// <summary>
        /// Any string content is accepted as text, including empty strings.
        /// </summary>
        private static bool TryGetStringInfo(DataObject dataObject, ref string text)
        {
            // try find string
            object textData = dataObject.GetData(typeof(string));
            if (textData != null)
            {
                text = (string)textData;
                return true;
            }

            return false;
        }

        /// <summary>
        /// The checks run in a fixed order: palette drop info, serialized diagram, Office bitmap,
        /// then plain text; the first hit wins and the others are not read.
        /// </summary>
        private DataTransferResult HandleDiagramElementDrop(DataObject dataObject)
        {
            if (dataObject == null)
            {
                throw new ArgumentNullException("dataObject");
            }

            if (IsFileSystemDrop(dataObject))
            {
                throw new InvalidOperationException("Wrong usage of method, use the HandleFileDrop method for dragdrop operations orginating from the file system.");
            }

            DataTransferResult info = new DataTransferResult();

            // try find the right info
            DiagramDropInfo dropInfo = default(DiagramDropInfo);
            SerializationInfo serializationInfo = null;
            Image image = null;
            string text = string.Empty;

            // drag from palette
            if (TryGetDiagramDropInfo(dataObject, ref dropInfo))
            {
                serializationInfo = dropInfo.Info;

                info.ShapeSize = dropInfo.DropSize;
                // Palette drops also carry the size the dropped shape should have.
                info.DiagramId = this.serializationService.GetMetadataId(serializationInfo);
                info.Items = this.serializationService.DeserializeItems(serializationInfo, true);
            }

                // drag serialized item from diagram
            else if (this.TryGetDiagramSerializationInfo(dataObject, ref serializationInfo))
            {
                info.Items = this.serializationService.DeserializeItems(serializationInfo, true);
                info.DiagramId = this.serializationService.GetMetadataId(serializationInfo);
            }

                // drag Office bitmap image
            else if (TryGetOfficeInfo(dataObject, ref image))
            {
                info.Image = image;
            }

                // drag TEXT
            else if (TryGetStringInfo(dataObject, ref text))
            {
                info.Text = text;
            }

            // When nothing matches, an empty result is returned rather than null.
            return info;
        }

        private DataTransferResult HandleFileDrop(DataObject dataObject)
        {
            DataTransferResult result = new DataTransferResult();
            // With several files, the last .xml file wins and all other files are ignored; the
            // extension match is case-sensitive.
            string[] files = dataObject.GetData(DataFormats.FileDrop) as string[];
            var infos = files.Select(x => new FileInfo(x)).ToArray();
            var xmlFile = infos.LastOrDefault(i => i.Extension == ".xml");

            if (xmlFile != null)
            {
                string xml = File.ReadAllText(xmlFile.FullName);
                result.SerializedDiagram = xml;
            }
            else
            {
                // Without XML, the first image file and the last .txt file can both be set on one
                // result; image extensions are compared lower-cased.
                var imagefile = infos.FirstOrDefault(f => SupportedImageFileExtensions.Contains(f.Extension.ToLower(CultureInfo.InvariantCulture)));
                if (imagefile != null)
                {
                    // The file stream is handed to the bitmap and is not closed here.
                    result.Image = this.CreateImage(imagefile.OpenRead());
                }

                var textfile = infos.LastOrDefault(i => i.Extension == ".txt");

                if (textfile != null)
                {
                    string text = File.ReadAllText(textfile.FullName);
                    result.Text = text;
                }
            }

            return result;
        }
    }
}
