/*
 * Removes a Media Center playlist's files from the library, counting each as processed, skipped or
 * failed. Playlist finds the list by its path and caches it. Run walks the list's files: it skips
 * those still on disk unless RemoveFilesThatExist, stops after MaxFilesToRemove removals unless
 * OverrideLimits, and can delete each removed file and its sidecars from disk. A failure on one
 * file is logged and the walk goes on; Status is set only when Run ends.
 */
using System;
using System.IO;
using System.Linq;
using MediaCenter;
using prirenix.Utilities;

namespace MCnet
{
    /// <summary>
    /// Removes the files of a Media Center playlist from Media Center's library, and on request from disk.
    /// </summary>
    public class FileRemover
    {
        public enum Statuses
        {
            Finished,
            Cancelled,
            Failed,
        }

        private IMJPlaylistAutomation _playlist;

        public string PlaylistPath { get; set; }
        public bool RemoveFilesThatExist { get; set; }
        public bool DeleteFilesFromDisk { get; set; }
        public bool DeleteSidecars { get; set; }
        public bool OverrideLimits { get; set; }
        public int MaxFilesToRemove { get { return 100; } }
        public Statuses Status { get; private set; }
        public int FilesProcessed { get; private set; }
        public int FilesSkipped { get; private set; }
        public int FilesFailed { get; private set; }
        public int FilesInList { get { return Playlist.GetFiles().GetNumberFiles(); } }

        /// <summary>
        /// The playlist whose Path is PlaylistPath, found in Media Center when first needed.
        /// </summary>
        public IMJPlaylistAutomation Playlist
        {
            get
            {
                // Only a successful lookup is cached: when no playlist matches, the
                // ArgumentException leaves _playlist null, so each later access searches again.
                // Creating MCAutomation can itself throw when Media Center can't be reached.
                if (_playlist == null)
                {
                    var playlists = new MCAutomation().GetPlaylists();
                    for (int i = 0; i < playlists.GetNumberPlaylists() && _playlist == null; i++)
                    {
                        var playlist = playlists.GetPlaylist(i);
                        // Paths compare without regard to case, and the loop stops at the first
                        // match.
                        if (string.Equals(playlist.Path, PlaylistPath, StringComparison.OrdinalIgnoreCase)) { _playlist = playlist; }
                    }
                    if (_playlist == null) { throw new ArgumentException("Playlist not found in Media Center: " + PlaylistPath); }
                }
                return _playlist;
            }
        }

        public void Run()
        {
            var files = Playlist.GetFiles();
            var cancelled = false;
            for (int i = 0; i < files.GetNumberFiles(); i++)
            {
                var file = files.GetFile(i);
                var filename = file.Filename;
                // By default only files missing from disk are removed; a file that exists is
                // counted as skipped and never counts toward the limit.
                if (!RemoveFilesThatExist && File.Exists(filename))
                {
                    Logger.Instance.AddLogMessage("Skipped (exists on disk): " + filename);
                    FilesSkipped++;
                    continue;
                }
                // The check comes before each removal and counts only successes: with 101 files to
                // remove, 100 are removed and the 101st ends the run as Cancelled, while exactly
                // 100 files finish without it.
                if (!OverrideLimits && FilesProcessed >= MaxFilesToRemove)
                {
                    Logger.Instance.AddLogMessage("Maximum of " + MaxFilesToRemove + " files removed.  The remaining files are left for a later run.");
                    cancelled = true;
                    break;
                }
                try
                {
                    file.RemoveFromLibrary();
                    Logger.Instance.AddLogMessage("Removed: " + filename);
                    // When RemoveFilesThatExist is off, existing files were skipped above, so
                    // DeleteFilesFromDisk does nothing without it.
                    if (DeleteFilesFromDisk && File.Exists(filename))
                    {
                        DeleteFromDisk(filename);
                    }
                    // Counted only after removal and any deletion succeed; a deletion that throws
                    // leaves the file out of the library but counted as failed.
                    FilesProcessed++;
                }
                catch (Exception ex)
                {
                    Logger.Instance.AddLogMessage("Failed: " + filename);
                    Logger.Instance.AddLogMessage(ex);
                    FilesFailed++;
                }
            }
            // Failed outranks Cancelled, which outranks Finished.
            Status = FilesFailed > 0 ? Statuses.Failed : cancelled ? Statuses.Cancelled : Statuses.Finished;
        }

        /// <summary>
        /// Deletes the file and, when DeleteSidecars, the other files in its folder with the same name and another extension.
        /// </summary>
        private void DeleteFromDisk(string filename)
        {
            File.Delete(filename);
            Logger.Instance.AddLogMessage("  Deleted: " + filename);
            if (!DeleteSidecars) { return; }
            var name = Path.GetFileNameWithoutExtension(filename);
            // Names compare exactly, case included: for Movie.mkv, Movie.nfo matches but
            // Movie.part2.mkv does not, its name being Movie.part2.
            foreach (var sidecar in Directory.GetFiles(Path.GetDirectoryName(filename)).Where(f => Path.GetFileNameWithoutExtension(f) == name))
            {
                File.Delete(sidecar);
                Logger.Instance.AddLogMessage("  Deleted Sidecar: " + sidecar);
            }
        }
    }
}
