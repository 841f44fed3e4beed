/*
 * Turns a web service's WSDL into a generated proxy assembly, publishes that proxy's SOAP methods
 * and serializable types as service objects, and runs calls through the proxy. The
 * configuration-backed properties supply the URL, timeout, flags and default client value, and
 * most of them fall back to a default when a setting is missing or unparsable. DescribeSchema
 * either only names an unnamed service or rebuilds the proxy and adds service objects. Execute
 * rebuilds the proxy only when none is cached for the URL, then either calls a SOAP method or runs
 * a serialization method. One static lock serializes proxy creation, and a separate static helper
 * caches XmlSerializer instances per type for XML round trips.
 */
#region Using Directives

using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Web.Services.Protocols;
using System.Threading;
using System.Collections.Generic;
using System.Xml.Serialization;

using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.Endpoints.Common;
using SourceCode.SmartObjects.Services.Endpoints.Common.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.WebService.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.WebService.Properties;

#endregion

namespace SourceCode.SmartObjects.Services.Endpoints.WebService
{
    /// <summary>
    /// Service Assembly Base
    /// </summary>
    public class WebServiceBroker : ServiceAssemblyBase
    {
        #region Fields and Constants

        /// <summary>
        /// Key under which the decimal precision string is added to the service metadata properties
        /// during describe.
        /// </summary>
        private const string MaximumDecimalValue = "DecimalMaxValue";
        /// <summary>
        /// Fallback precision used when the configuration holds no precision value; the same string
        /// is registered as that setting's default in GetConfigSection.
        /// </summary>
        private const string DefaultDecValue = "23,9";
        private const string _nameSpace = "WebServiceBroker";
        /// <summary>
        /// Static, so every broker instance shares it: proxy creation and the describe pass that
        /// follows run one at a time across instances.
        /// </summary>
        private static readonly Object _dynamicProxyLocks = new Object();
        /// <summary>
        /// Overwritten on each DescribeSchema from configuration before being published to
        /// metadata.
        /// </summary>
        private String maxDecVal = DefaultDecValue;

        #endregion

        #region Properties

        /// <summary>
        /// Gets whether a SoapHttpClientProtocol parameter is added to the methods
        /// </summary>
        /// <value>
        /// True when the parameter is added.
        /// </value>
        public Boolean AddSoapHttpClientProtocolParameterToMethods
        {
            get
            {
                // A missing setting or text Boolean.TryParse rejects gives false; "True" or "true"
                // gives true, but "yes" or "1" gives false.
                object objFlagValue = Service.ServiceConfiguration[Resources.AddSoapHttpClientProtocolParameterToMethods];
                bool flag;

                if (objFlagValue == null || !Boolean.TryParse(objFlagValue.ToString(), out flag))
                    return false;

                return flag;
            }
        }

        /// <summary>
        /// Gets the proxy assembly
        /// </summary>
        /// <value>
        /// The proxy assembly created for the web service URL.
        /// </value>
        public Assembly Assembly
        {
            // Looked up by the current WSDL URL on every access; CreateAssembly stores the built
            // proxy under that same URL, and DynamicProxyCheck treats null as not built yet.
            get { return Assemblies.GetAssembly(WSDLLocation); }
        }

        /// <summary>
        /// Gets the default SoapHttpClientProtocol value
        /// </summary>
        /// <value>
        /// The serialized default SoapHttpClientProtocol value.
        /// </value>
        public String DefaultSoapHttpClientProtocolValue
        {
            get
            {
                object objDefaultSoapHttpClientProtocolValue = Service.ServiceConfiguration[Resources.DefaultSoapHttpClientProtocolValue];

                // Null when the setting is absent; Execute treats null and empty the same and
                // skips deserializing a default client.
                return objDefaultSoapHttpClientProtocolValue == null ? null : objDefaultSoapHttpClientProtocolValue.ToString();
            }
        }

        /// <summary>
        /// Gets the endpoint formatter
        /// </summary>
        /// <value>
        /// The endpoint formatter.
        /// </value>
        public JsonSerializerEndpointFormatter EndpointFormatter
        {
            // Obtained from Service on each access using the current proxy assembly, so it depends
            // on the proxy having been built and stored first.
            get { return Service.GetJavaScriptSerializerEndpointFormatter(Assembly, MessagesToLog, _nameSpace); }
        }

        /// <summary>
        /// Gets the SoapHttpClientProtocol type
        /// </summary>
        /// <value>
        /// The SoapHttpClientProtocol type exported by the proxy assembly.
        /// </value>
        public Type SoapHttpClientProtocolType
        {
            get
            {
                if (Assembly == null)
                    return null;

                Type soapProtocolType = typeof(SoapHttpClientProtocol);
                // Picks the first exported type assignable to SoapHttpClientProtocol; if the proxy
                // exports several client classes only that first one is used, and null results if
                // there is none.
                Type type = Assembly.GetExportedTypes().Where(t => soapProtocolType.IsAssignableFrom(t)).FirstOrDefault();

                return type;
            }
        }

        /// <summary>
        /// Gets the Web Service URL
        /// </summary>
        /// <value>
        /// The web service URL.
        /// </value>
        public String WSDLLocation
        {
            // Serves both as the cache key for the proxy assembly and as the source passed to
            // GetWSDLStreams.
            get { return Service.ServiceConfiguration[Resources.WebServiceUrl].ToString(); }
        }

        /// <summary>
        /// Gets the Save Metadata option
        /// </summary>
        /// <value>
        /// The Save Metadata option (whether metadata from imported assemblies would be stored in SmartObject Service package).
        /// </value>
        public Boolean SaveMetadata
        {
            get
            {
                object objSaveMetadataValue = Service.ServiceConfiguration[Resources.StoreServiceMetadata];
                bool flag;

                if (objSaveMetadataValue == null || !Boolean.TryParse(objSaveMetadataValue.ToString(), out flag))
                    return false;

                return flag;
            }
        }

        /// <summary>
        /// Gets the Timeout value
        /// </summary>
        /// <value>The Timeout value</value>
        public Int32 TimeOut
        {
            get
            {
                Int32 timeout;
                // The setting is read with as String, so a non-string value, a missing value or
                // unparsable text all fall back to 100. The value is in seconds: Execute
                // multiplies it by 1000, so 100 becomes 100000 ms.
                if (Int32.TryParse(Service.ServiceConfiguration[Resources.SetTimeOut] as String, out timeout))
                    return timeout;

                return 100;
            }
        }

        /// <summary>
        /// Gets the KeepAlive value
        /// </summary>
        /// <value>The KeepAlive value</value>
        public Boolean KeepAlive
        {
            get
            {
                string KeepAliveConnection = Service.ServiceConfiguration[Resources.KeepAlive] as String;
                bool flag;

                // Unlike the other flags, a missing or unparsable value defaults to true, matching
                // the "True" default registered in GetConfigSection.
                if (KeepAliveConnection == null || !Boolean.TryParse(KeepAliveConnection.ToString(), out flag))
                    return true;

                return flag;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets the schema.
        /// </summary>
        /// <returns>A string containing the schema.</returns>
        public override String DescribeSchema()
        {
            try
            {
                // Precision is re-read from configuration on every describe and falls back to the
                // default when unset.
                maxDecVal = Service.ServiceConfiguration[Resources.DecimalPrecisionValue] == null ? DefaultDecValue : Service.ServiceConfiguration[Resources.DecimalPrecisionValue].ToString();
                Service.MetaData.ServiceProperties.Add(MaximumDecimalValue, maxDecVal);

                // An empty name marks the first describe: only the name, display name ("<name> -
                // <url>") and description are set, and no proxy is built. A named service instead
                // rebuilds the proxy and adds its service objects.
                if (String.IsNullOrEmpty(Service.Name))
                {
                    Service.Name = Resources.EndpointsWebService;
                    Service.MetaData.DisplayName = Resources.EndpointsWebService + " - " + WSDLLocation;
                    Service.MetaData.Description = Resources.ServiceDescription;
                }
                else
                {
                    DynamicProxyCheck(true);
                    ServicePackage.IsSuccessful = true;
                }
            }
            catch (Exception ex)
            {
                // Errors are passed to ErrorHandling rather than rethrown, and base.DescribeSchema
                // still runs afterwards.
                this.ErrorHandling(ex);
            }

            return base.DescribeSchema();
        }

        /// <summary>
        /// Executes this instance.
        /// </summary>
        public override void Execute()
        {
            try
            {
                // Passing false reuses a cached proxy when one exists and skips adding service
                // objects.
                DynamicProxyCheck(false);

                // Only the first service object and its first method are executed.
                ServiceObject serviceObject = Service.ServiceObjects[0];
                Method method = serviceObject.Methods[0];
                EndpointMethodType endpointMethodType = method.GetEndpointMethodType();
                Type instanceType = serviceObject.GetResolvedType(EndpointFormatter);

                switch (endpointMethodType)
                {
                    case EndpointMethodType.Method:
                        {
                            SoapHttpClientProtocol instance = null;

                            // Client instance precedence: a non-empty per-call parameter value
                            // replaces the configured default, and only when neither produces an
                            // instance is a new one created from the resolved type.
                            if (!string.IsNullOrEmpty(this.DefaultSoapHttpClientProtocolValue))
                                instance = EndpointFormatter.Deserialize(this.DefaultSoapHttpClientProtocolValue, SoapHttpClientProtocolType) as SoapHttpClientProtocol;

                            MethodParameter soapHttpClientProtocolParameter = method.GetParameter(EndpointPropertyType.SoapHttpClientProtocol);

                            if (soapHttpClientProtocolParameter != null)
                            {
                                object soapHttpClientProtocol = soapHttpClientProtocolParameter.GetFormattedValue();

                                if (soapHttpClientProtocol != null && soapHttpClientProtocol.ToString() != String.Empty)
                                    instance = EndpointFormatter.Deserialize(soapHttpClientProtocol.ToString(), SoapHttpClientProtocolType) as SoapHttpClientProtocol;
                            }

                            if (instance == null)
                                instance = Assembly.CreateInstance(instanceType.Name) as SoapHttpClientProtocol;

                            // Converts the configured seconds to the milliseconds Timeout expects.
                            instance.Timeout = (this.TimeOut * 1000);
                            // Must precede the Credentials assignment: setting
                            // UseDefaultCredentials to false nulls the credentials, so doing it
                            // afterwards would discard the ones set on the next line.
                            instance.UseDefaultCredentials = false;
                            instance.Credentials = Service.GetCredentials();

                            // Looked up by reflection, so only proxies that expose SetOAuthToken
                            // receive the OAuth token; others are called without it.
                            if (instance.GetType().GetMethod("SetOAuthToken") != null)
                                instance.GetType().GetMethod("SetOAuthToken").Invoke(instance, new object[] { base.Service.ServiceConfiguration.ServiceAuthentication.OAuthToken });

                            // Request headers are pushed into the client before the call, and
                            // response headers are read back from the same instance after it.
                            this.SetHttpRequestHeaders(instance);

                            EndpointServiceObject.Execute(EndpointFormatter, method, instance);

                            this.GetHttpResponseHeaders(instance);
                        }
                        break;
                    case EndpointMethodType.Serialization:
                        {
                            // Serialization methods run on the formatter alone and make no web
                            // service call.
                            SerializationServiceObject json = new SerializationServiceObject(this.EndpointFormatter);

                            json.Execute(method);
                        }
                        break;
                    default:
                        // Any other method type ends in this exception, which the catch below
                        // hands to ErrorHandling.
                        throw new ArgumentOutOfRangeException("endpointMethodType");
                }

                // Reached only when the selected branch completed without throwing.
                ServicePackage.IsSuccessful = true;
            }
            catch (Exception ex)
            {
                this.ErrorHandling(ex);
            }
        }

        /// <summary>
        /// Extends this instance.
        /// </summary>
        public override void Extend()
        {
        }

        /// <summary>
        /// Gets the config section.
        /// </summary>
        /// <returns>The associated configuration section.</returns>
        public override String GetConfigSection()
        {
            // Enables values that can be overridden by design-time properties.
            Service.ServiceConfiguration.Add(Resources.WebServiceUrl, true, String.Empty);
            // Defaults are stored as strings that the properties parse back; false.ToString()
            // gives "False", which Boolean.TryParse accepts.
            Service.ServiceConfiguration.Add(Resources.AddSoapHttpClientProtocolParameterToMethods, true, false.ToString());
            Service.ServiceConfiguration.Add(Resources.DefaultSoapHttpClientProtocolValue, false, String.Empty);
            Service.ServiceConfiguration.Add(Resources.StoreServiceMetadata, false, false.ToString());
            // Same 100-second value the TimeOut property falls back to.
            Service.ServiceConfiguration.Add(Resources.SetTimeOut, false, "100");
            Service.ServiceConfiguration.Add(Resources.DecimalPrecisionValue, true, DefaultDecValue);
            Service.ServiceConfiguration.Add(Resources.KeepAlive, false, true.ToString());

            // Shared default and HTTP header settings are registered after the
            // web-service-specific ones.
            Service.AddDefaultConfigurationSettings();
            Service.AddHttpHeadersConfigurationSettings();
            Service.AddDefaultHttpHeadersConfigurationSetting();

            return base.GetConfigSection();
        }

        /// <summary>
        /// Runs inside the shared lock, so checking for a cached proxy and creating one cannot
        /// interleave between instances. Describe always rebuilds and then adds service objects;
        /// Execute builds only when no proxy is cached.
        /// </summary>
        private void DynamicProxyCheck(Boolean isDescribe)
        {
            lock (_dynamicProxyLocks)
            {
                if (isDescribe || Assembly == null)
                { CreateAssembly(isDescribe); }

                if (isDescribe)
                { ContinueDescribe(); }
            }
        }

        private void ContinueDescribe()
        {
            // Every exported type is scanned, and each method passing IsSupportedSoapMethod
            // becomes a service object.
            foreach (Type clazz in Assembly.GetExportedTypes())
            {
                foreach (MethodInfo method in clazz.GetMethods().Where(m => m.IsSupportedSoapMethod()))
                {
                    ServiceObject serviceObject = EndpointServiceObject.AddServiceObject(Service, EndpointFormatter, method, true);

                    // When enabled, every method of the new service object gets an optional Text
                    // parameter typed by the proxy's client class; Execute deserializes it to
                    // replace the default client.
                    if (AddSoapHttpClientProtocolParameterToMethods)
                    {
                        foreach (Method soMethod in serviceObject.Methods)
                            soMethod.AddParameter(EndpointFormatter, EndpointPropertyType.SoapHttpClientProtocol, SoapHttpClientProtocolType, SoType.Text).IsRequired = false;
                    }
                }
            }

            Service.AddHttpHeaderPropertyToMethods(EndpointFormatter);
            Service.AddSerializationServiceObjects(EndpointFormatter);

            // Collects the serializable types reachable from the client class; each gets a
            // serialization service object in the SOAP protocol types folder.
            List<Type> deserializedTypes = new List<Type>();
            SoapHttpClientProtocolType.GetSerializableTypes(deserializedTypes, EndpointFormatter);

            SerializationServiceObject serializationObject = new SerializationServiceObject(this.EndpointFormatter);

            foreach (Type deserializedType in deserializedTypes)
                serializationObject.AddServiceObject(Service, deserializedType, Service.GetSoapProtocolTypesFolder());

            serializationObject.AddHttpHeaderServiceObjects(Service, Service.GetSystemTypesFolder());

            Service.AddLinksToServiceObjects(EndpointFormatter);
            // Sorted last, after all folders have been added.
            Service.ServiceFolders.Sort();
        }

        /// <summary>
        /// Creates the proxy assembly from the WSDL
        /// </summary>
        private void CreateAssembly(Boolean IsDescribeSchema)
        {
            // Each WSDL stream is tried in turn until one builds a proxy; only build failures are
            // remembered, the last one being kept as the inner exception.
            Assembly assembly = null;
            Exception exception = null;
            foreach (var stream in Service.GetWSDLStreams(WSDLLocation, MessagesToLog, _nameSpace))
            {
                Stream decodedWsdlStream = null;
                try
                {
                    // With metadata saving on, the proxy is built from a stream decoded from
                    // WsdlBase64. Describe captures a fresh Base64 copy of the WSDL and resets the
                    // other stored forms; execute only fills WsdlBase64 from stored bytes when it
                    // is empty.
                    if (SaveMetadata)
                    {
                        if (IsDescribeSchema)
                        {
                            // Reads the incoming stream into Base64 and becomes the new stored
                            // WSDL.
                            Service.MetadataSchemas.WsdlBase64 = ProxyAssemblyCreator.ReadStreamToBase64(stream);
                            Service.MetadataSchemas.StreamBytes = null;
                            Service.MetadataSchemas.SerializedSchemas = null;

                            Service.MetadataSchemas.ImportedWSDLBytesList = null;
                            Service.MetadataSchemas.ImportedWSDLBase64List = new List<string>();
                        }
                        else
                        {
                            if (Service.MetadataSchemas.StreamBytes != null && String.IsNullOrEmpty(Service.MetadataSchemas.WsdlBase64))
                            {
                                Service.MetadataSchemas.WsdlBase64 = Convert.ToBase64String(Service.MetadataSchemas.StreamBytes);
                                // Imported WSDL bytes are converted only when the Base64 list has
                                // not been created yet.
                                if (Service.MetadataSchemas.ImportedWSDLBytesList != null && Service.MetadataSchemas.ImportedWSDLBytesList.Count > 0 && Service.MetadataSchemas.ImportedWSDLBase64List == null)
                                {
                                    Service.MetadataSchemas.ImportedWSDLBase64List = new List<string>();
                                    foreach (var wsdlBytes in Service.MetadataSchemas.ImportedWSDLBytesList)
                                    {
                                        Service.MetadataSchemas.ImportedWSDLBase64List.Add(Convert.ToBase64String(wsdlBytes));
                                    }
                                }
                            }
                        }

                        decodedWsdlStream = ProxyAssemblyCreator.ReadBase64ToStream(Service.MetadataSchemas.WsdlBase64);
                    }
                    else
                    {
                        // Without metadata saving the live stream is used directly and disposed in
                        // the finally block.
                        decodedWsdlStream = stream;
                    }

                    try
                    {
                        var assemblyCreator = new ProxyAssemblyCreator(this, this.MessagesToLog);
                        assembly = assemblyCreator.BuildAssemblyFromWsdl(decodedWsdlStream, Service.Name, IsDescribeSchema, WSDLLocation);
                    }
                    catch (Exception ex)
                    {
                        // Build failures are kept rather than rethrown so the loop can try the
                        // next stream; errors raised while handling metadata are outside this
                        // catch and propagate.
                        exception = ex;
                    }
                }
                finally
                {
                    decodedWsdlStream?.Dispose();
                }

                if (assembly != null)
                    break;
            }

            if (assembly == null)
            {
                // Thrown when no stream yielded a proxy, including when there were no streams at
                // all, in which case the inner exception is null.
                throw new Exception(Resources.ErrorInvalidWebServiceWSDL, exception);
            }

            // The cache is updated only after a successful build, so a failure leaves any earlier
            // proxy for this URL in place.
            Assemblies.Update(WSDLLocation, assembly);
        }

        private void GetHttpResponseHeaders(SoapHttpClientProtocol instance)
        {
            // Response headers are copied only when the setting is on, the method returns the HTTP
            // headers property, and the proxy exposes GetWebHeaderCollection.
            if (!Service.GetAddHttpResponseHeaderPropertyConfigurationSetting())
                return;

            ServiceObject serviceObject = Service.ServiceObjects[0];
            Method method = serviceObject.Methods[0];
            MethodInfo getHttpResponseMethod = instance.GetType().GetMethod("GetWebHeaderCollection");
            Property httpHeaderProperty = serviceObject.GetProperty(EndpointPropertyType.HttpHeaders);

            if (httpHeaderProperty != null && method.ReturnProperties.Contains(httpHeaderProperty.Name) && getHttpResponseMethod != null)
            {
                WebHeaderCollection responseHeaders = getHttpResponseMethod.Invoke(instance, null) as WebHeaderCollection;

                if (responseHeaders != null && responseHeaders.Count > 0)
                {
                    List<HttpHeader> httpHeaders = new List<HttpHeader>();

                    foreach (String responseHeaderKey in responseHeaders.AllKeys)
                    {
                        // The WebHeaderCollection indexer returns all values for a name joined by
                        // commas, so each header name yields one entry.
                        httpHeaders.Add(new HttpHeader { Name = responseHeaderKey, Value = responseHeaders[responseHeaderKey] });
                    }

                    this.SetHttpHeaderResponsePropertyValue(EndpointFormatter, httpHeaders);
                }
            }
        }

        private void SetHttpRequestHeaders(SoapHttpClientProtocol instance)
        {
            HttpHeader[] httpHeaders = Service.GetHttpRequestHeaders(this.EndpointFormatter);

            // Proxies without SetHttpHeadersMethod are called without the configured request
            // headers.
            MethodInfo setHttpRequestHeaderMethod = instance.GetType().GetMethod("SetHttpHeadersMethod");

            // ToDictionary throws ArgumentException when two request headers share a name.
            if (setHttpRequestHeaderMethod != null)
                setHttpRequestHeaderMethod.Invoke(instance, new Object[] { httpHeaders.ToDictionary(i => i.Name, i => i.Value) });
        }
        #endregion
    }

    /// <summary>
    /// Round-trips objects to and from XML strings, reusing one XmlSerializer per type.
    /// </summary>
    internal static class SerializationUtil
    {
        /// <summary>
        /// Keyed by the static type argument T; an entry is created on first use and kept for the
        /// life of the process.
        /// </summary>
        private static readonly Dictionary<Type, XmlSerializer> _serializersCache = new Dictionary<Type, XmlSerializer>();

        private static XmlSerializer GetSerializer(Type type)
        {
            // Building an XmlSerializer for a type is expensive, so each type's serializer is
            // built once and reused.
            if (!_serializersCache.TryGetValue(type, out XmlSerializer serializer))
            {
                serializer = new XmlSerializer(type);
                _serializersCache[type] = serializer;
            }
            return serializer;
        }

        public static string ToXml<T>(T obj)
        {
            // Uses typeof(T) rather than the object's runtime type, so a derived object passed as
            // its base type is serialized with the base type's serializer.
            XmlSerializer xmlSerializer = GetSerializer(typeof(T));

            StringBuilder sb = new StringBuilder();
            using (StringWriter sw = new StringWriter(sb))
            {
                xmlSerializer.Serialize(sw, obj);
                // Closing the writer leaves the StringBuilder contents intact, so the XML is still
                // available to return.
                sw.Close();

                return sb.ToString();
            }
        }

        public static T FromXml<T>(string xml)
        {
            XmlSerializer xmlSerializer = GetSerializer(typeof(T));
            T obj;

            using (StringReader sr = new StringReader(xml))
            {
                // The cast and deserialization assume the XML was produced for T; a mismatched
                // root element makes Deserialize throw InvalidOperationException.
                obj = (T)xmlSerializer.Deserialize(sr);
                sr.Close();
            }
            return obj;
        }
    }
}
