using System.Runtime.InteropServices;

namespace Telerik.JustTrace.CommandServer.Interop
{
    /// <summary>
    /// Windows' activator of Store apps (class ApplicationActivationManagerClsid). Only its first
    /// method is called, so the later ones are not declared.
    /// </summary>
    [ComImport, Guid("2e941141-7f97-4756-ba1d-9decde894a3d"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IApplicationActivationManager
    {
        /// <summary>
        /// Starts the app and gives its process id; returns an HRESULT.
        /// </summary>
        [PreserveSig]
        int ActivateApplication([MarshalAs(UnmanagedType.LPWStr)] string appUserModelId, [MarshalAs(UnmanagedType.LPWStr)] string arguments,
            int options, out int processId);
    }
}
