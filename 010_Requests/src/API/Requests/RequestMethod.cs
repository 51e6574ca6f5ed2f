using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace RalreLio.API
{
    /// <summary>
    /// Builds, sends and decodes authenticated HTTP calls to the API. This non-generic base holds
    /// the credentials and the endpoint address, and one HttpClient with a cookie container that
    /// every request shares under a fixed timeout. The generic subclass turns the derived object's
    /// public properties into a query string, and for POST also into a JSON body. It then adds a
    /// Basic Authorization header and deserializes the reply into TResponse. A concrete request
    /// only names its endpoint through Uri and adds properties for its parameters.
    /// </summary>
    public abstract class RequestMethod
    {
        protected const string DefaultContentType = "application/json";
        protected const string AuthErrorResponse = "Authentification";

        /// <summary>
        /// Static, so cookies set by one response are sent with later requests from any
        /// RequestMethod instance.
        /// </summary>
        private static readonly HttpClientHandler ClientHandler = new HttpClientHandler
        {
            AllowAutoRedirect = true,
            UseCookies = true,
            CookieContainer = new CookieContainer(),
        };

        protected static readonly HttpClient Client = new HttpClient(ClientHandler);

        private static readonly TimeSpan TimeOut = TimeSpan.FromSeconds(15);

        private readonly string _login;
        private readonly string _password;
        /// <summary>
        /// Base64 of "login:password" used as the Basic credential. For example, login a and
        /// password b give "a:b" and then "YTpi". JsonIgnore keeps it out of the query and body.
        /// </summary>
        [JsonIgnore]
        public readonly string _auth;

        [JsonIgnore]
        protected abstract string Uri { get; }

        [JsonIgnore]
        protected string RequestUri => ApiDomain + @"/" + Uri + @"/";

        [JsonIgnore]
        public string ApiDomain { get; private set; }

        public RequestMethod(string login, string password, string apiDomain)
        {
            ApiDomain = apiDomain;
            _login = login;
            _password = password;
            _auth = Convert.ToBase64String(Encoding.UTF8.GetBytes(_login + ":" + _password));
        }

        /// <summary>
        /// Runs once for the shared client and adds the UI culture, then the current culture, to
        /// Accept-Language. Empty culture names, as with the invariant culture, are skipped.
        /// </summary>
        static RequestMethod()
        {
            if (!string.IsNullOrEmpty(CultureInfo.CurrentUICulture.Name))
                Client.DefaultRequestHeaders.AcceptLanguage.Add(StringWithQualityHeaderValue.Parse(CultureInfo.CurrentUICulture.Name));
            if (!string.IsNullOrEmpty(CultureInfo.CurrentCulture.Name))
                Client.DefaultRequestHeaders.AcceptLanguage.Add(StringWithQualityHeaderValue.Parse(CultureInfo.CurrentCulture.Name));
        }

        /// <summary>
        /// Sends the request under a 15-second cancellation and returns the raw body whatever the
        /// status code. Any cancellation is rethrown as TimeoutException. The token covers only
        /// SendAsync, not reading the body.
        /// </summary>
        protected static async Task<string> ProcessRequest(HttpRequestMessage request)
        {
            using (CancellationTokenSource cts = new CancellationTokenSource(TimeOut))
            {
                try
                {
                    HttpResponseMessage response = await Client.SendAsync(request, cts.Token);
                    string responseContent = await response.Content.ReadAsStringAsync();
                    return responseContent;
                }
                catch (OperationCanceledException)
                {
                    throw new TimeoutException();
                }
            }
        }
    }

    public abstract class RequestMethod<TResponse> : RequestMethod where TResponse : new()
    {
        public RequestMethod(string login, string password, string apiDomain) : base(login, password, apiDomain) { }

        protected virtual TResponse ProcessResponse(string response)
        {
            TResponse obj = JsonConvert.DeserializeObject<TResponse>(response);
            return obj;
        }

        /// <summary>
        /// The same properties are sent twice, once as the JSON body and once as the query string.
        /// </summary>
        public async Task<TResponse> PostAsync()
        {
            string json = JsonConvert.SerializeObject(this);
            StringContent content = new StringContent(json, Encoding.UTF8, DefaultContentType);

            string query = ObjectToQuery();
            string requestUri = RequestUri + query;
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, requestUri)
            {
                Content = content
            };
            request.Headers.Authorization = new AuthenticationHeaderValue("Basic", _auth);

            string responseJson = await ProcessRequest(request);
            return ProcessResponse(responseJson);
        }

        public virtual async Task<TResponse> GetAsync()
        {
            string query = ObjectToQuery();
            string requestUri = RequestUri + query;
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, requestUri);
            request.Headers.Authorization = new AuthenticationHeaderValue("Basic", _auth);

            string responseJson = await ProcessRequest(request);
            // A body exactly equal to AuthErrorResponse means the credentials were rejected. The
            // exception message is the constant's name, not its value.
            if (responseJson == AuthErrorResponse) throw new AuthException(nameof(AuthErrorResponse));

            return ProcessResponse(responseJson);
        }

        private string ObjectToQuery()
        {
            // Newtonsoft serialization leaves out JsonIgnore members and private fields, so only
            // request parameters remain. With LoadGame and GameId "7" the result is "?GameId=7".
            // An object with no properties gives an empty string rather than a lone "?".
            JObject joRequest = JObject.FromObject(this);
            string query = string.Join("&", from jp in joRequest.Children().Cast<JProperty>()
                                            select jp.Name + "=" + HttpUtility.UrlEncode(jp.Value.ToString()));
            return string.IsNullOrWhiteSpace(query) ? string.Empty : ("?" + query);
        }
    }
}
