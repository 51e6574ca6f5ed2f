/*
 * Fetches a playground's tech_sessions data with a GET to playgrounds/{id}/tech_sessions. The id
 * is private, so no query string is added.
 */
using Talmetia.Model;

namespace Talmetia.API.Internal.Session
{
    public class TechnicalSessionAllowed : GetMethod<TechSessionsReply>
    {
        private readonly long _playgroundId;

        public TechnicalSessionAllowed(long playgroundId)
        {
            _playgroundId = playgroundId;
        }

        protected override string Uri => $"playgrounds/{_playgroundId}/tech_sessions";
    }
}
