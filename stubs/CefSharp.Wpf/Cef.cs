// Stand-in for the embedded Chromium browser's process-wide entry points (CefSharp.Cef and its
// settings), which no registry serves here. It keeps the settings and whether the browser was
// initialized; there is no browser engine behind it.
using System;

namespace CefSharp
{
    /// <summary>
    /// Severity of the browser's log; Disable turns the log off.
    /// </summary>
    public enum LogSeverity
    {
        Default = 0,
        Verbose = 1,
        Info = 2,
        Warning = 3,
        Error = 4,
        Disable = 99
    }

    /// <summary>
    /// Settings handed to Cef.Initialize.
    /// </summary>
    public abstract class CefSettingsBase
    {
        public LogSeverity LogSeverity { get; set; } = LogSeverity.Default;
    }

    /// <summary>
    /// Settings that must be in place before Cef.Initialize.
    /// </summary>
    public static class CefSharpSettings
    {
        public static bool ShutdownOnExit { get; set; } = true;

        public static TimeSpan WcfTimeout { get; set; } = TimeSpan.FromSeconds(2);

        /// <summary>
        /// RegisterJsObject is refused unless this is true.
        /// </summary>
        public static bool LegacyJavascriptBindingEnabled { get; set; }
    }

    /// <summary>
    /// Starts the browser once per process.
    /// </summary>
    public static class Cef
    {
        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// Initializes the browser; a second call is refused, as the browser can be initialized
        /// only once per process.
        /// </summary>
        public static bool Initialize(CefSettingsBase settings)
        {
            if (IsInitialized)
            {
                throw new InvalidOperationException("Cef can only be initialized once per process.");
            }
            IsInitialized = true;
            return true;
        }
    }
}
