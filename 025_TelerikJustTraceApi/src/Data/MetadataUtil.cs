/*
 * Loads profiler metadata for one process and session from a metadata.dat file into an
 * IProcessMetadata, a little at a time. Update can be called again and again. It keeps the reader
 * open and remembers the offset just past the last complete record, so each call reads only
 * records appended since the previous call and stops at a partial record. Dispose closes the
 * stream; a later Update reopens the file and resumes from the same remembered offset.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Text;
using Telerik.JustTrace.Api.Data.FileSnapshot;
using Telerik.JustTrace.Api.Data.Performance;
using Telerik.JustTrace.Api.Session;

namespace Telerik.JustTrace.Api.Data
{
    internal class MetadataUtil : IDisposable
    {
        private const int PublicKeyTokenLength = 8;
        #region Fields

        private readonly int processId;
        private readonly IProcessMetadata metadata;
        private readonly SessionConfiguration config;
        private readonly int version;
        /// <summary>
        /// Created lazily by the first Update that finds the file; null again after Dispose.
        /// </summary>
        private VersionedBinaryReader reader;
        /// <summary>
        /// Offset of the first byte not yet consumed as a whole record; it only moves forward after
        /// a record has been fully read.
        /// </summary>
        private long lastFilePos;

        #endregion // Fields

        #region Constructor

        internal MetadataUtil(SessionConfiguration config, IProcessMetadata metadata, int version)
        {
            this.processId = metadata.ProcessId;
            this.config = config;
            this.reader = null;
            this.lastFilePos = 0;
            this.metadata = metadata;
            this.version = version;
        }

        #endregion // Constructors

        /// <summary>
        /// Release unmananged resources.
        /// </summary>
        public void Dispose()
        {
            // Only the stream is released; lastFilePos is kept, so a later Update reopens the file
            // and seeks back to where reading stopped.
            if (this.reader != null)
            {
                this.reader.BaseStream.Dispose();
                this.reader = null;
            }
        }

        internal IProcessMetadata Metadata
        {
            get { return this.metadata; }
        }

        internal void Update()
        {
            // The directory name joins the process id and the session GUID in braced form, e.g.
            // process 1234 gives "1234_{...}".
            string workingDir = Path.Combine(config.WorkingDirectory, processId.ToString() + "_" + config.SessionId.ToString("B"));
            string metadataFile = Path.Combine(workingDir, "metadata.dat");

            // No file yet means nothing has been written; the call is a no-op and can be retried
            // later.
            if (!File.Exists(metadataFile))
            {
                return;
            }

            if (this.reader == null)
            {
                // FileShare.ReadWrite lets the file stay open while it is still being written and
                // appended to.
                FileStream fs = new FileStream(metadataFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1024 * 1024);
                this.reader = new VersionedBinaryReader(fs, Encoding.Unicode, this.version);
            }

            FileInfo fInfo = new FileInfo(metadataFile);
            // The length is captured once, so records appended while this loop runs are left for
            // the next call.
            long len = fInfo.Length;

            if (lastFilePos >= len)
            {
                return;
            }

            // Seeking every call is needed because the stream position may have moved past
            // lastFilePos on a previously aborted partial read.
            this.reader.BaseStream.Seek(lastFilePos, SeekOrigin.Begin);

            while (this.reader.BaseStream.Position < len)
            {
                try
                {
                    // Each record is an Int32 type tag followed by that type's payload, read by
                    // the matching DeserializeHelper.
                    MetadataRecordType type = (MetadataRecordType)this.reader.ReadInt32();
                    switch (type)
                    {
                        case MetadataRecordType.AssemblyInfo:
                            ReadAssemblyInfo();
                            break;
                        case MetadataRecordType.ClassInfo:
                            ClassInfo classInfo = ClassInfo.DeserializeHelper(this.reader);
                            this.metadata.Classes[classInfo.Id] = classInfo;
                            break;
                        case MetadataRecordType.FunctionInfo:
                            FunctionInfo functionInfo = FunctionInfo.DeserializeHelper(this.reader);
                            this.metadata.Functions[functionInfo.Id] = functionInfo;
                            break;
                        case MetadataRecordType.ModuleInfo:
                            ModuleInfo moduleInfo = ModuleInfo.DeserializeHelper(this.reader);
                            this.metadata.Modules[moduleInfo.Id] = moduleInfo;
                            break;
                        case MetadataRecordType.AppDomainInfo:
                            AppDomainInfo domainInfo = AppDomainInfo.DeserializeHelper(this.reader);
                            this.metadata.AppDomains[domainInfo.Id] = domainInfo;
                            break;
                        case MetadataRecordType.FunctionBlockOffsets:
                            FunctionBlockOffsetsInfo blockOffsets = FunctionBlockOffsetsInfo.DeserializeHelper(this.reader);
                            // This record only adds offsets to a function stored under the same
                            // id, so a FunctionInfo record with that id must have been read
                            // earlier.
                            metadata.Functions[blockOffsets.Id].BlockOffsets = blockOffsets.BlockOffsets;
                            break;
                        default:
                            // An unknown tag throws out of Update with lastFilePos still at the
                            // start of that record.
                            throw new Exception(string.Format("Unsupported metadata record type ({0})", type));
                    }
                }
                catch (EndOfStreamException)
                {
                    //ignore and use the metadata gathered so far.
                    break;
                }

                // Skipped on EndOfStreamException, so a half-written record is read again from its
                // start on the next Update.
                this.lastFilePos = this.reader.BaseStream.Position;
            }
        }

        /// <summary>
        /// The numeric values are the type tags stored in the file and must match the writer.
        /// </summary>
        private enum MetadataRecordType
        {
            AssemblyInfo = 1,
            ClassInfo = 2,
            FunctionInfo = 3,
            ModuleInfo = 4,
            AppDomainInfo = 5,
            FunctionBlockOffsets = 6
        };

        public enum SpecialFunctionIds : ulong
        {
            SPECIAL_FUNC_ROOT = 0,
            SPECIAL_FUNC_MANAGED_TO_UNMANAGED = 1,
            SPECIAL_FUNC_UNMANAGED_TO_MANAGED = 2,
            SPECIAL_FUNC_UNMANAGED = 3,

            SPECIAL_FUNC_RESERVED1 = 4,
            SPECIAL_FUNC_RESERVED2 = 5,
            SPECIAL_FUNC_RESERVED3 = 6,
            SPECIAL_FUNC_RESERVED4 = 7,
            SPECIAL_FUNC_RESERVED5 = 8,
            SPECIAL_FUNC_RESERVED6 = 9,
            SPECIAL_FUNC_RESERVED7 = 10,
            SPECIAL_FUNC_RESERVED8 = 11,
            SPECIAL_FUNC_RESERVED9 = 12,

            SPECIAL_FUNC_COUNT = 13
        }

        /// <summary>
        /// Assemblies are grouped by app domain id, then keyed by assembly id. The inner dictionary
        /// is created the first time a domain is seen, and a later record with the same assembly id
        /// replaces the earlier one.
        /// </summary>
        private void ReadAssemblyInfo()
        {
            AssemblyInfo assemblyInfo = AssemblyInfo.DeserializeHelper(this.reader);
            ConcurrentDictionary<ulong, AssemblyInfo> assemblies;
            if (!this.metadata.Assemblies.TryGetValue(assemblyInfo.AppDomainId, out assemblies))
            {
                assemblies = new ConcurrentDictionary<ulong, AssemblyInfo>();
                this.metadata.Assemblies[assemblyInfo.AppDomainId] = assemblies;
            }

            assemblies[assemblyInfo.Id] = assemblyInfo;
        }
    }
}
