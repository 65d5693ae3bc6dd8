/*
 * Saves memory-profiler snapshots as zip archives and loads them back into a CompositeSnapshot of
 * process and thread snapshots. Saving goes through SaveFileSnapshot, which picks a worker. Start
 * runs the worker's DoWork asynchronously. For each process, DoWork writes XML files and
 * BinaryFormatter-serialized .dat files into a temporary folder, then zips that folder. Loading
 * starts with GetSnapshotSessionInfo, which reads session.xml from an archive and registers the
 * archive's compatibility schema. OpenFileSnapshot then walks a directory laid out like the
 * archive's contents, loading every process before any thread. Static state is shared across
 * calls: the sets of versions whose schemas are already registered, and an in-progress save
 * counter whose lock also lets only one worker write files at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Ionic.Zip;
using Ionic.Zlib;
using Telerik.JustTrace.Api.Data.Memory;
using Telerik.JustTrace.Api.Session;
using Telerik.JustTrace.Api.Session.Profilers;
using Telerik.JustTrace.Api.Session.Targets;
using Telerik.JustTrace.Util;

namespace Telerik.JustTrace.Api.Data.FileSnapshot
{
    /// <summary>
    /// Contains method for loading and saving file snapshots.
    /// </summary>
    public static class FileSnapshotUtility
    {
        /// <summary>
        /// Legacy version strings whose schemas are already registered. LoadLegacySchema returns
        /// early for any string found here. LoadDefaultSchema seeds it.
        /// </summary>
        private static readonly HashSet<string> supportedLegacyVersions = new HashSet<string>();
        /// <summary>
        /// Integer schema versions already registered with CompatibilitySchemaRepository.
        /// LoadSchema returns early for these, so an archive's schema.v2.xml is parsed at most once
        /// per version. LoadDefaultSchema seeds version 19, the one the save path writes.
        /// </summary>
        private static readonly HashSet<int> supportedVersions = new HashSet<int>();
        /// <summary>
        /// Counts save workers between AddSnapshotTask in DoWork and RemoveSnapshotTask in
        /// OnWorkCompleted. The count is passed to Started and Completed listeners through
        /// FileSnapshotSavedEventArgs. It is guarded by syncObject.
        /// </summary>
        private static int snapshotInProgressCount = 0;
        /// <summary>
        /// Guards snapshotInProgressCount. SaveMemorySnapshotWorker.DoWork also holds it for the
        /// whole of DoWorkHelper, so only one worker writes snapshot files at a time. While a save
        /// is inside DoWorkHelper, every other counter update or read waits on it too.
        /// </summary>
        private static readonly object syncObject = new object();

        /// <summary>
        /// Date and time format used for generating the snapshot file names.
        /// </summary>
        public const string TimestampFormatString = "yyyy-MM-dd HH-mm-ss-fff";

        /// <summary>
        /// Obsolete date and time format used for generating the snapshot file names.
        /// </summary>
        public const string OldTimestampFormatString = "yyyy-MM-dd HH-mm-ss";

        /// <summary>
        /// Read under the lock so the value is consistent with concurrent increments and
        /// decrements. It can still change as soon as the getter returns.
        /// </summary>
        private static int SnapshotInProgressCount
        {
            get
            {
                lock (syncObject)
                {
                    return snapshotInProgressCount;
                }
            }
        }

        /// <summary>
        /// Called at the start of DoWork. It is paired with RemoveSnapshotTask in OnWorkCompleted,
        /// which runs as the async callback once DoWork returns; DoWork catches its own exceptions.
        /// </summary>
        private static void AddSnapshotTask()
        {
            lock (syncObject)
            {
                snapshotInProgressCount++;
            }
        }

        /// <summary>
        /// Has no floor at zero, so the count stays right only with exactly one call per
        /// AddSnapshotTask.
        /// </summary>
        private static void RemoveSnapshotTask()
        {
            lock (syncObject)
            {
                snapshotInProgressCount--;
            }
        }

        /// <summary>
        /// Loads the default schema.
        /// </summary>
        public static void LoadDefaultSchema()
        {
            // Registers the built-in legacy schemas first, then marks the versions below as
            // supported. LoadLegacySchema and LoadSchema then skip reading the schema embedded in
            // archives of those versions. This should run before any snapshot is opened.
            LegacyCompatibilitySchemaConverter.LoadLegacySchemas();

            // Stored as one literal string. A legacy snapshot matches it only if
            // SessionInfo.LegacyVersion equals it exactly, including the trailing space.
            supportedLegacyVersions.Add("1.2.2.6 1.2.2.6 1.2.3.1 ");
            // Same number that CreateDatFiles and SerializeThreadSnapshot write. Snapshots saved
            // by this code therefore never need their embedded schema.v2.xml parsed.
            supportedVersions.Add(19);
        }

        /// <summary>
        /// Reads the file snapshot from disc based on the profiler type.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="snapshotSessionInfo">The snapshot session info.</param>
        /// <returns>The file snapshot.</returns>
        public static CompositeSnapshot OpenFileSnapshot(string filePath, SessionInfo snapshotSessionInfo)
        {
            // First throws InvalidOperationException if no known profiler type has the session's
            // GUID. Only memory snapshots can be opened; every other type reaches the throw below.
            var profilerType = Telerik.JustTrace.Api.Session.Profilers.ProfilerType.Types.First(t => t.ProfilerGuid.Equals(snapshotSessionInfo.ProfilerGuid));
            if (profilerType.Type == ProfilerTypes.Memory)
            {
                return OpenMemoryFileSnapshot(filePath, snapshotSessionInfo);
            }

            throw new InvalidOperationException("Unsupported snapshot type");
        }

        /// <summary>
        /// filepath is a directory, not the archive. It holds snapshot.xml, one folder per process
        /// id, and inside each of those, one folder per thread id. Loading takes two passes over
        /// the same file list: the first deserializes each process, the second attaches each thread
        /// to its process. Any failure is logged and rethrown as SnapshotLoadingFailedException.
        /// </summary>
        private static CompositeSnapshot OpenMemoryFileSnapshot(string filepath, SessionInfo sessionInfo)
        {
            var logger = LoggerFactory.Get();
            CompositeSnapshot compositeSnapshot = null;
            try
            {
                // Reads snapshot.xml at the directory root. A missing or malformed file lands in
                // the catch below.
                DateTime timestamp = GetSnapshotTimestamp(filepath);
                // A new GUID is made on each load, so opening the same directory twice yields two
                // distinct composite snapshots.
                compositeSnapshot = new CompositeSnapshot(SnapshotType.Memory, Guid.NewGuid(), sessionInfo, timestamp);
                // Strips the directory and one separator from each enumerated path, leaving a
                // relative path. Example: filepath "C:\s" and file "C:\s\1234\process.dat" give
                // "1234\process.dat". filepath must not end with a separator, or one more
                // character would be removed.
                int prefixLen = filepath.Length + 1;
                // Materialized into a list because both passes walk it.
                var files = Directory.EnumerateFiles(filepath, "*", SearchOption.AllDirectories).Select(x => x.Substring(prefixLen)).ToList();
                // Maps process id to its deserialized ProcessSnapshot. The second pass finds each
                // thread's owning process here.
                Dictionary<int, ProcessSnapshot> pids = new Dictionary<int, ProcessSnapshot>();
                Dictionary<int, DataLoaderBase> pids2dataloaders = new Dictionary<int, DataLoaderBase>();
                // The session's format version is handed to every streaming context so the readers
                // interpret data written in that version.
                int version = sessionInfo.Version;
                foreach (string file in files)
                {
                    // A relative path with two parts (pid\file) belongs to a process, and one with
                    // three parts (pid\threadId\file) belongs to a thread. Root files such as
                    // snapshot.xml have one part and are skipped.
                    string[] splits = file.Split(Path.DirectorySeparatorChar);
                    int pid;
                    // Every file in a process folder passes the first two tests, so the
                    // ContainsKey check makes each process load only on its first file. Example:
                    // "1234\process.dat" and "1234\classes.dat" both split into two parts, but
                    // only the first one triggers the load. Folders with non-numeric names are
                    // ignored.
                    if (splits.Length == 2 && int.TryParse(splits[0], out pid) && !pids.ContainsKey(pid))
                    {
                        // The thirteen files per process are fixed by name. process.dat holds the
                        // root ProcessSnapshot, and the rest are side streams given to the
                        // streaming contexts. If any file is missing, File.OpenRead throws and the
                        // whole load fails.
                        var path1 = string.Format("{1}\\{0}\\process.dat", pid, filepath);
                        var process1Stream = File.OpenRead(path1);
                        var path2 = string.Format("{1}\\{0}\\dataLoader.dat", pid, filepath);
                        var process2Stream = File.OpenRead(path2);
                        var path3 = string.Format("{1}\\{0}\\objectGraph.dat", pid, filepath);
                        var process3Stream = File.OpenRead(path3);
                        var path7 = string.Format("{1}\\{0}\\assemblies.dat", pid, filepath);
                        var process7Stream = File.OpenRead(path7);
                        var path8 = string.Format("{1}\\{0}\\classes.dat", pid, filepath);
                        var process8Stream = File.OpenRead(path8);
                        var path9 = string.Format("{1}\\{0}\\threads.dat", pid, filepath);
                        var process9Stream = File.OpenRead(path9);
                        
                        var path10_mainMetadata = string.Format("{1}\\{0}\\metadata.dat", pid, filepath);
                        var metadataStreamForMetadata = File.OpenRead(path10_mainMetadata);
                        var path11_appDomains = string.Format("{1}\\{0}\\md_appdomains.dat", pid, filepath);
                        var metadataStreamForAppDomains = File.OpenRead(path11_appDomains);
                        var path12_assemblies = string.Format("{1}\\{0}\\md_assemblies.dat", pid, filepath);
                        var metadataStreamForAssemblies = File.OpenRead(path12_assemblies);
                        var path13_modules = string.Format("{1}\\{0}\\md_modules.dat", pid, filepath);
                        var metadataStreamForModules = File.OpenRead(path13_modules);
                        var path14_classes = string.Format("{1}\\{0}\\md_classes.dat", pid, filepath);
                        var metadataStreamForClasses = File.OpenRead(path14_classes);
                        var path15_methods = string.Format("{1}\\{0}\\md_methods.dat", pid, filepath);
                        var metadataStreamForMethods = File.OpenRead(path15_methods);
                        var path16_threads = string.Format("{1}\\{0}\\md_threads.dat", pid, filepath);
                        var metadataStreamForThreads = File.OpenRead(path16_threads);

                        // Tells both contexts they are reading. CreateDatFiles builds the same
                        // contexts with true when writing.
                        const bool isSaving = false;
                        var metadataContext = new MetadataStreamingContext(metadataStreamForMetadata, metadataStreamForAppDomains, metadataStreamForAssemblies, metadataStreamForModules, metadataStreamForClasses, metadataStreamForMethods, metadataStreamForThreads, isSaving, version);
                        // Argument order must mirror CreateDatFiles: assemblies, dataLoader,
                        // objectGraph, classes and threads streams, then the metadata context.
                        using (var context = new MemorySnapshotStreamingContext(process7Stream, process2Stream, process3Stream, process8Stream, process9Stream, metadataContext, isSaving, version))
                        using(var tuple = new MutableTuple(context))
                        {
                            // The MutableTuple wrapping the context travels as
                            // StreamingContext.Additional to the serialization constructors and
                            // callbacks of deserialized objects. SnapshotSerializationBinder
                            // resolves the stored type names; the save path sets no binder.
                            var binFormatter = new BinaryFormatter { Context = new StreamingContext(StreamingContextStates.File, tuple), Binder = new SnapshotSerializationBinder() };
                            // The as cast yields null if the root object is not a ProcessSnapshot.
                            // The process.Data access below then throws, and the catch reports it
                            // as broken snapshot data.
                            var process = binFormatter.Deserialize(process1Stream) as ProcessSnapshot;
                            pids.Add(pid, process);

                            // The process joins the composite before any thread is read. The
                            // second pass adds its threads.
                            compositeSnapshot.Add(process);

                            pids2dataloaders.Add(pid, process.Data as DataLoaderBase);
                        }
                    }
                }

                // Runs only after every process has loaded, so pids[pid] succeeds for any thread
                // folder whose process folder held files. A thread folder under a pid with no
                // process files throws KeyNotFoundException, which is reported as broken snapshot
                // data.
                foreach (string file in files)
                {
                    string[] splits = file.Split(Path.DirectorySeparatorChar);
                    int pid;
                    int threadId;
                    if (splits.Length == 3 && int.TryParse(splits[0], out pid) && int.TryParse(splits[1], out threadId))
                    {
                        var process = pids[pid];
                        // Each thread folder holds eight files, so this pass meets each thread
                        // eight times. Skipping threads already in process.Threads makes each one
                        // deserialize only once.
                        if (process.Threads.FirstOrDefault(t => t.ThreadId == threadId) != null)
                        {
                            continue;
                        }

                        // general.dat holds the root ThreadSnapshot, and the other seven files are
                        // side streams. As with processes, any missing file aborts the load.
                        var path1 = string.Format("{2}\\{0}\\{1}\\general.dat", pid, threadId, filepath);
                        var thread1Stream = File.OpenRead(path1);
                        var path2 = string.Format("{2}\\{0}\\{1}\\nodes.dat", pid, threadId, filepath);
                        var thread2Stream = File.OpenRead(path2);
                        var path3 = string.Format("{2}\\{0}\\{1}\\methodIndex.dat", pid, threadId, filepath);
                        var thread3Stream = File.OpenRead(path3);
                        var path4 = string.Format("{2}\\{0}\\{1}\\headers.dat", pid, threadId, filepath);
                        var thread4Stream = File.OpenRead(path4);
                        var path5 = string.Format("{2}\\{0}\\{1}\\methodlist.dat", pid, threadId, filepath);
                        var thread5Stream = File.OpenRead(path5);
                        var path6 = string.Format("{2}\\{0}\\{1}\\methodHeaders.dat", pid, threadId, filepath);
                        var thread6Stream = File.OpenRead(path6);
                        var path7 = string.Format("{2}\\{0}\\{1}\\allocatedObjects.dat", pid, threadId, filepath);
                        var thread7Stream = File.OpenRead(path7);
                        var path8 = string.Format("{2}\\{0}\\{1}\\thread.dat", pid, threadId, filepath);
                        var thread8Stream = File.OpenRead(path8);

                        // Unlike the save path, loading also passes the paths of the nodes,
                        // methodIndex, methodlist and allocatedObjects files, plus the composite's
                        // timestamp and session info. SerializeThreadSnapshot passes null for all
                        // of these.
                        using (var context = new ThreadSnapshotStreamingContext(process,
                            thread2Stream,
                            thread3Stream,
                            thread4Stream,
                            thread5Stream,
                            thread6Stream,
                            thread7Stream,
                            thread8Stream,
                            path2,
                            path3,
                            path5,
                            path7,
                            compositeSnapshot.Timestamp,
                            compositeSnapshot.SessionInfo, 
                            version))
                        using(var tuple = new MutableTuple(context))
                        {
                            var binFormatter = new BinaryFormatter { Context = new StreamingContext(StreamingContextStates.File, tuple), Binder = new SnapshotSerializationBinder() };
                            // A root object that is not a ThreadSnapshot becomes null here and is
                            // added to the process as null.
                            var thread = binFormatter.Deserialize(thread1Stream) as ThreadSnapshot;
                            process.Add(thread);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The full exception text is logged before wrapping. The original exception is
                // kept as the inner exception.
                logger.Write(null, e.ToString(), LogEntryType.Error, 0, 0);
                throw new SnapshotLoadingFailedException("Broken snapshot data, cannot load snapshot from file.", e);
            }
            return compositeSnapshot;
        }

        /// <summary>
        /// Saves the file snapshot to the specified snapshot directory.
        /// </summary>
        /// <param name="snapshotDirectory">The snapshot directory.</param>
        /// <param name="compositeSnapshot">The file snapshot.</param>
        /// <param name="session">The session.</param>
        /// <returns>The worker responsible for saving the file snapshot.</returns>
        public static SaveSnapshotWorker SaveFileSnapshot(string snapshotDirectory, CompositeSnapshot compositeSnapshot, ISession session)
        {
            SaveSnapshotWorker saveWorker = null;
            // Only Memory gets a worker. Sampling, the combined Memory | Sampling value, Tracing
            // and any other value leave it null, so callers must check for null before calling
            // Start.
            switch (compositeSnapshot.Type)
            {
                case SnapshotType.Memory:
                    saveWorker = new SaveMemorySnapshotWorker(snapshotDirectory, compositeSnapshot, session);
                    break;

                case SnapshotType.Sampling:
                    break;

                case SnapshotType.Memory | SnapshotType.Sampling:
                    break;

                case SnapshotType.Tracing:
                    break;
            }

            return saveWorker;
        }

        /// <summary>
        /// Gets the snapshot session info from the specified file path.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <returns>The snapshot session info.</returns>
        public static SessionInfo GetSnapshotSessionInfo(string filePath)
        {
            var logger = LoggerFactory.Get();
            
            // Stays null on any failure inside the try, which turns every read or parse error into
            // the single exception below.
            SessionInfo info = null;
            try
            {
                // Here filePath is the zip archive itself, unlike OpenFileSnapshot and
                // GetSnapshotTimestamp, which take a directory.
                using (var zip = ZipFile.Read(filePath))
                {
                    // The indexer returns null for a missing entry. The OpenReader call then
                    // throws, is caught and logged, and ends in the version exception below.
                    var entry = zip["session.xml"];
                    using (var stream = entry.OpenReader())
                    {
                        // The buffer is sized to the whole entry. ProcessXmlFiles writes
                        // session.xml as UTF-16 (Encoding.Unicode), so it is decoded the same way.
                        var buffer = new byte[stream.Length];
                        stream.Read(buffer, 0, buffer.Length);
                        string xml = Encoding.Unicode.GetString(buffer);
                        var element = XElement.Parse(xml);
                        info = SessionInfo.ReadFromXml(element);
                    }
                }
            }
            catch (Exception e) //catch all the exception and fail gracefuly here cause this is a showstopper
            {
                logger.Write(null, e.ToString(), LogEntryType.Error, 0, 0);
            }

            if (info == null)
            {
                throw new SnapshotLoadingFailedException("Inconsistent snapshot version. Snapshot cannot be parsed.", null);
            }

            // A non-null LegacyVersion selects the older schema.xml path keyed by string.
            // Otherwise the integer Version selects schema.v2.xml. Either way the schema is
            // registered before the caller deserializes data.
            if (info.LegacyVersion != null)
            {
                LoadLegacySchema(filePath, info.LegacyVersion);
            }
            else
            {
                LoadSchema(filePath, info.Version);
            }

            return info;
        }

        /// <summary>
        /// Loads the schema.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="version">The version.</param>
        public static void LoadSchema(string filePath, int version)
        {
            // A version is added to the set only after its schema has been registered. A failed
            // parse therefore leaves it unrecorded, and the next call tries again.
            if (supportedVersions.Contains(version))
            {
                return;
            }

            try
            {
                using (var zip = ZipFile.Read(filePath))
                {
                    // A missing entry is null here, and the resulting exception is wrapped below
                    // as "Could not parse schema."
                    var schemaEntry = zip["schema.v2.xml"];
                    using (var stream = schemaEntry.OpenReader())
                    {
                        var schemaReader = XmlReader.Create(stream);
                        var schemaSet = CompatibilitySchemaSet.CreateFromXml(schemaReader);
                        // Registers into a process-wide singleton, so the schema serves every
                        // later load, not only this archive.
                        CompatibilitySchemaRepository.Instance.RegisterSchemaSet(schemaSet);
                    }
                }
            }
            catch (Exception exc)
            {
                throw new SnapshotLoadingFailedException("Could not parse schema.", exc);
            }

            supportedVersions.Add(version);
        }

        /// <summary>
        /// Loads the legacy schema.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="version">The version.</param>
        public static void LoadLegacySchema(string filePath, string version)
        {
            // Versions listed by LoadDefaultSchema, or registered by an earlier call, return
            // without opening the archive.
            if (supportedLegacyVersions.Contains(version))
            {
                return;
            }

            // Unlike LoadSchema, errors opening the archive are not caught here and propagate to
            // the caller as they are.
            using (var zip = ZipFile.Read(filePath))
            {
                var schemaEntry = zip["schema.xml"];
                // there might not be a schema.xml file, if the .jtm was created by an even older version
                if (schemaEntry != null)
                {
                    using (var stream = schemaEntry.OpenReader())
                    {
                        var schemaReader = XmlReader.Create(stream);
                        try
                        {
                            // Conversion or registration failures are swallowed. The version stays
                            // unmarked, so a later call retries, and no exception reaches the
                            // caller.
                            var schemaSet = LegacyCompatibilitySchemaConverter.Convert(schemaReader, version);
                            CompatibilitySchemaRepository.Instance.RegisterSchemaSet(schemaSet);
                        }
                        catch
                        {
                            return;
                        }
                    }

                    // Recorded only when schema.xml existed and converted. A missing schema.xml
                    // leaves the version unrecorded, so each call reopens the archive.
                    supportedLegacyVersions.Add(version);
                }
            }
        }

        /// <summary>
        /// Gets the snapshot timestamp.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <returns>The snapshot timestamp.</returns>
        public static DateTime GetSnapshotTimestamp(string filePath)
        {
            DateTime loadTime;
            // filePath is a directory whose root holds snapshot.xml. That file is written as
            // UTF-16 by ProcessXmlFiles, so it is decoded the same way.
            using (FileStream reader = File.OpenRead(Path.Combine(filePath, "snapshot.xml")))
            {
                var buffer = new byte[reader.Length];
                reader.Read(buffer, 0, buffer.Length);
                string xml = Encoding.Unicode.GetString(buffer);
                var element = XElement.Parse(xml);
              
                // The Timestamp element holds a Windows file time (100-nanosecond ticks since 1601
                // UTC) as decimal text. A missing element throws NullReferenceException, and
                // non-numeric text throws FormatException. The UTC value is converted to local
                // time on return.
                loadTime = DateTime.FromFileTimeUtc(long.Parse(element.Element("Timestamp").Value));
            }

            return loadTime.ToLocalTime();
        }

        /// <summary>
        /// Gets the snapshot filename.
        /// </summary>
        /// <param name="processSnapshot">The process snapshot.</param>
        /// <param name="snapshotType">Type of the snapshot.</param>
        /// <returns>A name of a file.</returns>
        public static string GetSnapshotFilename(ProcessSnapshot processSnapshot, SnapshotType snapshotType)
        {
            string filename = null;

            // The title enters the name only if it has no invalid file-name characters and differs
            // from the process name (invariant-culture comparison). Example: process "app", title
            // "Main", pid 42, memory type gives "app Main <timestamp> 42.jtm". A title of "a/b" or
            // "app" gives "app <timestamp> 42.jtm".
            char[] invalidChars = Path.GetInvalidFileNameChars();
            // A null title becomes empty, and an empty title passes the character test. Unless the
            // process name is also empty, it takes the four-part branch, leaving two adjacent
            // spaces in the name.
            string title = processSnapshot.Title ?? string.Empty;
            if (invalidChars.Intersect(title).Count() > 0 || StringComparer.InvariantCulture.Equals(processSnapshot.ProcessName, processSnapshot.Title))
            {
                // Timestamps use TimestampFormatString, down to milliseconds, so two snapshots of
                // one process taken in different milliseconds get different names.
                filename = string.Format("{0} {1} {2}.{3}",
                                            processSnapshot.ProcessName,
                                            processSnapshot.Timestamp.ToString(TimestampFormatString),
                                            processSnapshot.ProcessId,
                                            GetSnapshotExtension(snapshotType));
            }
            else
            {
                filename = string.Format("{0} {1} {2} {3}.{4}",
                                            processSnapshot.ProcessName,
                                            processSnapshot.Title,
                                            processSnapshot.Timestamp.ToString(TimestampFormatString),
                                            processSnapshot.ProcessId,
                                            GetSnapshotExtension(snapshotType));
            }

            return filename;
        }

        /// <summary>
        /// Gets the snapshot extension.
        /// </summary>
        /// <param name="snapshotType">Type of the snapshot.</param>
        /// <returns>Extension for the specified snapshot type.</returns>
        public static string GetSnapshotExtension(SnapshotType snapshotType)
        {
            // Only the three single flags map to extensions. Any combination, such as Memory |
            // Sampling, throws, and so does GetSnapshotFilename for that type.
            switch (snapshotType)
            {
                case SnapshotType.Memory:
                    return "jtm";

                case SnapshotType.Sampling:
                    return "jts";

                case SnapshotType.Tracing:
                    return "jtt";

                default:
                    throw new Exception(string.Format("Invalid profiler type: '{0}'", snapshotType));
            }
        }

        /// <summary>
        /// The base class for save snapshot workers.
        /// </summary>
        public abstract class SaveSnapshotWorker
        {
            private readonly string snapshotDirectory;
            private readonly CompositeSnapshot compositeSnapshot;
            /// <summary>
            /// Occurs when file snapshot save starts.
            /// </summary>
            public event EventHandler<FileSnapshotSavedEventArgs> Started;

            /// <summary>
            /// Occurs when file snapshot save has completed.
            /// </summary>
            public event EventHandler<FileSnapshotSavedEventArgs> Completed;

            /// <summary>
            /// Guards action and asyncResult, so concurrent Start calls start at most one run and
            /// IsCompleted sees a consistent pair.
            /// </summary>
            private readonly object lockHolder = new object();
            /// <summary>
            /// Once set, action is never reset, so a worker instance saves only once. Later Start
            /// calls do nothing.
            /// </summary>
            private Action action;
            private IAsyncResult asyncResult;

            /// <summary>
            /// Initializes a new instance of the <see cref="SaveSnapshotWorker"/> class.
            /// </summary>
            /// <param name="snapshotDirectory">The snapshot directory.</param>
            /// <param name="compositeSnapshot">The file snapshot.</param>
            protected SaveSnapshotWorker(string snapshotDirectory, CompositeSnapshot compositeSnapshot)
            {
                this.snapshotDirectory = snapshotDirectory;
                this.compositeSnapshot = compositeSnapshot;
            }

            /// <summary>
            /// Gets the directory where the snapshot file is saved.
            /// </summary>
            /// <value>The snapshot directory.</value>
            public string SnapshotDirectory
            {
                get { return snapshotDirectory; }
            }

            /// <summary>
            /// Gets the file snapshot.
            /// </summary>
            /// <value>The file snapshot.</value>
            public CompositeSnapshot Snapshot
            {
                get { return compositeSnapshot; }
            }

            /// <summary>
            /// Gets or sets the name of the live data file.
            /// </summary>
            /// <value>The name of the live data file.</value>
            public virtual string LiveDataFileName { get; set; }

            /// <summary>
            /// Gets a value indicating whether the snapshot file is saved.
            /// </summary>
            /// <value>Is saving completed.</value>
            public virtual bool IsCompleted
            {
                get
                {
                    lock (this.lockHolder)
                    {
                        // Returns false before Start has been called. After that it follows the
                        // async delegate call's completion, which includes the OnWorkCompleted
                        // callback.
                        return this.asyncResult != null ? this.asyncResult.IsCompleted : false;
                    }
                }
            }

            /// <summary>
            /// Saves the snapshot in the snapshot directory.
            /// </summary>
            public virtual void Start()
            {
                lock (this.lockHolder)
                {
                    if (this.action == null)
                    {
                        this.action = this.DoWork;
                        // Asynchronous delegate invocation runs DoWork on a thread-pool thread and
                        // then calls OnWorkCompleted on that thread. Started and Completed are
                        // therefore raised off the caller's thread.
                        this.asyncResult = this.action.BeginInvoke(OnWorkCompleted, null);
                    }
                }
            }

            /// <summary>
            /// Performs the actual work of saving the snapshot file.
            /// </summary>
            protected abstract void DoWork();

            /// <summary>
            /// Runs when the work has completed.
            /// </summary>
            /// <param name="result">The async operation result.</param>
            protected abstract void OnWorkCompleted(IAsyncResult result);

            /// <summary>
            /// Runs when an snapshot file is started to be saved.
            /// </summary>
            /// <param name="args">The event arguments.</param>
            protected virtual void OnStarted(FileSnapshotSavedEventArgs args)
            {
                // Copying the delegate to a local keeps the null check and the call on the same
                // handler list, even if a subscriber unsubscribes concurrently.
                var handler = this.Started;
                if (handler != null)
                {
                    handler(this, args);
                }
            }

            /// <summary>
            /// Runs when an snapshot file has been saved.
            /// </summary>
            /// <param name="args">The event arguments.</param>
            protected virtual void OnCompleted(FileSnapshotSavedEventArgs args)
            {
                var handler = this.Completed;
                if (handler != null)
                {
                    handler(this, args);
                }
            }

            /// <summary>
            /// A list of the snapshot filenames.
            /// </summary>
            protected List<string> filenames;
        }

        /// <summary>
        /// Writes memory snapshots. For each process it builds the archive layout in a temporary
        /// folder, zips it to the snapshot directory, and records the archive path.
        /// </summary>
        private class SaveMemorySnapshotWorker : SaveSnapshotWorker
        {
            /// <summary>
            /// Used only when LiveDataFileName is unset, to find the profiled target whose process
            /// id matches the snapshot.
            /// </summary>
            private readonly ISession session;

            internal SaveMemorySnapshotWorker(string snapshotDirectory, CompositeSnapshot compositeSnapshot, ISession session)
                : base(snapshotDirectory, compositeSnapshot)
            {
                this.session = session;
            }

            /// <summary>
            /// Gets the file snapshot.
            /// </summary>
            /// <value>The file snapshot.</value>
            private CompositeSnapshot MemorySnapshot
            {
                get { return this.Snapshot; }
            }

            /// <summary>
            /// The count is decremented before it is read, so the reported value excludes this
            /// worker. The filename list may be partial if DoWork stopped on an exception, and
            /// Completed is raised anyway.
            /// </summary>
            protected override void OnWorkCompleted(IAsyncResult result)
            {
                FileSnapshotUtility.RemoveSnapshotTask();
                this.OnCompleted(new FileSnapshotSavedEventArgs(FileSnapshotUtility.SnapshotInProgressCount, this.filenames.ToArray()));
            }

            /// <summary>
            /// Increments the counter and raises Started before waiting on the shared lock, so the
            /// reported count includes workers still queued. Exceptions are logged, not rethrown;
            /// the async callback still raises Completed.
            /// </summary>
            protected override void DoWork()
            {
                ILogger logger = LoggerFactory.Get();
                try
                {
                    filenames = new List<string>();
                    FileSnapshotUtility.AddSnapshotTask();
                    OnStarted(new FileSnapshotSavedEventArgs(FileSnapshotUtility.SnapshotInProgressCount, null));
                    // Because this is the same lock the counter uses, this worker holds up every
                    // other worker's counter updates and event counts until DoWorkHelper returns.
                    lock (FileSnapshotUtility.syncObject)
                    {
                        DoWorkHelper();
                    }
                }
                catch (Exception e)
                {
                    logger.Write(null, e.ToString(), LogEntryType.Error, 0, 0);
                }
            }

            /// <summary>
            /// Gets or sets the name of the live data file.
            /// </summary>
            /// <value>The name of the live data file.</value>
            public override string LiveDataFileName { get; set; }

            /// <summary>
            /// Processes are saved one after another, in the order of the composite's snapshots. An
            /// exception stops the loop, so later processes are not written. Earlier archives stay
            /// on disk and in filenames.
            /// </summary>
            private void DoWorkHelper()
            {
                if (this.MemorySnapshot == null)
                {
                    return;
                }

                foreach (ProcessSnapshot processSnapshot in this.MemorySnapshot.Snapshots)
                {
                    string filename = Path.Combine(this.SnapshotDirectory, FileSnapshotUtility.GetSnapshotFilename(processSnapshot, this.MemorySnapshot.Type));
                    // Each process gets a fresh subfolder of the user temp path, named by a braced
                    // GUID, so concurrent or repeated saves never share files.
                    string tempDir = Path.Combine(Path.GetTempPath(), string.Format(@"Telerik\JustTrace\{0}", Guid.NewGuid().ToString("B")));
                    Directory.CreateDirectory(tempDir);
                    try
                    {
                        // The order builds the layout the loader expects: livedata.dat and the XML
                        // files at the root, process .dat files under the process id, then one
                        // folder per thread, and finally the zip.
                        var target = this.ProcessLiveDataFile(processSnapshot, tempDir);
                        this.ProcessXmlFiles(processSnapshot, target, tempDir);
                        this.CreateDatFiles(processSnapshot,tempDir);                        
                        foreach (ThreadSnapshot threadSnapshot in processSnapshot.Threads)
                        {
                            this.SerializeThreadSnapshot(processSnapshot, threadSnapshot, tempDir);
                        }

                        this.CreateZipFile(filename, tempDir);
                    }
                    finally
                    {
                        // The temp folder is removed whether or not zipping succeeded. The
                        // filename is recorded only after the zip was written.
                        Directory.Delete(tempDir, true);
                    }
                    this.filenames.Add(filename);
                }
            }

            private ITarget ProcessLiveDataFile(ProcessSnapshot processSnapshot, string tempDir)
            {
                ITarget target = null;
                // When unset, the live data file and target come from the session's profiled
                // process whose id matches; First throws if there is none. The lookup result is
                // stored in the property. Every later process in the same save therefore reuses
                // that file and gets a null target.
                if (this.LiveDataFileName == null)
                {
                    ProfiledTarget profiledTarget = this.session.TargetProcesses.First(tp => tp.Target.ProcessId == processSnapshot.ProcessId);
                    this.LiveDataFileName = Path.Combine(profiledTarget.ProcessWorkingDir, "livedata.dat");
                    target = profiledTarget.Target;
                }

                // FileShare.ReadWrite lets the copy open the file even while another handle still
                // has it open for writing.
                using (var source = File.Open(this.LiveDataFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    var destinationName = Path.Combine(tempDir, "livedata.dat");
                    using (var destination = File.Create(destinationName))
                    {
                        source.CopyTo(destination);
                    }
                }

                return target;
            }

            private void ProcessXmlFiles(ProcessSnapshot processSnapshot, ITarget target, string tempDir)
            {                
                var pNameSessionInfo = Path.Combine(tempDir, "session.xml");
                using (FileStream writerSessionInfo = File.Create(pNameSessionInfo))
                {
                    // Written as UTF-16 to match the decoding in GetSnapshotSessionInfo. The
                    // target passed in may be null when LiveDataFileName was preset.
                    var buffer = Encoding.Unicode.GetBytes(this.Snapshot.SessionInfo.GetAsXml(target).ToString());
                    writerSessionInfo.Write(buffer, 0, buffer.Length);
                }

                var pNameSchema = Path.Combine(tempDir, "schema.v2.xml");
                using (FileStream writerSchema = File.Create(pNameSchema))
                {
                    // The schema is built from the types loaded in the current AppDomain. Readers
                    // whose version set lacks this snapshot's version can then register it through
                    // LoadSchema.
                    var schemaSet = CompatibilitySchemaSet.CreateFromTypesInCurrentAppDomain();
                    var schemaWriter = XmlWriter.Create(writerSchema, new XmlWriterSettings { Indent = true });
                    schemaSet.Serialize(schemaWriter);
                }

                var pName = Path.Combine(tempDir, "snapshot.xml");
                using (FileStream writer = File.Create(pName))
                {
                    // snapshot.xml holds the process's XML. GetSnapshotTimestamp later reads its
                    // Timestamp element.
                    var buffer = Encoding.Unicode.GetBytes(processSnapshot.GetAsXml());
                    writer.Write(buffer, 0, buffer.Length);
                }
            }

            private void CreateDatFiles(ProcessSnapshot processSnapshot, string tempDir)
            {               
                // The folder is named by process id, giving the two-part relative paths the loader
                // matches. The forward slashes below are accepted as separators on Windows.
                Directory.CreateDirectory(Path.Combine(tempDir, processSnapshot.ProcessId.ToString()));
                var p1Name = Path.Combine(tempDir, string.Format("{0}/metadata.dat",processSnapshot.ProcessId));                
                var metaFileStream1 = File.Create(p1Name);                                                
                var p2Name = Path.Combine(tempDir, string.Format("{0}/md_appdomains.dat",processSnapshot.ProcessId));
                var metaFileStream2 = File.Create(p2Name);
                var p3Name = Path.Combine(tempDir, string.Format("{0}/md_assemblies.dat",processSnapshot.ProcessId));
                var metaFileStream3 = File.Create(p3Name);
                var p4Name = Path.Combine(tempDir, string.Format("{0}/md_modules.dat",processSnapshot.ProcessId));
                var metaFileStream4 = File.Create(p4Name);
                var p5Name = Path.Combine(tempDir, string.Format("{0}/md_classes.dat",processSnapshot.ProcessId));
                var metaFileStream5 = File.Create(p5Name);
                var p6Name = Path.Combine(tempDir, string.Format("{0}/md_methods.dat",processSnapshot.ProcessId));
                var metaFileStream6 = File.Create(p6Name);
                var p7Name = Path.Combine(tempDir, string.Format("{0}/md_threads.dat",processSnapshot.ProcessId));
                var metaFileStream7 = File.Create(p7Name);

                var p8Name = Path.Combine(tempDir, string.Format("{0}/dataLoader.dat", processSnapshot.ProcessId));
                var dataLoaderStream = File.Create(p8Name);

                var p9Name = Path.Combine(tempDir, string.Format("{0}/objectGraph.dat", processSnapshot.ProcessId));
                var objectGraphStream = File.Create(p9Name);

                var p12Name = Path.Combine(tempDir, string.Format("{0}/assemblies.dat", processSnapshot.ProcessId));
                var assembliesStream = File.Create(p12Name);

                var p13Name = Path.Combine(tempDir, string.Format("{0}/classes.dat", processSnapshot.ProcessId));
                var classesStream = File.Create(p13Name);

                var p14Name = Path.Combine(tempDir, string.Format("{0}/threads.dat", processSnapshot.ProcessId));
                var threadsStream = File.Create(p14Name);

                // Written format version. It must equal the version registered in
                // LoadDefaultSchema for snapshots saved here to open without parsing their schema.
                var version = 19;

                // Constructor argument order mirrors OpenMemoryFileSnapshot, so each side stream
                // lands in the file the loader reads it from. true marks writing.
                using (var metaContext = new MetadataStreamingContext(metaFileStream1, metaFileStream2, metaFileStream3, metaFileStream4, metaFileStream5, metaFileStream6, metaFileStream7, true, version))
                using(var context = new MemorySnapshotStreamingContext(assembliesStream, dataLoaderStream, objectGraphStream, classesStream, threadsStream, metaContext, true, version))
                {
                    var pName = Path.Combine(tempDir, string.Format("{0}/process.dat", processSnapshot.ProcessId));
                    using(FileStream writer = File.Create(pName))
                    {
                        using(var tuple = new MutableTuple(context))
                        {
                           // No binder is needed when writing. The loader supplies
                           // SnapshotSerializationBinder to map names back to types.
                           var binFormatter = new BinaryFormatter { Context = new StreamingContext(StreamingContextStates.File, tuple) };
                           binFormatter.Serialize(writer, processSnapshot);
                        }
                    }
                }

                // Closing flushes every side stream to disk before CreateZipFile packs the folder.
                metaFileStream1.Close();
                metaFileStream2.Close();
                metaFileStream3.Close();
                metaFileStream4.Close();
                metaFileStream5.Close();
                metaFileStream6.Close();
                metaFileStream7.Close();
                dataLoaderStream.Close();
                objectGraphStream.Close();
                assembliesStream.Close();
                classesStream.Close();
                threadsStream.Close();
            }

            /// <summary>
            /// The thread folder uses the thread snapshot's own ProcessId. It sits beside
            /// process.dat only when that equals the owning processSnapshot's id.
            /// </summary>
            private void SerializeThreadSnapshot(ProcessSnapshot processSnapshot, ThreadSnapshot threadSnapshot, string tempDir)
            {
                try
                {
                    Directory.CreateDirectory(Path.Combine(tempDir, string.Format("{0}/{1}", threadSnapshot.ProcessId, threadSnapshot.ThreadId)));
                    var p1Name = Path.Combine(tempDir, string.Format("{0}/{1}/general.dat", threadSnapshot.ProcessId, threadSnapshot.ThreadId));
                    var generalStream = File.Create(p1Name);
                    var p2Name = Path.Combine(tempDir, string.Format("{0}/{1}/nodes.dat", threadSnapshot.ProcessId, threadSnapshot.ThreadId));
                    var nodesStream = File.Create(p2Name);
                    var p3Name = Path.Combine(tempDir, string.Format("{0}/{1}/methodIndex.dat", threadSnapshot.ProcessId, threadSnapshot.ThreadId));
                    var methodIndexesStream = File.Create(p3Name);
                    var p4Name = Path.Combine(tempDir, string.Format("{0}/{1}/headers.dat", threadSnapshot.ProcessId, threadSnapshot.ThreadId));
                    var headersStream = File.Create(p4Name);
                    var p5Name = Path.Combine(tempDir, string.Format("{0}/{1}/methodlist.dat", threadSnapshot.ProcessId, threadSnapshot.ThreadId));
                    var methodListsStream = File.Create(p5Name);
                    var p6Name = Path.Combine(tempDir, string.Format("{0}/{1}/methodHeaders.dat", threadSnapshot.ProcessId, threadSnapshot.ThreadId));
                    var methodHeadersStream = File.Create(p6Name);
                    var p7Name = Path.Combine(tempDir, string.Format("{0}/{1}/allocatedObjects.dat", threadSnapshot.ProcessId, threadSnapshot.ThreadId));
                    var allocatedObjectsStream = File.Create(p7Name);
                    var p8Name = Path.Combine(tempDir, string.Format("{0}/{1}/thread.dat", threadSnapshot.ProcessId, threadSnapshot.ThreadId));
                    var threadStream = File.Create(p8Name);

                    // Must match the version in CreateDatFiles and LoadDefaultSchema.
                    var version = 19;

                    // The four path arguments and the session info are null when writing. The
                    // loader supplies them from the extracted directory and the composite
                    // snapshot.
                    using (var context = new ThreadSnapshotStreamingContext(processSnapshot, 
                        nodesStream, 
                        methodIndexesStream, 
                        headersStream, 
                        methodListsStream, 
                        methodHeadersStream, 
                        allocatedObjectsStream, 
                        threadStream, 
                        null, 
                        null, 
                        null, 
                        null,
                        threadSnapshot.Timestamp, 
                        null,
                        version))
                    {
                        using(var tuple = new MutableTuple(context))
                        {
                            var binFormatter = new BinaryFormatter { Context = new StreamingContext(StreamingContextStates.File, tuple) };
                            binFormatter.Serialize(generalStream, threadSnapshot);
                        }
                    }

                    // Closed after serialization so all eight files are complete before the zip
                    // step.
                    generalStream.Close();
                    nodesStream.Close();
                    methodIndexesStream.Close();
                    headersStream.Close();
                    methodListsStream.Close();
                    methodHeadersStream.Close();
                    allocatedObjectsStream.Close();
                    threadStream.Close();
                }
                catch(Exception)
                { throw; }
            }

            private void CreateZipFile(string fullpath, string tempDir)
            {
                // An existing archive with the same name is replaced rather than appended to.
                if (File.Exists(fullpath))
                {
                    File.Delete(fullpath);
                }

                using (ZipFile zip = new Ionic.Zip.ZipFile(fullpath))
                {
                    // BestSpeed favors save time over size.
                    zip.CompressionLevel = Ionic.Zlib.CompressionLevel.BestSpeed;
                    // The root name "/" puts the temp folder's contents at the archive root.
                    // session.xml and schema.v2.xml are then top-level entries, as
                    // GetSnapshotSessionInfo and LoadSchema look them up.
                    zip.AddDirectory(tempDir, "/");
                    // In the Ionic zip library, -1 turns off parallel deflate, so each entry is
                    // compressed on the saving thread.
                    zip.ParallelDeflateThreshold = -1;
                    zip.Save();
                }
            }
        }
    }
}
