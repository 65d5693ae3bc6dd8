/*
 * Bundles the stream reader, value stash, schema version and reader resolver that a schema needs
 * while reading one object's contents.
 */
using System;
using System.IO;

namespace Telerik.JustTrace.Api.Data.FileSnapshot
{
    public class ReadingContext
    {
        public BinaryReader Reader { get; internal set; }
        public IValueStash Values { get; internal set; }
        internal ICompatibleReaderResolver CompatibleReaderResolver { get; set; }
        public int Version { get; internal set; }
    }
}
