/*
 * Tests the profiler's LoggerFactory and Hasher. The first Get() in a fresh AppDomain removes logs
 * named after ended processes and logs with non-numeric names, and keeps logs of running
 * processes. Get() and Get(0) share one file logger, while other ids give a new debug logger on
 * each call. Hasher results are checked against a value computed by hand.
 */
using System;
using System.Diagnostics;
using System.IO;
using Telerik.JustTrace.Util;
using Xunit;

namespace Profiler.Tests.Part007
{
    public class UtilTests
    {
        [Fact]
        public void FirstGetDeletesLogsOfEndedProcessesAndStrayNames()
        {
            // LoggerFactory keeps its file logger for the life of the AppDomain, so a fresh domain sees the first Get().
            var domain = AppDomain.CreateDomain("logger", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // The static method runs inside the new domain and hands its result back as a
                // string through SetData.
                domain.DoCallBack(CreateStaleLogsThenGetLogger);
                // The four values are: the folder exists, the dead pid's log is gone, the
                // non-numeric log is gone, and the running pid's log is kept.
                Assert.Equal("True False False True", domain.GetData("result"));
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        private static void CreateStaleLogsThenGetLogger()
        {
            string dir = LoggerFactory.GetLogFilesDirectory();
            Directory.CreateDirectory(dir);
            // 999999 is used as a pid with no running process, and notapid cannot be read as a pid
            // at all.
            string dead = Path.Combine(dir, "999999.log"), named = Path.Combine(dir, "notapid.log");
            string alive = Path.Combine(dir, "1.log"); // process 1 always runs
            File.WriteAllText(dead, "x");
            File.WriteAllText(named, "x");
            File.WriteAllText(alive, "x");
            LoggerFactory.Get();
            AppDomain.CurrentDomain.SetData("result", string.Join(" ", Directory.Exists(dir), File.Exists(dead), File.Exists(named), File.Exists(alive)));
        }

        [Fact]
        public void GetGivesTheSharedFileLoggerWritingIntoTheLogFolder()
        {
            var logger = LoggerFactory.Get();
            Assert.Same(logger, LoggerFactory.Get(0));
            Assert.NotNull(logger.Directory);
            Assert.True(logger.Write("test", "entry written by the test", LogEntryType.Information, 0, 0));
            logger.Flush();
            // The file is named after this process's id, the same pid naming the cleanup test
            // relies on.
            var file = Path.Combine(logger.Directory, Process.GetCurrentProcess().Id + ".log");
            // FileShare.ReadWrite lets the open succeed even while the logger still has the file
            // open for writing.
            using (var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                Assert.Contains("entry written by the test", reader.ReadToEnd());
        }

        [Fact]
        public void GetWithAnotherIdGivesANewDebugLogger()
        {
            var first = LoggerFactory.Get(1);
            Assert.IsType<DebugConsoleLogger>(first);
            // Each call with id 1 builds a new instance.
            Assert.NotSame(first, LoggerFactory.Get(1));
            Assert.Null(first.Directory);
        }

        [Fact]
        public void HasherMultipliesThenXorsAndHashesNullAsZero()
        {
            // Under unchecked uint arithmetic the product wraps to 32 bits, and because * binds
            // tighter than ^, the expected value is that wrapped product xor 7.
            int expected = unchecked((int)(16777619u * 2166136261u ^ 7u));
            Assert.Equal(expected, (int)new Hasher(2166136261u).Hash(7));
            // A null reference hashes the same as the integer 0.
            Assert.Equal((int)new Hasher(5).Hash(0), (int)new Hasher(5).Hash<string>(null));
            // Any other value is hashed through its GetHashCode.
            Assert.Equal((int)new Hasher(5).Hash("a".GetHashCode()), (int)new Hasher(5).Hash("a"));
        }
    }
}
