using System;

namespace Telerik.JustTrace.Api.Data.Performance {

	/// <summary>
	/// This class contains just the data for the method (own and total time)
	/// </summary>
	[Serializable]
	public class NodeData {
		/// <summary>
		/// Immutable pair of time values; units are whatever the caller supplies.
		/// </summary>
		public readonly long OwnTime;
		public readonly long TotalTime;

		public NodeData(long owntime, long totalTime) {
			OwnTime = owntime;
			TotalTime = totalTime;
		}
	}
}
