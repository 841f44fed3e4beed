// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
using System;
using System.Configuration;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Microsoft.Graph
{
    /// <summary>
    /// The entry to the directory's REST resources under BaseUrl; each request is authenticated
    /// by the provider and answered as JSON.
    /// </summary>
    public class GraphServiceClient
    {
        private static readonly HttpClient HttpClient = new HttpClient();

        private static readonly JsonSerializer Serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
            NullValueHandling = NullValueHandling.Ignore,
            Converters = { new StringEnumConverter(new CamelCaseNamingStrategy()) }
        });

        /// <summary>
        /// The service's address, unless the appSettings key Microsoft.Graph.BaseUrl names another
        /// (the tests: a listener on this machine).
        /// </summary>
        public GraphServiceClient(IAuthenticationProvider authenticationProvider)
            : this(ConfigurationManager.AppSettings["Microsoft.Graph.BaseUrl"] ?? "https://graph.microsoft.com/v1.0", authenticationProvider)
        {
        }

        public GraphServiceClient(IAuthenticationProvider authenticationProvider, IHttpProvider httpProvider)
            : this(authenticationProvider)
        {
        }

        public GraphServiceClient(string baseUrl, IAuthenticationProvider authenticationProvider)
        {
            BaseUrl = baseUrl.TrimEnd('/');
            AuthenticationProvider = authenticationProvider;
        }

        public string BaseUrl { get; set; }

        public IAuthenticationProvider AuthenticationProvider { get; private set; }

        public GroupsCollectionRequestBuilder Groups
        {
            get { return new GroupsCollectionRequestBuilder(this, BaseUrl + "/groups"); }
        }

        public UsersCollectionRequestBuilder Users
        {
            get { return new UsersCollectionRequestBuilder(this, BaseUrl + "/users"); }
        }

        public SubscribedSkusCollectionRequestBuilder SubscribedSkus
        {
            get { return new SubscribedSkusCollectionRequestBuilder(this, BaseUrl + "/subscribedSkus"); }
        }

        public DirectoryObjectsCollectionRequestBuilder DirectoryObjects
        {
            get { return new DirectoryObjectsCollectionRequestBuilder(this, BaseUrl + "/directoryObjects"); }
        }

        public DirectoryRolesCollectionRequestBuilder DirectoryRoles
        {
            get { return new DirectoryRolesCollectionRequestBuilder(this, BaseUrl + "/directoryRoles"); }
        }

        /// <summary>
        /// The signed-in user of the token.
        /// </summary>
        public UserRequestBuilder Me
        {
            get { return new UserRequestBuilder(this, BaseUrl + "/me"); }
        }

        /// <summary>
        /// The JSON answer of one request; a status other than success throws a ServiceException
        /// with that status and the service's error message.
        /// </summary>
        public PlacesCollectionRequestBuilder Places
        {
            get { return new PlacesCollectionRequestBuilder(this, BaseUrl + "/places"); }
        }

        internal async Task<byte[]> GetBytesAsync(string url)
        {
            using (var request = new HttpRequestMessage(HttpMethod.Get, url))
            {
                await AuthenticationProvider.AuthenticateRequestAsync(request).ConfigureAwait(false);
                using (HttpResponseMessage response = await HttpClient.SendAsync(request).ConfigureAwait(false))
                {
                    if (!response.IsSuccessStatusCode)
                        throw new ServiceException(response.StatusCode, response.ReasonPhrase, null);
                    return await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                }
            }
        }

        internal async Task<JObject> SendAsync(HttpMethod method, string url, JObject body)
        {
            using (var request = new HttpRequestMessage(method, url))
            {
                if (body != null)
                    request.Content = new StringContent(body.ToString(), Encoding.UTF8, "application/json");
                await AuthenticationProvider.AuthenticateRequestAsync(request).ConfigureAwait(false);
                using (HttpResponseMessage response = await HttpClient.SendAsync(request).ConfigureAwait(false))
                {
                    string text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    JObject json = string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text);
                    if (!response.IsSuccessStatusCode)
                        throw new ServiceException(response.StatusCode, (string)json.SelectToken("error.message") ?? response.ReasonPhrase, (string)json.SelectToken("error.code"));
                    return json;
                }
            }
        }

        /// <summary>
        /// An object as the service's JSON.
        /// </summary>
        internal static JObject ToJson(object value)
        {
            return JObject.FromObject(value, Serializer);
        }

        /// <summary>
        /// A directory object as the JSON names its type (a user or a group), else as T.
        /// </summary>
        internal static T ToObject<T>(JToken item)
        {
            string type = item is JObject ? (string)item["@odata.type"] : null;
            Type target = typeof(T);
            if (type != null && type.StartsWith("#microsoft.graph.", StringComparison.Ordinal))
            {
                // The derived type the item names (#microsoft.graph.user, .fileAttachment and the like).
                string name = type.Substring("#microsoft.graph.".Length);
                Type derived = typeof(GraphServiceClient).Assembly.GetType("Microsoft.Graph." + char.ToUpperInvariant(name[0]) + name.Substring(1));
                if (derived != null && target.IsAssignableFrom(derived))
                    target = derived;
            }
            return (T)item.ToObject(target);
        }
    }
}
