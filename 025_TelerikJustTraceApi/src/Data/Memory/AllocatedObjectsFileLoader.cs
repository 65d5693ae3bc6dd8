/*
 * Reads allocated-object records, which are chained as linked lists in a binary stream, and totals
 * them per class for call tree nodes. A loader wraps either a reader taken from a snapshot part or
 * allocatedObjects.dat in a live data folder. The live file is opened with FileShare.ReadWrite, so
 * it can be read while another handle still writes to it. Parsing and writing of records are
 * handed to the given DataLoaderBase, so the record layout is whatever that loader uses. Dispose
 * closes the reader.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Telerik.JustTrace.Api.Data.FileSnapshot;

namespace Telerik.JustTrace.Api.Data.Memory
{
    public sealed class AllocatedObjectsFileLoader : IAllocatedObjectsLoader, IDisposable
    {
        private readonly DataLoaderBase dataLoader;

        public static AllocatedObjectsFileLoader FromSnapshotPart(DataLoaderBase dataLoader, VersionedBinaryReader allocatedObjectsReader)
        {
            return new AllocatedObjectsFileLoader(dataLoader, allocatedObjectsReader);
        }

        public static AllocatedObjectsFileLoader FromLiveData(DataLoaderBase dataLoader, string path, int version)
        {
            var allocatedObjectsFileName = Path.Combine(path, "allocatedObjects.dat");
            var allocatedObjectsFileStream = new FileStream(allocatedObjectsFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            var allocatedObjectsReader = new VersionedBinaryReader(allocatedObjectsFileStream, version);

            // Only the live-data path sets AllocatedObjectsFileName. MemoryCallTreeFileLoader
            // checks for a non-empty name before opening its own second reader on the same file.
            return new AllocatedObjectsFileLoader(dataLoader, allocatedObjectsReader)
            {
                AllocatedObjectsFileName = allocatedObjectsFileName
            };
        }

        private AllocatedObjectsFileLoader(DataLoaderBase dataLoader, VersionedBinaryReader allocatedObjectsReader)
        {
            this.AllocatedObjectsReader = allocatedObjectsReader;
            this.dataLoader = dataLoader;
        }

        public string AllocatedObjectsFileName { get; private set; }

        public VersionedBinaryReader AllocatedObjectsReader { get; private set; }

        /// <summary>
        /// Each entry of mergedObjectLists is the stream offset of a list head, and each list is
        /// followed through NextAllocatedObjectOffset until it reaches 0. Null or empty input
        /// returns false with null statistics. Otherwise the result has one entry per distinct
        /// ClassId: two lists holding 3 and 2 objects of one class give Count 5 and the sum of
        /// their sizes.
        /// </summary>
        public bool GetCallTreeNodeStatistics(long[] mergedObjectLists, out ICollection<FunctionNodeAllocatedObjectStatistics> statistics)
        {
            statistics = null;
            if ((mergedObjectLists == null) || (mergedObjectLists.Length == 0))
                return false;

            VersionedBinaryReader reader = this.AllocatedObjectsReader;

            Dictionary<uint, FunctionNodeAllocatedObjectStatistics> stats = new Dictionary<uint, FunctionNodeAllocatedObjectStatistics>();

            // One info struct is reused for every record and filled by ref, so no per-record
            // allocation occurs.
            AllocatedObjectInfo allocObjInfo = new AllocatedObjectInfo();

            for (int i = 0; i < mergedObjectLists.Length; i++)
            {
                long objectOffset = mergedObjectLists[i];
                // Offset 0 ends a list, so a head of 0 counts as an empty list.
                while (objectOffset != 0)
                {
                    // Every record is read after an absolute seek, so the reader's previous
                    // position is lost.
                    reader.BaseStream.Seek(objectOffset, SeekOrigin.Begin);
                    this.dataLoader.ReadAllocatedObject(ref allocObjInfo, reader);
                    objectOffset = allocObjInfo.NextAllocatedObjectOffset;

                    FunctionNodeAllocatedObjectStatistics stat;
                    if (!stats.TryGetValue(allocObjInfo.ClassId, out stat))
                    {
                        stat = new FunctionNodeAllocatedObjectStatistics() { ClassId = allocObjInfo.ClassId };
                        stats.Add(allocObjInfo.ClassId, stat);
                    }

                    stat.Count++;
                    stat.TotalSize += allocObjInfo.Size;
                }
            }

            statistics = stats.Values.ToArray();

            return true;
        }

        public void ReadAllocatedObject(ref AllocatedObjectInfo allocatedObjectInfo, BinaryReader reader)
        {
            this.dataLoader.ReadAllocatedObject(ref allocatedObjectInfo, reader);
        }

        public void WriteAllocatedObject(ref AllocatedObjectInfo allocObjInfo, byte[] buffer, Stream allocatedObjects)
        {
            this.dataLoader.WriteAllocatedObject(ref allocObjInfo, buffer, allocatedObjects);
        }

        public void Dispose()
        {
            this.AllocatedObjectsReader.Dispose();
        }
    }
}
