/*
 * Registers and inspects one connect service type and its service instance on the host server, and
 * creates the security label that instance authenticates with. Every member is static and shares
 * one connection-string builder and three management clients. Each operation sets the builder
 * through GetHostServer, opens a client with its Connect helper and closes it in a finally block.
 * Coordinator details from GetConnectServerInfo (name, cluster name, port, default destination)
 * feed the configuration XML built by ServiceInstanceConfig and ServiceInstanceAuthentication.
 * ServiceInstanceConfig closes the shared management connection itself, so callers build the
 * configuration before they open the connection for their own call.
 */
using System;
using System.Xml;
using System.Net;
using System.Text;
using System.Collections.Generic;
using System.Xml.Xsl;
using System.IO;

using SourceCode.Hosting.Client;

using SourceCode.SmartObjects.Services.Management;
using SourceCode.SmartObjects.Management;

using SourceCode.SmartObjects.Authoring;

using SourceCode.ServiceObjectModel.Core;

using SourceCode.ServiceObjectModel.Server.Repository;

namespace SourceCode.ServiceObjectModel.UI.Shared.BPHelpers
{
    public class ServiceHelper
    {
        /// <summary>
        /// The security provider class whose ID AddLabel looks up before it creates a label.
        /// </summary>
        private const string PROVIDERCLASS = "SourceCode.Security.Providers.ConnectProvider.ConnectProvider";
        /// <summary>
        /// Compared case-insensitively against the registerable services to find the service
        /// assembly path, then passed as the class for RegisterServiceType.
        /// </summary>
        private const string CONNECTCLASS = "SourceCode.SmartObjects.Services.ConnectService.ConnectService";

        /// <summary>
        /// Holds the host connection string. Both GetHostServer overloads write it and every
        /// Connect helper reads it, so the last writer decides which server the next connection
        /// opens.
        /// </summary>
        private static SourceCode.Hosting.Client.BaseAPI.SCConnectionStringBuilder _smartObjectServerConnectionBuilder = new SourceCode.Hosting.Client.BaseAPI.SCConnectionStringBuilder();
        
        /// <summary>
        /// Created up front. ManagementServerConnect rebuilds it if it has become null.
        /// </summary>
        private static ServiceManagementServer _serviceManagementServer = new ServiceManagementServer();
        
        private static string _connectionString = string.Empty;
        private static string _coordserver;
        private static int _coordport;
        private static string _serviceinstanceguid;
        private static string _serviceinstancename;
        private static string _serviceinstancedisplayname;
        private static bool _serviceinstancesso;
        private static bool _sapsso;
        private static string _serviceinstanceusername;

        public static string ServiceInstanceGUID
        {
            get { return EnviromentInfo.SERVICEINSTANCEGUID; }
            set { _serviceinstanceguid = value; }
        }

        /// <summary>
        /// Filled by the lookup methods. A non-empty name is their test that a matching instance
        /// was found.
        /// </summary>
        public static string ServiceInstanceName
        {
            get { return _serviceinstancename; }
            set { _serviceinstancename = value; }
        }

        /// <summary>
        /// Filled by the lookup methods. It is built from the coordinator name on a GUID match and
        /// read from the instance metadata on a server and port match.
        /// </summary>
        public static string ServiceInstanceDisplayName
        {
            get { return _serviceinstancedisplayname; }
            set { _serviceinstancedisplayname = value; }
        }

        public static bool ServiceInstanceSSO
        {
            get { return _serviceinstancesso; }
            set { _serviceinstancesso = value; }
        }

        public static bool SAPSSO
        {
            get { return _sapsso; }
            set { _sapsso = value; }
        }

        public static string ServiceInstanceUserName
        {
            get { return _serviceinstanceusername; }
            set { _serviceinstanceusername = value; }
        }

        /// <summary>
        /// Asks the server for the service type with the fixed type GUID and throws when the answer
        /// is null or empty. The connection is closed on both outcomes.
        /// </summary>
        public static void CheckServiceType()
        {
            try
            {
                GetHostServer();
                ManagementServerConnect();
                string sGuid = _serviceManagementServer.GetServiceType(new Guid(EnviromentInfo.SERVICETYPEGUID));

                if (String.IsNullOrEmpty(sGuid))
                    throw new Exception("CALRELIO Settings have not been configured yet.");

            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                ManagementServiceCloseConnection();
            }
        }

        /// <summary>
        /// Any failure of the metadata lookup itself counts as "not registered". Failures while
        /// resolving the host or connecting still propagate to the caller.
        /// </summary>
        public static bool isServiceInstanceRegistered()
        {
            bool isregistered = false;

            try
            {
                GetHostServer();
                ManagementServerConnect();

                try
                {
                    string exists = _serviceManagementServer.GetExistingServiceInstanceMetadata(new Guid(EnviromentInfo.SERVICEINSTANCEGUID));
                    if (!String.IsNullOrEmpty(exists))
                    {
                        isregistered = true;
                    }
                }
                catch
                {
                    isregistered = false;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                ManagementServiceCloseConnection();
            }

            return isregistered;
        }

        /// <summary>
        /// Errors from the registry read are swallowed, so a failed read and an empty value both
        /// give false.
        /// </summary>
        public static bool isCoordinatorSet()
        {
            string coordserver = "";

            try
            {
                coordserver = Core.Configuration.Registry.Coordinator();
            }
            catch { }

            if (string.IsNullOrEmpty(coordserver))
                return false;
            else
                return true;
        }

        /// <summary>
        /// Needs the host server and the coordinator to resolve to at least one common IP address,
        /// and throws when they do not. It then scans the instances of the service type. A GUID
        /// equal to the fixed instance GUID wins first; otherwise an instance matches on server
        /// name and port.
        /// </summary>
        public static bool isLocalCoordinatorServiceInstanceRegistered()
        {
            bool isregistered = false;

            try
            {
                Server.Repository.Information.ServiceObjectModelServerInformation info = new Server.Repository.Information.ServiceObjectModelServerInformation();
                // The object constructed on the line above is replaced by the coordinator
                // information loaded here.
                info = GetConnectServerInfo();

                if (info != null)
                {
                    string coordserver = info.Name;
                    long port = info.Port;

                    GetHostServer();

                    // For a clustered coordinator the cluster name is used, both for the DNS check
                    // and for the server-name match below.
                    if (info.IsClustered)
                        coordserver = info.ClusterName;

                    // Comparing resolved addresses lets two different names for the same machine
                    // count as one server. A name that fails to resolve throws out of this method.
                    IPHostEntry k2iphost = Dns.GetHostEntry(_smartObjectServerConnectionBuilder.Host);
                    IPHostEntry coordiphost = Dns.GetHostEntry(coordserver);
                    bool match = false;

                    // The inner break only leaves the inner loop, so the match flag is needed to
                    // stop the outer loop as well.
                    foreach(IPAddress k2ip in k2iphost.AddressList)
                    {
                        foreach (IPAddress coordip in coordiphost.AddressList)
                        {
                            if (coordip.Equals(k2ip))
                            {
                                match = true;
                                break;
                            }
                        }
                        if (match)
                            break;
                    }

                    if (!match)
                        throw new Exception("CALRELIO Server and CALRELIO connect Server names are not the same");

                    ManagementServerConnect();
                   
                    try
                    {
                        // Cleared so values from an earlier call cannot make this call look
                        // successful.
                        ServiceInstanceGUID = "";
                        ServiceInstanceName = "";
                        ServiceInstanceDisplayName = "";

                        string xml = _serviceManagementServer.GetServiceInstancesCompact(new Guid(EnviromentInfo.SERVICETYPEGUID));
                        XmlDocument instances = new XmlDocument();
                        instances.LoadXml(xml);

                        // Each serviceinstance element is expected to carry guid and name
                        // attributes and serviceconfig/settings keys named server and port.
                        XmlNodeList list = instances.SelectNodes(("serviceinstances/serviceinstance"));

                        for (int i = 0; i < list.Count; i++)
                        {
                            // Both keys are read before the GUID test. If an instance lacks either
                            // key, InnerXml is read on null and throws, and the catch below turns
                            // that into false.
                            string server = list[i].SelectSingleNode("serviceconfig/settings/key[@name='server']").InnerXml;
                            string serverport = list[i].SelectSingleNode("serviceconfig/settings/key[@name='port']").InnerXml;

                            // Both sides are parsed as Guid, so differences in letter case or
                            // hyphen layout do not prevent a match.
                            if (new Guid(list[i].Attributes["guid"].Value) == new Guid(EnviromentInfo.SERVICEINSTANCEGUID))
                            {
                                ServiceInstanceGUID = list[i].Attributes["guid"].Value;
                                ServiceInstanceName = list[i].Attributes["name"].Value;
                                ServiceInstanceDisplayName = "Connect Service for " + coordserver;
                                break;
                            }
                            else if (server.ToLower() == coordserver.ToLower() && long.Parse(serverport) == port)
                            {
                                ServiceInstanceGUID = list[i].Attributes["guid"].Value;
                                ServiceInstanceName = list[i].Attributes["name"].Value;
                                ServiceInstanceDisplayName = list[i].SelectSingleNode("metadata/display/displayname").InnerXml;
                                break;
                            }
                        }

                        if (!(string.IsNullOrEmpty(ServiceInstanceName)))
                            isregistered = true;
                    }
                    catch 
                    {
                        isregistered = false;
                    }
                }
                else
                {
                    isregistered = false;
                    // Thrown inside the try, so it passes through the outer catch and the finally
                    // still closes the connection.
                    throw new Exception("CALRELIO connect Server Repository not found. Please add a Server in the Server Explorer.");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                ManagementServiceCloseConnection();
            }

            return isregistered;
        }

        /// <summary>
        /// Same scan as the local variant, but with no DNS check, no GUID test and no cluster name:
        /// an instance matches only on info.Name and port. Missing coordinator information gives
        /// false instead of an exception.
        /// </summary>
        public static bool isCoordinatorServiceInstanceRegistered()
        {
            bool isregistered = false;

            try
            {
                Server.Repository.Information.ServiceObjectModelServerInformation info = new Server.Repository.Information.ServiceObjectModelServerInformation();

                info = GetConnectServerInfo();

                if (info != null)
                {
                    string coordserver = info.Name;
                    long port = info.Port;
                    GetHostServer();

                    ManagementServerConnect();

                    try
                    {
                        string xml = _serviceManagementServer.GetServiceInstancesCompact(new Guid(EnviromentInfo.SERVICETYPEGUID));
                        XmlDocument instances = new XmlDocument();
                        instances.LoadXml(xml);

                        XmlNodeList list = instances.SelectNodes(("serviceinstances/serviceinstance"));

                        ServiceInstanceName = "";

                        // ServiceInstanceGUID's getter never returns an empty value, so the name is
                        // cleared and checked instead.
                        for (int i = 0; i < list.Count; i++)
                        {
                            string server = list[i].SelectSingleNode("serviceconfig/settings/key[@name='server']").InnerXml;
                            string serverport = list[i].SelectSingleNode("serviceconfig/settings/key[@name='port']").InnerXml;

                            // The first instance whose server and port match ends the scan. Its
                            // GUID, name and display name become the static properties.
                            if (server.ToLower() == coordserver.ToLower() && long.Parse(serverport) == port)
                            {
                                ServiceInstanceGUID = list[i].Attributes["guid"].Value;
                                ServiceInstanceName = list[i].Attributes["name"].Value;
                                ServiceInstanceDisplayName = list[i].SelectSingleNode("metadata/display/displayname").InnerXml;
                                break;
                            }
                        }

                        if (!(string.IsNullOrEmpty(ServiceInstanceName)))
                            isregistered = true;
                    }
                    catch
                    {
                        isregistered = false;
                    }
                }
                else
                {
                    isregistered = false;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                ManagementServiceCloseConnection();
            }

            return isregistered;
        }

        /// <summary>
        /// Builds the configuration from the existing instance before connecting, because
        /// ServiceInstanceConfig closes the management connection when it finishes. Returns true or
        /// throws; it never returns false.
        /// </summary>
        public static bool RefreshServiceInstance()
        {
            bool created = false;

            try
            {
                string configxml = ServiceInstanceConfig(GetConnectServerInfo(), true);

                GetHostServer();
                ManagementServerConnect();

                _serviceManagementServer.RefreshServiceInstance(new Guid(EnviromentInfo.SERVICEINSTANCEGUID), configxml);

                created = true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                ManagementServiceCloseConnection();
            }

            return created;
        }

        /// <summary>
        /// Replaces the instance's name, display name, description and configuration. The
        /// configuration comes from the existing instance, and the texts come from the
        /// coordinator's cluster name or node name.
        /// </summary>
        public static bool RefreshServiceInstanceObject(string ObjectName)
        {
            bool created = false;

            try
            {
                string configxml = ServiceInstanceConfig(GetConnectServerInfo(), true);

                GetHostServer();

                Server.Repository.Information.ServiceObjectModelServerInformation info = new Server.Repository.Information.ServiceObjectModelServerInformation();
                info = GetConnectServerInfo();

                ManagementServerConnect();

                string coordrepo = "";

                if (info.IsClustered)
                    coordrepo = info.ClusterName;
                else
                    coordrepo = info.Name;

                long port = info.Port;

                // With coordinator "srv1" on port 5555, the display name is "Connect Service for
                // srv1" and the description is "Default Connect Service for Repository on
                // srv1:5555".
                _serviceManagementServer.UpdateServiceInstance(new Guid(EnviromentInfo.SERVICETYPEGUID), new Guid(EnviromentInfo.SERVICEINSTANCEGUID), "ConnectService", "Connect Service for " + coordrepo, "Default Connect Service for Repository on " + coordrepo + ":" + info.Port.ToString(), configxml);

                created = true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                ManagementServiceCloseConnection();
            }

            return created;
        }

        /// <summary>
        /// Builds an objects/object element named ObjectName, with no XML declaration. It holds
        /// metadata/display with a displayname equal to ObjectName and an empty description,
        /// followed by an empty service element inside metadata.
        /// </summary>
        private static string GetServiceObjectXMLforRefresh(string ObjectName)
        {
            string strObjXml = "";

            XmlWriterSettings settings = new XmlWriterSettings();
            settings.OmitXmlDeclaration = true;

            StringBuilder strBuilder = new StringBuilder();
            using (XmlWriter xmlWriter = XmlWriter.Create(strBuilder, settings))
            {
                xmlWriter.WriteStartElement("objects");


                xmlWriter.WriteStartElement("object");
                xmlWriter.WriteAttributeString("name", ObjectName);

                xmlWriter.WriteStartElement("metadata");

                xmlWriter.WriteStartElement("display");
                xmlWriter.WriteStartElement("displayname");
                xmlWriter.WriteString(ObjectName);
                xmlWriter.WriteEndElement();
                xmlWriter.WriteStartElement("description");
                xmlWriter.WriteString("");
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();

                xmlWriter.WriteStartElement("service");
                xmlWriter.WriteEndElement();

                xmlWriter.WriteEndElement();

                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();
                xmlWriter.Flush();

                // Read after Flush so all buffered output is in the StringBuilder.
                strObjXml = strBuilder.ToString();

            }

            return strObjXml;
        }

        /// <summary>
        /// Produces the service configuration XML in one of two modes. With refresh it reuses the
        /// serviceconfig element of the existing instance. Without it, it fills the type's template
        /// with the coordinator's server and port. Both modes then apply the authentication
        /// settings. The method opens and closes the management connection itself.
        /// </summary>
        private static string ServiceInstanceConfig(Server.Repository.Information.ServiceObjectModelServerInformation info, bool refresh)
        {
            string result = "";

            try
            {
                // A default destination of 0 is rejected before any server call is made.
                if (info.DefaultDestination == 0)
                    throw new Exception("Default destination not set for CALRELIO connect Server '" + info.Name + "'");

                GetHostServer();

                ManagementServerConnect();
                
                string coordserver = "";
                string coordrepo = "";

                if (info.IsClustered)
                    coordrepo = info.ClusterName;
                else
                    coordrepo = info.Name;

                coordserver = coordrepo;
                long port = info.Port;

                string xml = "";
                XmlDocument instance = new XmlDocument();

                if (refresh)
                {
                    string inst = _serviceManagementServer.GetServiceInstanceCompact(new Guid(EnviromentInfo.SERVICEINSTANCEGUID));

                    XmlDocument instConfig = new XmlDocument();
                    instConfig.LoadXml(inst);
                    // "//serviceconfig" takes the first serviceconfig element anywhere in the
                    // instance XML, and it becomes the root of the returned document.
                    xml = instConfig.SelectSingleNode("//serviceconfig").OuterXml;
                    instance.LoadXml(xml);
                }
                else
                {
                    xml = _serviceManagementServer.GetServiceInstanceConfig(new Guid(EnviromentInfo.SERVICETYPEGUID));
                    instance.LoadXml(xml);

                    // Only the template path writes server and port. The refresh path keeps the
                    // values already stored on the instance.
                    instance.SelectSingleNode("serviceconfig/settings/key[@name='server']").InnerXml = coordserver;
                    instance.SelectSingleNode("serviceconfig/settings/key[@name='port']").InnerXml = port.ToString();
                }

                // Runs after the server and port are set, so the returned XML holds both the
                // connection and the authentication settings.
                ServiceInstanceAuthentication(info, instance, refresh);

                result = instance.OuterXml;
                instance = null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                ManagementServiceCloseConnection();
            }

            return result;
        }

        /// <summary>
        /// Requires a serviceconfig/serviceauthentication node with isrequired and impersonate
        /// attributes and an extra child; a missing one throws. For example, if securityprovider is
        /// "Old" and the default destination is "DEST1", the provider becomes "DEST1", a "DEST1"
        /// label is created if absent and extra becomes "DEST1".
        /// </summary>
        public static void ServiceInstanceAuthentication(Server.Repository.Information.ServiceObjectModelServerInformation info, XmlDocument instanceconfig, bool refresh)
        {
            string destination = DefaultLabel(info);

            if (instanceconfig.SelectSingleNode("serviceconfig/serviceauthentication").Attributes["securityprovider"] == null)
            {
                XmlNode serviceauthnode = instanceconfig.SelectSingleNode("serviceconfig/serviceauthentication");
                XmlAttribute secprovider = instanceconfig.CreateAttribute("securityprovider");
                serviceauthnode.Attributes.Append(secprovider);
            }

            // A securityprovider attribute appended just above has an empty value, so it stays
            // empty. Only a provider that was already set is switched to the destination label.
            if (!string.IsNullOrEmpty(instanceconfig.SelectSingleNode("serviceconfig/serviceauthentication").Attributes["securityprovider"].Value))
            {
                instanceconfig.SelectSingleNode("serviceconfig/serviceauthentication").Attributes["securityprovider"].Value = destination;

                if (!string.IsNullOrEmpty(destination))
                {
                    AddLabel(destination);
                }
            }
            else
            {
                instanceconfig.SelectSingleNode("serviceconfig/serviceauthentication").Attributes["securityprovider"].Value = "";
            }

            instanceconfig.SelectSingleNode("serviceconfig/serviceauthentication").Attributes["isrequired"].Value = "true";

            // retainpassword is added and set to true only when refreshing an existing instance.
            if (refresh)
            {
                if(instanceconfig.SelectSingleNode("serviceconfig/serviceauthentication").Attributes["retainpassword"] == null)
                {
                    XmlAttribute ssoxmlattrib = instanceconfig.CreateAttribute("retainpassword");
                    instanceconfig.SelectSingleNode("serviceconfig/serviceauthentication").Attributes.Append(ssoxmlattrib);
                }

                instanceconfig.SelectSingleNode("serviceconfig/serviceauthentication").Attributes["retainpassword"].Value = "true";
            }

            instanceconfig.SelectSingleNode("serviceconfig/serviceauthentication/extra").InnerXml = string.IsNullOrEmpty(destination)? "" : destination;
            
            instanceconfig.SelectSingleNode("serviceconfig/serviceauthentication").Attributes["impersonate"].Value = "false";
        }

        /// <summary>
        /// Here the sso flag, not the attribute's current value, decides whether securityprovider
        /// gets the destination label. The label is created on the server named by HostServerConn.
        /// No retainpassword attribute is written.
        /// </summary>
        public static void ServiceInstanceAuthentication(Server.Repository.Information.ServiceObjectModelServerInformation info, XmlDocument instanceconfig, string HostServerConn, bool sso)
        {
            string destination = DefaultLabel(info);

            if (instanceconfig.SelectSingleNode("serviceconfig/serviceauthentication").Attributes["securityprovider"] == null)
            {
                XmlNode serviceauthnode = instanceconfig.SelectSingleNode("serviceconfig/serviceauthentication");
                XmlAttribute secprovider = instanceconfig.CreateAttribute("securityprovider");
                serviceauthnode.Attributes.Append(secprovider);
            }

            if (sso)
            {
                instanceconfig.SelectSingleNode("serviceconfig/serviceauthentication").Attributes["securityprovider"].Value = destination;

                if (!string.IsNullOrEmpty(destination))
                {
                    AddLabel(destination, HostServerConn);
                }
            }
            else
            {
                instanceconfig.SelectSingleNode("serviceconfig/serviceauthentication").Attributes["securityprovider"].Value = "";
            }

            instanceconfig.SelectSingleNode("serviceconfig/serviceauthentication").Attributes["impersonate"].Value = "false";

            instanceconfig.SelectSingleNode("serviceconfig/serviceauthentication").Attributes["isrequired"].Value = "true";
            instanceconfig.SelectSingleNode("serviceconfig/serviceauthentication/extra").InnerXml = string.IsNullOrEmpty(destination) ? "" : destination;
        }

        /// <summary>
        /// Finds the provider ID for PROVIDERCLASS and throws if it is empty. A label is added only
        /// when no label with this name exists, so repeat calls do not create duplicates. New
        /// labels get "&lt;AuthInit/&gt;" as their initial data.
        /// </summary>
        private static void AddLabel(string name)
        {
            try
            {
                GetHostServer();

                SecurityManagementServerConnect();

                string guid = _securityManagementAPI.GetSecProviderID(PROVIDERCLASS);
                if (string.IsNullOrEmpty(guid))
                    throw new Exception("CALRELIO connect Security Provider not found. Please restart CALRELIO Server.");

                if (_securityManagementAPI.GetSecurityLabelItem(name, "SecurityLabelID") == null)
                {
                    _securityManagementAPI.AddSecurityLabel(name, new Guid(guid), "<AuthInit/>", Guid.Empty, "");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                SecurityManagementServiceCloseConnection();
            }
        }

        /// <summary>
        /// Same as the overload above, but it overwrites the shared connection builder with
        /// hostserverconn. Later Connect calls that skip GetHostServer will use that server too.
        /// </summary>
        private static void AddLabel(string name, string hostserverconn)
        {
            try
            {
                GetHostServer(hostserverconn);

                SecurityManagementServerConnect();

                string guid = _securityManagementAPI.GetSecProviderID(PROVIDERCLASS);
                if (string.IsNullOrEmpty(guid))
                    throw new Exception("CALRELIO connect Security Provider not found. Please restart CALRELIO Server.");

                if (_securityManagementAPI.GetSecurityLabelItem(name, "SecurityLabelID") == null)
                {
                    _securityManagementAPI.AddSecurityLabel(name, new Guid(guid), "<AuthInit/>", Guid.Empty, "");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                SecurityManagementServiceCloseConnection();
            }
        }

        /// <summary>
        /// The configuration is built before ManagementServerConnect because ServiceInstanceConfig
        /// closes the connection. The returned bool is the server's answer.
        /// </summary>
        public static bool RegisterServiceInstance()
        {
            try
            {
                GetHostServer();
               
                Server.Repository.Information.ServiceObjectModelServerInformation info = new Server.Repository.Information.ServiceObjectModelServerInformation();
                info = GetConnectServerInfo();
                
                string coordserver = "";
                string coordrepo = "";

                if (info.IsClustered)
                    coordrepo = info.ClusterName;
                else
                    coordrepo = info.Name;

                coordserver = coordrepo;
                long port = info.Port;

                string xml = ServiceInstanceConfig(info, false);

                ManagementServerConnect();

                // Unlike the refresh path, the display name includes the port. For coordinator
                // "srv1" on port 5555 it reads "Connect Service for srv1:5555".
                return _serviceManagementServer.RegisterServiceInstance(new Guid(EnviromentInfo.SERVICETYPEGUID), new Guid(EnviromentInfo.SERVICEINSTANCEGUID), "ConnectService", "Connect Service for " + coordrepo + ":" + port.ToString(), "Default Connect Service for Repository on " + coordrepo + ":" + port.ToString(), xml);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                ManagementServiceCloseConnection();
            }
        }
        
        /// <summary>
        /// Registers the service type under the fixed type GUID using the assembly path found on
        /// the server. Throws when no registerable service matches CONNECTCLASS.
        /// </summary>
        public static bool RegisterServiceType()
        {
            try
            {
                GetHostServer();
                ManagementServerConnect();
                
                // ServiceTypePath uses the connection opened just above, so the order of these two
                // calls matters.
                string serviceassemblypath = ServiceTypePath();
                
                if (!String.IsNullOrEmpty(serviceassemblypath))
                {
                    return _serviceManagementServer.RegisterServiceType(
                  new Guid(EnviromentInfo.SERVICETYPEGUID), "CALRELIO connect Service", "Service to connect CALRELIO to SAP", serviceassemblypath, CONNECTCLASS);
                }
                
                throw new Exception("CALRELIO connect Service assembly not found on server");
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                ManagementServiceCloseConnection();
            }
        }
        
        /// <summary>
        /// Returns the path of the first service whose key equals CONNECTCLASS, ignoring case, or
        /// null when none matches. The management connection must already be open.
        /// </summary>
        private static string ServiceTypePath()
        {
            ICollection<KeyValuePair<string, string>> assemblies = _serviceManagementServer.GetRegisterableServices();

            foreach (KeyValuePair<string, string> kvp in assemblies)
            {
                if (kvp.Key.ToLower() == CONNECTCLASS.ToLower())
                    return kvp.Value;
            }

            return null;
        }

        /// <summary>
        /// An instance method, unlike the others. It fetches the fixed instance from the
        /// SmartObject management client and wraps it with ServiceInstance.Create. It has no catch,
        /// so errors reach the caller after the connection is closed.
        /// </summary>
        public ServiceInstance GetServiceInstance()
        {
            try
            {
                GetHostServer();
                SOManagementServerConnect();
                return ServiceInstance.Create(SO_ManagementServer.GetServiceInstance(new Guid(EnviromentInfo.SERVICEINSTANCEGUID)));
            }
            finally
            {
                SOManagementServiceCloseConnection();
            }
        }

        /// <summary>
        /// The ServiceBroker folder beside the configuration folder. For example, "C:\App\Config"
        /// gives "C:\App\ServiceBroker". It throws when that folder does not exist.
        /// </summary>
        public static string ServiceBrokerDir
        {
            get
            {
                string retDir = string.Empty;

                // Make sure it exists
                DirectoryInfo binInfo = new DirectoryInfo(Configuration.ConfigurationManager.ConfigurationFolder);
                retDir = Path.Combine(binInfo.Parent.FullName, "ServiceBroker");
                
                if (!Directory.Exists(retDir))
                    throw new Exception(retDir + " not found.");

                return retDir;
            }
        }

        /// <summary>
        /// Returns the name of the coordinator's default destination, or an empty string when no
        /// destination carries that ID.
        /// </summary>
        public static string DefaultLabel(Server.Repository.Information.ServiceObjectModelServerInformation info)
        {
            string retLabel = string.Empty;
            return getDestinationName(info);
        }

        /// <summary>
        /// Loads the destination with this ID through the integrator's internal connection and
        /// returns its name. Any exception, including one from opening or closing the coordinator
        /// layer, yields "&lt;undefined&gt;".
        /// </summary>
        private static string getDestinationName(int destId)
        {
            try
            {
                Server.DataStorage.ServiceObjectModelCoordinatorLayer coord = new Server.DataStorage.ServiceObjectModelCoordinatorLayer();
                try
                {
                    coord.Open();
                    Server.DataStorage.ServiceObjectModelIntegrator integrator = coord.GetServiceObjectModelServer(false);
                    Server.DataStorage.Destination destination = new Server.DataStorage.Destination();
                    destination._internalConn = integrator._internalConn;

                    destination.setRelation(destId);

                    return destination.Name;
                }
                finally
                {
                    coord.Close();
                }
            }
            catch { }

            return "<undefined>";
        }

        /// <summary>
        /// Walks every connector, system class and destination looking for SqlId equal to
        /// DefaultDestination. break leaves only the innermost loop, so if IDs repeat across
        /// classes, the last match visited wins.
        /// </summary>
        private static string getDestinationName(Server.Repository.Information.ServiceObjectModelServerInformation RemoteServerInfo)
        {
            string destName = "";

            foreach (Server.Repository.Information.Connector conn in RemoteServerInfo.Connectors)
            {
                foreach (Server.Repository.Information.Systemclass sysClass in conn.DestinationClasses)
                {
                    foreach (Server.Repository.Information.Destination dest in sysClass.Destinations)
                    {
                        if (dest.SqlId == RemoteServerInfo.DefaultDestination)
                        {
                            destName = dest.Name;
                            break;
                        }
                    }
                }
            }

            return destName;
        }

     
        /// <summary>
        /// Reads the coordinator name from the registry and loads its management repository only if
        /// the coordinator answers IsAlive. The local flag is set when that name equals the local
        /// host name, ignoring case. When the coordinator is not alive, a newly constructed
        /// information object is returned rather than null.
        /// </summary>
        private static Server.Repository.Information.ServiceObjectModelServerInformation GetConnectServerInfo()
        {
            string coordserver = Core.Configuration.Registry.Coordinator();

            Server.Repository.Information.ServiceObjectModelServerInformation info = new Server.Repository.Information.ServiceObjectModelServerInformation();

            ServiceObjectModelComponentRepository CoordComponent = ServiceObjectModelComponentRepository.GetCoordinatorInstance(coordserver, 0, null);

            if (CoordComponent.IsAlive())
            {
                bool IsLocalServer = false;
                if (coordserver.ToLower() == Core.Platform.Win32Api.GetLocalHostName().HostName.ToLower())
                {
                    IsLocalServer = true;
                }
                info = CoordComponent.GetComponentRepository(IsLocalServer, coordserver, RepositoryLoadTypes.MgmtRepository);
            }

            return info;
        }

        /// <summary>
        /// Resolves the host server again on every call and stores it in the shared builder, even
        /// when the result is null.
        /// </summary>
        private static void GetHostServer()
        {
            EnviromentInfo enviromentInfo = new EnviromentInfo();
            string hostServer = enviromentInfo.GetSmartObjectServer();
            _smartObjectServerConnectionBuilder.ConnectionString = hostServer;
        }

        private static void GetHostServer(string connstr)
        {
            _smartObjectServerConnectionBuilder.ConnectionString = connstr;
        }

        /// <summary>
        /// Creates the client and its connection on demand and opens it only when it is not already
        /// connected, so repeated calls are harmless. GetHostServer must run first because the
        /// builder supplies the connection string.
        /// </summary>
        private static void ManagementServerConnect()
        {
            if (_serviceManagementServer == null)
                _serviceManagementServer = new ServiceManagementServer();

            if (_serviceManagementServer.Connection == null)
                _serviceManagementServer.CreateConnection();

            if (!_serviceManagementServer.Connection.IsConnected)
                _serviceManagementServer.Connection.Open(_smartObjectServerConnectionBuilder.ConnectionString);
        }

        /// <summary>
        /// Closes only an open connection, so it can run in finally blocks whether or not the
        /// connect step succeeded.
        /// </summary>
        private static void ManagementServiceCloseConnection()
        {
            if (_serviceManagementServer != null && _serviceManagementServer.Connection != null && _serviceManagementServer.Connection.IsConnected)
                _serviceManagementServer.Connection.Close();
        }

        /// <summary>
        /// SmartObject management client, used only by GetServiceInstance. It follows the same
        /// connect and close pattern as the service client.
        /// </summary>
        private static SmartObjectManagementServer SO_ManagementServer = new SmartObjectManagementServer();

        private static void SOManagementServerConnect()
        {
            if (SO_ManagementServer == null)
                SO_ManagementServer = new SmartObjectManagementServer();

            if (SO_ManagementServer.Connection == null)
                SO_ManagementServer.CreateConnection();

            if (!SO_ManagementServer.Connection.IsConnected)
                SO_ManagementServer.Connection.Open(_smartObjectServerConnectionBuilder.ConnectionString);
        }

        private static void SOManagementServiceCloseConnection()
        {
            if (SO_ManagementServer != null && SO_ManagementServer.Connection != null && SO_ManagementServer.Connection.IsConnected)
                SO_ManagementServer.Connection.Close();
        }
        
        /// <summary>
        /// Security client used by AddLabel. It opens against whatever connection string the
        /// builder holds at the time.
        /// </summary>
        private static SourceCode.Hosting.Client.SecurityManagementAPI _securityManagementAPI = new SecurityManagementAPI();

        /// <summary>
        /// Same lazy creation and open as ManagementServerConnect, but for the security client.
        /// </summary>
        private static void SecurityManagementServerConnect()
        {
            if (_securityManagementAPI == null)
                _securityManagementAPI = new SecurityManagementAPI();

            if (_securityManagementAPI.Connection == null)
                _securityManagementAPI.CreateConnection();

            if (!_securityManagementAPI.Connection.IsConnected)
                _securityManagementAPI.Connection.Open(_smartObjectServerConnectionBuilder.ConnectionString);
        }

        private static void SecurityManagementServiceCloseConnection()
        {
            if (_securityManagementAPI != null && _securityManagementAPI.Connection != null && _securityManagementAPI.Connection.IsConnected)
                _securityManagementAPI.Connection.Close();
        }
    }
}
