/*
 * Exercises the ClientFolders helpers against the real file system. Covers name cleaning, where an
 * entry's client folder lives, checking for the client executable, and the tree copy with its
 * progress reports and cancellation. Each test instance gets its own temporary work folder, which
 * Dispose removes afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using CLCore;
using CLCore.Models;
using Xunit;

namespace CLCore.Tests
{
    public class ClientFoldersTests : IDisposable
    {
        /// <summary>
        /// The Guid gives every test instance its own folder, so tests never see each other's
        /// files. The folder is only created by the tests that write into it.
        /// </summary>
        private readonly string _work = Path.Combine(Path.GetTempPath(), "clone-" + Guid.NewGuid());

        public void Dispose()
        {
            if (Directory.Exists(_work))
            {
                Directory.Delete(_work, true);
            }
        }

        [Fact]
        public void FolderNamesAreSanitizedAndShared()
        {
            // Each listed character, including the tab, becomes one underscore in the same
            // position.
            Assert.Equal("a_b_c_d_e_f_g_h_i_j_k", ClientFolders.SanitizeFolderName("a\\b/c:d*e?f\"g<h>i|j\tk"));
            // Leading and trailing spaces and dots are trimmed, but inner text is kept.
            Assert.Equal("Realm", ClientFolders.SanitizeFolderName(" .Realm. "));
            // A name made only of dots trims to nothing and falls back to "_default".
            Assert.Equal("_default", ClientFolders.SanitizeFolderName("..."));

            // A new entry's folder is the destination that the dialog showed for its name.
            var created = new ServerConfiguration { ServerName = "Realm: copy" };
            // The colon becomes an underscore and the space stays, so "Realm: copy" gives "Realm_
            // copy" under Clients in the application folder.
            Assert.Equal(Path.Combine(AppContext.BaseDirectory, "Clients", "Realm_ copy"),
                ClientFolders.GetCustomClientDirectory("Realm: copy"));
            Assert.Equal(ClientFolders.GetCustomClientDirectory("Realm: copy"), ClientFolders.GetClientDirectory(created));
        }

        [Fact]
        public void EntryOnlyCloneCreatesItsFolder()
        {
            // The Guid keeps this folder, which sits in the shared application folder and not
            // under the work folder, from clashing with an existing one.
            var created = new ServerConfiguration { ServerName = "Entry only " + Guid.NewGuid() };
            var dir = ClientFolders.GetClientDirectory(created);

            ClientFolders.EnsureClientDirectory(created);

            Assert.True(Directory.Exists(dir));
            // The folder is removed here because Dispose only cleans the work folder.
            Directory.Delete(dir);
        }

        [Fact]
        public void HasClientExecutableUsesTheDefaultNameWhenBlank()
        {
            Directory.CreateDirectory(_work);
            File.WriteAllText(Path.Combine(_work, "Conquer.exe"), "");

            // A blank executable name is checked as Conquer.exe, so the file written above counts.
            Assert.True(ClientFolders.HasClientExecutable(_work, ""));
            Assert.False(ClientFolders.HasClientExecutable(_work, "Other.exe"));
            File.WriteAllText(Path.Combine(_work, "Other.exe"), "");
            Assert.True(ClientFolders.HasClientExecutable(_work, "Other.exe"));
        }

        [Fact]
        public void CloneReplacesTheDestinationWithTheWholeTree()
        {
            var source = Path.Combine(_work, "source");
            var dest = Path.Combine(_work, "dest");
            Directory.CreateDirectory(Path.Combine(source, "data", "maps"));
            Directory.CreateDirectory(Path.Combine(source, "empty"));
            // 1,536,000 bytes cycling through 0 to 255, so a chunk written at the wrong offset
            // would fail the byte comparison.
            var big = Enumerable.Range(0, 1500 * 1024).Select(i => (byte)i).ToArray();
            File.WriteAllBytes(Path.Combine(source, "Conquer.exe"), big);
            File.WriteAllText(Path.Combine(source, "data", "maps", "map.txt"), "map");
            Directory.CreateDirectory(dest);
            // The clone replaces the destination, so this leftover file must be gone afterwards.
            File.WriteAllText(Path.Combine(dest, "stale.txt"), "old");

            var reports = new Recorder();
            ClientFolders.CloneClientDirectory(source, dest, reports, CancellationToken.None);

            Assert.False(File.Exists(Path.Combine(dest, "stale.txt")));
            Assert.True(Directory.Exists(Path.Combine(dest, "empty")));
            Assert.Equal(big, File.ReadAllBytes(Path.Combine(dest, "Conquer.exe")));
            Assert.Equal("map", File.ReadAllText(Path.Combine(dest, "data", "maps", "map.txt")));
            // The total counts every file: 1,536,000 bytes of exe plus 3 bytes of "map" gives
            // 1,536,003.
            Assert.Equal(big.Length + 3, reports.Last.TotalBytes);
            Assert.Equal(100, reports.Last.Percentage);
        }

        [Fact]
        public void StopDuringTheCopyEndsIt()
        {
            var source = Path.Combine(_work, "source");
            Directory.CreateDirectory(source);
            File.WriteAllBytes(Path.Combine(source, "Conquer.exe"), new byte[3 * 1024 * 1024]);
            var stop = new CancellationTokenSource();
            // Cancelling inside the first report stops the copy partway through the 3 MB file.
            var reports = new Recorder { OnReport = stop.Cancel };

            Assert.Throws<OperationCanceledException>(() =>
                ClientFolders.CloneClientDirectory(source, Path.Combine(_work, "dest"), reports, stop.Token));
            // The last report seen before the stop must not claim completion.
            Assert.True(reports.Last.Percentage < 100);
        }

        // Progress<T> posts its reports; the copy's own reports are read here as they are made.
        private class Recorder : IProgress<CloneProgress>
        {
            public CloneProgress Last { get; private set; }
            /// <summary>
            /// The no-op default lets Report always call the action without a null check.
            /// </summary>
            public Action OnReport { get; set; } = () => { };

            public void Report(CloneProgress value)
            {
                Last = value;
                OnReport();
            }
        }
    }
}
