using System;

namespace Telerik.JustTrace.Api.Extensions
{
    /// <summary>
    /// Set of extension methods for the Guid type.
    /// </summary>
    public static class GuidExt
    {
        /// <summary>
        /// Converts a GUID whose second group holds an offset task ID into a ushort task ID (useful for the ETW apis).
        /// </summary>
        /// <param name="guid">
        /// The GUID that contains the task ID in its second group.
        /// </param>
        /// <returns>
        /// The resulting, ushort task ID.
        /// </returns>
        public static ushort ToTaskId(this Guid guid)
        {
            byte[] bytes = guid.ToByteArray();

            ushort reductor = 0xC2E0; //  49888 decimal
            // Bytes 4-5 of ToByteArray are the second group, read little-endian. For example, C2E2
            // gives 0xC2E2 - 0xC2E0 = 2. Values below 0xC2E0 wrap around modulo 65536.
            return unchecked((ushort)(BitConverter.ToUInt16(bytes, 4) - reductor));
        }
    }
}
