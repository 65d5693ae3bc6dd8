/*
 * Groups the seven metadata streams (metadata, app domains, assemblies, modules, types, methods,
 * threads). Depending on the write flag, it wraps each one in a BinaryWriter or in a
 * VersionedBinaryReader. Unlike the memory snapshot context, the writers use the BinaryWriter
 * default UTF-8 encoding and the readers get no explicit encoding. Accessors for the unused mode
 * return null. In write mode only, Dispose flushes the streams without closing them.
 */
using System;
using System.IO;

namespace Telerik.JustTrace.Api.Data.FileSnapshot {
	public class MetadataStreamingContext : IDisposable {
		/// <summary>
		/// Chosen once in the constructor. It governs which wrapper set exists and whether Dispose
		/// flushes.
		/// </summary>
		private readonly bool write;

	    private readonly Stream metadataStream;
	    private readonly Stream appDomainStream;
	    private readonly Stream assemblyStream;
	    private readonly Stream moduleStream;
	    private readonly Stream typeStream;
	    private readonly Stream methodStream;
	    /// <summary>
	    /// Unlike the other six streams, this one has no public stream property. It is reachable
	    /// only through ThreadWriter or ThreadReader, and it is still flushed on Dispose.
	    /// </summary>
	    private readonly Stream threadStream;


		private readonly BinaryWriter metadataWriter;
		private readonly BinaryWriter appDomainWriter;
		private readonly BinaryWriter assemblyWriter;
		private readonly BinaryWriter moduleWriter;
		private readonly BinaryWriter typeWriter;
		private readonly BinaryWriter methodWriter;
		private readonly BinaryWriter threadWriter;

		private readonly VersionedBinaryReader metadataReader;
		private readonly VersionedBinaryReader appDomainReader;
		private readonly VersionedBinaryReader assemblyReader;
		private readonly VersionedBinaryReader moduleReader;
		private readonly VersionedBinaryReader typeReader;
		private readonly VersionedBinaryReader methodReader;
		private readonly VersionedBinaryReader threadReader;


		/// <summary>
		/// The version argument reaches only the readers; in write mode it is dropped.
		/// </summary>
		public MetadataStreamingContext(Stream metadataStream, Stream appDomainStream, Stream assemblyStream, Stream moduleStream, Stream typeStream, Stream methodStream, Stream threadStream, bool write, int version) {
			this.write = write;
			this.metadataStream = metadataStream;
			this.appDomainStream = appDomainStream;
			this.assemblyStream = assemblyStream;
			this.moduleStream = moduleStream;
			this.typeStream = typeStream;
			this.methodStream = methodStream;
			this.threadStream = threadStream;

			if (this.write) {
				// No encoding is passed, so strings are written as UTF-8, whereas
				// MemorySnapshotStreamingContext writes UTF-16. String data from the two contexts
				// must be read back with the matching encoding.
				metadataWriter = new BinaryWriter(this.metadataStream);
				appDomainWriter = new BinaryWriter(this.appDomainStream);
				assemblyWriter = new BinaryWriter(this.assemblyStream);
				moduleWriter = new BinaryWriter(this.moduleStream);
				typeWriter = new BinaryWriter(this.typeStream);
				methodWriter = new BinaryWriter(this.methodStream);
				threadWriter = new BinaryWriter(this.threadStream);
			} else {
				metadataReader = new VersionedBinaryReader(this.metadataStream, version);
				appDomainReader = new VersionedBinaryReader(this.appDomainStream, version);
				assemblyReader = new VersionedBinaryReader(this.assemblyStream, version);
				moduleReader = new VersionedBinaryReader(this.moduleStream, version);
				typeReader = new VersionedBinaryReader(this.typeStream, version);
				methodReader = new VersionedBinaryReader(this.methodStream, version);
				threadReader = new VersionedBinaryReader(this.threadStream, version);
			}
		}

		public Stream MetadataStream {
			get { return metadataStream; }
		}

		public Stream AppDomainStream {
			get { return appDomainStream; }
		}

		public Stream AssemblyStream {
			get { return assemblyStream; }
		}

		public Stream ModuleStream {
			get { return moduleStream; }
		}

		public Stream TypeStream {
			get { return typeStream; }
		}

		public Stream MethodStream {
			get { return methodStream; }
		}

		public BinaryWriter MetadataWriter {
			get { return metadataWriter; }
		}

		public BinaryWriter AppDomainWriter {
			get { return appDomainWriter; }
		}

		public BinaryWriter AssemblyWriter {
			get { return assemblyWriter; }
		}

		public BinaryWriter ModuleWriter {
			get { return moduleWriter; }
		}

		public BinaryWriter TypeWriter {
			get { return typeWriter; }
		}

		public BinaryWriter MethodWriter {
			get { return methodWriter; }
		}

		public BinaryWriter ThreadWriter {
			get { return threadWriter; }
		}


		public VersionedBinaryReader MetadataReader {
			get { return metadataReader; }
		}

		public VersionedBinaryReader AppDomainReader {
			get { return appDomainReader; }
		}

		public VersionedBinaryReader AssemblyReader {
			get { return assemblyReader; }
		}

		public VersionedBinaryReader ModuleReader {
			get { return moduleReader; }
		}

		public VersionedBinaryReader TypeReader {
			get { return typeReader; }
		}

		public VersionedBinaryReader MethodReader {
			get { return methodReader; }
		}

		public VersionedBinaryReader ThreadReader {
			get { return threadReader; }
		}


		#region IDisposable Members

		/// <summary>
		/// A failure on one stream is swallowed by SafeStreamFlush, so the rest are still flushed;
		/// read-mode contexts skip flushing entirely.
		/// </summary>
		public void Dispose() {
		    if (write) {
				SafeStreamFlush(metadataStream);
				SafeStreamFlush(appDomainStream);
				SafeStreamFlush(assemblyStream);
				SafeStreamFlush(moduleStream);
				SafeStreamFlush(typeStream);
				SafeStreamFlush(methodStream);
				SafeStreamFlush(threadStream);
			}
		}

		/// <summary>
		/// The null check and the empty catch keep Dispose from throwing, which matters when it
		/// runs at the end of a using block while another exception is already propagating.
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
