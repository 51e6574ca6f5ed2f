using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ControlService.Models.Downloads;
using Renci.SshNet;

namespace ControlService.Modules.Download
{
    using Download = ControlService.Models.Download;

    /// <summary>
    /// Downloads builds from the default build server to the builds folder of this PC and reports their progress.
    /// </summary>
    public interface IDownloader
    {
        event EventHandler<DownloadResult> DownloadDone;
        event EventHandler<DownloadResult> DownloadError;
        event EventHandler<List<Download>> DownloadsChange;

        Task<SftpClient> ConnectClient();

        /// <summary>
        /// The builds on the server, by the application folder they are in.
        /// </summary>
        Task<Dictionary<string, List<AvailableDownload>>> GetAvaliableBuilds();

        Task Download(Download download, string downPath = "");

        List<Download> GetDownloads();

        void StopDownload(string build);
    }
}
