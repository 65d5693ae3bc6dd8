/*
 * Tests ProfilerControllerService with a fake controller factory that returns a fixed answer code
 * for each endpoint address. The first test subscribes endpoints and records every TargetReported
 * call. It then checks how a command sent to all subscribers counts errors and successes, how a
 * per-process command reaches only one subscriber, what unsubscribing changes, and how a snapshot
 * notice from a profilee is raised as an event. The second test sets the binding-type environment
 * variable to a type that is not a binding, expects construction to throw, and restores the
 * variable afterwards.
 */
using System;
using System.Collections.Generic;
using Telerik.JustTrace.Api.Session;
using Telerik.JustTrace.Api.Session.Controller;
using Telerik.JustTrace.Api.Session.Profilers;
using Telerik.JustTrace.Api.Utilities;
using Xunit;

namespace Profiler.Tests.Part025
{
    public class ControllerServiceTests
    {
        /// <summary>
        /// Controllers whose answers are set per subscriber endpoint.
        /// </summary>
        private class AnswerFactory : IProfilerControllerFactory
        {
            /// <summary>
            /// Keyed by the full endpoint string. CreateController indexes it directly, so an
            /// endpoint with no entry throws KeyNotFoundException; entries must exist before
            /// Subscribe creates the controller.
            /// </summary>
            public readonly Dictionary<string, int> Answers = new Dictionary<string, int>();

            public IController CreateController(SessionConfiguration config, Uri serverAddress)
            {
                return new Answering(this.Answers[serverAddress.ToString()]);
            }
        }

        /// <summary>
        /// Every command returns the same code, so the test can tell from the tallies which
        /// subscriber answered.
        /// </summary>
        private class Answering : IController
        {
            private readonly int answer;
            public Answering(int answer) { this.answer = answer; }
            public int EnableProfiler() { return answer; }
            public int DisableProfiler() { return answer; }
            public int GetSnapshot(bool isTerminateProfilee) { return answer; }
            public int InduceGC() { return answer; }
            public int TerminateProcess() { return answer; }
        }

        [Fact]
        public void SubscribersGetTheCommandsAndTheirAnswersAreCounted()
        {
            var factory = new AnswerFactory();
            var config = new SessionConfiguration { ProfilerGuid = ProfilerFactory.MemoryProfilerGuid, ControllerSvcEndPoint = NetworkHelper.GetAvailableEndPoint() };
            using (var service = new ProfilerControllerService(config, new Uri(config.ControllerSvcEndPoint), factory))
            {
                var reported = new List<int>();
                // Every report is recorded, including rejected ones; a subscriber whose session id
                // differs from the configured one is disabled and not kept.
                service.TargetReported += (s, e) => { reported.Add(e.ProcessId); e.DisableSubscriber = e.SessionId != config.SessionId; };
                factory.Answers["net.pipe://localhost/a"] = 0;
                factory.Answers["net.pipe://localhost/b"] = 5;

                // The random session id makes the handler disable this subscriber, and Subscribe
                // returns 1; the accepted subscribers return 0.
                Assert.Equal(1, service.Subscribe("net.pipe://localhost/a", 10, Guid.NewGuid(), config.ProfilerGuid));
                Assert.Equal(0, service.Subscribe("net.pipe://localhost/a", 10, config.SessionId, config.ProfilerGuid));
                Assert.Equal(0, service.Subscribe("net.pipe://localhost/b", 20, config.SessionId, config.ProfilerGuid));
                // Process 10 appears twice because the rejected first call was still reported.
                Assert.Equal(new[] { 10, 10, 20 }, reported);

                int errors, successes;
                // Both kept subscribers are asked: endpoint a answers 0 and counts as a success,
                // endpoint b answers 5 and counts as an error, giving 1 and 1.
                service.GetSnapshot(false, out errors, out successes);
                Assert.Equal(1, errors);
                Assert.Equal(1, successes);
                // Only process 10, on endpoint a, is asked, so there are no errors.
                service.GetSnapshotForProcess(10, out errors, out successes);
                Assert.Equal(0, errors);
                Assert.Equal(1, successes);
                // With both subscribers kept, EnableProfiler returns 5, the nonzero answer of
                // endpoint b.
                Assert.Equal(5, service.EnableProfiler());

                Assert.Equal(0, service.Unsubscribe("net.pipe://localhost/b", 20, config.SessionId));
                // Once b is unsubscribed only a answers, so InduceGC returns 0.
                Assert.Equal(0, service.InduceGC());

                int snapshotOf = 0;
                service.TargetMemorySnapshotCreated += (s, e) => snapshotOf = e.ProcessId;
                // The notice returns 0 and raises TargetMemorySnapshotCreated with the profilee's
                // process id.
                Assert.Equal(0u, service.MemorySnapshotCreated(10));
                Assert.Equal(10, snapshotOf);
            }
        }

        [Fact]
        public void ABindingThatCannotBeMadeFailsOnTheCallersThread()
        {
            // PIPE_BINDING_TYPE naming no pipe binding: the failure on the host thread reaches the caller.
            var config = new SessionConfiguration { ProfilerGuid = ProfilerFactory.MemoryProfilerGuid, ControllerSvcEndPoint = NetworkHelper.GetAvailableEndPoint() };
            // The previous value is kept so the finally block can restore it; other tests in the
            // process read the same variable.
            string saved = Environment.GetEnvironmentVariable(BindingFactory.BindingTypeVariable);
            // Names Uri, a type that is not a binding, so building the host binding must fail.
            Environment.SetEnvironmentVariable(BindingFactory.BindingTypeVariable, typeof(Uri).AssemblyQualifiedName);
            try
            {
                Assert.Throws<InvalidOperationException>(() => new ProfilerControllerService(config, new Uri(config.ControllerSvcEndPoint), new AnswerFactory()));
            }
            finally
            {
                Environment.SetEnvironmentVariable(BindingFactory.BindingTypeVariable, saved);
            }
        }
    }
}
