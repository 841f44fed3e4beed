/*
 * Turns XML descriptions of service types, service instances and their configuration into object
 * graphs, and writes service configuration back to XML. Each info class has a static Create or an
 * internal ReadXml that loads one element. Each list class selects the repeated elements and
 * passes each element's outer XML to the item's Create, so every item reparses its own fragment.
 * ServiceConfigInfo.WriteXml builds the serviceconfig document and hands the authentication
 * element to ServiceAuthenticationInfo.WriteXml. All list items derive from
 * ServicesManagementObject, whose DisplayName drives lookup by name, equality, hashing and
 * sorting.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Xml;
using System.Xml.Serialization;
using SourceCode.Xml;
using System.Xml.XPath;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;

namespace SourceCode.SmartObjects.Services.Management
{
    #region Lists
    /// <summary>
    /// Base for lists that are loaded from XML. The public surface is read-only, but derived
    /// classes fill the wrapped List through the protected Items property while their ReadXml runs.
    /// </summary>
    public abstract class ServiceManagementList<TItem> : ReadOnlyCollection<TItem>
    where TItem : ServicesManagementObject
    {
        protected ServiceManagementList() : base(new List<TItem>())
        {

        }

        /// <summary>
        /// Sorts the wrapped list in place by adapting it to ArrayList. ArrayList compares items
        /// through ServicesManagementObject.CompareTo, which orders them by DisplayName, ignoring
        /// case under the invariant culture. Items of differing runtime types make CompareTo throw
        /// InvalidCastException.
        /// </summary>
        public void Sort()
        {
            ArrayList.Adapter(base.Items as IList).Sort();
        }

        /// <summary>
        /// Gets the specified Service Type, ignoring the case of the name provided.
        /// </summary>
        public TItem this[string name]
        {
            // Linear search that lowercases both sides with the current culture and returns the
            // first match, or null when nothing matches. A null name throws on ToLower, and so
            // does reaching an item whose DisplayName is null.
            get
            {
                foreach (TItem info in this)
                {
                    if (info.DisplayName.ToLower(CultureInfo.CurrentCulture) == name.ToLower(CultureInfo.CurrentCulture))
                    {
                        return info;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// True when the name indexer finds an item, so it shares the indexer's case-insensitive
        /// DisplayName match and its null rules.
        /// </summary>
        public bool Contains(string keyName)
        {
            if (this[keyName] == null)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
    }

    public class ServiceTypeInfoList : ServiceManagementList<ServiceTypeInfo>
    { 
        /// <summary>
        /// Parses a servicetypes document and returns a list holding one ServiceTypeInfo for each
        /// servicetype child, in document order.
        /// </summary>
        public static ServiceTypeInfoList Create(string xmlString)
        {
            ServiceTypeInfoList list = new ServiceTypeInfoList();

            list.ReadXml(xmlString);

            return list;
        }
        
        private void ReadXml(string xmlString)
        {
            XmlDocument doc = XmlExtensions.CreateXmlDocument(xmlString, false);
            XPathNavigator nav = doc.CreateNavigator();
            // The XPath below is absolute, so it selects the same nodes wherever the navigator
            // sits. A root element not named servicetypes gives an empty list.
            nav.MoveToFirstChild();  // contents

            XPathNodeIterator it = nav.Select("/servicetypes/servicetype");
            foreach (XPathNavigator node in it)
            {
                // Each match is reparsed from its outer XML, so ServiceTypeInfo sees only this
                // servicetype element and its descendants.
                ServiceTypeInfo serviceType = ServiceTypeInfo.Create(node.OuterXml);

                Items.Add(serviceType);
            }
        }
    }

    public class SettingKeyInfoList : ServiceManagementList<SettingKeyInfo>
    {
        /// <summary>
        /// Adds a SettingKeyInfo for each key directly under a settings root and does not clear
        /// earlier entries. ServiceConfigInfo.ReadXml passes the outer XML of a settings element
        /// here.
        /// </summary>
        internal void ReadXml(string xmlString)
        {
            IXPathNavigable doc = XmlExtensions.CreateXPathDocument(xmlString, false);
            XPathNavigator nav = doc.CreateNavigator();
            nav.MoveToFirstChild();  // contents

            // The path is absolute, so the root of the given fragment must be named settings;
            // otherwise nothing is added.
            XPathNodeIterator it = nav.Select("/settings/key");
            foreach (XPathNavigator node in it)
            {
                SettingKeyInfo setting = SettingKeyInfo.Create(node.OuterXml);

                Items.Add(setting);
            }
        }
    }


    #endregion
    
    /// <summary>
    /// Assembly path and class name for a service type, read from the attributes of an assembly
    /// element. Both stay null until ReadXml sees an element that has those attributes.
    /// </summary>
    public class AssemblyInfo
    {
        private string _class;
        private string _path;

        public string Class { get { return _class; } }
        public string Path { get { return _path; } }

        internal void ReadXml(XElement xElement)
        {
            if (xElement == null)
                return;

            // Casting a missing attribute to string yields null instead of throwing.
            _path = (string)xElement.Attribute("path");
            _class = (string)xElement.Attribute("class");
        }
    }

    /// <summary>
    /// Groups the assembly, defaults and service integration parts of a config element. The getters
    /// create an empty part on first access, so callers such as ServiceTypeInfo.Path never receive
    /// a null part.
    /// </summary>
    public class ConfigInfo
    {
        private AssemblyInfo _assembly;
        private DefaultsInfo _defaults;
        private ServiceIntegrationInfo _serviceIntegration;

        public AssemblyInfo Assembly
        {
            get {
                if (_assembly == null)
                    _assembly = new AssemblyInfo();
                return _assembly; }
        }
        public DefaultsInfo Defaults
        {
            get 
            {
                if (_defaults == null)
                    _defaults = new DefaultsInfo();
                return _defaults; 
            }
        }
        public ServiceIntegrationInfo ServiceIntegration { get {
                if (_serviceIntegration == null)
                    _serviceIntegration = new ServiceIntegrationInfo();
                return _serviceIntegration; }
        }

        /// <summary>
        /// A null config element keeps whatever parts already exist. Otherwise all three parts are
        /// replaced with fresh objects even when a child element is absent. Each part's ReadXml
        /// returns at once on a null element, so that part stays empty.
        /// </summary>
        internal void ReadXml(XElement xElement)
        {
            if (xElement == null)
                return;

            _assembly = new AssemblyInfo();
            _assembly.ReadXml(xElement.Element("assembly"));

            _defaults = new DefaultsInfo();
            _defaults.ReadXml(xElement.Element("defaults"));

            _serviceIntegration = new ServiceIntegrationInfo();
            _serviceIntegration.ReadXml(xElement.Element("serviceintegration"));
        }
    }

    public class DefaultsInfo
    {
        private List<ServiceAuthenticationInfo> _serviceAuthentications;
        private ServiceConfigInfo _serviceConfig;

        /// <summary>
        /// Created on demand so that a DefaultsInfo that was never read enumerates as empty instead
        /// of null.
        /// </summary>
        public IEnumerable<ServiceAuthenticationInfo> ServiceAuthentications
        {
            get
            {
                if (_serviceAuthentications == null)
                    _serviceAuthentications = new List<ServiceAuthenticationInfo>();
                return _serviceAuthentications; }
        }
        /// <summary>
        /// Null unless ReadXml found a serviceconfig element.
        /// </summary>
        public ServiceConfigInfo ServiceConfig { get {return _serviceConfig;} }

        internal void ReadXml(XElement xElement)
        {
            if (xElement == null)
                return;

            // The serviceconfig child is turned back into text and reparsed by
            // ServiceConfigInfo.Create, which reads its authentication and settings.
            XElement erExtra = xElement.Element("serviceconfig");
            if (erExtra != null)
                _serviceConfig = ServiceConfigInfo.Create(erExtra.ToString());

            // Authentication
            _serviceAuthentications = new List<ServiceAuthenticationInfo>();
            // A new list replaces any earlier one. Each serviceauthentication under
            // serviceauthentications is reparsed from its own XML and added in document order.
            foreach (XElement serviceAuth in xElement.XPathSelectElements("serviceauthentications/serviceauthentication"))
            {
                ServiceAuthenticationInfo auth = new ServiceAuthenticationInfo();
                auth.ReadXml(serviceAuth.ToString());
                _serviceAuthentications.Add(auth);
            }

        }
    }

    /// <summary>
    /// Credentials and flags that say how a service authenticates, read from and written to a
    /// serviceauthentication element. The constructor sets every string field except the OAuth
    /// token to an empty string; the token starts as null.
    /// </summary>
    public class ServiceAuthenticationInfo : ICloneable
    {
        string _extra;
        bool _hasPassword;
        bool _impersonate;
        bool _isRequired;
        string _password;
        bool _retainPassword;
        string _securityprovider;
        string _oAuthResourceId;
        string _oAuthResourceAudience;
        bool _useOAuth;
        string _oAuthToken;
        string _userName;
        bool _enforceImpersonation;
        bool _cacheOAuthTokenForServiceAccount;

        public ServiceAuthenticationInfo()
        {
            _securityprovider = string.Empty;
            _oAuthResourceId = string.Empty;
            _oAuthResourceAudience = string.Empty;
            _userName = string.Empty;
            _password = string.Empty;
            _extra = string.Empty;
            _enforceImpersonation = false;
            _cacheOAuthTokenForServiceAccount = false;
            _useOAuth = false;
        }
        /// <summary>
        /// Picks one mode by priority: OAuth, then impersonation, then SSO when a security provider
        /// is named, then ServiceAccount when no user name is set, else Static. For example,
        /// UseOAuth false, Impersonate false, SecurityProvider empty and UserName "x" gives Static.
        /// Setting Impersonate true as well gives Impersonate.
        /// </summary>
        public AuthenticationMode AuthenticationMode
        {
            get
            {
                if (this.UseOAuth)
                    return AuthenticationMode.OAuth;

                if (this.Impersonate)
                    return AuthenticationMode.Impersonate;

                if (!string.IsNullOrEmpty(this.SecurityProvider))
                    return AuthenticationMode.SSO;

                if (string.IsNullOrEmpty(this.UserName))
                    return AuthenticationMode.ServiceAccount;
                else
                    return AuthenticationMode.Static;
            }
        }
        public string Extra { get { return _extra; } set { _extra = value; } }
        public bool HasPassword { get { return _hasPassword; } set { _hasPassword = value; } }
        public bool Impersonate { get { return _impersonate; } set { _impersonate = value; } }
        public bool EnforceImpersonation { get { return _enforceImpersonation; } set { _enforceImpersonation = value; } }
        public bool CacheOAuthTokenForServiceAccount { get { return _cacheOAuthTokenForServiceAccount; } set { _cacheOAuthTokenForServiceAccount = value; } }
        public bool IsRequired { get { return _isRequired; } set { _isRequired = value; } }
        public string Password { get { return _password; } set { _password = value; } }
        public bool RetainPassword { get { return _retainPassword; } set { _retainPassword = value; } }
        public string SecurityProvider { get { return _securityprovider; } set { _securityprovider = value; } }
        public string OAuthResourceId { get { return _oAuthResourceId; } set { _oAuthResourceId = value; } }
        public string OAuthResourceAudience { get { return _oAuthResourceAudience; } set { _oAuthResourceAudience = value; } }
        public bool UseOAuth { get { return _useOAuth; } set { _useOAuth = value; } }
        public string OAuthToken { get { return _oAuthToken; } set { _oAuthToken = value; } }
        public string UserName { get { return _userName; } set { _userName = value; } }

        /// <summary>
        /// Shallow copy. Every field is a bool or a string, so changing a property on the copy
        /// leaves the original unchanged.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }

        /// <summary>
        /// Wraps WriteXml in a standalone document whose root is serviceauthentication and returns
        /// its markup.
        /// </summary>
        public string ToXml()
        {
            XmlDocument doc = new XmlDocument();
            try
            {
                XmlElement authRoot = doc.CreateElement("serviceauthentication");

                this.WriteXml(authRoot);
                doc.AppendChild(authRoot);

                return doc.OuterXml;
            }
            finally
            {
                doc = null;
            }
        }

        /// <summary>
        /// authRoot must belong to a document, because the child elements are created through its
        /// OwnerDocument. Boolean flags are written as lowercase "true" or "false", and ReadXml
        /// parses them back. OAuthResourceId must not be null, since ToString is called on it.
        /// </summary>
        public void WriteXml(XmlElement authRoot)
        {
            //setup the attributes
            authRoot.SetAttribute("securityprovider", this.SecurityProvider);
            authRoot.SetAttribute("oauthresourceid", this.OAuthResourceId.ToString());
            authRoot.SetAttribute("oauthresourceaudience", this.OAuthResourceAudience);
            authRoot.SetAttribute("isrequired", this.IsRequired.ToString().ToLower());
            authRoot.SetAttribute("impersonate", this.Impersonate.ToString().ToLower());
            authRoot.SetAttribute("retainpassword", this.RetainPassword.ToString().ToLower());
            authRoot.SetAttribute("enforceimpersonation", this.EnforceImpersonation.ToString().ToLower());
            authRoot.SetAttribute("cacheOAuthTokenForServiceAccount", this.CacheOAuthTokenForServiceAccount.ToString().ToLower());
            authRoot.SetAttribute("useoauth", this.UseOAuth.ToString().ToLower());

            XmlElement erAuthUsername = authRoot.OwnerDocument.CreateElement("username");
            erAuthUsername.InnerText = this.UserName;

            XmlElement erAuthPassword = authRoot.OwnerDocument.CreateElement("password");
            erAuthPassword.InnerText = this.Password;

            XmlElement erAuthExtra = authRoot.OwnerDocument.CreateElement("extra");
            erAuthExtra.InnerText = this.Extra;

            XmlElement erAuthOAuthToken = authRoot.OwnerDocument.CreateElement("oauthtoken");

            // Child elements are appended in the order username, password, extra, oauthtoken,
            // after the attributes.
            authRoot.AppendChild(erAuthUsername);
            authRoot.AppendChild(erAuthPassword);
            authRoot.AppendChild(erAuthExtra);
            authRoot.AppendChild(erAuthOAuthToken);
        }

        /// <summary>
        /// Expects the outer XML of one serviceauthentication element. A missing attribute reads as
        /// an empty string, so the matching string property becomes empty. Boolean.TryParse sets a
        /// flag to false when its attribute is missing or is not true or false in any case. Child
        /// elements are read only when present, so absent ones keep the current values.
        /// </summary>
        internal void ReadXml(string xmlString)
        {
            IXPathNavigable doc = XmlExtensions.CreateXPathDocument(xmlString, false);
            XPathNavigator nav = doc.CreateNavigator();
            // Moves from the document root onto the serviceauthentication element, so GetAttribute
            // and the relative child paths below apply to that element.
            nav.MoveToFirstChild();   // contents

            // Authentication element attributes
            _securityprovider = nav.GetAttribute("securityprovider", string.Empty);
            _oAuthResourceId = nav.GetAttribute("oauthresourceid", string.Empty);
            _oAuthResourceAudience = nav.GetAttribute("oauthresourceaudience", string.Empty);
            Boolean.TryParse(nav.GetAttribute("impersonate", string.Empty), out _impersonate);
            Boolean.TryParse(nav.GetAttribute("isrequired", string.Empty), out _isRequired);
            Boolean.TryParse(nav.GetAttribute("haspassword", string.Empty), out _hasPassword);
            Boolean.TryParse(nav.GetAttribute("retainpassword", string.Empty), out _retainPassword);
            Boolean.TryParse(nav.GetAttribute("enforceimpersonation", string.Empty), out _enforceImpersonation);
            Boolean.TryParse(nav.GetAttribute("cacheOAuthTokenForServiceAccount", string.Empty), out _cacheOAuthTokenForServiceAccount);
            Boolean.TryParse(nav.GetAttribute("useoauth", string.Empty), out _useOAuth);

            // Authentication element child elements
            XPathNavigator node;

            node = nav.SelectSingleNode("username");
            if (node != null)
            {
                _userName = node.Value;
            }

            node = nav.SelectSingleNode("password");
            if (node != null)
            {
                _password = node.Value;
            }

            node = nav.SelectSingleNode("extra");
            if (node != null)
            {
                _extra = node.Value;
            }

            node = nav.SelectSingleNode("oauthtoken");
            if (node != null)
            {
                _oAuthToken = node.Value;
            }
        }
    }

    /// <summary>
    /// Pairs one service authentication with a list of setting keys. The constructor creates both
    /// objects, so neither property is ever null.
    /// </summary>
    public class ServiceConfigInfo
    {
        SettingKeyInfoList _configSettings;
        ServiceAuthenticationInfo _serviceAuthentication;

        internal ServiceConfigInfo() 
        {
            _serviceAuthentication = new ServiceAuthenticationInfo();

            _configSettings = new SettingKeyInfoList();
        }
        
        /// <summary>
        /// Get the list of <see cref="SettingKeyInfo"/> elements defined for the ServiceType.
        /// </summary>
        public SettingKeyInfoList ConfigSettings
        {
            get { return _configSettings; }
        }

        /// <summary>
        /// Get Service Authentication info.
        /// </summary>
        public ServiceAuthenticationInfo ServiceAuthentication
        {
            get { return _serviceAuthentication; }
        }

        /// <summary>
        /// Builds an empty configuration and fills it from a serviceconfig fragment.
        /// </summary>
        public static ServiceConfigInfo Create(string xmlString)
        {
            ServiceConfigInfo serviceConfig = new ServiceConfigInfo();

            serviceConfig.ReadXml(xmlString);

            return serviceConfig;

        }

        /// <summary>
        /// Create an xml representation of the service configuration.
        /// </summary>
        public string WriteXml()
        {
            // Produces serviceconfig holding serviceauthentication and then settings, with one key
            // for each ConfigSettings entry in list order. A required key with a null or empty
            // value throws before the document is finished, so no partial XML is returned.
            XmlDocument doc = new XmlDocument();
            try
            {
                // <serviceconfig>

                XmlElement configRoot;
                configRoot = doc.CreateElement("serviceconfig");

                XmlElement authRoot;
                authRoot = doc.CreateElement("serviceauthentication");

                _serviceAuthentication.WriteXml(authRoot);
                configRoot.AppendChild(authRoot);

                // <settings>
                XmlElement settingsRoot = doc.CreateElement("settings");
                // Each key carries its three flags as lowercase attributes, matching what
                // SettingKeyInfo.ReadXml parses.
                foreach (SettingKeyInfo settingKey in ConfigSettings)
                {
                    string setting = settingKey.Name;
                    string settingValue = settingKey.Value;
                    string isRequired = settingKey.IsRequired.ToString().ToLower();
                    string isProtected = settingKey.IsProtectedField.ToString().ToLower();
                    string hasProtected = settingKey.HasProtectedValue.ToString().ToLower();

                    XmlElement erSetting;

                    //<key></key>
                    erSetting = doc.CreateElement("key");
                    erSetting.SetAttribute("name", setting);
                    erSetting.SetAttribute("isrequired", isRequired);
                    erSetting.SetAttribute("isprotectedfield", isProtected);
                    erSetting.SetAttribute("hasprotectedvalue", hasProtected);

                    // A required key with an empty string fails the same way as one with a null
                    // value; the message includes the key name.
                    if (settingKey.IsRequired && string.IsNullOrEmpty(settingKey.Value))
                    {
                        throw (new Exception("Setting is required. '" + settingKey.Name + "'"));
                    }

                    // Null becomes empty, so the key is written as an empty element instead of
                    // failing.
                    if (settingValue == null)
                    {
                        settingValue = string.Empty;
                    }

                    if (string.IsNullOrEmpty(settingValue))
                    {
                        erSetting.InnerXml = settingValue;
                    }
                    else
                    {
                        // A value that starts with '<' after leading whitespace is kept as markup
                        // only if it parses as one whole XML document. For example, "<a>1</a>"
                        // becomes a child element. "<a" fails to parse, and so do two sibling
                        // elements such as "<a/><b/>"; both are stored as escaped text.
                        // SettingKeyInfo.ReadXml returns child markup through InnerXml, so parsed
                        // values come back unchanged.
                        if (settingValue.TrimStart().StartsWith("<"))
                        {
                            try
                            {
                                XDocument xml = XDocument.Parse(settingValue);
                                erSetting.InnerXml = settingValue;
                            }
                            catch (XmlException)
                            {
                                erSetting.InnerText = settingValue;
                            }
                        }
                        else
                        {
                            // InnerText escapes the text, so characters such as & and < are
                            // written as entities and read back as plain characters.
                            erSetting.InnerText = settingValue;
                        }
                    }
                    
                    settingsRoot.AppendChild(erSetting);
                }
                configRoot.AppendChild(settingsRoot);

                doc.AppendChild(configRoot);

                return doc.OuterXml;
            }
            finally
            {
                doc = null;
            }
        }

        /// <summary>
        /// Reads the first serviceauthentication element and the first settings element found at
        /// any depth of the fragment. Either may be missing, which leaves the object made by the
        /// constructor unchanged. Settings are appended to the existing list.
        /// </summary>
        internal void ReadXml(string xmlString)
        {
            IXPathNavigable doc = XmlExtensions.CreateXPathDocument(xmlString, false);
            XPathNavigator nav = doc.CreateNavigator();
            nav.MoveToFirstChild();  // contents node
            XPathNavigator node;

            // Authentication
            node = nav.SelectSingleNode("//serviceauthentication");
            if (node != null)
            {
                _serviceAuthentication.ReadXml(node.OuterXml);
            }

            // Config Settings
            node = nav.SelectSingleNode("//settings");
            if (node != null)
            {
                _configSettings.ReadXml(node.OuterXml);
            }
        }
    }

    /// <summary>
    /// Service instance configuration.
    /// </summary>
    public class ServiceInstanceInfo : ServicesManagementObject
    {
        string _name;
        /// <summary>
        /// Stays Guid.Empty unless the XML has a non-empty guid attribute.
        /// </summary>
        System.Guid _guid;
        string _type;
        string _displayName;
        string _description;
        ServiceConfigInfo _serviceConfigInfo;

        /// <summary>Get the name of the ServiceInstance.</summary>
        public string Name { get { return _name; } }

        /// <summary>Get the guid of the ServiceInstance.</summary>
        public System.Guid Guid { get { return _guid; } }

        /// <summary>Get the displayname of the ServiceInstance.</summary>
        public override string DisplayName { get { return _displayName; } }

        /// <summary>Get the description of the ServiceInstance.</summary>
        public string Description { get { return _description; } }

        /// <summary>
        /// Get the service configuration info for the instance defining, service authentication
        /// and config settings.
        /// </summary>
        public ServiceConfigInfo ServiceConfig { get { return _serviceConfigInfo; } }

        /// <summary>
        /// Private, so instances come only from Create, which always runs ReadXml. The config
        /// object exists even when the XML has no serviceconfig element.
        /// </summary>
        private ServiceInstanceInfo()
        {
            _serviceConfigInfo = new ServiceConfigInfo();
        }

        public static ServiceInstanceInfo Create(string xmlString)
        {
            ServiceInstanceInfo serviceInstanceInfo = new ServiceInstanceInfo();

            serviceInstanceInfo.ReadXml( xmlString);

            return serviceInstanceInfo;
        }

        /// <summary>Initialize the ServiceInstanceInfo object from an Xml document.</summary>
        /// <example>
        ///<code>
        ///xml = "<![CDATA[<serviceinstance name="Web Service Instance 1" type="Web Service" guid="a5d95240375b41fcbc56dd664561303b"><metadata><display><displayname>Web Service Instance 1</displayname><description>An instance of a Web service.</description></display></metadata><serviceconfig><serviceauthentication securityprovider="SourceCode.Security.SSO.SSP" impersonate="false" isrequired="false"><username>"2"</username><password /><extra /></serviceauthentication><settings><key name="WSDL_Target_Namespace" isrequired="false" isprotectedfield="false" hasprotectedvalue="false">http://tempuri.org/xml/10011157154</key><key name="UseSecureConnection" isrequired="false" isprotectedfield="false" hasprotectedvalue="false">False</key><key name="TimeoutSeconds" isrequired="false" isprotectedfield="false" hasprotectedvalue="false">120</key><key name="SOAP_Header_Namespace" isrequired="false" isprotectedfield="false" hasprotectedvalue="false">http://tempuri.org/xml/10011157155</key><key name="SOAP_Header" isrequired="false" isprotectedfield="false" hasprotectedvalue="false /><key name="Referenced_WS_Assembly_Namespace" isrequired="false" isprotectedfield="false" hasprotectedvalue="false">http://tempuri.org/xml/10011157154</key><key name="Referenced_WS_Assembly_Name" isrequired="false" isprotectedfield="false" hasprotectedvalue="false>WSSample</key><key name="Generate_References_On_Deploy" isrequired="false" isprotectedfield="false" hasprotectedvalue="false">true</key><key name="Generate_Methods_On_Deploy" isrequired="false" isprotectedfield="false" hasprotectedvalue="false">true</key><key name="Generate_IO_Parameters_On_Deploy" isrequired="false" isprotectedfield="false" hasprotectedvalue="false">true</key><key hasprotectedvalue="false" isprotectedfield="false" isrequired="false" name="WSDL_Service_URL">http://localhost/WebSite2/WSSample.asmx</key></settings></serviceconfig></serviceinstance>]]>"
        ///</code>      
        /// </example>
        private void ReadXml(string xmlString)
        {
            IXPathNavigable doc = XmlExtensions.CreateXPathDocument(xmlString, false);
            XPathNavigator nav = doc.CreateNavigator();
            // The absolute paths below require the root element to be serviceinstance; with any
            // other root, the display name, description and config stay unset.
            nav.MoveToFirstChild();  // instance

            XPathNavigator node;
            _name = nav.GetAttribute("name", string.Empty);
            _type = nav.GetAttribute("type", string.Empty);
            
            string guidString = nav.GetAttribute("guid", string.Empty);
            // new Guid accepts forms such as 32 hex digits without hyphens and throws
            // FormatException for other text. An empty or missing attribute leaves Guid.Empty.
            if (!string.IsNullOrEmpty(guidString))
            {
                _guid = new System.Guid(guidString);
            }

            node = nav.SelectSingleNode("/serviceinstance/metadata/display/displayname");
            if (node != null)
            {
                _displayName = node.Value;
            }

            // set the description
            node = nav.SelectSingleNode("/serviceinstance/metadata/display/description");
            if (node != null)
            {
                _description = node.Value;
            }

            // The serviceconfig element is reparsed on its own by ServiceConfigInfo.ReadXml.
            node = nav.SelectSingleNode("/serviceinstance/serviceconfig");
            if (node != null)
            {
                _serviceConfigInfo.ReadXml(node.OuterXml);
            }    
        }
    }

    public class ServiceInstanceInfoList : ServiceManagementList<ServiceInstanceInfo>
    {
        public static ServiceInstanceInfoList Create(string xmlString)
        {
            ServiceInstanceInfoList list = new ServiceInstanceInfoList();

            list.ReadXml(xmlString);

            return list;
        }

        /// <summary>
        /// Fills the list with the service instances found in the xmlString.
        /// </summary>
        /// <example>
        /// <code>
        /// xmlString = @"<serviceinstances>
        ///  <serviceinstance name="Web Service Instance 1" type="Web Service" guid="a5d95240375b41fcbc56dd664561303b">
        ///  <metadata>
        ///   <display>
        ///    <displayname>Web Service Instance 1</displayname>
        ///   </display>
        ///  </metadata>
        ///  <serviceconfig>
	    ///   <serviceauthentication securityprovider="SourceCode.Security.SSO.SSP" impersonate="false" isrequired="false">
        ///    <username>"2"</username>
        ///    <password />
        ///    <extra />
        ///   </serviceauthentication>
        ///   <settings>
        ///    <key name="WSDL_Target_Namespace" isrequired="false" isprotectedfield="false" hasprotectedvalue="false">http://tempuri.org/xml/10011157154</key>
        ///    <key name="SOAP_Header_Namespace" isrequired="false" isprotectedfield="false" hasprotectedvalue="false">http://tempuri.org/xml/10011157155</key>
        ///    <key name="SOAP_Header" isrequired="false" isprotectedfield="false" hasprotectedvalue="false" />
        ///    <key name="WSDL_Service_URL" isrequired="false" isprotectedfield="false" hasprotectedvalue="false">http://localhost/WebSite2/WSSample.asmx</key>
        ///   </settings>
        ///  </serviceconfig>
        /// </serviceinstance>
        /// </serviceinstances>";
        /// </code>
        /// </example>
        private void ReadXml(string xmlString)
        {
            // Null or empty input leaves the list empty instead of failing to parse.
            if (string.IsNullOrEmpty(xmlString))
                return;

            IXPathNavigable doc = XmlExtensions.CreateXPathDocument(xmlString, false);
            XPathNavigator nav = doc.CreateNavigator();
            // //serviceinstance matches at any depth, so instances are collected whatever the
            // wrapping root is, in document order.
            XPathNodeIterator it = nav.Select("//serviceinstance");

            foreach (XPathNavigator node in it)
            {
                this.Items.Add(SourceCode.SmartObjects.Services.Management.ServiceInstanceInfo.Create(node.OuterXml));
            }
        }
    }

    /// <summary>
    /// Reads the configform and isfeature attributes and the text of an optional configdata child.
    /// Each stays at its default, null or false, when it is absent.
    /// </summary>
    public class ServiceIntegrationInfo
    {
        public string _configForm;
        public bool _isFeature;

        public string ConfigForm { get { return _configForm; } }
        public string ConfigData { get; private set; }
        public bool IsFeature { get { return _isFeature; } }

        internal void ReadXml(XElement xElement)
        {
            if (xElement == null) return;
            
            _configForm = (string)xElement.Attribute("configform");
            // A missing attribute casts to null, which TryParse treats as a failure, so the flag
            // becomes false.
            Boolean.TryParse((string)xElement.Attribute("isfeature"), out _isFeature);
            if (xElement.HasElements)
            {
                // Value is the concatenated text of configdata and its descendants.
                XElement configdata = xElement.Element("configdata");
                if (configdata != null)
                {
                    ConfigData = configdata.Value;
                }
            }
        }
    }

    /// <summary>
    /// Base for list items, where DisplayName is the single key for text, equality, hashing and
    /// ordering. DisplayName must not be null for Equals and GetHashCode, which call ToLower on it.
    /// </summary>
    public abstract class ServicesManagementObject : System.IComparable
    {
        protected ServicesManagementObject() 
        { 
            
        }

        public abstract string DisplayName { get; }
        
        /// <summary>
        /// Orders by ToString, which returns DisplayName, ignoring case under the invariant
        /// culture. An argument of another runtime type throws InvalidCastException, and a null
        /// argument throws on GetType.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (!obj.GetType().Equals(this.GetType()))
            {
                throw new InvalidCastException();
            }

            return (CaseInsensitiveComparer.DefaultInvariant.Compare(this.ToString(), obj.ToString()));
        }
        public override string ToString()
        {
            return DisplayName;
        }
        /// <summary>
        /// Objects of the same runtime type are equal when their display names match after
        /// lowercasing with the current culture, so "File Service" equals "file service".
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || !obj.GetType().Equals(this.GetType()))
                return false;

            if (obj == this)
                return true;

            return DisplayName.ToLower(CultureInfo.CurrentCulture) == ((ServicesManagementObject)obj).DisplayName.ToLower(CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Hashes the same lowercased name that Equals compares, so equal objects give equal hash
        /// codes.
        /// </summary>
        public override int GetHashCode()
        {
            return DisplayName.ToLower(CultureInfo.CurrentCulture).GetHashCode();
        }
    }

    /// <summary>
    /// Service type parsed from a servicetype element: its name, guid, display text, provider and
    /// config section.
    /// </summary>
    public class ServiceTypeInfo : ServicesManagementObject
    {
        string _name;
        System.Guid _guid;
        string _displayName;
        string _description;
        string _provider;
        ConfigInfo _configInfo;

        /// <summary>Get the name of the ServiceType.</summary>
        public string Name { get { return _name; } }

        /// <summary>Get the guid of the ServiceType.</summary>
        public System.Guid Guid { get { return _guid; } }

        /// <summary>Get the displayname of the ServiceType.</summary>
        public override string DisplayName { get { return _displayName; } }

        /// <summary>Get the description of the ServiceType.</summary>
        public string Description { get { return _description; } }

        /// <summary>
        /// Get the path of the assembly that defines this ServiceType
        /// </summary> 
        public string Path { get { return this.ConfigInfo.Assembly.Path; } } 

        /// <summary>
        /// Get the class within the assembly that implements this ServiceType.
        /// </summary>
        /// 
        public string Class { get { return this.ConfigInfo.Assembly.Class; } }

        /// <summary>
        /// Get the Provider of the underlying service.
        /// </summary>
        public string Provider { get { return _provider; } }

        /// <summary>
        /// Get specific configuration info for the ServiceType.
        /// </summary> 
        public ConfigInfo ConfigInfo
        {
            // Created on demand, so Path and Class, which read through this property, return null
            // values instead of throwing before any config has been read.
            get 
            { 
                if (_configInfo == null)
                    _configInfo = new ConfigInfo();
                return _configInfo; 
            }
        }

        private ServiceTypeInfo()
        {
            
        }

        /// <summary>
        /// Null or empty XML leaves every field at its default. Malformed XML throws XmlException
        /// from XElement.Parse.
        /// </summary>
        public static ServiceTypeInfo Create(string xmlString)
        {
            ServiceTypeInfo serviceTypeInfo = new ServiceTypeInfo();

            serviceTypeInfo.ReadXml(xmlString);

            return serviceTypeInfo;
        }

        /// <summary>Initialize the ServiceTypeInfo object from an Xml node.</summary>
        /// <example>
        ///<code>
        ///<![CDATA[
        ///XmlElement root = xmlString.Get Element
        ///read root node and match with the servicetype
        ///<servicetype name="File Service"
        ///guid="888ca79ef8824f9094998508540ea385"
        ///assemblyname="SourceCode.Services.FileService.Component.dll">
        ///<metadata>
        /// <display>
        ///   <displayname>File Service</displayname>
        ///   <description>The File Service is able to connect to
        ///   any file system Windows can connect to.</description>
        /// </display>
        ///  ..
        ///]]> 
        /// </code>      
        /// </example>
        private void ReadXml(XElement xElement)
        {
            // Name and guid come from attributes of the root element. The guid follows the same
            // parsing rules as new Guid, and an absent guid leaves Guid.Empty.
            _name = (string)xElement.Attribute("name");

            string guidString = (string)xElement.Attribute("guid");
            if (!string.IsNullOrEmpty(guidString))
            {
                _guid = new System.Guid(guidString);
            }

            // read the display information
            XElement displayname = xElement.XPathSelectElement("//displayname");
            if (displayname != null)
            {
                _displayName = displayname.Value;   
            }

            XElement description = xElement.XPathSelectElement("//description");
            if (description != null)
            {
                _description = description.Value;
            }

            // ConfigInfo is always replaced. With no config element the new object stays empty,
            // because its ReadXml returns at once on null.
            XElement config = xElement.XPathSelectElement("//config");
            _configInfo = new ConfigInfo();
            _configInfo.ReadXml(config);

            XElement provider = xElement.XPathSelectElement("//provider");
            if (provider != null)
            {
                // Provider holds the name attribute of the provider element, or null when that
                // attribute is missing.
                _provider = (string)provider.Attribute("name");
            }
        }

        private void ReadXml(string xmlString)
        {
            if (string.IsNullOrEmpty(xmlString))
                return;

            XElement xml = XElement.Parse(xmlString);
            ReadXml(xml);
            
        }
    }

    /// <summary>
    /// One setting key. Its name also serves as DisplayName, so the list indexer finds keys by name
    /// regardless of case. Value and HasProtectedValue are settable, and ServiceConfigInfo.WriteXml
    /// writes them back.
    /// </summary>
    public class SettingKeyInfo : ServicesManagementObject
    {
        string _name;
        bool _isRequired;
        string _value;
        bool _isProtectedField;
        bool _hasProtectedValue;

        /// <summary>Get the name of the Setting key under the ServiceType.</summary>
        public string Name { get { return _name; } }
    
        /// <summary>
        /// True if the <see cref="Value"/> is required under the service instance.
        /// </summary>
        public bool IsRequired { get { return _isRequired; } }

        public bool IsProtectedField { get { return _isProtectedField; } }

        public bool HasProtectedValue { get { return _hasProtectedValue; } set { _hasProtectedValue = value; } }

        public string Value { get { return _value; } set { _value = value; } }

        private SettingKeyInfo()
        {
        }

        /// <summary>
        /// Internal, so keys are built only while SettingKeyInfoList reads a settings element.
        /// </summary>
        internal static SettingKeyInfo Create(string xmlString)
        {
            SettingKeyInfo settingsInfo = new SettingKeyInfo();

            settingsInfo.ReadXml( xmlString);

            return settingsInfo;
        }

        /// <summary>Initialize the SettingKeyInfo object from a Xml node.</summary>
        /// <example>
        ///<code>
        ///<![CDATA[
        ///Example:
        ///<key name="IntelliFormUsername"
        ///isrequired="false"
        ///isprotectedfield="true"
        ///hasprotectedvalue="false">abc</key>
        ///]]> 
        /// </code>      
        /// </example>
        private void ReadXml(string xmlString)
        {
            IXPathNavigable doc = XmlExtensions.CreateXPathDocument(xmlString, false);
            XPathNavigator nav = doc.CreateNavigator();
            nav.MoveToFirstChild();

            _name = nav.GetAttribute("name", string.Empty);
            // Each flag is false when its attribute is absent or cannot be parsed.
            Boolean.TryParse(nav.GetAttribute("isrequired", string.Empty), out _isRequired);
            Boolean.TryParse(nav.GetAttribute("isprotectedfield", string.Empty), out _isProtectedField);
            Boolean.TryParse(nav.GetAttribute("hasprotectedvalue", string.Empty), out _hasProtectedValue);

            // Text content is used when the key has no child elements. InnerXml is used when the
            // key holds child elements, so their markup is kept.
            if (!string.IsNullOrEmpty(nav.Value) && nav.SelectSingleNode("*") == null)
            {
                // nav.Value gives unescaped text, so <key>a &amp; b</key> yields "a & b".
                _value = nav.Value;
                return;
            }

            // Reached when the key holds child elements or is empty. For <key><a>1</a></key> the
            // value is "<a>1</a>". An empty key such as <key/> leaves the value null.
            if (!string.IsNullOrEmpty(nav.InnerXml))
            {
                _value = nav.InnerXml;
            }
        }

        /// <summary>
        /// Returns the key name, so ordering and equality follow the name.
        /// </summary>
        public override string DisplayName { get { return _name; } }
    }
}
