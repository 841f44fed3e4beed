/*
 * Gives access to SmartObject definitions and runs them through the client server. GetSmartObject
 * hands out proxies, and ExecuteList unwraps the SmartObject from its proxy and runs the client's
 * own list execution. The web server binding kept here is what the query-building half of this
 * partial class connects with.
 */
namespace SourceCode.Client.SmartObjects
{
    using SourceCode.Client.SmartObjects.Model;
    using SourceCode.Data.SmartObjectsClient;
    using SourceCode.Hosting.Client.BaseAPI;
    using SourceCode.SmartObjects.Client;
    using System;
    using System.Collections.Generic;
    using System.Data.Common;

    /// <summary>
    /// Proxy for <see cref="ISmartObjectServer"/> which uses the SourceCode.SmartObjects.Client service dll.
    /// </summary>
    public partial class SmartObjectServerProxy : ISmartObjectServer
    {
        #region Public Constructors

        public SmartObjectServerProxy(Lazy<BaseAPIConnection> connection, IServerBinding webserver)
        {
            // Neither the connection nor the client server is created until the first call that
            // reads _server.Value.
            _server = new Lazy<SmartObjectClientServer>(() => new SmartObjectClientServer() { Connection = connection.Value });
            _webserver = webserver;
        }

        #endregion Public Constructors

        #region Instance Member Variables

        private readonly Lazy<SmartObjectClientServer> _server;
        private IServerBinding _webserver;
        private Dictionary<string, ISmartObject> _smartObjects = new Dictionary<string, ISmartObject>();

        #endregion

        #region Implementation of ISmartObjectServer

        /// <inheritdoc />
        public ISmartObject GetSmartObject(string objectType)
        {
            // An entry stored under the type name is returned as is; otherwise a fresh proxy is
            // fetched on every call and not stored.
            if (!_smartObjects.ContainsKey(objectType))
            {
                return new SmartObjectProxy(_server.Value.GetSmartObject(objectType));
            }

            return _smartObjects[objectType];
        }

        /// <inheritdoc />
        public ISmartObjectList ExecuteList(ISmartObject smartObject)
        {
            // The cast needs a proxy implementing IWrap<SmartObject>, such as SmartObjectProxy;
            // anything else throws InvalidCastException.
            SmartObject toExecute = ((IWrap<SmartObject>)smartObject).WrappedObject;
            return new SmartObjectListProxy(_server.Value.ExecuteList(toExecute));
        }

        #endregion
    }
}
