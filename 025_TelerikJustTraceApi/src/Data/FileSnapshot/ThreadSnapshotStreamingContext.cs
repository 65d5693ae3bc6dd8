/*
 * Bundles the seven streams of one thread snapshot with a VersionedBinaryReader over each, plus
 * four part URIs, the snapshot timestamp, session info and the owning ProcessSnapshot. Everything
 * is set once by the internal constructor and exposed through read-only properties. Callers read
 * the snapshot through the readers and can reach the raw streams directly. Dispose only flushes
 * the streams that can be written; it closes neither streams nor readers.
 */
using System;
using System.IO;
using System.Text;
using Telerik.JustTrace.Api.Session;

namespace Telerik.JustTrace.Api.Data.FileSnapshot
{
    /// <summary>
    /// Represents some metadata and streams needed for working with the thread snapshot, along with a VersionedBinaryReader for each stream.
    /// Flushes the writable streams when disposed.
    /// </summary>
    public class ThreadSnapshotStreamingContext :IDisposable
    {
        /// <summary>
        /// Every reader gets the same version, so all parts of one snapshot are read under one
        /// format rule. Only the node, method index, method list and allocated objects streams come
        /// with a part URI; the header, method headers and thread context state streams have none.
        /// </summary>
        internal ThreadSnapshotStreamingContext(ProcessSnapshot parent, Stream nodeStream, Stream methodIndexStream, Stream headerStream, Stream methodListStream, Stream methodHeadersStream, Stream allocatedObjectsStream, Stream threadContextStateStream, string nodePartUri, string methodIndexPartUri, string methodListPartUri, string allocatedObjectsPartUri, DateTime snapshotTimestamp, ISessionInfo sessionInfo, int version)
        {
            Parent = parent;
            ThreadContextStateStream = threadContextStateStream;
            NodeStream = nodeStream;
            MethodIndexStream = methodIndexStream;
            HeaderStream = headerStream;
            AllocatedObjectsStream = allocatedObjectsStream;
            MethodHeadersStream = methodHeadersStream;
            MethodListStream = methodListStream;

            NodeReader = new VersionedBinaryReader(nodeStream, version);
            MethodIndexReader = new VersionedBinaryReader(methodIndexStream, version);
            HeaderReader = new VersionedBinaryReader(headerStream, version);
            MethodListReader = new VersionedBinaryReader(methodListStream, version);
            MethodHeadersReader = new VersionedBinaryReader(methodHeadersStream, version);
            AllocatedObjectsReader = new VersionedBinaryReader(allocatedObjectsStream, version);
            // Only this reader gets an explicit encoding, Encoding.Unicode (UTF-16 little-endian),
            // so strings in the thread context state stream are read as UTF-16; the other readers
            // use the two-argument constructor.
            ThreadContextStateReader = new VersionedBinaryReader(threadContextStateStream, Encoding.Unicode, version);
            NodePartUri = nodePartUri;
            MethodIndexPartUri = methodIndexPartUri;
            MethodListPartUri = methodListPartUri;
            AllocatedObjectsPartUri = allocatedObjectsPartUri;
            SnapshotTimestamp = snapshotTimestamp;
            SessionInfo = sessionInfo;
        }

        public ProcessSnapshot Parent { get; private set; }

        public Stream ThreadContextStateStream { get; private set; }

        public Stream NodeStream { get; private set; }

        public Stream MethodIndexStream { get; private set; }

        public Stream HeaderStream { get; private set; }

        public Stream AllocatedObjectsStream { get; private set; }

        public Stream MethodHeadersStream { get; private set; }

        public Stream MethodListStream { get; private set; }

        public VersionedBinaryReader ThreadContextStateReader { get; private set; }

        public VersionedBinaryReader NodeReader { get; private set; }

        public VersionedBinaryReader MethodIndexReader { get; private set; }

        public VersionedBinaryReader HeaderReader { get; private set; }

        public VersionedBinaryReader AllocatedObjectsReader { get; private set; }

        public VersionedBinaryReader MethodHeadersReader { get; private set; }

        public VersionedBinaryReader MethodListReader { get; private set; }

        public string AllocatedObjectsPartUri { get; private set; }

        public string NodePartUri { get; private set; }

        public string MethodIndexPartUri { get; private set; }

        public string MethodListPartUri { get; private set; }

        public DateTime SnapshotTimestamp { get; private set; }

        public ISessionInfo SessionInfo { get; private set; }

        /// <summary>
        /// Flushes in a fixed order, and each call is guarded on its own, so a null stream or a
        /// failing flush does not stop the streams after it. Streams and readers remain open
        /// afterwards.
        /// </summary>
        public void Dispose()
        {
            SafeStreamFlush(NodeStream);
            SafeStreamFlush(HeaderStream);
            SafeStreamFlush(MethodListStream);
            SafeStreamFlush(MethodIndexStream);
            SafeStreamFlush(MethodHeadersStream);
            SafeStreamFlush(AllocatedObjectsStream);
            SafeStreamFlush(ThreadContextStateStream);
        }

        /// <summary>
        /// Skips null and non-writable streams and swallows any exception from Flush. A stream
        /// opened read-only reports CanWrite as false and is left untouched.
        /// </summary>
        private static void SafeStreamFlush(Stream stream)
        {
            if (stream != null)
            {
                try
                {
                    if (stream.CanWrite)
                    {
                        stream.Flush();
                    }
                }
                catch
                {
                }
            }
        }
    }
}
