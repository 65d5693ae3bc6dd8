/*
 * Reads a CLR profiler text log line by line and dispatches each line to a loader typed for 32- or
 * 64-bit ids. The loader reads the current line through CurrentLine, so it is set before each
 * dispatch. After the last line the object graph is built. Then generation bounds and the GC
 * finish step run in that order, each only if the step before succeeded.
 */
using Telerik.JustTrace.Api.Session.Profilers;

using System;
using System.IO;
using System.Text;

namespace Telerik.JustTrace.Api.Data.Memory
{
	public class ClrProfilerLogFileProcessor
	{
		private readonly string logFile;
		private readonly bool is64bit;
		private DataLoaderBase dataLoader;

		public string CurrentLine { get; private set; }

		public ClrProfilerLogFileProcessor(string logFile, bool is64bit)
		{
			this.logFile = logFile;
			this.is64bit = is64bit;
		}

		public DataLoaderBase ProcessLog()
		{
			// Uses Encoding.Default with no byte-order-mark detection and a 1 MiB buffer.
			using (StreamReader reader = new StreamReader(this.logFile, Encoding.Default, false, 1048576))
			{
				if (this.is64bit)
				{
					dataLoader = new ClrProfilerLogDataLoader<ulong>(this, null, is64bit);
				}
				else
				{
					dataLoader = new ClrProfilerLogDataLoader<uint>(this, null, is64bit);
				}
				bool succeeded = this.ReadTypeStats(reader);
				if (succeeded)
				{
					succeeded = this.dataLoader.ProcessGenerationBounds(0L);
				}
				if (succeeded)
				{
					succeeded = this.dataLoader.ProcessGCFinishedMessage(0L);
				}
			}
			// The loader is returned even when a step failed.
			return this.dataLoader;
		}

		private MemoryProfilerMessageType GetMessageType(string line)
		{
			MemoryProfilerMessageType result = MemoryProfilerMessageType.MT_Unknown;
			// Only the first character counts. Letter codes match in either case: N, O and ! give
			// object references, R gives root references and T gives class info. Everything else,
			// P, Q and S included, is Unknown.
			if (!string.IsNullOrEmpty(line))
			{
				char c = line[0];
				switch (c)
				{
					case 'N':
					case 'O':
					case 'n':
					case 'o':
					case '!':
						{
							result = MemoryProfilerMessageType.MT_ObjectRefs;
							break;
						}
					case 'P':
					case 'Q':
					case 'S':
					case 'p':
					case 'q':
					case 's':
						break;
					case 'R':
					case 'r':
						result = MemoryProfilerMessageType.MT_RootRefs;
						break;
					case 'T':
					case 't':
						result = MemoryProfilerMessageType.MT_ClassInfo;
						break;
					default:
						break;
				}
			}
			return result;
		}
		private bool ReadTypeStats(StreamReader reader)
		{
			bool succeeded = false;

			// Empty lines are skipped and leave succeeded as it was.
			while ((this.CurrentLine = reader.ReadLine()) != null)
			{
				if (!string.IsNullOrEmpty(this.CurrentLine))
				{
					MemoryProfilerMessageType messageType = this.GetMessageType(this.CurrentLine);
					switch (messageType)
					{
						case MemoryProfilerMessageType.MT_ObjectRefs:
							{
								succeeded = this.dataLoader.ProcessObjectRefsMessage(0L);
								continue;
							}
						case MemoryProfilerMessageType.MT_ClassInfo:
							{
								succeeded = this.dataLoader.ProcessClassMessage(0L);
								continue;
							}
						case MemoryProfilerMessageType.MT_RootRefs:
							{
								succeeded = this.dataLoader.ProcessRootRefsMessage(0L);
								continue;
							}
						case MemoryProfilerMessageType.MT_GenerationBounds:
							{
								succeeded = this.dataLoader.ProcessGenerationBounds(0L);
								continue;
							}
						case MemoryProfilerMessageType.MT_GCFinished:
							{
								succeeded = this.dataLoader.ProcessGCFinishedMessage(0L);
								continue;
							}
						case MemoryProfilerMessageType.MT_AssemblyInfo:
							break;
					}
					// For unhandled kinds succeeded is reset to true, so the result after the loop
					// depends only on InitializeObjectGraph.
					succeeded = true;
				}
			}
			// The cast matches the loader that ProcessLog created for is64bit; reading has gone on
			// to end of file even after failed lines.
			succeeded = ((this.is64bit) ? (this.dataLoader as ClrProfilerLogDataLoader<ulong>).InitializeObjectGraph() : (this.dataLoader as ClrProfilerLogDataLoader<uint>).InitializeObjectGraph());
			return succeeded;
		}
	}
}
