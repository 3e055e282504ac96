using System;
using System.IO;
using System.Linq;
using prirenix.Options;
using prirenix.Utilities;

namespace MCFileRemover
{
    /// <summary>
    /// The program's logger settings, kept as a plain text file in its folder under the user's local application data.
    /// </summary>
    internal class GlobalOptions
    {
        private const int RotatedLogsToKeep = 10;

        private ILoggerOptions _loggerOptions;

        /// <summary>
        /// Creates the folder on every read if it is missing, so paths built on it can be written
        /// at once.
        /// </summary>
        internal static string DataFolder { get { return Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Program.AppName)).FullName; } }
        internal static string LogPath { get { return Path.Combine(DataFolder, Program.AppName + ".log"); } }
        private static string SettingsPath { get { return Path.Combine(DataFolder, "LoggerSettings.txt"); } }

        /// <summary>
        /// Takes the given logger settings.
        /// </summary>
        internal void LoadLoggerSettings(ILoggerOptions options)
        {
            _loggerOptions = options;
        }

        /// <summary>
        /// Reads the stored logger settings (Name=True or False, a line each); a setting not stored is on.
        /// </summary>
        internal void LoadLoggerSettings()
        {
            // Defaults come first, so a missing file, an unknown name or an unparsable line leaves
            // that setting on.
            _loggerOptions = new StockGlobalOptions { RotateLog = true, DeleteOldLogs = true, SaveLog = true };
            if (!File.Exists(SettingsPath)) { return; }
            foreach (var line in File.ReadAllLines(SettingsPath))
            {
                // Split always gives at least one part, so pair[0] exists even for an empty line;
                // a line with more than one '=' is skipped. Names match case-sensitively, while
                // True and False parse in any case.
                var pair = line.Split('=');
                var property = typeof(ILoggerOptions).GetProperty(pair[0].Trim());
                bool value;
                if (pair.Length == 2 && property != null && bool.TryParse(pair[1].Trim(), out value))
                {
                    property.SetValue(_loggerOptions, value);
                }
            }
        }

        internal void SaveLoggerSettings()
        {
            // Writes Name=True or Name=False for every property, the form LoadLoggerSettings reads
            // back.
            File.WriteAllLines(SettingsPath, typeof(ILoggerOptions).GetProperties().Select(p => p.Name + "=" + p.GetValue(_loggerOptions)));
        }

        /// <summary>
        /// Rotates the previous log aside and deletes old rotated logs as set, then logs to the log file when SaveLog is set.
        /// </summary>
        internal void SetupFileLogger()
        {
            if (_loggerOptions.RotateLog && File.Exists(LogPath))
            {
                // The fixed-width yyyyMMdd-HHmmss-fff stamp makes rotated names sort by time as
                // plain strings.
                File.Move(LogPath, Path.Combine(DataFolder, Program.AppName + "." + File.GetLastWriteTime(LogPath).ToString("yyyyMMdd-HHmmss-fff") + ".log"));
            }
            if (_loggerOptions.DeleteOldLogs)
            {
                // Runs after the rotation, so the log just moved aside counts among the ten kept;
                // descending name order puts the newest first.
                foreach (var oldLog in Directory.GetFiles(DataFolder, Program.AppName + ".*.log").OrderByDescending(f => f).Skip(RotatedLogsToKeep))
                {
                    File.Delete(oldLog);
                }
            }
            if (_loggerOptions.SaveLog)
            {
                // Only messages logged after this reach the file.
                Logger.Instance.RegisterObserver(new FileLogger(LogPath));
            }
        }
    }
}
