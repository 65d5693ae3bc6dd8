using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Telerik.JustTrace.Api.Data.FileSnapshot;
using Telerik.JustTrace.Api.Extensions;

namespace Telerik.JustTrace.Api.Data.Performance
{
    /// <summary>
    /// Assembly information
    /// </summary>
    [CompatibleTypeMemento(typeof(_PerformanceAssemblyInfo))]
    public class AssemblyInfo
    {
        #region Constants

        private const int PublicKeyTokenLength = 8;

        #endregion

        #region Constructors

        public AssemblyInfo(uint assemblyId, string assemblyName, Version version, string culture, byte[] publicKeyToken, uint manifestModuleId, uint appDomainId, AssemblyFlags flags)
        {
            this.Id = assemblyId;
            this.Name = assemblyName;
            this.Version = version;
            this.Culture = string.IsNullOrEmpty(culture) ? string.Empty : culture;
            this.PublicKeyToken = publicKeyToken;
            this.ManifestModuleId = manifestModuleId;
            this.AppDomainId = appDomainId;
            this.Flags = flags;
            this.GenerateFullName();
        }

        internal AssemblyInfo(_PerformanceAssemblyInfo memento)
            : this(memento.AssemblyId,
                    memento.AssemblyName,
                    new Version(memento.Major, memento.Minor, memento.Build, memento.Revision),
                    memento.Culture,
                    memento.PublicKeyToken,
                    memento.ManifestModuleId,
                    memento.AppDomainId,
                    memento.Flags)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// ID of the assembly
        /// </summary>
        public uint Id { get; private set; }

        /// <summary>
        /// Name of the assembly
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Assembly version
        /// </summary>
        public Version Version { get; private set; }

        /// <summary>
        /// Culture of the assembly
        /// </summary>
        public string Culture { get; private set; }

        /// <summary>
        /// Public key token
        /// </summary>
        public byte[] PublicKeyToken { get; private set; }

        /// <summary>
        /// Full name of the assembly, which might be used for sorting
        /// </summary>
        public string FullName { get; private set; }

        /// <summary>
        /// ManifestModuleId
        /// </summary>
        public uint ManifestModuleId { get; private set; }

        /// <summary>
        /// AppDomainId
        /// </summary>
        public uint AppDomainId { get; private set; }

        /// <summary>
        /// Whether assembly is managed CLR assembly, rather than unmanaged DLL
        /// </summary>
        public bool IsManaged
        {
            get
            {
                if (this.Version.Equals(new System.Version(0, 0, 0, 0)) && string.IsNullOrEmpty(this.Culture))
                {
                    return !this.PublicKeyToken.All(x => x == 0);
                }

                return true;
            }
        }

        public AssemblyFlags Flags { get; private set; }

        public bool IsNonUserCode
        {
            get { return this.Flags.HasFlag(AssemblyFlags.NonUserCode); }
        }

        #endregion

        #region Deserialize/Serialize Methods

        internal static AssemblyInfo DeserializeHelper(VersionedBinaryReader reader)
        {
            return CompatibleReader<AssemblyInfo>.Read(reader);
        }

        internal void SerializeHelper(BinaryWriter writer)
        {
            writer.Write(this.Id);
            writer.WriteNullTerminatedString(this.Name);
            writer.Write(this.Version.Major);
            writer.Write(this.Version.Minor);
            writer.Write(this.Version.Build);
            writer.Write(this.Version.Revision);
            writer.WriteNullTerminatedString(this.Culture);
            writer.Write(this.PublicKeyToken);
            writer.Write(this.ManifestModuleId);
            writer.Write(this.AppDomainId);
            writer.Write((uint)this.Flags);
        }

        #endregion

        #region Helpers

        private void GenerateFullName()
        {
            if (this.IsManaged)
            {
                StringBuilder builder = new StringBuilder();

                builder.AppendFormat(
                    "{0}, Version={1}, Culture={2}, PublicKeyToken=",
                    this.Name,
                    this.Version,
                    string.IsNullOrEmpty(this.Culture) ? "neutral" : this.Culture);

                foreach (Byte b in this.PublicKeyToken)
                {
                    builder.AppendFormat("{0:x2}", b);
                }

                this.FullName = builder.ToString();
            }
            else
            {
                this.FullName = this.Name;
            }
        }

        #endregion

        #region Native Memento

        /// <summary>
        /// Do not use directly
        /// </summary>
        [MementoOf(typeof(AssemblyInfo))]
        [Obfuscation(Exclude = true, ApplyToMembers = true)]
        public struct _PerformanceAssemblyInfo
        {
            [DurableMember()]
            public uint AssemblyId;
            [DurableStringMember(Kind = DurableStringKind.NullTerminated)]
            public string AssemblyName;
            [DurableMember()]
            public int Major;
            [DurableMember()]
            public int Minor;
            [DurableMember()]
            public int Build;
            [DurableMember()]
            public int Revision;
            [DurableStringMember(Kind = DurableStringKind.NullTerminated)]
            public string Culture;
            [DurableCollectionMember(Count = PublicKeyTokenLength)]
            public byte[] PublicKeyToken;
            [DurableMember()]
            public UInt32 ManifestModuleId;
            [DurableMember()]
            public UInt32 AppDomainId;
            [DurableMember()]
            public AssemblyFlags Flags;

            [FieldKeys()]
            private enum FieldKeys
            {
                AssemblyId,
                AssemblyName,
                Major,
                Minor,
                Build,
                Revision,
                Culture,
                PublicKeyToken,
                ManifestModuleId,
                AppDomainId,
                Flags
            }
        }

        #endregion
    }
}
