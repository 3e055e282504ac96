// Stand-in for JRiver Media Center's COM automation (ProgID "MediaJukebox Application"), a Windows program
// that can't be had here. Its library is plain text in the folder named by MEDIACENTER_LIBRARY: Library.txt
// lists the library's files, one full path a line; every other .txt file under the folder is a playlist,
// one file path a line, whose Path is its relative path without .txt, with backslashes.
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace MediaCenter
{
    public interface IMJPlaylistsAutomation
    {
        int GetNumberPlaylists();
        IMJPlaylistAutomation GetPlaylist(int index);
    }

    public interface IMJFilesAutomation
    {
        int GetNumberFiles();
        IMJFileAutomation GetFile(int index);
    }

    public interface IMJFileAutomation
    {
        string Filename { get; }
        void RemoveFromLibrary();
    }

    public class MCAutomation : IMJPlaylistsAutomation
    {
        private readonly string _folder;

        public MCAutomation()
        {
            var folder = Environment.GetEnvironmentVariable("MEDIACENTER_LIBRARY");
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder)) { throw new COMException("Media Center could not be reached: MEDIACENTER_LIBRARY names no library folder."); }
            _folder = Path.GetFullPath(folder + "/");
        }

        private string[] _playlistFiles;

        /// <summary>
        /// The playlists as they are now: every .txt file under the folder but Library.txt.
        /// </summary>
        public IMJPlaylistsAutomation GetPlaylists()
        {
            _playlistFiles = Directory.GetFiles(_folder, "*.txt", SearchOption.AllDirectories).Where(f => f != _folder + "Library.txt").OrderBy(f => f).ToArray();
            return this;
        }

        public int GetNumberPlaylists() { return _playlistFiles.Length; }

        public IMJPlaylistAutomation GetPlaylist(int index)
        {
            var file = _playlistFiles[index];
            return new Playlist(this, file, file.Substring(_folder.Length, file.Length - _folder.Length - 4).Replace('/', '\\'));
        }

        /// <summary>
        /// Removes the file's line from Library.txt and from every playlist.
        /// </summary>
        private void RemoveFromLibrary(string filename)
        {
            foreach (var list in Directory.GetFiles(_folder, "*.txt", SearchOption.AllDirectories))
            {
                File.WriteAllLines(list, File.ReadAllLines(list).Where(l => l != filename));
            }
        }

        private class Playlist : IMJPlaylistAutomation
        {
            private readonly MCAutomation _library;
            private readonly string _file;

            public Playlist(MCAutomation library, string file, string path)
            {
                _library = library;
                _file = file;
                Path = path;
                Name = path.Split('\\').Last();
            }

            public string Name { get; set; }
            public string Path { get; private set; }

            public IMJFilesAutomation GetFiles() { return new Files(_library, File.ReadAllLines(_file).Where(l => l.Length > 0).ToArray()); }
        }

        private class Files : IMJFilesAutomation
        {
            private readonly MCAutomation _library;
            private readonly string[] _filenames;

            public Files(MCAutomation library, string[] filenames)
            {
                _library = library;
                _filenames = filenames;
            }

            public int GetNumberFiles() { return _filenames.Length; }

            public IMJFileAutomation GetFile(int index) { return new MediaFile(_library, _filenames[index]); }
        }

        private class MediaFile : IMJFileAutomation
        {
            private readonly MCAutomation _library;

            public MediaFile(MCAutomation library, string filename)
            {
                _library = library;
                Filename = filename;
            }

            public string Filename { get; private set; }

            public void RemoveFromLibrary() { _library.RemoveFromLibrary(Filename); }
        }
    }
}
