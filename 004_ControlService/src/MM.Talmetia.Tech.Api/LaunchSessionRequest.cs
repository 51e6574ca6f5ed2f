using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using MaMa.API;
using MMSessionService.Models;

namespace MM.Talmetia.Tech.Api
{
    /// <summary>
    /// Hands a session's launch arguments to the MM service (RequestMethod.Init sets its address); the cookie
    /// "token" is the playground token.
    /// </summary>
    public class LaunchSessionRequest : RequestMethod
    {
        private readonly MaMaSessionDescription _session;

        public LaunchSessionRequest(MaMaSessionDescription session)
        {
            _session = session;
        }

        protected override string Uri => "mm/lcs/api/launch";

        public Task<RequestResult<Guid>> PostAsync(int maxRetries, Cookie cookie)
        {
            return SendAsync<RequestResult<Guid>>(HttpMethod.Post, _session, maxRetries, cookie);
        }
    }
}
