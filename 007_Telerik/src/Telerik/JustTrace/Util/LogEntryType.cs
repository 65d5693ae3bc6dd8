/*
 * Severity categories that a caller passes with each entry to ILogger.Write.
 */
namespace Telerik.JustTrace.Util {
	public enum LogEntryType {
		Information,
		Warning,
		Error,
		Info,
		Critical
	}
}
