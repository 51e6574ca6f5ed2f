/*
 * Checks a token by POSTing it as {"token": ...} to playgrounds/check_token, with PostMethod's
 * retries, and returns the deserialized validation result.
 */
using System;
using System.Net.Http;
using Talmetia.Model;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Polly;
using Polly.Retry;
using Talmetia.API;

namespace Talmetia.API.Internal
{
    public class ValidatePlgToken : PostMethod<PlgTokenValidationResult>
    {
        public ValidatePlgToken(string token)
        {
            Uri = "playgrounds/check_token";
            Token = token;
        }

        protected override string Uri { get; }

        [JsonProperty("token")]
        public string Token { get; set; }
    }
}
