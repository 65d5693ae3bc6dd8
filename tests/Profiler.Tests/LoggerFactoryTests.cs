using System.Diagnostics;
using System.IO;
using Telerik.JustTrace.Util;
using Xunit;

namespace Profiler.Tests
{
    public class LoggerFactoryTests
    {
        [Fact]
        public void GetGivesTheSharedFileLoggerWritingIntoTheLogFolder()
        {
            var logger = LoggerFactory.Get();
            Assert.Same(logger, LoggerFactory.Get(0));
            Assert.NotNull(logger.Directory);
            Assert.True(logger.Write("test", "entry written by the test", LogEntryType.Information, 0, 0));
            logger.Flush();
            var file = Path.Combine(logger.Directory, Process.GetCurrentProcess().Id + ".log");
            using (var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                Assert.Contains("entry written by the test", reader.ReadToEnd());
        }

        [Fact]
        public void GetWithAnotherIdGivesANewDebugLogger()
        {
            var first = LoggerFactory.Get(1);
            Assert.IsType<DebugConsoleLogger>(first);
            Assert.NotSame(first, LoggerFactory.Get(1));
            Assert.Null(first.Directory);
        }
    }
}
