/*
 * Sends control commands over HTTP to the controller at a surface's Ip and Port. Most public
 * methods build a mplayercontrollernew path, with any query arguments, and pass it to Get, which
 * returns the whole response body as text. SetDefaultProfile alone goes through Post, which sends
 * its argument as JSON. GetPlayersInfo turns the info response into PlayerInfo objects. The
 * settings object is passed into each call, so one Player can drive several surfaces.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace VideoSurface.API
{
    public class Player
    {
        /// <summary>
        /// Shared by all Post calls; Get does not use it.
        /// </summary>
        private HttpClient _httpClient = new HttpClient();

        private async Task<string> Get(string url, MplayerSettings surface)
        {
            System.Net.WebRequest request = System.Net.WebRequest.Create(string.Format("http://{0}:{1}/{2}", surface.Ip, surface.Port, url));
            request.Method = "Get";
            // An error status or an unreachable host raises a WebException here, which reaches the
            // caller.
            System.Net.WebResponse response = request.GetResponse();
            if (response == null)
                return null;
            using (response)
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                return reader.ReadToEnd();
        }

        private async Task<string> Post<TResult, TArg>(string uri, TArg data, MplayerSettings surface)
        {
            // No slash is added here, so uri must start with one, as in
            // /mplayercontrollernew/profileset.
            string address = string.Format("http://{0}:{1}{2}", surface.Ip, surface.Port, uri);

            try
            {
                StringContent content = null;

                // A null argument is posted with no body.
                if (data != null)
                {
                    string postData = JsonConvert.SerializeObject(data);
                    content = new StringContent(postData, System.Text.Encoding.UTF8, "application/json");
                }
                var response = await _httpClient.PostAsync(address, content);

                // A non-success status throws here; the catch below turns it into a null result,
                // as it does for network and serialization errors.
                response.EnsureSuccessStatusCode();
                var responseBody = await response.Content.ReadAsStringAsync();

                return responseBody;
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        public async Task StartVideoOnScreen(int screenNumber, MplayerSettings surface)
        {
            // For screen 2 the path is mplayercontrollernew/startvideo?screennum=2; the response
            // text is discarded.
            await Get(string.Format("mplayercontrollernew/startvideo?screennum={0}", screenNumber), surface);
        }

        public async Task StartStreamOnScreen(int port, int screenNumber, MplayerSettings surface)
        {
            // Port 5000 on screen 1 gives startstream?port=5000&screennum=1.
            await Get(string.Format("mplayercontrollernew/startstream?port={0}&screennum={1}", port, screenNumber), surface);
        }

        public async Task ClosePlayerOnScreen(int screenNum, MplayerSettings surface)
        {
            await Get(string.Format("mplayercontrollernew/stopvideo?screennum={0}", screenNum), surface);
        }

        public async Task<string> StartVideoOnAllScreens(MplayerSettings surface)
        {
            return Get("mplayercontrollernew/startall", surface).Result;
        }

        public async Task<string> StartSyncVideos(MplayerSettings surface)
        {
            return Get("mplayercontrollernew/StartSyncVideos", surface).Result;
        }

        public async Task<string> StartMultiScreenVideo(MplayerSettings surface)
        {
            return Get("mplayercontrollernew/StartMultiScreen", surface).Result;
        }

        public async Task<List<PlayerInfo>> GetPlayersInfo(MplayerSettings surface)
        {
            var lines = Get("mplayercontrollernew/info", surface).Result;
            // The body must be a JSON array whose objects carry procId, typeOfContent and
            // screenNumber.
            return JsonConvert.DeserializeObject<List<PlayerInfo>>(lines);

        }

        public async Task<string> GetCurrentProfile(MplayerSettings surface)
        {
            return Get("mplayercontrollernew/profileget", surface).Result;
        }

        public async Task<string> GetDefaultProfile(MplayerSettings surface)
        {
            return Get("mplayercontrollernew/profilegetdefault", surface).Result;
        }

        public async Task<string> SetDefaultProfile(string profile, MplayerSettings surface)
        {
            // The profile is serialized as a JSON string, so it is sent in quotes rather than as
            // raw text; any failure yields null.
            return await Post<string, string>("/mplayercontrollernew/profileset", profile, surface);
        }

        public async Task<string> StartExplorer(MplayerSettings surface)
        {
            return Get("mplayercontrollernew/StartExplorer", surface).Result;
        }

        public async Task<string> StopExplorer(MplayerSettings surface)
        {
            return Get("mplayercontrollernew/StopExplorer", surface).Result;
        }

        public async Task<string> RebootPC(MplayerSettings surface)
        {
            return Get("mplayercontrollernew/RebootPC", surface).Result;
        }

    }
}
