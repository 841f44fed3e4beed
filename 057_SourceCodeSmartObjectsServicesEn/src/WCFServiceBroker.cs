/*
 * Exposes a WCF service as SmartObject service objects and runs calls against it through a
 * dynamically generated proxy. The proxy factory is built from the configured metadata URL and
 * stored in DynamicProxyFactories under that URL. The properties re-read configuration and look
 * the factory up again on each access. Describing rebuilds the factory and turns the matching
 * proxy methods into service objects. Executing reuses the stored factory, creates one proxy per
 * call and maps inputs and outputs through the formatter. Errors from both paths go to
 * ErrorHandling.
 */
using SourceCode.SmartObjects.Services.Endpoints.Common;
using SourceCode.SmartObjects.Services.Endpoints.Common.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.WCFService.Extensions;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using WcfSamples.DynamicProxy;
using System.Net;
using System.Reflection;

namespace SourceCode.SmartObjects.Services.Endpoints.WCFService
{
    public class WCFServiceBroker : ServiceAssemblyBase
    {
        #region Data Members

        /// <summary>
        /// Static, so one lock is shared by every broker instance in the process. It serializes
        /// building and checking the stored proxy factories.
        /// </summary>
        static readonly object _dynamicProxyLocks = new object();

        #endregion

        #region Properties

        /// <summary>
        /// Looked up by the metadata URL string on every access. It can be null before
        /// CreateDynamicProxyFactory has stored a factory for that URL, and it reflects a
        /// replacement at once.
        /// </summary>
        public DynamicProxyFactory DynamicProxyFactory => DynamicProxyFactories.GetDynamicProxyFactory(ServiceMetadataURL.ToString());

        /// <summary>
        /// A new formatter is built on each access from the current factory's proxy assembly. It
        /// therefore dereferences DynamicProxyFactory and fails if no factory is stored yet.
        /// </summary>
        public JsonSerializerEndpointFormatter EndpointFormatter => Service.GetJavaScriptSerializerEndpointFormatter(DynamicProxyFactory.ProxyAssembly, MessagesToLog, "WCFServiceBroker");

        /// <summary>
        /// Returns the first exported non-interface type that implements an interface named like
        /// the endpoint contract, or null when none matches.
        /// </summary>
        public Type ProxyAssemblyType =>
            DynamicProxyFactory.ProxyAssembly
                               .GetExportedTypes()
                               .Where(t => t.GetInterface(ServiceEndpoint.Contract.Name) != null && !t.IsInterface)
                               .FirstOrDefault();

        /// <summary>
        /// Compares the full absolute URI in unescaped form, ignoring case under the current
        /// culture. Addresses that differ only in letter case or percent-escaping therefore match.
        /// Returns null when no endpoint has that address.
        /// </summary>
        public ServiceEndpoint ServiceEndpoint =>
            DynamicProxyFactory.Endpoints
                               .Where(i => Uri.Compare(i.Address.Uri, ServiceEndpointURL, UriComponents.AbsoluteUri, UriFormat.Unescaped, StringComparison.CurrentCultureIgnoreCase) == 0)
                               .FirstOrDefault();

        public Uri ServiceEndpointURL
        {
            get
            {
                string url = Service.ServiceConfiguration[Properties.Resources.ServiceEndpointURL].ToString();
                try
                {
                    return new Uri(url);
                }
                catch (UriFormatException uriEx)
                {
                    // An invalid value is rethrown as a plain Exception whose message adds the
                    // setting name and the raw value. The UriFormatException is kept as the inner
                    // exception.
                    throw new Exception($"{uriEx.Message}. {Properties.Resources.ServiceEndpointURL} [{url}]", uriEx);
                }
            }
        }

        public Uri ServiceMetadataURL
        {
            get
            {
                string url = Service.ServiceConfiguration[Properties.Resources.ServiceMetadataURL].ToString();
                try
                {
                    return new Uri(url);
                }
                catch (UriFormatException uriEx)
                {
                    // Same wrapping as ServiceEndpointURL, naming the metadata URL setting
                    // instead.
                    throw new Exception($"{uriEx.Message}. {Properties.Resources.ServiceMetadataURL} [{url}]", uriEx);
                }
            }
        }

        public bool StoreServiceMetadata
        {
            get
            {
                // A missing value, a non-string value, or text other than true or false leaves the
                // out variable false. Storing metadata is therefore off unless explicitly set.
                bool.TryParse(Service.ServiceConfiguration[Properties.Resources.StoreServiceMetadata] as string, out var storeServiceMetadata);
                return storeServiceMetadata;
            }
        }

        public int? TimeOut
        {
            get
            {
                // Null when the setting is missing or is not an integer. GetConfigSection
                // registers "60" as its default.
                if (int.TryParse(Service.ServiceConfiguration[Properties.Resources.SetTimeOut] as string, out var timeOut))
                {
                    return timeOut;
                }

                else
                {
                    return null;
                }
            }
        }

        public bool UseMexEndpoint
        {
            get
            {
                // Parsed like StoreServiceMetadata, so anything but a valid boolean string means
                // false.
                bool.TryParse(Service.ServiceConfiguration[Properties.Resources.UseMexEndpoint] as string, out var useMexEndpoint);
                return useMexEndpoint;
            }
        }

        #endregion

        #region Methods

        public override string DescribeSchema()
        {
            try
            {
                // An empty service name means only the name, display name and description are
                // filled in, and no proxy is built. Otherwise the proxy factory is rebuilt with
                // refresh and the service is described.
                if (string.IsNullOrEmpty(Service.Name))
                {
                    Service.Name = Properties.Resources.EndPointsWCFService;
                    Service.MetaData.DisplayName = $"{Properties.Resources.EndPointsWCFService} - {ServiceEndpointURL}";
                    Service.MetaData.Description = Properties.Resources.ServiceDescription;
                }

                else
                {
                    DynamicProxyCheck(true);
                }
            }

            catch (Exception ex)
            {
                // Errors are passed to ErrorHandling instead of thrown, and the base describe
                // still runs afterwards.
                this.ErrorHandling(ex);
            }

            return base.DescribeSchema();
        }

        /// <summary>
        /// Runs inside the lock right after CreateDynamicProxyFactory, so the factory it reads is
        /// the one just stored. Success is flagged only if every step completes.
        /// </summary>
        void ContinueDescribe()
        {
            ValidateServiceEndpoint();

            var proxyAssemblyType = ProxyAssemblyType;

            if (proxyAssemblyType == null)
            {
                // Thrown when the proxy assembly has no class for the endpoint's contract.
                throw new NullReferenceException(nameof(proxyAssemblyType));
            }

            // Keeps proxy methods whose name equals some contract operation name, so overloads
            // sharing that name all pass. IsSupportedAssemblyMethod then decides which of them
            // become service objects.
            var supportedMethods = proxyAssemblyType.GetMethods()
                                                    .Where(m => ServiceEndpoint.Contract.Operations.Any(i => i.Name == m.Name));

            foreach (var method in supportedMethods)
            {
                if (method.IsSupportedAssemblyMethod(EndpointFormatter))
                {
                    EndpointServiceObject.AddServiceObject(Service, EndpointFormatter, method);
                }
            }

            // Runs after the loop, so the method service objects created above already exist when
            // header and token properties are added.
            Service.AddHttpHeaderPropertyToMethods(EndpointFormatter);
            Service.AddUsernameTokenPropertyToMethods(EndpointFormatter);
            Service.AddSerializationServiceObjects(EndpointFormatter);

            var serializationServiceObject = new SerializationServiceObject(EndpointFormatter);

            serializationServiceObject.AddHttpHeaderServiceObjects(Service, Service.GetSystemTypesFolder());
            serializationServiceObject.AddUsernameTokenServiceObjects(Service, Service.GetSystemTypesFolder());

            Service.ServiceFolders.Sort();

            ServicePackage.IsSuccessful = true;
        }

        void CreateDynamicProxyFactory(bool refresh)
        {
            DynamicProxyFactory dynamicProxyFactory;

            if (StoreServiceMetadata)
            {
                // With storage on, metadata files go in a WCFProxyMetadata folder beside this
                // assembly, which is created on first use.
                var workingFolder = Path.Combine(Path.GetDirectoryName(GetType().Assembly.Location), "WCFProxyMetadata");

                if (!Directory.Exists(workingFolder))
                {
                    Directory.CreateDirectory(workingFolder);
                }

                // Request headers here are resolved with a separate formatter, because
                // EndpointFormatter needs the proxy assembly of a factory that may not exist yet.
                // The stored metadata XML and the refresh flag are passed on to the factory.
                dynamicProxyFactory = new DynamicProxyFactory(ServiceMetadataURL.ToString(),
                                                              Service.GetCredentials(),
                                                              UseMexEndpoint,
                                                              Service.Name,
                                                              workingFolder,
                                                              Service.ServiceMetadataXML,
                                                              refresh,
                                                              Service.GetHttpRequestHeaders(new JsonSerializerEndpointFormatter(false, null, MessagesToLog, "WCFServiceBroker")));

                // The factory's FilesXML is copied back into Service.ServiceMetadataXML, the same
                // field passed in above.
                Service.ServiceMetadataXML = dynamicProxyFactory.FilesXML;
            }

            else
            {
                dynamicProxyFactory = new DynamicProxyFactory(ServiceMetadataURL.ToString(),
                                                              Service.GetCredentials(),
                                                              UseMexEndpoint,
                                                              Service.Name,
                                                              Service.GetHttpRequestHeaders(new JsonSerializerEndpointFormatter(false, null, MessagesToLog, "WCFServiceBroker")));
            }

            // Replaces any factory stored for this metadata URL, so later reads of
            // DynamicProxyFactory return this one.
            DynamicProxyFactories.Update(ServiceMetadataURL.ToString(), dynamicProxyFactory);
        }

        void DynamicProxyCheck(bool isDescribe)
        {
            lock (_dynamicProxyLocks)
            {
                // Describe always rebuilds with refresh set. Execute builds only when nothing is
                // stored for the URL, so later executions reuse the factory.
                if (isDescribe || DynamicProxyFactory == null)
                {
                    CreateDynamicProxyFactory(isDescribe);
                }

                if (isDescribe)
                {
                    ContinueDescribe();
                }
            }
        }

        /// <summary>
        /// Executes this instance.
        /// </summary>
        public override void Execute()
        {
            try
            {
                DynamicProxyCheck(false);

                // Only the first service object and its first method are used.
                var serviceObject = Service.ServiceObjects[0];
                var method = serviceObject.Methods[0];
                var endpointMethodType = method.GetEndpointMethodType();
                var type = serviceObject.GetResolvedType(EndpointFormatter);

                switch (endpointMethodType)
                {
                    case EndpointMethodType.Method:

                        var methodInfo = method.GetResolvedMethod(EndpointFormatter, type);

                        if (methodInfo == null)
                        {
                            throw new InvalidOperationException(string.Format(Properties.Resources.MethodInfoNullError, serviceObject.Name, method.Name, Service.Name));
                        }

                        var inputParameters = methodInfo.CreateInputParameters(EndpointFormatter, serviceObject, true);
                        object output = null;

                        // Checked again here because the configured endpoint URL may match no
                        // endpoint of the stored factory.
                        ValidateServiceEndpoint();

                        IEnumerable<HttpHeader> httpHeaders;

                        // One proxy per call, disposed by the using block whether the call
                        // succeeds or throws.
                        using (var proxy = DynamicProxyFactory.CreateProxy(ServiceEndpoint))
                        {
                            try
                            {
                                // Timeout, credentials, request headers and the user name token
                                // are all applied before CallMethod. A null TimeOut is passed
                                // through as it is.
                                proxy.SetMaxBindingValues(TimeOut);
                                Service.SetCredentials(proxy);
                                SetHttpRequestHeaders(proxy);
                                proxy.UsernameTokenProp = Service.GetUsernameToken(EndpointFormatter);
                                output = proxy.CallMethod(methodInfo.Name,
                                                          inputParameters,
                                                          Service.GetAddHttpRequestHeaderConfigurationSetting(),
                                                          Service.GetAddHttpResponseHeaderPropertyConfigurationSetting(),
                                                          Service.GetUsernameTokenPropertyConfigurationSetting());
                                httpHeaders = GetHttpResponseHeaders(proxy);
                            }

                            catch
                            {
                                // With debugging enabled, the proxy's endpoint description is
                                // added to the service messages before the exception is rethrown
                                // to the outer catch.
                                if (proxy != null && Service.GetDebuggingEnabledSettingValue())
                                {
                                    ServicePackage.ServiceMessages.Add(proxy.ChannelFactory.Endpoint.ToLogMessage());
                                }

                                throw;
                            }
                        }

                        // Output and response headers are mapped after the proxy is disposed,
                        // using values captured inside the block.
                        EndpointServiceObject.PopulateReturnProperties(EndpointFormatter, method, serviceObject, methodInfo, inputParameters, output);
                        this.SetHttpHeaderResponsePropertyValue(EndpointFormatter, httpHeaders);

                        break;
                    case EndpointMethodType.Serialization:
                        var serializationMethodDispatcher = new SerializationServiceObject(EndpointFormatter);
                        serializationMethodDispatcher.Execute(method);
                        break;
                    default:
                        // Any other method type is thrown here and reported through ErrorHandling.
                        throw new ArgumentOutOfRangeException(nameof(endpointMethodType));
                }

                // Reached only if no step threw; failures go to ErrorHandling without setting
                // IsSuccessful here.
                ServicePackage.IsSuccessful = true;
            }

            catch (Exception ex)
            {
                this.ErrorHandling(ex);
            }
        }

        IEnumerable<HttpHeader> GetHttpResponseHeaders(DynamicProxy proxy)
        {
            var httpHeaders = new List<HttpHeader>();

            // Returns an empty list, never null, when the response header setting is off or the
            // proxy has no headers. Otherwise it returns one HttpHeader per header name.
            if (Service.GetAddHttpResponseHeaderPropertyConfigurationSetting() && proxy != null && proxy.HttpResponseHeaders != null)
            {
                foreach (string key in proxy.HttpResponseHeaders.AllKeys)
                {
                    httpHeaders.Add(new HttpHeader() { Name = key, Value = proxy.HttpResponseHeaders[key] });
                }
            }

            return httpHeaders;
        }

        void SetHttpRequestHeaders(DynamicProxy proxy)
        {
            // A non-empty OAuth token becomes an Authorization header of the form "Bearer
            // <token>". It is added before the configured headers.
            if (!string.IsNullOrEmpty(Service.ServiceConfiguration.ServiceAuthentication.OAuthToken))
            {
                proxy.AddHttpRequestHeader(HttpRequestHeader.Authorization.ToString(), string.Format("{0} {1}", "Bearer", Service.ServiceConfiguration.ServiceAuthentication.OAuthToken));
            }

            foreach (var httpHeader in Service.GetHttpRequestHeaders(EndpointFormatter))
            {
                proxy.AddHttpRequestHeader(httpHeader.Name, httpHeader.Value);
            }
        }

        /// <summary>
        /// Extends this instance.
        /// </summary>
        public override void Extend()
        {
        }

        /// <summary>
        /// Gets the configuration section.
        /// </summary>
        /// <returns></returns>
        public override string GetConfigSection()
        {
            // The metadata and endpoint URLs are added with the flag true and an empty default.
            // The mex, metadata storage and timeout settings get false with defaults "false",
            // "false" and "60", which the properties above parse.
            Service.ServiceConfiguration.Add(Properties.Resources.ServiceMetadataURL, true, string.Empty);
            Service.ServiceConfiguration.Add(Properties.Resources.UseMexEndpoint, false, "false");
            Service.ServiceConfiguration.Add(Properties.Resources.ServiceEndpointURL, true, string.Empty);
            Service.ServiceConfiguration.Add(Properties.Resources.StoreServiceMetadata, false, "false");
            Service.ServiceConfiguration.Add(Properties.Resources.SetTimeOut, false, "60");
            Service.AddHttpHeadersConfigurationSettings();
            Service.AddDefaultConfigurationSettings();
            Service.AddDefaultHttpHeadersConfigurationSetting();
            Service.AddUsernameTokenConfigurationSettings();
            return base.GetConfigSection();
        }

        void ValidateServiceEndpoint()
        {
            // Thrown when no endpoint from the metadata matches ServiceEndpointURL; the message
            // ends with that URL.
            if (ServiceEndpoint == null)
            {
                throw new Exception($"{Properties.Resources.ErrorServiceEndpointDoesNotExit}. {ServiceEndpointURL}");
            }
        }

        #endregion
    }
}
