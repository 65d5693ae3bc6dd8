/*
 * Covers the XML-backed key-value records used when saving diagrams. It checks metadata round
 * trips, the basic copy-paste form, parsing of diagram and item XML, the indexer adding entries on
 * read, Merge, and enum parsing that ignores case.
 */
using System;
using Telerik.Windows.Diagrams.Core;
using Xunit;

namespace Controls.Tests.Part035
{
    public class SerializationInfoTests
    {
        [Fact]
        public void MetadataRoundTripKeepsIdTitleAndDescription()
        {
            // The description contains angle brackets, so the round trip also shows they are
            // escaped in the XML and restored on read.
            var metadata = new DiagramMetadata { Title = "Plan", Description = "Floor <1>" };

            string xml = metadata.GetSerializationInfo().ToString();
            var read = new DiagramMetadata();
            read.SetFromSerializationInfo(SerializationInfo.CreateMetadataInfo(xml));

            Assert.Equal(metadata.Id, read.Id);
            Assert.Equal("Plan", read.Title);
            Assert.Equal("Floor <1>", read.Description);
        }

        [Fact]
        public void CopyPasteMetadataHoldsOnlyTheId()
        {
            var metadata = new DiagramMetadata();

            // With onlyBasicMetadata set, the record carries the Id attribute but no Title
            // element.
            var xml = metadata.GetSerializationInfo(onlyBasicMetadata: true).GetXml();

            Assert.Equal(metadata.Id, (string)xml.Attribute("Id"));
            Assert.Null(xml.Element("Title"));
        }

        [Fact]
        public void EmptyOrInvalidXmlGivesNoRecord()
        {
            Assert.Null(SerializationInfo.CreateDiagramInfo(string.Empty));
            // An unclosed element fails to parse and gives null instead of throwing.
            Assert.Null(SerializationInfo.CreateItemsInfo("<Shapes>"));
            Assert.Null(SerializationInfo.CreateMetadataInfo(null));
        }

        [Fact]
        public void DiagramRecordReadsSectionsAndRootAttributes()
        {
            var info = SerializationInfo.CreateDiagramInfo("<Diagram Zoom=\"2\"><Shapes><Shape Id=\"a\" /></Shapes></Diagram>");

            // Root attributes come back as strings and child sections as XElement; a section
            // missing from the XML reads as null.
            Assert.Equal("2", info["Zoom"]);
            Assert.Equal("a", (string)((System.Xml.Linq.XElement)info["Shapes"]).Element("Shape").Attribute("Id"));
            Assert.Null(info["Connections"]);
        }

        [Fact]
        public void ReadingAMissingKeyAddsANullEntryThatMergeCopies()
        {
            var target = new SerializationInfo("Shape");
            target["Width"] = "5";
            var source = new SerializationInfo("Shape");

            // Reading Width from an empty record returns null and stores a null entry under that
            // key, which Merge then copies over the target's "5".
            Assert.Null(source["Width"]);
            target.Merge(source);

            Assert.Null(target["Width"]);
        }

        [Fact]
        public void MergeOverwritesAndKeepsOwnKeys()
        {
            var target = new SerializationInfo("Shape");
            target["A"] = "1";
            target["B"] = "2";
            var source = new SerializationInfo("Shape");
            source["B"] = "3";

            target.Merge(source);

            // Keys found only in the target keep their values, while shared keys take the
            // source's.
            Assert.Equal("1", target["A"]);
            Assert.Equal("3", target["B"]);
        }

        [Fact]
        public void ToEnumIgnoresCaseAndRejectsUnknownNames()
        {
            Assert.Equal(CapType.Arrow2Filled, "arrow2filled".ToEnum<CapType>());
            // A null value gives the enum's default, while an unknown name throws
            // ArgumentException.
            Assert.Equal(default(CapType), ((object)null).ToEnum<CapType>());
            Assert.Throws<ArgumentException>(() => "Arrow9".ToEnum<CapType>());
        }
    }
}
