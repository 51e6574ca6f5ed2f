using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using MaMa.API;

namespace MM.Talmetia.Tech.Api
{
    /// <summary>
    /// Ends a session on the MM service; the cookie "token" is the playground token.
    /// </summary>
    public class FinishSessionRequest : RequestMethod
    {
        public Guid SessionGuid { get; }

        public FinishSessionRequest(Guid sessionGuid)
        {
            SessionGuid = sessionGuid;
        }

        protected override string Uri => $"mm/lcs/api/finish/{SessionGuid}";

        public Task<RequestResult<Guid>> GetAsync(bool needDispose, int maxRetries, Cookie cookie)
        {
            return SendAsync<RequestResult<Guid>>(HttpMethod.Get, null, maxRetries, cookie, needDispose);
        }
    }
}
