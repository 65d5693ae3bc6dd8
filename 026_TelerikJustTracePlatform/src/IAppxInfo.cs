/*
 * Describes one installed Windows Store app by its identifiers, display name and install folder,
 * with property-change notification.
 */
using System.ComponentModel;

namespace Telerik.JustTrace.Platform
{
    public interface IAppxInfo : INotifyPropertyChanged
    {
        string AppId { get; }
        string AppUserModelId { get; }
        string DisplayName { get; }
        string InstalledLocation { get; }
        string PackageId { get; }
        string FullNamePackageId { get; }
    }
}
