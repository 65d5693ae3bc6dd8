/*
 * Describes one profiled function through its ids, metadata flags and full name, and derives a
 * short name and an explicit interface from that full name whenever the name or the function kind
 * changes. Regular functions go through ParseHelper to split off an explicit interface, while
 * other kinds keep the full name whole. Writing goes field by field through SerializeHelper and
 * reading goes through CompatibleReader. A coercion rule turns signatures from older data, which
 * held a whole declaration, into just the parameter list.
 */
namespace Telerik.JustTrace.Api.Data.Performance
{
    using System;
    using System.Collections.Generic;
    using System.Linq.Expressions;
    using System.Reflection;
    using Telerik.JustTrace.Api.Data.FileSnapshot;
    using Telerik.JustTrace.Api.Extensions;

    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    [CompatibleType]
    public class FunctionInfo
    {
        private string fullName;
        private string explicitInterface;
        private string name;
        private string signature = "";
        private FunctionKind kind;

        public FunctionInfo(FunctionKind kind, uint functionId, uint token, string functionName,
            string functionSignature, uint classId, MethodAttributes attributes, MethodImplAttributes methodImplFlags,
            List<uint> blockOffsets)
        {
            // The kind is assigned before FullName because the FullName setter parses the name
            // according to Kind; in the other order a regular function would be parsed with the
            // enum's default kind still in the field.
            this.kind = kind;
            this.ClassId = classId;
            this.Id = functionId;
            this.Token = token;
            this.FullName = functionName;
            this.Signature = functionSignature;
            this.MethodImplFlags = methodImplFlags;
            this.Attributes = attributes;
            this.BlockOffsets = blockOffsets;
        }

        [DurableMember]
        public uint ClassId { get; private set; }

        [DurableMember]
        public uint Id { get; private set; }

        [DurableMember]
        public uint Token { get; private set; }

        public string Name
        {
            // Unresolved native functions report a fixed placeholder instead of the stored name,
            // while FullName still returns the raw value.
            get { return Kind == FunctionKind.NativeUnresolved ? "Missing Debug Info" : this.name; }
        }

        public string ExplicitInterface
        {
            get { return this.explicitInterface; }
        }

        [DurableStringMember(Kind= DurableStringKind.NullTerminated)]
        public string FullName
        {
            get { return fullName; }
            // Every assignment re-parses, so Name and ExplicitInterface follow the current
            // FullName and Kind.
            private set
            {
                this.fullName = value;
                this.ParseFunctionName();
            }
        }

        public bool IsSpecial
        {
            // Only Id is checked: any id below 13 counts as special, whatever the Kind.
            get { return Id < 13;}
        }

        public static bool IsRegular(FunctionKind kind)
        {
            // Native kinds count as regular here, although ParseFunctionName only splits names for
            // FunctionKind.Regular itself.
            return kind == FunctionKind.Regular || IsNative(kind);
        }

        public static bool IsNative(FunctionKind kind)
        {
            return kind == FunctionKind.Native || kind == FunctionKind.NativeUnresolved;
        }

        [DurableStringMember(Kind = DurableStringKind.NullTerminated)]
        public string Signature
        {
            get { return this.signature; }
            // Null is stored as an empty string, so Signature never returns null.
            private set { this.signature = value ?? ""; }
        }

        [DurableMember]        
        public MethodAttributes Attributes { get; private set; }

        [DurableMember]
        public MethodImplAttributes MethodImplFlags { get; private set; }

        [DurableMember]
        public FunctionKind Kind
        {
            get { return this.kind; }
            private set
            {
                // Re-parsing here as well keeps Name and ExplicitInterface right whichever of
                // FullName and Kind is assigned last, for example when a reader sets FullName
                // before Kind.
                this.kind = value;
                this.ParseFunctionName();
            }
        }

        [DurableMember]
        public uint Flags { get; internal set; }

        [DurableCollectionMember]
        public List<uint> BlockOffsets { get; internal set; }

        public bool IsTestMethod
        {
            // Bit 0 of Flags marks a test method; no other bit is read here.
            get { return ((this.Flags & 1u) != 0); }
        }

        [CoercionRuleProvider]
        static void GetCoercionRules(CoercionContext<FunctionInfo> coercion)
        {
            // The rule applies only to data that carries the old signature field, and the new
            // Signature is taken from that field rather than from any stored Signature value.
            if (coercion.HasField(FieldKeys.OldSignatureWithExtraneousDetails))
            {
                // keep the parameter list only, transform "void something(int paramOne, float paramTwo)" => "int paramOne, float paramTwo"
                coercion.Override(me => me.Signature, ctx =>
                {
                    ctx.Object.Signature = RemoveExtraneousDetailsFromOldSignature(ctx.Values.GetValue<string>((int) FieldKeys.OldSignatureWithExtraneousDetails));
                });
            }
        }

        [FieldKeysAttribute]
        enum FieldKeys
        {
            Id,
            ClassId,
            Token,
            Attributes,
            MethodImplFlags,
            FullName,
            OldSignatureWithExtraneousDetails,
            Kind,
            BlockOffsets,
            Signature,
            Flags
        }

        /// <summary>
        /// Returns the trimmed text between the first '(' and the first ')': for "void f(int a,
        /// float b)" the indexes are 6 and 21, so Substring(7, 14) gives "int a, float b". Without
        /// a usable pair, such as no parentheses or ")" before "(", the whole value is trimmed, and
        /// null or empty input comes back unchanged.
        /// </summary>
        static string RemoveExtraneousDetailsFromOldSignature(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                var startIndex = value.IndexOf("(");
                var endIndex = value.IndexOf(")");
                if (startIndex != -1 && endIndex != -1 && startIndex <= endIndex)
                {
                    return value.Substring(startIndex + 1, endIndex - startIndex - 1).Trim();
                }
                return value.Trim();
            }
            return value;
        }

        internal void SerializeHelper(System.IO.BinaryWriter writer)
        {
            writer.Write(this.Id);
            writer.Write(this.ClassId);
            writer.Write(this.Token);
            writer.Write((uint) Attributes);
            writer.Write((uint) MethodImplFlags);
            writer.WriteNullTerminatedString(this.FullName);
            writer.Write((uint) this.Kind);
            // The count is written as a 4-byte int ahead of the offsets, so a reader knows how
            // many uint values follow.
            writer.Write(this.BlockOffsets.Count);
            foreach (var blockOffset in BlockOffsets)
            {
                writer.Write(blockOffset);
            }
            writer.WriteNullTerminatedString(this.Signature);
            writer.Write(this.Flags);
        }

        internal static FunctionInfo DeserializeHelper(VersionedBinaryReader reader)
        {
            return CompatibleReader<FunctionInfo>.Read(reader);
        }

        public static bool ParseFunctionName(string fullFunctionName, out string explicitInterface, out string functionName)
        {
            return ParseHelper.ParseFunctionName(fullFunctionName, out explicitInterface, out functionName);
        }

        private void ParseFunctionName()
        {
            // Only FunctionKind.Regular is split by ParseHelper; every other kind, native ones
            // included, uses the full name as Name and has no explicit interface.
            switch (this.Kind)
            {
                case FunctionKind.Regular:
                    {
                        ParseFunctionName(this.fullName, out explicitInterface, out name);
                    }
                    break;
                default:
                    {
                        this.explicitInterface = null;
                        this.name = fullName;
                    }
                    break;
            }
        }
        
        public ModuleInfo GetContainingModule(IProcessMetadata metadata)
        {
            ClassInfo clazz;
            // Returns null when the class id is unknown, but the module lookup after it uses the
            // indexer, so the class's ModuleId is expected to be present in Modules.
            if (!metadata.Classes.TryGetValue(ClassId, out clazz))
            {
                return null;
            }
            return metadata.Modules[clazz.ModuleId];
        }

        public ModuleInfo GetContainingAssemblyModule(IProcessMetadata metadata)
        {
            // The containing module is resolved first, then its assembly, and the assembly's
            // manifest module is returned, which can be a different module from the containing
            // one.
            var manifestModule = this.GetContainingModule(metadata);
            if (manifestModule == null)
            {
                return null;
            }
            var assemblyId = manifestModule.AssemblyId;
            var assembly = metadata.GetAssemblyById(assemblyId);
            return metadata.Modules[assembly.ManifestModuleId];
        }
    }
}
