namespace SourceCode.SharePoint15.Client.Authentication
{
    #region Sourcecode.SharePoint15ClientAuthenticationWSTrustFeb2005ContractClient

    using System;
    using System.ServiceModel;
    using Microsoft.IdentityModel.Protocols.WSTrust;
    using System.ServiceModel.Channels;
    using SourceCode.Logging;
    using System.Xml;

    /// <summary>
    /// This WCF Client is for custom bindings to enforce request serialization to use Trust February 2005 instead of
    /// having to use the Adapter Framework's built-in values.
    /// </summary>
    internal class WSTrustFeb2005ContractClient : ClientBase<IWSTrustFeb2005Contract>, IWSTrustFeb2005Contract
    {
        /// <summary>
        /// The binding and address are used exactly as passed; this client adds no binding settings
        /// of its own. So the February 2005 behaviour depends on the binding the caller builds.
        /// </summary>
        internal WSTrustFeb2005ContractClient(Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        public IAsyncResult BeginIssue(Message request, AsyncCallback callback, object state)
        {
            // This forwards to the channel proxy. The request completes only when EndIssue is
            // called with the IAsyncResult returned here.
            return Channel.BeginIssue(request, callback, state);
        }

        public Message EndIssue(IAsyncResult asyncResult)
        {
            return Channel.EndIssue(asyncResult);
        }
    }

    /// <summary>
    /// This is a simple BodyWriter implementation that we need to write the request body when using Trust February 2005 instead of 
    /// having to use the Adapter Framework's built-in values.
    /// </summary>
    internal class RequestBodyWriter : BodyWriter
    {
        private WSTrustRequestSerializer _serializer;
        private RequestSecurityToken _rst;

        /// <summary>
        /// base(false) marks the body as unbuffered, so it should be treated as writable once per
        /// message.
        /// </summary>
        internal RequestBodyWriter(WSTrustRequestSerializer serializer, RequestSecurityToken rst)
            : base(false)
        {
            // Only the serializer is checked here. The token request is stored and passed to
            // WriteXml as given.
            if (serializer == null)
                throw new ArgumentNullException("serializer");

            _serializer = serializer;
            _rst = rst;
        }

        protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
        {
            // A new serialization context is created on each write, so nothing carries over
            // between messages.
            _serializer.WriteXml(_rst, writer, new WSTrustSerializationContext());
        }
    }

    #endregion
}
