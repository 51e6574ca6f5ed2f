/*
 * PATCHes sessions/{id} with an ended time. That time is taken in UTC when the request is
 * constructed, not when it is sent.
 */
using System;
using Talmetia.Model;
using Newtonsoft.Json;

namespace Talmetia.API.Internal.Session
{
    public class UpdateSessionRequest : PatchMethod<Model.Session>
    {
        /// <summary>
        /// A null session throws here when its Id is read.
        /// </summary>
        public UpdateSessionRequest(Model.Session session) : this(session.Id)
        {
        }

        public UpdateSessionRequest(Guid sessionId)
        {
            Uri = $"sessions/{sessionId}";
            Ended = DateTime.UtcNow;
        }

        protected override string Uri { get; }

        [JsonProperty("ended")]
        public DateTime Ended { get; set; }
    }
}
