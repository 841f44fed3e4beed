// Stand-in for the Azure Notification Hubs client (see Microsoft.Azure.NotificationHubs.csproj).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Microsoft.Azure.NotificationHubs
{
    /// <summary>
    /// A client of one notification hub. The connection string's Endpoint is the hub namespace
    /// (sb:// is reached over https://), and its SharedAccessKeyName and SharedAccessKey sign each
    /// request.
    /// </summary>
    public class NotificationHubClient
    {
        private static readonly HttpClient _http = new HttpClient();
        private readonly Uri _endpoint;
        private readonly string _hubPath;
        private readonly string _keyName;
        private readonly string _key;

        private NotificationHubClient(Uri endpoint, string keyName, string key, string hubPath)
        {
            _endpoint = endpoint;
            _keyName = keyName;
            _key = key;
            _hubPath = hubPath;
        }

        public static NotificationHubClient CreateClientFromConnectionString(string connectionString, string notificationHubPath)
        {
            var settings = connectionString.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(x => x.Split(new[] { '=' }, 2))
                .Where(x => x.Length == 2)
                .ToDictionary(x => x[0].Trim(), x => x[1].Trim(), StringComparer.OrdinalIgnoreCase);
            string endpoint, keyName, key;
            if (!settings.TryGetValue("Endpoint", out endpoint) || !settings.TryGetValue("SharedAccessKeyName", out keyName) || !settings.TryGetValue("SharedAccessKey", out key))
                throw new ArgumentException("The connection string needs Endpoint, SharedAccessKeyName and SharedAccessKey.", "connectionString");
            var uri = new UriBuilder(endpoint);
            if (uri.Scheme == "sb")
            {
                uri.Scheme = "https";
                uri.Port = -1;
            }
            return new NotificationHubClient(uri.Uri, keyName, key, notificationHubPath);
        }

        /// <summary>
        /// Sends the template properties to the registrations with any of the tags.
        /// </summary>
        public async Task SendTemplateNotificationAsync(IDictionary<string, string> properties, IEnumerable<string> tags)
        {
            var uri = new Uri(_endpoint, _hubPath + "/messages/?api-version=2015-01");
            using (var request = new HttpRequestMessage(HttpMethod.Post, uri))
            {
                request.Content = new StringContent(JsonConvert.SerializeObject(properties), Encoding.UTF8, "application/json");
                request.Headers.TryAddWithoutValidation("Authorization", Signature(uri));
                request.Headers.Add("ServiceBusNotification-Format", "template");
                request.Headers.Add("ServiceBusNotification-Tags", string.Join(" || ", tags));
                using (var response = await _http.SendAsync(request).ConfigureAwait(false))
                {
                    // A failed answer throws InvalidOperationException in this stub. The Azure
                    // client reports failures through its own MessagingException types instead.
                    // This method also completes with no result, where the library's returns a
                    // NotificationOutcome.
                    if (!response.IsSuccessStatusCode)
                        throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "The notification hub answered {0} {1}.", (int)response.StatusCode, response.ReasonPhrase));
                }
            }
        }

        /// <summary>A shared access signature of the address, valid for an hour.</summary>
        private string Signature(Uri uri)
        {
            var resource = Uri.EscapeDataString(uri.GetLeftPart(UriPartial.Path).ToLowerInvariant());
            var expiry = ((long)(DateTime.UtcNow.AddHours(1) - new DateTime(1970, 1, 1)).TotalSeconds).ToString(CultureInfo.InvariantCulture);
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(_key)))
            {
                var signature = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(resource + "\n" + expiry)));
                return string.Format(CultureInfo.InvariantCulture, "SharedAccessSignature sr={0}&sig={1}&se={2}&skn={3}", resource, Uri.EscapeDataString(signature), expiry, _keyName);
            }
        }
    }
}
