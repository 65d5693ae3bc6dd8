/*
 * Contract for loggers: write one entry, flush buffered output, and report the log directory.
 */
namespace Telerik.JustTrace.Util {
	public interface ILogger {
		bool Write(string source, string message, LogEntryType type, int eventId, int categoryId);

		void Flush();

		string Directory { get; }
	}
}
