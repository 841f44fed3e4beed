namespace SourceCode.SmartObjects.Services.Endpoints.ODataV4
{
    using System;
    using Microsoft.OData.Client;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Security.Cryptography.X509Certificates;
    using SourceCode.SmartObjects.Services.Endpoints.Common;
    using SourceCode.SmartObjects.Services.Endpoints.Common.Extensions;
    using SourceCode.SmartObjects.Services.Endpoints.ODataV4.Extensions;
    using Helpers;
    using SourceCode.SmartObjects.Services.Endpoints.ODataV4.Properties;
    using System.Collections.Generic;

    /// <summary>
    /// Connects the broker to the OData v4 service through the context of the generated proxy
    /// assembly, adding the configured credentials, certificate and headers to each request.
    /// </summary>
    internal class ODataConnector : IODataConnector
    {
        #region Not mutable members
        private readonly ODataConnectorSettings _odataConnectorSettings;
        #endregion

        private Assembly _assembly;
        private DataServiceContext _dataServiceContext;
        private Type _dataServiceContextType;
        private X509Certificate2 _x509Certificate;
        private ODataServiceSettings _odataServiceSettings;

        internal ODataConnector(Assembly proxyAssembly, ODataServiceSettings odataServiceSettings)
        {
            if (proxyAssembly == null)
            {
                throw new ArgumentNullException("proxyAssembly");
            }

            if (odataServiceSettings == null)
            {
                throw new ArgumentNullException("serviceConfiguration");
            }

            // Connections are kept alive by default; setting this adds "Connection: Close" to
            // every later request.
            CloseConnections = false;

            _assembly = proxyAssembly;
            _odataConnectorSettings = new ODataConnectorSettings(odataServiceSettings);
            _x509Certificate = odataServiceSettings.ServiceConfiguration.Parent.GetX509Certificate();
            _odataServiceSettings = odataServiceSettings;
        }

        /// <summary>
        /// List of reponse headers recieved from OData service
        /// </summary>
        public IEnumerable<HttpHeader> HttpResponseHeaders
        {
            get;
            private set;
        }

        /// <summary>
        /// A flag to determine if to close connections or not.
        /// </summary>
        internal bool CloseConnections
        {
            get;
            set;
        }

        /// <summary>
        /// Used for connecting to OData service.
        /// </summary>
        internal DataServiceContext DataServiceContext
        {
            get
            {
                if (_dataServiceContext == null)
                {
                    // The context is created once, from the first exported DataServiceContext
                    // subclass in the proxy assembly, with the service root URL as its argument.
                    _dataServiceContext = Activator.CreateInstance(DataServiceContextType, _odataConnectorSettings.ODataServiceUrl) as DataServiceContext;

                    _dataServiceContext.Credentials = _odataConnectorSettings.Credentials;
                    // Handlers are attached once, when the context is created; CleanUp detaches
                    // them before dropping the context.
                    _dataServiceContext.SendingRequest2 += DataServiceContext_SendingRequest2;
                    _dataServiceContext.IgnoreResourceNotFoundException = _odataConnectorSettings.IgnoreResourceNotFoundException;
                    _dataServiceContext.IgnoreMissingProperties = _odataConnectorSettings.IgnoreMissingProperties;
                    _dataServiceContext.UsePostTunneling = _odataConnectorSettings.UsePostTunneling;
                    _dataServiceContext.ReceivingResponse += DataServiceContext_ReceivingResponse;
                    int timeout;
                    // A missing or non-numeric timeout leaves the context's default timeout
                    // unchanged.
                    if (int.TryParse(_odataConnectorSettings.ODataTimeout, out timeout))
                    {
                        _dataServiceContext.Timeout = timeout;
                    }
                }

                return _dataServiceContext;
            }
        }

        /// <summary>
        /// OData ServiceContext Type.
        /// </summary>
        internal Type DataServiceContextType
        {
            get
            {
                if (_dataServiceContextType == null)
                {
                    var objectContextType = typeof(DataServiceContext);
                    // Only the first matching type is used, so an assembly with several context
                    // types gives an order-dependent result.
                    _dataServiceContextType =
                        _assembly.GetExportedTypes()
                                 .Where(
                                         t =>
                                         objectContextType.IsAssignableFrom(t) && 
                                         !t.Equals(typeof (object)) && 
                                         !t.IsInterface &&
                                         !t.IsAbstract && 
                                         t.IsPublic).FirstOrDefault();    
                }

                // Also runs on cached hits; it throws only when no matching type was found, and
                // the search is retried on the next call.
                if (_dataServiceContextType == null)
                {
                    throw new NullReferenceException("_dataServiceContextType");
                }

                return _dataServiceContextType;
            }
        }

        internal ODataConnectorSettings ODataConnectorSettings
        {
            get { return _odataConnectorSettings; }
        }

        /// <summary>
        /// Need to be able to dynamically create queryable for types resolved at runtime.
        /// </summary>
        /// <param name="entityType">The model .NET type from the OData Service</param>
        /// <returns>Queryable of type</returns>
        /// <remarks>This method has a look like <c>CreateQuery&lt;ConnectTest_Products1_1st_Level_Child_Of_Categories1&gt;("Products1_1st_Level_Child_Of_Categories1")</c></remarks>
        public IODataQuery CreateQuery(Type entityType)
        {
            // Looks up the generic CreateQuery overload by name through reflection, then closes it
            // over a type only known at runtime.
            var method = GetType().GetMethodExt("CreateQuery", BindingFlags.Public | BindingFlags.Instance);

            if (method == null)
            { throw new InvalidCastException(Resources.Failed_To_Convert_To_Generic_Query); }

            var genericMethod = method.MakeGenericMethod(entityType);
            if (genericMethod == null)
            { throw new InvalidCastException(Resources.Failed_To_Convert_To_Generic_Query); }

            return genericMethod.Invoke(this, null) as IODataQuery;
        }

        public IODataQuery<T> CreateQuery<T>()
        {
            // The entity set is the first public property of the context whose element type equals
            // T; its property name becomes the entity set name.
            var fqName =
                DataServiceContextType.GetProperties().FirstOrDefault(
                    x => x.PropertyType.GetArrayOrEnumerableElementType() == typeof(T));
            if (fqName != null)
            {
                var q = DataServiceContext.CreateQuery<T>(fqName.Name);
                return new ODataQuery<T>(fqName.Name, q, this);
            }

            // Thrown when no entity set on the context exposes T.
            throw new InvalidCastException(Resources.Failed_To_Convert_To_Generic_Query);
        }

        /// <summary>
        /// Queries a media resource associated with an entity instance so as to obtain that media resource's content. 
        /// The available media resource must be part of an existing initialized entity instance.
        /// </summary>
        /// <param name="entityInstance">An initialized entity instance with which a media resource is associated.</param>
        /// <param name="mimeType">The MIME type from which the stream response should be parsed.</param>
        /// <returns>
        /// Queried media resource's content parsed as the requested MIME type.
        /// </returns>
        public string GetBase64EncodedMediaResourceContent(object entityInstance, string mimeType)
        {
            var requestArgs = new DataServiceRequestArgs { ContentType = mimeType };
            // The request sends the given MIME type as the content type; the whole stream is then
            // buffered in memory before Base64 encoding.
            var response = DataServiceContext.GetReadStream(entityInstance, requestArgs);
            if (response != null)
            {
                return GetBase64EncodedStringFromStreamResponse(response);
            }

            return null;
        }

        /// <summary>
        /// Queries a named resource associated with an entity instance so as to obtain that media resource's content.
        /// The available media resource must be part of an existing initialized entity instance.
        /// <para>Named resources:
        /// If the response for a given entity contains a named stream as itemized by the
        /// Link element as part of the payload, it is a named stream; otherwise,
        /// it is a default stream. Named streams have Relates to values
        /// that are namespace qualified. Example of a namespace qualified value is . In this case, description
        /// is called the named stream name. An entity may have zero or more named streams.
        /// Named streams may be associated with resources (such as, text, image, or video).
        /// Named streams can be edited (for example, through POST, PUT, and MERGE requests)
        /// in the same way as default streams. The response for a named stream request contains
        /// the actual stream content as its payload. This allows the server to handle access
        /// control and other operations inside the operation itself. In cases where a service
        /// uses named streams, the ETag for a named stream may be derived from the containing
        /// entity.
        /// </para>
        /// </summary>
        /// <param name="entityInstance">An initialized entity instance with which a named resource is associated.</param>
        /// <param name="namedResourcePropertyName">
        /// The name of the named resource property belonging to the entity instance so as to obtain the known position of the entity instance's named resource in the collection represented by the property in question. This name does not necessarily equal the actual property name of the property in question.
        /// If the response for a given entity contains a named stream as itemized by the Link element as part of the payload, it is a named stream; otherwise,
        /// it is a default stream. Named streams have Relates to values that are namespace qualified. Example of  'http://myServicce/namespace/named_stream_name'
        /// a namespace qualified value is 'http://myServicce/namespace/named_stream_name'. In this case, description is called the named stream name. An entity may have zero or more named streams.
        /// </param>
        /// <param name="mimeType">The MIME type from which the stream response should be parsed.</param>
        /// <returns>
        /// Queried named resource's content parsed as the requested MIME type.
        /// </returns>
        public string GetBase64EncodedNamedResourceContent(object entityInstance, string namedResourcePropertyName, string mimeType)
        {
            var requestArgs = new DataServiceRequestArgs { ContentType = mimeType };
            // Same as the default-stream read, but addressed by the named stream property.
            var response = DataServiceContext.GetReadStream(entityInstance, namedResourcePropertyName, requestArgs);
            if (response != null)
            {
                return GetBase64EncodedStringFromStreamResponse(response);
            }

            return null;
        }


        /// <summary>
        /// Gets an Media Link Entry URI.  This will normally be an external
        /// streaming URI.
        /// <para>Use GetBase64EncodedMediumEntryContent for default stream content.</para>
        /// <para>Use GetBase64EncodedNamedResourceContent for named streams.</para>
        /// </summary>
        /// <remarks>
        /// If the response for a given entity containsd a stream as itemized by the Link 
        /// element as part of the payload, the stream is considered to be a Media Link Entry.  
        /// The edit-media value in the atom:link element gives the default stream URI for that 
        /// Media Link Entry. As could be expected, the edit-media link is a Media Link Entry 
        /// (MLE) link that a client uses to get, update or delete the stream. These operations 
        /// are similar to the GET, PUT, DELETE operations of a readable, writable or deletable 
        /// stream. A GET request to the edit-media URI returns the stream; A PUT request to 
        /// the edit-media URI can be use to update the stream.
        /// <para>http://www.odata.org/developers/protocols/json-format#TheSettingsExampleInAtomAndJSON</para>
        /// </remarks>
        /// <param name="entity"></param>
        /// <returns>
        /// An absolute URI to the named media resource. 
        /// This value is null when an associated Media Link Entry (MLE) does not exist 
        /// for the provided instance.
        /// </returns>
        public string GetReadStreamUri(Object entity)
        {
            // Reads the cached field directly, so this throws when DataServiceContext has never
            // been accessed or CleanUp has run.
            var edesc = _dataServiceContext.GetEntityDescriptor(entity);

            if (edesc != null 
                && (edesc.ReadStreamUri != null))
            {
                return edesc.ReadStreamUri.ToString();
            }

            return null;
        }

        public bool IsODataEntity(Type type)
        {
            // An entity is any type carrying a data service key attribute.
            return type.GetDataServiceKeyAttribute() != null;
        }

        internal void CleanUp()
        {
            if (_dataServiceContext != null)
            {
                _dataServiceContext.SendingRequest2 -= DataServiceContext_SendingRequest2;
                _dataServiceContext.ReceivingResponse -= DataServiceContext_ReceivingResponse;
                // Clearing the field makes the next DataServiceContext access build a new context
                // with the current settings.
                _dataServiceContext = null;
            }
        }

        internal void DataServiceContext_ReceivingResponse(object sender, ReceivingResponseEventArgs e)
        {
            // Any missing piece of the response leaves the previous header list in place.
            if (e == null || e.ResponseMessage == null || e.ResponseMessage.Headers == null)
            {
                return;
            }

            var responseHeaders = new List<HttpHeader>();
            foreach (var header in e.ResponseMessage.Headers)
            {
                responseHeaders.Add(new HttpHeader
                {
                    Name = header.Key,
                    Value = header.Value
                });
            }

            // Each response replaces the list, so after a batch of requests only the last
            // response's headers remain.
            HttpResponseHeaders = responseHeaders.ToArray<HttpHeader>();
        }

        internal void DataServiceContext_SendingRequest2(object sender, SendingRequest2EventArgs e)
        {
            var httpWebRequestMessage = e.RequestMessage as HttpWebRequestMessage;
            if (httpWebRequestMessage == null)
            {
                // Every request must be an HttpWebRequestMessage; any other message type stops the
                // send.
                throw new ArgumentNullException("httpWebRequestMessage");
            }

            if (_x509Certificate != null)
            {
                // The certificate is read once in the constructor and then added to every outgoing
                // request.
                httpWebRequestMessage.HttpWebRequest.ClientCertificates.Add(_x509Certificate);
            }

            // Auth headers are added first so that configured custom headers can replace them by
            // name.
            WebRequestAuthHelper.AddAuthHeaders(httpWebRequestMessage.HttpWebRequest, _odataServiceSettings.ServiceConfiguration);
            _odataConnectorSettings.AddOrReplaceHeaders(httpWebRequestMessage.HttpWebRequest);

            if (CloseConnections)
            {
                 httpWebRequestMessage.HttpWebRequest.AddOrReplaceHeader( new HttpHeader() { Name = "Connection", Value = "Close" });
            }
        }

        private static string GetBase64EncodedStringFromStreamResponse(DataServiceStreamResponse streamResponse)
        {
            byte[] rawData = null;
            using (var stream = streamResponse.Stream)
            {
                using (var ms = new MemoryStream())
                {
                    stream.CopyTo(ms);
                    rawData = ms.ToArray();
                }
            }

            // An empty stream gives null rather than an empty string.
            if (rawData != null && rawData.Length > 0)
            {
                var base64EncodedString = Convert.ToBase64String(rawData);
                if (!string.IsNullOrEmpty(base64EncodedString))
                {
                    return base64EncodedString;
                }
            }

            return null;
        }
    }
}
