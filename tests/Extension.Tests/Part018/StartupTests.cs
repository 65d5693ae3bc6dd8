/*
 * Tests starting the extension through the console IDE host: what the composition holds after
 * start, after opening a solution and after a disabled start; the creation-time and IDE-version
 * part filters; duplicate default-value providers; extension folders; console commands; and the
 * caching directory catalog. The probe types below are exported from this assembly, and their
 * presence in a catalog shows which filter let them through. Each test gets a new temporary folder
 * with one C# file and one XML file. Dispose stops the application if it is still running and
 * deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.ComponentModel.Composition.ReflectionModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using IdeConsole;
using Telerik.JustCode;
using Telerik.JustCode.CodeStyleSettings.CSharp;
using Telerik.JustCode.CodeStyleSettings.JavaScript;
using Telerik.JustCode.CommonLanguageModel;
using Telerik.JustCode.CommonLanguageModel.Core;
using Telerik.JustCode.CommonSettings;
using Telerik.JustCode.ModuleFactory;
using Telerik.JustCode.ModuleFactory.CompositionCache;
using Telerik.JustCode.Services;
using Telerik.JustCode.Settings;
using Xunit;
using FilteredCatalog = Telerik.JustCode.ModuleFactory.FilteredCatalog;

// The extension's application, engine catalog and workspace are one per process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Extension.Tests.Part018
{
    /// <summary>
    /// Marker interface by which ProbeParts picks the probe parts out of a catalog.
    /// </summary>
    public interface IStartupProbe
    {
    }

    [Export(typeof(IStartupProbe))]
    [PartMetadata("JustCodeCreationTimeMetadata", 1)]
    public class InitializationProbe : IStartupProbe
    {
        /// <summary>
        /// Static, so it counts constructions across every test; tests compare it to a value read
        /// before starting.
        /// </summary>
        public static int Created;

        public InitializationProbe()
        {
            Created++;
        }
    }

    /// <summary>
    /// Creation time 2 puts this part in the solution-open set, so it joins the container only
    /// after a solution is opened.
    /// </summary>
    [Export(typeof(IStartupProbe))]
    [PartMetadata("JustCodeCreationTimeMetadata", 2)]
    public class SolutionOpenProbe : IStartupProbe
    {
    }

    /// <summary>
    /// Value 6 contains bit 2 but not bit 1 (HasFlag(6, 2) is true and HasFlag(6, 1) is false), so
    /// it joins at solution open, not at start; it is also the only probe a disabled start
    /// composes.
    /// </summary>
    [Export(typeof(IStartupProbe))]
    [PartMetadata("JustCodeCreationTimeMetadata", 6)]
    [PartMetadata("VisualStudioTargetVersion", 8)]
    public class SolutionOpenAndDisabledProbe : IStartupProbe
    {
    }

    /// <summary>
    /// Excluded by the version filter when the IDE version is 14, while the probe targeting 8
    /// stays.
    /// </summary>
    [Export(typeof(IStartupProbe))]
    [PartMetadata("VisualStudioTargetVersion", 6)]
    public class OlderIdeProbe : IStartupProbe
    {
    }

    /// <summary>
    /// Has no metadata, so it is composed at start and falls under the all-except-solution-open
    /// filter.
    /// </summary>
    [Export(typeof(IStartupProbe))]
    public class PlainProbe : IStartupProbe
    {
    }

    /// <summary>
    /// Two providers below both target this type, so settings start must choose one of them.
    /// </summary>
    public class ProbeValue
    {
        public string Name;
    }

    [Export(typeof(IDefaultValueProvider))]
    public class FirstProbeValueProvider : IDefaultValueProvider
    {
        public Type TargetType
        {
            get { return typeof(ProbeValue); }
        }

        public object GetDefaultValue()
        {
            return new ProbeValue { Name = "first" };
        }
    }

    [Export(typeof(IDefaultValueProvider))]
    public class SecondProbeValueProvider : IDefaultValueProvider
    {
        public Type TargetType
        {
            get { return typeof(ProbeValue); }
        }

        public object GetDefaultValue()
        {
            return new ProbeValue { Name = "second" };
        }
    }

    /// <summary>
    /// Exported as a user settings object so startup registers it and fills its field from a
    /// ProbeValue provider.
    /// </summary>
    [Export(typeof(IUserSettingsObject))]
    public class ProbeSettings : IUserSettingsObject, IDynamicDefaultValueSetting
    {
        [DymanicDefaultValue]
        public ProbeValue Value;
    }

    /// <summary>Selects the token under the caret.</summary>
    [Export(typeof(IEngineModule))]
    [Export(typeof(ICommandDefinition))]
    public class SelectTokenProbeCommand : CommandModuleBase
    {
        public override string CommandIdentifier
        {
            get { return "SelectTokenProbe"; }
        }

        /// <summary>
        /// Available only for editor selections in files whose language is C#, so it is refused on
        /// notes.xml.
        /// </summary>
        public override bool CanExecute(SolutionModel solutionModel, SelectionContext context)
        {
            FileModel file;
            CodeSpan span;
            return solutionModel.IsEditorSelection(context, out file, out span) && file.FileLanguageName == "C#";
        }

        public override void Execute(SolutionModel solutionModel, SelectionContext context)
        {
            FileModel file;
            CodeSpan span;
            int offset, length;
            solutionModel.IsEditorSelection(context, out file, out span, out offset, out length);
            var tree = solutionModel.Model.RoslynService.GetSemanticModel(file.File()).SyntaxTree;
            // FindToken returns the token containing the caret offset. The console's "caret 3:21"
            // and its echo "3:19-3:23" are one-based, which puts the caret inside Area on the
            // third line, at zero-based columns 18 to 22.
            var token = tree.GetRoot().FindToken(offset);
            var lines = tree.GetLineSpan(token.Span);
            // GetLineSpan gives zero-based lines and characters, the form CodeSpan uses.
            file.Select(new CodeSpan(lines.StartLinePosition.Line, lines.StartLinePosition.Character, lines.EndLinePosition.Line, lines.EndLinePosition.Character));
        }
    }

    public class StartupTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so every test gets its own folder.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "Part018-" + Guid.NewGuid().ToString("N"));
        private readonly StringWriter output = new StringWriter();
        private readonly ConsoleIde ide;

        public StartupTests()
        {
            Directory.CreateDirectory(this.folder);
            // Two files in the folder: the console later reports "solution: 2 files", and
            // notes.xml is the non-C# case.
            File.WriteAllText(Path.Combine(this.folder, "Shapes.cs"), "class Shape\n{\n    public double Area() { return 1; }\n}\n");
            File.WriteAllText(Path.Combine(this.folder, "notes.xml"), "<notes />\n");
            this.ide = new ConsoleIde(this.output);
        }

        public void Dispose()
        {
            // Some tests start disabled or bypass the console start, so Stop is called only when
            // the application is actually running.
            if (JustCodeApplication.Instance.IsApplicationStarted)
            {
                this.ide.Stop();
            }

            Directory.Delete(this.folder, true);
        }

        private static string Home
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }

        private string Cache
        {
            get { return Path.Combine(this.folder, "cache"); }
        }

        /// <summary>
        /// Maps each catalog part to its reflected type and keeps only the probes.
        /// </summary>
        private List<Type> ProbeParts()
        {
            return this.ide.Startup.Container.Catalog.Parts.Select(p => ReflectionModelServices.GetPartType(p).Value)
                .Where(t => typeof(IStartupProbe).IsAssignableFrom(t)).ToList();
        }

        [Fact]
        public void StartComposesTheExtensionAndStopEndsIt()
        {
            var events = new List<string>();
            EventHandler started = (s, e) => events.Add("started");
            EventHandler stopped = (s, e) => events.Add("stopped");
            JustCodeApplication.Instance.ApplicationStarted += started;
            JustCodeApplication.Instance.ApplicationStoped += stopped;
            try
            {
                int created = InitializationProbe.Created;
                this.ide.Start(true, Home, this.Cache);

                Assert.True(JustCodeApplication.Instance.IsApplicationStarted);
                // The console IDE registers itself as the editor service of the started
                // application.
                Assert.Same(this.ide, JustCodeApplication.Instance.ServiceContainer.GetService<IEditorService>());
                Assert.Contains(typeof(VisualAidSettings), this.ide.Startup.SettingsService.RegisteredTypes);
                Assert.Contains(typeof(CSharpCodeStyleSettings), this.ide.Startup.SettingsService.RegisteredTypes);
                Assert.Contains(typeof(JavaScriptCodeStyleSettings), this.ide.Startup.SettingsService.RegisteredTypes);
                Assert.Contains(this.ide.Startup.Engine.Engine.Modules, m => m is SelectTokenProbeCommand);
                Assert.True(Directory.Exists(this.Cache));

                // Parts of the initialization are made at the start; those of an open solution and of older IDEs are not there yet.
                Assert.Equal(created + 1, InitializationProbe.Created);
                // Only parts with no creation time or creation time 1 are in the start catalog;
                // OlderIdeProbe is dropped by the version filter.
                Assert.Equal(new[] { typeof(InitializationProbe), typeof(PlainProbe) }, this.ProbeParts().OrderBy(t => t.Name));

                this.ide.OpenSolution(this.folder);
                // Opening the solution adds both parts that carry creation-time bit 2.
                Assert.Equal(new[] { typeof(InitializationProbe), typeof(PlainProbe), typeof(SolutionOpenAndDisabledProbe), typeof(SolutionOpenProbe) }, this.ProbeParts().OrderBy(t => t.Name));

                this.ide.Stop();
                Assert.False(JustCodeApplication.Instance.IsApplicationStarted);
                // Stop releases the container as well as the application state.
                Assert.Null(this.ide.Startup.Container);
                Assert.Equal(new[] { "started", "stopped" }, events);
                Assert.Contains("started: ", this.output.ToString());
                // Both Shapes.cs and notes.xml count toward the file total.
                Assert.Contains("solution: 2 files", this.output.ToString());
            }
            finally
            {
                JustCodeApplication.Instance.ApplicationStarted -= started;
                JustCodeApplication.Instance.ApplicationStoped -= stopped;
            }
        }

        [Fact]
        public void TheIdesWorkspaceReachesTheEngine()
        {
            var path = Path.Combine(this.folder, "Shapes.cs");
            // Stands in as the IDE's Roslyn workspace; the document's file path is set afterwards
            // so the engine can find it by path.
            var workspace = new Microsoft.CodeAnalysis.AdhocWorkspace();
            var project = workspace.AddProject("Ide", Microsoft.CodeAnalysis.LanguageNames.CSharp);
            workspace.AddDocument(project.Id, "Shapes.cs", Microsoft.CodeAnalysis.Text.SourceText.From(File.ReadAllText(path)));
            var document = workspace.CurrentSolution.Projects.Single().Documents.Single();
            workspace.TryApplyChanges(workspace.CurrentSolution.WithDocumentFilePath(document.Id, path));
            try
            {
                // Starts through Startup directly with a hand-built service set instead of the
                // console start.
                var services = new IdeServices { EditorService = this.ide, SelectionContextService = this.ide, ApplicationService = this.ide, RoslynWorkspace = workspace, HomeDirectory = Home, MefCacheDirectory = this.Cache, VisualStudioMajorVersion = 14, IsEnabled = true };
                this.ide.Startup.Start(services);
                var engine = this.ide.Startup.Engine.Engine;
                Assert.NotNull(engine.Model.RoslynService.GetDocument(engine.SolutionModel.GetFileModel(new FilePath(path)).File()));
            }
            finally
            {
                // The host workspace is static on the engine type, so it is cleared to keep later
                // tests from using this workspace.
                Telerik.JustCode.CommonLanguageModel.Engine.CLMEngine.HostWorkspace = null;
            }
        }

        [Fact]
        public void SettingsTakeTheFirstDefaultProviderOfAType()
        {
            var log = new StringWriter();
            var listener = new TextWriterTraceListener(log);
            Trace.Listeners.Add(listener);
            try
            {
                this.ide.Start(true, Home, this.Cache);
                // Flush pushes the trace text into the StringWriter before the listener is
                // removed.
                listener.Flush();
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }

            // Both providers target ProbeValue; the one named "first" is used and the conflict is
            // written to the trace.
            Assert.Equal("first", this.ide.Startup.SettingsService.Get<ProbeSettings>().Value.Name);
            Assert.Contains("There are two or more default value providers for the same type", log.ToString());
        }

        [Fact]
        public void ExtensionFoldersAreScannedAndMissingPathsIgnored()
        {
            var plugins = Path.Combine(this.folder, "plugins");
            Directory.CreateDirectory(plugins);
            File.Copy(typeof(StartupTests).Assembly.Location, Path.Combine(plugins, "Extension.Tests.dll"));
            // The list holds a missing file, a null and a folder with a copy of this assembly;
            // only the folder adds parts.
            InProcessEngineServicesFactory.Instance.SetJustCodeExtensionModules(new List<string> { Path.Combine(this.folder, "missing.dll"), null, plugins });
            try
            {
                this.ide.Start(true, Home, this.Cache);
            }
            finally
            {
                // The extension list lives on a singleton, so it is reset even if the start fails.
                InProcessEngineServicesFactory.Instance.SetJustCodeExtensionModules(null);
            }

            // PlainProbe comes once from the startup catalog and once from the copied assembly in
            // the plugin folder.
            Assert.Equal(2, this.ProbeParts().Count(t => t == typeof(PlainProbe)));
        }

        [Fact]
        public void DisabledStartComposesOnlyTheDisabledParts()
        {
            // Passing false as the first argument makes a disabled start: the application stays
            // stopped and no engine is made.
            this.ide.Start(false, Home, this.Cache);

            Assert.False(JustCodeApplication.Instance.IsApplicationStarted);
            Assert.Null(this.ide.Startup.Engine);
            Assert.Equal(new[] { typeof(SolutionOpenAndDisabledProbe) }, this.ProbeParts());
            // Every part in the container passes the disabled filter, not only the probes.
            Assert.All(this.ide.Startup.Container.Catalog.Parts, p => Assert.True(FilteredCatalog.JustCodeDisabledFilter(p)));

            var commands = new ConsoleCommands(this.ide);
            commands.Execute("run SelectTokenProbe");
            // With no engine, the console reports that commands cannot run.
            Assert.Contains("not available: the extension is not started", this.output.ToString());
        }

        [Fact]
        public void ConsoleRunsACommandByIdOnTheCaret()
        {
            this.ide.Start(true, Home, this.Cache);
            this.ide.OpenSolution(this.folder);
            var commands = new ConsoleCommands(this.ide);

            // Opens the file, puts the caret inside Area, runs the command, then tries an unknown
            // id and a non-C# file.
            commands.Execute("open Shapes.cs");
            commands.Execute("caret 3:21");
            commands.Execute("run SelectTokenProbe");
            commands.Execute("run NoSuchCommand");
            commands.Execute("open notes.xml");
            commands.Execute("run SelectTokenProbe");

            // Carriage returns are removed so the lines compare the same whatever newline the
            // writer used.
            var lines = this.output.ToString().Replace("\r", string.Empty).Split('\n');
            Assert.Contains("selection: 3:19-3:23 'Area'", lines);
            Assert.Contains("unknown command id: NoSuchCommand", lines);
            // The last command ran on notes.xml, where CanExecute fails because the language is
            // not C#.
            Assert.Equal("not available", lines.Last(l => l.Length > 0));
        }

        [Fact]
        public void ConsoleShowsTheDeclarationsOfACompiledType()
        {
            this.ide.Start(true, Home, this.Cache);
            // Takes an assembly file name and a type name and prints the type as C# declarations.
            new ConsoleCommands(this.ide).Execute("metadata System.dll System.Uri");
            new ConsoleCommands(this.ide).Execute("metadata System.Core.dll System.Linq.Enumerable");

            Assert.Contains("public class Uri", this.output.ToString());
            Assert.Contains("public string AbsoluteUri { get; }", this.output.ToString());
            Assert.Contains("public static bool Any<TSource>(this IEnumerable<TSource> source);", this.output.ToString());
        }

        [Fact]
        public void CreationTimeAndVersionFiltersSplitTheParts()
        {
            // InitializationProbe is left out so only the four filtered kinds are compared.
            var parts = new TypeCatalog(typeof(SolutionOpenProbe), typeof(PlainProbe), typeof(SolutionOpenAndDisabledProbe), typeof(OlderIdeProbe));
            Func<ComposablePartCatalog, Type[]> types = c => c.Parts.Select(p => ReflectionModelServices.GetPartType(p).Value).OrderBy(t => t.Name).ToArray();

            Assert.Equal(new[] { typeof(SolutionOpenAndDisabledProbe), typeof(SolutionOpenProbe) }, types(new FilteredCatalog(parts, FilteredCatalog.SolutionOpenFilter)));
            // Parts without creation-time metadata pass this filter along with all parts lacking
            // bit 2.
            Assert.Equal(new[] { typeof(OlderIdeProbe), typeof(PlainProbe) }, types(new FilteredCatalog(parts, FilteredCatalog.AllExceptSolutionOpenFilter)));
            Assert.True(FilteredCatalog.HasFlag(6, 2));
            Assert.False(FilteredCatalog.HasFlag(6, 1));

            // The version filter reads this static environment value when the catalog is
            // constructed.
            JCEnvironment.VisualStudioVersion = new VisualStudioVersion(14);
            Assert.Equal(new[] { typeof(PlainProbe), typeof(SolutionOpenAndDisabledProbe), typeof(SolutionOpenProbe) }, types(new VisualStudioVersionFilteringCatalog(parts)));
            JCEnvironment.VisualStudioVersion = new VisualStudioVersion(13);
            // Version 13 makes the constructor itself throw, before any part is read.
            Assert.Throws<InvalidOperationException>(() => new VisualStudioVersionFilteringCatalog(parts));
        }

        [Fact]
        public void DirectoryCatalogSkipsExcludedAndUnloadableAssemblies()
        {
            var plugins = Path.Combine(this.folder, "plugins");
            Directory.CreateDirectory(plugins);
            var testAssembly = typeof(StartupTests).Assembly.Location;
            File.Copy(testAssembly, Path.Combine(plugins, Path.GetFileName(testAssembly)));
            // A text file with a .dll name cannot load as an assembly; it is skipped and the skip
            // is traced.
            File.WriteAllText(Path.Combine(plugins, "broken.dll"), "not an assembly");
            var log = new StringWriter();
            var listener = new TextWriterTraceListener(log);
            Trace.Listeners.Add(listener);
            try
            {
                var all = new CachingDirectoryCatalog(this.Cache, plugins);
                // Exclusions are absolute file URIs compared without regard to case; excluding the
                // test assembly leaves no catalogs, since broken.dll is skipped as well.
                var excluded = new CachingDirectoryCatalog(this.Cache, plugins, new HashSet<string>(new[] { new Uri(Path.Combine(plugins, Path.GetFileName(testAssembly))).AbsoluteUri }, StringComparer.OrdinalIgnoreCase));
                listener.Flush();

                // Only the copied test assembly yields a catalog.
                Assert.Single(all.Catalogs);
                Assert.Contains(all.Parts, p => ReflectionModelServices.GetPartType(p).Value.Name == "PlainProbe");
                Assert.Empty(excluded.Catalogs);
                Assert.Contains("log silent: Skipped the parts of " + Path.Combine(plugins, "broken.dll"), log.ToString());
                // The catalog creates its cache folder when it is missing.
                Assert.True(Directory.Exists(this.Cache));
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }
        }
    }
}
