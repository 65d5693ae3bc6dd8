/*
 * Exercises the compatible serialization layer. Types marked CompatibleType with durable member
 * attributes are written by CompatibleWriter and read back by CompatibleReader through a
 * VersionedBinaryReader at a schema version. The sample types cover two string kinds, arrays, a
 * dictionary, an optional nested object, a byte enum, dates, guids and collection options.
 * RoundTrip writes one of them to a memory stream and reads it at the current version unless
 * another version is given. Other tests read a record written by a type's own helper, read an old
 * layout through a schema converted from XML under a negative version, and check that bad schemas
 * and short streams are refused.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using Telerik.JustTrace.Api.Data.FileSnapshot;
using Telerik.JustTrace.Api.Data.Memory;
using Xunit;

namespace Profiler.Tests.Part025
{
    /// <summary>
    /// Some is 7 rather than 1, so reading back Some shows that the enum's underlying value
    /// survives the trip.
    /// </summary>
    public enum SampleKind : byte { None, Some = 7 }

    /// <summary>
    /// Used once as Sample's optional nested object and as array elements in SampleLists, so both
    /// single and array object members are covered.
    /// </summary>
    [CompatibleType]
    public class SampleChild
    {
        [DurableMember(0)]
        public long Value;
    }

    [CompatibleType]
    public class Sample
    {
        /// <summary>
        /// Sample's members carry no explicit index; this enum, marked with the FieldKeys
        /// attribute, names each of them in declaration order.
        /// </summary>
        [FieldKeys]
        private enum FieldKeys { Name, Tag, Numbers, Map, Child, Kind, When, Id, Items }

        /// <summary>
        /// Name uses the null-terminated kind while Tag uses the default kind, so both string
        /// encodings are round-tripped; the test gives Name a non-ASCII character.
        /// </summary>
        [DurableStringMember(Kind = DurableStringKind.NullTerminated)]
        public string Name;
        [DurableStringMember]
        public string Tag;
        [DurableMember]
        public int[] Numbers;
        [DurableMember]
        public Dictionary<int, string> Map;
        /// <summary>
        /// Optional: the test's last step round-trips with Child null and expects null back.
        /// </summary>
        [DurableMember(IsOptional = true)]
        public SampleChild Child;
        [DurableMember]
        public SampleKind Kind;
        [DurableMember]
        public DateTime When;
        [DurableMember]
        public Guid Id;
        [DurableMember]
        public List<ushort> Items;
    }

    [CompatibleType]
    public class SampleLists
    {
        /// <summary>
        /// NullIfEmpty: the test leaves this list unset and reads back null, while a one-item list
        /// holding 3 reads back intact.
        /// </summary>
        [DurableCollectionMember(0, NullIfEmpty = true)]
        public List<ushort> Maybe;
        [DurableMember(1)]
        public SampleChild[] Children;
        /// <summary>
        /// Count = 2 fixes the list size; both tests give Pair exactly two items, and After, which
        /// follows it, is checked to read back too.
        /// </summary>
        [DurableCollectionMember(2, Count = 2)]
        public List<ushort> Pair;
        [DurableMember(3)]
        public int After;
    }

    [CompatibleType]
    public class SampleStamps
    {
        /// <summary>
        /// DateTime and Guid arrays, checked with DateTime.MaxValue and Guid.Empty among the
        /// elements.
        /// </summary>
        [DurableMember(0)]
        public DateTime[] Times;
        [DurableMember(1)]
        public Guid[] Ids;
    }

    public class VersionedSerializationTests
    {
        /// <summary>
        /// The writer uses Unicode encoding, so the reader is built with the same encoding.
        /// </summary>
        private static T RoundTrip<T>(T value, int version = CompatibilitySchema.CurrentSchemaVersion)
        {
            var stream = new MemoryStream();
            new CompatibleWriter<T>().WriteObject(new BinaryWriter(stream, Encoding.Unicode), value);
            // Rewinds so the reader starts at the first written byte.
            stream.Position = 0;
            return CompatibleReader<T>.Read(new VersionedBinaryReader(stream, Encoding.Unicode, version));
        }

        [Fact]
        public void WrittenObjectsReadBackMemberByMember()
        {
            var when = new DateTime(2020, 2, 3, 4, 5, 6, DateTimeKind.Utc);
            var sample = new Sample
            {
                Name = "näme", Tag = "tag", Numbers = new[] { 1, -2, 3 }, Map = new Dictionary<int, string> { { 1, "one" }, { 2, "two" } },
                Child = new SampleChild { Value = long.MaxValue }, Kind = SampleKind.Some, When = when, Id = Guid.NewGuid(), Items = new List<ushort> { 9, 8 }
            };
            var read = RoundTrip(sample);
            Assert.Equal(sample.Name, read.Name);
            Assert.Equal(sample.Tag, read.Tag);
            Assert.Equal(sample.Numbers, read.Numbers);
            Assert.Equal(sample.Map, read.Map);
            Assert.Equal(long.MaxValue, read.Child.Value);
            Assert.Equal(SampleKind.Some, read.Kind);
            // Converting with ToUniversalTime lets the check pass whether the reader returns the
            // value as UTC or as local time.
            Assert.Equal(when, read.When.ToUniversalTime());
            Assert.Equal(sample.Id, read.Id);
            Assert.Equal(sample.Items, read.Items);

            sample.Child = null;
            Assert.Null(RoundTrip(sample).Child);
        }

        [Fact]
        public void NullableFixedAndArrayCollectionsReadBack()
        {
            var read = RoundTrip(new SampleLists { Children = new[] { new SampleChild { Value = 5 } }, Pair = new List<ushort> { 1, 2 }, After = 42 });
            Assert.Null(read.Maybe);
            Assert.Equal(5, read.Children[0].Value);
            Assert.Equal(new ushort[] { 1, 2 }, read.Pair);
            Assert.Equal(42, read.After);
            // With Maybe holding 3 and an empty Children array, the list comes back exactly as
            // written.
            Assert.Equal(new ushort[] { 3 }, RoundTrip(new SampleLists { Maybe = new List<ushort> { 3 }, Children = new SampleChild[0], Pair = new List<ushort> { 1, 2 } }).Maybe);
        }

        [Fact]
        public void DateTimeAndGuidArraysReadBack()
        {
            var stamps = new SampleStamps { Times = new[] { new DateTime(2020, 2, 3, 4, 5, 6, DateTimeKind.Utc), DateTime.MaxValue }, Ids = new[] { Guid.NewGuid(), Guid.Empty } };
            var read = RoundTrip(stamps);
            // DateTime equality compares ticks only, so these arrays match even if Kind is not
            // preserved.
            Assert.Equal(stamps.Times, read.Times);
            Assert.Equal(stamps.Ids, read.Ids);
        }

        [Fact]
        public void FixedBuffersAndHandWrittenRecordsReadBack()
        {
            // Class records are written by hand (SerializeHelper) and read through their schema.
            var stream = new MemoryStream();
            var bw = new Telerik.JustTrace.Api.Utilities.BufferedWriter(stream);
            var map = new ClassMap();
            // The value field is created with 16, which the check below expects back as its
            // Offset.
            var layout = new ClassLayoutInfo(uint.MaxValue, new[] { new ClassField("next", 8, 8), new ClassField("value", 16, 4) });
            // ClassInfo is built through a non-public constructor; the name is passed wrapped in
            // bars and is expected back as Demo.Node without them.
            var classInfo = (ClassInfo)Activator.CreateInstance(typeof(ClassInfo), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null,
                new object[] { 6u, (ushort)2, "|Demo.Node|", ClassInfo.Flags.INotifyPropertyChanged, 0x02000005u }, null);
            typeof(ClassInfo).GetProperty("Layout").SetValue(classInfo, layout);
            // The private SerializeHelper writes the record by hand; reading it through
            // CompatibleReader checks that those bytes fit ClassInfo's schema.
            typeof(ClassInfo).GetMethod("SerializeHelper", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).Invoke(null, new object[] { classInfo, bw });
            // Flush pushes the buffered bytes into the stream before it is rewound and read.
            bw.Flush();
            stream.Position = 0;
            var read = CompatibleReader<ClassInfo>.Read(new VersionedBinaryReader(stream, Encoding.Unicode, CompatibilitySchema.CurrentSchemaVersion));
            Assert.Equal(6u, read.ClassId);
            Assert.Equal("Demo.Node", read.FullName);
            Assert.True(read.IsINotifyPropertyChangedImplemented);
            Assert.Equal(new[] { "next", "value" }, Array.ConvertAll(read.Layout.Fields, f => f.Name));
            Assert.Equal(16, read.Layout.Fields[1].Offset);

            // Each field gets a distinct value, so a field read into the wrong member would fail
            // its own check.
            var node = new Telerik.JustTrace.Api.Data.CallTreeNode.PerformanceCallTreeNode._PerformanceCallTreeNode { ParentId = 5, NextSiblingId = 0x7FFFFFF, FirstChildId = 3, HitCount = 11 };
            var nodeRead = RoundTrip(node);
            Assert.Equal(5u, nodeRead.ParentId);
            Assert.Equal(0x7FFFFFFu, nodeRead.NextSiblingId);
            Assert.Equal(3u, nodeRead.FirstChildId);
            Assert.Equal(11u, nodeRead.HitCount);
        }

        [Fact]
        public void LegacySchemaReadsOldLayoutThroughCoercion()
        {
            // An old object record: class id, 32-bit size (OldSize), children and parents offsets.
            const string xml = "<Schemas><Type Name=\"Telerik.JustTrace.Api.Data.Memory.ObjRef,Telerik.JustTrace.Api\"><Uint/><Uint/><Uint/><Uint/></Type></Schemas>";
            // A layout name gets a negative version number; asking again returns the same number,
            // as the end of the test checks.
            int version = LegacyCompatibilitySchemaConverter.GetVersionNumber("legacy test layout");
            Assert.True(version < 0);
            // The XML lists four uint members for ObjRef; registering the converted set lets a
            // reader at that version decode records in this layout.
            CompatibilitySchemaRepository.Instance.RegisterSchemaSet(LegacyCompatibilitySchemaConverter.Convert(XmlReader.Create(new StringReader(xml)), version));

            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            // Four 32-bit values in the XML's order: 3 comes back as ClassId, 4096 is widened into
            // the 64-bit Size, and 9 lands in OffsetParents; the third value, 7, is not checked.
            foreach (var value in new uint[] { 3, 4096, 7, 9 }) writer.Write(value);
            stream.Position = 0;
            var objRef = CompatibleReader<ObjRef>.Read(new VersionedBinaryReader(stream, version));

            var fields = typeof(ObjRef);
            Assert.Equal(3u, (uint)fields.GetField("ClassId", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(objRef));
            Assert.Equal(4096UL, (ulong)fields.GetField("Size", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(objRef));
            Assert.Equal(9u, (uint)fields.GetField("OffsetParents", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(objRef));

            // The converter refuses version 1 with ArgumentException.
            Assert.Throws<ArgumentException>(() => LegacyCompatibilitySchemaConverter.Convert(XmlReader.Create(new StringReader(xml)), 1));
            Assert.Equal(version, LegacyCompatibilitySchemaConverter.GetVersionNumber("legacy test layout"));
        }

        [Fact]
        public void SchemaRulesRejectWhatCannotBeStored()
        {
            // Each step below feeds input the layer refuses: a schema lookup at version 3, a
            // schema built from string, a stream that ends early, and XML that is not a schema
            // set.
            Assert.Throws<ArgumentException>(() => CompatibilitySchemaRepository.Instance.FindRegisteredSchema(typeof(SampleChild), 3));
            Assert.Throws<ArgumentException>(() => CompatibilitySchema.CreateFromType(typeof(string)));
            // The stream ends before the record does, so reading throws EndOfStreamException
            // instead of returning a partial object.
            var truncated = new VersionedBinaryReader(new MemoryStream(new byte[] { 5, 0, 0, 0, 1 }), CompatibilitySchema.CurrentSchemaVersion);
            Assert.Throws<EndOfStreamException>(() => CompatibleReader<ClassDescriptorHolder>.Read(truncated));

            var xml = new StringWriter();
            // Writes a FileInfo as XML; CreateFromXml must refuse it with SerializationException
            // rather than build a schema set from it.
            using (var writer = XmlWriter.Create(xml))
                new NetDataContractSerializer().WriteObject(writer, new FileInfo("schema.v2.xml"));
            Assert.Throws<SerializationException>(() => CompatibilitySchemaSet.CreateFromXml(XmlReader.Create(new StringReader(xml.ToString()))));
        }
    }

    /// <summary>
    /// Used only by the short-stream check above: one uint array at index 0.
    /// </summary>
    [CompatibleType]
    public class ClassDescriptorHolder
    {
        [DurableMember(0)]
        public uint[] Values;
    }
}
