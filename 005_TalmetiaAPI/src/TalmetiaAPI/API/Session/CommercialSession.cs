/*
 * Fetches a playground's commercial sessions with a GET to playgrounds/{id}/commercial_sessions.
 * The id is private, so no query string is added.
 */
using Talmetia.Model;
using Newtonsoft.Json;

namespace Talmetia.API.Internal.Session
{
    public class CommercialSession : GetMethod<CommercialSessionResponse>
    {
        private long _playgroundId;
        public CommercialSession(long playgroundId)
        {
            _playgroundId = playgroundId;
        }

        protected override string Uri => $"playgrounds/{_playgroundId}/commercial_sessions";
    }
}
