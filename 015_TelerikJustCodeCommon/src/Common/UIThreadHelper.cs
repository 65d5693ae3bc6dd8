using System;
using System.Threading;

namespace Telerik.JustCode.Common
{
    /// <summary>
    /// Runs work on the UI thread through the synchronization context that the start captures.
    /// With no context captured, the calling thread counts as the UI thread.
    /// </summary>
    public static class UIThreadHelper
    {
        private static SynchronizationContext context;
        private static int uiThreadId;

        public static void Initialize(SynchronizationContext uiContext)
        {
            context = uiContext;
            uiThreadId = Thread.CurrentThread.ManagedThreadId;
        }

        public static bool CheckAccess()
        {
            return context == null || Thread.CurrentThread.ManagedThreadId == uiThreadId;
        }

        public static void Invoke(Action action)
        {
            if (CheckAccess())
            {
                action();
            }
            else
            {
                context.Send(_ => action(), null);
            }
        }
    }
}
