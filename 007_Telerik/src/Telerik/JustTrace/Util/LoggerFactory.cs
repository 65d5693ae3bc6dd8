/*
 * Id 0 returns one shared text-file logger, created on first use; any other id, or a failure while
 * creating that logger, returns a new debug-output logger. Before the file logger is built, stale
 * logs are cleared, and then it writes to a file named after the process id in the temp JustTrace
 * folder.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Telerik.JustTrace.Util {
	public static class LoggerFactory {
		private static TextFileLogger textFileLogger;

		public static ILogger Get() {
			return Get(0);
		}

		public static ILogger Get(int loggerId) {
			switch(loggerId) {
				case 0: try {
					if(textFileLogger == null) {
						textFileLogger = CreateTextFileLogger();
					}
					return textFileLogger;
				} catch {
					goto default;
				}
				default: return new DebugConsoleLogger();
			}
		}

		public static string GetLogFilesDirectory() {
			return Path.Combine(Path.GetTempPath(), string.Format("Telerik\\JustTrace"));
		}

		private static TextFileLogger CreateTextFileLogger() {
			string logDir = GetLogFilesDirectory();
			Directory.CreateDirectory(logDir);
			foreach(var logFile in Directory.EnumerateFiles(logDir, "*.log")) {
				bool ok = false;
				try {
					int pid;
					var nameParts = Path.GetFileNameWithoutExtension(logFile).Split('.');
					// For 1234.log or 1234.x.log, 1234 is checked. GetProcessById throws for an id
					// with no running process, which leaves ok false, so that file is deleted, as
					// is any file whose name doesn't parse.
					if(int.TryParse(nameParts[0], out pid)) {
						using(var _ = Process.GetProcessById(pid))
							ok = true;
					}
				} catch {
				} finally {
					if(!ok) {
						try {
							File.Delete(logFile);
						} catch {
						}
					}
				}
			}
			return new TextFileLogger(Path.Combine(logDir, string.Format("{0}.log", Process.GetCurrentProcess().Id)));
		}
	}
}
