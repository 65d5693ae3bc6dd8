/*
 * Declares managed views of two COM interfaces so .NET code can call into native runtime objects
 * through their vtables. Each interface is matched to its native counterpart by its Guid, and
 * calls go straight through the object's method table. Neither declares any logic of its own.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace Telerik.JustTrace.Api.Interop.CLR
{
    /// <summary>
    /// Because the interface is IUnknown-based, each method maps to a native slot by declaration
    /// order, so reordering or removing methods would call the wrong native function.
    /// </summary>
    [ComImport]
	[Guid("BD39D1D2-BA2F-486a-89B0-B4B0CB466891")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface ICLRRuntimeInfo : ICLRProfiling
    {
        /// <summary>
        /// Pass the buffer capacity in characters through pcchBuffer, and the StringBuilder needs
        /// at least that capacity, since the native side writes into it.
        /// </summary>
        int GetVersionString([In] [Out] [MarshalAs(UnmanagedType.LPWStr)] StringBuilder pwzBuffer,
        [In] [Out] ref ulong pcchBuffer);
        void GetRuntimeDirectory([Out] [MarshalAs(UnmanagedType.LPWStr)] string pwzBuffer,
        [In] [Out] ulong pcchBuffer);
        void IsLoaded([In] System.IntPtr hndProcess,
        [Out] [MarshalAs(UnmanagedType.Bool)] out bool pbLoaded);
        void LoadErrorString([In] int iResourceID,
        [Out] [MarshalAs(UnmanagedType.LPWStr)] string pwzBuffer, [In] [Out] ulong pcchBuffer,
        [In] long iLocaleID);
        void LoadLibrary([In] [MarshalAs(UnmanagedType.LPWStr)] string pwzDllName,
        out System.IntPtr phndModule);
        void GetProcAddress([In] [MarshalAs(UnmanagedType.LPWStr)] string pszProcName,
        out System.IntPtr ppProc);
        void GetInterface([In] ref System.Guid rclsid,
        [In] ref System.Guid riid, [MarshalAs(UnmanagedType.Interface)] out ICLRProfiling ppUnk);
        void IsLoadable([Out] [MarshalAs(UnmanagedType.Bool)] out bool pbLoadable);
        void SetDefaultStartupFlags([In] ulong dwStartupFlags, [In] [MarshalAs(UnmanagedType.LPWStr)] string pwzHostConfigFile);
        void GetDefaultStartupFlags([Out] ulong pdwStartupFlags, [Out] [MarshalAs(UnmanagedType.LPWStr)] string pwzHostConfigFile, [In] [Out] long pcchHostConfigFile);
        void BindAsLegacyV2Runtime();
        void IsStarted([Out] [MarshalAs(UnmanagedType.Bool)] out bool pbStarted, [Out] long pdwStartupFlags);
    }

    [ComImport()]
    [Guid("00000100-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IEnumUnknown
    {
        /// <summary>
        /// PreserveSig hands back the raw HRESULT instead of throwing. For example, asking for celt
        /// 4 with two items left yields 1 (S_FALSE) and pceltFetched 2, so rgelt must hold at least
        /// celt slots.
        /// </summary>
        [PreserveSig]
        Int32 Next(
            [In, MarshalAs(UnmanagedType.U4)] UInt32 celt,
            [Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.IUnknown)] 
            object[] rgelt,
            out UInt32 pceltFetched);
        [PreserveSig]
        Int32 Skip([In, MarshalAs(UnmanagedType.U4)] UInt32 celt);
        [PreserveSig]
        Int32 Reset();
        /// <summary>
        /// Without PreserveSig, a failing HRESULT surfaces as an exception rather than a return
        /// value.
        /// </summary>
        void Clone(out IEnumUnknown ppEnum);
    }
}
