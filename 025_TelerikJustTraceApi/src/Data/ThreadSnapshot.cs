/*
 * Represents one profiled thread inside a ProcessSnapshot. It exposes the thread's call tree, a
 * lazily loaded method list, allocated-objects data and context state, and runs performance
 * analyses over the call tree. A live instance is built from loaders the caller supplies. A
 * deserialized instance rebuilds file-backed loaders from the readers in a
 * ThreadSnapshotStreamingContext, which GetObjectData fills through the matching streams. Both
 * paths assign the call tree loader through the CallTreeLoader property, which links the loader
 * back to this snapshot, and Dispose marks the snapshot disposed before releasing its loaders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using Telerik.JustTrace.Api.Data.FileSnapshot;
using Telerik.JustTrace.Api.Data.Memory;
using Telerik.JustTrace.Api.Data.Performance;
using Telerik.JustTrace.Api.Session.Profilers;

namespace Telerik.JustTrace.Api.Data
{
    [Serializable]
    public class ThreadSnapshot : ISnapshot, ISerializable, IDisposable
    {
        #region Constructors

        public ThreadSnapshot(ProcessSnapshot parent,
                              int threadId,
                              ProfilerTypes profilerType,
                              DateTime timestamp,
                              ThreadContextState threadContextState,
                              ICallTreeLoader callTreeLoader,
                              IMethodListLoader methodListLoader,
                              IAllocatedObjectsLoader allocatedObjectsLoader)
        {
            this.parent = parent;
            this.threadId = threadId;
            this.profilerType = profilerType;
            // Every live construction gets a fresh Guid; only the deserialization path restores an
            // existing id.
            id = Guid.NewGuid();
            this.timestamp = timestamp;
            this.threadContextState = threadContextState;
            this.CallTreeLoader = callTreeLoader;
            this.methodListLoader = methodListLoader;
            this.AllocatedObjectsLoader = allocatedObjectsLoader;
            // The loader is assigned through the property first, so it is already linked to this
            // snapshot when GetRoot builds the tree.
            tree = CallTreeLoader.GetRoot();
        }

        protected ThreadSnapshot(SerializationInfo info, StreamingContext context)
        {
            threadId = info.GetInt32("threadId");
            timestamp = info.GetDateTime("timestamp");
            id = new Guid(info.GetString("id"));
            profilerType = (ProfilerTypes)info.GetInt32("profilerType");

            // The streaming context must carry a MutableTuple whose Item is a
            // ThreadSnapshotStreamingContext; otherwise the cast yields null and the dereference
            // on the next line fails.
            var snapshotStreamingContext = (context.Context as MutableTuple).Item as ThreadSnapshotStreamingContext;

            parent = snapshotStreamingContext.Parent;

            // The allocated-objects loader is built before the call tree loader because
            // CallTreeFileLoader.Create receives it as an argument.
            this.AllocatedObjectsLoader = AllocatedObjectsFileLoader.FromSnapshotPart(parent.DataLoader, snapshotStreamingContext.AllocatedObjectsReader);
            CallTreeFileLoader callTreeLoader = CallTreeFileLoader.Create(profilerType, null, null, snapshotStreamingContext.NodeReader, snapshotStreamingContext.NodePartUri,
                                                                          snapshotStreamingContext.MethodIndexReader, AllocatedObjectsLoader, null);
            // Header data is read from its own reader before the root node is read from the node
            // reader.
            callTreeLoader.DeserializeEligibleSnapshots(snapshotStreamingContext.HeaderReader);
            this.CallTreeLoader = callTreeLoader;
            tree = callTreeLoader.DeserializeCallTreeRoot();

            methodListLoader = MethodListFileLoader.FromSnapshotPart(snapshotStreamingContext.MethodListReader);

            threadContextState = ThreadContextState.Get(snapshotStreamingContext.ThreadContextStateReader);
        }

        #endregion

        public IAllocatedObjectsLoader AllocatedObjectsLoader { get; private set; }
        
        public ThreadContextStateFlags Flags
        {
            get { return this.threadContextState.Flags; }
        }

        public ICallTreeLoader CallTreeLoader
        {
            get
            {
                return this.callTreeLoader;
            }

            private set
            {
                this.callTreeLoader = value;
                this.callTreeLoader.ThreadSnapshot = this;
            }
        }

        public ProcessSnapshot Parent
        {
            get { return parent; }
        }

        public DateTime Timestamp
        {
            get { return timestamp; }
        }

        public Guid Id
        {
            get { return id; }
        }

        #region ISerializable Members

        /// <summary>
        /// Only the scalar fields go into SerializationInfo. The call tree, allocated objects,
        /// method list and context state are written as raw bytes to separate streams in the
        /// streaming context, and the deserialization constructor reads them back from the
        /// corresponding readers. The casts below require the file-backed loader types; any other
        /// loader implementation fails with InvalidCastException.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("threadId", threadId);
            info.AddValue("timestamp", timestamp);
            info.AddValue("id", id.ToString());
            info.AddValue("profilerType", this.profilerType);

            var snapshotStreamingContext = (context.Context as MutableTuple).Item as ThreadSnapshotStreamingContext;

            // Allocated-object output passes through an 8 MB buffer (8 * 1024 * 1024 = 8,388,608
            // bytes). Disposing the BufferedStream flushes it and also closes
            // AllocatedObjectsStream.
            using (BufferedStream bufferedStream = new BufferedStream(snapshotStreamingContext.AllocatedObjectsStream, 8 * 1024 * 1024))
            {
                CallTreeFileLoader callTreeLoader = ((CallTreeFileLoader)CallTreeLoader);
                callTreeLoader.SerializeHelper(snapshotStreamingContext.NodeStream, snapshotStreamingContext.HeaderStream,
                                               snapshotStreamingContext.MethodIndexStream, bufferedStream);
            }

            MethodListFileLoader methodListLoader = (MethodListFileLoader)this.methodListLoader;
            methodListLoader.Write(snapshotStreamingContext.MethodListStream);

            // Disposing the BinaryWriter also closes ThreadContextStateStream, so this is the last
            // write to that stream. UTF-16 matches the encoding ThreadContextState uses when it
            // reads thread.dat.
            using (BinaryWriter threadWriter = new BinaryWriter(snapshotStreamingContext.ThreadContextStateStream, Encoding.Unicode))
            {
                this.threadContextState.Serialize(threadWriter);
            }
        }

        #endregion

        #region ISnapshot

        public ProfilerTypes ProfilerType
        {
            get { return profilerType; }
        }

        public int ProcessId
        {
            get { return Parent.ProcessId; }
        }

        public int ThreadId
        {
            get { return threadId; }
        }

        public DateTime TimeCreated
        {
            get { return this.threadContextState.CreatedTimestamp; }
        }

        public string Name
        {
            get { return this.threadContextState.Name; }
        }

        public long TotalTime
        {
            get { return CallTreeLoader.TimeElapsed; }
        }

        public long TimeSuspended
        {
            get { return CallTreeLoader.TimeSuspended; }
        }

        public long ThreadTotal
        {
            get
            {
                // Only a performance call tree node carries a total. Any other node type, or a
                // null node, reports 0, and the percentage helpers then return 0.
                var performanceNode = this.tree.Node as CallTreeNode.PerformanceCallTreeNode;
                return performanceNode == null ? 0 : performanceNode.Total;
            }
        }


        public bool IsDisposed { get; private set; }

        public IList<MethodListEntry> MethodList
        {
            // Loaded on first access and cached, so later reads return the same list without
            // calling the loader again.
            get { return methodList ?? (methodList = methodListLoader.GetMethodList()); }
        }

        public CallTree Tree
        {
            get { return tree; }
        }

        public void Dispose()
        {
            // The flag is set before the loaders are disposed so that a StartAnalysis run failing
            // because of this disposal sees IsDisposed and returns instead of rethrowing.
            IsDisposed = true;

            if (CallTreeLoader != null)
            {
                CallTreeLoader.Dispose();
            }
            if (this.methodListLoader != null)
            {
                this.methodListLoader.Dispose();
            }
            if (this.AllocatedObjectsLoader != null)
            {
                this.AllocatedObjectsLoader.Dispose();
            }
        }

        public void SubscribeForAnalyses(IPerformanceAnalysisSubscriber subscriber)
        {
            // Subscribers are called in the order they were added. One added twice is called twice
            // at each step, and Remove drops only its first occurrence. The list is emptied when
            // every StartAnalysis run ends, so each run needs fresh subscriptions.
            this.analysesSubscribers.Add(subscriber);
        }

        public void UnsubscribeFromAnalyses(IPerformanceAnalysisSubscriber subscriber)
        {
            this.analysesSubscribers.Remove(subscriber);
        }

        /// <summary>
        /// Start the analysis, performed by the subscribed subscribers.
        /// </summary>
        public void StartAnalysis()
        {
            // The cast requires a loader that enumerates performance nodes; any other loader
            // throws InvalidCastException here, before any subscriber is called.
            IPerformanceCallTreeLoader callTreeLoader = (IPerformanceCallTreeLoader)this.CallTreeLoader;
            try
            {
                // start the analysis with each subscriber
                foreach (IPerformanceAnalysisSubscriber subscriber in this.analysesSubscribers)
                {
                    subscriber.StartAnalysisForThreadCallback(this);
                }

                // perform the analysis, for each of the handles, one by one                
                foreach (IPerformanceCallTreeNodeHandle handle in callTreeLoader.EnumerateAllCallTreeNodes())
                {
                    foreach (IPerformanceAnalysisSubscriber subscriber in this.analysesSubscribers)
                    {
                        subscriber.AnalyzeHandleCallback(handle, this);
                    }
                }

                // end the analysis with each subscriber
                foreach (IPerformanceAnalysisSubscriber subscriber in this.analysesSubscribers)
                {
                    subscriber.EndAnalysisForThreadCallback(this);
                }
            }
            catch (Exception)
            {
                if (this.IsDisposed)
                { 
                    // An exception may occur if a disposal is requested. Just return.
                    return;
                }
                
                // Failures while the snapshot is still live are rethrown with their original stack
                // trace.
                throw;
            }
            finally
            {
                // The end of the analysis, the subscribers should be considered as disposed.
                this.analysesSubscribers.Clear();
            }
        }

/// <summary>
        /// Returns the total percentage, calculated only for this thread.
        /// </summary>
        /// <param name="total">The value of the total inclusive statistic</param>
        /// <returns>The ratio of the given value to the thread total</returns>        
        public float CalculateTotalPercentage(long total)
        {
            // Total and own values share the same denominator, so this and CalculateOwnPercentage
            // return identical results for the same number.
            return this.CalculatePercentage(total);
        }

        /// <summary>
        /// Returns the own value percentage, calculated only for this thread.
        /// </summary>
        /// <param name="own">The value of the own statistic</param>
        /// <returns>The ratio of the given value to the thread total</returns>
        public float CalculateOwnPercentage(long own)
        {
            return this.CalculatePercentage(own);
        }

        /// <summary>
        /// Returns the percentage of the given value. the percentage calculation is based on the Thread.Total value.
        /// </summary>
        /// <param name="value">The value, which percentage should be calculated</param>
        /// <returns>
        /// The ratio of the given value to the thread total, or 0 when the total is not positive
        /// </returns>
        private float CalculatePercentage(long value)
        {
            // Returns a ratio, not a percent: with ThreadTotal 1000 and value 250 the result is
            // 0.25. A zero or negative total returns 0 instead of dividing. ThreadTotal is
            // evaluated again for the division.
            if (this.ThreadTotal <= 0)
            {
                return 0;
            }

            return (float)value / (float)this.ThreadTotal;
        }

        #endregion

        #region Private

        private readonly ProfilerTypes profilerType;
        private readonly Guid id;
        private readonly DateTime timestamp;
        private readonly CallTree tree;
        private readonly int threadId;
        private readonly ThreadContextState threadContextState;
        private readonly ProcessSnapshot parent;
        private readonly IMethodListLoader methodListLoader;
        private ICallTreeLoader callTreeLoader;
        private IList<MethodListEntry> methodList;
        private List<IPerformanceAnalysisSubscriber> analysesSubscribers = new List<IPerformanceAnalysisSubscriber>();

        #endregion private
    }
}
