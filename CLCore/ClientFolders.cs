using System;
using System.IO;
using System.Linq;
using System.Threading;
using CLCore.Models;

namespace CLCore
{
    /// <summary>
    /// Each server's client files live in their own folder under Clients/ in the program folder.
    /// </summary>
    public static class ClientFolders
    {
        private const string DefaultExecutable = "Conquer.exe";
        private const int ChunkSize = 1024 * 1024;
        private static readonly string Root = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Clients");
        private static readonly char[] Forbidden = { '\\', '/', ':', '*', '?', '"', '<', '>', '|' };

        /// <summary>
        /// Replaces what Windows forbids in a file name with '_' and trims spaces and dots at
        /// either end; a name with nothing left becomes "_default".
        /// </summary>
        public static string SanitizeFolderName(string name)
        {
            var chars = name.Select(c => char.IsControl(c) || Forbidden.Contains(c) ? '_' : c).ToArray();
            var clean = new string(chars).Trim(' ', '.');
            return clean.Length == 0 ? "_default" : clean;
        }

        public static string GetCustomClientDirectory(string name)
        {
            return Path.Combine(Root, SanitizeFolderName(name));
        }

        public static string GetClientDirectory(ServerConfiguration server)
        {
            return GetCustomClientDirectory(server.ServerName);
        }

        public static bool HasClientExecutable(string dir, string exeName)
        {
            return File.Exists(Path.Combine(dir, string.IsNullOrWhiteSpace(exeName) ? DefaultExecutable : exeName));
        }

        public static void EnsureClientDirectory(ServerConfiguration server)
        {
            Directory.CreateDirectory(GetClientDirectory(server));
        }

        /// <summary>
        /// Replaces destDir with a copy of sourceDir's whole tree, empty folders included. The
        /// token is checked before each chunk and progress is reported after each one.
        /// </summary>
        public static void CloneClientDirectory(string sourceDir, string destDir, IProgress<CloneProgress> progress, CancellationToken token)
        {
            if (Directory.Exists(destDir))
            {
                Directory.Delete(destDir, true);
            }

            var source = new DirectoryInfo(sourceDir);
            var files = source.GetFiles("*", SearchOption.AllDirectories);
            var total = files.Sum(f => f.Length);
            long completed = 0;

            Directory.CreateDirectory(destDir);
            foreach (var dir in source.GetDirectories("*", SearchOption.AllDirectories))
            {
                Directory.CreateDirectory(Path.Combine(destDir, RelativePath(source, dir.FullName)));
            }

            var buffer = new byte[ChunkSize];
            foreach (var file in files)
            {
                using (var input = file.OpenRead())
                using (var output = File.Create(Path.Combine(destDir, RelativePath(source, file.FullName))))
                {
                    while (true)
                    {
                        token.ThrowIfCancellationRequested();
                        var read = input.Read(buffer, 0, buffer.Length);
                        if (read == 0) break;
                        output.Write(buffer, 0, read);
                        completed += read;
                        progress.Report(new CloneProgress { CompletedBytes = completed, TotalBytes = total });
                    }
                }
            }
        }

        // netstandard2.0 has no Path.GetRelativePath.
        private static string RelativePath(DirectoryInfo root, string fullPath)
        {
            return fullPath.Substring(root.FullName.TrimEnd(Path.DirectorySeparatorChar).Length + 1);
        }
    }
}
