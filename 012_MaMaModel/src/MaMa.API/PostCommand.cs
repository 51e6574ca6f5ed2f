/*
 * A matchmaking command request. PostAsync posts the command as JSON through
 * RequestMethod.SendAsync, to the given domain plus "command" rather than to BaseUrl, with an
 * Authorization header of scheme Token carrying the secret.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using MaMa.Model;

namespace MaMa.API
{
    /// <summary>
    /// Posts a command (game state, start game) to the matchmaking server at domain, signed with the secret.
    /// </summary>
    public class PostCommand : RequestMethod
    {
        private readonly string _secret;
        private readonly string _domain;
        private readonly Command _command;

        public PostCommand(string secret, string domain, Command command)
        {
            _secret = secret;
            _domain = domain;
            _command = command;
        }

        protected override string Uri => "command";
        /// <summary>
        /// TrimEnd keeps a single slash before "command" when the domain already ends in "/".
        /// </summary>
        protected override string RequestUri => _domain.TrimEnd('/') + "/" + Uri;
        protected override AuthenticationHeaderValue Authorization => new AuthenticationHeaderValue("Token", _secret);

        /// <summary>
        /// With the default of 0 the request is sent once; n gives up to n further tries after
        /// network failures.
        /// </summary>
        public Task<CommandResponse> PostAsync(int maxRetries = 0)
        {
            return SendAsync<CommandResponse>(HttpMethod.Post, _command, maxRetries);
        }
    }
}
