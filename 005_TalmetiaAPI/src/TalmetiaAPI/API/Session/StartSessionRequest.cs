/*
 * PUTs a session to sessions/{Session.Id}. The converter makes the body the session's own JSON,
 * not an object that wraps it under a Session key.
 */
using System;
using Talmetia.Model;
using Newtonsoft.Json;

namespace Talmetia.API.Internal.Session
{
    [JsonConverter(typeof(SessionRequestConverter))]
    public class StartSessionRequest : PutMethod<Model.Session>
    {
        public Model.Session Session { get; set; }

        /// <summary>
        /// This is read when the request is sent, so Session must be non-null by then.
        /// </summary>
        protected override string Uri => $"sessions/{Session.Id}";

        public StartSessionRequest(Model.Session session)
        {
            Session = session;
        }
    }
    
    class SessionRequestConverter : JsonConverter
    {
        public override bool CanConvert(Type t) => t == typeof(StartSessionRequest);

        public override object ReadJson(JsonReader reader, Type t, object existingValue, JsonSerializer serializer) => throw new NotSupportedException();

        public override void WriteJson(
            JsonWriter writer, object obj,
            JsonSerializer serializer)
        {
            if (obj is StartSessionRequest request)
            {
                var session = request.Session;
                // The session's type is not StartSessionRequest, so this converter does not apply
                // to it and the nested call cannot recurse.
                serializer.Serialize(writer, session);
            }
            else
            {
                serializer.Serialize(writer, null);
            }
        }
    }
}
