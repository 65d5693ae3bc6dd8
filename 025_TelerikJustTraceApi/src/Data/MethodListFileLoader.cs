/*
 * Supplies per-function own time, total time and hit count, merged by function id. An instance
 * built from a snapshot part reads and merges its whole stream at once. A live-data instance keeps
 * the folder and a UTC time window and reads lazily. It then takes only the blocks of methods.dat
 * whose headers in methodHeaders.dat CheckpointHeaderHelper selects for that window. Dispose drops
 * the cached list, so the next GetMethodList call on a live instance reads the files again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Telerik.JustTrace.Api.Data.FileSnapshot;

namespace Telerik.JustTrace.Api.Data
{
    public sealed class MethodListFileLoader : IMethodListLoader, IDisposable
    {
        private int version;
        private string path;
        private List<MethodListEntry> methodList;

        private DateTime? StartTime { get; set; }

        private DateTime? EndTime { get; set; }

        public static MethodListFileLoader FromLiveData(string path, DateTime? startTime, DateTime? endTime, int version)
        {
            // Both bounds are stored in UTC, and a null bound stays null.
            return new MethodListFileLoader
            {
                StartTime = startTime == null ? (DateTime?)null : ((DateTime)startTime).ToUniversalTime(),
                EndTime = endTime == null ? (DateTime?)null : ((DateTime)endTime).ToUniversalTime(),
                path = path,
                version = version,
            };
        }

        public static MethodListFileLoader FromSnapshotPart(VersionedBinaryReader methodListReader)
        {
            var mergedLists = new Dictionary<uint, MethodListEntry>();
            ReadMethodList(methodListReader, mergedLists);
            return new MethodListFileLoader { methodList = new List<MethodListEntry>(mergedLists.Values) };
        }

        public IList<MethodListEntry> GetMethodList()
        {
            // Read lazily once and cached. A snapshot-part instance is read when it is made.
            return methodList ?? (methodList = ReadMethodListFromLiveData());
        }

        public void Dispose()
        {
            if (methodList != null)
            {
                methodList.Clear();
                methodList = null;
            }
        }

        /// <summary>
        /// Writes the entries in list order as packed _MethodListEntry structs of Marshal.SizeOf
        /// bytes each, with no count prefix, so 10 entries of stride s take 10·s bytes. Only the
        /// four fields shown are copied.
        /// </summary>
        internal unsafe void Write(Stream methodListStream)
        {
            GetMethodList();
            int stride = Marshal.SizeOf(typeof(MethodListEntry._MethodListEntry));

            byte[] rawContent = new byte[methodList.Count * stride];
            fixed (byte* pRaw = rawContent)
            {
                var pEntry = (MethodListEntry._MethodListEntry*)pRaw;
                foreach (var entry in methodList)
                {
                    pEntry->FunctionId = entry.FunctionId;
                    pEntry->OwnTime = entry.OwnTime;
                    pEntry->TotalTime = entry.TotalTime;
                    pEntry->HitCount = entry.HitCount;
                    pEntry++;
                }
            }

            methodListStream.Write(rawContent, 0, rawContent.Length);
        }

        /// <summary>
        /// The default methodCount of -1 casts to ulong.MaxValue, so reading then stops only at the
        /// end of the stream. Otherwise at most methodCount entries are read, and 0 reads none.
        /// When a function id is already present, the new entry's times and hit count are summed
        /// into the stored one: OwnTime 5 and 7 for one id give 12.
        /// </summary>
        private static void ReadMethodList(VersionedBinaryReader reader, Dictionary<uint, MethodListEntry> mergedLists, long methodCount = -1)
        {
            ulong r = (ulong)methodCount;
            long streamLength = reader.BaseStream.Length;
            while (reader.BaseStream.Position < streamLength && r-- > 0)
            {
                var methodListEntry = MethodListEntry.ReadMethodListEntry(reader);

                MethodListEntry currentEntry;
                if (mergedLists.TryGetValue(methodListEntry.FunctionId, out currentEntry))
                {
                    currentEntry.OwnTime += methodListEntry.OwnTime;
                    currentEntry.TotalTime += methodListEntry.TotalTime;
                    currentEntry.HitCount += methodListEntry.HitCount;
                }
                else
                    mergedLists.Add(methodListEntry.FunctionId, methodListEntry);
            }
        }

        /// <summary>
        /// Headers are read from methodHeaders.dat in the live folder and filtered by the stored
        /// time window.
        /// </summary>
        private IList<MethodListHeader> GetEligibleHeaders()
        {
            string headersFileName = Path.Combine(path, "methodHeaders.dat");
            var headerHelper = new CheckpointHeaderHelper<MethodListHeader>(StartTime, EndTime, headersFileName, version, MethodListHeader.ReadMethodListHeader);
            return headerHelper.GetEligibleSnapshots();
        }

        /// <summary>
        /// For each eligible header, seeks to its Offset and reads up to Length entries, merging
        /// across all blocks. When no header is eligible it returns an empty list without opening
        /// methods.dat. The result is sorted by OwnTime, highest first.
        /// </summary>
        private List<MethodListEntry> ReadMethodListFromLiveData()
        {
            IList<MethodListHeader> headers = this.GetEligibleHeaders();
            if (headers.Count == 0)
                return new List<MethodListEntry>();

            string methodListFileName = Path.Combine(path, "methods.dat");

            Dictionary<uint, MethodListEntry> mergedLists = new Dictionary<uint, MethodListEntry>();

            using (var stream = new FileStream(methodListFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (var reader = new VersionedBinaryReader(stream, this.version))
                {
                    foreach (MethodListHeader header in headers)
                    {
                        reader.BaseStream.Position = header.Offset;
                        ReadMethodList(reader, mergedLists, header.Length);
                    }
                }
            }

            List<MethodListEntry> resultList = new List<MethodListEntry>(mergedLists.Values);
            resultList.Sort(delegate(MethodListEntry x, MethodListEntry y)
            {
                return y.OwnTime.CompareTo(x.OwnTime);
            });

            return resultList;
        }
    }
}
