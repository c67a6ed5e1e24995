using System.Diagnostics;

namespace Com.HP.App.HPTools.HPDebug
{
    /// <summary>
    /// Debug levels named by the toolkit.
    /// </summary>
    public enum DebugModes
    {
        PROD_ERROR = 1,
        ACTIVITY = 2
    }

    /// <summary>
    /// Writes debug lines to the trace listeners (under Mono, MONO_TRACE_LISTENER=Console.Error shows them).
    /// </summary>
    public static class DebugOutput
    {
        /// <summary>
        /// Debug levels named by the launcher.
        /// </summary>
        public enum Verbosity
        {
            Verbose = 3,
            Detailed = 4
        }

        /// <summary>
        /// Writes one line; the format is filled from args only where args are given.
        /// </summary>
        public static void WriteLine(string format, int level, params object[] args)
        {
            string message = (args == null || args.Length == 0) ? format : string.Format(format, args);
            Trace.WriteLine(message, "level " + level);
        }
    }
}
