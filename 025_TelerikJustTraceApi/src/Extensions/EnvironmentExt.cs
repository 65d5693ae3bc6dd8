/*
 * Resolves the 32-bit Program Files and Common Program Files folders from environment variables,
 * whatever the bitness of the process.
 */
using System;

namespace Telerik.JustTrace.Api.Extensions
{
    public static class EnvironmentExt
    {
        public static string ProgramFilesx86()
        {
            // A 64-bit process, or a 32-bit one under WOW64 where PROCESSOR_ARCHITEW6432 is set,
            // reads the "(x86)" variable. On 32-bit Windows the plain variable already names the
            // x86 folder. The result is null if the variable is missing.
            if (8 == IntPtr.Size 
                || (!String.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"))))
            {
                return Environment.GetEnvironmentVariable("ProgramFiles(x86)");
            }
            return Environment.GetEnvironmentVariable("ProgramFiles");
        }

        public static string CommonProgamFilesx86
        {
            get
            {
                if (IntPtr.Size == 8 || !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432")))
                {
                    return Environment.GetEnvironmentVariable("CommonProgramFiles(x86)");
                }
 
                return Environment.GetEnvironmentVariable("CommonProgramFiles");
            }
        }
    }
}
