/*
 * Declares a COM interface, identified by its interface ID and based on IUnknown, that extends
 * IVsRunningDocumentTable3 with running document table queries keyed either by a moniker string or
 * by a uint document cookie.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.OLE.Interop;
using System.Runtime.InteropServices.ComTypes;
using IServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;

namespace Microsoft.VisualStudio.Shell.Interop
{
    // http://msdn.microsoft.com/en-us/library/bb164904(v=vs.110).aspx
    [ComImport]
    [Guid("86a4da78-d580-4ae4-a1be-f805bc663e04")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [TypeIdentifier]
    public interface IVsRunningDocumentTable4 : IVsRunningDocumentTable3
    {
        bool IsMonikerValid([MarshalAs(UnmanagedType.LPWStr), In] string moniker);
        bool IsCookieValid([In] uint cookie);
        uint GetDocumentCookie([MarshalAs(UnmanagedType.LPWStr), In] string moniker);
        uint GetDocumentFlags([In] uint cookie);
        /// <summary>
        /// The document data comes back as a raw IUnknown object, with no specific interface
        /// attached.
        /// </summary>
        [return: MarshalAs(UnmanagedType.IUnknown)]
        object GetDocumentData([In] uint cookie);
    }
}
