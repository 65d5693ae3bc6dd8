/*
 * Tests that UIThreadHelper and UIThreadScheduler target the thread whose synchronization context
 * was captured. UIThread is a SynchronizationContext backed by a dedicated thread that drains a
 * blocking queue of actions. Send queues a call and blocks until it has run, Run wraps Send to
 * return a result, and Dispose completes the queue and joins the thread.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Telerik.JustCode.Common;
using Xunit;

namespace Extension.Tests.Part015
{
    public class UIThreadTests
    {
        [Fact]
        public void UIThreadTasksRunOnTheCapturedContextsThread()
        {
            using (var ui = new UIThread())
            {
                try
                {
                    // Initialize runs on the UI thread, where SynchronizationContext.Current is
                    // that UIThread, so the helper captures it.
                    ui.Run(() => UIThreadHelper.Initialize(SynchronizationContext.Current));

                    var task = Task.Factory.StartNew(() => Thread.CurrentThread.ManagedThreadId, CancellationToken.None, TaskCreationOptions.None, UIThreadScheduler.Instance);

                    // The test's own thread is not the captured thread, so access is denied here
                    // but granted inside ui.Run below.
                    Assert.False(UIThreadHelper.CheckAccess());
                    Assert.Equal(ui.ThreadId, task.Result);
                    Assert.True(ui.Run(UIThreadHelper.CheckAccess));
                }
                finally
                {
                    // The helper is static, so the captured context is cleared before the UI
                    // thread is disposed.
                    UIThreadHelper.Initialize(null);
                }
            }
        }

        /// <summary>A thread that runs what is sent to it, as a UI thread's message loop does.</summary>
        private sealed class UIThread : SynchronizationContext, IDisposable
        {
            private readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
            private readonly Thread thread;

            public UIThread()
            {
                this.thread = new Thread(() =>
                {
                    // Installs this context on its own thread so work running there sees it as
                    // SynchronizationContext.Current.
                    SetSynchronizationContext(this);
                    // GetConsumingEnumerable blocks while the queue is empty and ends once
                    // CompleteAdding was called and every queued action has run.
                    foreach (var action in this.work.GetConsumingEnumerable())
                    {
                        action();
                    }
                });
                this.thread.Start();
            }

            public int ThreadId
            {
                get { return this.thread.ManagedThreadId; }
            }

            public T Run<T>(Func<T> function)
            {
                T result = default(T);
                // Send returns only after the callback has run, so the result written by the
                // closure is set before it is read.
                this.Send(_ => result = function(), null);
                return result;
            }

            public void Run(Action action)
            {
                this.Send(_ => action(), null);
            }

            public override void Send(SendOrPostCallback callback, object state)
            {
                using (var done = new ManualResetEventSlim())
                {
                    // The event is set only after the callback finishes, so Wait holds the caller
                    // until the action has run on the UI thread.
                    this.work.Add(() => { callback(state); done.Set(); });
                    done.Wait();
                }
            }

            public void Dispose()
            {
                // CompleteAdding lets the loop run what is left and exit; Join waits for that
                // before Dispose returns.
                this.work.CompleteAdding();
                this.thread.Join();
            }
        }
    }
}
