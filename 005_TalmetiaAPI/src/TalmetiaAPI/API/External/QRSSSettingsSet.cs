/*
 * POST request to the versioned api/v2.2 ticket-activation path, carrying an LCS address, a string
 * port and an integer playground id; the reply is read as a bool.
 */
using Talmetia.Model;
using Newtonsoft.Json;

namespace Talmetia.API.External
{
    public class QRSSSettingsSet : PostMethod<bool>
    {
        [JsonIgnore]
        protected override string Uri => $"api/v2.2/limepay/activate_ticket/";

        public QRSSSettingsSet(string lcsIP, string lcsPort, int playgroundID)
        {
            LCSAddress = lcsIP;
            LCSPort = lcsPort;
            PlaygroundID = playgroundID;
        }

        public string LCSAddress { get; set; }
        public string LCSPort { get; set; }
        public int PlaygroundID { get; set; }
    }
}
