using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;

namespace HTTPProtorol.Helpers
{
    /// <summary>
    /// Static helpers around System.IO.Compression. Each method replaces an existing output archive
    /// rather than appending to it.
    /// </summary>
    public static class ZipHelper
    {
        #region Public Methods

        /// <summary>
        /// CompressFolder Uses .net System.IO.Compression and zips a specified folder
        /// </summary>
        /// <param name="folder">folder to compress</param>
        /// <param name="output">output of compression</param>
        /// <param name="lvl">Compression level to use</param>
        /// <param name="includeBaseDirectory">Indicates if the base folder should be included or not</param>
        public static async Task CompressFolder(string folder, string output, CompressionLevel lvl = CompressionLevel.Optimal, bool includeBaseDirectory = true)
        {
            // Empty strings are rejected with the same ArgumentNullException as null.
            if (string.IsNullOrEmpty(folder))
                throw new ArgumentNullException("folder");

            if (string.IsNullOrEmpty(output))
                throw new ArgumentNullException("output");

            // Check that the input folder exists
            if (!Directory.Exists(folder))
                throw new ArgumentException("Directory " + folder + " doesn't exists", "folder");

            // delete output file if already exists
            if (File.Exists(output))
                File.Delete(output);

            // GetDirectoryName gives no directory for a bare file name, so the output is then
            // written to the current directory.
            var outputDirectory = Path.GetDirectoryName(output);
            if (!string.IsNullOrEmpty(outputDirectory))
                Directory.CreateDirectory(outputDirectory);

            // Zip the folder
            await Task.Run(() => ZipFile.CreateFromDirectory(folder, output, lvl, includeBaseDirectory));
        }

        /// <summary>
        /// Synchronous, unlike CompressFolder. Item1 is the folder name inside the archive and
        /// Item2 is the source file path.
        /// </summary>
        public static void CompressFolders(List<Tuple<string, string>> paths, string output, CompressionLevel lvl = CompressionLevel.Optimal)
        {
            if (string.IsNullOrEmpty(output))
                throw new ArgumentNullException("output");
            // An empty list is rejected as well, so an archive with no entries is never created
            // here.
            if (paths == null || paths.Count == 0)
                throw new ArgumentNullException("paths");

            // delete output file if already exists
            if (File.Exists(output))
                File.Delete(output);

            // The archive is disposed before the stream, because the zip central directory is
            // written when the archive is disposed.
            using (var o = new FileStream(output, FileMode.Create))
            {
                using (var z = new ZipArchive(o, ZipArchiveMode.Create))
                {
                    foreach (var path in paths)
                    {
                        // Entries whose Item2 is missing or is a directory are skipped silently.
                        if (File.Exists(path.Item2))
                        {
                            // A failure on one file is swallowed so that the remaining files are
                            // still archived.
                            try
                            {
                                var name = Path.GetFileName(path.Item2);
                                // Only the file name of the source is kept. For example ("logs",
                                // "C:\a\b.txt") becomes "logs\b.txt".
                                var entry = z.CreateEntry(path.Item1 + "\\" + name, lvl);
                                // FileShare.ReadWrite allows reading files that another process
                                // still has open for writing.
                                using (var s = File.Open(path.Item2, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                                {
                                    using (var zs = entry.Open())
                                    {
                                        s.CopyTo(zs);
                                    }
                                }
                            } catch (Exception) { }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Extract Helper extracts a zip file
        /// </summary>
        /// <param name="zipFile">File to be extracted</param>
        /// <param name="outputFolder">If null or empty it will extract everything to the folder containing the zip file</param>
        public static async Task Extract(string zipFile, string outputFolder = null)
        {
            if (string.IsNullOrEmpty(zipFile))
                throw new ArgumentNullException("zipFile");

            if (string.IsNullOrEmpty(outputFolder))
                outputFolder = Path.GetDirectoryName(zipFile);

            // ExtractToDirectory throws if a file being extracted already exists in outputFolder.
            await Task.Factory.StartNew(() => ZipFile.ExtractToDirectory(zipFile, outputFolder));
        }

        #endregion Public Methods
    }
}
