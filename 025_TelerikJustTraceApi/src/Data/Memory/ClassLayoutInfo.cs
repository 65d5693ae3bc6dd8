/*
 * Describes the reference fields of one class and the id of its base class, for both the
 * attribute-driven durable format and the hand-written writer. SerializeHelper writes the base
 * class id and the field count, then each field's name, offset and size. That is the FieldKeys
 * order of both classes, so the two forms line up member by member.
 */
namespace Telerik.JustTrace.Api.Data.Memory
{
    using System.Reflection;
    using Telerik.JustTrace.Api.Data.FileSnapshot;
    using Telerik.JustTrace.Api.Utilities;

    /// <summary>
    /// Reference fields of a class, base class first (BaseClassId uint.MaxValue: none).
    /// SerializeHelper writes the durable members in FieldKeys order.
    /// </summary>
    [CompatibleType, Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class ClassLayoutInfo
    {
        [FieldKeys]
        private enum FieldKeys
        {
            BaseClassId,
            Fields
        }

        public ClassLayoutInfo(uint baseClassId, ClassField[] fields)
        {
            this.BaseClassId = baseClassId;
            this.Fields = fields;
        }

        [DurableMember]
        public uint BaseClassId { get; private set; }

        [DurableMember]
        public ClassField[] Fields { get; private set; }

        internal static void SerializeHelper(ClassLayoutInfo layout, BufferedWriter writer)
        {
            writer.Write(layout.BaseClassId);
            // The count goes before the fields so that a reader knows how many name, offset and
            // size triples follow.
            writer.Write(layout.Fields.Length);
            foreach (var field in layout.Fields)
            {
                // The name is written null-terminated, which matches the NullTerminated string
                // kind declared on ClassField.Name.
                writer.WriteNullTerminated(field.Name);
                writer.Write(field.Offset);
                writer.Write(field.Size);
            }
        }
    }

    [CompatibleType, Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class ClassField
    {
        [FieldKeys]
        private enum FieldKeys
        {
            Name,
            Offset,
            Size
        }

        public ClassField(string name, int offset, uint size)
        {
            this.Name = name;
            this.Offset = offset;
            this.Size = size;
        }

        [DurableStringMember(Kind = DurableStringKind.NullTerminated)]
        public string Name { get; private set; }

        [DurableMember]
        public int Offset { get; private set; }

        [DurableMember]
        public uint Size { get; private set; }
    }
}
