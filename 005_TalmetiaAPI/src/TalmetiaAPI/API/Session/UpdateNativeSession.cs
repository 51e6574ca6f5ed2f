/*
 * POSTs a session's id and player count as session_uuid and persons to sessions/update_native,
 * using PostMethod's retries. A null session throws ArgumentNullException, and the values are
 * copied at construction, so later changes to the session are not sent.
 */
using System;
using Talmetia.Model;
using Newtonsoft.Json;

namespace Talmetia.API.Internal.Session
{
    public class UpdateNativeSession : PostMethod<Model.Session>
    {
        public UpdateNativeSession(Model.Session session)
        {
            session = session ?? throw new ArgumentNullException("session");
            Uri = "sessions/update_native";
            SessionUuid = session.Id;
            Persons = session.PlayersCount;
        }

        protected override string Uri { get; }

        [JsonProperty("session_uuid")]
        public Guid SessionUuid { get; set; }

        [JsonProperty("persons")]
        public int Persons { get; set; }
    }
}
