/*
 * Builds and unpacks zip archives with System.IO.Compression. CompressFolder zips one directory
 * and Extract unpacks an archive, each on a thread-pool task that callers await, while
 * CompressFolders synchronously writes chosen files into named archive folders. Both compress
 * methods delete any existing output file first, so an archive is rebuilt rather than added to.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;

namespace HTTPProtocol.Helpers
{
    public static class ZipHelper
    {
        public static async Task CompressFolder(string folder, string output, CompressionLevel lvl = CompressionLevel.Optimal, bool includeBaseDirectory = true)
        {
            if (string.IsNullOrEmpty(folder))
                throw new ArgumentNullException("folder");

            if (string.IsNullOrEmpty(output))
                throw new ArgumentNullException("output");

            if (!Directory.Exists(folder))
                throw new ArgumentException($"Directory {folder} doesn't exists", nameof(folder));

            // ZipFile.CreateFromDirectory fails if the output file exists, so it is removed and
            // its parent folder is created beforehand.
            if (File.Exists(output)) File.Delete(output);
            var outputFolder = Path.GetDirectoryName(output);
            if (!string.IsNullOrEmpty(outputFolder))
                Directory.CreateDirectory(outputFolder);
            await Task.Run(() => ZipFile.CreateFromDirectory(folder, output, lvl, includeBaseDirectory));
        }

        /// <summary>
        /// Each tuple pairs an archive folder name (Item1) with a source file path (Item2); missing
        /// files are skipped and any per-file failure is swallowed, so the archive may hold fewer
        /// entries than there are paths.
        /// </summary>
        public static void CompressFolders(List<Tuple<string, string>> paths, string output, CompressionLevel lvl = CompressionLevel.Optimal)
        {
            if (string.IsNullOrEmpty(output))
                throw new ArgumentNullException("output");

            if (paths == null || paths.Count == 0)
                throw new ArgumentNullException("paths");

            if (File.Exists(output)) File.Delete(output);
            using (var stream = new FileStream(output, FileMode.Create))
            {
                using (var archive = new ZipArchive(stream, ZipArchiveMode.Create))
                {
                    foreach (var item in paths)
                    {
                        if (!File.Exists(item.Item2))
                            continue;
                        try
                        {
                            var filename = Path.GetFileName(item.Item2);
                            // Entry names use a backslash separator, so ("logs", C:\a\app.log)
                            // becomes logs\app.log.
                            var zipentry = archive.CreateEntry(item.Item1 + "\\" + filename, lvl);
                            // FileShare.ReadWrite lets files that other processes still hold open
                            // for writing be read.
                            using (var input = File.Open(item.Item2, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                            {
                                using (var dest = zipentry.Open())
                                {
                                    input.CopyTo(dest);
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
        }

        public static async Task Extract(string zipFile, string outputFolder = null)
        {
            if (string.IsNullOrEmpty(zipFile))
                throw new ArgumentNullException("zipFile");
            // Without an output folder, files land beside the archive; ExtractToDirectory fails if
            // an extracted file already exists there.
            if (string.IsNullOrEmpty(outputFolder))
                outputFolder = Path.GetDirectoryName(zipFile); //Same folder
            await Task.Factory.StartNew(() => ZipFile.ExtractToDirectory(zipFile, outputFolder));
        }
    }
}
