/*
 * Helpers for a process and for binary streams. The process helpers tell whether a process is
 * 32-bit under WOW64 or 64-bit, using the native IsWow64Process call, and read its owning account
 * through WMI. The stream helpers write and read Guids and zero-terminated UTF-16 strings. Each
 * writer has a reader here that undoes it.
 */
namespace Telerik.JustTrace.Api.Extensions
{
    using System;
    using System.Diagnostics;
    using System.Management;
    using System.Runtime.InteropServices;

    public static class ProcessExt
    {
        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool IsWow64Process(IntPtr processHandle, [MarshalAs(UnmanagedType.Bool)] out bool wow64Process);

        /// <summary>
        /// True for a 32-bit process on 64-bit Windows. False when it cannot be told.
        /// </summary>
        public static bool IsWow64Process(this Process process)
        {
            bool isWow64;
            // On a 32-bit OS the native call is skipped. A failed call also gives false, because
            // && short-circuits before isWow64 is read.
            return Environment.Is64BitOperatingSystem && IsWow64Process(process.Handle, out isWow64) && isWow64;
        }

        public static bool Is64BitProcess(Process process)
        {
            // When WOW64 cannot be told, a process on a 64-bit OS counts as 64-bit.
            return Environment.Is64BitOperatingSystem && !process.IsWow64Process();
        }

        /// <summary>
        /// "DOMAIN\user" running the process (WMI), or an empty string when it cannot be read.
        /// </summary>
        public static string Owner(this Process process)
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_Process WHERE ProcessId = " + process.Id))
                using (var results = searcher.Get())
                {
                    foreach (ManagementObject item in results)
                    {
                        // GetOwner fills the user into index 0 and the domain into index 1, and
                        // returns 0 on success.
                        var owner = new object[2];
                        if (Convert.ToInt32(item.InvokeMethod("GetOwner", owner)) == 0)
                        {
                            // With no domain, only the user name is returned.
                            return string.IsNullOrEmpty(owner[1] as string) ? (string)owner[0] : owner[1] + "\\" + owner[0];
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            // Reached when the query throws, matches no process, or every GetOwner call fails.
            return string.Empty;
        }
    }

    public static class BinaryWriterExt
    {
        public static void WriteGuid(this System.IO.BinaryWriter writer, Guid value)
        {
            // Always 16 bytes, which ReadGuid reads back.
            writer.Write(value.ToByteArray());
        }

        /// <summary>
        /// UTF-16 text and a two-byte zero, as BufferedWriter.WriteNullTerminated writes it.
        /// </summary>
        public static void WriteNullTerminatedString(this System.IO.BinaryWriter writer, string value)
        {
            // Null is written as an empty string, so "ab" becomes 6 bytes: 61 00 62 00 00 00.
            writer.Write(System.Text.Encoding.Unicode.GetBytes((value ?? string.Empty) + "\0"));
        }
    }

    public static class BinaryReaderExt
    {
        public static Guid ReadGuid(this System.IO.BinaryReader reader)
        {
            return new Guid(reader.ReadBytes(16));
        }

        /// <summary>
        /// Reads UTF-16 characters up to a zero character, whatever the reader's encoding.
        /// </summary>
        public static string ReadNullTerminatedString(this System.IO.BinaryReader reader)
        {
            var builder = new System.Text.StringBuilder();
            while (true)
            {
                // Reading past the end of the stream throws before any zero is found.
                char c = (char)reader.ReadUInt16();
                if (c == '\0')
                {
                    return builder.ToString();
                }
                builder.Append(c);
            }
        }
    }
}
