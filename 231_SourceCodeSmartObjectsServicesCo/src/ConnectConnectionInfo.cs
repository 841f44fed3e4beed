/*
 * Serializable set of values that Execute fills for one call, and that DynamicInvoke and
 * ConnectServiceItem read to load the proxy assembly, pick the service property and method, open
 * the remote connection and pass the SSO ticket. The class holds no logic of its own. Each
 * property reads and writes one backing field, with no checks, so callers must set every value
 * they rely on before passing the object on.
 */
using System;

namespace SourceCode.SmartObjects.Services.ConnectService
{
    [Serializable]
    public class ConnectConnectionInfo
    {
        #region Fields
        string _ApplicationName;
        string _BusinessEntityName;
        string _BusinessEntityNamespace;
        string _BusinessEntityFilename;
        string _ServiceName;
        string _MethodName;
        /// <summary>
        /// Destination's connection string with USER= and PASSWD= tokens appended by Destination.
        /// ConnectServiceItem hands it to the gateway as its login ticket, and DynamicInvoke hashes
        /// it into the cache key.
        /// </summary>
        string _ConnectionString;
        bool _CommitOrRollback;
        string _ProxyGuid;
        string _BusinessEntityGUID;
        /// <summary>
        /// Ticket taken from the SSOLoginTicket method parameter; it stays empty when SSO tickets
        /// are off.
        /// </summary>
        string _LoginTicket;
        bool _useSAPSSO;
        /// <summary>
        /// SqlId of the destination matched by name, or 0 when Destination finds no match; copied
        /// into the gateway's remote connection info.
        /// </summary>
        int _DestinationID;
        #endregion

        #region Constructors
        public ConnectConnectionInfo() { }
        #endregion

        #region Properties
        public bool CommitOrRollback
        {
            get { return _CommitOrRollback; }
            set { _CommitOrRollback = value; }
        }

        public string ApplicationName
        {
            get { return _ApplicationName; }
            set { _ApplicationName = value; }
        }
        
        public string BusinessEntityName
        {
            get { return _BusinessEntityName; }
            set { _BusinessEntityName = value; }
        }

        public string BusinessEntityNamespace
        {
            get { return _BusinessEntityNamespace; }
            set { _BusinessEntityNamespace = value; }
        }

        public string BusinessEntityFilename
        {
            get { return _BusinessEntityFilename; }
            set { _BusinessEntityFilename = value; }
        }

        public string ServiceName
        {
            get { return _ServiceName; }
            set { _ServiceName = value; }
        }

        public string MethodName
        {
            get { return _MethodName; }
            set { _MethodName = value; }
        }

        public string ConnectionString
        {
            get { return _ConnectionString; }
            set { _ConnectionString = value; }
        }

        public string ProxyGuid
        {
            get { return _ProxyGuid; }
            set { _ProxyGuid = value; }
        }

        public string BusinessEntityGUID
        {
            get { return _BusinessEntityGUID; }
            set { _BusinessEntityGUID = value; }
        }

        public string LoginTicket
        {
            get { return _LoginTicket; }
            set { _LoginTicket = value; }
        }
        public bool useSAPSSO
        {
            get { return _useSAPSSO; }
            set { _useSAPSSO = value; }
        }

#endregion

        public int DestinationID
        {
            get { return _DestinationID; }
            set { _DestinationID = value; }
        }
    }
}
