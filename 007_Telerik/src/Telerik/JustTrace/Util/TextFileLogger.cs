/*
 * Writes log lines to a file that it creates or truncates, letting other processes read it while
 * it is open; each message gets a local timestamp and is written under a lock.
 */
using System;
using System.IO;

namespace Telerik.JustTrace.Util {
	class TextFileLogger : ILogger {

		readonly StreamWriter writer;
		readonly object sync = new object();

		public TextFileLogger(string fileName) {
			var stream = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.Read);
			writer = new StreamWriter(stream);

			Directory = Path.GetDirectoryName(fileName);
		}


		#region ILogger Members

		public bool Write(string source, string message, LogEntryType type, int eventId, int categoryId) {
			if(writer != null) {
				lock(sync) {
					var formattedMessage = string.Format("{0:yyyy-MM-dd HH:mm:ss}: {1}", DateTime.Now, message);
					writer.WriteLine(formattedMessage);
					// Flushing after each line keeps the file current for readers, so Flush seldom
					// has anything left to write.
					writer.Flush();
				}
			}
			return true;
		}

		public void Flush() {
			if(writer != null) {
				lock(sync) {
					writer.Flush();
				}
			}
		}

		public string Directory { get; private set; }
		#endregion
	}
}
