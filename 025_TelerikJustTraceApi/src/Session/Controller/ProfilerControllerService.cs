/*
 * Hosts the IProfilerNotification service that profilers call into, and relays the session's
 * commands back out to them. Subscribe creates one IController per subscriber endpoint, keyed by
 * its address, and stores it before raising TargetReported; Unsubscribe removes it. The commands
 * copy the current subscribers under the lock, then call each controller outside it. They fold the
 * answers into one result or into error and success counts. The other notifications only turn
 * their arguments into events, and Dispose closes the host started in the constructor.
 */
namespace Telerik.JustTrace.Api.Session.Controller
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.ServiceModel;
    using Telerik.JustTrace.Api.Utilities;

    /// <summary>
    /// The session's end of the relay: profilers (through their command servers) subscribe
    /// here and report events; the session sends its commands to every subscribed profiler
    /// through one controller per subscriber endpoint.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class ProfilerControllerService : IProfilerNotification, IDisposable
    {
        /// <summary>
        /// Passed to the factory for each controller it creates.
        /// </summary>
        private readonly SessionConfiguration config;
        private readonly IProfilerControllerFactory factory;
        /// <summary>
        /// Keyed by subscriber endpoint address. The single service instance serves concurrent
        /// calls, so every access takes a lock on this dictionary.
        /// </summary>
        private readonly Dictionary<string, Subscriber> subscribers = new Dictionary<string, Subscriber>();
        private readonly ServiceHost host;

        public ProfilerControllerService(SessionConfiguration config, Uri serviceUri, IProfilerControllerFactory factory)
        {
            this.config = config;
            this.factory = factory;
            this.host = WcfServiceHelper.StartService(typeof(IProfilerNotification), this, serviceUri);
        }

        public event EventHandler<TargetReportedEventArgs> TargetReported;

        public event EventHandler<TargetMemorySnapshotCreatedEventArgs> TargetMemorySnapshotCreated;

        public event EventHandler<TargetProfilerLoadingSymbolsChangedEventArgs> TargetProfilerLoadingSymbolsChanged;

        public event EventHandler<WindowsStoreAppStartedEventArgs> WindowsStoreAppStarted;

        #region IProfilerNotification

        /// <summary>
        /// Stores the subscriber's controller, then raises TargetReported, so that its handlers can
        /// already send commands to it. Returns 1 when a handler refused the subscriber (another
        /// session or profiler), which is then dropped, 0 when it is kept. A subscriber already
        /// kept is not reported again.
        /// </summary>
        public int Subscribe(string subscriberEndPointAddress, int processId, Guid sessionId, Guid profilerGuid)
        {
            // An address that is already stored returns 0 at once, with no new controller and no
            // second TargetReported.
            lock (this.subscribers)
            {
                if (this.subscribers.ContainsKey(subscriberEndPointAddress))
                {
                    return 0;
                }
            }

            // Made outside the lock, so other notifications and commands are not held up while the
            // factory runs.
            var controller = this.factory.CreateController(this.config, new Uri(subscriberEndPointAddress));
            lock (this.subscribers)
            {
                // Stored before the event is raised, so commands sent by a handler already reach
                // this subscriber.
                this.subscribers[subscriberEndPointAddress] = new Subscriber(processId, controller);
            }

            // A handler may set DisableSubscriber on these args to refuse the subscriber.
            var args = new TargetReportedEventArgs(sessionId, processId, profilerGuid);
            // Copied to a local, so a handler removed on another thread between the check and the
            // call cannot lead to a call on null.
            var handler = this.TargetReported;
            if (handler != null)
            {
                handler(this, args);
            }

            // A refused subscriber is removed again, and the caller gets 1.
            if (args.DisableSubscriber)
            {
                this.Unsubscribe(subscriberEndPointAddress, processId, sessionId);
                return 1;
            }

            return 0;
        }

        public int Unsubscribe(string subscriberEndPointAddress, int processId, Guid sessionId)
        {
            lock (this.subscribers)
            {
                // Remove does nothing for an unknown address, so repeated or unmatched calls still
                // return 0.
                this.subscribers.Remove(subscriberEndPointAddress);
            }
            return 0;
        }

        public uint ProfilerLoadingSymbolsChanged(int processId, bool isLoadingSymbols)
        {
            var handler = this.TargetProfilerLoadingSymbolsChanged;
            if (handler != null)
            {
                handler(this, new TargetProfilerLoadingSymbolsChangedEventArgs(processId, isLoadingSymbols));
            }
            return 0;
        }

        public uint MemorySnapshotCreated(int processId)
        {
            var handler = this.TargetMemorySnapshotCreated;
            if (handler != null)
            {
                handler(this, new TargetMemorySnapshotCreatedEventArgs(processId));
            }
            return 0;
        }

        public int SubscribeLauncher(int processId)
        {
            // Nothing is stored for a launcher; the call always returns 0.
            return 0;
        }

        public int ReportWindowsStoreAppStarted(int windowsStoreAppProcessId, Guid sessionId, string appUserModelId)
        {
            var handler = this.WindowsStoreAppStarted;
            if (handler != null)
            {
                handler(this, new WindowsStoreAppStartedEventArgs(sessionId, windowsStoreAppProcessId, appUserModelId));
            }
            return 0;
        }

        #endregion

        #region Commands to the profilers

        public int EnableProfiler()
        {
            return FanOut(c => c.EnableProfiler());
        }

        public int DisableProfiler()
        {
            return FanOut(c => c.DisableProfiler());
        }

        public int InduceGC()
        {
            return FanOut(c => c.InduceGC());
        }

        /// <summary>
        /// Asks every subscribed profiler for a snapshot; each result of 0 counts as a success.
        /// </summary>
        public void GetSnapshot(bool isTerminateProfilee, out int errors, out int successes)
        {
            CountSnapshots(GetSubscribers(), isTerminateProfilee, out errors, out successes);
        }

        public void GetSnapshotForProcess(int processId, out int errors, out int successes)
        {
            // Only that process's subscribers are asked, and on this path the profilee is never
            // terminated.
            CountSnapshots(GetSubscribers().Where(s => s.ProcessId == processId), false, out errors, out successes);
        }

        #endregion

        public void Dispose()
        {
            try
            {
                // Close may throw when the host is faulted; Abort then tears it down without
                // waiting.
                this.host.Close();
            }
            catch (Exception)
            {
                this.host.Abort();
            }
        }

        private static void CountSnapshots(IEnumerable<Subscriber> targets, bool isTerminateProfilee, out int errors, out int successes)
        {
            errors = 0;
            successes = 0;
            // Example: answers 0, 0 and 3 give 2 successes and 1 error. No subscribers give 0 and
            // 0.
            foreach (var subscriber in targets)
            {
                if (subscriber.Controller.GetSnapshot(isTerminateProfilee) == 0)
                {
                    successes++;
                }
                else
                {
                    errors++;
                }
            }
        }

        /// <summary>
        /// 0 when every profiler answered 0, else the last non-zero answer.
        /// </summary>
        private int FanOut(Func<IController, int> command)
        {
            // Example: answers 0, 5 and 7 return 7, and the earlier 5 is lost. With no subscribers
            // the result is 0.
            int result = 0;
            // Iterates a copy, so the lock is not held during the remote calls, and subscribers
            // added meanwhile are not reached.
            foreach (var subscriber in GetSubscribers())
            {
                int hr = command(subscriber.Controller);
                if (hr != 0)
                {
                    result = hr;
                }
            }
            return result;
        }

        private List<Subscriber> GetSubscribers()
        {
            lock (this.subscribers)
            {
                // ToList copies the values inside the lock, so later Subscribe or Unsubscribe
                // calls do not change the list callers work on.
                return this.subscribers.Values.ToList();
            }
        }

        /// <summary>
        /// Pairs a subscriber's process id, which GetSnapshotForProcess filters on, with the
        /// controller that sends it commands.
        /// </summary>
        private class Subscriber
        {
            public Subscriber(int processId, IController controller)
            {
                this.ProcessId = processId;
                this.Controller = controller;
            }

            public int ProcessId { get; private set; }

            public IController Controller { get; private set; }
        }
    }
}
