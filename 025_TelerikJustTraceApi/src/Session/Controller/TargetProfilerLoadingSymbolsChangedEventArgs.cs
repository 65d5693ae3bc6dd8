/*
 * Event data reporting, for one process ID, whether the profiler is loading symbols. Both values
 * are fixed at construction and exposed through read-only properties.
 */
using System;

namespace Telerik.JustTrace.Api.Session.Controller
{
    public class TargetProfilerLoadingSymbolsChangedEventArgs : EventArgs
    {
        readonly int processId;
        readonly bool isLoadingSymbols;

        public TargetProfilerLoadingSymbolsChangedEventArgs(int processId, bool isLoadingSymbols)
        {
            this.processId = processId;
            this.isLoadingSymbols = isLoadingSymbols;
        }

        public bool IsLoadingSymbols
        {
            get { return this.isLoadingSymbols; }
        }

        public int ProcessId
        {
            get { return this.processId; }
        }
    }
}
