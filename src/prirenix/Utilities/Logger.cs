using System;
using System.Collections.Generic;

namespace prirenix.Utilities
{
    /// <summary>
    /// The program's one logger: hands each message on to every registered observer.
    /// </summary>
    public class Logger
    {
        private static Logger _instance;
        private readonly List<ILogObserver> _observers = new List<ILogObserver>();

        /// <summary>
        /// Created on first use and shared by the whole process.
        /// </summary>
        public static Logger Instance { get { if (_instance == null) { _instance = new Logger(); } return _instance; } }

        public void RegisterObserver(ILogObserver observer)
        {
            // Observers are never removed; one registered twice gets every message twice.
            _observers.Add(observer);
        }

        /// <summary>
        /// Logs an empty line.
        /// </summary>
        public void AddLogMessage()
        {
            AddLogMessage(string.Empty);
        }

        /// <summary>
        /// Logs the exception's type, message and stack trace, with those of its inner exceptions.
        /// </summary>
        public void AddLogMessage(Exception ex)
        {
            AddLogMessage(ex.ToString());
        }

        public void AddLogMessage(string message)
        {
            // Observers get the message in registration order; with none registered it is dropped.
            // An exception from one stops the rest and reaches the caller.
            foreach (var observer in _observers)
            {
                observer.AddLogMessage(message);
            }
        }
    }
}
