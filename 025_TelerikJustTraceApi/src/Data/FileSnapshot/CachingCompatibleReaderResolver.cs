/*
 * Hands out one CompatibleReader per type and schema version, building it from the registered
 * schema on first request and caching it. Each new reader gets this resolver, so nested reads
 * share the cache.
 */
using System;
using System.Collections.Generic;

namespace Telerik.JustTrace.Api.Data.FileSnapshot
{
    internal class CachingCompatibleReaderResolver : ICompatibleReaderResolver
    {
        /// <summary>
        /// Values are typed as Object because each key holds a reader of a different generic type;
        /// the cast on return relies on the key's type.
        /// </summary>
        private readonly Dictionary<Pair<Type, Int32>, Object> resolvedReaders = new Dictionary<Pair<Type, Int32>, Object>();

        public CompatibleReader<T> GetReader<T>(Int32 version)
        {
            var resolvedReader = default(Object);
            var key = Pair.Create(typeof(T), version);

            if (!resolvedReaders.TryGetValue(key, out resolvedReader))
            {
                var compatibilitySchema = CompatibilitySchemaRepository.Instance.FindRegisteredSchema(typeof(T), version);
                var compatibleReader = new CompatibleReader<T>(compatibilitySchema, this);

                resolvedReaders.Add(key, compatibleReader);
                resolvedReader = compatibleReader;
            }

            return (CompatibleReader<T>)resolvedReader;
        }
    }
}
