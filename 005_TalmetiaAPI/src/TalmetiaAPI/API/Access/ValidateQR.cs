/*
 * POST request to limepay/activate_ticket whose body carries the QR text and playground id under
 * the JSON names qr and playground_id, with the reply read as QRValidationResponse.
 */
using Talmetia.Model;
using Newtonsoft.Json;

namespace Talmetia.API.Internal.Access
{
    public class ValidateQR : PostMethod<QRValidationResponse>
    {
        [JsonIgnore]
        protected override string Uri => "limepay/activate_ticket";

        public ValidateQR(string qr, string playgroundid)
        {
            QR = qr;
            Playground_id = playgroundid;
        }

        [JsonProperty("qr")]
        public string QR { get; set; }
        
        [JsonProperty("playground_id")]
        public string Playground_id { get; set; }
    }
}
