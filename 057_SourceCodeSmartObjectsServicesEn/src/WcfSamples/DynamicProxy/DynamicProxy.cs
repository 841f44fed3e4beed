namespace WcfSamples.DynamicProxy
{
    using System;
    using System.Linq;
    using System.Net;
    using System.Reflection;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Description;
    using SourceCode.SmartObjects.Services.Endpoints.Common;
    using SourceCode.SmartObjects.Services.Endpoints.Common.Extensions.Security;
    using UsernameToken = SourceCode.SmartObjects.Services.Endpoints.Common.UsernameToken;

    /// <summary>
    /// A generated client of one endpoint: calls its operations by name with the HTTP headers and
    /// security header that were set on it, and keeps the HTTP headers of the reply.
    /// </summary>
    public class DynamicProxy : IDisposable
    {
        readonly object _client;
        readonly WebHeaderCollection _httpRequestHeaders = new WebHeaderCollection();

        public DynamicProxy(object client)
        {
            _client = client ?? throw new ArgumentNullException(nameof(client));
        }

        /// <summary>
        /// The channel factory of the client.
        /// </summary>
        public ChannelFactory ChannelFactory => (ChannelFactory)_client.GetType().GetProperty("ChannelFactory").GetValue(_client, null);

        /// <summary>
        /// The client credentials the calls are made with.
        /// </summary>
        public ClientCredentials Credentials => (ClientCredentials)_client.GetType().GetProperty("ClientCredentials").GetValue(_client, null);

        /// <summary>
        /// The HTTP headers of the last reply.
        /// </summary>
        public WebHeaderCollection HttpResponseHeaders { get; private set; }

        /// <summary>
        /// The username token sent in a WS-Security header when the call asks for one.
        /// </summary>
        public UsernameToken UsernameTokenProp { get; set; }

        /// <summary>
        /// Adds an HTTP header to every call of this proxy.
        /// </summary>
        public void AddHttpRequestHeader(string name, string value)
        {
            _httpRequestHeaders[name] = value;
        }

        /// <summary>
        /// Lifts the binding's message and reader quotas to their largest and, when a timeout in
        /// seconds is given, sets it as the binding's open, close, send and receive timeout.
        /// </summary>
        public void SetMaxBindingValues(int? timeOut)
        {
            var binding = ChannelFactory.Endpoint.Binding;
            if (timeOut.HasValue)
            {
                var timeSpan = TimeSpan.FromSeconds(timeOut.Value);
                binding.OpenTimeout = binding.CloseTimeout = binding.SendTimeout = binding.ReceiveTimeout = timeSpan;
            }

            switch (binding)
            {
                case BasicHttpBinding basic:
                    basic.MaxReceivedMessageSize = basic.MaxBufferPoolSize = int.MaxValue;
                    basic.MaxBufferSize = int.MaxValue;
                    SetMaxQuotas(basic.ReaderQuotas);
                    break;
                case WSHttpBindingBase ws:
                    ws.MaxReceivedMessageSize = ws.MaxBufferPoolSize = int.MaxValue;
                    SetMaxQuotas(ws.ReaderQuotas);
                    break;
                case NetTcpBinding tcp:
                    tcp.MaxReceivedMessageSize = tcp.MaxBufferPoolSize = int.MaxValue;
                    tcp.MaxBufferSize = int.MaxValue;
                    SetMaxQuotas(tcp.ReaderQuotas);
                    break;
            }
        }

        static void SetMaxQuotas(System.Xml.XmlDictionaryReaderQuotas quotas)
        {
            quotas.MaxArrayLength = quotas.MaxBytesPerRead = quotas.MaxDepth = quotas.MaxNameTableCharCount = quotas.MaxStringContentLength = int.MaxValue;
        }

        /// <summary>
        /// Calls the operation with the parameters (by-reference values are written back into
        /// them). The headers added to the proxy go with the request; the username token goes in a
        /// security header when asked for; the reply's HTTP headers are kept when asked for.
        /// </summary>
        public object CallMethod(string methodName, object[] parameters, bool addHttpRequestHeaders, bool getHttpResponseHeaders, bool addUsernameToken)
        {
            var method = _client.GetType().GetMethods().FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == (parameters?.Length ?? 0));
            if (method == null)
            {
                throw new MissingMethodException(_client.GetType().Name, methodName);
            }

            var channel = (IContextChannel)_client.GetType().GetProperty("InnerChannel").GetValue(_client, null);
            using (new OperationContextScope(channel))
            {
                if (_httpRequestHeaders.Count > 0)
                {
                    var request = new HttpRequestMessageProperty();
                    request.Headers.Add(_httpRequestHeaders);
                    OperationContext.Current.OutgoingMessageProperties[HttpRequestMessageProperty.Name] = request;
                }

                if (addUsernameToken && UsernameTokenProp != null && !string.IsNullOrEmpty(UsernameTokenProp.Username))
                {
                    OperationContext.Current.OutgoingMessageHeaders.Add(new SecurityHeader(UsernameTokenProp));
                }

                object result;
                try
                {
                    result = method.Invoke(_client, parameters);
                }
                catch (TargetInvocationException ex) when (ex.InnerException != null)
                {
                    throw ex.InnerException;
                }

                if (getHttpResponseHeaders && OperationContext.Current.IncomingMessageProperties != null
                    && OperationContext.Current.IncomingMessageProperties.TryGetValue(HttpResponseMessageProperty.Name, out var response))
                {
                    HttpResponseHeaders = ((HttpResponseMessageProperty)response).Headers;
                }

                return result;
            }
        }

        /// <summary>
        /// Closes the client, or aborts it when it faulted.
        /// </summary>
        public void Dispose()
        {
            var communicationObject = _client as ICommunicationObject;
            if (communicationObject == null)
            {
                return;
            }

            if (communicationObject.State == CommunicationState.Faulted)
            {
                communicationObject.Abort();
            }
            else
            {
                try
                {
                    communicationObject.Close();
                }
                catch (CommunicationException)
                {
                    communicationObject.Abort();
                }
            }
        }
    }
}
