// Stand-in for the IDE (Visual Studio): its component-model host, which builds the MEF catalog of
// the component assemblies and keeps a cache of what it built. No package serves it.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Microsoft.VisualStudio.ExtensibilityHosting
{
    public enum VsComponentModelHostBaseIssueType
    {
        Error,
        Warning
    }

    /// <summary>What the catalog provider is built over: the assemblies and the cache folder.</summary>
    public abstract class VsComponentModelHostBase
    {
        public abstract IEnumerable<string> ComponentAssemblies { get; }

        public abstract string CatalogCacheFolder { get; }

        public abstract void ReportIssue(VsComponentModelHostBaseIssueType type, string description, string path);
    }

    /// <summary>
    /// Catalogs over the host's component assemblies. The cache file in the cache folder lists the
    /// assemblies and their write times; the cache is dirty while it differs from the assemblies.
    /// </summary>
    public class VsCatalogProvider
    {
        private const string CacheFileName = "components.cache";
        private readonly VsComponentModelHostBase host;

        public VsCatalogProvider(VsComponentModelHostBase host)
        {
            this.host = host;
        }

        public bool IsCacheDirty
        {
            get
            {
                var cacheFile = Path.Combine(this.host.CatalogCacheFolder, CacheFileName);
                return !File.Exists(cacheFile) || !File.ReadAllLines(cacheFile).SequenceEqual(this.GetCacheLines());
            }
        }

        public bool UpdateCache()
        {
            try
            {
                Directory.CreateDirectory(this.host.CatalogCacheFolder);
                File.WriteAllLines(Path.Combine(this.host.CatalogCacheFolder, CacheFileName), this.GetCacheLines());
                return true;
            }
            catch (IOException exception)
            {
                this.host.ReportIssue(VsComponentModelHostBaseIssueType.Error, exception.Message, this.host.CatalogCacheFolder);
                return false;
            }
        }

        /// <summary>The parts of the component assemblies; one that cannot be loaded is reported and left out.</summary>
        public ComposablePartCatalog GetCatalog(string catalogName)
        {
            var catalog = new AggregateCatalog();
            foreach (var path in this.host.ComponentAssemblies)
            {
                try
                {
                    var assemblyCatalog = new AssemblyCatalog(Assembly.LoadFrom(path));
                    assemblyCatalog.Parts.ToList();
                    catalog.Catalogs.Add(assemblyCatalog);
                }
                catch (Exception exception)
                {
                    this.host.ReportIssue(VsComponentModelHostBaseIssueType.Error, exception.Message, path);
                }
            }

            return catalog;
        }

        private IEnumerable<string> GetCacheLines()
        {
            return this.host.ComponentAssemblies.Select(p => p + "|" + (File.Exists(p) ? File.GetLastWriteTimeUtc(p).Ticks : 0)).ToList();
        }
    }
}
