/*
 * Runs the built MCFileRemover.exe under Mono as a separate process and checks its exit code,
 * console output, log files, library lists and media files. Each test gets a fresh temporary root
 * holding a Home folder for the program's data and logs, a Library folder of text lists named by
 * MEDIACENTER_LIBRARY, and a Media folder of files. xUnit builds a new instance for each test, so
 * the constructor sets up that root and Dispose removes it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace MCFileRemover.Tests
{
    /// <summary>
    /// Runs the built MCFileRemover.exe under Mono as a user would, each test with its own HOME and Media Center library.
    /// </summary>
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// A new GUID for each instance keeps tests that run at once from sharing folders.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "MCFileRemover.Tests." + Guid.NewGuid().ToString("N"));

        private string Library { get { return Path.Combine(_root, "Library"); } }
        /// <summary>
        /// This is where the program's data folder lands under Mono once HOME points here and
        /// XDG_DATA_HOME is unset.
        /// </summary>
        private string LogFolder { get { return Path.Combine(_root, "Home", ".local", "share", "MCFileRemover"); } }
        private string LogPath { get { return Path.Combine(LogFolder, "MCFileRemover.log"); } }

        public ProgramTests()
        {
            Directory.CreateDirectory(Path.Combine(Library, "Playlists"));
            Directory.CreateDirectory(Path.Combine(_root, "Media"));
        }

        public void Dispose()
        {
            Directory.Delete(_root, true);
        }

        /// <summary>
        /// Stdin is written and then closed, so a prompt reads the given text or end of input
        /// instead of waiting. Stdout is read to the end before waiting for exit, so a full pipe
        /// can't stall the child.
        /// </summary>
        private (int ExitCode, string Output) Run(string input, string args)
        {
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MCFileRemover.exe") + "\" " + args)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            start.EnvironmentVariables["HOME"] = Path.Combine(_root, "Home");
            start.EnvironmentVariables.Remove("XDG_DATA_HOME");
            start.EnvironmentVariables["MEDIACENTER_LIBRARY"] = Library;
            using (var process = Process.Start(start))
            {
                process.StandardInput.WriteLine(input);
                process.StandardInput.Close();
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output);
            }
        }

        /// <summary>
        /// With onDisk false only the path is made, giving a library entry whose file is missing.
        /// </summary>
        private string MediaFile(string name, bool onDisk)
        {
            var path = Path.Combine(_root, "Media", name);
            if (onDisk) { File.WriteAllText(path, name); }
            return path;
        }

        /// <summary>
        /// Library.txt is the library list; any other list is a playlist, so "Playlists/Cleanup"
        /// has the path Playlists\Cleanup.
        /// </summary>
        private void WriteList(string name, params string[] files)
        {
            File.WriteAllLines(Path.Combine(Library, name + ".txt"), files);
        }

        private string[] ReadList(string name)
        {
            return File.ReadAllLines(Path.Combine(Library, name + ".txt"));
        }

        [Fact]
        public void HelpPrintsUsageAndOptionsThenExits1()
        {
            var (exitCode, output) = Run("", "--help");
            Assert.Equal(1, exitCode);
            Assert.Contains("Usage: --playlist=", output);
            Assert.Contains("--OverrideLimits", output);
        }

        /// <summary>
        /// No arguments, a --playlist with no value and an unknown option each count as
        /// command-line errors.
        /// </summary>
        [Theory]
        [InlineData("")]
        [InlineData("--playlist")]
        [InlineData("--playlist=Cleanup --Bogus")]
        public void CommandLineErrorsAreLoggedAndExit2(string args)
        {
            var (exitCode, output) = Run("", args);
            Assert.Equal(2, exitCode);
            Assert.Contains("Command Line Error", output);
        }

        [Fact]
        public void EachRunLogsToANewLogRotatingThePreviousAsideAndKeepingTenRotated()
        {
            Run("", "--playlist=First");
            // These are twelve fake rotated logs whose names sort before any real timestamp. After
            // the second run rotates First's log aside there are 13, and keeping the newest 10 by
            // name leaves it with fakes 011 down to 003.
            for (int i = 0; i < 12; i++)
            {
                File.WriteAllText(Path.Combine(LogFolder, "MCFileRemover.20000101-000000-0" + i.ToString("00") + ".log"), "old");
            }
            var (_, output) = Run("", "--playlist=Second");
            Assert.Contains("MCFileRemover (by prirenix) v1.0.0", output);
            Assert.Equal(output, File.ReadAllText(LogPath));
            var rotated = Directory.GetFiles(LogFolder, "MCFileRemover.*.log").Select(File.ReadAllText).ToList();
            Assert.Equal(10, rotated.Count);
            Assert.Single(rotated, log => log.Contains("Playlist Path: First"));
        }

        [Fact]
        public void NoLogIsWrittenWhenTheStoredSaveLogIsFalse()
        {
            Run("", "--playlist=First");
            // RotateLog and DeleteOldLogs stay on as unstored settings, so the second run still
            // moves First's log aside while writing no new one.
            File.WriteAllText(Path.Combine(LogFolder, "LoggerSettings.txt"), "SaveLog=False");
            Run("", "--playlist=Second");
            Assert.False(File.Exists(LogPath));
            Assert.DoesNotContain(Directory.GetFiles(LogFolder, "*.log"), log => File.ReadAllText(log).Contains("Second"));
        }

        [Fact]
        public void ADefaultRunRemovesOnlyTheMissingFiles()
        {
            var missing = MediaFile("Missing.mp3", false);
            var existing = MediaFile("Existing.mp3", true);
            // Other is missing too but is in no playlist, so it stays in the library.
            var other = MediaFile("Other.mp3", false);
            WriteList("Library", missing, existing, other);
            WriteList("Playlists/Cleanup", missing, existing);
            // The lower-case path still matches Playlists\Cleanup, as playlist paths compare
            // without regard to case.
            var (exitCode, output) = Run("", @"""--playlist=playlists\cleanup""");
            Assert.Equal(0, exitCode);
            Assert.Equal(new[] { existing, other }, ReadList("Library"));
            Assert.Equal(new[] { existing }, ReadList("Playlists/Cleanup"));
            Assert.True(File.Exists(existing));
            Assert.Contains("Files Removed: 1", output);
            Assert.Contains("Files Skipped: 1", output);
        }

        /// <summary>
        /// --DeleteSidecars alone deletes nothing, since sidecars go only with a deleted file.
        /// Movie.part2.mkv is no sidecar of Movie.mkv and is in no playlist, so it stays in every
        /// case.
        /// </summary>
        [Theory]
        [InlineData("--DeleteFiles --DeleteSidecars", true, true)]
        [InlineData("--DeleteFiles", true, false)]
        [InlineData("--DeleteSidecars", false, false)]
        public void ExistingFilesAreRemovedThenDeletedWithTheirSidecarsAsAsked(string options, bool fileDeleted, bool sidecarsDeleted)
        {
            var movie = MediaFile("Movie.mkv", true);
            var sidecar = MediaFile("Movie.nfo", true);
            var otherMovie = MediaFile("Movie.part2.mkv", true);
            WriteList("Library", movie, otherMovie);
            WriteList("Cleanup", movie);
            // --RemoveExistingFiles is needed because the movie is still on disk.
            var (exitCode, _) = Run("", "--playlist=Cleanup --RemoveExistingFiles " + options);
            Assert.Equal(0, exitCode);
            Assert.Equal(new[] { otherMovie }, ReadList("Library"));
            Assert.Equal(!fileDeleted, File.Exists(movie));
            Assert.Equal(!sidecarsDeleted, File.Exists(sidecar));
            Assert.True(File.Exists(otherMovie));
        }

        /// <summary>
        /// There are 101 missing files, one over the limit. Without the override 100 are removed
        /// and one is left; confirmed with YES, all go; any other answer removes none.
        /// </summary>
        [Theory]
        [InlineData("", "", 1, 1)]
        [InlineData("--OverrideLimits", "YES", 0, 0)]
        [InlineData("--OverrideLimits", "no", 2, 101)]
        public void MoreThanTheLimitNeedsOverrideLimitsConfirmedWithYes(string options, string input, int expectedExitCode, int filesLeft)
        {
            var files = Enumerable.Range(1, 101).Select(i => MediaFile("Missing" + i + ".mp3", false)).ToArray();
            WriteList("Library", files);
            WriteList("Cleanup", files);
            var (exitCode, output) = Run(input, "--playlist=Cleanup " + options);
            Assert.Equal(expectedExitCode, exitCode);
            Assert.Equal(filesLeft, ReadList("Library").Length);
            // The YES prompt is expected only when --OverrideLimits is given.
            Assert.Equal(options != "", output.Contains("Type YES to continue:"));
        }

        [Fact]
        public void AnUnknownPlaylistOrNoMediaCenterIsLoggedAndExits2()
        {
            // An empty Library.txt keeps the folder present but with no playlists, so the lookup
            // fails by name.
            WriteList("Library");
            var (exitCode, output) = Run("", "--playlist=Unknown");
            Assert.Equal(2, exitCode);
            Assert.Contains("Playlist not found in Media Center: Unknown", output);

            // With the folder gone, MEDIACENTER_LIBRARY names no folder, so Media Center can't be
            // reached.
            Directory.Delete(Library, true);
            (exitCode, output) = Run("", "--playlist=Unknown");
            Assert.Equal(2, exitCode);
            Assert.Contains("Media Center could not be reached", output);
        }
    }
}
