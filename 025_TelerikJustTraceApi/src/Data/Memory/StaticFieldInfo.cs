/*
 * Describes one static field in the memory data: its name, owning class id, array index, app
 * domain, context and kind of static storage. Values are fixed at construction. The DurableMember
 * attributes and the FieldKeys enum drive compatible reading, while Serialize writes the same
 * fields by hand.
 */
namespace Telerik.JustTrace.Api.Data.Memory
{
    using System;
    using System.Reflection;
    using Telerik.JustTrace.Api.Utilities;
    using Telerik.JustTrace.Api.Data.FileSnapshot;

    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    [CompatibleType]
    public class StaticFieldInfo
    {
        [DurableStringMember(Kind = DurableStringKind.NullTerminated)]
        public string Name { get; private set; }

        [DurableMember]
        public uint ClassId { get; private set; }

        [DurableMember]
        public int ArrayIndex { get; private set; }

        [DurableMember]
        public long AppDomain { get; private set; }

        [DurableMember]
        public long Context { get; private set; }
        
        [DurableMember]
        public Kind StaticKind { get; private set; }

        public StaticFieldInfo(string name, uint classId, int arrayIndex, Kind staticKind, long appDomain, long contextId)
        {
            this.AppDomain = appDomain;
            this.StaticKind = staticKind;
            this.Context = contextId;
            this.Name = name;
            this.ClassId = classId;
            this.ArrayIndex = arrayIndex;
        }

        /// <summary>
        /// Writes the fields in a fixed order: null-terminated name, class id, array index, app
        /// domain, context, then the kind as a single byte. Anything reading this output must
        /// consume the fields in exactly this order.
        /// </summary>
        public void Serialize(BufferedWriter writer)
        {
            writer.WriteNullTerminated(this.Name);
            writer.Write(this.ClassId);
            writer.Write(this.ArrayIndex);
            writer.Write(this.AppDomain);
            writer.Write(this.Context);
            writer.Write((byte)this.StaticKind);
        }

        [FieldKeys]
        private enum FieldKeys
        {
            Name,
            ClassId,
            ArrayIndex,
            AppDomain,
            Context,
            StaticKind,
        }

        /// <summary>
        /// Each value is a single bit, so any of them fits the byte written by Serialize; NotStatic
        /// is zero, meaning no bit is set.
        /// </summary>
        public enum Kind : byte
        {
            NotStatic = 0x00,       // this is on for NON-static                        
            AppDomainStatic = 0x01, // this bit is on for appdomain local statics
            ThreadStatic = 0x02,    // thread local statics
            ContextStatic = 0x04,   // context local statics
            RvaStatic = 0x08,       // RVA statics 
        }
    }

}
