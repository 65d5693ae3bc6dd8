/*
 * Mirrors the Win32 LUID, LUID_AND_ATTRIBUTES and TOKEN_PRIVILEGES layouts for marshaling, with
 * the privilege array fixed to one inline entry.
 */
namespace Telerik.JustTrace.Api.Interop.CLR
{
    /// <summary>
    /// Win32 token privileges structures.
    /// </summary>
    sealed class Win32TokenPrivileges
    {
        internal const uint SE_PRIVILEGE_DISABLED = 0x00000000;
        /// <summary>
        /// The Attributes field takes these values, and ENABLED turns a privilege on.
        /// </summary>
        internal const uint SE_PRIVILEGE_ENABLED = 0x00000002;

        /// <summary>
        /// C# structs default to sequential layout, so the field order here must match the native
        /// order.
        /// </summary>
        internal struct LUID
        {
            internal uint LowPart;
            internal uint HighPart;
        }

        internal struct LUID_AND_ATTRIBUTES
        {
            internal LUID Luid;
            internal uint Attributes;
        }

        internal struct TOKEN_PRIVILEGE
        {
            /// <summary>
            /// Only one entry is inlined, so the count must be 1 when this is passed to Win32.
            /// </summary>
            internal uint PrivilegeCount;
            internal LUID_AND_ATTRIBUTES Privilege;
        }
    }
}
