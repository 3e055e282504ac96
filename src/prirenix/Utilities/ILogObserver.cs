namespace prirenix.Utilities
{
    /// <summary>
    /// Receives each message that the Logger is given.
    /// </summary>
    public interface ILogObserver
    {
        /// <summary>
        /// Called once per message; an empty string stands for a blank line.
        /// </summary>
        void AddLogMessage(string message);
    }
}
