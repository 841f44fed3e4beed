/*
 * Talks to the Event Platform service over HTTP to list event objects and to create, read and
 * delete subscriptions. Each request builds its URL from the proxy's base address and the
 * load-balanced environment's Guid, and waits on the task result. Subscription calls return the
 * status code and reason phrase in a SubscriptionResult. The proxy is either injected through the
 * internal constructor or built lazily from the configured service type's endpoint, adding a
 * client certificate from the current user's store when one matches. Configuration and
 * LoadBalancedManager must be set before the first request.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.WebDesigner.ServerProvider;
using System;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using Xml = System.Xml.Linq;
using SourceCode.Designer.Client.EventPlatform;

namespace SourceCode.WebDesigner.Config.EventPlatform
{
    [RequireConfigurationManager]
    [RequireLoadBalancedServerManager]
    public class EventManager : BaseAPI, IEventPlatformManager, IDisposable
    {
        /// <summary>
        /// Service type id looked up in configuration to find the Event Platform endpoint.
        /// </summary>
        const string EventPlatformServiceTypeId = "e0ab558e-2b4d-43c4-97c7-08d7a7a7dd4e";

        const string GetEventObjectsUri = "api/V1/DesignTime/{0}/EventObjects";
        const string SubscriptionUri = "api/V1/DesignTime/{0}/Subscriptions";
        const string GetSubscriptionUri = "api/V1/DesignTime/{0}/Subscriptions/{1}";
        const string DeleteSubscriptionUri = "api/V1/DesignTime/{0}/Subscriptions/{1}";

        /// <summary>
        /// Proxy built on demand by Http when none was injected; kept so it is created only once.
        /// </summary>
        private IHttpProxy _autoCreatedProxy;
        /// <summary>
        /// Injected proxy; when set, Http uses it instead of the auto-created one.
        /// </summary>
        private IHttpProxy _httpProxy;

        private Hosting.Server.Interfaces.IConfigurationManager2 _configuration = null;
        private Hosting.Server.Interfaces.ILoadBalancedServerManager _loadBalancedManager = null;

        /// <summary>
        /// Leaves configuration, load balancer and proxy null; Configuration and
        /// LoadBalancedManager must be assigned before a request, and the proxy is then created on
        /// first use.
        /// </summary>
        public EventManager() : base() { }

        /// <summary>
        /// When httpProxy is non-null, Http uses it and no proxy is built from configuration.
        /// </summary>
        internal EventManager(Hosting.Server.Interfaces.IConfigurationManager2 configuration, Hosting.Server.Interfaces.ILoadBalancedServerManager loadBalancedServer, IHttpProxy httpProxy)
            : base()
        {
            _configuration = configuration;
            _loadBalancedManager = loadBalancedServer;
            _httpProxy = httpProxy;
        }

        /// <summary>
        /// Returns the raw response body on a success status, or null on any other status, so
        /// callers cannot tell which error occurred.
        /// </summary>
        public string GetEventsObjects()
        {
            var uri = string.Format(this.Http.BaseAddress.AbsoluteUri + EventManager.GetEventObjectsUri, LoadBalancedManager.Environment.Guid);
            var result = this.Http.GetAsync(uri).Result;
            if (result.IsSuccessStatusCode)
            {
                using (var content = result.Content)
                {
                    return content.ReadAsStringAsync().Result;
                }
            }
            else
            {
                return null;
            }
        }

        public ISubscriptionResult CreateSubscription(string json)
        {
            // Empty strings are rejected with ArgumentNullException as well as null.
            if (string.IsNullOrEmpty(json))
                throw new ArgumentNullException("json");

            var uri = string.Format(this.Http.BaseAddress.AbsoluteUri + EventManager.SubscriptionUri, LoadBalancedManager.Environment.Guid);
            using (var content = new StringContent(json))
            {
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                // EntityTagHeaderValue.Any is sent as If-None-Match: *, asking the server to
                // create the subscription only if it does not already exist; the status is
                // returned whether or not it succeeded, and Data stays null.
                HttpResponseMessage result = this.Http.PutAsync(uri, content, EntityTagHeaderValue.Any).Result;

                return new SubscriptionResult()
                {
                    StatusCode = (int)result.StatusCode,
                    ReasonPhrase = result.ReasonPhrase
                };
            }

        }

        public ISubscriptionResult GetSubscription(string identifier)
        {
            if (string.IsNullOrEmpty(identifier))
                throw new ArgumentNullException("identifier");

            var uri = string.Format(this.Http.BaseAddress.AbsoluteUri + EventManager.GetSubscriptionUri, LoadBalancedManager.Environment.Guid, identifier);
            // Data remains null unless the status is a success.
            string content = null;
            var result = this.Http.GetAsync(uri).Result;
            if (result.IsSuccessStatusCode)
            {
                content = result.Content.ReadAsStringAsync().Result;
            }

            return new SubscriptionResult()
            {
                StatusCode = (int)result.StatusCode,
                ReasonPhrase = result.ReasonPhrase,
                Data = content
            };
        }

        public ISubscriptionResult DeleteSubscription(string identifier)
        {
            if (string.IsNullOrEmpty(identifier))
                throw new ArgumentNullException("identifier");

            // The subscription is fetched first to obtain its ETag, which the DELETE sends as
            // If-Match so the server can refuse if the subscription changed in between.
            var uri = string.Format(this.Http.BaseAddress.AbsoluteUri + EventManager.GetSubscriptionUri, LoadBalancedManager.Environment.Guid, identifier);
            var get = this.Http.GetAsync(uri).Result;
            if (get.IsSuccessStatusCode)
            {
                var uridel = string.Format(this.Http.BaseAddress.AbsoluteUri + EventManager.DeleteSubscriptionUri, LoadBalancedManager.Environment.Guid, identifier);
                var delete = this.Http.DeleteAsync(uridel, get.Headers.ETag).Result;
                return new SubscriptionResult()
                {
                    StatusCode = (int)delete.StatusCode,
                    ReasonPhrase = delete.ReasonPhrase
                };
            }
            else if (get.StatusCode == HttpStatusCode.NotFound)
            {
                // A missing subscription counts as already deleted and is reported as 200 with no
                // reason phrase.
                return new SubscriptionResult()
                {
                    StatusCode = 200,
                    ReasonPhrase = null
                };
            }

            // Any other GET failure, such as a 500, is returned as is and no delete is attempted.
            return new SubscriptionResult()
            {
                StatusCode = (int)get.StatusCode,
                ReasonPhrase = get.ReasonPhrase
            };
        }


        #region Private Methods
        /// <summary>
        /// Builds the proxy from the Event Platform service type's endpoint; throws when the
        /// configuration has no such service type.
        /// </summary>
        private IHttpProxy CreateNewHttpProxy()
        {
            // Look up the Event Platform part of the Service Instance
            Hosting.Server.Interfaces.ServiceType serviceType = this.Configuration.GetServiceType(EventPlatformServiceTypeId);
            if (serviceType == null)
                throw new Exception("Event Platform Service Type is null");

            // Redirects are not followed, and client certificates are supplied manually from the
            // store below.
            var handler = new HttpClientHandler()
            {
                AllowAutoRedirect = false,
                ClientCertificateOptions = ClientCertificateOption.Manual
            };

            var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            X509Certificate2 cert = null;
            // Takes the first certificate in the current user's personal store whose subject
            // string matches exactly; with no match, requests go out without a client certificate.
            foreach (X509Certificate2 x509 in store.Certificates)
            {
                if (x509.Subject == "CN=Platform Contributor, O=CALRELIO")
                {
                    cert = x509;
                    break;
                }
            }
            if (cert != null)
                handler.ClientCertificates.Add(cert);

            // Requests time out after 30 seconds and ask for JSON responses by default.
            var client2 = new HttpClient(handler)
            {
                BaseAddress = new Uri(serviceType.Endpoint),
                Timeout = TimeSpan.FromSeconds(30),
                DefaultRequestHeaders =
                {
                    { "Accept", "application/json" }
                }
            };
            return new HttpProxy(client2);
        }
        #endregion

        #region Properties

        /// <summary>
        /// Resolves the proxy for every request: the injected one if present, otherwise one built
        /// on first access and reused.
        /// </summary>
        IHttpProxy Http
        {
            get
            {
                if (_httpProxy == null)
                {
                    if (_autoCreatedProxy == null)
                        _autoCreatedProxy = CreateNewHttpProxy();
                    return _autoCreatedProxy;
                }
                return _httpProxy;
            }
        }

        /// <summary>
        /// Gets or sets the instance of <see cref="Hosting.Server.Interfaces.IConfigurationManager2"/>
        /// </summary>
        public Hosting.Server.Interfaces.IConfigurationManager2 Configuration
        {
            get { return _configuration; }
            set { _configuration = value; }
        }

        public Hosting.Server.Interfaces.ILoadBalancedServerManager LoadBalancedManager
        {
            get { return _loadBalancedManager; }
            set { _loadBalancedManager = value; }
        }

        /// <summary>
        /// Result returned to callers; setters are internal, so only code in this assembly fills
        /// it.
        /// </summary>
        [Serializable()]
        class SubscriptionResult : ISubscriptionResult
        {
            public int StatusCode
            {
                get;
                internal set;
            }
            public string ReasonPhrase
            {
                get;
                internal set;
            }
            public string Data
            {
                get;
                internal set;
            }
        }
        #endregion

        #region Cleanup
        private bool _isDisposed = false;

        public bool IsDisposed { get { return _isDisposed; } }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Returns early on a second call; the disposing flag is not consulted, so the finalizer
        /// also closes and disposes Connection.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_isDisposed)
                return;

            if (Connection != null)
            {
                Connection.Close();
                Connection.Dispose();
            }

            _isDisposed = true;
        }

        ~EventManager()
        {
            Dispose(false);
        }
        #endregion
    }
}
