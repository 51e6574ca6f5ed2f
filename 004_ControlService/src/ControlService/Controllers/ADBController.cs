/*
 * Relays HTTP requests to an ADBService: package info, permission grant or revoke, the proximity
 * sensor switch, and APK or file installs. The two upload endpoints record an operation name with
 * the service, save the upload into the process's current directory, then pass that file to the
 * service on a background task that deletes it afterwards. So they reply true as soon as the file
 * is saved, before installation ends.
 */
using ControlService.Modules.ADB;
using ControlService.Models.ADB;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.IO;
using System.Threading.Tasks;

namespace ControlService.Controllers
{
    [ApiController]
    [Route("api/[controller]")]
    public class ADBController
    {
        private readonly ADBService _aDBService;

        public ADBController(ADBService aDBService)
        {
            _aDBService = aDBService;
        }

        [HttpGet]
        [Route("packageinfo/{packageName}")]
        public async Task<PackageInfo> GetPackageInfo(string packageName)
        {
            return _aDBService.GetPackageInfo(packageName);
        }

        [HttpGet]
        [Route("packageupdatepermission/{packageName}/{permission}/{set}")]
        public async Task<bool> UpdatePermission(string packageName, string permission, bool set)
        {
            // The set route segment picks the call: true grants, false revokes; the service's bool
            // is returned as is.
            return set ? _aDBService.GrantPermission(packageName, permission) : _aDBService.RevokePermission(packageName, permission);
        }

        [HttpGet]
        [Route("setsensor/{enable}")]
        public async Task<bool> SetSensor(bool enable)
        {
            return enable ? _aDBService.EnableProximitySensor() : _aDBService.DisableProximitySensor();
        }
        
        [HttpPost]
        [DisableRequestSizeLimit]
        [Route("installapk")]
        public async Task<bool> InstallApk(IFormFile file)
        {
            _aDBService.AddADBOperation("InstallApk");

            // Path.GetFileName keeps only the last segment of the client name, so "x/app.apk" is
            // saved as "app.apk" in the current directory.
            var filePath = Path.Combine(Environment.CurrentDirectory, Path.GetFileName(file.FileName));

            using (var stream = File.Create(filePath))
                await file.CopyToAsync(stream);


            // The background task owns the saved file and deletes it only after InstallApplication
            // returns.
            Task.Run(() => {
                _aDBService.InstallApplication(filePath);
                File.Delete(filePath);
            });

            return true;
        }

        [HttpPost]
        [DisableRequestSizeLimit]
        [Route("installcache/{path}")]
        public async Task<bool> InstallCache(IFormFile file, string path)
        {
            _aDBService.AddADBOperation("InstallFile");

            var filePath = Path.Combine(Environment.CurrentDirectory, Path.GetFileName(file.FileName));

            using (var stream = File.Create(filePath))
                await file.CopyToAsync(stream);

            // The path arrives as one route segment, with "*" turned into "/"; e.g.
            // "sdcard*Download" becomes "sdcard/Download".
            var destinationPath = path.Replace("*", "/");

            Task.Run(() => {
                // The saved file's bare name is passed as the target name, so it keeps its upload
                // name at the destination.
                _aDBService.UploadAndMove(filePath, destinationPath, Path.GetFileName(filePath));
                File.Delete(filePath);
            });

            return true;
        }

        [HttpGet]
        [Route("uninstallapk/{packageName}")]
        public async Task<bool> UninstallApk(string packageName)
        {
            return _aDBService.UninstallApplication(packageName, "", true).Result;
        }
    }
}
