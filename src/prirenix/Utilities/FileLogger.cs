using System;
using System.IO;

namespace prirenix.Utilities
{
    /// <summary>
    /// Appends each log message as a line to a log file.
    /// </summary>
    public class FileLogger : ILogObserver
    {
        private readonly string _path;

        public FileLogger(string path)
        {
            _path = path;
        }

        public void AddLogMessage(string message)
        {
            // Opens and closes the file per message, creating it when missing, so each line is on
            // disk once logged.
            File.AppendAllText(_path, message + Environment.NewLine);
        }
    }
}
