/*
 * Sends log messages to the Windows debug output; no file is kept, so Directory is null.
 */
using System.Runtime.InteropServices;

namespace Telerik.JustTrace.Util {
	public class DebugConsoleLogger : ILogger {
		[DllImport("kernel32.dll", EntryPoint = "OutputDebugString")]
		static extern void OutputDebugString(string lpOutputString);


		#region ILogger Members
		public bool Write(string source, string message, LogEntryType type, int eventId, int categoryId) {
			// Source, type and ids are dropped, and only the message plus a newline goes out.
			OutputDebugString(message + "\n");
			return true;
		}

		public void Flush() {
		}

		public string Directory {
			get { return null; }
		}
		#endregion
	}
}
