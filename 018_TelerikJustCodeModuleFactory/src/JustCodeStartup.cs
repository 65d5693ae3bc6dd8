/*
 * Starts the extension inside the IDE from the services and settings the host passes in
 * IdeServices. Start fills the shared configuration, reads the module catalog from the engine's
 * factory and takes one of two paths: when disabled, it only creates the parts the disabled filter
 * lets through; otherwise it builds the settings service and the engine, exports the host's
 * services into a new container, starts the application and creates the parts flagged for
 * initialization. OnSolutionOpened adds the solution-only parts to the same aggregate catalog and
 * initializes them, and Stop tears down the application and the container. Engine being non-null
 * is what marks a started, enabled extension.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Linq;
using System.Threading;
using Telerik.JustCode.Application.Services;
using Telerik.JustCode.Common;
using Telerik.JustCode.Common.Roslyn.UIActions;
using Telerik.JustCode.CommonLanguageModel.Abstraction;
using Telerik.JustCode.CommonLanguageModel.Core;
using Telerik.JustCode.CommonLanguageModel.Engine;
using Telerik.JustCode.Services;
using Telerik.JustCode.Settings;
using Telerik.JustCode.UserInterface;

namespace Telerik.JustCode.ModuleFactory
{
    /// <summary>What the IDE hands the extension's start: its services, folders and version.</summary>
    public class IdeServices
    {
        public IEditorService EditorService { get; set; }

        public ISelectionContextService SelectionContextService { get; set; }

        public ICommandService CommandService { get; set; }

        public IApplicationService ApplicationService { get; set; }

        public IVsFormatterOptionsHelper FormatterOptionsHelper { get; set; }

        public IUserInterfaceHost UserInterfaceHost { get; set; }

        /// <summary>The IDE's own composition container.</summary>
        public IVisualStudioCompontentsService VisualStudioComponents { get; set; }

        public IPreviewFileHelper PreviewFileHelper { get; set; }

        /// <summary>The IDE's compiler-platform workspace of the open solution; none: the engine's own.</summary>
        public Microsoft.CodeAnalysis.Workspace RoslynWorkspace { get; set; }

        public string HomeDirectory { get; set; }

        /// <summary>
        /// Also the base of the metadata cache path, which gets "Metadata" appended in Start.
        /// </summary>
        public string MefCacheDirectory { get; set; }

        /// <summary>
        /// Turned into the VisualStudioVersion that JCEnvironment holds for the rest of the
        /// extension.
        /// </summary>
        public int VisualStudioMajorVersion { get; set; }

        /// <summary>
        /// False makes Start create only the disabled-filter parts, with no engine and no settings
        /// service.
        /// </summary>
        public bool IsEnabled { get; set; }

        public IEnumerable<object> Services
        {
            // Host services that were not given are dropped; the workspace, folders and flags are
            // not part of this list.
            get { return new object[] { this.EditorService, this.SelectionContextService, this.CommandService, this.ApplicationService, this.FormatterOptionsHelper, this.UserInterfaceHost, this.VisualStudioComponents, this.PreviewFileHelper }.Where(s => s != null); }
        }
    }

    /// <summary>
    /// The extension's start: builds the engine and the settings, composes the extension's parts
    /// for the running IDE version and starts the application; later composes the parts that wait
    /// for an open solution, and stops it all.
    /// </summary>
    public class JustCodeStartup
    {
        /// <summary>
        /// The name the engine is created under in Start.
        /// </summary>
        public const string EngineName = "JustCode";

        /// <summary>
        /// The aggregate the container reads; OnSolutionOpened adds the solution parts to it.
        /// </summary>
        private AggregateCatalog catalog;
        /// <summary>
        /// The unfiltered module catalog, kept so that each filter can be applied to it separately.
        /// </summary>
        private ComposablePartCatalog modulesCatalog;

        /// <summary>
        /// Null when the extension started disabled or after Stop; OnSolutionOpened then does
        /// nothing.
        /// </summary>
        public IToolEngine Engine { get; private set; }

        /// <summary>
        /// Stays null when the host starts with IsEnabled false.
        /// </summary>
        public SettingsService SettingsService { get; private set; }

        public CompositionContainer Container { get; private set; }

        public bool IsSolutionOpen { get; private set; }

        public void Start(IdeServices host)
        {
            // These statics and the UI thread helper are set before any factory or engine call
            // below.
            JustCodeConfig.JustCodeHomeDirectory = host.HomeDirectory;
            JustCodeConfig.JustCodeMefCacheDirectory = host.MefCacheDirectory;
            JustCodeConfig.ExtensionsFolderName = "Extensions";
            JCEnvironment.VisualStudioVersion = new VisualStudioVersion(host.VisualStudioMajorVersion);
            // Captures the calling thread's synchronization context, which is null if that thread
            // has none.
            UIThreadHelper.Initialize(SynchronizationContext.Current);

            // The factory must be a JustCodeEngineModuleFactory, or the cast throws.
            var factory = (JustCodeEngineModuleFactory)InProcessEngineServicesFactory.Instance.ModuleFactory;
            this.modulesCatalog = factory.GetModulesCatalog();
            if (!host.IsEnabled)
            {
                this.catalog = new AggregateCatalog(Filter(this.modulesCatalog, FilteredCatalog.JustCodeDisabledFilter));
                this.Container = new CompositionContainer(this.catalog);
                // The aggregate holds only the catalog passed to it, so First() is the filtered
                // one; every part in it is created.
                CreateParts(this.Container, this.catalog.Catalogs.First(), p => true);
                return;
            }

            this.SettingsService = new SettingsService();
            // The settings service is configured before the engine is created, since CreateEngine
            // receives it.
            factory.ConfigureSettingsService(this.SettingsService);
            factory.SetMetadataCachePath(System.IO.Path.Combine(host.MefCacheDirectory, "Metadata"));
            CLMEngine.HostWorkspace = host.RoslynWorkspace;
            this.Engine = InProcessEngineServicesFactory.Instance.CreateEngine(EngineName, this.SettingsService);
            Model model = this.Engine.Engine.Model;

            // Solution-only parts are filtered out here and added later by OnSolutionOpened.
            this.catalog = new AggregateCatalog(Filter(this.modulesCatalog, FilteredCatalog.AllExceptSolutionOpenFilter));
            this.Container = new CompositionContainer(this.catalog);
            // AddExport skips null services, so a missing host service gives no export at all
            // rather than a null one.
            var batch = new CompositionBatch();
            AddExport(batch, host.EditorService);
            AddExport(batch, host.SelectionContextService);
            AddExport(batch, host.CommandService);
            AddExport(batch, host.ApplicationService);
            // The application service is also exported under this second contract.
            AddExport<IApplicationObjectProvider>(batch, host.ApplicationService);
            AddExport(batch, host.FormatterOptionsHelper);
            AddExport(batch, host.UserInterfaceHost);
            AddExport(batch, host.VisualStudioComponents);
            AddExport(batch, host.PreviewFileHelper);
            // The `as` cast gives null when the engine does not implement IEngine, and that export
            // is then skipped.
            AddExport(batch, this.Engine as Telerik.JustCode.Engine.IEngine);
            AddExport<Telerik.JustCode.Engine.IEngineServicesFactory>(batch, InProcessEngineServicesFactory.Instance);
            AddExport<ISettingsService>(batch, this.SettingsService);
            AddExport(batch, model);
            AddExport(batch, model.RoslynService);
            // The batch is composed before any part is created, so parts that import these
            // services can be satisfied.
            this.Container.Compose(batch);

            // The application's service container gets the host's non-null services plus the
            // settings service.
            var services = new List<object>(host.Services) { this.SettingsService };
            JustCodeApplication.Instance.Start(new JustCodeServiceContainer(services, this.Container));

            // The engine's modules are composed now, then the parts made at initialization.
            this.Engine.Engine.Modules.ToList();
            // Only parts whose creation-time metadata has the initialization flag are created now.
            CreateParts(this.Container, this.catalog.Catalogs.First(), p => HasCreationTime(p, (int)JustCodeCreationTime.OnInitialization));
        }

        /// <summary>Adds the parts that wait for an open solution to the running extension.</summary>
        public void OnSolutionOpened()
        {
            // A second call, a disabled start, or a call after Stop returns without doing
            // anything.
            if (this.Engine == null || this.IsSolutionOpen)
            {
                return;
            }

            this.IsSolutionOpen = true;
            var solutionParts = Filter(this.modulesCatalog, FilteredCatalog.SolutionOpenFilter);
            // Adding to the same aggregate lets the container resolve the new parts and lets
            // existing parts import them.
            this.catalog.Catalogs.Add(solutionParts);
            var created = CreateParts(this.Container, solutionParts, p => true);
            foreach (var module in created.OfType<IUIModule>())
            {
                module.Initialize();
            }

            // UI modules were initialized in the loop above, so an object that is both is not
            // initialized twice.
            foreach (var action in created.OfType<IUIActionService>().Where(a => !(a is IUIModule)))
            {
                action.Initialize();
            }
        }

        public void Stop()
        {
            if (JustCodeApplication.Instance.IsApplicationStarted)
            {
                JustCodeApplication.Instance.Stop();
            }

            if (this.Container != null)
            {
                this.Container.Dispose();
                this.Container = null;
            }

            this.Engine = null;
            // The catalog and settings service are not reset; a later Start builds new ones.
            this.IsSolutionOpen = false;
        }

        private static ComposablePartCatalog Filter(ComposablePartCatalog parts, Func<ComposablePartDefinition, bool> filter)
        {
            // The given filter is applied first, and its result is then wrapped in the
            // version-filtering catalog.
            return new VisualStudioVersionFilteringCatalog(new FilteredCatalog(parts, filter));
        }

        private static void AddExport<T>(CompositionBatch batch, T value)
        {
            if (value != null)
            {
                // The contract comes from T, so passing an explicit T picks the contract the value
                // is exported under.
                batch.AddExportedValue(value);
            }
        }

        private static bool HasCreationTime(ComposablePartDefinition part, int flag)
        {
            object value;
            // A part with no creation-time metadata, or metadata that is not an int, counts as not
            // flagged.
            return part.Metadata.TryGetValue(JustCodeCreationTimeMetadata.JustCodeCreationMetadataName, out value) && value is int && FilteredCatalog.HasFlag((int)value, flag);
        }

        /// <summary>Makes the exports of the chosen parts; a part that fails is logged and left out.</summary>
        private static List<object> CreateParts(CompositionContainer container, ComposablePartCatalog parts, Func<ComposablePartDefinition, bool> choose)
        {
            var created = new List<object>();
            foreach (var export in parts.Parts.Where(choose).SelectMany(p => p.ExportDefinitions))
            {
                try
                {
                    // The import matches each export with this contract name and type; an export
                    // without type-identity metadata throws here and is logged below.
                    var import = new ContractBasedImportDefinition(export.ContractName, (string)export.Metadata[CompositionConstants.ExportTypeIdentityMetadataName], null, ImportCardinality.ZeroOrMore, false, false, CreationPolicy.Any);
                    // The values of every matching export in the container are taken, not only
                    // this part's, and a value already in the list is not added again; for example
                    // an object exporting two contracts appears once.
                    created.AddRange(container.GetExports(import).Select(e => e.Value).Where(v => !created.Contains(v)));
                }
                catch (Exception exception)
                {
                    // One failing export is logged and the loop goes on with the next one.
                    Logger.LogException(exception, "Part not created: " + export.ContractName);
                }
            }

            // The distinct created values, in creation order.
            return created;
        }
    }
}
