/*
 * Registers a build for an app. It POSTs the build's version, release, download URL, file name and
 * MD5 as a JSON body to apps/{app.Id}/builds, using the retry behaviour of PostMethod.
 */
using System;
using Talmetia.Model;
using Newtonsoft.Json;

namespace Talmetia.API.Internal.App
{
    public class AddAppBuildRequest : PostMethod<BuildInfo>
    {
        /// <summary>
        /// A null app throws here when its Id is read. The other values are stored as given,
        /// without checks.
        /// </summary>
        public AddAppBuildRequest(AppInfo app, string version, Release release, string url, string fileName,
            string md5)
        {
            Uri = $"apps/{app.Id}/builds";
            Version = version;
            Release = release;
            Url = url;
            FileName = fileName;
            MD5 = md5;
        }

        protected override string Uri { get; }

        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("release")]
        public Release Release { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }

        [JsonProperty("filename")]
        public string FileName { get; set; }

        [JsonProperty("md5")]
        public string MD5 { get; set; }
    }
}
