/*
 * Groups several child snapshots under a single id, type, session and timestamp, and answers
 * queries by running them over every child. Children are appended through Add. GetMethodInstances,
 * GetCallTreeOfLastEntry and GetAllThreads cast each child to ProcessSnapshot, so these queries
 * assume every child is a process snapshot. Disposing the composite disposes each child it holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Telerik.JustTrace.Api.Data.Performance;
using Telerik.JustTrace.Api.Session;

namespace Telerik.JustTrace.Api.Data
{
	public class CompositeSnapshot : ISnapshot
	{
		private readonly SnapshotType type;
		private readonly Guid id;
		private readonly DateTime timestamp;
		private readonly ISessionInfo sessionInfo;
		private readonly List<ISnapshot> snapshots;

		public CompositeSnapshot(SnapshotType type, Guid id, ISessionInfo sessionInfo, DateTime timestamp)
		{
			this.type = type;
			this.id = id;
			this.sessionInfo = sessionInfo;
			this.timestamp = timestamp;
			snapshots = new List<ISnapshot>();
		}

		public IList<ISnapshot> Snapshots
		{
			get { return snapshots; }
		}

		/// <summary>
		/// A composite has no chart slot of its own, so this is 0.
		/// </summary>
		public int ChartPosition
		{
			get { return 0; }
		}

		public DateTime Timestamp
		{
			get { return timestamp; }
		}

		/// <summary>
		/// A composite carries no serialized payload of its own, so reading this throws
		/// NotSupportedException.
		/// </summary>
		public ISerializable Data
		{
			get { throw new NotSupportedException(); }
		}

		public Guid Id
		{
			get
			{
				return id;
			}
		}

		public SnapshotType Type
		{
			get
			{
				return type;
			}
		}

		public ISessionInfo SessionInfo
		{
			get
			{
				return sessionInfo;
			}
		}

		public void Add(ISnapshot snapshot)
		{
			snapshots.Add(snapshot);
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
            // No-Op
		}

		/// <summary>
		/// Scans each child's function metadata, keeps the ids whose generated name equals
		/// methodName exactly, then concatenates that child's call stacks for those ids. The query
		/// is deferred and runs only when it is enumerated.
		/// </summary>
		public IEnumerable<CallStack> GetMethodInstances(string methodName, bool removeDuplicateHashes)
		{
			return (
				from ps in Snapshots.Select(snapshot => new
				{
					snapshot,
					procSnapshot = (ProcessSnapshot)snapshot,
				})
				from functionId in ps.procSnapshot.Metadata.Functions
				where ps.procSnapshot.Metadata.GenerateFunctionName(functionId.Value.Id) == methodName
				select new
				{
					ps,
					functionId = functionId.Value.Id
				}
				into data
				from callstack in data.ps.procSnapshot.GetMethodInstances(data.functionId, removeDuplicateHashes)
				select callstack);
		}

		public void Dispose()
		{
			if (snapshots != null)
			{
				foreach (var snap in snapshots)
				{
					snap.Dispose();
				}
			}
		}

		/// <summary>
		/// Decodes stack entries with CallStack.Fid: entry 0 is the process id, entry 1 the thread
		/// id, and the rest are function ids walked down from the thread's root tree. With length
		/// 4, the walk goes root, then child f1, then f1's child f2. Stacks shorter than 2 return
		/// null, and so does any step with no matching child. First throws when no process or
		/// thread matches.
		/// </summary>
		public CallTree GetCallTreeOfLastEntry(CallStack callStack)
		{
			if (callStack.Length < 2)
			{
				return null;
			}

			int index = 0;

			var ps = (ProcessSnapshot)Snapshots.First(snapshot => (snapshot as ProcessSnapshot).ProcessId == CallStack.Fid(callStack.Data[index]));
			index++;

			var ts = ps.Threads.First(thread => thread.ThreadId == CallStack.Fid(callStack.Data[index]));
			index++;

			var node = ts.Tree;

			while (node != null && index < callStack.Length)
			{
				var funcId = CallStack.Fid(callStack.Data[index]);

				var next = node.Children.FirstOrDefault(tree => tree.Node.FunctionId == funcId);

				node = next;

				index++;
			}

			return node;
		}

		public void ForEachThread(Action<ThreadSnapshot> action)
		{
			foreach (var ts in GetAllThreads())
			{
				action(ts);
			}
		}

		public IEnumerable<ThreadSnapshot> GetAllThreads()
		{
			return from processSnapshot in Snapshots.Cast<ProcessSnapshot>()
					from ts in processSnapshot.Threads
					select ts;
		}
	}
}
