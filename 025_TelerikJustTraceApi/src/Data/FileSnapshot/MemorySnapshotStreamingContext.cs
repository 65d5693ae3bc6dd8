/*
 * Bundles the five memory snapshot streams with the metadata context that goes with them. In write
 * mode each stream gets a UTF-16 BinaryWriter; in read mode each gets a VersionedBinaryReader
 * bound to the given binary version. The constructor picks the mode once, so only one family of
 * accessors is populated: a write-mode context returns null from every reader property, and a
 * read-mode context returns null from every writer property. Disposing only flushes the streams,
 * and only in write mode. It neither closes them nor disposes the metadata context.
 */
using System;
using System.IO;
using System.Text;

namespace Telerik.JustTrace.Api.Data.FileSnapshot {
	/// <summary>
	/// This class is used to represent the streams used during memory snapshot loading or saving.
	/// </summary>
	public class MemorySnapshotStreamingContext : IDisposable {
		/// <summary>
		/// Fixed at construction. It decides which wrappers exist and whether Dispose flushes.
		/// </summary>
		private readonly bool write;

	    /// <summary>
	    /// The format version passed to every reader; in write mode it is stored but the writers do
	    /// not use it.
	    /// </summary>
	    public int BinaryVersion { get; private set; }

        private readonly Stream dataLoaderStream;
	    private readonly Stream objectGraphStream;
	    private readonly Stream assemblyMapStream;
	    private readonly Stream classMapStream;
	    private readonly Stream threadStream;


		private readonly BinaryWriter dataLoaderWriter;
		private readonly BinaryWriter objectGraphWriter;
		private readonly BinaryWriter assemblyMapWriter;
		private readonly BinaryWriter classMapWriter;
		private readonly BinaryWriter threadWriter;
		private readonly VersionedBinaryReader dataLoaderReader;
		private readonly VersionedBinaryReader objectGraphReader;
		private readonly VersionedBinaryReader assemblyMapReader;
		private readonly VersionedBinaryReader classMapReader;
		private readonly VersionedBinaryReader threadReader;

	    private readonly MetadataStreamingContext metadataStreamingContext;


		/// <summary>
		/// The parameters start with the assembly map stream, not the data loader stream, so
		/// positional callers must follow exactly this order.
		/// </summary>
		public
			MemorySnapshotStreamingContext(Stream assemblyMapStream, Stream dataLoaderStream, Stream objectGraphStream,
			Stream classMapStream, Stream threadStream, MetadataStreamingContext metadataStreamingContext,
		    bool write, int version) {
			this.write = write;
			this.BinaryVersion = version;
			this.dataLoaderStream = dataLoaderStream;
			this.objectGraphStream = objectGraphStream;
			this.assemblyMapStream = assemblyMapStream;
			this.classMapStream = classMapStream;
			this.threadStream = threadStream;

			if (write) {
				// Encoding.Unicode is UTF-16 little-endian, so strings written here must be read
				// back with the same encoding, as the read branch does.
				dataLoaderWriter = new BinaryWriter(this.dataLoaderStream, Encoding.Unicode);
				objectGraphWriter = new BinaryWriter(this.objectGraphStream, Encoding.Unicode);
				assemblyMapWriter = new BinaryWriter(this.assemblyMapStream, Encoding.Unicode);
				classMapWriter = new BinaryWriter(this.classMapStream, Encoding.Unicode);
				threadWriter = new BinaryWriter(this.threadStream, Encoding.Unicode);
			} else {
				dataLoaderReader = new VersionedBinaryReader(this.dataLoaderStream, Encoding.Unicode, version);
				objectGraphReader = new VersionedBinaryReader(this.objectGraphStream, Encoding.Unicode, version);
				assemblyMapReader = new VersionedBinaryReader(this.assemblyMapStream, Encoding.Unicode, version);
				classMapReader = new VersionedBinaryReader(this.classMapStream, Encoding.Unicode, version);
				threadReader = new VersionedBinaryReader(this.threadStream, Encoding.Unicode, version);
			}

			this.metadataStreamingContext = metadataStreamingContext;
		}

		public MetadataStreamingContext MetadataStreamingContext {
			get { return metadataStreamingContext; }
		}

		public Stream DataLoaderStream {
			get { return dataLoaderStream; }
		}

		public Stream ObjectGraphStream {
			get { return objectGraphStream; }
		}

		public Stream AssemblyMapStream {
			get { return assemblyMapStream; }
		}

		public Stream ClassMapStream {
			get { return classMapStream; }
		}

		public Stream ThreadStream {
			get { return threadStream; }
		}


		public BinaryWriter DataLoaderWriter {
			get { return dataLoaderWriter; }
		}

		public BinaryWriter ObjectGraphWriter {
			get { return objectGraphWriter; }
		}

		public BinaryWriter AssemblyMapWriter {
			get { return assemblyMapWriter; }
		}

		public BinaryWriter ClassMapWriter {
			get { return classMapWriter; }
		}

		public BinaryWriter ThreadWriter {
			get { return threadWriter; }
		}


		public VersionedBinaryReader DataLoaderReader {
			get { return dataLoaderReader; }
		}

		public VersionedBinaryReader ObjectGraphReader {
			get { return objectGraphReader; }
		}

		public VersionedBinaryReader AssemblyMapReader {
			get { return assemblyMapReader; }
		}

		public VersionedBinaryReader ClassMapReader {
			get { return classMapReader; }
		}

		public VersionedBinaryReader ThreadReader {
			get { return threadReader; }
		}


		#region IDisposable Members

		public void Dispose() {
		    // A read-mode context has nothing to flush.
		    if (write) {
				SafeStreamFlush(dataLoaderStream);
				SafeStreamFlush(objectGraphStream);
				SafeStreamFlush(assemblyMapStream);
				SafeStreamFlush(classMapStream);
				SafeStreamFlush(threadStream);
			}
		}

		/// <summary>
		/// Flush failures are swallowed so that one failing stream does not stop the remaining
		/// streams from being flushed or stop Dispose from completing.
		/// </summary>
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
