/*
 * Declares the native layouts and entry points for three jobs: walking an object-manager
 * directory, reading another process's environment block, and stopping an ETW session with
 * StopTrace and EventTraceProperties. Reading the environment is a chain of reads. Open the
 * process with QueryInformation and VMRead. Get the PEB address from ProcessBasicInformation, or
 * for a WOW64 process the 32-bit PEB address from ProcessWow64Information. Read the PEB prefix to
 * reach ProcessParameters, read the matching RTL_USER_PROCESS_PARAMETERS to reach env, then read
 * the block itself. The x64 and x86 structs differ in pointer width, so the one used must match
 * the target's bitness.
 */
namespace Telerik.JustTrace.Api.Interop
{
    using System;
    using System.Runtime.InteropServices;
    using Microsoft.Win32.SafeHandles;

    public static class SizeConstants
    {
        /// <summary>
        /// Eight bytes: the size of one ulong in native memory.
        /// </summary>
        public const int UInt64Size = 8;
    }

    /// <summary>
    /// Windows API used to list CLR processes, read another process's environment and stop an
    /// ETW session. Layouts follow the Windows headers for the named architecture.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// Marked as flags so rights combine with |. Reading another process's environment needs
        /// QueryInformation for NtQueryInformationProcess and VMRead for ReadProcessMemory.
        /// </summary>
        [Flags]
        public enum ProcessAccessFlags : uint
        {
            Terminate = 0x0001,
            VMRead = 0x0010,
            QueryInformation = 0x0400
        }

        public enum PROCESSINFOCLASS
        {
            /// <summary>
            /// Fills PROCESS_BASIC_INFORMATION, whose PebBaseAddress points to the process's PEB.
            /// </summary>
            ProcessBasicInformation = 0,
            /// <summary>
            /// Returns a single pointer-sized value: zero for a process not running under WOW64,
            /// otherwise the address of its 32-bit PEB.
            /// </summary>
            ProcessWow64Information = 26
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct UNICODE_STRING
        {
            public ushort Length;
            public ushort MaximumLength;
            public IntPtr Buffer;

            public override string ToString()
            {
                // Length counts bytes, not characters, so it is halved for UTF-16: a Length of 10
                // gives 5 chars. The buffer need not end in a null, which is why the length is
                // passed. A null Buffer gives the empty string.
                return Buffer == IntPtr.Zero ? string.Empty : Marshal.PtrToStringUni(Buffer, Length / 2);
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct OBJECT_ATTRIBUTES
        {
            public int Length;
            public IntPtr RootDirectory;
            public IntPtr ObjectName;
            public uint Attributes;
            public IntPtr SecurityDescriptor;
            public IntPtr SecurityQualityOfService;

            /// <summary>
            /// The name's UNICODE_STRING is allocated from the process heap and kept for the
            /// life of the process (the attributes are used once per enumeration).
            /// </summary>
            public OBJECT_ATTRIBUTES(string name, uint attributes)
            {
                // Length is the name in bytes without a terminator, and MaximumLength adds two
                // bytes for one: an 8-char name gives 16 and 18. StringToHGlobalUni writes a
                // null-terminated copy.
                var unicodeName = new UNICODE_STRING
                {
                    Length = (ushort)(name.Length * 2),
                    MaximumLength = (ushort)(name.Length * 2 + 2),
                    Buffer = Marshal.StringToHGlobalUni(name)
                };
                // ObjectName must point to a UNICODE_STRING in unmanaged memory, so the struct is
                // copied into a block of its marshalled size.
                this.ObjectName = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(UNICODE_STRING)));
                // false because the block is freshly allocated, so there is no old content to
                // release first.
                Marshal.StructureToPtr(unicodeName, this.ObjectName, false);
                // The native API expects Length to hold the structure's own size in bytes.
                this.Length = Marshal.SizeOf(typeof(OBJECT_ATTRIBUTES));
                this.RootDirectory = IntPtr.Zero;
                this.Attributes = attributes;
                this.SecurityDescriptor = IntPtr.Zero;
                this.SecurityQualityOfService = IntPtr.Zero;
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct OBJECT_DIRECTORY_INFORMATION
        {
            /// <summary>
            /// One directory entry: the object's name and the name of its type, both filled in by
            /// NtQueryDirectoryObject.
            /// </summary>
            public UNICODE_STRING Name;
            public UNICODE_STRING TypeName;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct PROCESS_BASIC_INFORMATION
        {
            public IntPtr ExitStatus;
            /// <summary>
            /// Address of the PEB in the target's address space, which only ReadProcessMemory can
            /// reach.
            /// </summary>
            public IntPtr PebBaseAddress;
            public IntPtr AffinityMask;
            public IntPtr BasePriority;
            public IntPtr UniqueProcessId;
            public IntPtr InheritedFromUniqueProcessId;
        }

        /// <summary>
        /// Start of a 64-bit PEB, up to ProcessParameters (offset 0x20).
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct PEB_x64
        {
            public byte InheritedAddressSpace;
            public byte ReadImageFileExecOptions;
            public byte BeingDebugged;
            public byte BitField;
            /// <summary>
            /// Four bytes of alignment so the pointers start at 0x08: Mutant at 0x08,
            /// ImageBaseAddress at 0x10, Ldr at 0x18 and ProcessParameters at 0x20.
            /// </summary>
            public int Padding;
            public IntPtr Mutant;
            public IntPtr ImageBaseAddress;
            public IntPtr Ldr;
            public IntPtr ProcessParameters;
        }

        /// <summary>
        /// Start of a 32-bit PEB, up to ProcessParameters (offset 0x10), read by a 32-bit process.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class PEB_x86
        {
            public byte InheritedAddressSpace;
            public byte ReadImageFileExecOptions;
            public byte BeingDebugged;
            public byte BitField;
            /// <summary>
            /// No padding here. With a 4-byte IntPtr in a 32-bit reader, Mutant sits at 0x04,
            /// ImageBaseAddress at 0x08, Ldr at 0x0C and dwInfoBlockAddress at 0x10.
            /// </summary>
            public IntPtr Mutant;
            public IntPtr ImageBaseAddress;
            public IntPtr Ldr;
            /// <summary>
            /// Sits at offset 0x10, where a 32-bit PEB holds ProcessParameters.
            /// </summary>
            public IntPtr dwInfoBlockAddress;
        }

        /// <summary>
        /// RTL_USER_PROCESS_PARAMETERS of a 64-bit process: the environment block at 0x80.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 0x88)]
        public struct RTL_USER_PROCESS_PARAMETERS_x64
        {
            /// <summary>
            /// Size 0x88 is this offset plus one 8-byte pointer, so reading Marshal.SizeOf bytes
            /// covers env.
            /// </summary>
            [FieldOffset(0x80)]
            public IntPtr env;
        }

        /// <summary>
        /// RTL_USER_PROCESS_PARAMETERS of a 32-bit process: the environment block at 0x48.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 0x4c)]
        public struct RTL_USER_PROCESS_PARAMETERS_x86
        {
            /// <summary>
            /// Declared as int rather than IntPtr because a 32-bit process's pointers are 4 bytes
            /// whatever the reader's bitness. Size 0x4c is 0x48 plus those 4 bytes.
            /// </summary>
            [FieldOffset(0x48)]
            public int env;
        }

        /// <summary>
        /// Opens the object-manager directory named by the attributes; the NTSTATUS result is 0 on
        /// success.
        /// </summary>
        [DllImport("ntdll.dll")]
        public static extern int NtOpenDirectoryObject(out SafeFileHandle directoryHandle, uint desiredAccess, ref OBJECT_ATTRIBUTES objectAttributes);

        /// <summary>
        /// Fills buffer with OBJECT_DIRECTORY_INFORMATION entries. context keeps the position
        /// between calls, and restartScan begins again from the first entry. U1 marshals the
        /// BOOLEAN flags as single bytes.
        /// </summary>
        [DllImport("ntdll.dll")]
        public static extern int NtQueryDirectoryObject(SafeFileHandle directoryHandle, IntPtr buffer, int length,
            [MarshalAs(UnmanagedType.U1)] bool returnSingleEntry, [MarshalAs(UnmanagedType.U1)] bool restartScan, ref uint context, out uint returnLength);

        /// <summary>
        /// The NTSTATUS comes back in an IntPtr; zero means success.
        /// </summary>
        [DllImport("ntdll.dll")]
        public static extern IntPtr NtQueryInformationProcess(IntPtr processHandle, PROCESSINFOCLASS processInformationClass,
            ref PROCESS_BASIC_INFORMATION processInformation, uint processInformationLength, out uint returnLength);

        /// <summary>
        /// The same entry point with an out IntPtr, for ProcessWow64Information, whose result is
        /// one pointer-sized value.
        /// </summary>
        [DllImport("ntdll.dll", EntryPoint = "NtQueryInformationProcess")]
        public static extern IntPtr NtQueryInformationProcessWOW(IntPtr processHandle, PROCESSINFOCLASS processInformationClass,
            out IntPtr processInformation, int processInformationLength, out uint returnLength);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr OpenProcess(ProcessAccessFlags desiredAccess, bool inheritHandle, int processId);

        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error report why a read failed; numberOfBytesRead
        /// tells how much was copied.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool ReadProcessMemory(IntPtr processHandle, IntPtr baseAddress, IntPtr buffer, IntPtr size, out IntPtr numberOfBytesRead);

        /// <summary>
        /// RtlMoveMemory copies length bytes and allows the source and destination ranges to
        /// overlap.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory")]
        public static extern void CopyMemory(IntPtr destination, IntPtr source, IntPtr length);

        /// <summary>
        /// Returns a Win32 error code, 0 on success. The properties receive the session's final
        /// figures, such as EventsLost.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, EntryPoint = "StopTraceW")]
        public static extern uint StopTrace(ulong sessionHandle, string sessionName, out EventTraceProperties properties);
    }

    /// <summary>
    /// EVENT_TRACE_PROPERTIES followed by room for the logger and log file names.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct EventTraceProperties
    {
        /// <summary>
        /// Characters in each name field; with the Unicode charset each field takes 2048 bytes.
        /// </summary>
        private const int MaxNameLength = 1024;

        public uint BufferSize;
        public uint ProviderId;
        public ulong HistoricalContext;
        public long TimeStamp;
        public Guid Guid;
        public uint ClientContext;
        public uint Flags;
        public uint BufferSizeKb;
        public uint MinimumBuffers;
        public uint MaximumBuffers;
        public uint MaximumFileSize;
        public uint LogFileMode;
        public uint FlushTimer;
        public uint EnableFlags;
        public int AgeLimit;
        public uint NumberOfBuffers;
        public uint FreeBuffers;
        public uint EventsLost;
        public uint BuffersWritten;
        public uint LogBuffersLost;
        public uint RealTimeBuffersLost;
        public IntPtr LoggerThreadId;
        /// <summary>
        /// Byte offsets from the start of the structure to the two name buffers, where the API
        /// reads and writes the names.
        /// </summary>
        public uint LogFileNameOffset;
        public uint LoggerNameOffset;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MaxNameLength)]
        public string LoggerName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MaxNameLength)]
        public string LogFileName;

        /// <summary>
        /// With initialize, sets the sizes and name offsets the API needs.
        /// </summary>
        public EventTraceProperties(bool initialize)
            : this()
        {
            if (initialize)
            {
                // The size includes the 2048 bytes of each name field, which tells the API how
                // much room follows the header.
                this.BufferSize = (uint)Marshal.SizeOf(typeof(EventTraceProperties));
                this.Flags = 0x00020000; // WNODE_FLAG_TRACED_GUID
                // OffsetOf measures the marshalled layout, which is the one the API sees, not the
                // managed one.
                this.LoggerNameOffset = (uint)Marshal.OffsetOf(typeof(EventTraceProperties), "LoggerName");
                this.LogFileNameOffset = (uint)Marshal.OffsetOf(typeof(EventTraceProperties), "LogFileName");
            }
        }
    }
}
