/*
 * Adapts a SmartObjectClientServer to ISmartObjectServerClient by passing each list, scalar and
 * lookup call straight to the wrapped client. It also owns that client's connection at disposal,
 * closing and deleting it. An integer flag swapped with Interlocked lets at most one Dispose(true)
 * call run the cleanup.
 */
namespace SourceCode.BeltaTia.Clients.Legacy
{
    using System;
    using System.Threading;
    using SourceCode.SmartObjects.Client;
    using SourceCode.WebDesigner.Interfaces.Clients;

    /// <summary>
    /// Wraps a SmartObject client server connection.
    /// </summary>
    public class SmartObjectServerClient : ISmartObjectServerClient, IDisposable
    {
        SourceCode.SmartObjects.Client.SmartObjectClientServer smoClient;

        /// <summary>
        /// Holds 1 when disposed and 0 when live. It is an int so Interlocked.Exchange can swap it
        /// atomically, and volatile so IsDisposed reads the latest value.
        /// </summary>
        private volatile int _isDisposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="SmartObjectServerClient"/> class.
        /// </summary>
        /// <param name="client">The client.</param>
        public SmartObjectServerClient(SourceCode.SmartObjects.Client.SmartObjectClientServer client)
        {
            _isDisposed = 1;
            smoClient = client;
            // The flag reads as disposed until the client has been stored, and only then drops to
            // 0.
            _isDisposed = 0;
        }

        #region ISmartObjectServerClient Members

        /// <summary>
        /// None of these members checks IsDisposed. Each forwards its arguments unchanged to the
        /// wrapped client and returns that client's result.
        /// </summary>
        public SourceCode.SmartObjects.Client.SmartObjectList ExecuteList(SourceCode.SmartObjects.Client.SmartObject smartObject)
        {
            return smoClient.ExecuteList(smartObject);
        }

        public SourceCode.SmartObjects.Client.SmartObjectList ExecuteList(SourceCode.SmartObjects.Client.SmartObject smartObject, int transferRecords)
        {
            return smoClient.ExecuteList(smartObject,transferRecords);
        }
        public SourceCode.SmartObjects.Client.SmartObjectList ExecuteList(SourceCode.SmartObjects.Client.SmartObject smartObject, int pageNumber, int pageSize)
        {
            return smoClient.ExecuteList(smartObject,pageNumber,pageSize);
        }

        public SourceCode.SmartObjects.Client.SmartObject ExecuteScalar(SourceCode.SmartObjects.Client.SmartObject smartObject)
        {
            return smoClient.ExecuteScalar(smartObject);
        }

        public SourceCode.SmartObjects.Client.SmartObject GetSmartObject(string systemName)
        {
            return smoClient.GetSmartObject(systemName);
        }

        public SourceCode.SmartObjects.Client.SmartObject GetSmartObject(Guid guid)
        {
            return smoClient.GetSmartObject(guid);
        }

        public SourceCode.SmartObjects.Client.SmartObject GetSmartObject(string sysname, long version)
        {
            return smoClient.GetSmartObject(sysname,version);
        }

        public SourceCode.SmartObjects.Client.SmartObject GetSmartObject(Guid guid, long version)
        {
            return smoClient.GetSmartObject(guid, version);
        }

        public SourceCode.SmartObjects.Client.SmartObject GetSmartObjectFromDefinition(string smartObjectDefinitionSchema)
        {
            return smoClient.GetSmartObjectFromDefinition(smartObjectDefinitionSchema);
        }

        #endregion ISmartObjectServerClient Members

        #region IDispose Members

        public bool IsDisposed
        {
            get { return _isDisposed == 1; }
        }

        /// <summary>
        /// Interlocked.Exchange returns the old value, so only the caller that swaps 0 to 1 does
        /// the cleanup. A concurrent caller gets 1 and skips it.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (IsDisposed)
            {
                return;
            }

            if (disposing)
            {
                if (Interlocked.Exchange(ref _isDisposed, 1) == 0)
                {
                    // clean up
                    if (this.smoClient.Connection != null)
                    {
                        // Close is called only on a live connection, but DeleteConnection runs
                        // whenever a connection object exists.
                        if (this.smoClient.Connection.IsConnected)
                        {
                            this.smoClient.Connection.Close();
                        }

                        this.smoClient.DeleteConnection();
                    }
                }
            }

            // This also runs when disposing is false, so such a call marks the instance disposed
            // without touching the connection.
            _isDisposed = 1;
        }

        public void Dispose()
        {
            Dispose(true); 
        }
        #endregion
    }

}
