namespace prirenix.Options
{
    /// <summary>
    /// How the program's log file is kept.
    /// </summary>
    public interface ILoggerOptions
    {
        /// <summary>Start a new log each run, renaming the previous one aside.</summary>
        bool RotateLog { get; set; }
        /// <summary>Delete rotated logs beyond the newest ones.</summary>
        bool DeleteOldLogs { get; set; }
        /// <summary>Write the log to a file at all.</summary>
        bool SaveLog { get; set; }
    }
}
