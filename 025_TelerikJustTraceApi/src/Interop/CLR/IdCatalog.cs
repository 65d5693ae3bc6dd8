/*
 * Holds the GUIDs named for the CLR metahost, runtime-info and profiling COM interfaces and
 * classes, as static fields that any code in the assembly can read.
 */
using System;
using System.Runtime.InteropServices;

namespace Telerik.JustTrace.Api.Interop.CLR
{
    /// <summary>
    /// Contains ids and GUID-s paired with the .NET CLR version 4.
    /// </summary>
    static class IdCatalog
    {
        /// <summary>
        /// Following the COM naming convention, IID_ names mark interface identifiers and CLSID_
        /// names mark class identifiers.
        /// </summary>
        internal static Guid IID_ICLRMetaHost = new Guid("{D332DB9E-B9B3-4125-8207-A14884F53216}");
        internal static Guid CLSID_CLRMetaHost = new Guid("{9280188d-0e8e-4867-b30c-7fa83884e8de}");
        internal static Guid IID_ICLRRuntimeInfo = new Guid("{BD39D1D2-BA2F-486a-89B0-B4B0CB466891}");

        internal static Guid IID_ICLRProfiling = new Guid("{B349ABE3-B56F-4689-BFCD-76BF39D888EA}");

        internal static Guid CLSID_CLRProfiling = new Guid("{BD097ED8-733E-43FE-8ED7-A95FF9A8448C}");
    }
}
