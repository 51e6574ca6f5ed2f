/*
 * The non-generic class holds one static HttpClient, cookie jar, base address and auth header
 * shared by every request, and the generic class turns a request object into an HTTP call and
 * parses the reply. Init must run before any request, because it sets ApiDomain and the Token
 * authorization header. Subclasses supply only Uri and their public properties. PostAsync
 * serializes those properties as the body and GetAsync sends none, and both go through
 * ProcessRequest and then ProcessResponse.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

using Newtonsoft.Json;

namespace AMS.API
{
    public abstract class RequestMethod
    {
        protected const string DefaultContentType = "application/json";
        [JsonIgnore]
        protected abstract String Uri { get; }
        [JsonIgnore]
        protected String RequestUri => ApiDomain + "/" + Uri;

        [JsonIgnore]
        public static string ApiDomain { get; protected set; }

        private static readonly HttpClientHandler ClientHandler;
        protected static readonly HttpClient Client;
        private static readonly TimeSpan TimeOut = TimeSpan.FromSeconds(15);

        static RequestMethod()
        {
            ClientHandler = new HttpClientHandler
            {
                AllowAutoRedirect = true,
                UseCookies = true,
                CookieContainer = new CookieContainer()
            };

            Client = new HttpClient(ClientHandler);
            // Each culture name is added only if it parses, for example en-US; both may be added,
            // with the UI culture first.
            if (StringWithQualityHeaderValue.TryParse(System.Globalization.CultureInfo.CurrentUICulture.Name, out var uiLanguage))
                Client.DefaultRequestHeaders.AcceptLanguage.Add(uiLanguage);
            if (StringWithQualityHeaderValue.TryParse(System.Globalization.CultureInfo.CurrentCulture.Name, out var language))
                Client.DefaultRequestHeaders.AcceptLanguage.Add(language);
        }

        public static void Init(String token, String apiDomain)
        {
            ApiDomain = apiDomain;
            // Replaces the header on the shared client, so a later Init switches all later
            // requests of every subclass to the new token.
            Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Token", token);
        }

        public static void Init(String token, String serviceUrl, int servicePort, String serviceProtocol)
        {
            Init(token, $"{serviceProtocol}://{serviceUrl}:{servicePort}");
        }

        protected static async Task<String> ProcessRequest(HttpRequestMessage request)
        {
            // The 15 second token goes only to SendAsync. A timeout becomes TimeoutException, and
            // the body is returned whatever the status code.
            using (var cts = new System.Threading.CancellationTokenSource(TimeOut))
            {
                try
                {
                    var response = await Client.SendAsync(request, cts.Token);
                    String responseContent = await response.Content.ReadAsStringAsync();
                    return responseContent;
                }
                catch (OperationCanceledException)
                {
                    throw new TimeoutException();
                }
            }
        }
    }

    public abstract class RequestMethod<TResponse> : RequestMethod
        where TResponse : new()
    {
        public async Task<TResponse> PostAsync()
        {
            // Static ApiDomain and the JsonIgnore members stay out of the body, so only the
            // subclass's public properties are sent.
            var json = JsonConvert.SerializeObject(this);
            var content = new StringContent(json, Encoding.UTF8, DefaultContentType);
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, RequestUri ?? "")
            {
                Content = content
            };
            var responseJson = await ProcessRequest(request);
            Console.WriteLine(RequestUri);
            return ProcessResponse(responseJson);
        }

        public virtual async Task<TResponse> GetAsync()
        {
            var request = new HttpRequestMessage(HttpMethod.Get, RequestUri ?? "");
            var responseJson = await ProcessRequest(request);
            Console.WriteLine(RequestUri);
            return ProcessResponse(responseJson);
        }

        protected virtual TResponse ProcessResponse(String response)
        {
            var result = JsonConvert.DeserializeObject<TResponse>(response);
            return result;
        }
    }
}
