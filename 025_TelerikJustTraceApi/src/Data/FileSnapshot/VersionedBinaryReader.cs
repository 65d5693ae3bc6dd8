/*
 * A BinaryReader that also carries the file's schema version, which CompatibleReader uses to pick
 * a schema and GetSize uses to size a type's registered layout.
 */
using System;
using System.IO;
using System.Text;

namespace Telerik.JustTrace.Api.Data.FileSnapshot
{
	public class VersionedBinaryReader : BinaryReader
	{
		public readonly Int32 Version;

		public VersionedBinaryReader(Stream input, int version) : base(input) 
		{
			this.Version = version;
		}

		public VersionedBinaryReader(Stream stream, Encoding encoding, int version) : base(stream, encoding)
		{
			this.Version = version;
		}

		public Int32 GetSize<T>()
		{
			return CompatibilitySchemaRepository.Instance.FindRegisteredSchema(typeof(T), Version).CalculateSize();
		}
	}
}
