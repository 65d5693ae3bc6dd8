/*
 * Builds the engine's MEF catalog from fixed prerequisite assemblies, the home or extensions
 * folder and any extension paths. It caches that catalog in a static field and composes containers
 * from it, both to collect engine modules and to register settings types and default value
 * providers with the settings service. SetExtensionModules must run before the first CreateModules
 * or ConfigureSettingsService call, since the catalog is built once and then reused by every
 * instance. The factory also creates the fixed set of file languages and the language support and
 * configuration objects built on them. Alongside it are a metadata reader, a Roslyn-based C#
 * preview formatter, and two catalogs that wrap another catalog, filter its parts by integer flag
 * metadata and forward its change events.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Formatting;
using Telerik.JustCode.CodeStyleSettings.CSharp;
using Telerik.JustCode.CodeStyleSettings.General;
using Telerik.JustCode.CodeStyleSettings.Roslyn;
using Telerik.JustCode.CommonLanguageModel;
using Telerik.JustCode.CommonLanguageModel.Abstraction;
using Telerik.JustCode.CommonLanguageModel.Core;
using Telerik.JustCode.CommonLanguageModel.Data;
using Telerik.JustCode.CommonLanguageModel.Engine;
using Telerik.JustCode.CommonLanguageModel.ProjectContexts;
using Telerik.JustCode.CommonSettings;
using Telerik.JustCode.CodeTemplates.Options;
using Telerik.JustCode.Common;
using Telerik.JustCode.Engine;
using Telerik.JustCode.LanguageFrontend.Ashx;
using Telerik.JustCode.LanguageFrontend.Asp;
using Telerik.JustCode.LanguageFrontend.Css;
using Telerik.JustCode.LanguageFrontend.Dotnet;
using Telerik.JustCode.LanguageFrontend.Dotnet.Pereader;
using Telerik.JustCode.LanguageFrontend.Dtd;
using Telerik.JustCode.LanguageFrontend.Html;
using Telerik.JustCode.LanguageFrontend.JavaScript;
using Telerik.JustCode.LanguageFrontend.Less;
using Telerik.JustCode.LanguageFrontend.Razor;
using Telerik.JustCode.LanguageFrontend.Resx;
using Telerik.JustCode.LanguageFrontend.Roslyn;
using Telerik.JustCode.LanguageFrontend.Roslyn.CSharp;
using Telerik.JustCode.LanguageFrontend.Roslyn.VisualBasic;
using Telerik.JustCode.LanguageFrontend.WebConfig;
using Telerik.JustCode.LanguageFrontend.Xml;
using Telerik.JustCode.ModuleFactory.CompositionCache;
using Telerik.JustCode.Services;
using Telerik.JustCode.Settings;

namespace Telerik.JustCode.ModuleFactory
{
    class JustCodeEngineModuleFactory : IEngineModuleFactory
    {
        /// <summary>
        /// Shared by all instances and built lazily on first use by Compose or
        /// ConfigureSettingsService. Once set it is never rebuilt, so an extension list set later
        /// has no effect on it.
        /// </summary>
        private static ComposablePartCatalog dirCatalog;
        /// <summary>
        /// Paths of extra assemblies or folders to add to the catalog. The list may be null, and
        /// null or empty entries are skipped.
        /// </summary>
        private List<string> extensionModules;

        public void SetExtensionModules(List<string> extensionModules)
        {
            this.extensionModules = extensionModules;
        }

        /// <summary>
        /// Collects every exported IEngineModule plus the modules of every exported
        /// IEngineModuleCollection from a fresh container. Direct exports come first in the
        /// returned list, then collection contents, and each registered type is logged.
        /// </summary>
        public List<IEngineModule> CreateModules(Model model, CLMEngine engine)
        {
            List<IEngineModule> modules = new List<IEngineModule>();
            // The container is disposed when the block ends, after the modules have been gathered
            // into the list.
            using (CompositionContainer container = this.Compose(model, engine))
            {
                try
                {
                    modules.AddRange(container.GetExportedValues<IEngineModule>());
                    foreach (IEngineModuleCollection moduleCollection in container.GetExportedValues<IEngineModuleCollection>())
                    {
                        modules.AddRange(moduleCollection.Modules);
                    }
                }
                catch (ReflectionTypeLoadException exception)
                {
                    // A type load failure in a catalog assembly is logged once per loader
                    // exception, as type name and message, before it is thrown again.
                    foreach (Exception loaderException in exception.LoaderExceptions)
                    {
                        Logger.LogMessage(loaderException.GetType().ToString() + " : " + loaderException.Message);
                    }
                    throw exception;
                }

                // Verbose log of each registered module's full type name, in list order.
                foreach (IEngineModule module in modules)
                {
                    Logger.LogVerbose("JustCodeEngineModuleFactory", "CreateModules", "Registered module: " + module.GetType().FullName);
                }
            }

            return modules;
        }

        /// <summary>
        /// No project context factories are produced; callers get an empty sequence.
        /// </summary>
        public IEnumerable<IProjectContextFactory> CreateProjectContextFactories(Model model)
        {
            return Enumerable.Empty<IProjectContextFactory>();
        }

        /// <summary>
        /// Creates a new array of fourteen file language instances on each call, each bound to the
        /// given model. The model may be null, as CreateLanguageSupportService passes.
        /// </summary>
        public IFileLanguage[] CreateFileLanguages(Model model)
        {
            return new IFileLanguage[] 
            {
                new RoslynCSharpFileLanguage(model),
                new RoslynVisualBasicFileLanguage(model),
                new JavaScriptFileLanguage(model),
                new HtmlFileLanguage(model),
                new CssFileLanguage(model),
                new LessFileLanguage(model),
                new RazorFileLanguage(model),
                new AspFileLanguage(model),
                new AshxFileLanguage(model),
                new WebConfigFileLanguage(model),
                new XmlFileLanguage(model), 
                new DtdFileLanguage(model),
                new MetadataFileLanguage(model), 
                new ResxFileLanguage(model), 
            };
        }

        public IEngineLanguageSupport CreateLanguageSupportService()
        {
            // Passes a null model, so these languages are built without one; each call makes new
            // instances.
            return new CLMEngineLanguageSupport(CreateFileLanguages(null));
        }

        /// <summary>
        /// Layers catalogs: the prerequisite assemblies at the base, then one directory catalog,
        /// then one catalog per existing extension file or folder. Each layer wraps the previous
        /// result in a new AggregateCatalog with itself listed first.
        /// </summary>
        internal ComposablePartCatalog GetModulesCatalog()
        {
            // Assemblies located through one type each. They form the base catalog and, when there
            // is no extensions folder, give the code bases passed to the home directory catalog.
            List<Assembly> enginePrerequisiteAssemblies = new List<Assembly>
            {
                typeof(CodeStyleOptionKey).Assembly,
                typeof(QuickFixesSettings).Assembly,
                typeof(AnalysisSettings).Assembly,
                typeof(ApplicationState).Assembly,
                typeof(TemplateSettings).Assembly ,
                typeof(Model).Assembly,
                typeof(RoslynCSharpFileLanguage).Assembly,
                typeof(RoslynVisualBasicFileLanguage).Assembly,
                typeof(JustCodeRoslynWorkspace).Assembly,
                typeof(CLMEngine).Assembly,
            };

            // Both caching catalog kinds use the same MEF cache directory.
            ComposablePartCatalog moduleCatalog = new CachingAssemblyAggregateCatalog(JustCodeConfig.JustCodeMefCacheDirectory, enginePrerequisiteAssemblies);

            string extensionsFolder = Path.Combine(JustCodeConfig.JustCodeHomeDirectory, JustCodeConfig.ExtensionsFolderName);
            // With an extensions folder present, only that folder is scanned; otherwise the home
            // directory itself is scanned.
            if (Directory.Exists(extensionsFolder))
            {
                moduleCatalog = new AggregateCatalog(new CachingDirectoryCatalog(JustCodeConfig.JustCodeMefCacheDirectory, extensionsFolder), moduleCatalog);
            }
            else
            {
                // CodeBase strings of the prerequisite assemblies, compared ignoring case, are
                // handed to the home directory catalog together with the path.
                var moduleAssemblies = new HashSet<string>(enginePrerequisiteAssemblies.Select(x => x.CodeBase), StringComparer.OrdinalIgnoreCase);
                moduleCatalog = new AggregateCatalog(new CachingDirectoryCatalog(JustCodeConfig.JustCodeMefCacheDirectory, JustCodeConfig.JustCodeHomeDirectory, moduleAssemblies), moduleCatalog);
            }

            if (this.extensionModules != null)
            {
                // Each entry is tried on its own, so one that fails to load is logged silently and
                // the loop goes on with the next. A path that is neither an existing file nor an
                // existing folder is ignored.
                foreach (string extension in this.extensionModules.Where(x => !string.IsNullOrEmpty(x)))
                {
                    try
                    {
                        // Check if the extension is a file or a folder
                        if (File.Exists(extension))
                        {
                            // A file entry is loaded as an assembly and goes through the caching
                            // catalog; a folder entry uses a plain DirectoryCatalog with no cache.
                            Assembly extensionAssembly = Assembly.LoadFrom(extension);
                            moduleCatalog = new AggregateCatalog(
                            new CachingAssemblyAggregateCatalog(JustCodeConfig.JustCodeMefCacheDirectory, extensionAssembly), moduleCatalog);
                        }
                        else if (Directory.Exists(extension))
                        {
                            moduleCatalog = new AggregateCatalog(
                            new DirectoryCatalog(extension), moduleCatalog);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogSilently(ex);
                    }
                }
            }

            return moduleCatalog;
        }

        /// <summary>
        /// Builds the configuration strategy on a new language support service.
        /// </summary>
        public IEngineConfigurationStrategy CreateEngineConfigurationStrategy()
        {
            return new DotnetEngineConfigurationStrategy(CreateLanguageSupportService());
        }

        /// <summary>
        /// Forwards the path to the converter's static setting, so it affects every user of that
        /// converter.
        /// </summary>
        public void SetMetadataCachePath(string cachePath)
        {
            MetadataToCSConverter.SetCachePath(cachePath);
        }

        /// <summary>
        /// Returns a new container over the shared catalog, which the caller must dispose. A given
        /// model is added to a batch as a Model export and has its imports satisfied, and the
        /// engine's imports are always satisfied. The batch is composed last, after both
        /// SatisfyImportsOnce calls.
        /// </summary>
        private CompositionContainer Compose(Model model, CLMEngine engine)
        {
            // Lazy first build of the shared catalog; ConfigureSettingsService repeats the same
            // check.
            if (dirCatalog == null)
            {
                dirCatalog = GetModulesCatalog();
            }

            var container = new CompositionContainer(dirCatalog);

            CompositionBatch compositionBatch = new CompositionBatch();

            if (model != null)
            {
                AttributedModelServices.AddExportedValue<Model>(compositionBatch, model);

                AttributedModelServices.SatisfyImportsOnce(container, model);
            }

            AttributedModelServices.SatisfyImportsOnce(container, engine);
            container.Compose(compositionBatch);

            return container;
        }

        /// <summary>
        /// Reads four kinds of settings objects from a temporary container and registers their
        /// types with the settings service in a fixed order: solution shared, user, solution user,
        /// project. Objects marked IDynamicDefaultValueSetting among the first two kinds also get
        /// default value providers wired to their marked fields.
        /// </summary>
        public void ConfigureSettingsService(ISettingsService settingsService)
        {
            if (dirCatalog == null)
            {
                dirCatalog = GetModulesCatalog();
            }

            try
            {
                // Assert there is only one value provider for a given settings value type.
                using (CompositionContainer container = new CompositionContainer(dirCatalog))
                {
                    // Language support is exported into this container first, so parts that import
                    // IEngineLanguageSupport can be created when exports are read below.
                    AttributedModelServices.ComposeExportedValue<IEngineLanguageSupport>(container, CreateLanguageSupportService());

                    // Maps each target type to one provider. When two providers share a type, the
                    // first one enumerated wins and each later one is only logged.
                    Dictionary<Type, IDefaultValueProvider> providers = new Dictionary<Type, IDefaultValueProvider>();
                    foreach (IDefaultValueProvider defaultValueProvider in container.GetExportedValues<IDefaultValueProvider>())
                    {
                        if (!providers.ContainsKey(defaultValueProvider.TargetType))
                        {
                            // Cache the provider for future access by type.
                            providers.Add(defaultValueProvider.TargetType, defaultValueProvider);
                        }
                        else
                        {
                            // There are two or more default value providers for the same type.
                            Logger.LogSilently("There are two or more default value providers for the same type");
                        }
                    }

                    ISharedSettingObject[] sharedSettings = container.GetExportedValues<ISharedSettingObject>().ToArray<ISharedSettingObject>();
                    List<Type> sharedSettingsTypes = new List<Type>();
                    // Every shared setting type is registered. Dynamic ones also get their
                    // providers registered before their type is added.
                    foreach (ISharedSettingObject sharedSettingObject in sharedSettings)
                    {
                        if (!(sharedSettingObject is IDynamicDefaultValueSetting))
                        {
                            sharedSettingsTypes.Add(sharedSettingObject.GetType());
                        }
                        else
                        {
                            RegisterProviders(settingsService, sharedSettingObject, providers);
                            sharedSettingsTypes.Add(sharedSettingObject.GetType());
                        }
                    }

                    settingsService.RegisterSolutionSharedSettingObjectTypes(sharedSettingsTypes);

                    // Same handling as the shared settings, with the list sized to the object
                    // count.
                    IUserSettingsObject[] settingsObjects = container.GetExportedValues<IUserSettingsObject>().ToArray<IUserSettingsObject>();
                    List<Type> userSettingsTypes = new List<Type>(settingsObjects.Length);
                    foreach (IUserSettingsObject settingsObject in settingsObjects)
                    {
                        if (!(settingsObject is IDynamicDefaultValueSetting))
                        {
                            userSettingsTypes.Add(settingsObject.GetType());
                        }
                        else
                        {
                            RegisterProviders(settingsService, settingsObject, providers);
                            userSettingsTypes.Add(settingsObject.GetType());
                        }
                    }

                    settingsService.RegisterUserSettingObjectTypes(userSettingsTypes);

                    // Solution user and project settings get no dynamic default handling; only
                    // their types are collected.
                    ISolutionUserSettingsObject[] solutionUserSettingsObjects = container.GetExportedValues<ISolutionUserSettingsObject>().ToArray<ISolutionUserSettingsObject>();
                    List<Type> solutionUserSettingsTypes = new List<Type>();
                    foreach (ISolutionUserSettingsObject solutionUserSettingsObject in solutionUserSettingsObjects)
                    {
                        solutionUserSettingsTypes.Add(solutionUserSettingsObject.GetType());
                    }

                    settingsService.RegisterSolutionUserSettingObjectTypes(solutionUserSettingsTypes);

                    IProjectSettingsObject[] projectSettingsObjects = container.GetExportedValues<IProjectSettingsObject>().ToArray<IProjectSettingsObject>();
                    List<Type> projectSettingsTypes = new List<Type>();
                    foreach (IProjectSettingsObject projectSettingsObject in projectSettingsObjects)
                    {
                        projectSettingsTypes.Add(projectSettingsObject.GetType());
                    }

                    settingsService.RegisterProjectSettingObjectTypes(projectSettingsTypes);
                }
            }
            catch (CompositionException)
            {
                // On a composition failure the full names of all assemblies loaded in the app
                // domain are logged. The original exception is then rethrown with its stack
                // intact.
                Logger.LogSilently("Composition failure - loaded assemblies:");
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Logger.LogSilently(assembly.FullName);
                }

                throw;
            }
        }

        /// <summary>
        /// Registers a provider for each public field of the settings object's type that carries
        /// DymanicDefaultValueAttribute, looked up by the field's type. Every such field's type
        /// must have an entry in the dictionary, or the indexer throws KeyNotFoundException.
        /// Example: a marked field of type int needs a provider whose TargetType is int.
        /// </summary>
        private static void RegisterProviders(ISettingsService settingsService, IUserSettingsObject settingsObject, Dictionary<Type, IDefaultValueProvider> defaultValueProviders)
        {
            // Find the dynamic ones and inject the value provider
            Type settingsType = settingsObject.GetType();
            IEnumerable<FieldInfo> dynamicSettings = settingsType.GetFields()
                .Where(f => f.GetCustomAttributes(typeof(DymanicDefaultValueAttribute), false).Length > 0);
            foreach (FieldInfo setting in dynamicSettings)
            {
                settingsService.RegisterDefaultValueProvider(setting, defaultValueProviders[setting.FieldType]);
            }
        }
    }

    /// <summary>
    /// Returns the signature file text that the shared converter instance produces for an entry in
    /// the given assembly path.
    /// </summary>
    public class EngineMetadataReader : IMetadataReader
    {
        public string GetMetadataSignatureFileContent(string dllpath, string entrypath)
        {
            return MetadataToCSConverter.GetInstance().GetSignatureFileContent(dllpath, entrypath);
        }
    }

    /// <summary>
    /// Formats an options preview as the C# formatter formats a file: with the extension's C# code
    /// style settings, then the given tab and indent data. Other languages keep their text.
    /// </summary>
    [Export(typeof(IFormattingService))]
    public class EngineFormattingService : IFormattingService
    {
        public string PreviewFormat(string text, string languageName, FormatterSettingsData settings)
        {
            // Exact comparison with Roslyn's C# language name; any other name, including null,
            // returns the text unchanged.
            if (languageName != LanguageNames.CSharp)
            {
                return text;
            }

            var workspace = new AdhocWorkspace();
            // The later WithChangedOption calls override whatever the stored code style settings
            // gave for tabs and indentation. The passed data therefore always wins for those three
            // options.
            var options = workspace.Options.WithJustCodeSettings<CSharpCodeStyleSettings>(JustCodeApplication.Instance.ServiceContainer.SettingsService)
                .WithChangedOption(FormattingOptions.UseTabs, LanguageNames.CSharp, settings.UseTabs)
                .WithChangedOption(FormattingOptions.TabSize, LanguageNames.CSharp, settings.TabSize)
                .WithChangedOption(FormattingOptions.IndentationSize, LanguageNames.CSharp, settings.IndentSize);
            // The text is parsed with default parse options and formatted standalone; ToFullString
            // keeps comments and other trivia in the result.
            return Formatter.Format(CSharpSyntaxTree.ParseText(text).GetRoot(), workspace, options).ToFullString();
        }
    }

    /// <summary>
    /// Wraps a catalog and exposes only the parts the filter accepts. Change events are forwarded
    /// to the inner catalog when it supports them and dropped otherwise.
    /// </summary>
    public class FilteredCatalog : ComposablePartCatalog, System.ComponentModel.Composition.Hosting.INotifyComposablePartCatalogChanged
    {
        readonly System.ComponentModel.Composition.Hosting.INotifyComposablePartCatalogChanged innerNotifyChange;

        public FilteredCatalog(ComposablePartCatalog inner, Func<ComposablePartDefinition, bool> filter)
        {
            innerNotifyChange = inner as System.ComponentModel.Composition.Hosting.INotifyComposablePartCatalogChanged;

            // Where is deferred, so the filter runs each time Parts is enumerated and sees the
            // inner catalog's current parts.
            partsQuery = inner.Parts.Where(p => filter(p));
        }

        /// <summary>
        /// Accepts parts whose creation time metadata is present, not null and has the Late flag
        /// set, and rejects all others. AllExceptSolutionOpenFilter returns the exact opposite for
        /// every part, so the two filters split any part set into two disjoint halves.
        /// </summary>
        public static bool SolutionOpenFilter(ComposablePartDefinition partDefinition)
        {
            if (partDefinition.Metadata.ContainsKey("JustCodeCreationTimeMetadata"))
            {
                object flagMetadata = partDefinition.Metadata["JustCodeCreationTimeMetadata"];
                if (flagMetadata != null)
                {
                    // The metadata value must be a boxed int; any other type makes the cast throw
                    // InvalidCastException.
                    int creationTimeFlags = (int)flagMetadata;
                    return HasFlag(creationTimeFlags, JustCodeCreationTimeMetadata.Late);
                }
            }

            return false;
        }

        public static bool AllExceptSolutionOpenFilter(ComposablePartDefinition partDefinition)
        {
            if (partDefinition.Metadata.ContainsKey("JustCodeCreationTimeMetadata"))
            {
                object flagMetadata = partDefinition.Metadata["JustCodeCreationTimeMetadata"];
                if (flagMetadata != null)
                {
                    int creationTimeFlags = (int)flagMetadata;
                    return !(HasFlag(creationTimeFlags, JustCodeCreationTimeMetadata.Late));
                }
            }

            return true;
        }

        /// <summary>
        /// Accepts parts whose creation time flags have bit value 4 set; missing or null metadata
        /// rejects the part.
        /// </summary>
        public static bool JustCodeDisabledFilter(ComposablePartDefinition partDefinition)
        {
            if (partDefinition.Metadata.ContainsKey("JustCodeCreationTimeMetadata"))
            {
                object flagMetadata = partDefinition.Metadata["JustCodeCreationTimeMetadata"];
                if (flagMetadata != null)
                {
                    int creationTimeFlags = (int)flagMetadata;
                    return HasFlag(creationTimeFlags, 4);
                }
            }

            return false;
        }

        /// <summary>
        /// True only when every bit of flag is set in item. For example, item 5 with flag 4 gives 4
        /// == 4, true, while item 3 gives 0, false. A flag of 0 always matches.
        /// </summary>
        public static bool HasFlag(int item, int flag)
        {
            return (item & flag) == flag;
        }

        public override IQueryable<ComposablePartDefinition> Parts
        {
            get { return this.partsQuery; }
        }

        private readonly IQueryable<ComposablePartDefinition> partsQuery;

        /// <summary>
        /// When the inner catalog has no change notification, subscribing does nothing and no
        /// events will ever arrive.
        /// </summary>
        public event EventHandler<System.ComponentModel.Composition.Hosting.ComposablePartCatalogChangeEventArgs> Changed
        {
            add { if (innerNotifyChange != null) innerNotifyChange.Changed += value; }
            remove { if (innerNotifyChange != null) innerNotifyChange.Changed -= value; }
        }

        public event EventHandler<System.ComponentModel.Composition.Hosting.ComposablePartCatalogChangeEventArgs> Changing
        {
            add { if (innerNotifyChange != null) innerNotifyChange.Changing += value; }
            remove { if (innerNotifyChange != null) innerNotifyChange.Changing -= value; }
        }
    }

    /// <summary>
    /// Keeps parts whose target version metadata includes the current host's version bit; parts
    /// without that metadata are always kept.
    /// </summary>
    public class VisualStudioVersionFilteringCatalog : ComposablePartCatalog, INotifyComposablePartCatalogChanged
    {
        readonly INotifyComposablePartCatalogChanged innerNotifyChange;

        public VisualStudioVersionFilteringCatalog(ComposablePartCatalog inner)
        {
            innerNotifyChange = inner as INotifyComposablePartCatalogChanged;

            // The version is read once at construction and captured by the query, so the filter
            // uses that value for the catalog's lifetime.
            int version = GetVersion();
            partsQuery = inner.Parts.Where(part => FilterByVersion(part, version));
        }

        /// <summary>
        /// Maps host major versions 10, 11, 12 and 14 to the single bits 1, 2, 4 and 8. Any other
        /// major version, such as 13 or 15, throws, so the catalog cannot be constructed there.
        /// </summary>
        private int GetVersion()
        {
            if (JCEnvironment.VisualStudioVersion.MajorVersion == 10)
            {
                return 1;
            }

            if (JCEnvironment.VisualStudioVersion.MajorVersion == 11)
            {
                return 2;
            }

            if (JCEnvironment.VisualStudioVersion.MajorVersion == 12)
            {
                return 4;
            }

            if (JCEnvironment.VisualStudioVersion.MajorVersion == 14)
            {
                return 8;
            }

            throw new InvalidOperationException("Visual Studio Version not found");
        }

        /// <summary>
        /// Uses the same presence and null checks as FilteredCatalog's filters; the value must be a
        /// boxed int.
        /// </summary>
        private bool FilterByVersion(ComposablePartDefinition partDefinition, int version)
        {
            if (partDefinition.Metadata.ContainsKey("VisualStudioTargetVersion"))
            {
                object flagMetadata = partDefinition.Metadata["VisualStudioTargetVersion"];
                if (flagMetadata != null)
                {
                    int target = (int)flagMetadata;
                    return IsSupportedVersion(target, version);
                }
            }

            return true;
        }

        /// <summary>
        /// Example: supported 6 (bits 2 and 4) with version 4 gives 6 &amp; 4 = 4, so the part is
        /// kept, while version 1 gives 0 and it is dropped. Supported 0 drops the part on any host.
        /// </summary>
        private static bool IsSupportedVersion(int supportedVersions, int version)
        {
            return (supportedVersions & version) == version;
        }

        public override IQueryable<ComposablePartDefinition> Parts
        {
            get { return this.partsQuery; }
        }

        private readonly IQueryable<ComposablePartDefinition> partsQuery;

        /// <summary>
        /// Forwarding works as in FilteredCatalog: without a notifying inner catalog, handlers are
        /// ignored.
        /// </summary>
        public event EventHandler<System.ComponentModel.Composition.Hosting.ComposablePartCatalogChangeEventArgs> Changed
        {
            add { if (innerNotifyChange != null) innerNotifyChange.Changed += value; }
            remove { if (innerNotifyChange != null) innerNotifyChange.Changed -= value; }
        }

        public event EventHandler<System.ComponentModel.Composition.Hosting.ComposablePartCatalogChangeEventArgs> Changing
        {
            add { if (innerNotifyChange != null) innerNotifyChange.Changing += value; }
            remove { if (innerNotifyChange != null) innerNotifyChange.Changing -= value; }
        }
    }
}
