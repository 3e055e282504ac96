/*
 * Console entry point that removes the files listed in a playlist and reports how that went
 * through a process exit code. Main first upgrades stored user settings, then sets up file and
 * console logging, and only then runs the program inside a handler that logs any exception and
 * returns Failed. RunProgram creates the shared static Remover before anything else, because the
 * option callbacks in ParseCommandLine write to it and ReportOptions reads it back. After
 * Remover.Run, the log gets the counts and the remover's status becomes the exit code.
 */
using NDesk.Options;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using prirenix.Utilities;

namespace MCFileRemover
{
    class Program
    {
        /// <summary>
        /// Backing field for Options, which creates it on first read.
        /// </summary>
        private static GlobalOptions _options;
        /// <summary>
        /// Backing store for ExitType, holding the numeric exit code that Main returns.
        /// </summary>
        private static int _exitCode;

        /// <summary>
        /// Values double as process exit codes through the implicit numbering: Normal is 0,
        /// Cancelled is 1 and Failed is 2.
        /// </summary>
        internal enum ExitTypes
        {
            Normal = 0,
            Cancelled,
            Failed,
        }

        /// <summary>
        /// Null until RunProgram assigns it, so ParseCommandLine, ReportOptions and ShowHelp only
        /// work after that assignment.
        /// </summary>
        internal static MCnet.FileRemover Remover { get; private set; }
        /// <summary>
        /// Lazily creates a GlobalOptions on first read; assigning null makes the next read create
        /// a fresh instance.
        /// </summary>
        internal static GlobalOptions Options { get { if (_options == null) { _options = new GlobalOptions(); } return _options; } set { _options = value; } }
        internal static ExitTypes ExitType { get { return (ExitTypes)_exitCode; } set { _exitCode = (int)value; } }
        internal static string AppName { get { return Assembly.GetExecutingAssembly().GetName().Name; } }
        internal static string AppVersion
        {
            get
            {
                StringBuilder v = new StringBuilder();
                v.Append(Assembly.GetExecutingAssembly().GetName().Version.Major.ToString() + ".");
                v.Append(Assembly.GetExecutingAssembly().GetName().Version.Minor.ToString() + ".");
                v.Append(Assembly.GetExecutingAssembly().GetName().Version.Build.ToString());
                return v.ToString();
            }
        }
        internal static string AppAuthor { get { return "prirenix"; } }
        /// <summary>
        /// Combines name, author and version in the form "AppName (by AppAuthor) vAppVersion" for
        /// the log banner.
        /// </summary>
        internal static string AppNameText { get { StringBuilder s = new StringBuilder(); s.Append(AppName); s.Append(" (by " + AppAuthor + ")"); s.Append(" v" + AppVersion); return s.ToString(); } }
        internal static string AppUrl { get { return "http://prirenix.example/"; } }

        /// <summary>
        /// Exceptions from UpdateSettings or InitializeLog are raised before the try block and are
        /// not caught here.
        /// </summary>
        static int Main(string[] args)
        {
            UpdateSettings();  // Perform settings upgrade as first operation if needed -- After this the program will run on the previous settings.  If it crashes later, settings will remain updated.

            // Runs after UpdateSettings so the logger settings and the FirstRunCompleted flag are
            // read from the upgraded settings.
            InitializeLog();

            try
            {
                // RunProgram also sets ExitType itself, and this assignment stores the same
                // mapping from its return value.
                ExitType = RunProgram(args);
                return (int)ExitType;
            }
            catch(Exception ex)
            {
                // Command-line errors and a declined override confirmation arrive here as
                // exceptions, so they are logged and end with exit code 2.
                Logger.Instance.AddLogMessage("Unhandled Exception:");
                Logger.Instance.AddLogMessage(ex);
                Logger.Instance.AddLogMessage();
                ExitType = ExitTypes.Failed;
                return (int)ExitType;
            }
        }

        /// <summary>
        /// On the first run, seeds logger options with rotation, old-log deletion and saving
        /// switched on; on later runs it loads the stored logger settings. In both cases it then
        /// sets up the file logger, writes the settings back, registers a console observer and logs
        /// a banner.
        /// </summary>
        private static void InitializeLog()
        {
            // If we are running for the first time...
            if(!Properties.Settings.Default.FirstRunCompleted)
            {
                // Set the desired Log Rotation Settings
                prirenix.Options.ILoggerOptions firstOptions = new prirenix.Options.StockGlobalOptions
                {
                    RotateLog = true,
                    DeleteOldLogs = true,
                    SaveLog = true,
                };

                // Load Log Rotation Settings
                Options.LoadLoggerSettings(firstOptions);

                // Mark First Run Completed
                Properties.Settings.Default.FirstRunCompleted = true;
                // Saving at once keeps FirstRunCompleted true on the next start, so these seeded
                // defaults are not applied again over the stored ones.
                Properties.Settings.Default.Save();
            }
            else  // Otherwise, load the existing stored settings as-is
            {
                Options.LoadLoggerSettings();
            }

            // Setup General Log
            Options.SetupFileLogger();
            
            // Write Log Settings
            Options.SaveLoggerSettings();

            // Setup the Console Log
            var consoleLogger = new ConsoleLogger();
            // Registered after the file logger is set up, so the banner below and every later
            // message also go to this observer.
            Logger.Instance.RegisterObserver(consoleLogger);

            // Write the Program Name and Version
            Logger.Instance.AddLogMessage();
            Logger.Instance.AddLogMessage("----------------------------------------");
            Logger.Instance.AddLogMessage(AppNameText);
            Logger.Instance.AddLogMessage("----------------------------------------");
        }

        /// <summary>
        /// Checks and updates the settings file if the upgrade flag is present, then unsets the flag.
        /// </summary>
        private static void UpdateSettings()
        {
            // If settings were previously requested to be upgraded on next run... 
            if (Properties.Settings.Default.UpdateSettings)
            {
                // Perform the upgrade
                Properties.Settings.Default.Upgrade();
                // Unset the request flag
                Properties.Settings.Default.UpdateSettings = false;
                // Save settings
                Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// The remover must exist before ParseCommandLine, because the OptionSet built there reads
        /// Remover.MaxFilesToRemove for its help text.
        /// </summary>
        private static ExitTypes RunProgram(string[] args)
        {
            Remover = new MCnet.FileRemover();

            // May end the process when help is requested, or throw on bad input; either way, the
            // lines after it do not run.
            ParseCommandLine();

            ReportOptions();

            Logger.Instance.AddLogMessage("Removing Files in Playlist: " + Remover.Playlist.Name);
            Logger.Instance.AddLogMessage("Number of Files to Process: " + Remover.FilesInList);
            Logger.Instance.AddLogMessage();

            Remover.Run();

            Logger.Instance.AddLogMessage();
            Logger.Instance.AddLogMessage("Processing finished.");
            Logger.Instance.AddLogMessage("Status: " + Remover.Status);
            Logger.Instance.AddLogMessage("  Files Removed: " + Remover.FilesProcessed);
            Logger.Instance.AddLogMessage("  Files Skipped: " + Remover.FilesSkipped);
            // The failure block and its pointer to the log file appear only when at least one file
            // failed.
            if (Remover.FilesFailed > 0)
            {
                Logger.Instance.AddLogMessage("  ERROR: Removing of one or more files failed!");
                Logger.Instance.AddLogMessage("  Files Failed: " + Remover.FilesFailed);
                Logger.Instance.AddLogMessage("  Review the program's log file for details.");
            }

            // Any status not listed here is treated as Failed.
            switch (Remover.Status)
            {
                case MCnet.FileRemover.Statuses.Failed: ExitType = ExitTypes.Failed; break;
                case MCnet.FileRemover.Statuses.Cancelled: ExitType = ExitTypes.Cancelled; break;
                case MCnet.FileRemover.Statuses.Finished: ExitType = ExitTypes.Normal; break;
                default: ExitType = ExitTypes.Failed; break;
            }

            Logger.Instance.AddLogMessage("----------------------------------------");
            // Repeats the mapping as the return value; an unlisted status instead throws below,
            // which Main catches, and that also ends in Failed.
            switch (Remover.Status)
            {
                case MCnet.FileRemover.Statuses.Failed: return ExitTypes.Failed;
                case MCnet.FileRemover.Statuses.Cancelled: return ExitTypes.Cancelled;
                case MCnet.FileRemover.Statuses.Finished: return ExitTypes.Normal;
            }
            // Reached only for a status that none of the cases above cover.
            throw new NotImplementedException("Remover Status Not Implemented: " + Remover.Status.ToString());
        }

        private static void ParseCommandLine()
        {
            // Set by the h|help callback during Parse. The flag options without "=" take no value,
            // and their callbacks treat any non-null value as the flag being present. An empty
            // --playlist value is ignored, so it leaves PlaylistPath unset.
            bool show_help = false;
            // ensure the current command line arguments are valid
            var p = new OptionSet {
              { "p|playlist=", 
                 "the path to the {PLAYLIST} to process in Media Center.", 
                v => { if (!string.IsNullOrEmpty(v)) Remover.PlaylistPath = v; } },
              { "RemoveExistingFiles", 
                 "this allows files that exist on disk to be removed as well as missing files.", 
                v => { if (v != null) Remover.RemoveFilesThatExist = true; } },
              { "DeleteFiles", 
                 "this deletes the files from disk after removing them from Media Center.", 
                v => { if (v != null) Remover.DeleteFilesFromDisk = true; } },
              { "DeleteSidecars", 
                 "this also deletes sidecar files from disk (only valid when DeleteFiles is also enabled).", 
                v => { if (v != null) Remover.DeleteSidecars = true; } },
              { "OverrideLimits", 
                 "the normal behavior is to limit the application to a maximum of "+Remover.MaxFilesToRemove+" file removals.  This overrides this limit and allows unlimited removals in a single pass.", 
                v => { if (v != null) Remover.OverrideLimits = true; } },
              { "h|help", 
                 "show this message and exit",
                v => show_help = v != null },
            };
            List<string> extra;
            // Element 0 of GetCommandLineArgs is the program path, which is removed. If nothing is
            // left, an error is thrown before parsing, so running with no arguments fails with
            // code 2 instead of showing help.
            var args = Environment.GetCommandLineArgs().ToList();
            if (args != null && args.Count > 0)
            {
                args.RemoveAt(0);
                if (args.Count == 0) { throw new ArgumentException("Command Line Error:  No valid --playlist path provided to process"); }
            }
            try
            {
                // Parse returns the arguments that matched no option; they are rejected below.
                extra = p.Parse(args);
            }
            catch (OptionException e)
            {
                // Wraps the parser's message, for example a --playlist given without a value, in a
                // readable command-line error.
                StringBuilder sb = new StringBuilder("Command Line Error" + Environment.NewLine);
                sb.AppendLine("  Parsing Error:");
                sb.AppendLine("  " + e.Message);
                throw new InvalidOperationException(sb.ToString(), e);
            }

            // Help takes precedence over the checks for leftover arguments and for a missing
            // playlist. Environment.Exit ends the process with code 1 after ShowHelp waits for a
            // key, skipping the summary in RunProgram.
            if (show_help)
            {
                ShowHelp(p);
                Environment.Exit((int)ExitTypes.Cancelled);
            }

            // Lists every leftover argument in a single error instead of failing on the first one.
            if (extra != null && extra.Count > 0)
            {
                StringBuilder sb = new StringBuilder("Command Line Error" + Environment.NewLine);
                sb.AppendLine("  Unrecognized Command Line Options Provided:");
                foreach (var extraLine in extra)
                {
                    sb.AppendLine("  " + extraLine);
                }
                throw new ArgumentException(sb.ToString());
            }
            // A command line such as "--DeleteFiles" alone parses cleanly, but it still fails here
            // because no playlist path was set.
            if (string.IsNullOrEmpty(Remover.PlaylistPath))
            {
                throw new ArgumentException("Command Line Error:  No valid --playlist path provided to process");
            }
        }

        /// <summary>
        /// Logs the chosen options. When limits are overridden, it also prints a warning and
        /// requires the user to type exactly "YES", which is case-sensitive. Any other input
        /// throws, which ends the run with exit code 2 before any file is processed.
        /// </summary>
        private static void ReportOptions()
        {
            Logger.Instance.AddLogMessage("Selected Options:");
            Logger.Instance.AddLogMessage("  Playlist Path: " + Remover.PlaylistPath);
            Logger.Instance.AddLogMessage("  Remove Files that Exist: " + Remover.RemoveFilesThatExist);
            Logger.Instance.AddLogMessage("  Delete Files from Disk: " + Remover.DeleteFilesFromDisk);
            Logger.Instance.AddLogMessage("  Delete Sidecar Files from Disk: " + Remover.DeleteSidecars);
            if(!Remover.OverrideLimits)
            {
                // Without the override, the remover's maximum removal count is logged as the
                // limit.
                Logger.Instance.AddLogMessage("  Processing Limits: " + Remover.MaxFilesToRemove);
            }
            else
            {
                Logger.Instance.AddLogMessage("  Maximum Files to Process: Overridden (Unlimited)");
                Logger.Instance.AddLogMessage();
                Logger.Instance.AddLogMessage("WARNING: Overriding the Max Limit is very dangerous!");
                Logger.Instance.AddLogMessage();
                Logger.Instance.AddLogMessage("If your Playlist in Media Center becomes broken or corrupt, it could delete");
                Logger.Instance.AddLogMessage("your ENTIRE Library of files.");
                Logger.Instance.AddLogMessage("This is very possible especially if you use a complex Smartlists rule");
                Logger.Instance.AddLogMessage("to drive this application.  Smartlists occasionally fail to an ALL FILES");
                Logger.Instance.AddLogMessage("INCLUDED mode, which would be disasterous with this option set.");
                Logger.Instance.AddLogMessage();
                Logger.Instance.AddLogMessage("At the very least, avoid using it with the DeleteFiles option and make");
                Logger.Instance.AddLogMessage("a Library Backup first.");
                Logger.Instance.AddLogMessage();
                Logger.Instance.AddLogMessage("USE ONLY WITH EXTREME CAUTION!");
                // The prompt is written straight to the console rather than through the logger, so
                // it does not appear in the log.
                Console.WriteLine("Type YES to continue:");
                var line = Console.ReadLine();
                if(line != "YES")
                {
                    throw new ArgumentException("OverrideLimits was specified on the command line but not confirmed by user input.",nameof(Remover.OverrideLimits));
                }
                Logger.Instance.AddLogMessage("Maximum Limits Override Confirmed.  Continuing...");
            }
        }
        
        /// <summary>
        /// Prints usage and the option table, then blocks until a key is pressed, so it needs an
        /// interactive console.
        /// </summary>
        private static void ShowHelp(OptionSet p)
        {
            Console.WriteLine();
            Console.WriteLine("Usage: --playlist=\"Path\\to\\MC Playlist\" [OPTIONS]");
            Console.WriteLine("Remove all files from JRiver Media Center that are in the provided playlist.");
            Console.WriteLine("If no --playlist is provided an error is returned.");
            Console.WriteLine();
            Console.WriteLine("Options:");
            // The option table is generated from the OptionSet, so the help text always matches
            // the option prototypes and descriptions defined in ParseCommandLine.
            p.WriteOptionDescriptions(Console.Out);
            Console.WriteLine();
            Console.WriteLine("Press any key to exit.");
            Console.ReadKey();
        }
    }
}
