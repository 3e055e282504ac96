using System;

namespace prirenix.Utilities
{
    /// <summary>
    /// Writes each log message as a line on the console.
    /// </summary>
    public class ConsoleLogger : ILogObserver
    {
        public void AddLogMessage(string message)
        {
            // An empty message prints a blank line.
            Console.WriteLine(message);
        }
    }
}
