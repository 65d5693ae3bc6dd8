// Stand-in for the IDE (Visual Studio): its extension manager service, which lists the installed
// extensions. No package serves it; a host registers an implementation under SVsExtensionManager.
using System;
using System.Collections.Generic;

namespace Microsoft.VisualStudio.ExtensionManager
{
    /// <summary>The service identity the extension manager is asked for by.</summary>
    public interface SVsExtensionManager
    {
    }

    public interface IVsExtensionManager
    {
        IEnumerable<IInstalledExtension> GetEnabledExtensions();

        IEnumerable<string> GetEnabledExtensionContentLocations(string contentTypeName);
    }

    public interface IInstalledExtension
    {
        IExtensionHeader Header { get; }

        DateTimeOffset? InstalledOn { get; }
    }

    public interface IExtensionHeader
    {
        string Name { get; }
    }
}
