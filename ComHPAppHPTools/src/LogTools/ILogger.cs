namespace Com.HP.App.HPTools.LogTools
{
    /// <summary>
    /// Kind of a logged message.
    /// </summary>
    public enum LogMessageType
    {
        Info,
        INFO,
        Information,
        Normal,
        Error,
        Exception,
        Debug,
        Exit
    }

    /// <summary>
    /// Logging interface handed to the device, discovery and launcher classes.
    /// </summary>
    public interface ILogger
    {
        void LogInfo(string message);
        void LogInfo(string message, LogMessageType type);
        void LogError(string message);
        void LogError(string message, LogMessageType type);
    }
}
