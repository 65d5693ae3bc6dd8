using System;
using System.Collections.Generic;
using System.Linq;
using Telerik.JustCode.CommonLanguageModel.Core;
using Telerik.JustCode.CommonLanguageModel.Data;
using Telerik.JustCode.CommonLanguageModel.ProjectContexts;
using Telerik.JustCode.LanguageFrontend.Roslyn;
using Telerik.JustCode.Services;
using Telerik.JustCode.Settings;

namespace Telerik.JustCode.CommonLanguageModel.Engine
{
    /// <summary>A language the engine knows files of, by name and file extensions.</summary>
    public interface IFileLanguage
    {
        string Name { get; }

        IEnumerable<string> Extensions { get; }
    }

    public interface IEngineConfigurationStrategy
    {
        IEngineLanguageSupport LanguageSupport { get; }
    }

    /// <summary>Makes what the engine is built of: its file languages, modules and services.</summary>
    public interface IEngineModuleFactory
    {
        void SetExtensionModules(List<string> extensionModules);

        List<IEngineModule> CreateModules(Model model, CLMEngine engine);

        IEnumerable<IProjectContextFactory> CreateProjectContextFactories(Model model);

        IFileLanguage[] CreateFileLanguages(Model model);

        IEngineLanguageSupport CreateLanguageSupportService();

        IEngineConfigurationStrategy CreateEngineConfigurationStrategy();

        void SetMetadataCachePath(string cachePath);
    }

    public interface IToolEngine
    {
        CLMEngine Engine { get; }

        void SetSettingsProvider(ISettingsService settingsService);
    }

    /// <summary>
    /// The code-model engine: builds the model of the solution, the file languages and the modules
    /// the factory makes, and runs the commands and code-marker providers for the host.
    /// </summary>
    public class CLMEngine
    {
        private readonly IEngineModuleFactory factory;
        private readonly RoslynService roslynService;
        private List<IEngineModule> modules;
        private SolutionModel solutionModel;

        public CLMEngine(IEngineModuleFactory factory, string name)
        {
            this.factory = factory;
            this.Name = name;
            this.roslynService = new RoslynService();
            this.Model = new Model(this.roslynService, () => this.roslynService.CurrentSolution);
            this.FileLanguages = factory.CreateFileLanguages(this.Model);
        }

        /// <summary>The IDE's compiler-platform workspace, when the host hands one in at the start.</summary>
        public static Microsoft.CodeAnalysis.Workspace HostWorkspace { get; set; }

        /// <summary>The workspace of the open solution: the IDE's, else <see cref="JustCodeRoslynWorkspace"/>.</summary>
        public static Microsoft.CodeAnalysis.Workspace Workspace
        {
            get { return HostWorkspace ?? JustCodeRoslynWorkspace.Instance; }
        }

        public string Name { get; private set; }

        public Model Model { get; private set; }

        public IFileLanguage[] FileLanguages { get; private set; }

        public ISettingsService SettingsProvider { get; internal set; }

        /// <summary>The modules, made by the factory on first use.</summary>
        public IList<IEngineModule> Modules
        {
            get
            {
                if (this.modules == null)
                {
                    this.modules = this.factory.CreateModules(this.Model, this);
                }

                return this.modules;
            }
        }

        public SolutionModel SolutionModel
        {
            get
            {
                if (this.solutionModel == null)
                {
                    this.solutionModel = new SolutionModel(this.Model, new UIProcess(GetUserInterfaceHost));
                }

                return this.solutionModel;
            }
        }

        public IEnumerable<ICommandDefinition> Commands
        {
            get { return this.Modules.OfType<ICommandDefinition>(); }
        }

        public ICommandDefinition GetCommand(string commandIdentifier)
        {
            return this.Commands.FirstOrDefault(c => c.CommandIdentifier == commandIdentifier);
        }

        public bool CanExecuteCommand(string commandIdentifier, SelectionContext context)
        {
            var command = this.GetCommand(commandIdentifier);
            return command != null && command.CanExecute(this.SolutionModel, context);
        }

        /// <summary>Runs the command when it can run on the selection; tells whether it ran.</summary>
        public bool ExecuteCommand(string commandIdentifier, SelectionContext context)
        {
            var command = this.GetCommand(commandIdentifier);
            if (command == null || !command.CanExecute(this.SolutionModel, context))
            {
                return false;
            }

            command.Execute(this.SolutionModel, context);
            return true;
        }

        /// <summary>Runs every code-marker provider over the file and gives the markers they put.</summary>
        public IList<CodeMarker> GetCodeMarkers(FilePath filePath)
        {
            var fileModel = this.SolutionModel.GetFileModel(filePath);
            fileModel.CodeMarkers.Clear();
            foreach (var provider in this.Modules.OfType<CodeMarkerProviderModuleBase>())
            {
                provider.Analyze(fileModel);
            }

            return fileModel.CodeMarkers.ToList();
        }

        private static IUserInterfaceHost GetUserInterfaceHost()
        {
            var container = JustCodeApplication.Instance.ServiceContainer;
            return container == null ? null : container.GetService<IUserInterfaceHost>();
        }
    }

    /// <summary>An engine that runs in the IDE's process.</summary>
    public class InProcessEngine : IToolEngine, Telerik.JustCode.Engine.IEngine
    {
        public InProcessEngine(CLMEngine engine)
        {
            this.Engine = engine;
        }

        public CLMEngine Engine { get; private set; }

        public void SetSettingsProvider(ISettingsService settingsService)
        {
            this.Engine.SettingsProvider = settingsService;
        }
    }
}

namespace Telerik.JustCode.CommonLanguageModel.ProjectContexts
{
    public interface IProjectContextFactory
    {
    }
}

namespace Telerik.JustCode.Engine
{
    using Telerik.JustCode.CommonLanguageModel.Engine;

    public interface IEngine
    {
    }

    public interface IMetadataReader
    {
        string GetMetadataSignatureFileContent(string dllpath, string entrypath);
    }

    public interface IEngineServicesFactory
    {
        IEngineModuleFactory ModuleFactory { get; set; }

        IMetadataReader MetadataReader { get; }

        IToolEngine CreateEngine(string name, ISettingsService settingsService);
    }
}
