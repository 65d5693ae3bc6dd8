/*
 * Builds a small dBASE table in memory and reads it with the map assembly's internal record
 * reader, then checks how each record's fields come back. Field writes one 32-byte field
 * descriptor, Record lays out one fixed-width row, and Dbf puts the header, the descriptors and
 * the rows into a byte array. Read hands those bytes to the reader by reflection with ASCII
 * encoding.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text;
using Telerik.Windows.Controls.Map;
using Xunit;

namespace Controls.Tests.Part028
{
    public class ShapeFileReaderTests
    {
        [Fact]
        public void ReadsTheAttributesOfEachRecordAtItsRecordNumber()
        {
            // The second record carries the '*' deletion flag, and the third leaves its numeric
            // and date fields blank.
            byte[] dbf = Dbf(
                new[] { Field("NAME", 'C', 10), Field("POP", 'N', 8), Field("FOUNDED", 'D', 8) },
                Record(' ', "Sofia", "1236000", "19000101"),
                Record('*', "Gone", "1", "20000101"),
                Record(' ', "Varna", "   ", "        "));

            var records = ((IEnumerable)Read(dbf)).Cast<ExtendedData>().ToList();

            Assert.Equal(3, records.Count);
            // The lookup finds "NAME" through "name", so field names are matched without regard to
            // case.
            Assert.Equal("Sofia", records[0].GetValue("name"));
            Assert.Equal(1236000.0, records[0].GetValue("POP"));
            Assert.Equal(new DateTime(1900, 1, 1), records[0].GetValue("FOUNDED"));
            // The deleted record keeps its slot as null, so Varna stays at index 2.
            Assert.Null(records[1]);
            Assert.Equal("Varna", records[2].GetValue("NAME"));
            // Blank numeric and date text read as null, not as zero or a default date.
            Assert.Null(records[2].GetValue("POP"));
            Assert.Null(records[2].GetValue("FOUNDED"));
        }

        private static object Read(byte[] dbf)
        {
            return VisualizationInternals.CallStatic("Telerik.Windows.Controls.Map.BackgroundShapeFileStreamReader", "ReadRecords", new MemoryStream(dbf), Encoding.ASCII);
        }

        private static byte[] Field(string name, char type, int length)
        {
            // Descriptor layout: the name starts at offset 0, the type byte sits at 11 and the
            // length at 16, and all other bytes stay zero.
            var descriptor = new byte[32];
            Encoding.ASCII.GetBytes(name).CopyTo(descriptor, 0);
            descriptor[11] = (byte)type;
            descriptor[16] = (byte)length;
            return descriptor;
        }

        private static string Record(char flag, string name, string population, string founded)
        {
            // The widths match the descriptors: 1 flag byte + 10 + 8 + 8 = 27 characters per row.
            return flag + name.PadRight(10) + population.PadLeft(8) + founded;
        }

        private static byte[] Dbf(byte[][] fields, params string[] records)
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            // With three fields the header is 32 + 96 + 1 = 129 bytes, and the final byte is the
            // 0x0D terminator.
            int headerLength = 32 + (fields.Length * 32) + 1;
            writer.Write((byte)3);
            writer.Write(new byte[3]);
            // BinaryWriter writes the count as a 4-byte little-endian int, followed by the 2-byte
            // header and record lengths.
            writer.Write(records.Length);
            writer.Write((short)headerLength);
            // The record length comes from the first row, so every row must have that same width.
            writer.Write((short)records[0].Length);
            writer.Write(new byte[20]);
            foreach (byte[] field in fields)
            {
                writer.Write(field);
            }

            writer.Write((byte)0x0D);
            foreach (string record in records)
            {
                writer.Write(Encoding.ASCII.GetBytes(record));
            }

            // 0x1A closes the data after the last row.
            writer.Write((byte)0x1A);
            return stream.ToArray();
        }
    }
}
