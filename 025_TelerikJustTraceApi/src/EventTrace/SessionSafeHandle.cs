/*
 * SafeHandle wrapper that stops an ETW trace session by its ulong handle and logger name when the
 * handle is released.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Telerik.JustTrace.Api.Interop;

namespace Telerik.JustTrace.Api.EventTrace
{
    internal sealed class SessionSafeHandle : SafeHandle
    {
        private readonly ulong sessionHandle;
        private readonly string loggerName;

        /// <summary>
        /// The base handle stays IntPtr.Zero and the real session handle lives in the ulong field.
        /// That is why IsInvalid tests the field, treating 0 as invalid so that no release is
        /// attempted.
        /// </summary>
        public SessionSafeHandle(ulong sessionHandle, string loggerName)
            : base(IntPtr.Zero, true)
        {
            this.sessionHandle = sessionHandle;
            this.loggerName = loggerName;
        }

        public override bool IsInvalid
        {
            get { return this.sessionHandle == 0; }
        }

        /// <summary>
        /// Passes a freshly built EventTraceProperties to StopTrace, along with the stored handle
        /// and logger name.
        /// </summary>
        protected override bool ReleaseHandle()
        {
            var tempTraceProps = new EventTraceProperties(true);
            var retValue = NativeMethods.StopTrace(this.sessionHandle, this.loggerName, out tempTraceProps);
            return retValue != 0;
        }
    }
}
