/*
 * Reads memory snapshots from a profiled process's working directory. There, an offsets file
 * lists, for each snapshot, a start position in the data file and a position in the
 * type-statistics file. ProcessDataFiles resumes from FileOffsetActual. For each remaining
 * snapshot it builds a DataLoader typed by the address size from the data file header and chained
 * to the previous loader. It then feeds that loader messages, one type byte at a time, through
 * ProcessMessage. FileOffsetActual, the header values and the previous loader persist on the
 * instance, so repeated calls on one FileProcessor continue where the last stopped.
 */
using Telerik.JustTrace.Api.Session;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Telerik.JustTrace.Api.Data.Memory
{
    public class FileProcessor
    {
        /// <summary>
        /// Buffer size for both the data-file stream and the buffered offsets reader.
        /// </summary>
        public static readonly int DefaultBufferSize = 65536;
        public static readonly string DataFileName = "data.dat";
        public static readonly string TypeStatsFileName = "typestat.dat";
        public static readonly string OffsetsFileName = "offset.dat";

        /// <summary>
        /// The loader ProcessMessage dispatches to; replaced for each snapshot.
        /// </summary>
        private DataLoaderBase dataLoader;
        /// <summary>
        /// Pointer width read from the data file header; stays 0 until a snapshot starting at
        /// offset 0 has been read, and persists across calls.
        /// </summary>
        private int addressSize;
        /// <summary>
        /// Header flag passed to every loader created afterwards.
        /// </summary>
        private bool callStackCollected;

        public FileProcessor()
        {
            this.FileOffsetActual = 0;
            this.FileReadComplete = false;
        }

        /// <summary>
        /// Handed to the next loader as its predecessor and kept across calls; the "as" cast yields
        /// null if the previous loader used the other id width.
        /// </summary>
        private DataLoaderBase PrevDataLoader { get; set; }

        /// <summary>
        /// A size of 4 selects 32-bit ids; any other nonzero size selects 64-bit. It throws when
        /// this instance never read the header, which happens if its first snapshot does not start
        /// at offset 0.
        /// </summary>
        private bool Is32BitApp()
        {
            if (this.addressSize == 0)
            {
                throw new ArgumentException("Address size not set yet.");
            }
            return this.addressSize == 4;
        }

        /// <summary>
        /// Resume position in the data file: FindFirstUnprocessedOffset picks the first snapshot
        /// starting at or after it.
        /// </summary>
        internal long FileOffsetActual { get; private set; }

        /// <summary>
        /// True when the last message handled reported its snapshot finished.
        /// </summary>
        internal bool FileReadComplete { get; private set; }

        /// <summary>
        /// Reads only the offsets file, so it tells whether a snapshot starts at or past the resume
        /// point without touching the data file.
        /// </summary>
        public bool HasPendingSnapshots(ProfiledTarget target)
        {
            // The working directory and file name are joined with a backslash in one string;
            // Path.Combine with a single argument returns it unchanged.
            var fileName = Path.Combine($"{target.ProcessWorkingDir}\\{FileProcessor.OffsetsFileName}");

            var offsets = this.ReadOffsets(fileName);
            var startOffsetIndex = this.FindFirstUnprocessedOffset(offsets);

            return startOffsetIndex < offsets.Count;
        }

        public IList<DataLoaderBase> ProcessDataFiles(ProfiledTarget target)
        {
            IList<DataLoaderBase> dataLoaders = new List<DataLoaderBase>();

            var dataFileName = Path.Combine($"{target.ProcessWorkingDir}\\{FileProcessor.DataFileName}");
            var typeStatsFileName = Path.Combine($"{target.ProcessWorkingDir}\\{FileProcessor.TypeStatsFileName}");
            var offsetFileName = Path.Combine($"{target.ProcessWorkingDir}\\{FileProcessor.OffsetsFileName}");

            var offsets = this.ReadOffsets(offsetFileName);
            var startOffsetIndex = this.FindFirstUnprocessedOffset(offsets);

            // Having nothing new to read is an error here, unlike HasPendingSnapshots, which just
            // returns false.
            if (startOffsetIndex >= offsets.Count)
            {
                throw new Exception("Snapshot contains no data.");
            }

            // The length is taken once and bounds the last snapshot, so bytes appended to the data
            // file after this point are not read by this call.
            long dataFileLength = new System.IO.FileInfo(dataFileName).Length;

            MemoryProfilerMessageType lastMsgType = MemoryProfilerMessageType.MT_Unknown;
            // FileShare.ReadWrite lets the open succeed while another handle is still writing the
            // file.
            using (var fileStream = new FileStream(dataFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, FileProcessor.DefaultBufferSize))
            using (var reader = new BinaryReader(fileStream, Encoding.Unicode))
            {
                for (; startOffsetIndex < offsets.Count; startOffsetIndex++)
                {
                    FileOffset offset = offsets[startOffsetIndex];
                    // Each snapshot ends where the next one starts, and the last one ends at the
                    // file length; e.g. starts 0, 5000 and 9000 with a 12000-byte file give ranges
                    // 0-5000, 5000-9000 and 9000-12000.
                    long dataFileEndOffset = (startOffsetIndex == (offsets.Count - 1))
                        ?
                            dataFileLength
                        :
                            offsets[startOffsetIndex + 1].GCStartedOffset;

                    reader.BaseStream.Seek(offset.GCStartedOffset, System.IO.SeekOrigin.Begin);

                    // Only the data file's first two bytes form the header: the address size, then
                    // 1 when call stacks were collected.
                    if (offset.GCStartedOffset == 0)
                    {
                        this.addressSize = reader.ReadByte();
                        this.callStackCollected = reader.ReadByte() == 1;
                    }

                    if (Is32BitApp())
                    {
                        this.dataLoader = new DataLoader<uint>(reader, this.callStackCollected, typeStatsFileName, offset.TypeStatOffset, PrevDataLoader as DataLoader<uint>);
                    }
                    else
                    {
                        this.dataLoader = new DataLoader<ulong>(reader, this.callStackCollected, typeStatsFileName, offset.TypeStatOffset, PrevDataLoader as DataLoader<ulong>);
                    }

                    // The loader is listed before its messages are read, so the result also holds
                    // loaders whose snapshot stopped unfinished.
                    dataLoaders.Add(this.dataLoader);

                    while (reader.BaseStream.Position < dataFileEndOffset)
                    {
                        // Each message starts with a one-byte type tag; the loader then reads the
                        // payload that follows.
                        MemoryProfilerMessageType msgType = (MemoryProfilerMessageType)reader.ReadByte();
                        bool snapshotFinished = ProcessMessage(msgType, lastMsgType, dataFileEndOffset);

                        lastMsgType = msgType;
                        // Progress is recorded after every message; a partly written snapshot
                        // records its own start, so it is retried whole on the next call.
                        this.FileOffsetActual = snapshotFinished ? reader.BaseStream.Position : offset.GCStartedOffset;
                        this.FileReadComplete = snapshotFinished;

                        // An unfinished message or a GC-finished message ends this snapshot's
                        // loop; the outer loop then moves on to the next offset.
                        if (!snapshotFinished || msgType == MemoryProfilerMessageType.MT_GCFinished)
                        {
                            break;
                        }
                    }

                    // Kept so that the next snapshot's loader, in this call or a later one, is
                    // chained to this one.
                    PrevDataLoader = this.dataLoader;
                }
            }

            return dataLoaders;
        }

        /// <summary>
        /// Returns offsets.Count when every snapshot starts before the resume point; e.g. starts 0,
        /// 5000 and 9000 with FileOffsetActual 5200 give index 2.
        /// </summary>
        private int FindFirstUnprocessedOffset(List<FileOffset> offsets)
        {
            var offsetIndex = offsets.FindIndex(offset => offset.GCStartedOffset >= this.FileOffsetActual);
            if (offsetIndex != -1)
            {
                return offsetIndex;
            }

            return offsets.Count;
        }

        /// <summary>
        /// The offsets file is a run of 16-byte records of two Int64 values each. A 48-byte file
        /// yields three entries, and a trailing partial record makes ReadInt64 throw
        /// EndOfStreamException.
        /// </summary>
        private List<FileOffset> ReadOffsets(string offsetFileName)
        {
            var offsets = new List<FileOffset>();
            long offsetFileLength = new System.IO.FileInfo(offsetFileName).Length;
            using (var fileStream = new FileStream(offsetFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var bufferedStream = new BufferedStream(fileStream, FileProcessor.DefaultBufferSize))
            using (var reader = new BinaryReader(bufferedStream, Encoding.Unicode))
            {
                while (reader.BaseStream.Position < offsetFileLength)
                {
                    long gcStartedOffset = reader.ReadInt64();
                    long typeStatOffset = reader.ReadInt64();

                    offsets.Add(new FileOffset { GCStartedOffset = gcStartedOffset, TypeStatOffset = typeStatOffset });
                }
            }

            return offsets;
        }

        /// <summary>
        /// Start of one snapshot in the data file, and the position handed to its loader for the
        /// type-statistics file.
        /// </summary>
        private class FileOffset
        {
            internal long GCStartedOffset;
            internal long TypeStatOffset;
        }

        /// <summary>
        /// Routes one message to the matching loader method and returns its finished flag. An
        /// unknown type throws with the current and previous types, which aborts the call and
        /// leaves FileOffsetActual at its last recorded value.
        /// </summary>
        private bool ProcessMessage(MemoryProfilerMessageType msgType, MemoryProfilerMessageType lastMsgType, long dataFileEndOffset)
        {
            bool result = false;
            switch (msgType)
            {
                case MemoryProfilerMessageType.MT_GCStarted:
                    {
                        result = this.dataLoader.ProcessGCStartedMessage(dataFileEndOffset);
                        break;
                    }
                case MemoryProfilerMessageType.MT_GCFinished:
                    {
                        result = this.dataLoader.ProcessGCFinishedMessage(dataFileEndOffset);
                        break;
                    }
                case MemoryProfilerMessageType.MT_ObjectRefs:
                    {
                        result = this.dataLoader.ProcessObjectRefsMessage(dataFileEndOffset);
                        break;
                    }
                case MemoryProfilerMessageType.MT_ClassInfo:
                    {
                        result = this.dataLoader.ProcessClassMessage(dataFileEndOffset);
                        break;
                    }
                case MemoryProfilerMessageType.MT_ClassLayout:
                    {
                        result = this.dataLoader.ProcessClassLayoutMessage(dataFileEndOffset);
                        break;
                    }
                case MemoryProfilerMessageType.MT_ThreadCreated:
                    {
                        result = this.dataLoader.ProcessThreadCreatedMessage(dataFileEndOffset);
                        break;
                    }
                case MemoryProfilerMessageType.MT_ThreadDestroyed:
                    {
                        result = this.dataLoader.ProcessThreadDestroyedMessage(dataFileEndOffset);
                        break;
                    }
                case MemoryProfilerMessageType.MT_RootRefs:
                    {
                        result = this.dataLoader.ProcessRootRefsMessage(dataFileEndOffset);
                        break;
                    }
                case MemoryProfilerMessageType.MT_AssemblyInfo:
                    {
                        result = this.dataLoader.ProcessAssemblyInfoMessage(dataFileEndOffset);
                        break;
                    }
                case MemoryProfilerMessageType.MT_GenerationBounds:
                    {
                        result = this.dataLoader.ProcessGenerationBounds(dataFileEndOffset);
                        break;
                    }
                case MemoryProfilerMessageType.MT_ObjectSize:
                    {
                        result = this.dataLoader.ProcessObjectSizeMessage(dataFileEndOffset);
                        break;
                    }
                case MemoryProfilerMessageType.MT_StringValues:
                    {
                        result = this.dataLoader.ProcessStringValuesMessage(dataFileEndOffset);
                        break;
                    }
                case MemoryProfilerMessageType.MT_StaticField:
                    {
                        result = this.dataLoader.ProcessStaticFieldsMessage(dataFileEndOffset);
                        break;
                    }
                default:
                    {
                        throw new Exception(String.Format("unsupported message type ({0}) (last {1})", msgType, lastMsgType));
                    }
            }
            return result;
        }
    }
}
