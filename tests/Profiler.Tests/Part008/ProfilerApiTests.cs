/*
 * Checks that the profiler API's controllers reach the native library through P/Invoke. In the
 * test process the library loads, and a snapshot call raises the counter the library exports. In a
 * separate domain whose folder lacks the library, calls throw ProfilerNotAttachedException
 * wrapping DllNotFoundException, unless the no-throw forms are used.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Telerik.JustTrace.Profiler.Api;
using Xunit;

namespace Profiler.Tests.Part008
{
    public class ProfilerApiTests
    {
        [DllImport("Telerik.JustTrace.CoreProfilers.dll")]
        private static extern int StandInSnapshotCount();

        [Fact]
        public void CallsReachTheProfilerLibrary()
        {
            PerformanceController.IsProfilerEnabled = true;
            Assert.True(PerformanceController.IsProfilerEnabled);
            // Setting the NoThrow property also changes what IsProfilerEnabled reads back.
            PerformanceController.IsProfilerEnabledNoThrow = false;
            Assert.False(PerformanceController.IsProfilerEnabled);

            // The counter is read from the library itself, and GetSnapshot must raise it by
            // exactly one.
            int before = StandInSnapshotCount();
            MemoryController.GetSnapshot();
            Assert.Equal(before + 1, StandInSnapshotCount());

            // The library is reached by P/Invoke but not found by GetModuleHandle: not attached.
            Assert.False(MemoryController.IsProfilerAttached);
        }

        [Fact]
        public void WithoutTheLibraryCallsThrowProfilerNotAttached()
        {
            // A domain whose base folder holds the API and this assembly but not the library.
            string dir = Path.Combine(Path.GetTempPath(), "no-profiler-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // Only these three assemblies are copied, so the new domain can resolve the API and
            // the test code but not the native library.
            foreach (var assembly in new[] { typeof(MemoryController).Assembly, typeof(ProfilerApiTests).Assembly, typeof(Assert).Assembly })
                File.Copy(assembly.Location, Path.Combine(dir, Path.GetFileName(assembly.Location)));
            var domain = AppDomain.CreateDomain("no-profiler", null, new AppDomainSetup { ApplicationBase = dir });
            try
            {
                domain.DoCallBack(CallWithoutLibrary);
                Assert.Equal("ProfilerNotAttachedException DllNotFoundException False ok", domain.GetData("result"));
            }
            finally
            {
                AppDomain.Unload(domain);
                Directory.Delete(dir, true);
            }
        }

        private static void CallWithoutLibrary()
        {
            string thrown = "none", inner = "none";
            try
            {
                MemoryController.GetSnapshot();
            }
            catch (ProfilerNotAttachedException e)
            {
                thrown = e.GetType().Name;
                // The inner exception's type records why the library could not be reached.
                inner = e.InnerException.GetType().Name;
            }
            // Neither the NoThrow property nor GetSnapshot with throwOnError false throws here;
            // reaching "ok" in the result shows this.
            bool enabled = PerformanceController.IsProfilerEnabledNoThrow;
            MemoryController.GetSnapshot(throwOnError: false);
            AppDomain.CurrentDomain.SetData("result", string.Join(" ", thrown, inner, enabled, "ok"));
        }
    }
}
