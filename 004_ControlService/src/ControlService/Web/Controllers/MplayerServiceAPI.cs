/*
 * Forwards control commands to a remote player service on a video surface. Each public method
 * builds a path under mplayercontrollernew and calls Get or Post with a surface Guid; both look
 * the surface up in the current video surface settings to build the base address. Get uses a
 * blocking WebRequest and returns the body text, while Post sends JSON through HttpClient and
 * returns null on any error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using ControlService.Models.Settings;
using ControlService.Modules.Registry;
using ControlService.Modules;
using Newtonsoft.Json;
using VideoSurface.API;
using System.Text;
using System.Net;
using static System.Net.WebRequestMethods;

namespace ControlService.Web.Controllers
{
    public class MplayerServiceAPI : ApiController
    {
        /// <summary>
        /// One HttpClient per controller instance, used only by Post.
        /// </summary>
        private HttpClient _httpClient = new HttpClient();
        private async Task<string> Get(string url, Guid guid)
        {
            // Find returns null when no configured surface has this Guid, and the next line then
            // throws NullReferenceException.
            MplayerSettings surface = ConfigService.Instance.Settings.Item().VideoSurfaceSettings.Surfaces.Find(s => s.Guid == guid);
            var request = WebRequest.Create(string.Format("http://{0}:{1}/{2}", surface.Ip, surface.Port, url));
            request.Method = "Get";
            WebResponse response = request.GetResponse();

            // Logs the response object itself, so the text is whatever its ToString returns, not a
            // status code.
            Log.Info(string.Format("{0} status {1}",request.RequestUri,response));
            string body;
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                body = reader.ReadToEnd();
            }
            response.Close();
            return body;
        }

        private async Task<string> Post<TResult, TArg>(string uri, TArg data, Guid guid)
        {
            MplayerSettings surface = ConfigService.Instance.Settings.Item().VideoSurfaceSettings.Surfaces.Find(s => s.Guid == guid);
            // No slash is inserted here, so uri must start with one, as in
            // "/mplayercontrollernew/profileset".
            string address = string.Format("http://{0}:{1}{2}", surface.Ip, surface.Port, uri);
            try
            {
                StringContent content = null;
                // A null argument posts with no body.
                if (data != null)
                {
                    string postData = JsonConvert.SerializeObject(data);
                    content = new StringContent(postData, Encoding.UTF8, "application/json");
                }
                HttpResponseMessage response = await _httpClient.PostAsync(address, content);
                // Non-success statuses become exceptions here and, like network errors, are logged
                // and turned into a null result.
                response.EnsureSuccessStatusCode();
                string responseBody = await response.Content.ReadAsStringAsync();
                return responseBody;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "error in POST:"+ address);
                return null;
            }
           
        }

        public async Task StartVideoOnScreen(int screenNumber,Guid guid)
        {
            await Get(string.Format("mplayercontrollernew/startvideo?screennum={0}", screenNumber), guid);
        }

        public async Task StartStreamOnScreen(int port, int screenNumber,Guid guid)
        {
            await Get(string.Format("mplayercontrollernew/startstream?port={0}&screennum={1}", port, screenNumber), guid);
        }

        public async Task ClosePlayerOnScreen(int screenNum,Guid guid)
        {
            await Get(string.Format("mplayercontrollernew/stopvideo?screennum={0}", screenNum), guid);
        }

        public async Task<string> StartVideoOnAllScreens(Guid guid)
        {
            // Result blocks on Get, which has no awaits and runs synchronously, so this method
            // completes before it returns its task.
            return Get("mplayercontrollernew/startall", guid).Result;
        }

        public async Task<string> StartSyncVideos(Guid guid)
        {

            return Get("mplayercontrollernew/StartSyncVideos", guid).Result;

        }

        public async Task<string> StartMultiScreenVideo(Guid guid)
        {
            return Get("mplayercontrollernew/StartMultiScreen", guid).Result;
        }

        public async Task<List<PlayerInfo>> GetPlayersInfo(Guid guid)
        {
            string lines = Get("mplayercontrollernew/info", guid).Result;
            // Expects the body to be a JSON array that maps onto PlayerInfo.
            return JsonConvert.DeserializeObject<List<PlayerInfo>>(lines);
        }

        public async Task<string> GetCurrentProfile(Guid guid)
        {
            return Get("mplayercontrollernew/profileget", guid).Result;
        }

        public async Task<string> GetDefaultProfile(Guid guid)
        {
            return Get("mplayercontrollernew/profilegetdefault", guid).Result;
        }

        public async Task<string> SetDefaultProfile(string profile, Guid guid)
        {
            // The profile string is serialized as JSON, so it is sent quoted and escaped; for
            // example, abc becomes "abc". A null result means the post failed.
            return await Post<string, string>("/mplayercontrollernew/profileset", profile, guid);
        }
    }
}
