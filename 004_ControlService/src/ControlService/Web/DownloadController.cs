/*
 * Maps HTTP routes for build downloads, removal, native install and uninstall, and the default
 * server setting onto DownloadService. Each action passes its route and body values straight to
 * one service call and returns that call's result. Actions with an agent guid act on a remote
 * agent, and the others act on builds held locally by the service.
 */
using ControlService.Models;
using ControlService.Models.Builds;
using ControlService.Modules.Download;
using HTTPProtocol;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SysProcess = System.Diagnostics.Process;
using HttpResult = System.Boolean;

namespace ControlService.Web
{
    [ApiController]
    [Route("api/[controller]")]
    public class DownloadController : ControllerBase
    {
        private readonly DownloadService _downloadService;

        public DownloadController(DownloadService downloadService)
        {
            _downloadService = downloadService;
        }

        [HttpPost]
        [Route("downloadlbuild")]
        public async Task<string> DownloadBuild([FromBody]Download download)
        {
            return await _downloadService.DownloadBuildFromServer(download);
        }

        [HttpGet]
        [Route("downloadedbuilds")]
        public async Task<List<string>> GetDownloadedBuilds()
        {
            return await _downloadService.GetDownloadedBuilds();
        }


        /// <summary>
        /// The route tokens apppath and buildname bind to appPath and buildName because parameter
        /// binding ignores case.
        /// </summary>
        [HttpGet]
        [Route("remove/{apppath}/{buildname}")]
        public async Task<string> Remove(string appPath, string buildName)
        {
            return await _downloadService.Remove(appPath, buildName);
        }

        [HttpGet]
        [Route("stopdownload/{buildname}")]
        public async Task<string> StopDownload(string buildName)
        {
            return await _downloadService.StopDownloadBuild(buildName);
        }

        /// <summary>
        /// The agent guid comes from the route and the download description from the body; the
        /// service takes them in the reverse order.
        /// </summary>
        [HttpPost]
        [Route("stopdownloadonagent/{guid}")]
        public async Task<HttpResult> StopDownloadBuildOnAgent(string guid, [FromBody] Download download)
        {
            return await _downloadService.StopDownloadBuildOnAgent(download, guid);
        }

        [HttpPost]
        [Route("downloadonagent/{guid}")]
        public async Task<HttpResult> DownloadBuildOnAgent(string guid, [FromBody] Download download)
        {
            return await _downloadService.DownloadBuildOnAgent(download, guid);
        }

        [HttpGet]
        [Route("removebuildonagent/{guid}/{appPath}/{buildVersion}")]
        public async Task<HttpResult> RemoveBuildOnAgent(string guid, string appPath, string buildVersion)
        {
            return await _downloadService.RemoveBuildOnAgent(guid, appPath, buildVersion);
        }
        /// <summary>
        /// The server IP is a route segment, so it has to be sent as a single path segment.
        /// </summary>
        [HttpPost]
        [Route("installnative/{appPath}/{buildVersion}/{serverIp}")]
        public async Task<HttpResult> InstallNative(string appPath, string buildVersion, string serverIp, [FromBody] ArtifactManifest manifest)
        {
            return await _downloadService.InstallNativeGame(appPath, buildVersion, serverIp, manifest);
        }
        [HttpPost]
        [Route("uninstallnative/")]
        public async Task<HttpResult> UninstallNative([FromBody] ArtifactManifest manifest)
        {
            // Reading .Result blocks the request thread until the uninstall finishes, instead of
            // awaiting it. The true flag is fixed for this endpoint.
            return _downloadService.UninstallApp(manifest, true).Result;
        }
        [HttpGet]
        [Route("getmanifest/{path}/{buildVersion}")]
        public async Task<ArtifactManifest> GetManifest(string path, string buildVersion)
        {
            // Runs synchronously despite being marked async; the manifest is read from the build's
            // zip for the given path and version.
            return _downloadService.GetManifestFromZip(path, buildVersion);
        }

        [HttpGet]
        [Route("setdefaultserver/{guid}")]
        public async Task<bool> SetDefaultServer(string guid)
        {
            // A string that does not parse as a Guid short-circuits to false, so the service is
            // not called. For example, "abc" returns false, while a valid guid returns whatever
            // SetDefaultServer returns.
            return Guid.TryParse(guid, out var guidValue) && _downloadService.SetDefaultServer(guidValue);
        }
    }
}
