/*
 * Tests the process-wide application object and the engine built on the shared Roslyn workspace.
 * The first test starts the singleton with two settings services: one passed directly and one
 * exported through a composition container. It checks that the directly passed one is returned,
 * that a service given by neither source is null, and that the started and stopped events fire in
 * that order. The second test puts a small C# document into the shared workspace and builds an
 * engine from a factory that hands it one command module and one marker provider. It then runs
 * commands by identifier and reads the markers back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using Microsoft.CodeAnalysis;
using Telerik.JustCode;
using Telerik.JustCode.CommonLanguageModel;
using Telerik.JustCode.CommonLanguageModel.Core;
using Telerik.JustCode.CommonLanguageModel.Data;
using Telerik.JustCode.CommonLanguageModel.Engine;
using Telerik.JustCode.CommonLanguageModel.ProjectContexts;
using Telerik.JustCode.LanguageFrontend.Roslyn;
using Telerik.JustCode.Services;
using Telerik.JustCode.Settings;
using Xunit;

namespace Extension.Tests.Part015
{
    public class ApplicationAndEngineTests
    {
        [Fact]
        public void StartAndStopSetTheStateAndTellTheListeners()
        {
            // The instance passed in the object array is the one the container must return; the
            // exported instance below only tests that the array wins over the composition exports.
            var settings = new SettingsService();
            var exported = new SettingsService();
            var events = new List<string>();
            EventHandler started = (s, e) => events.Add("started");
            EventHandler stopped = (s, e) => events.Add("stopped");
            // The application is a singleton, so handlers are removed in the finally block to keep
            // them from recording events in later tests.
            JustCodeApplication.Instance.ApplicationStarted += started;
            JustCodeApplication.Instance.ApplicationStoped += stopped;
            try
            {
                var exports = new CompositionContainer();
                exports.ComposeExportedValue<ISettingsService>(exported);
                JustCodeApplication.Instance.Start(new JustCodeServiceContainer(new object[] { settings }, exports));

                Assert.True(JustCodeApplication.Instance.IsApplicationStarted);
                Assert.Same(settings, JustCodeApplication.Instance.ServiceContainer.SettingsService);
                // No application service was given in either source, so the container yields null
                // instead of throwing.
                Assert.Null(JustCodeApplication.Instance.ServiceContainer.ApplicationService);

                JustCodeApplication.Instance.Stop();
                Assert.False(JustCodeApplication.Instance.IsApplicationStarted);
                Assert.Equal(new[] { "started", "stopped" }, events);
            }
            finally
            {
                JustCodeApplication.Instance.ApplicationStarted -= started;
                JustCodeApplication.Instance.ApplicationStoped -= stopped;
            }
        }

        [Fact]
        public void TheEngineRunsCommandsByIdOnEditorSelectionsAndItsMarkerProviders()
        {
            // The workspace is the process-wide instance, so a fresh GUID in the path keeps this
            // document apart from any document added earlier under the same name.
            var path = "/src/Engine" + Guid.NewGuid().ToString("N") + ".cs";
            var workspace = JustCodeRoslynWorkspace.Instance;
            var project = workspace.AddProject(ProjectInfo.Create(ProjectId.CreateNewId(), VersionStamp.Default, "E", "E", LanguageNames.CSharp));
            workspace.AddDocument(DocumentInfo.Create(DocumentId.CreateNewId(project.Id), path, filePath: path,
                loader: TextLoader.From(TextAndVersion.Create(Microsoft.CodeAnalysis.Text.SourceText.From("class A { void M() { } }"), VersionStamp.Default))));
            var command = new Command();
            // The factory gives the engine exactly these two modules; the string argument is
            // passed as the engine requires and is not checked here.
            var engine = new CLMEngine(new Factory(command, new Markers()), "test");

            var editor = new SelectionContext(new FilePath(path), new CodeSpan(0, 6, 0, 6), 6, 0);
            // A default SelectionContext names no file, so CanExecute is false and ExecuteCommand
            // reports false without running Execute.
            Assert.False(engine.ExecuteCommand("Command", new SelectionContext()));
            Assert.True(engine.ExecuteCommand("Command", editor));
            // No module has the identifier "Unknown", so the engine returns false even for a valid
            // selection.
            Assert.False(engine.ExecuteCommand("Unknown", editor));
            Assert.Equal(new FilePath(path), command.File);

            var markers = engine.GetCodeMarkers(new FilePath(path));
            // AllDeclarations yields class A before method M, so the markers come back as "type"
            // then "member".
            Assert.Equal(new[] { "type", "member" }, markers.Select(m => m.Id).ToArray());
            // A second request still gives two markers, so asking again does not add duplicates.
            Assert.Equal(2, engine.GetCodeMarkers(new FilePath(path)).Count);
        }

        /// <summary>
        /// Command module that can run only on an editor selection and records the selected file's
        /// path when it runs.
        /// </summary>
        private class Command : CommandModuleBase
        {
            public FilePath File { get; private set; }

            public override string CommandIdentifier
            {
                get { return "Command"; }
            }

            public override bool CanExecute(SolutionModel solutionModel, SelectionContext context)
            {
                FileModel file;
                CodeSpan span;
                return solutionModel.IsEditorSelection(context, out file, out span);
            }

            public override void Execute(SolutionModel solutionModel, SelectionContext context)
            {
                FileModel file;
                CodeSpan span;
                // Execute gets no file model as an argument, so it repeats the lookup; the test
                // only reaches this after CanExecute returned true for the same context.
                solutionModel.IsEditorSelection(context, out file, out span);
                this.File = file.FilePath;
            }
        }

        /// <summary>
        /// Marker provider that puts one marker on every declaration's identifier: "type" for class
        /// declarations and "member" for all others.
        /// </summary>
        private class Markers : CodeMarkerProviderModuleBase
        {
            protected override void AddCodeMarkers(FileModel fileModel)
            {
                foreach (var declaration in fileModel.AllDeclarations())
                {
                    declaration.AddCodeMarker(declaration.Is<IClassDeclaration>() ? "type" : "member", this, declaration.IdentifierCodeSpan());
                }
            }
        }

        /// <summary>
        /// Minimal engine factory: it supplies the given modules, no file languages or project
        /// context factories, and null language support and configuration strategy, and it ignores
        /// the setters.
        /// </summary>
        private class Factory : IEngineModuleFactory
        {
            private readonly IEngineModule[] modules;

            public Factory(params IEngineModule[] modules)
            {
                this.modules = modules;
            }

            public List<IEngineModule> CreateModules(Model model, CLMEngine engine)
            {
                // ToList builds a new list on each call, so whatever the engine does to the list
                // leaves the stored array unchanged.
                return this.modules.ToList();
            }

            public IFileLanguage[] CreateFileLanguages(Model model)
            {
                return new IFileLanguage[0];
            }

            public void SetExtensionModules(List<string> extensionModules)
            {
            }

            public IEnumerable<IProjectContextFactory> CreateProjectContextFactories(Model model)
            {
                return Enumerable.Empty<IProjectContextFactory>();
            }

            public IEngineLanguageSupport CreateLanguageSupportService()
            {
                return null;
            }

            public IEngineConfigurationStrategy CreateEngineConfigurationStrategy()
            {
                return null;
            }

            public void SetMetadataCachePath(string cachePath)
            {
            }
        }
    }
}
