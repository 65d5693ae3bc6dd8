/*
 * Builds in-process engines: each CreateEngine call wraps a new CLMEngine, made from the current
 * ModuleFactory and the given name, in an InProcessEngine and attaches the settings service if one
 * is given. A lazily created shared Instance and one metadata reader are also exposed.
 */
namespace Telerik.JustCode.ModuleFactory
{
  using System.Collections.Generic;
  using Telerik.JustCode.CommonLanguageModel.Engine;
  using Telerik.JustCode.Engine;
  using Telerik.JustCode.Settings;

  public class InProcessEngineServicesFactory : IEngineServicesFactory
  {
    private static InProcessEngineServicesFactory instance;

    private readonly EngineMetadataReader metadataReader = new EngineMetadataReader();

    public InProcessEngineServicesFactory()
    {
      this.ModuleFactory = new JustCodeEngineModuleFactory();

      this.metadataReader = new EngineMetadataReader();
    }

    /// <summary>
    /// Forwards to whatever ModuleFactory is set now, so replacing ModuleFactory afterwards leaves
    /// these modules with the old factory.
    /// </summary>
    public void SetJustCodeExtensionModules(List<string> justCodeExtensionModules)
    {
      this.ModuleFactory.SetExtensionModules(justCodeExtensionModules);
    }

    public static InProcessEngineServicesFactory Instance
    {
      get
      {
        if (instance == null)
        {
          instance = new InProcessEngineServicesFactory();
        }
        return instance;
      }
    }

    public IEngineModuleFactory ModuleFactory { get; set; }

    public IMetadataReader MetadataReader
    {
      get { return this.metadataReader; }
    }

    public IToolEngine CreateEngine(string name, ISettingsService settingsService)
    {
      InProcessEngine engine = new InProcessEngine(new CLMEngine(this.ModuleFactory, name));

      // With a null service the engine is returned without a settings provider.
      if (settingsService != null)
      {
        engine.SetSettingsProvider(settingsService);
      }
      return engine;
    }
  }
}
