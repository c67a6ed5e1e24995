/*
 * Writes info and error messages to standard error as single lines. The one-argument overloads
 * fill in a default message type, and every overload ends in one private writer that checks the
 * enabled flag set at construction.
 */
using System;

namespace Com.HP.App.HPTools.LogTools
{
    /// <summary>
    /// Logger that writes each message as one time-stamped line to the standard error stream.
    /// </summary>
    public class HPLogger : ILogger
    {
        private readonly bool m_enabled;

        /// <param name="enabled">false drops every message.</param>
        public HPLogger(bool enabled)
        {
            m_enabled = enabled;
        }

        public void LogInfo(string message)
        {
            LogInfo(message, LogMessageType.Info);
        }

        public void LogInfo(string message, LogMessageType type)
        {
            Write("INFO", message, type);
        }

        public void LogError(string message)
        {
            LogError(message, LogMessageType.Error);
        }

        public void LogError(string message, LogMessageType type)
        {
            Write("ERROR", message, type);
        }

        private void Write(string severity, string message, LogMessageType type)
        {
            if (m_enabled)
            {
                // The line holds local time to the millisecond, then the severity, the message
                // type in brackets, and the message.
                Console.Error.WriteLine("{0:yyyy-MM-dd HH:mm:ss.fff} {1} [{2}] {3}", DateTime.Now, severity, type, message);
            }
        }
    }
}
