// STAND-IN: the Windows 8 platform module that PackageManagerFactory loads by name. The real one
// asks Windows for the installed Store apps and drives their package debugging; no Store app exists
// here, so the list is empty and each package operation is only written to stderr.
using System;
using System.Collections.Generic;

namespace Telerik.JustTrace.Platform.Windows8
{
    public class PackageManager : IPackageManager
    {
        public IEnumerable<IAppxInfo> GetAllWindowsStoreApps(string appxCacheFilepath)
        {
            return new IAppxInfo[0];
        }

        public void TerminateWindowsStoreAppProcesses(string fullNamePackageId)
        {
            Console.Error.WriteLine("[platform-windows8] TerminateWindowsStoreAppProcesses " + fullNamePackageId);
        }

        public void EnableWindowsStoreAppDebugging(string fullNamePackageId, string debugCommandLine, IntPtr enviroment)
        {
            Console.Error.WriteLine("[platform-windows8] EnableWindowsStoreAppDebugging " + fullNamePackageId + " " + debugCommandLine);
        }

        public void DisableWindowsStoreAppDebugging(string fullNamePackageId)
        {
            Console.Error.WriteLine("[platform-windows8] DisableWindowsStoreAppDebugging " + fullNamePackageId);
        }
    }
}
