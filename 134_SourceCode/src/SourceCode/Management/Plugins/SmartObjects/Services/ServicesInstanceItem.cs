using System;
using System.Collections.Generic;
using System.Configuration;
using System.Xml;
using SourceCode.SmartObjects.Services.Management;

namespace SourceCode.Management.Plugins.SmartObjects.Services
{
    /// <summary>
    /// A service instance node of the SmartObjects plug-in's tree: the host server and service type it
    /// stands under and, once its data is read, the instance's settings and authentication as the host
    /// server's service management server holds them. A node's data is its "key!value*" pairs
    /// (HostServerName, HostServerPort, ServiceTypeGuid and, for an existing instance,
    /// ServiceInstanceGuid), either as they are or in Base64 as the tree passes them.
    /// </summary>
    public class ServicesInstanceItem
    {
        public ServicesInstanceItem(string name, string data)
            : this(name, ServicesTypesItem.ReadData(EncodeText.Decode64(data)))
        {
        }

        public ServicesInstanceItem(string name, Dictionary<string, string> data)
        {
            this.Name = name;
            this.ServerName = ServicesTypesItem.Value(data, "HostServerName");
            this.ServerPort = ServicesTypesItem.Value(data, "HostServerPort");
            this.ServiceTypeGuid = ServicesTypesItem.Value(data, "ServiceTypeGuid");
            this.ServiceInstanceGuid = ServicesTypesItem.Value(data, "ServiceInstanceGuid");
        }

        public string Name { get; private set; }

        public string ServerName { get; private set; }

        public string ServerPort { get; private set; }

        public string ServiceTypeGuid { get; private set; }

        public string ServiceInstanceGuid { get; private set; }

        public string SystemName { get; private set; }

        public string DisplayName { get; private set; }

        public string Description { get; private set; }

        /// <summary>
        /// The instance's settings element (serviceconfig/settings) as XML.
        /// </summary>
        public string ConfigSettings { get; private set; }

        public string SecurityProvider { get; private set; }

        public bool Impersonate { get; private set; }

        public bool EnforceImpersonation { get; private set; }

        public string UserName { get; private set; }

        public string Password { get; private set; }

        public string Extra { get; private set; }

        public bool UseAuth { get; private set; }

        public string AuthResource { get; private set; }

        public string AuthResouceAudience { get; private set; }

        /// <summary>
        /// The authentication mode the instance's settings give, as the service management client
        /// names it.
        /// </summary>
        public string AuthMode { get; private set; }

        /// <summary>
        /// True when the site opens the host server with the user's Windows sign-in (not in Forms mode),
        /// so that impersonation can apply.
        /// </summary>
        public bool Integrated { get; private set; }

        /// <summary>
        /// True once an existing instance was read from the host server: the page then edits it.
        /// </summary>
        public bool Update { get; private set; }

        /// <summary>
        /// Reads the node's instance from the host server; a node without an instance (a new one) reads
        /// nothing.
        /// </summary>
        public void GetServiceInstanceData()
        {
            this.Integrated = ConfigurationManager.AppSettings["authenticationMode"] != "Forms";
            if (string.IsNullOrEmpty(this.ServiceInstanceGuid))
            {
                return;
            }

            ServiceManagementServer server = new ServiceManagementServer();
            try
            {
                server.CreateConnection();
                server.Connection.Open(ConnectionClass.GetConnectionString(this.ServerName, uint.Parse(this.ServerPort)));

                XmlDocument doc = new XmlDocument();
                doc.LoadXml(server.GetServiceInstance(new Guid(this.ServiceInstanceGuid)));
                XmlElement instance = (XmlElement)doc.SelectSingleNode("serviceinstance");
                this.SystemName = instance.GetAttribute("name");
                if (instance.HasAttribute("type"))
                {
                    this.ServiceTypeGuid = instance.GetAttribute("type");
                }
                this.DisplayName = ServicesTypesItem.Text(instance, "metadata/display/displayname");
                this.Description = ServicesTypesItem.Text(instance, "metadata/display/description");

                XmlNode settings = instance.SelectSingleNode("serviceconfig/settings");
                this.ConfigSettings = settings == null ? string.Empty : settings.OuterXml;

                ServiceAuthenticationInfo auth = new ServiceAuthenticationInfo();
                XmlElement authentication = (XmlElement)instance.SelectSingleNode("serviceconfig/serviceauthentication");
                if (authentication != null)
                {
                    auth.SecurityProvider = authentication.GetAttribute("securityprovider");
                    auth.Impersonate = Flag(authentication, "impersonate");
                    auth.EnforceImpersonation = Flag(authentication, "enforceimpersonation");
                    auth.UseOAuth = Flag(authentication, "useoauth");
                    auth.OAuthResourceId = authentication.GetAttribute("oauthresourceid");
                    auth.OAuthResourceAudience = authentication.GetAttribute("oauthresourceaudience");
                    auth.UserName = ServicesTypesItem.Text(authentication, "username");
                    auth.Password = ServicesTypesItem.Text(authentication, "password");
                    auth.Extra = ServicesTypesItem.Text(authentication, "extra");
                }
                this.SecurityProvider = auth.SecurityProvider;
                this.Impersonate = auth.Impersonate;
                this.EnforceImpersonation = auth.EnforceImpersonation;
                this.UseAuth = auth.UseOAuth;
                this.AuthResource = auth.OAuthResourceId;
                this.AuthResouceAudience = auth.OAuthResourceAudience;
                this.UserName = auth.UserName;
                this.Password = auth.Password;
                this.Extra = auth.Extra;
                this.AuthMode = auth.AuthenticationMode.ToString();
                this.Update = true;
            }
            finally
            {
                ConnectionClass.DisposeOfBaseApi(server);
            }
        }

        private static bool Flag(XmlElement element, string name)
        {
            return element.HasAttribute(name) && XmlConvert.ToBoolean(element.GetAttribute(name));
        }
    }
}
