// A small replacement for the logging library XLog, written for this project: only the members
// that Core calls.
namespace XLog
{
    /// <summary>
    /// Hands out named loggers.
    /// </summary>
    public class LogManager
    {
        /// <summary>
        /// The manager every caller shares.
        /// </summary>
        public static LogManager Default { get; } = new LogManager();

        /// <summary>
        /// Logger whose entries carry <paramref name="name"/>.
        /// </summary>
        public Logger GetLogger(string name) => new Logger(name);
    }
}
