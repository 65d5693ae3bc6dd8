using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Reflection;

namespace Telerik.JustCode.ModuleFactory.CompositionCache
{
    /// <summary>
    /// The parts of the assemblies (*.dll) of a folder, except those whose code base is excluded.
    /// Each assembly's catalog is shared with <see cref="CachingAssemblyAggregateCatalog"/>'s cache.
    /// </summary>
    public class CachingDirectoryCatalog : AggregateCatalog
    {
        public CachingDirectoryCatalog(string cacheDirectory, string folder)
            : this(cacheDirectory, folder, null)
        {
        }

        public CachingDirectoryCatalog(string cacheDirectory, string folder, ISet<string> excludedCodeBases)
        {
            CachingAssemblyAggregateCatalog.EnsureCacheDirectory(cacheDirectory);
            foreach (var file in Directory.GetFiles(folder, "*.dll"))
            {
                var path = Path.GetFullPath(file);
                // A code base may be written with or without escapes.
                var codeBase = new Uri(path).AbsoluteUri;
                if (excludedCodeBases != null && (excludedCodeBases.Contains(codeBase) || excludedCodeBases.Contains(Uri.UnescapeDataString(codeBase))))
                {
                    continue;
                }

                var catalog = CachingAssemblyAggregateCatalog.GetAssemblyCatalog(path, () => Assembly.LoadFrom(path));
                if (catalog != null)
                {
                    this.Catalogs.Add(catalog);
                }
            }
        }
    }
}
