// A small replacement for the logging library XLog, written for this project: only the members
// that Core calls.
using System;
using System.Globalization;

namespace XLog
{
    /// <summary>
    /// Writes each entry as one line with time, level, logger name and message to standard error.
    /// </summary>
    public class Logger
    {
        readonly string _name;

        public Logger(string name)
        {
            _name = name;
        }

        public void Trace(string message) => Write("TRACE", message);

        public void Info(string message) => Write("INFO", message);

        public void Error(string message, Exception exception) => Write("ERROR", $"{message} {exception}");

        void Write(string level, string message)
        {
            var time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            // Line breaks inside the message are folded, so each entry stays one line.
            Console.Error.WriteLine($"{time} {level} {_name}: {message.Replace(Environment.NewLine, " | ")}");
        }
    }
}
