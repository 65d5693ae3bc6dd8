using System;
using System.Collections.Generic;
using System.IO;
using Telerik.JustTrace.Api.Data.FileSnapshot;

namespace Telerik.JustTrace.Api.Data
{
    /// <summary>
    /// This class contains methods related to checkpoint headers - reading them and finding
    /// which headers need to be loaded in a given situation.
    /// </summary>
    internal class CheckpointHeaderHelper<THeader>
        where THeader : class, ICheckpointHeader
    {
        private const int StreamBufferSize = 1024 * 64;

        private readonly DateTime? startTime;
        private readonly DateTime? endTime;
        private readonly string headerFilePath;
        private readonly int binaryVersion;
        private readonly Func<VersionedBinaryReader, THeader> readHeader;

        /// <param name="startTime">
        /// The time relative to Tracking Start of when the profiling start.
        /// null means the profiling started from the very beginning.
        /// So all snapshots in a certain time span need to be loaded.
        /// </param>
        /// <param name="endTime">
        /// null means there is no ending.
        /// </param>
        public CheckpointHeaderHelper(DateTime? startTime, DateTime? endTime, string headerFilePath, int binaryVersion, Func<VersionedBinaryReader, THeader> readHeader)
        {
            this.startTime = startTime;
            this.endTime = endTime;
            this.headerFilePath = headerFilePath;
            this.binaryVersion = binaryVersion;
            this.readHeader = readHeader;
        }

        /// <summary>
        /// Returns headers in file order, from the first whose midpoint is at or after the start
        /// through the last whose midpoint is at or before the end. The midpoint is
        /// (TimeCheckpointStarted + Timestamp) / 2, and comparisons double the other side to avoid
        /// dividing. For example, started 10 and stamp 20 with end 14 gives 28 &lt; 30, so that
        /// header is excluded.
        /// </summary>
        public IList<THeader> GetEligibleSnapshots()
        {
            var headersToLoad = new List<THeader>();

            // FileShare.ReadWrite allows reading while another writer still has the file open.
            using (var stream = new FileStream(this.headerFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, StreamBufferSize))
            {
                var reader = new VersionedBinaryReader(stream, this.binaryVersion);

                if (startTime != null)
                {
                    // Headers are fixed-size records. Integer division ignores a trailing partial
                    // record.
                    long numHeaders = reader.BaseStream.Length / reader.GetSize<THeader>();

                    // Binary search
                    if (numHeaders > 0)
                    {
                        bool inTimeSpan;
                        THeader header;
                        this.BinarySearchForFirstHeader(numHeaders, reader, out inTimeSpan, out header);

                        // After the search the reader sits just past the returned header, so the
                        // loop below continues with the following one.
                        if (inTimeSpan || endTime == null || (2 * endTime.Value.Ticks >= header.TimeCheckpointStarted.Ticks + header.Timestamp.Ticks && header.Timestamp.Ticks >= startTime.Value.Ticks))
                        {
                            headersToLoad.Add(header);
                        }
                        else
                        {
                            return headersToLoad;
                        }
                    }
                }

                // Then continue adding snapshots till the end or till the endTime is reached.
                var streamLength = reader.BaseStream.Length;
                var length = streamLength - (streamLength % reader.GetSize<THeader>());
                while (reader.BaseStream.Position < length)
                {
                    var header = this.readHeader(reader);

                    // Stops at the first header whose midpoint lies past the end, which relies on
                    // the headers being in time order.
                    if (endTime != null && 2 * endTime.Value.Ticks < header.Timestamp.Ticks + header.TimeCheckpointStarted.Ticks)
                    {
                        break;
                    }

                    headersToLoad.Add(header);
                }

            }

            return headersToLoad;
        }

        /// <summary>
        /// Requires startTime to be non-null and the headers to be sorted by time. Timestamp acts
        /// as the checkpoint end.
        /// </summary>
        private long BinarySearchForFirstHeader(long numberOfHeaders, VersionedBinaryReader br, out bool found, out THeader current)
        {
            found = false;
            current = default(THeader);

            if (numberOfHeaders <= 0)
            {
                return -1;
            }

            var left = (long)0;
            var right = numberOfHeaders - 1;
            var mid = (long)0;

            // Read first
            current = this.ReadNthHeader(br, mid);

            // The key is the first checkpoint whose end is after the start position.
            while (left <= right)
            {
                // Get the middle
                mid = (left + right) / 2;
                current = this.ReadNthHeader(br, mid);

                if (current.Timestamp < startTime.Value)
                {
                    left = mid + 1;
                }
                else if (current.TimeCheckpointStarted > startTime.Value)
                {
                    right = mid - 1;
                }
                else if (current.TimeCheckpointStarted <= startTime.Value && startTime.Value <= current.Timestamp)
                {
                    found = true;
                    break;
                }
            }

            // If the middle of the current checkpoint lies before the start, move on to the next one
            var currStart = current.Timestamp.Ticks + current.TimeCheckpointStarted.Ticks;

            // Steps to the next header when the midpoint falls before the start, unless this is
            // already the last header.
            if ((currStart < 2 * this.startTime.Value.Ticks) && mid < numberOfHeaders - 1)
            {
                mid++;
                current = this.ReadNthHeader(br, mid);
            }

            return mid;
        }

        private THeader ReadNthHeader(VersionedBinaryReader reader, long index)
        {
            reader.BaseStream.Seek(index * reader.GetSize<THeader>(), SeekOrigin.Begin);
            return this.readHeader(reader);
        }
    }
}
