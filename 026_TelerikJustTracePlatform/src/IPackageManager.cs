/*
 * Lists installed Windows Store apps and, by full package name, terminates their processes or
 * turns debugging on and off.
 */
using System;
using System.Collections.Generic;

namespace Telerik.JustTrace.Platform
{
    public interface IPackageManager
    {
        IEnumerable<IAppxInfo> GetAllWindowsStoreApps(string appxCacheFilepath);
        void TerminateWindowsStoreAppProcesses(string fullNamePackageId);
        /// <summary>
        /// Debugging takes a command line and a pointer to an environment block.
        /// </summary>
        void EnableWindowsStoreAppDebugging(string fullNamePackageId, string debugCommandLine, IntPtr enviroment);
        void DisableWindowsStoreAppDebugging(string fullNamePackageId);
    }
}
