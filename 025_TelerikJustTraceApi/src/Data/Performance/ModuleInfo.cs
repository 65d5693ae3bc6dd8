/*
 * Holds the identity and file locations of one module: its ids, module version GUID, module and
 * symbol file paths, and symbol file GUID. Reading goes through the compatible reader, which is
 * driven by the Durable attributes. SerializeHelper writes the same fields by hand in FieldKeys
 * order, so both must be changed together when a field is added or reordered.
 */
using System;
using System.IO;
using Telerik.JustTrace.Api.Data.FileSnapshot;
using Telerik.JustTrace.Api.Extensions;

namespace Telerik.JustTrace.Api.Data.Performance
{
    [CompatibleType]
    [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class ModuleInfo
    {
        public ModuleInfo(uint moduleId, uint assemblyId, Guid mvid, string moduleFilePath, string pdbFilePath, Guid pdbGuid)
        {
            this.Mvid = mvid;
            this.Id = moduleId;
            this.AssemblyId = assemblyId;
            this.ModuleFilePath = moduleFilePath;
            this.PdbFilePath = pdbFilePath;
            this.PdbGuid = pdbGuid;
        }

        [FieldKeys]
        enum FieldKeys
        {
            Id = 0,
            AssemblyId,
            Mvid,
            ModuleFilePath,
            PdbFilePath,
            PdbGuid
        }

        [DurableMember]
        public uint Id { get; private set; }

        [DurableMember]
        public uint AssemblyId { get; private set; }

        [DurableMember]
        public Guid Mvid { get; private set; }

        [DurableStringMember(Kind = DurableStringKind.NullTerminated)]
        public string ModuleFilePath { get; private set; }

        [DurableStringMember(Kind = DurableStringKind.NullTerminated)]
        public string PdbFilePath { get; private set; }

        [DurableMember]
        public Guid PdbGuid { get; private set; }

        /// <summary>
        /// The file name without directory or extension, so C:\app\Lib.dll gives Lib. A null path
        /// gives null.
        /// </summary>
        public string ModuleName
        {
            get
            {
                return Path.GetFileNameWithoutExtension(this.ModuleFilePath);
            }
        }

        public static ModuleInfo DeserializeHelper(VersionedBinaryReader reader)
        {
            return CompatibleReader<ModuleInfo>.Read(reader);
        }

        /// <summary>
        /// The paths are written null-terminated, matching the NullTerminated string kind declared
        /// for reading.
        /// </summary>
        public void SerializeHelper(BinaryWriter writer)
        {
            writer.Write(Id);
            writer.Write(AssemblyId);
            writer.WriteGuid(Mvid);
            writer.WriteNullTerminatedString(ModuleFilePath);
            writer.WriteNullTerminatedString(PdbFilePath);
            writer.WriteGuid(PdbGuid);
        }
    }
}
