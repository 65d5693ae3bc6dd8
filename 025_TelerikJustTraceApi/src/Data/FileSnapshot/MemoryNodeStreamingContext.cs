/*
 * Holds the node and method index streams for one snapshot pass. In write mode, disposing flushes
 * both, skipping nulls and swallowing flush errors, but it never closes either stream, so the
 * caller keeps ownership.
 */
using System;
using System.IO;

namespace Telerik.JustTrace.Api.Data.FileSnapshot {
	public class MemoryNodeStreamingContext : IDisposable {
		private bool write;

	    private readonly Stream nodeStream;
	    private readonly Stream methodIndexStream;


		public MemoryNodeStreamingContext(Stream nodeStream, Stream methodIndexStream, bool write) {
			this.write = write;
			this.nodeStream = nodeStream;
			this.methodIndexStream = methodIndexStream;
		}

		public Stream NodeStream {
			get { return nodeStream; }
		}

		public Stream MethodIndexStream {
			get { return methodIndexStream; }
		}

		#region IDisposable Members


		public void Dispose() {
			if (write) {
				SafeStreamFlush(nodeStream);
				SafeStreamFlush(methodIndexStream);
			}
		}

		private void SafeStreamFlush(Stream stream) {
			if (stream != null) {
				try {
					stream.Flush();
				}
				catch { }
			}
		}
		#endregion
	}
}
