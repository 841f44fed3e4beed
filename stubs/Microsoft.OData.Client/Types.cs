// Stand-in for the OData client library (see Microsoft.OData.Client.csproj): the request and
// response types around the context.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
#if ODATA_V3
using Microsoft.Data.OData;

namespace System.Data.Services.Client
#else
using Microsoft.OData;

namespace Microsoft.OData.Client
#endif
{
#if !ODATA_V3
    /// <summary>
    /// The base of the generated entity types: the context that tracks the entity.
    /// </summary>
    public abstract class BaseEntityType
    {
        protected internal DataServiceContext Context { get; set; }
    }

#endif
    /// <summary>
    /// Headers of a media stream request: its content type, the type to accept and the slug.
    /// </summary>
    public class DataServiceRequestArgs
    {
        public DataServiceRequestArgs()
        {
            Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        public string AcceptContentType { get; set; }
        public string ContentType { get; set; }
        public string Slug { get; set; }
        public Dictionary<string, string> Headers { get; private set; }
    }

    /// <summary>
    /// The answer to a media stream read: the open stream and its headers.
    /// </summary>
    public sealed class DataServiceStreamResponse : IDisposable
    {
        private readonly HttpWebResponse _response;

        internal DataServiceStreamResponse(HttpWebResponse response)
        {
            _response = response;
            Headers = response.Headers.AllKeys.ToDictionary(k => k, k => response.Headers[k], StringComparer.OrdinalIgnoreCase);
        }

        public Stream Stream { get { return _response.GetResponseStream(); } }
        public string ContentType { get { return _response.ContentType; } }
        public Dictionary<string, string> Headers { get; private set; }

        public void Dispose()
        {
            _response.Close();
        }
    }

    /// <summary>
    /// A named stream of an entity: where it is read and where it is written.
    /// </summary>
    public sealed class DataServiceStreamLink
    {
        internal DataServiceStreamLink(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
        public Uri SelfLink { get; internal set; }
        public Uri EditLink { get; internal set; }
        public string ContentType { get; internal set; }
        public string ETag { get; internal set; }
    }

    public abstract class OperationParameter
    {
        protected OperationParameter(string name, object value)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentException("The parameter has no name.", "name");
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }
        public object Value { get; private set; }
    }

    /// <summary>
    /// A parameter sent in the body of an action.
    /// </summary>
    public sealed class BodyOperationParameter : OperationParameter
    {
        public BodyOperationParameter(string name, object value) : base(name, value)
        {
        }
    }

    /// <summary>
    /// A parameter sent in the query string of the operation's URL.
    /// </summary>
    public sealed class UriOperationParameter : OperationParameter
    {
        public UriOperationParameter(string name, object value) : base(name, value)
        {
        }
    }

    [Flags]
    public enum EntityStates
    {
        Detached = 1,
        Unchanged = 2,
        Added = 4,
        Deleted = 8,
        Modified = 16
    }

    public abstract class Descriptor
    {
        internal Descriptor(EntityStates state)
        {
            State = state;
        }

        public EntityStates State { get; internal set; }
    }

    /// <summary>
    /// What the context knows of one entity: its state, identity and links.
    /// </summary>
    public sealed class EntityDescriptor : Descriptor
    {
        internal EntityDescriptor(object entity, string entitySetName, EntityStates state) : base(state)
        {
            Entity = entity;
            EntitySetName = entitySetName;
            NamedStreams = new Dictionary<string, DataServiceStreamLink>(StringComparer.Ordinal);
        }

        public object Entity { get; private set; }
        public Uri Identity { get; internal set; }
        public Uri EditLink { get; internal set; }
        public Uri ReadStreamUri { get; internal set; }
        public Uri EditStreamUri { get; internal set; }
        public string ServerTypeName { get; internal set; }
        internal string EntitySetName { get; set; }
        internal Dictionary<string, DataServiceStreamLink> NamedStreams { get; private set; }
        internal Tuple<string, Stream, bool, DataServiceRequestArgs> SaveStream { get; set; }
        internal List<Tuple<string, Stream, bool, DataServiceRequestArgs>> NamedSaveStreams { get; } = new List<Tuple<string, Stream, bool, DataServiceRequestArgs>>();
    }

    /// <summary>
    /// A link between two entities to add or remove.
    /// </summary>
    public sealed class LinkDescriptor : Descriptor
    {
        internal LinkDescriptor(object source, string sourceProperty, object target, EntityStates state) : base(state)
        {
            Source = source;
            SourceProperty = sourceProperty;
            Target = target;
        }

        public object Source { get; private set; }
        public string SourceProperty { get; private set; }
        public object Target { get; private set; }
    }

    public abstract class OperationResponse
    {
        internal OperationResponse(IDictionary<string, string> headers, int statusCode)
        {
            Headers = headers ?? new Dictionary<string, string>();
            StatusCode = statusCode;
        }

        public IDictionary<string, string> Headers { get; private set; }
        public int StatusCode { get; internal set; }
        public Exception Error { get; set; }
    }

    public sealed class ChangeOperationResponse : OperationResponse
    {
        internal ChangeOperationResponse(IDictionary<string, string> headers, int statusCode, Descriptor descriptor) : base(headers, statusCode)
        {
            Descriptor = descriptor;
        }

        public Descriptor Descriptor { get; private set; }
    }

    /// <summary>
    /// The answers to the requests one SaveChanges sent, in their order.
    /// </summary>
    public sealed class DataServiceResponse : IEnumerable<OperationResponse>
    {
        private readonly List<OperationResponse> _responses;

        internal DataServiceResponse(List<OperationResponse> responses)
        {
            _responses = responses;
        }

        public bool IsBatchResponse { get { return false; } }

        public IEnumerator<OperationResponse> GetEnumerator()
        {
            return _responses.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// An error answer of the service: its body and HTTP status.
    /// </summary>
    [Serializable]
    public sealed class DataServiceClientException : InvalidOperationException
    {
        public DataServiceClientException(string message, int statusCode) : base(message)
        {
            StatusCode = statusCode;
        }

        public DataServiceClientException(string message, Exception innerException, int statusCode) : base(message, innerException)
        {
            StatusCode = statusCode;
        }

        public int StatusCode { get; private set; }
    }

    /// <summary>
    /// A query that failed; the service's answer is the inner exception.
    /// </summary>
    [Serializable]
    public sealed class DataServiceQueryException : InvalidOperationException
    {
        public DataServiceQueryException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// A SaveChanges request that failed; the service's answer is the inner exception.
    /// </summary>
    [Serializable]
    public sealed class DataServiceRequestException : InvalidOperationException
    {
        public DataServiceRequestException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public class SendingRequest2EventArgs : EventArgs
    {
        internal SendingRequest2EventArgs(IODataRequestMessage requestMessage, Descriptor descriptor)
        {
            RequestMessage = requestMessage;
            Descriptor = descriptor;
        }

        public IODataRequestMessage RequestMessage { get; private set; }
        public Descriptor Descriptor { get; private set; }
        public bool IsBatchPart { get { return false; } }
    }

    public class ReceivingResponseEventArgs : EventArgs
    {
        internal ReceivingResponseEventArgs(IODataResponseMessage responseMessage, Descriptor descriptor)
        {
            ResponseMessage = responseMessage;
            Descriptor = descriptor;
        }

        public IODataResponseMessage ResponseMessage { get; private set; }
        public Descriptor Descriptor { get; private set; }
        public bool IsBatchPart { get { return false; } }
    }

    public abstract class DataServiceClientRequestMessage : IODataRequestMessage
    {
        public abstract IEnumerable<KeyValuePair<string, string>> Headers { get; }
        public abstract Uri Url { get; set; }
        public abstract string Method { get; set; }
        public abstract string GetHeader(string headerName);
        public abstract void SetHeader(string headerName, string headerValue);
        public abstract Stream GetStream();
    }

    /// <summary>
    /// A request of the context over an HttpWebRequest, which the SendingRequest2 handlers may
    /// change before it is sent.
    /// </summary>
    public class HttpWebRequestMessage : DataServiceClientRequestMessage
    {
        internal HttpWebRequestMessage(HttpWebRequest request)
        {
            HttpWebRequest = request;
        }

        public HttpWebRequest HttpWebRequest { get; private set; }

        public override IEnumerable<KeyValuePair<string, string>> Headers
        {
            get { return HttpWebRequest.Headers.AllKeys.Select(k => new KeyValuePair<string, string>(k, HttpWebRequest.Headers[k])).ToList(); }
        }

        public override Uri Url
        {
            get { return HttpWebRequest.RequestUri; }
            set { throw new NotSupportedException("The URL of a created request cannot change."); }
        }

        public override string Method
        {
            get { return HttpWebRequest.Method; }
            set { HttpWebRequest.Method = value; }
        }

        public override string GetHeader(string headerName)
        {
            return HttpWebRequest.Headers[headerName];
        }

        public override void SetHeader(string headerName, string headerValue)
        {
            switch (headerName.ToLowerInvariant())
            {
                case "accept": HttpWebRequest.Accept = headerValue; break;
                case "content-type": HttpWebRequest.ContentType = headerValue; break;
                case "user-agent": HttpWebRequest.UserAgent = headerValue; break;
                case "connection":
                    if (string.Equals(headerValue, "close", StringComparison.OrdinalIgnoreCase)) HttpWebRequest.KeepAlive = false;
                    else HttpWebRequest.Connection = headerValue;
                    break;
                default: HttpWebRequest.Headers[headerName] = headerValue; break;
            }
        }

        public override Stream GetStream()
        {
            return HttpWebRequest.GetRequestStream();
        }
    }

    /// <summary>
    /// The answer to a request, as the ReceivingResponse handlers see it.
    /// </summary>
    public class HttpWebResponseMessage : IODataResponseMessage
    {
        private readonly HttpWebResponse _response;
        private readonly Dictionary<string, string> _headers;

        internal HttpWebResponseMessage(HttpWebResponse response)
        {
            _response = response;
            _headers = response.Headers.AllKeys.ToDictionary(k => k, k => response.Headers[k], StringComparer.OrdinalIgnoreCase);
            StatusCode = (int)response.StatusCode;
        }

        public IEnumerable<KeyValuePair<string, string>> Headers { get { return _headers; } }
        public int StatusCode { get; set; }

        public string GetHeader(string headerName)
        {
            string value;
            return _headers.TryGetValue(headerName, out value) ? value : null;
        }

        public void SetHeader(string headerName, string headerValue)
        {
            _headers[headerName] = headerValue;
        }

        public Stream GetStream()
        {
            return _response.GetResponseStream();
        }
    }
}
