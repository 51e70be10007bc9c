/*
 * Appends timestamped, leveled lines to one log file, but only while the current time is before
 * LoggingEnabledUntil; otherwise Write returns without touching the disk. Every Trace overload
 * builds its message text and hands it to Write, which holds the shared lock so that lines from
 * different threads do not interleave. Indent and Unindent change a shared depth that prefixes
 * each line with two spaces per level. I/O and access errors while writing drop the line instead
 * of reaching the caller.
 */
using System;
using System.IO;

namespace LanbeTro
{
    /// <summary>
    /// The program's trace log. A line is written to the log file only while logging is switched
    /// on (MainWindow.LoggingRegistrySet sets LoggingEnabledUntil), and only until that time.
    /// </summary>
    public static class GarlanixTracer
    {
        /// <summary>
        /// Guards both the indent depth and the file append, so each line is written whole with the
        /// depth current at that moment.
        /// </summary>
        private static readonly object _lock = new object();
        private static int _indentLevel;

        /// <summary>
        /// Folder that holds the log file.
        /// </summary>
        public static string LogFolder { get; set; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "FenleRix", "Logs");

        /// <summary>
        /// Logging is on until this time; DateTime.MinValue means off.
        /// </summary>
        public static DateTime LoggingEnabledUntil { get; set; } = DateTime.MinValue;

        /// <summary>
        /// Uses local time: with LoggingEnabledUntil at 14:00, lines are written until just before
        /// 14:00. The MinValue default is never later than now, so logging starts off.
        /// </summary>
        public static bool IsLoggingEnabled => DateTime.Now < LoggingEnabledUntil;

        public static string LogFilePath => Path.Combine(LogFolder, "FenleRixUI.log");

        public static void TraceInformation(string message) => Write("INFO", message);

        public static void TraceInformation(string format, params object[] args) => Write("INFO", string.Format(format, args));

        public static void TraceWarning(string message) => Write("WARN", message);

        public static void TraceWarning(string format, params object[] args) => Write("WARN", string.Format(format, args));

        public static void TraceError(string message) => Write("ERROR", message);

        public static void TraceError(string format, params object[] args) => Write("ERROR", string.Format(format, args));

        public static void TraceException(Exception e) => Write("ERROR", e?.ToString());

        public static void Indent()
        {
            lock (_lock)
            {
                _indentLevel++;
            }
        }

        public static void Unindent()
        {
            lock (_lock)
            {
                // Clamped at zero, so an unmatched Unindent cannot make the depth negative, which
                // would make new string(' ', ...) throw in Write.
                if (_indentLevel > 0)
                {
                    _indentLevel--;
                }
            }
        }

        private static void Write(string level, string message)
        {
            // Checked before taking the lock, so with logging off no lock is taken and no file is
            // touched.
            if (!IsLoggingEnabled)
            {
                return;
            }

            lock (_lock)
            {
                // Only IOException and UnauthorizedAccessException are swallowed, so a locked or
                // read-only log file loses the line; any other exception reaches the caller.
                try
                {
                    // Called on every write, so the folder is recreated if it was deleted or if
                    // LogFolder was changed.
                    Directory.CreateDirectory(LogFolder);
                    // At depth 2 the message gets four leading spaces after the level tag.
                    File.AppendAllText(LogFilePath,
                        $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {new string(' ', 2 * _indentLevel)}{message}{Environment.NewLine}");
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }
    }
}
