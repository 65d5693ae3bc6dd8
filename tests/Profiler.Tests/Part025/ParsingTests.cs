/*
 * Checks the type-name helpers, the CLR Profiler log reader, BufferedWriter and OS version
 * comparison. TypeNameParser splits the profiler's pipe-delimited native names into namespace,
 * class and delimiter entries, and converts SOS-style generic and array names into that form.
 * ClrProfilerLogFileProcessor turns a log's type lines into a class map. BufferedWriter must keep
 * bytes in order when a write overflows or exceeds its buffer, and OSVersionHelper compares only
 * the major and minor parts.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Telerik.JustTrace.Api.Data.Memory;
using Telerik.JustTrace.Api.Session.Profilers;
using Telerik.JustTrace.Api.Utilities;
using Xunit;

namespace Profiler.Tests.Part025
{
    public class ParsingTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "jt-parse-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(root)) Directory.Delete(root, true);
        }

        private static string Show(System.Collections.Generic.IEnumerable<TypeNameEntry> entries)
        {
            // Each entry is shown as the first letter of its usage and its content, for example
            // "N:System".
            return string.Join(" ", entries.Select(e => e.Usage.ToString()[0] + ":" + e.Content));
        }

        [Fact]
        public void NativeNamesSplitIntoNamespacesClassesAndDelimiters()
        {
            // The arity suffix stays in the class name (List`1), and each pipe-wrapped part is
            // split at its last dot into namespace and class.
            Assert.Equal("N:System.Collections.Generic D:. C:List`1 D:< N:System D:. C:String D:>",
                Show(TypeNameParser.Parse("|System.Collections.Generic.List`1|<|System.String|>")));
            // The nested-type separator "::" comes out as a "." delimiter between two class
            // entries.
            Assert.Equal("N:Outer D:. C:Type D:. C:Nested", Show(TypeNameParser.Parse("|Outer.Type|::|Nested|")));
            // A name without pipe-wrapped parts is not parsed, and the result is null.
            Assert.Null(TypeNameParser.Parse("no pipes here"));
        }

        [Fact]
        public void SosNamesConvertToTheNativeForm()
        {
            // The arity suffix and assembly names are dropped, and the type arguments become
            // pipe-wrapped names separated by commas.
            Assert.Equal("|System.Collections.Generic.Dictionary|<|System.String|,|System.Int32|>",
                TypeNameParser.ConvertSosTypeToNative("System.Collections.Generic.Dictionary`2[[System.String, mscorlib],[System.Int32, mscorlib]]"));
            // The array brackets stay outside the pipes.
            Assert.Equal("|System.Object|[]", TypeNameParser.ConvertSosTypeToNative("System.Object[]"));
        }

        [Fact]
        public void ClrProfilerLogGivesTheTypeTable()
        {
            Directory.CreateDirectory(root);
            string log = Path.Combine(root, "heap.log");
            // "t" lines define types by id; the "p" line is skipped, and the malformed name is
            // kept as written.
            File.WriteAllLines(log, new[]
            {
                "t 1 0 System.String",
                "t 2 0 System.Collections.Generic.List`1[[System.Int32, mscorlib]]",
                "p 5 ignored",
                "t 3 0 Broken[[[",
            });
            var loader = new ClrProfilerLogFileProcessor(log, false).ProcessLog();
            var names = loader.ClassMap.ClassInfos.OrderBy(c => c.ClassId).Select(c => c.RawName).ToArray();
            // A name that cannot be converted is still kept, wrapped whole in pipes.
            Assert.Equal(new[] { "|System.String|", "|System.Collections.Generic.List|<|System.Int32|>", "|Broken[[[|" }, names);
            // The log has no object lines, so the graph has no vertices.
            Assert.Equal(0u, loader.ObjectGraph.VerticesCount);
        }

        [Fact]
        public void BufferedWriterKeepsByteOrderAcrossItsBuffer()
        {
            var stream = new MemoryStream();
            // An 8-byte buffer, small enough that the following writes overflow it.
            var writer = new BufferedWriter(stream, 8);
            writer.Write(0x01020304);
            Assert.Equal(0, stream.Length); // still buffered
            writer.Write("hé");             // does not fit: the buffer is written out
            writer.Write(new byte[16], 0, 16); // larger than the buffer: pending bytes go first
            writer.WriteNullTerminated("z");
            // The last value stays buffered until Flush.
            writer.Write(ulong.MaxValue);
            writer.Flush();

            stream.Position = 0;
            // The reader uses UTF-16, so it expects the string as a length prefix followed by
            // UTF-16 bytes, which is what the writer must produce.
            var reader = new BinaryReader(stream, Encoding.Unicode);
            Assert.Equal(0x01020304, reader.ReadInt32());
            Assert.Equal("hé", reader.ReadString());
            Assert.Equal(new byte[16], reader.ReadBytes(16));
            Assert.Equal("z", Telerik.JustTrace.Api.Extensions.BinaryReaderExt.ReadNullTerminatedString(reader));
            Assert.Equal(ulong.MaxValue, reader.ReadUInt64());
            // A buffer size of zero is rejected.
            Assert.Throws<ArgumentException>(() => new BufferedWriter(stream, 0));
        }

        [Fact]
        public void OsVersionsCompareByMajorAndMinorOnly()
        {
            // 6.1.7601.1 compares equal to Windows7Version, since build and revision are not
            // compared.
            Assert.Equal(0, OSVersionHelper.Compare(new Version(6, 1, 7601, 1), OSVersionHelper.Windows7Version));
            Assert.True(OSVersionHelper.Compare(new Version(6, 3), OSVersionHelper.Windows8Version) > 0);
            Assert.True(OSVersionHelper.Compare(new Version(5, 2, 9999), OSVersionHelper.WindowsVistaVersion) < 0);
            // Version 10.0 compares greater, so the major part decides before the minor.
            Assert.True(OSVersionHelper.Compare(new Version(10, 0), OSVersionHelper.Windows81Version) > 0);
        }
    }
}
