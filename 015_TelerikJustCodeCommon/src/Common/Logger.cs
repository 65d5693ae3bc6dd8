/*
 * Sends every log call through Write, which prefixes "log " and a level word and passes the line
 * to Trace.WriteLine. The line reaches only the trace listeners that are attached.
 */
using System;
using System.Diagnostics;
using System.Globalization;

namespace Telerik.JustCode.Common
{
    /// <summary>
    /// Writes the extension's log lines to the trace listeners as "log &lt;level&gt;: text".
    /// Verbose lines are written only while verbose logging is on.
    /// </summary>
    public static class Logger
    {
        public static bool IsVerboseLoggingEnabled { get; set; }

        /// <summary>
        /// exception.ToString() includes the type, the message and the stack trace.
        /// </summary>
        public static void LogException(Exception exception)
        {
            Write("error", exception.ToString());
        }

        public static void LogException(Exception exception, string message)
        {
            // Concatenation calls the exception's ToString, so the line holds the message, a colon
            // and the full exception text.
            Write("error", message + ": " + exception);
        }

        public static void LogMessage(string message)
        {
            Write("info", message);
        }

        public static void LogSilently(string message)
        {
            Write("silent", message);
        }

        public static void LogSilently(Exception exception)
        {
            Write("silent", exception.ToString());
        }

        public static void LogSilently(Exception exception, string message)
        {
            Write("silent", message + ": " + exception);
        }

        /// <summary>
        /// The flag is checked first, so the line is not even built while verbose logging is off.
        /// </summary>
        public static void LogVerbose(string className, string methodName, string message)
        {
            if (IsVerboseLoggingEnabled)
            {
                Write("verbose", className + "." + methodName + ": " + message);
            }
        }

        public static void LogError(string format, params object[] args)
        {
            // Formatted with the invariant culture, so LogError("{0} of {1}", 3, 4) writes "log
            // error: 3 of 4" whatever the user's locale.
            Write("error", string.Format(CultureInfo.InvariantCulture, format, args));
        }

        private static void Write(string level, string text)
        {
            Trace.WriteLine("log " + level + ": " + text);
        }
    }
}
