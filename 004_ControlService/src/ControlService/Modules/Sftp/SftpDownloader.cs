/*
 * Downloads build files over SFTP from the server described by the default, enabled
 * BuildServerInfo record, and tracks their progress. Download works out a local path, checks disk
 * space and connects. It then hands the transfer to DownloadNewFile or ContinueDownload. Those
 * methods register a Download in _downloads and map its SftpClient and local stream to it. A timer
 * started in the constructor periodically runs CheckDownloads, which derives progress from the
 * local file size, raises DownloadsChange and, on completion, closes streams, drops the client and
 * raises DownloadDone. StopDownload and StopAllDownloads end transfers by disconnecting clients
 * and closing streams.
 */
using ControlService.DataBaseContext;
using ControlService.Models;
using ControlService.Models.Downloads;
using ControlService.Models.Settings;
using ControlService.Modules.Download;
using ControlService.Modules.WebSocket;
using Renci.SshNet;
using Renci.SshNet.Common;
using Renci.SshNet.Sftp;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Timers;
using Timer = System.Timers.Timer;
using ConnectionInfo = Renci.SshNet.ConnectionInfo;

namespace ControlService.Modules.Sftp
{
    using Download = ControlService.Models.Download;

    /// <summary>
    /// The check timer is held in a static field, so each new instance replaces the reference kept
    /// by the previous one.
    /// </summary>
    public class SftpDownloader : IDownloader
    {
        private readonly DataContext _dataContext;
        private readonly ConfigService _configService;
        private readonly ILogger log = Log.ForContext(typeof(SftpDownloader)).ForContext("Location", Startup.CurrentLocationGid);
        /// <summary>
        /// Active transfers, identified by Filename; Download and DownloadNewFile refuse to start a
        /// file whose name is already here.
        /// </summary>
        private List<Download> _downloads = new List<Download>();
        /// <summary>
        /// Lets StopDownload find a transfer's client by file name and disconnect it mid-transfer.
        /// </summary>
        private Dictionary<SftpClient, Download> _clients = new Dictionary<SftpClient, Download>();
        /// <summary>
        /// Local file streams keyed to their Download, so CheckDownloads and the stop methods can
        /// close them.
        /// </summary>
        private Dictionary<Stream, Download> _streams = new Dictionary<Stream, Download>();
        // The downloads' tasks and the timer's check share the three collections above.
        private readonly object _collectionsLock = new object();
        private const long _bytesInGb = 1073741824; //1024 * 1024 * 1024
        /// <summary>
        /// Added on top of the estimated need in CheckFreeSpaceOnDrive.
        /// </summary>
        private const long _diskSpaceSafetyMarginInGb = 10;

        private static System.Timers.Timer _aTimer;

        public event EventHandler<DownloadResult> DownloadDone;
        public event EventHandler<DownloadResult> DownloadError;
        public event EventHandler<List<Download>> DownloadsChange;

        /// <summary>
        /// The timer starts at once, so SettingsItems must already hold a row with
        /// DownloadsSettings, or SetTimer's dereference throws here.
        /// </summary>
        public SftpDownloader(ConfigService configService)
        {
            _configService = configService;
            SetTimer();
        }

        /// <summary>
        /// Returns the first record that is both default and not disabled, or null when none is,
        /// and disposes the context taken from Startup.dataContext afterwards.
        /// </summary>
        private BuildServerInfo GetBuildServerInfo()
        {
            DataContext dataContext = Startup.dataContext;
            try
            {
                BuildServerInfo buildServerInfo = dataContext.BuildServerInfos.FirstOrDefault(bsi => bsi.IsDefault && !bsi.IsDisabled);
                return buildServerInfo;
            }
            finally
            {
                if (dataContext != null)
                    dataContext.Dispose();
            }
        }

        /// <summary>
        /// Returns a connected client, or null when there is no server record, the login or
        /// password is empty, or Connect throws. There are no awaits, so it runs synchronously and
        /// callers read .Result directly.
        /// </summary>
        public async Task<SftpClient> ConnectClient()
        {
            BuildServerInfo buildServerInfo = GetBuildServerInfo();
            if (buildServerInfo == null)
                return null;

            var host = buildServerInfo.BuildsServerHost;
            var login = buildServerInfo.BuildServerLogin;
            var password = buildServerInfo.BuildServerPassword;
            if (string.IsNullOrEmpty(login) || string.IsNullOrEmpty(password))
                return null;

            var connectionInfo = new ConnectionInfo(host, login, new PasswordAuthenticationMethod(login, password));
            var sftp = new SftpClient(connectionInfo);
            try
            {
                sftp.Connect();
            }
            catch (Exception e)
            {
                return null;
            }

            return sftp;
        }

        /// <summary>
        /// Maps each non-hidden subdirectory of BuildsServerDirectory to the non-hidden entries
        /// inside it. For example, top-level "appA" and ".cache" yield only the key "appA". Returns
        /// null when there is no record or no connection, but an empty dictionary when listing
        /// throws.
        /// </summary>
        public async Task<Dictionary<string, List<AvailableDownload>>> GetAvaliableBuilds()
        {
            var buildServerInfo = GetBuildServerInfo();
            if (buildServerInfo == null)
                return null;

      

            var dir = buildServerInfo.BuildsServerDirectory;
            var client = ConnectClient();
            var sftp = client.Result;
            if (sftp == null)
                return null;
            try
            {
                Dictionary<string, List<AvailableDownload>> result = new Dictionary<string, List<AvailableDownload>>();
                var directories = sftp.ListDirectory(dir).Where(d => d.IsDirectory).Select(d => d.Name).ToList();

                foreach (var directory in directories)
                {
                    // The dot check also drops the "." and ".." entries that SFTP listings
                    // include.
                    if (directory.StartsWith("."))
                    {
                        continue;
                    }
                    // Entries here are not filtered by type, so a subdirectory inside an app
                    // folder is listed like a build.
                    var files = sftp.ListDirectory(dir + "/" + directory);

                    List<AvailableDownload> avaliableBuildModels = new List<AvailableDownload>();

                    foreach (var file in files)
                    {
                        if (file.Name.StartsWith("."))
                            continue;

                        avaliableBuildModels.Add(new AvailableDownload
                        {
                            Name = file.Name,
                            Size = file.Length,
                            CreationTime = file.LastWriteTime
                        });
                    }
                    result.Add(directory, avaliableBuildModels);
                }
                sftp.Disconnect();
                return result;
            }
            catch
            {
                sftp.Disconnect();
                return new Dictionary<string, List<AvailableDownload>>();
            }
        }

        /// <summary>
        /// Uses its own connection to find an exact name match in BuildsServerDirectory/appPath. It
        /// returns 0 for a missing record, a failed connection, an absent file or a listing error,
        /// so 0 cannot be told apart from an empty file.
        /// </summary>
        public async Task<long> GetRemoteBuildSize(string appPath, string buildName)
        {
            
            var buildServerInfo = GetBuildServerInfo();
            if (buildServerInfo == null)
                return 0;

            var dir = buildServerInfo.BuildsServerDirectory;
            var remoteDirectory = dir + "/" + appPath;
            var client = ConnectClient();
            var sftp = client.Result;
            if (sftp == null)
                return 0;
            try
            {
                var files = sftp.ListDirectory(remoteDirectory);
                var build = files.FirstOrDefault(f => f.Name == buildName);
                sftp.Disconnect();
                return build == null ? 0 : build.Length;
            }
            catch
            {
                sftp.Disconnect();
                return 0;
            }
        }

        /// <summary>
        /// Filename must be set. A non-empty downPath replaces the default folder
        /// BuildsToDownloadPath/AppPath for the local file.
        /// </summary>
        public async Task Download(Download download, string downPath = "")
        {
            if (download.Filename == null)
                return;
            var buildServerInfo = GetBuildServerInfo();
            if (buildServerInfo == null)
                return;

            using (var dataContext = Startup.dataContext)
            {
                var downloadsSettings = dataContext.SettingsItems.FirstOrDefault()?.DownloadsSettings;
                string dir = buildServerInfo.BuildsServerDirectory;
                string directoryToDownload = dataContext.SettingsItems.FirstOrDefault()?.BuildsToDownloadPath;
      
                // The check uses the caller-supplied download.Size. On failure it only sends a
                // WebSocket error message; DownloadError is not raised.
                if (!CheckFreeSpaceOnDrive(directoryToDownload, download.Size))
                {
                    Message message = new Message(MessageWidgetType.Error, $"Not enough disk space for build installation.");
                    WebSocketService.SendMessage(new WebSocketMessage<Message>() { Type = MessageType.StringMessage, Body = message });
                    return;
                }

                // Example: BuildsToDownloadPath "D:\Builds", AppPath "appA", Filename "b.zip"
                // gives D:\Builds\appA\b.zip; with downPath "E:\tmp" it gives E:\tmp\b.zip.
                // CheckDownloads measures progress only at the default location.
                var localFileName = System.IO.Path.Combine(directoryToDownload, download.AppPath, download.Filename);
                if (downPath != string.Empty)
                {
                    localFileName = System.IO.Path.Combine(downPath, download.Filename);
                }
                var remoteDirectory = dir + "/" + download.AppPath;
                var client = ConnectClient();
                var sftp = client.Result;
                if (sftp == null || !sftp.IsConnected)
                    return;

                //Если не идет закачка такого билда - начинаем
                lock (_collectionsLock)
                    if (_downloads.Any(d => d.Filename == download.Filename))
                        return;

                // Takes entries whose names contain Filename, with an exact match first, because
                // OrderBy sorts false before true. For "b.zip", given "b.zip.tmp" and "b.zip", it
                // picks "b.zip". Take(1) makes the loop run at most once.
                var files = sftp.ListDirectory(remoteDirectory).Where(f => f.Name.Contains(download.Filename)).OrderBy(f => f.Name != download.Filename).Take(1);
                foreach (var file in files)
                {
                    var remoteFileName = file.Name;
                    // An existing local file is resumed by appending. The remote size is fetched
                    // again over a separate connection and becomes Download.Size for progress.
                    if (System.IO.File.Exists(localFileName))
                    {
                        // ContinueDownload is async void, so on its first retry delay control
                        // returns here and this await may complete before retries finish.
                        await Task.Run(() => ContinueDownload(localFileName, GetRemoteBuildSize(download.AppPath, remoteFileName).Result, remoteDirectory, remoteFileName, sftp, download.AppPath, download.Filename));
                    }
                    else
                    {
                        // DownloadNewFile never awaits, so this await waits for the whole
                        // transfer.
                        await Task.Run(() => DownloadNewFile(localFileName, GetRemoteBuildSize(download.AppPath, remoteFileName).Result, remoteDirectory, remoteFileName, sftp, download.AppPath, download.Filename));
                        // ContinueDownload disconnects and unregisters its own client, but new
                        // downloads are cleaned up here.
                        sftp.Disconnect();
                        lock (_collectionsLock)
                            _clients.Remove(sftp);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the live list itself, not a copy, so callers see later additions and removals.
        /// </summary>
        public List<Download> GetDownloads()
        {
            return _downloads;
        }

        /// <summary>
        /// Creates or truncates the local file, registers a Download at 0 in all three collections
        /// and copies the whole remote file. If the result is short, or the copy throws while the
        /// Download is still registered, it resumes through ContinueDownload.
        /// </summary>
        private async void DownloadNewFile(string localFileName, long fileLength, string remoteDirectory, string remoteFileName, SftpClient sftp, string appPath, string fileName)
        {
            //Если не идет закачка такого билда - начинаем
            lock (_collectionsLock)
                foreach (var d in _downloads)
                {
                    if (d.Filename == fileName)
                    {
                        return;
                    }
                }
            // Creates the parent folder, so the first download for an AppPath works.
            string dir = System.IO.Path.GetDirectoryName(localFileName);
            if (!System.IO.Directory.Exists(dir))
            {
                System.IO.Directory.CreateDirectory(dir);
            }
            using (var fileStream = System.IO.File.Create(localFileName))
            {
                var load = new Download
                {
                    Filename = fileName,
                    AppPath = appPath,
                    Size = fileLength,
                    Downloaded = 0,
                    FilePath = localFileName,
                    Downloader = "Sftp"
                };
                // Registration comes before the transfer so StopDownload can dispose the client
                // and stream mid-copy, which makes DownloadFile throw into the catch below.
                lock (_collectionsLock)
                {
                    _streams.Add(fileStream, load);
                    _clients.Add(sftp, load);
                    _downloads.Add(load);
                }
                if (!sftp.IsConnected)
                    return;
                try
                {
                    string filePath = remoteDirectory + "/" + remoteFileName;
                    sftp.DownloadFile(filePath, fileStream);
                    fileStream.Flush();
                    // The stream was flushed first, so FileInfo reports every byte written so far.
                    var remoteSize = GetRemoteBuildSize(appPath, remoteFileName).Result;
                    var localFileSize = new System.IO.FileInfo(localFileName).Length;
                    if (localFileSize < remoteSize)
                    {
                        sftp.Disconnect();
                        fileStream.Close();
                        // The stream is closed and the client disconnected first. ContinueDownload
                        // then reconnects, opens the existing file in Append mode and fetches only
                        // the missing tail.
                        ContinueDownload(localFileName, fileLength, remoteDirectory, remoteFileName, sftp, appPath, fileName);
                    }
                    sftp.Disconnect();
                    lock (_collectionsLock)
                        _clients.Remove(sftp);
                }
                catch (Exception e)
                {
                    // A Download removed by StopDownload or StopAllDownloads ends here silently.
                    if (!_downloads.Contains(load))
                        return; // stopped
                    // Raised with a null sender, while DownloadsChange passes this.
                    DownloadError.Invoke(null, new DownloadResult
                    {
                        Download = load,
                        Error = e.Message
                    });
                    DownloadsChange?.Invoke(this, _downloads);
                    sftp.Disconnect();
                    lock (_collectionsLock)
                        _clients.Remove(sftp);
                    fileStream.Close();
                    ContinueDownload(localFileName, fileLength, remoteDirectory, remoteFileName, sftp, appPath, fileName);
                }
            }
        }

        /// <summary>
        /// Resumes by appending to the local file from the remote offset equal to its current
        /// length. Any exception other than a missing path or a disposed object causes another
        /// attempt one second later. Each attempt builds a new Download and overwrites the client's
        /// entry in _clients.
        /// </summary>
        private async void ContinueDownload(string localFileName, long fileLength, string remoteDirectory, string remoteFileName, SftpClient sftp, string appPath, string fileName)
        {
            bool retry = false;
            do
            {
                bool retrying = retry;
                retry = false;
                try
                {
                    if (!sftp.IsConnected)
                    {
                        sftp.Connect();
                    }
                    if (!sftp.Exists(remoteDirectory))
                        return;

                    var destinationFile = localFileName;
                    // Any existing file forces Append, so bytes already on disk are kept; Create
                    // is used only when no file exists.
                    FileMode mode = retrying ? FileMode.Append : FileMode.Create;
                    if (System.IO.File.Exists(destinationFile))
                        mode = FileMode.Append;

                    using (FileStream destinationStream = new FileStream(destinationFile, mode))
                    {
  

                        string filePath = $"{remoteDirectory}/{remoteFileName}";
                        using (Stream sourceStream = sftp.OpenRead(filePath))
                        {
                            var load = new Download
                            {
                                Filename = fileName,
                                AppPath = appPath,
                                Size = fileLength,
                                Downloaded = 0,
                                FilePath = localFileName,
                                Downloader = "Sftp"
                            };

                            var size = new System.IO.FileInfo(destinationFile).Length;
                            // Example: 300 MB on disk of 1,000 MB expected gives 0.3, so the
                            // Download is listed. A complete file (ratio 1 or more) is not
                            // re-listed. With fileLength 0 the ratio is infinity or NaN, and
                            // neither compares below 1.
                            var loaded = (double)size / load.Size;
                            lock (_collectionsLock)
                            {
                                if (loaded < 1)
                                {
                                    _downloads.Add(load);
                                }

                                _clients[sftp] = load;
                                _streams.Add(destinationStream, load);
                            }
                            // Starts reading where the local file ends: with 300 MB local, reading
                            // begins at byte 314,572,800.
                            sourceStream.Seek(destinationStream.Length, SeekOrigin.Begin);
                            // CopyTo copies everything from that offset to the end of the remote
                            // file.
                            sourceStream.CopyTo(destinationStream);
                            byte[] buffer = new byte[80 * 1024];
                            ulong total = (ulong)destinationStream.Length;

                            int read;
                            while ((read = sourceStream.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                destinationStream.Write(buffer, 0, read);
                                total += (ulong)read;
                            }
                        }

                    }
                }
                catch (SftpPathNotFoundException)
                {
                }
                catch (ObjectDisposedException)
                {
                }
                catch
                {
                    // The retry runs with retrying set, so the file opens in Append mode. The
                    // delay is this method's first real await.
                    retry = true;
                    await Task.Delay(TimeSpan.FromSeconds(1));

                }
            } while (retry);
            try
            {
                // StopDownload may already have disposed the client, so ObjectDisposedException is
                // ignored.
                sftp.Disconnect();
            }
            catch (ObjectDisposedException)
            {
            }
            lock (_collectionsLock)
                _clients.Remove(sftp);
        }

        /// <summary>
        /// Runs on each timer tick. For every listed download whose default-location file exists,
        /// it sets Downloaded to the size ratio rounded to two places. Because of the rounding, 996
        /// MB of 1,000 MB rounds to 1.0 and counts as done.
        /// </summary>
        private async void CheckDownloads()
        {
            // Quick exit taken without the lock.
            if (_downloads.Count < 1)
                return;

            List<Download> downloadsToRemove = new List<Download>();
            lock (_collectionsLock)
            using (var dataContext = Startup.dataContext)
            {
                string path = dataContext.SettingsItems.FirstOrDefault().BuildsToDownloadPath;
                // Iterates over a snapshot of the list; entries marked done are removed after the
                // loop.
                foreach (var d in _downloads.ToList())
                {
                    if (downloadsToRemove.Contains(d))
                        continue;

                    var load = d;
                    string fullPath = System.IO.Path.Combine(path, load.AppPath, load.Filename);
                    // A missing file gets no progress update and no DownloadsChange for that
                    // entry.
                    if (!System.IO.File.Exists(fullPath))
                    {
                        continue;
                    }
                    var size = new System.IO.FileInfo(fullPath).Length;
                    var loaded = (double)size / load.Size;
                    load.Downloaded = Math.Round(loaded, 2);
                    log.Information("Downloaded " + load.Downloaded);
                   
                    if (load.Downloaded >= 1)
                    {
                        log.Information("Done");
                        downloadsToRemove.Add(load);
                        var streams = _streams.Where(k => k.Value.Filename == load.Filename);
                        foreach (var st in streams)
                        {
                            st.Key.Close();
                            _streams.Remove(st.Key);
                        }
                        try
                        {
                            // When no client matches, FirstOrDefault yields a pair with a null
                            // key, and Remove(null) throws ArgumentNullException, which is logged
                            // here.
                            _clients.Remove(_clients.Where(k => k.Value.Filename == load.Filename).FirstOrDefault().Key);
                        }
                        catch (Exception e)
                        {
                            log.Error(e.Message);
                        }
                        DownloadDone.Invoke(null, new DownloadResult
                        {
                            Download = load
                        });

                    }

                    // Raised once for each examined download, while the lock is held, with the
                    // live list.
                    DownloadsChange?.Invoke(this, _downloads);
                }

                foreach (var toRemove in downloadsToRemove)
                {
                    // For each download marked done, removes the first entry sharing its Filename;
                    // a null match makes Remove return false.
                    _downloads.Remove(_downloads.Where(d => d.Filename == toRemove.Filename).FirstOrDefault());
                }
            }
        }

        /// <summary>
        /// Disconnects and disposes the first client whose Download has this Filename, unregisters
        /// it, and closes that file's streams. The partial file stays on disk, so a later Download
        /// call resumes it through ContinueDownload.
        /// </summary>
        public async void StopDownload(string build)
        {
            var client = _clients.Where(cl => cl.Value.Filename == build).FirstOrDefault().Key;
            var load = _clients.Where(cl => cl.Value.Filename == build).FirstOrDefault().Value;
            // With no match the default pair has a null key, so nothing happens.
            if (client == null)
                return;

            _clients.Remove(client);
            _downloads.Remove(load);
            client.Disconnect();
            client.Dispose();

            // Iterates over a snapshot so entries can be removed inside the loop.
            foreach (var st in _streams.Where(s => s.Value.Filename == build).ToList())
            {
                st.Key.Dispose();
                st.Key.Close();
                _streams.Remove(st.Key);
            }
        }

        /// <summary>
        /// Clearing _downloads makes a failing DownloadNewFile treat the failure as a stop rather
        /// than raising DownloadError.
        /// </summary>
        public async void StopAllDownloads()
        {
            foreach (var client in _clients)
            {
                client.Key.Disconnect();
                client.Key.Dispose();
            }

            _clients.Clear();
            _downloads.Clear();
            foreach (var stream in _streams)
            {
                stream.Key.Close();
                stream.Key.Dispose();
            }

            _streams.Clear();
        }

        /// <summary>
        /// The interval is 1000 ms times SecondsBtwCheckLoadings, so 5 gives 5000 ms. AutoReset
        /// repeats the timer. A zero or negative setting makes the Timer constructor throw.
        /// </summary>
        private async void SetTimer()
        {
            using (var dataContext = Startup.dataContext)
            {
                var timerDelayMs = 1000;
                var delay = dataContext.SettingsItems.FirstOrDefault().DownloadsSettings.SecondsBtwCheckLoadings;

                _aTimer = new Timer(timerDelayMs * delay);
                _aTimer.Elapsed += OnTimedEvent;
                _aTimer.AutoReset = true;
                _aTimer.Enabled = true;
            }
        }

        /// <summary>
        /// Elapsed fires on a pool thread, and the check is queued without awaiting, so a slow
        /// check can overlap the next tick; the lock inside serialises them.
        /// </summary>
        private async void OnTimedEvent(object client, ElapsedEventArgs e)
        {
            Task.Run(() => CheckDownloads());
        }

        /// <summary>
        /// Requires free space of at least 2.5 times the build size plus 10 GB. Free space is
        /// counted in whole GB by long division. Example: a 4 GB build needs 4 + 6 + 10 = 20 GB,
        /// and 19.9 GB free counts as 19, giving false. The directory must be a rooted path, or
        /// DriveInfo throws.
        /// </summary>
        bool CheckFreeSpaceOnDrive(string directoryToDownload, long size)
        {
            var drive = new System.IO.DriveInfo(System.IO.Path.GetPathRoot(directoryToDownload));
            var freeSpace = drive.AvailableFreeSpace;
            var freeSpaceInGb = freeSpace / _bytesInGb;
            var maxBuildSize = (size + (size * 1.5)) / _bytesInGb + _diskSpaceSafetyMarginInGb;
            if (freeSpaceInGb >= maxBuildSize)
            {
                return true;
            }
            else
                return false;
        }
    }

}
