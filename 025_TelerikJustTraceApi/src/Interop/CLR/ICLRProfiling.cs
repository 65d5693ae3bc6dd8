namespace Telerik.JustTrace.Api.Interop.CLR
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// The CLR's profiler-attach interface (IdCatalog.IID_ICLRProfiling). No member is called from
    /// here, and ICLRRuntimeInfo derives from it, so it declares no slots of its own.
    /// </summary>
    [ComImport]
    [Guid("B349ABE3-B56F-4689-BFCD-76BF39D888EA")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface ICLRProfiling
    {
    }
}
