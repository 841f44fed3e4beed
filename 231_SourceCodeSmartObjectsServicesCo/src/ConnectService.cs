/*
 * Exposes proxy-based business entities as service objects and runs their methods over a remote
 * connection. GetConfigSection registers the server, port, sapsso and usecache settings plus a
 * CLR-to-SoType mapping, and DescribeSchema reads them back to have ConnectRepository describe the
 * objects. Execute reads the first method of the first service object and fills a
 * ConnectConnectionInfo with names, ticket and a connection string that Destination builds from
 * the coordinator's destination list. ExecuteService then passes that info to DynamicInvoke,
 * retrying on connection errors. ConnectServiceItem lazily loads the proxy gateway and its
 * remoting client.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting;
using System.Transactions;
using Microsoft.Win32;
using SourceCode.Hosting.Exceptions;
using SourceCode.SmartObjects.Services.ConnectService.Extensions;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.ServiceObjectModel.Server.Repository;
using SourceCode.ServiceObjectModel.Server.Repository.Information;
using SourceCode.ServiceObjectModel.Core.Configuration;
using SourceCode.ServiceObjectModel.Core.Remoting.Interfaces;
using SourceCode.ServiceObjectModel.Client.Runtime;

namespace SourceCode.SmartObjects.Services.ConnectService
{
    public class ConnectService : ServiceSDK.ServiceAssemblyBase
    {
        const string CONNECTIONSTRING = "CONNECTIONSTRING";

        /// <summary>
        /// Retry counters used by ExecuteService: retrycount for RemotingException and
        /// cacheretrycount for the listed connection errors. Each is compared with 3 before a retry
        /// and incremented on each retry.
        /// </summary>
        int retrycount = 0;
        int cacheretrycount = 0;

        public ConnectService()
        {

        }

        //Object Discovery - works for the metaobject
        //Called in Tester and in Package
        public override string DescribeSchema()
        {
            //Service() provides the service instance
            Service.Name = "ConnectService";
            Service.MetaData.DisplayName = "Connect Service";
            Service.MetaData.Description = "Service connects to SAP using CALRELIO connect";

            // TypeMapping
            ServiceSDK.Objects.TypeMappings typemapping = new ServiceSDK.Objects.TypeMappings();

            // The mapping stored under "typemapping" by GetConfigSection replaces the freshly
            // created one.
            typemapping = (ServiceSDK.Objects.TypeMappings)Service.ServiceConfiguration["typemapping"];

            // Server specific values
            string serviceserver = (string)Service.ServiceConfiguration["server"];
            // long.Parse throws when port is missing or not numeric, so schema discovery needs a
            // configured port.
            long serviceport = long.Parse((string)Service.ServiceConfiguration["port"]);

            string sapsso = "false";
            // A failed sapsso lookup is ignored and keeps the default false, so configurations
            // without that key still describe.
            try
            {
                sapsso = (string)Service.ServiceConfiguration["sapsso"];
            }
            catch
            { }

            bool isSAPSSO = false;

            // Only the text true, in any letter case, turns SSO on; null, empty or any other text
            // leaves it off.
            if (!String.IsNullOrEmpty(sapsso) && sapsso.ToLower().Equals("true"))
            {
                isSAPSSO = true;
            }

            var connrepo = new ConnectRepository();
            // ConnectRepository receives the service, the coordinator server and port, the type
            // mapping and the SSO flag before the objects are filed into a folder.
            connrepo.GetBusinessEntityRepository(Service, serviceserver, serviceport, typemapping, isSAPSSO);

            this.Service.AddAllObjectsToFolder(this.Service.GetConnectObjectsFolder());

            SerializationServiceObject.AddSerializationServiceObjects(Service);

            return base.DescribeSchema();
        }

        //Called in Tester and Config Page
        public override string GetConfigSection()
        {
            // Service authentication is optional and impersonation is on. Even so, Execute rejects
            // modes other than Static and SSO when SSO tickets are off.
            Service.ServiceConfiguration.ServiceAuthentication.IsRequired = false;
            Service.ServiceConfiguration.ServiceAuthentication.Impersonate = true;
            // server and port are required and have no default; DescribeSchema and Destination
            // both parse port as a number. sapsso and usecache default to the text false and are
            // compared with true ignoring case.
            Service.ServiceConfiguration.Add("server", true, "");
            Service.ServiceConfiguration.Add("port", true, "");
            Service.ServiceConfiguration.Add("sapsso", true, "false");
            Service.ServiceConfiguration.Add("usecache", true, "false");

            // Configure data for type mappings
            ServiceSDK.Objects.TypeMappings typemapping = new ServiceSDK.Objects.TypeMappings();
            // Maps CLR types to SmartObject types: strings to Text, integral types to Number,
            // floating and decimal types to Decimal, bool to YesNo and DateTime to DateTime.
            typemapping.Add(typeof(System.String), SoType.Text);
            typemapping.Add(typeof(System.String), SoType.Text);

            typemapping.Add(typeof(System.Int32), SoType.Number);
            typemapping.Add(typeof(System.Int16), SoType.Number);
            typemapping.Add(typeof(System.Int32), SoType.Number);
            typemapping.Add(typeof(System.Int64), SoType.Number);
            typemapping.Add(typeof(System.Int64), SoType.Number);

            typemapping.Add(typeof(System.Double), SoType.Decimal);
            typemapping.Add(typeof(System.Double), SoType.Decimal);
            typemapping.Add(typeof(System.Single), SoType.Decimal);
            typemapping.Add(typeof(decimal), SoType.Decimal);
            typemapping.Add(typeof(decimal), SoType.Decimal);

            typemapping.Add(typeof(bool), SoType.YesNo);
            typemapping.Add(typeof(bool), SoType.YesNo);
            typemapping.Add(typeof(bool), SoType.YesNo);

            typemapping.Add(typeof(System.DateTime), SoType.DateTime);
            typemapping.Add(typeof(DateTime), SoType.DateTime);

            // Byte, SByte and the unsigned integer types also map to Number.
            typemapping.Add(typeof (System.Byte), SoType.Number);
            typemapping.Add(typeof (System.SByte), SoType.Number);

            typemapping.Add(typeof(System.UInt16), SoType.Number);
            typemapping.Add(typeof(System.UInt32), SoType.Number);
            typemapping.Add(typeof(System.UInt64), SoType.Number);

            // Add the configuration to the service

            
            Service.ServiceConfiguration.Add("typemapping", typemapping);
            

            return base.GetConfigSection();
        }

        /// <summary>
        /// Runs one call through a new DynamicInvoke and retries it recursively on connection
        /// failures. Every retry passes invalidateCache as true, so a cached ConnectServiceItem for
        /// the same key is dropped and a new gateway and remoting client are built. Example: with
        /// retrycount at 0, a RemotingException raises it to 1 and calls again. Once a failure
        /// arrives with the counter already at 3, an error message is added to the package and the
        /// exception is rethrown.
        /// </summary>
        private void ExecuteService(ConnectConnectionInfo ConnectConnectionInfo, bool useCache, bool invalidateCache)
        {
            try
            {
                var m = new DynamicInvoke();
                m.CallWithObject(ConnectConnectionInfo, Service, ServicePackage, useCache, invalidateCache);
            }
            catch (RemotingException rex)
            {
                if (retrycount < 3)
                {
                    retrycount++;
                    ExecuteService(ConnectConnectionInfo, useCache, true);
                }
                else
                {
                    Service.Parent.ServicePackage.ServiceMessages.Add(new ServiceMessage("Retried execution 3 times : " + rex.Message, MessageSeverity.Error));
                    throw rex;
                }
            }
            catch (Exception ex)
            {
                // Other exceptions are retried only when their message names one of these
                // connection-level errors, using the separate counter. Any other error is rethrown
                // without adding a message here.
                if ((ex.Message.Contains("connection is closed")
                    || ex.Message.Contains("WSAECONNRESET")
                    || ex.Message.Contains("CM_NO_DATA_RECEIVED")
                    || ex.Message.Contains("RFC_INVALID_HANDLE")
                    || ex.Message.Contains("RFC_COMMUNICATION_FAILURE"))
                    )
                {
                    if (cacheretrycount < 3)
                    {
                        cacheretrycount++;
                        ExecuteService(ConnectConnectionInfo, useCache, true);
                    }
                    else
                    {
                        Service.Parent.ServicePackage.ServiceMessages.Add(new ServiceMessage("Retried execution 3 times : " + ex.Message, MessageSeverity.Error));
                        throw ex;
                    }
                }
                else
                {
                    throw ex;
                }
            }
        }

        //Called in Tester and Package
        public override void Execute()
        {
            // Only the first method of the first service object is read and run.
            var m = Service.ServiceObjects[0].Methods[0];
            var methodType = m.MetaData.GetConnectMethodType();

            // Methods marked as serialization are handled locally by SerializationServiceObject
            // and never reach the remote proxy.
            if (methodType.HasValue && methodType.Value == ConnectMethodType.Serialization)
            {
                var ser = new SerializationServiceObject();
                ser.Execute(m);
                return; // EXIT FUNCTION
            }

            bool useCache = false;
            string usecache = "";
            // A failed usecache lookup is ignored and caching stays off; only the text true, in
            // any letter case, turns it on.
            try
            {
                usecache = (string)Service.ServiceConfiguration["usecache"];
            }
            catch { }
            if (!String.IsNullOrEmpty(usecache) && usecache.ToLower().Equals("true"))
            {
                useCache = true;
            }

            var cci = new ConnectConnectionInfo();
            try
            {
                string token = "";

                string sapsso = "false";
                // If the sapsso lookup throws, the default false is kept.
                try
                {
                    sapsso = (string)Service.ServiceConfiguration["sapsso"];
                }
                catch
                {
                }

                bool isSAPSSO = false;

                if (sapsso.ToLower().Equals("true"))
                {
                    isSAPSSO = true;
                }

                // Without SSO tickets the credentials come from the service configuration, so only
                // Static and SSO authentication modes are accepted. Any other mode throws before
                // any connection work starts.
                if (!isSAPSSO)
                {
                    if (Service.ServiceConfiguration.ServiceAuthentication.AuthenticationMode != AuthenticationMode.Static
                        && Service.ServiceConfiguration.ServiceAuthentication.AuthenticationMode != AuthenticationMode.SSO)
                    {
                        throw new Exception("Authentication mode not supported");
                    }
                }
                else
                {
                    // With SSO tickets the method must declare an SSOLoginTicket parameter. Its
                    // value becomes the ticket that DynamicInvoke sets on the connection before
                    // invoking.
                    if (Service.ServiceObjects[0].Methods[0].MethodParameters.Contains("SSOLoginTicket"))
                    {
                        token = Service.ServiceObjects[0].Methods[0].MethodParameters["SSOLoginTicket"].Value.ToString();
                    }
                    else
                    {
                        throw new Exception("SAP Loginticket parameter not found");
                    }
                    
                }

                // LoginTicket stays empty when SSO tickets are off, because token is only assigned
                // in the SSO branch.
                cci.LoginTicket = token;
                cci.useSAPSSO = isSAPSSO;

                string mname = Service.ServiceObjects[0].Methods[0].Name;
                // Explicit servicename and methodname properties take precedence. Otherwise the
                // method name is split at its first underscore, so Orders_Create gives service
                // Orders and method Create, and A_B_C gives A and B_C. A name with no underscore
                // makes Substring throw, and the catch below reports that error.
                if (Service.ServiceObjects[0].Methods[0].MetaData.ServiceProperties.Contains("servicename"))
                {
                    cci.ServiceName = Service.ServiceObjects[0].Methods[0].MetaData.ServiceProperties["servicename"].ToString();
                    cci.MethodName = Service.ServiceObjects[0].Methods[0].MetaData.ServiceProperties["methodname"].ToString();
                }
                else
                {
                    cci.ServiceName = mname.Substring(0, mname.IndexOf('_'));
                    cci.MethodName = mname.Substring(mname.IndexOf('_') + 1);
                }

                // The authentication Extra field carries the destination name. Destination looks
                // that name up and builds the connection string from it and these credentials.
                string UserName = Service.ServiceConfiguration.ServiceAuthentication.UserName;
                string Password = Service.ServiceConfiguration.ServiceAuthentication.Password;
                string Server = Service.ServiceConfiguration.ServiceAuthentication.Extra;
                Destination(Server, UserName, Password, cci);

                // This file name, with its extension dropped, names the proxy DLL that
                // ConnectServiceItem loads.
                cci.BusinessEntityFilename = Service.ServiceObjects[0].MetaData.ServiceProperties["filename"].ToString();
                cci.BusinessEntityName = Service.ServiceObjects[0].MetaData.DisplayName;
                // The stored namespace already ends with the entity name, and ConnectServiceItem
                // appends the name again when creating the type. So namespace Acme and name Order
                // give the type Acme.Order.Order.
                var bens = Service.ServiceObjects[0].MetaData.ServiceProperties["namespace"].ToString() + "." + cci.BusinessEntityName;
                cci.BusinessEntityNamespace = bens;
                // The service object's name is kept so that DynamicInvoke can find the same object
                // when writing results back.
                cci.BusinessEntityGUID = Service.ServiceObjects[0].Name;
                cci.CommitOrRollback = true;
                // ApplicationName becomes the folder under DynamicProxies that holds the proxy
                // DLL.
                cci.ApplicationName = "K2Application";

                // The first attempt never invalidates the cache; only ExecuteService's retries do.
                ExecuteService(cci, useCache, false);
            }
            catch (Exception ex)
            {
                // A logon failure is rethrown as a new exception whose inner
                // AuthenticationException names the destination and user, and it leaves before any
                // package message is added. All other errors are logged to the package messages
                // and rethrown.
                if (ex.Message.Contains("RFC_LOGON_FAILURE"))
                {
                    throw new Exception(ex.Message, new AuthenticationException(Service.ServiceConfiguration.ServiceAuthentication.Extra, string.Format("Authentication failed for credential '{0}:{1}'", Service.ServiceConfiguration.ServiceAuthentication.Extra, Service.ServiceConfiguration.ServiceAuthentication.UserName), AuthExceptionCode.AuthenticationFailed, Service.ServiceConfiguration.ServiceAuthentication.Extra));
                }
                Service.Parent.ServicePackage.ServiceMessages.Add(new ServiceMessage(ex.Message, MessageSeverity.Error));
                throw ex;
            }
        }

        private bool IsSAPSSOEnabled()
        {
            try
            {
                RegistryKey key = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, "");
                string subkey = SoftwareKey() + "SourceCode\\connect\\configuration";
                object o = key.OpenSubKey(subkey).GetValue("SAPSSOEnabled");
                return (o != null) ? (o.ToString() == "1") : (false);
            }
            catch(Exception ex)
            {
                return false;
            }
        }

        private string SoftwareKey()
        {
            if (IntPtr.Size == 8)
            {
                return @"Software\Wow6432Node\";
            }
            else
            {
                return @"Software\";
            }
        }

        /// <summary>
        /// Gets the connection string stored in the destination settings of the specific destination,
        /// appends the credentials and stores it in the connection information.
        /// </summary>
        /// <param name="destinationdata">The destination name.</param>
        /// <param name="username">The user name.</param>
        /// <param name="password">The password.</param>
        /// <param name="connectionInformation">The connection information to fill.</param>
        private void Destination(string destinationdata, string username, string password, ConnectConnectionInfo connectionInformation)
        {
            //find the destination by using the name
            //append "USER=" + username + " PASSWD=" + password
            //set the destinaitonID

            string destinationname = destinationdata;
            // Both values keep these defaults when no destination matches the name. The
            // credentials are still appended, so the connection string then holds only USER and
            // PASSWD.
            int destinationID = 0;
            string connstr = "";

            //Connection using port binding - Make call to broker to get the destination details.
            string server = (string)Service.ServiceConfiguration["server"];
            // int.Parse throws when port is missing or not numeric, and Execute's catch reports
            // that error.
            int port = int.Parse((string)Service.ServiceConfiguration["port"]);
            //get the destinations
            var connectors = ServiceObjectModelComponentRepository.GetCoordinatorInstance(server, port, null).GetComponentRepository(true, null, RepositoryLoadTypes.CONNECTORS).Connectors;

            // Walks connectors, their destination classes and their destinations. A destination
            // matches when its name equals the given one ignoring case; its CONNECTIONSTRING
            // setting and SqlId are then taken.
            foreach (Connector connector in connectors)
            {
                foreach (Systemclass systemclass in connector.DestinationClasses)
                {
                    foreach (Destination destination in systemclass.Destinations)
                    {
                        if (destinationname.ToLower() == destination.Name.ToLower())
                        {
                            //get the destinationsetting that has the connect connection string
                            for (int i = 0; i < destination.Settings.Count; i++)
                            {
                                DestinationSetting setting = (DestinationSetting)destination.Settings[i];
                                if (setting.Identifier == CONNECTIONSTRING)
                                {
                                    connstr = setting.Value;
                                    // Stops at the first setting with that identifier. A matched
                                    // destination without one leaves connstr unchanged but still
                                    // sets destinationID.
                                    break;
                                }
                            }
                            destinationID = destination.SqlId;
                            // This break ends only the loop over the current system class's
                            // destinations. The outer loops keep scanning, so a later same-named
                            // destination in another class or connector replaces both values.
                            break;
                        }
                    }
                }
            }


            //remove USER and PASSWD from connection string if they are present in the destination.
            //only if they exist.
            try
            {
                // Removes any USER= and PASSWD= token, each up to the next space. A space is added
                // first so a token at the very end still has a terminating space. Example: HOST=h
                // USER=u PASSWD=p plus that space loses USER=u and becomes HOST=h, two spaces,
                // PASSWD=p and a space; cutting PASSWD=p then leaves HOST=h followed by three
                // spaces. PASSWD= is only searched for when USER= is present.
                if (connstr.IndexOf("USER=", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    connstr += " ";
                    int userindex = connstr.IndexOf("USER=", StringComparison.OrdinalIgnoreCase);
                    connstr = connstr.Remove(userindex, (connstr.IndexOf(" ", userindex, connstr.Length - userindex)) - userindex);
                    int passwdindex = connstr.IndexOf("PASSWD=", StringComparison.OrdinalIgnoreCase);
                    if (passwdindex >= 0)
                    {
                        connstr = connstr.Remove(passwdindex, (connstr.IndexOf(" ", passwdindex, connstr.Length - passwdindex)) - passwdindex);
                    }
                }
            }
            catch
            {
                // Any failure while cutting tokens drops the whole destination string, leaving
                // only the appended credentials.
                connstr = "";
            }

            //append USER and PASSWORD
            connstr = connstr + " " + String.Format("USER={0} PASSWD={1}", username, password);

            connectionInformation.ConnectionString = connstr;


            connectionInformation.DestinationID = destinationID;

        }

        #region Transactions
        /// <summary>
        /// These transaction hooks do no work of their own; Prepare and InDoubt defer to the base
        /// class. Commit and rollback of the remote work happen inside DynamicInvoke.CallWithObject
        /// for each call.
        /// </summary>
        public override void Extend()
        {
        }

        public override void Commit(Enlistment enlistment)
        {
        }

        public override void Prepare(PreparingEnlistment preparingEnlistment)
        {
            base.Prepare(preparingEnlistment);
        }

        public override void Rollback(Enlistment enlistment)
        {
        }

        public override void InDoubt(Enlistment enlistment)
        {
            base.InDoubt(enlistment);
        }
        #endregion
     }


    /// <summary>
    /// Holds the proxy gateway and remoting client for one connection info, each created on first
    /// read. Setting either property to null makes the next read build it again. CallWithObject
    /// clears Gateway after each call, while a cached item keeps its ServiceItem.
    /// </summary>
    public class ConnectServiceItem
    {
        private IServiceItem _serviceitem;
        private ServiceObjectModelComponent _gateway;
        private ConnectConnectionInfo _ConnectConnectionInfo;

        private string RealBECodeBase = string.Empty;

        public ConnectServiceItem(ConnectConnectionInfo ConnectConnectionInfo)
        {
            _ConnectConnectionInfo = ConnectConnectionInfo;
        }

        public IServiceItem ServiceItem
        {
            get
            {
                if (_serviceitem == null)
                {
                    _serviceitem = SetServiceItem();
                }
                return _serviceitem;
            }
            set
            {
                _serviceitem = value;
            }
        }

        public ServiceObjectModelComponent Gateway
        {
            get
            {
                if (_gateway == null)
                {
                    _gateway = SetGateway();
                }
                return _gateway;
            }
            set
            {
                _gateway = value;
            }
        }
        

        private ServiceObjectModelComponent SetGateway()
        {
            // The path is the configuration folder plus DynamicProxies, the application name, and
            // the entity file name with a .dll extension. For example, file Orders.xml under
            // application App gives DynamicProxies\App\Orders.dll.
            RealBECodeBase = Path.Combine(SourceCode.ServiceObjectModel.Core.Configuration.Registry.XmlConfiguration(), @"DynamicProxies\" + _ConnectConnectionInfo.ApplicationName + @"\" + Path.GetFileNameWithoutExtension(_ConnectConnectionInfo.BusinessEntityFilename) + @".dll");
            var gw = Assembly.LoadFile(RealBECodeBase).CreateInstance(
                String.Format("{0}.{1}", _ConnectConnectionInfo.BusinessEntityNamespace, _ConnectConnectionInfo.BusinessEntityName)
                ) as ServiceObjectModelComponent;
            // CreateInstance returns null for a missing type, and the as cast yields null for a
            // type that is not a ServiceObjectModelComponent; both cases end in this exception.
            if (gw == null)
            {
                throw new Exception("Proxy assembly mismatch. Unable to instantiate object : " + _ConnectConnectionInfo.BusinessEntityName);
            }
            gw.RealCodebase = RealBECodeBase;
            // The gateway's login ticket receives the connection string with credentials, not the
            // SSO ticket; SetServiceItem passes it on to the remoting client.
            gw.Loginticket = _ConnectConnectionInfo.ConnectionString;
            gw.RemoteConnectionInfo.tmpDestinationId = _ConnectConnectionInfo.DestinationID;
            return gw;
        }

        private IServiceItem SetServiceItem()
        {
            // Reads the gateway property named after the service, public or not, and uses its
            // declared type to create the remoting client. The client gets the gateway's
            // connection info, ticket and network credentials. Reading Gateway here builds the
            // gateway first if needed. An unknown service name gives a null property and a
            // NullReferenceException.
            return ProxyAssemblies.InitialRemotingClient(Gateway.GetType().GetProperty(_ConnectConnectionInfo.ServiceName, BindingFlags.GetProperty | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).PropertyType, null, Gateway.RemoteConnectionInfo, Gateway.Loginticket, Gateway.SSPINetworkCredentials);
        }

        private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            // the collection does not contain the assembly, not sure if this can happen, but just look to the base path to find the gateway
            string RealDllName = Path.GetFileNameWithoutExtension(RealBECodeBase);
            if (args.Name.IndexOf(RealDllName) > -1)
            {
                return Assembly.Load(ProxyAssemblies.GetBinaryFromFile(RealBECodeBase));
            }
            else
            {
                return null;
            }
        }
        private Assembly GetAssembly()
        {

            return Assembly.Load(ProxyAssemblies.GetBinaryFromFile(RealBECodeBase));
        }
    }


    public static class FormatText
    {
        /// <summary>
        /// Replaces each character that is not a word character (letter, digit or underscore) with
        /// an underscore, so Sales Order-1 becomes Sales_Order_1.
        /// </summary>
        public static string SystemName(string value)
        {
            return System.Text.RegularExpressions.Regex.Replace(value, @"\W", "_");
        }
    }
}
