/*
 * Reads objects of type T from a binary stream according to a compatibility schema. Initialize
 * builds a value stash, a reading context sharing it, and a converter that turns stashed values
 * into T, directly or through T's memento type. ReadObject lets the schema read into the stash,
 * converts, then resets the stash. A reader without a schema takes its version from a
 * VersionedBinaryReader and rebuilds itself when that version changes.
 */
using System;
using System.IO;

namespace Telerik.JustTrace.Api.Data.FileSnapshot
{
    public class CompatibleReader<T>
    {
        private CompatibilitySchema schema;
        private ValueStash values;
        private ReadingContext context;
        private IMementoConverter<T> mementoConverter;
        private ICompatibleReaderResolver readerResolver;

        /// <summary>
        /// Leaves everything unset; the first ReadObject must then receive a VersionedBinaryReader
        /// to supply a schema.
        /// </summary>
        public CompatibleReader() { }

        public CompatibleReader(CompatibilitySchema schema) : this(schema, new CachingCompatibleReaderResolver()) { }

        public CompatibleReader(CompatibilitySchema schema, ICompatibleReaderResolver readerResolver)
        {
            Initialize(schema, readerResolver);
        }

        private void Initialize(CompatibilitySchema schema, ICompatibleReaderResolver readerResolver)
        {
            this.readerResolver = readerResolver;
            this.schema = schema;
            this.values = new ValueStash(schema.Elements, schema.Version);

            this.context = new ReadingContext
            {
                Values = this.values,
                Version = this.schema.Version,
                CompatibleReaderResolver = this.readerResolver
            };

            var mementoType = typeof(T).GetMementoType();

            // When T names a different memento type, values fill that memento and MementoConverter
            // builds T from it; otherwise MementolessConverter fills T itself.
            if (typeof(T) != mementoType)
            {
                var converterType = typeof(MementoConverter<,>).MakeGenericType(typeof(T), mementoType);
                this.mementoConverter = (IMementoConverter<T>)Activator.CreateInstance(converterType);
            }
            else
            {
                this.mementoConverter = (IMementoConverter<T>)Activator.CreateInstance(typeof(MementolessConverter<>).MakeGenericType(typeof(T)));
            }

            this.mementoConverter.Initialize(this.values, this.schema);
        }

        public T ReadObject(BinaryReader reader)
        {
            var versionedReader = reader as VersionedBinaryReader;

            if (schema == null && versionedReader == null)
            {
                throw new InvalidOperationException("No schema provided to reader, either in constructor or through a VersionedBinaryReader.");
            }

            // Reinitialises with a fresh resolver when there is no schema yet or the stream's
            // version differs; a plain BinaryReader keeps the current schema.
            if (schema == null || (versionedReader != null && schema != null && schema.Version != versionedReader.Version))
            {
                var newSchema = CompatibilitySchemaRepository.Instance.FindRegisteredSchema(typeof(T), versionedReader.Version);
                var newResolver = new CachingCompatibleReaderResolver();

                Initialize(newSchema, newResolver);
            }

            context.Reader = reader;
            // The schema reads the object's elements from the stream into the shared stash.
            schema.ReadObjectContents(context);

            var retVal = mementoConverter.Convert();
            // Reset after converting so the next ReadObject starts from an empty stash.
            values.Reset();

            return retVal;
        }

        /// <summary>
        /// Shared by every caller of Read for this T, hence the lock; it rebuilds itself whenever
        /// the stream version changes.
        /// </summary>
        private static readonly CompatibleReader<T> defaultReader = new CompatibleReader<T>();
        public static T Read(VersionedBinaryReader reader)
        {
            lock (defaultReader)
            {
                return defaultReader.ReadObject(reader);
            }
        }
    }
}
