using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.IO;
using System.Linq;
using System.Reflection;
using Telerik.JustCode.Common;

namespace Telerik.JustCode.ModuleFactory.CompositionCache
{
    /// <summary>
    /// The parts of the given assemblies. The catalog of each assembly is kept for the life of the
    /// process, keyed by its file and the file's last write time, so a later catalog over the same
    /// unchanged assembly reads no types again.
    /// </summary>
    public class CachingAssemblyAggregateCatalog : AggregateCatalog
    {
        private static readonly ConcurrentDictionary<string, ComposablePartCatalog> Cache = new ConcurrentDictionary<string, ComposablePartCatalog>(StringComparer.OrdinalIgnoreCase);

        public CachingAssemblyAggregateCatalog(string cacheDirectory, Assembly assembly)
            : this(cacheDirectory, new[] { assembly })
        {
        }

        public CachingAssemblyAggregateCatalog(string cacheDirectory, IEnumerable<Assembly> assemblies)
        {
            EnsureCacheDirectory(cacheDirectory);
            foreach (var assembly in assemblies.Distinct())
            {
                var catalog = GetAssemblyCatalog(assembly.Location, () => assembly);
                if (catalog != null)
                {
                    this.Catalogs.Add(catalog);
                }
            }
        }

        internal static void EnsureCacheDirectory(string cacheDirectory)
        {
            if (!string.IsNullOrEmpty(cacheDirectory) && !Directory.Exists(cacheDirectory))
            {
                Directory.CreateDirectory(cacheDirectory);
            }
        }

        /// <summary>
        /// The cached catalog of the assembly at the path, made when the file is new or changed;
        /// null when its types cannot be loaded (logged once).
        /// </summary>
        internal static ComposablePartCatalog GetAssemblyCatalog(string path, Func<Assembly> load)
        {
            string key = string.IsNullOrEmpty(path) ? null : Path.GetFullPath(path) + "|" + File.GetLastWriteTimeUtc(path).Ticks;
            ComposablePartCatalog catalog;
            if (key != null && Cache.TryGetValue(key, out catalog))
            {
                return catalog;
            }

            try
            {
                var assemblyCatalog = new AssemblyCatalog(load());

                // The parts are read here, so an assembly whose types fail to load is skipped now.
                assemblyCatalog.Parts.ToList();
                catalog = assemblyCatalog;
            }
            catch (Exception exception)
            {
                var loadException = exception as ReflectionTypeLoadException;
                Logger.LogSilently(loadException != null && loadException.LoaderExceptions.Length > 0 ? loadException.LoaderExceptions[0] : exception, "Skipped the parts of " + path);
                catalog = null;
            }

            return key == null ? catalog : Cache.GetOrAdd(key, catalog);
        }
    }
}
