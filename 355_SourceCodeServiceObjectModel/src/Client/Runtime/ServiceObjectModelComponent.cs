/*
 * Holds a caller's login ticket, credentials and remoting connection, and keeps remote service
 * objects alive by sponsoring their leases. The connection is looked up on first read, from an
 * explicit codebase or from the calling assembly's codebase, and then cached. HookSponsor shares
 * one sponsor across every object registered through this instance, and the finalizer shuts that
 * sponsor down.
 */
using System;
using SourceCode.ServiceObjectModel.Core.Remoting.Interfaces;
using System.Runtime.Remoting.Lifetime;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Proxies;
using SourceCode.ServiceObjectModel.Server.Runtime.Classes;
using SourceCode.ServiceObjectModel.Server.Repository.Information;
using SourceCode.ServiceObjectModel.Core.Platform;
using System.Reflection;
using System.Net;

namespace SourceCode.ServiceObjectModel.Client.Runtime
{
    /// <summary>
    /// Summary description for ServiceObjectModelComponent.
    /// </summary>
    public class ServiceObjectModelComponent
    {
        #region Declarations

        private NetworkCredential _SSPINetworkCredentials;

        /// <summary>
        /// Created on the first HookSponsor call and shared by every lease registered through this
        /// instance.
        /// </summary>
        private ClientSponsor _clientsponsor = null;
        private RemotingConnection _connectionInfo;

        private string _Loginticket;
        private string _realCodebase = String.Empty;

        public NetworkCredential SSPINetworkCredentials
        {
            get { return _SSPINetworkCredentials; }
            set { _SSPINetworkCredentials = value; }
        }

        /// <summary>
        /// mObj must be a remoting proxy, since its real proxy is dereferenced. The transparent
        /// proxy's lease gets the sponsor, and an object with no lease (null) is skipped. The
        /// sponsor extends each lease by 15 seconds whenever that lease asks for a renewal.
        /// </summary>
        public void HookSponsor(IServiceItem mObj)
        {
            if (_clientsponsor == null)
            {
                _clientsponsor = new ClientSponsor(TimeSpan.FromSeconds(15));
            }

            RealProxy p = RemotingServices.GetRealProxy(mObj);
            object o = p.GetTransparentProxy();
            ILease ls = (ILease)((MarshalByRefObject)o).GetLifetimeService();
            if (ls != null)
            {
                ls.Register(_clientsponsor);
            }
        }

        public string RealCodebase
        {
            get { return _realCodebase; }
            set { _realCodebase = value; }
        }

        public RemotingConnection RemoteConnectionInfo
        {
            get
            {
                if (_connectionInfo == null)
                {
                    string s = String.Empty;

                    // An empty RealCodebase falls back to the codebase of the assembly that called
                    // this getter. Setting RealCodebase after a successful first read has no
                    // effect, because the connection stays cached.
                    if (_realCodebase == String.Empty)
                        s = Assembly.GetCallingAssembly().CodeBase;
                    else
                        s = _realCodebase;

                    _connectionInfo = ClientRemotingConfiguration.GetClientRemotingConnection(s);

                    // An unregistered codebase throws here, and the next read retries the lookup
                    // because nothing was cached.
                    if (_connectionInfo == null)
                        throw new Exception(String.Format("The component [{0}] is not registered.", s));
                }

                // This is overwritten on every read, not only on the first lookup.
                _connectionInfo.ApplicationServerName = Win32Api.GetHostIpAndName().HostName;

                return _connectionInfo;
            }
        }

        public String Loginticket
        {
            get { return _Loginticket; }
            set { _Loginticket = value; }
        }
        #endregion

        #region Constructors

        public ServiceObjectModelComponent(string Loginticket)
        {
            _Loginticket = Loginticket;
        }

        public ServiceObjectModelComponent()
        {
        }

        #endregion

        #region Destructors

        /// <summary>
        ///		Cleans up all outstanding system memory and resources.
        /// </summary>
        ~ServiceObjectModelComponent()
        {
            // Shutdown the sponsor...
            if (_clientsponsor != null)
            {
                // A zero renewal time stops further lease extensions before Close unregisters the
                // sponsor from its leases.
                _clientsponsor.RenewalTime = TimeSpan.Zero;
                _clientsponsor.Close();
            }
        }
        #endregion
    }
}
