/*
 * Checks NetworkHelper's endpoint strings, its scheme checks and its default ports. It then checks
 * that DefaultProfilerControllerFactory picks the controller class from the configured profiler
 * Guid. Finally it checks which codes those controllers return when no profiler listens at the
 * address.
 */
using System;
using System.Linq;
using System.ServiceModel;
using Telerik.JustTrace.Api.Session;
using Telerik.JustTrace.Api.Session.Controller;
using Telerik.JustTrace.Api.Session.Profilers;
using Telerik.JustTrace.Api.Utilities;
using Xunit;

namespace Profiler.Tests.Part025
{
    public class ControllerTests
    {
        /// <summary>
        /// Each configuration gets a fresh available endpoint, so the calls in a test do not share
        /// one.
        /// </summary>
        private static SessionConfiguration Config(Guid profiler)
        {
            return new SessionConfiguration { ProfilerGuid = profiler, ControllerSvcEndPoint = NetworkHelper.GetAvailableEndPoint() };
        }

        [Fact]
        public void EndPointFormsAndDefaultPorts()
        {
            var id = Guid.NewGuid();
            // The named-pipe endpoint is the Guid placed under the JustTrace path.
            Assert.Equal("net.pipe://localhost/JustTrace/" + id, NetworkHelper.CreateEndPoint(id));
            // A TCP endpoint uses the given host name and a port number.
            Assert.StartsWith("net.tcp://host:", NetworkHelper.GetAvailableEndPoint(TransportScheme.Tcp, true, "host"));
            Assert.StartsWith("http://localhost/JustTrace/", NetworkHelper.GetAvailableEndPoint(TransportScheme.Http));
            // A TransportScheme value outside the enum throws ArgumentException.
            Assert.Throws<ArgumentException>(() => NetworkHelper.GetAvailableEndPoint((TransportScheme)99));
            // Upper-case "HTTPS" still maps to 443, so the scheme lookup ignores case.
            Assert.Equal(443, NetworkHelper.GetDefaultPort("HTTPS"));
            // The named-pipe scheme has no port, so the result is null.
            Assert.Null(NetworkHelper.GetDefaultPort("net.pipe"));
        }

        [Fact]
        public void FactoryMakesTheControllerOfTheConfiguredProfiler()
        {
            var uri = new Uri(NetworkHelper.GetAvailableEndPoint());
            var factory = DefaultProfilerControllerFactory.Instance;
            Assert.IsType<MemoryProfilerController>(factory.CreateController(Config(ProfilerFactory.MemoryProfilerGuid), uri));
            Assert.IsType<TracingProfilerController>(factory.CreateController(Config(ProfilerFactory.TracingProfilerGuid), uri));
            Assert.IsType<SamplingProfilerController>(factory.CreateController(Config(ProfilerFactory.SamplingProfilerGuid), uri));
            Assert.IsType<WorkstationProfilerController>(factory.CreateController(Config(ProfilerFactory.WorkstationProfilerGuid), uri));
            // A profiler Guid the factory does not know throws InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => factory.CreateController(Config(Guid.NewGuid()), uri));
        }

        [Fact]
        public void ControllersReportFailureWhenNoProfilerListens()
        {
            // A fresh endpoint that nothing listens on, so every command fails to reach a
            // profiler.
            var uri = new Uri(NetworkHelper.GetAvailableEndPoint());
            var factory = DefaultProfilerControllerFactory.Instance;
            var memory = factory.CreateController(Config(ProfilerFactory.MemoryProfilerGuid), uri);
            // For the memory controller the code depends on the command: snapshot and GC return 1,
            // enable returns 0 and terminate returns -1.
            Assert.Equal(1, memory.GetSnapshot(false));
            Assert.Equal(1, memory.InduceGC());
            Assert.Equal(0, memory.EnableProfiler());
            Assert.Equal(-1, memory.TerminateProcess());
            Assert.Equal(1, factory.CreateController(Config(ProfilerFactory.SamplingProfilerGuid), uri).GetSnapshot(false));
            Assert.Equal(1, factory.CreateController(Config(ProfilerFactory.WorkstationProfilerGuid), uri).EnableProfiler());
            // The workstation controller returns 1 from EnableProfiler, but its snapshot call
            // throws instead of returning a code.
            Assert.ThrowsAny<Exception>(() => factory.CreateController(Config(ProfilerFactory.WorkstationProfilerGuid), uri).GetSnapshot(false));
        }
    }
}
