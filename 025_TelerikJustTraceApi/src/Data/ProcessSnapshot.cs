/*
 * Represents one captured process: its id, name, title and timestamp, the thread snapshots added
 * to it, the ids of threads that failed, its metadata, and an optional data loader from which
 * memory state is built on first use. Custom binary serialization writes the scalar values into
 * the SerializationInfo. It sends the metadata, and for memory snapshots also the data loader,
 * into separate streams chosen by the context object carried in a MutableTuple. The deserializing
 * constructor reads them back from the same streams, and Dispose releases the added thread
 * snapshots.
 */
namespace Telerik.JustTrace.Api.Data
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Formatters.Binary;
    using System.Xml.Linq;
    using Telerik.JustTrace.Api.Data.FileSnapshot;
    using Telerik.JustTrace.Api.Data.Memory;

    [Serializable]
    public class ProcessSnapshot : ISnapshot, ISerializable, IDisposable
    {
        private readonly IProcessMetadata metadata;
        private readonly List<ThreadSnapshot> threads = new List<ThreadSnapshot>();
        private readonly List<int> failedThreadIds = new List<int>();
        private MemoryState memoryState;

        /// <summary>
        /// Metadata is built from the process id alone, and Data and memory state stay null, so
        /// MemoryState returns null for such a snapshot.
        /// </summary>
        public ProcessSnapshot(int processId, DateTime timestamp)
            : this(processId, timestamp, new ProcessMetadata(processId), null, null)
        {
            
        }

        public ProcessSnapshot(int processId, DateTime timestamp, IProcessMetadata metadata, ISerializable data, MemoryState memoryState)
        {
            // A fresh Guid per construction; the deserializing constructor does not restore Id.
            Id = Guid.NewGuid();
            Timestamp = timestamp;
            ProcessId = processId;
            this.metadata = metadata;
            Data = data;
            this.memoryState = memoryState;
        }

        protected ProcessSnapshot(SerializationInfo info, StreamingContext context)
        {
            this.ProcessId = info.GetInt32("ProcessId");
            this.ProcessName = info.GetString("ProcessName");
            this.Title = info.GetString("Title");
            // The timestamp travels as UTC file time, so a Local-kind timestamp comes back as the
            // same instant with Kind Utc.
            this.Timestamp = DateTime.FromFileTimeUtc(info.GetInt64("Timestamp"));

            // Precondition: context.Context must be a MutableTuple, or tuple is null and the next
            // line throws.
            var tuple = context.Context as MutableTuple;
            var mdOrContext = tuple.Item;
            // The binder resolves types read from the streams; the writing side at GetObjectData
            // uses a plain formatter.
            var bf = new BinaryFormatter { Binder = new SnapshotSerializationBinder() };
            // If the item is neither context type, metadata and Data are left null.
            if (mdOrContext is MetadataStreamingContext)
            {
                var serializationContext = mdOrContext as MetadataStreamingContext;
                // Wrapping the context in a new tuple passes it on to nested objects deserialized
                // from the metadata stream.
                using (var wp2 = new MutableTuple(serializationContext))
                {
                    bf.Context = new StreamingContext(StreamingContextStates.File, wp2);
                    // The `as` cast yields null metadata if the stream holds some other type.
                    this.metadata = bf.Deserialize(serializationContext.MetadataStream) as ProcessMetadata;
                }
            }
            else if (mdOrContext is MemorySnapshotStreamingContext)
            {
                var serializationContext = mdOrContext as MemorySnapshotStreamingContext;
                using (var wp1 = new MutableTuple(serializationContext))
                {
                    bf.Context = new StreamingContext(StreamingContextStates.File, wp1);
                    // This mirrors GetObjectData: the data loader comes from DataLoaderStream,
                    // then the metadata from the nested context's MetadataStream.
                    this.Data = bf.Deserialize(serializationContext.DataLoaderStream) as DataLoaderBase;
                }
                using (var wp2 = new MutableTuple(serializationContext.MetadataStreamingContext))
                {
                    bf.Context = new StreamingContext(StreamingContextStates.File, wp2);
                    this.metadata = bf.Deserialize(serializationContext.MetadataStreamingContext.MetadataStream) as ProcessMetadata;
                }               
            }
        }

        public void AddFailedThreadId(int threadId)
        {
            failedThreadIds.Add(threadId);
        }

        /// <summary>
        /// Implemented explicitly, so it is reachable only through ISerializable, as the formatter
        /// calls it.
        /// </summary>
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("ProcessId", this.ProcessId);
            info.AddValue("ProcessName", this.ProcessName);
            info.AddValue("Title", this.Title);
            info.AddValue("Timestamp", this.Timestamp.ToFileTimeUtc());

            var tuple = context.Context as MutableTuple;
            var mdOrContext = tuple.Item;
            var bf = new BinaryFormatter();
            if (mdOrContext is MetadataStreamingContext)
            {
                var serializationContext = mdOrContext as MetadataStreamingContext;
                using (var wp2 = new MutableTuple(serializationContext))
                {
                    bf.Context = new StreamingContext(StreamingContextStates.File, wp2);
                    bf.Serialize(serializationContext.MetadataStream, this.Metadata);
                }
            }
            else if (mdOrContext is MemorySnapshotStreamingContext)
            {
                var serializationContext = mdOrContext as MemorySnapshotStreamingContext;
                using (var wp1 = new MutableTuple(serializationContext))
                {
                    bf.Context = new StreamingContext(StreamingContextStates.File, wp1);
                    bf.Serialize(serializationContext.DataLoaderStream, this.Data);
                }
                using (var wp2 = new MutableTuple(serializationContext.MetadataStreamingContext))
                {
                    bf.Context = new StreamingContext(StreamingContextStates.File, wp2);
                    bf.Serialize(serializationContext.MetadataStreamingContext.MetadataStream, this.Metadata);
                }               
            }
        }

        /// <summary>
        /// Built lazily from DataLoader and cached. If there is no loader, null is returned and the
        /// conversion is retried on the next call.
        /// </summary>
        public MemoryState MemoryState 
        { 
            get
            {
                if (this.memoryState == null)
                {
                    if (this.DataLoader != null)
                    {
                        this.memoryState = this.DataLoader.ToMemoryState();
                    }
                }
                return this.memoryState;
            }              
        }

        public int ProcessId { get; private set; }

        public DateTime Timestamp { get; private set; }

        public string ProcessName { get; set; }

        public string Title { get; set; }

        /// <summary>
        /// Direct cast: this throws InvalidCastException when Data is set to an ISerializable that
        /// is not a DataLoaderBase.
        /// </summary>
        public DataLoaderBase DataLoader { get { return (DataLoaderBase)this.Data; } }

        public ISerializable Data { get; private set; }

        public Guid Id { get; private set; }

        /// <summary>
        /// Returns the live list, so changes made by callers affect this snapshot and
        /// GetMethodInstances.
        /// </summary>
        public IList<ThreadSnapshot> Threads
        {
            get { return this.threads; }
        }

        public IList<int> FailedThreadIds
        {
            get { return this.failedThreadIds; }
        }

        public IProcessMetadata Metadata
        {
            get { return this.metadata; }
        }

        /// <summary>
        /// Only the timestamp and process id appear in the XML, e.g.
        /// &lt;Snapshot&gt;&lt;Timestamp&gt;…&lt;/Timestamp&gt;&lt;ProcessId&gt;42&lt;/ProcessId&gt;&lt;/Snapshot&gt;;
        /// the name, title and threads are omitted.
        /// </summary>
        public virtual string GetAsXml()
        {
            var root = new XElement("Snapshot",
                new XElement("Timestamp", Timestamp.ToFileTimeUtc()),
                new XElement("ProcessId", ProcessId));
            
            var result = root.ToString();
            return result;
        }

        public void Add(ThreadSnapshot snapshot)
        {
            threads.Add(snapshot);
        }

        /// <summary>
        /// The search is deferred, walking the threads in the order added and yielding each
        /// loader's matches. Changing Threads while enumerating makes the List enumerator throw.
        /// </summary>
        public IEnumerable<CallStack> GetMethodInstances(uint functionId, bool removeDuplicateHashes)
        {
            foreach (var threadSnapshot in this.Threads)
            {
                foreach (var callstack in threadSnapshot.CallTreeLoader.GetMethodInstances(threadSnapshot, functionId, removeDuplicateHashes))
                {
                    yield return callstack;
                }
            }
        }

        /// <summary>
        /// Only thread snapshots are disposed here; Data and memory state are untouched.
        /// </summary>
        public void Dispose()
        {
            threads.ForEach(t => t.Dispose());
        }
    }
}
