/*
 * Parses a minidump file by hand with a BinaryReader, seeking to the file offsets (RVAs) listed in
 * the header's stream directory. GetUserStreams checks the header and maps each stream type to its
 * offset. It then takes the processor architecture from the system info stream and walks the
 * module list, calling ReadMinidumpString for each module path. It keeps the version of every
 * module whose file name is one of the known runtimes.
 */
namespace ClrProfiler
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// Reads what the dump reader needs from a minidump file: the process architecture (system
    /// info stream), the CLR runtimes loaded in it and the SOS extension beside the newest one
    /// (module list stream).
    /// </summary>
    public class MemoryDump
    {
        private const uint Signature = 0x504d444d; // "MDMP"
        private const uint ModuleListStream = 4;
        private const uint SystemInfoStream = 7;
        private const ushort ProcessorArchitectureAmd64 = 9;
        private const ushort ProcessorArchitectureIA64 = 6;
        private static readonly string[] RuntimeModules = { "clr.dll", "mscorwks.dll", "coreclr.dll" };

        /// <summary>
        /// False when the file is no minidump or holds no CLR; versions are "major.minor.build.revision"
        /// of each runtime module.
        /// </summary>
        public bool GetUserStreams(string dumpFile, string workingDirectory, out string sosPath, out List<string> versions, out bool is64Bit)
        {
            // The out values are set before any early return, so a false result still leaves null,
            // an empty list and false.
            sosPath = null;
            versions = new List<string>();
            is64Bit = false;

            using (var reader = new BinaryReader(File.OpenRead(dumpFile)))
            {
                if (reader.ReadUInt32() != Signature)
                {
                    return false;
                }
                reader.ReadUInt32(); // version
                uint streamCount = reader.ReadUInt32();
                uint directoryRva = reader.ReadUInt32();

                var streams = new Dictionary<uint, uint>();
                reader.BaseStream.Seek(directoryRva, SeekOrigin.Begin);
                for (int i = 0; i < streamCount; i++)
                {
                    uint type = reader.ReadUInt32();
                    reader.ReadUInt32(); // size
                    uint rva = reader.ReadUInt32();
                    // If a stream type appears more than once, the last offset wins.
                    streams[type] = rva;
                }

                uint systemInfoRva;
                // A missing system info stream is not an error; is64Bit simply stays false.
                if (streams.TryGetValue(SystemInfoStream, out systemInfoRva))
                {
                    reader.BaseStream.Seek(systemInfoRva, SeekOrigin.Begin);
                    ushort architecture = reader.ReadUInt16();
                    is64Bit = architecture == ProcessorArchitectureAmd64 || architecture == ProcessorArchitectureIA64;
                }

                uint moduleListRva;
                if (!streams.TryGetValue(ModuleListStream, out moduleListRva))
                {
                    return false;
                }

                reader.BaseStream.Seek(moduleListRva, SeekOrigin.Begin);
                uint moduleCount = reader.ReadUInt32();
                const int moduleSize = 108;
                for (int i = 0; i < moduleCount; i++)
                {
                    // Entries have a fixed size and follow the 4-byte count, so entry 2 starts at
                    // moduleListRva + 4 + 216.
                    long moduleStart = moduleListRva + 4 + (long)i * moduleSize;
                    // 20 is 8 + 4 + 4 + 4, the bytes of the four fields named here, which lands on
                    // the name offset.
                    reader.BaseStream.Seek(moduleStart + 20, SeekOrigin.Begin); // BaseOfImage, SizeOfImage, CheckSum, TimeDateStamp
                    uint nameRva = reader.ReadUInt32();
                    // The version info starts at offset 24 in the entry, and skipping its first 8
                    // bytes lands on the two file version words.
                    reader.BaseStream.Seek(moduleStart + 24 + 8, SeekOrigin.Begin); // VS_FIXEDFILEINFO: signature, struct version
                    uint versionMs = reader.ReadUInt32();
                    uint versionLs = reader.ReadUInt32();

                    string path = ReadMinidumpString(reader, nameRva);
                    if (RuntimeModules.Contains(Path.GetFileName(path), StringComparer.OrdinalIgnoreCase))
                    {
                        // Each word is split into its high and low 16 bits. For example, versionMs
                        // 0x00040007 and versionLs 0x0BB80000 give "4.7.3000.0".
                        versions.Add(string.Format("{0}.{1}.{2}.{3}", versionMs >> 16, versionMs & 0xffff, versionLs >> 16, versionLs & 0xffff));
                        // Each matching module overwrites this, so the result names the directory
                        // of the last runtime in list order.
                        sosPath = Path.Combine(Path.GetDirectoryName(path), "sos.dll");
                    }
                }
            }

            // Returns true only when at least one runtime module was found; a module list without
            // one gives false.
            return versions.Count > 0;
        }

        private static string ReadMinidumpString(BinaryReader reader, uint rva)
        {
            // The length prefix is a byte count of UTF-16 text, so 10 bytes give 5 characters.
            // ReadBytes returns fewer bytes if the file ends first.
            reader.BaseStream.Seek(rva, SeekOrigin.Begin);
            int length = reader.ReadInt32();
            return Encoding.Unicode.GetString(reader.ReadBytes(length));
        }
    }
}
