namespace Telerik.JustTrace.Util {
	/// <summary>
	/// The short call form used across the profiler API: no category id.
	/// </summary>
	public static class LoggerExtensions {
		public static bool Write(this ILogger logger, string source, string message, LogEntryType type, int eventId = 0) {
			return logger.Write(source, message, type, eventId, 0);
		}
	}
}
