/*
 * Writes a dump of process processId into the session working directory through
 * JustTraceDumpHelper and returns its path; inheriting DumpReader lets the same object read that
 * dump afterwards.
 */
using System;
using Telerik.JustTrace.Util;
using System.IO;

namespace Telerik.JustTrace.Api.Session.Profilers
{
    class DumpCreator : DumpReader
    {
        private readonly SessionConfiguration config;
        internal DumpCreator(int processId, SessionConfiguration config)
            : base(processId, config.WorkingDirectory)
        {
            this.config = config;
        }

        internal string CreateDump(TimeSpan timeout)
        {
            // A random name with its extension replaced, e.g. ab12cd34.xyz becomes ab12cd34.dmp.
            string tempFile = Path.GetFileNameWithoutExtension(Path.GetRandomFileName()) + ".dmp";
            string filePath = Path.Combine(config.WorkingDirectory, tempFile);
            JustTraceDumpHelper.ExecuteJustTraceDump(string.Format(@"{0} ""{1}""", this.processId, filePath), timeout);

            return filePath;
        }
    }
}
