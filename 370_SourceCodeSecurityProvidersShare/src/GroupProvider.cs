using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml;
using SourceCode.Hosting.Exceptions;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using SourceCode.SharePoint;
using SourceCode.SharePoint.Client;
using SourceCode.SharePoint.WebServices.Client;
using SourceCode.Security.OAuth;
using SourceCode.Security.Providers.SharePoint.Shared;

namespace SourceCode.Security.Providers.SharePoint
{
    #region GroupProvider
    /// <summary>
    /// Identity-service plug-in that delegates every group query to a site client chosen per call
    /// by configured version.
    /// </summary>
    class GroupProvider : IGroupProvider, IHostableType, IMembershipProvider
    {
        internal const string MessageSource = "SharePoint Group Provider";

        IConfigurationManager _cfgMgr;
        IRoleProvider _roleProvider;
        List<byte[]> _certificates;
        Dictionary<string, object> _userProperties;

        internal string _sharePointSiteURL = string.Empty;
        string _providerName = string.Empty;
        string _currentLabel = "K2";
        Guid _oAuthResourceId = Guid.Empty;
        string _oAuthResourceAudience = string.Empty;
        /// <summary>
        /// Milliseconds; passed only to the client-API connection. Init overwrites it with -1 when
        /// the attribute is absent.
        /// </summary>
        int _serviceTimeOut = 120000;
        string _isSharePointOnline = string.Empty;
        bool _translateDomainName = true;

        /// <summary>
        /// Stores the configuration element for sharepoint version to use. At the moment, if not specified, it defaults to sp2010 behaviour.
        /// Expected value is an int. Falls back to sharepoint 2010 behaviour if not specified.
        /// </summary>
        internal string _spversion = string.Empty;

        /// <summary>
        /// This flag signals that the provider is being accessed using the server pipeline. 
        /// The server pipeline uses BasicHttpBinding to communicate with the gateway service.
        /// This prevents us from using a Claims based appproach with SharePoint Online
        /// because the SharePoint client uses WCF binary encoding to communicate with 
        /// WCF and Federation services.  Which brings us to this flag, as in the following
        /// circumstance we are:-
        ///     
        ///     Connect to Beltatia
        ///     
        /// The pipeline protocol for this scenario is GroupProvider.cs (this class) then
        /// SPGroupProvider.cs (SharePoint 2010) or SPUserProvider.cs (SharePoint 2013).
        /// All of these use the same base and will use claims based authentication if
        /// 
        ///     OAuth is configured in the provider
        ///     etc.
        /// 
        /// Now for the problem scenario, claims with oauth is not enabled for on premise 
        /// instances but will work in online because SharePoint does not use a binary
        /// communication object.
        /// 
        /// This flag allows us to detect this and push the client to use the previous
        /// provider which used SharePointWin Identity instead to connect to SharePoint.
        /// 
        /// This will not affect On premise in any way and only affects
        /// being connected with BasicHttpBinding (as mentioned earlier, this only happens
        /// in one location in the product) and SharePoint Online.
        /// </summary>
        bool _useBackwardsSharePointOnlineBehaviour = false;
        /// <summary>
        /// Static caches filled on first read and never refreshed, so they are shared by every
        /// provider instance for the process lifetime.
        /// </summary>
        static Dictionary<string, string> _originalIssuerToSecurityLabelMap;
        static Dictionary<string, string> _nameIdentityIssuerToSecurityLabelMap;

        string _lastRetrievedOAuthAccessToken;

        internal static Logger logger;
        internal static ISecurityManager securityManager;
        internal static IOAuthService _oAuthService;
        internal static IServerMarshaling _serverMarshalling;
        internal static IServiceMarshalling _serviceMarshalling;

        /// <summary>
        /// Store the shared default security label reference for performance reasons.
        /// </summary>
        internal static string defaultSecurityLabel;

        /// <summary>
        /// OAuth is on only when a resource id was configured; the audience alone does not enable
        /// it.
        /// </summary>
        public bool isOAuth
        {
            get
            {
                if (_oAuthResourceId == Guid.Empty)
                {
                    return false;
                }
                return true;
            }
        }

        internal static Dictionary<string, string> OriginalIssuerToSecurityLabelMap
        {
            get
            {
                if (_originalIssuerToSecurityLabelMap == null)
                {
                    _originalIssuerToSecurityLabelMap = securityManager.OriginalIssuerToSecurityLabelMap();
                }
                return _originalIssuerToSecurityLabelMap;
            }
        }

        internal static Dictionary<string, string> NameIdentityIssuerToSecurityLabelMap
        {
            get
            {
                if (_nameIdentityIssuerToSecurityLabelMap == null)
                {
                    _nameIdentityIssuerToSecurityLabelMap = securityManager.NameIdentityIssuerToSecurityLabelMap();
                }
                return _nameIdentityIssuerToSecurityLabelMap;
            }
        }

        /// <summary>
        /// Stays null when the OAuth service is not hosted, and is retried on each read until it
        /// is.
        /// </summary>
        internal static IOAuthService OAuthService
        {
            get
            {
                if (_oAuthService == null)
                {
                    if (_serviceMarshalling.IsServiceHosted("SourceCode.Security.OAuth.Service.OAuthService"))
                    {
                        _oAuthService = (IOAuthService)_serviceMarshalling.GetHostedService(
                          "SourceCode.Security.OAuth.Service.OAuthService");
                    }
                }
                return _oAuthService;
            }
        }

        /// <summary>
        /// Parses the _isSharePointOnline string and returns a boolean value.
        /// In practical terms, this means that this property will default to false (if the configuration element was not specified, or invalid value given).
        /// </summary>
        public bool IsSharePointOnline
        {
            get
            {
                bool returnValue = false;
                // Any value other than a parseable boolean, including empty, counts as not online.
                if (bool.TryParse(this._isSharePointOnline, out returnValue))
                {
                    return returnValue;
                }
                return false;
            }
        }

        /// <summary>
        /// Gets a local variable to signal that we need to push the code into sharepoint 2010 mode
        /// to prevent the communication object from squealing with binding errors.
        /// </summary>
        public bool UseBackwardsSharePointOnlineBehaviour
        {
            get
            {
                return this._useBackwardsSharePointOnlineBehaviour;
            }
        }

        public bool TranslateDomainName
        {
            get
            {
                return this._translateDomainName;
            }
        }

        #region Interface Functions

        /// <summary>
        /// Returns null when the name has no label. Otherwise the name is prefixed with the
        /// token-service value mapped to the label, and a "|" separator, only when the user
        /// resolves and a mapping exists.
        /// </summary>
        public static string K2UserFqnToSPUserFqn(string k2Fqn)
        {
            string spFqn = null;
            FQName fq = new FQName(k2Fqn);

            IRoleProvider iRole = securityManager.GetRoleProviderContext(fq.Label);
            string spsts = null;
            if (!String.IsNullOrEmpty(fq.Label))
            {
                if (iRole.GetUser(k2Fqn) != null)
                {
                    // SingleOrDefault throws if two map keys differ only in case; with no match
                    // the default pair gives a null value.
                    spsts = securityManager.LabelToUserSPStsRstrMap().Where(m => m.Key.Equals(fq.Label, StringComparison.InvariantCultureIgnoreCase)).SingleOrDefault().Value;
                }
                if (spsts != null)
                {
                    spFqn = spsts + "|" + fq.FullName;
                }
                else
                {
                    spFqn = fq.FullName;
                }
            }
            return spFqn;
        }

        /// <summary>
        /// Same conversion as for users, but checks the group and uses the group token-service map.
        /// </summary>
        public static string K2GroupFqnToSPGroupFqn(string k2Fqn)
        {
            string spFqn = null;
            FQName fq = new FQName(k2Fqn);

            IRoleProvider iRole = securityManager.GetRoleProviderContext(fq.Label);
            string spsts = null;
            if (!String.IsNullOrEmpty(fq.Label))
            {
                if (iRole.GetGroup(k2Fqn) != null)
                {
                    spsts = securityManager.LabelToGroupSPStsRstrMap().Where(m => m.Key.Equals(fq.Label, StringComparison.InvariantCultureIgnoreCase)).SingleOrDefault().Value;
                }
                if (spsts != null)
                {
                    spFqn = spsts + "|" + fq.FullName;
                }
                else
                {
                    spFqn = fq.FullName;
                }
            }
            return spFqn;
        }

        /// <summary>
        /// This function instruct Identity Provider to initilize a group with particular group name and provide
        /// alot of interface methods to access the property of group and membership of group. Please refer to IGroup
        /// for more detailed description of properties and methods provided. If group doesn't exist, then it will return null object.
        /// GroupName passed consists of two portion. First portion, is the fully qualified group name formed as "label:groupname", second
        /// portion is the group name itself.
        /// </summary>
        /// <param name="groupName">Fully qualified group name formed as "label:username"</param>
        /// <returns>Returns with a group object which consists of all the property of the specific group. Please refer to IGroup for detailed property description.</returns>
        public IGroup GetGroup(string groupName)
        {
            FQName fqName = new FQName(groupName);
            IGroup group = null;

            ISPGroupProviderClient provider = GetSPGroupProviderClient();
            if (provider != null)
            {
                // Only the name part of the qualified name is sent; the label is dropped.
                group = provider.GetGroup(fqName.Name);
            }

            return group;
        }

        /// <summary>
        /// This function instruct Identity Provider to query all the groups the current particular group belongs to and return with a IdentityData Collection
        /// for all the groups it belongs to.  This function will return IdentityData objects. The IdentityData object is fully populated.  It will contain
        /// the list of String property names that object supports, the list of configuration properties supported and you can iterate the list of Identity Tasks 
        /// this object supports.  You need to store this IdentityData object because it represents the Identity Provider responses for this specific object.  The
        /// Identity service will extract all the approprite portions of this IdentityData object when calling other Identity Providers in the this chain.
        /// </summary>
        /// <returns>A dictionary of the group containers</returns>
        public IDictionary<string, IdentityType> GetGroupContainers(string groupName)
        {
            IDictionary<string, IdentityType> ids = null;
            ISPGroupProviderClient provider = GetSPGroupProviderClient();
            if (provider != null)
            {
                // Unlike the other lookups, the full qualified name is passed through unchanged.
                ids = provider.GetGroupContainers(groupName);
            }
            return ids;
        }

        /// <summary>
        /// This function instruct Identity Provider to query a group for all the users and groups who are a member of this particular group and
        /// return with a IdentityData Collection for all the users and groups that can resolve within this group.  This function will return
        /// IdentityData objects. The IdentityData object is fully populated.  It will contain the list of String property names that object supports,
        /// the list of configuration properties supported and you can iterate the list of Identity Tasks this object supports.  You need to store
        /// this IdentityData object because it represents the Identity Provider responses for this specific object.  The Identity service will
        /// extract all the approprite portions of this IdentityData object when calling other Identity Providers in the this chain.
        /// </summary>
        /// <returns>A dictionary of the group members</returns>
        public IDictionary<string, IdentityType> GetGroupMembers(string groupName)
        {
            FQName fqName = new FQName(groupName);
            IDictionary<string, IdentityType> groupMembers = null;

            ISPGroupProviderClient provider = GetSPGroupProviderClient();
            if (provider != null)
            {
                groupMembers = provider.GetGroupMembers(fqName.Name);
            }

            return groupMembers;
        }

        /// <summary>
        /// This function instructs Identity Provider to look for all the groups in a system,  apply optional filters, and return with a group collection
        /// if successful.  This function will return IdentityData objects. The IdentityData object is fully populated. It will contain the list of
        /// String property names that object supports, the list of configuration properties supported and you can iterate the list of Identity Tasks
        /// this object supports.  You need to store this IdentityData object because it represents the Identity Provider responses for all the objects
        /// returned in the collection. This data is RawData and allows the Identity Provider to return additional properties that are used in other
        /// Identity Providers in the Chain. Can be null reference if identity providers doesn't need anymore additional data. The Identity service
        /// will extrant all the appropiate portions of this IdentityData object when calling other Identity Providers in the chain.
        /// </summary>
        public IGroupCollection GetGroups(IDictionary<string, Object> properties)
        {
            IGroupCollection groups = null;
            ISPGroupProviderClient provider = GetSPGroupProviderClient();
            if (provider != null)
            {
                groups = provider.GetGroups(properties);
            }

            return groups;
        }

        public IGroupCollection GetGroups(string userName)
        {
            IGroupCollection groups = null;
            ISPGroupProviderClient provider = GetSPGroupProviderClient();
            if (provider != null)
            {
                groups = provider.GetGroups(userName);
            }

            return groups;
        }

        /// <summary>
        /// This function instructs Identity Provider to return back all the properties that can be used as filters during queries, and
        /// the IdentityType that this properity exists.  This is static for each provider and will always return the same list of properties, also
        /// referred as query properties.  An example of this is "Name"
        /// </summary>
        public IDictionary<string, Object> QueryGroupProperties()
        {
            Dictionary<string, Object> propertyList = new Dictionary<string, Object>
            {
                { "Name", string.Empty },
                { "Description", string.Empty }
            };
            return propertyList;
        }

        #endregion Interface Functions

        #region IHostableType Functions

        /// <summary>
        /// This function instructs Identity Provider to initilize itself with the supplied authentication string for future use.
        /// </summary>
        /// <param name="initializationData">
        /// Initialization data stored in the storage repository representing this instance of this Identity Provider. This will be a XPath formatted document.
        /// </param>
        /// <param name="roleProviderContext">
        /// Instance of the assigned Role Provider.
        /// </param>
        /// <param name="providerName">
        /// Name of the running instance of this Identity Provider.
        /// </param>
        public void Init(string initializationData, IRoleProvider roleProviderContext, string providerName)
        {
            _roleProvider = roleProviderContext;
            _providerName = providerName;

            XmlDocument xDoc = new XmlDocument();
            // No resolver, so external entities or DTDs in the initialization data are not
            // fetched.
            xDoc.XmlResolver = null;
            try
            {
                xDoc.LoadXml(initializationData);

                // A missing label yields "", replacing the "K2" default.
                _currentLabel = tryGetAttributeValue(xDoc, "init/server/@label");
                _oAuthResourceId = tryGetAttributeValueAsGuid(xDoc, "init/server/@oAuthResourceId");
                _oAuthResourceAudience = tryGetAttributeValue(xDoc, "init/server/@oAuthResourceAudience");
                _serviceTimeOut = tryGetAttributeValueAsInt(xDoc, "init/server/@serviceTimeOut");
                // The site address is required; without it an exception is thrown, logged below,
                // and later settings stay unset.
                _sharePointSiteURL = xDoc.SelectSingleNode("init/server/@name").InnerText;
                if (xDoc.SelectSingleNode("init/server/@spVersion") != null)
                {
                    this._spversion = xDoc.SelectSingleNode("init/server/@spVersion").InnerText;
                }

                if (xDoc.SelectSingleNode("init/server/@isOnline") != null)
                {
                    this._isSharePointOnline = xDoc.SelectSingleNode("init/server/@isOnline").InnerText;
                }
                else
                {
                    // An absent isOnline attribute, not a false one, is what selects the backwards
                    // online behaviour.
                    this._useBackwardsSharePointOnlineBehaviour = true;
                }

                if (xDoc.SelectSingleNode("init/server/@translateDomainName") != null)
                {
                    // A value that does not parse sets the flag to false, not back to its true
                    // default.
                    bool.TryParse(xDoc.SelectSingleNode("init/server/@translateDomainName").InnerText, out this._translateDomainName);
                }

                defaultSecurityLabel = securityManager.GetDefaultSecurityLabel();
                _certificates = getCertificates();
                _userProperties = getUserProperties();
            }
            catch (Exception e)
            {
                logger.LogExceptionMsg("GroupProvider", 0, null, e);
            }
            finally
            {
                xDoc = null;
            }
        }

        /// <summary>
        /// This function instructs Identity Provider to perform clean up before shutting down and releasing all resources it is using.
        /// </summary>
        public void Unload() { }

        #endregion

        #region IHostableType Functions

        /// <summary>
        /// This function instructs Identity Provider to perform an initializtion. Called only once after the host service is hosted and
        /// all the capabilities are enumerated and created. You can create and store sibling Identity Provider objects in the member variables
        /// and call them as appropriate within the provider.
        /// </summary>
        /// <param name="ServiceMarshalling">
        /// Used to instantiate and execute a hosted service
        /// </param>
        /// <param name="ServerMarshaling">
        /// Used to invoke persistance and security on the server
        /// </param>
        public void Init(IServiceMarshalling ServiceMarshalling, IServerMarshaling ServerMarshaling)
        {
            _serviceMarshalling = ServiceMarshalling;
            _serverMarshalling = ServerMarshaling;
            _cfgMgr = (IConfigurationManager)ServiceMarshalling.GetConfigurationManagerContext();
            logger = (Logger)ServiceMarshalling.GetHostedService(typeof(Logger).FullName);
            securityManager = (ISecurityManager)ServerMarshaling.GetSecurityManagerContext();
        }

        #endregion

        #region Utility Methods

        /// <summary>
        /// Retrieve a K2 User based on the label and login name passed.
        /// </summary>
        internal static IUser getUser(string loginName, string label)
        {
            if (logger != null)
            {
                logger.LogMessage("GroupProvider.GetUser", 64017, new string[] { loginName, label });
            }
            IIdentityService service = (IIdentityService)_serviceMarshalling.GetHostedService(typeof(IIdentityService));
            return service.GetIdentityFromName(new FQName(label, loginName), IdentityType.User, null) as IUser;
        }

        /// <summary>
        /// Retrieve a K2 formatted User fqn based on the label and login name passed.
        /// </summary>
        internal static string getFormattedName(string loginName, string label)
        {
            IRoleProvider roleProviderContext = securityManager.GetRoleProviderContext(label);
            return roleProviderContext.FormatItemName(loginName.Trim());
        }

        /// <summary>
        /// Returned the updated OAuth access token for General WebServices calls.
        /// </summary>
        /// <returns>True is the token has changed, otherwise False.</returns>
        private bool UpdateOAuthAccessToken()
        {
            if (isOAuth)
            {
                try
                {
                    OAuth.OAuthToken oAuthToken = OAuthService.GetOAuthTokenBySession(
                                securityManager.GetDefaultServerSession(), _oAuthResourceId, _oAuthResourceAudience, false);

                    if (!string.IsNullOrEmpty(_lastRetrievedOAuthAccessToken) &&
                        oAuthToken.AccessToken.Equals(_lastRetrievedOAuthAccessToken, StringComparison.OrdinalIgnoreCase))
                    {
                        return false;
                    }

                    _lastRetrievedOAuthAccessToken = oAuthToken.AccessToken;
                    return true;
                }
                catch (AuthenticationException ae)
                {
                    logger.LogErrorMessage(MessageSource, ae.Message);
                    throw;
                }
            }

            // Cleare last retrieved access token.
            _lastRetrievedOAuthAccessToken = null;
            return false;
        }

        private List<byte[]> getCertificates()
        {
            List<byte[]> certificates = new List<byte[]>();
            // Certificates are only read when the role provider also supports them; otherwise an
            // empty list is used.
            if (_roleProvider != null && _roleProvider is ICertificateProvider)
            {
                certificates = ((ICertificateProvider)_roleProvider).GetUserCertificates(System.Security.Principal.WindowsIdentity.GetCurrent().Name);
            }
            return certificates;
        }

        private Dictionary<string, object> getUserProperties()
        {
            Dictionary<string, object> userProperties = new Dictionary<string, object>();
            // Later duplicate keys overwrite earlier ones rather than throwing.
            foreach (KeyValuePair<string, string> property in _roleProvider.QueryUserProperties())
            {
                userProperties[property.Key] = property.Value;
            }
            return userProperties;
        }

        private string tryGetAttributeValue(XmlDocument xDoc, string attribXPath)
        {
            XmlAttribute attrib = xDoc.SelectSingleNode(attribXPath) as XmlAttribute;
            if (attrib != null && !string.IsNullOrEmpty(attrib.Value))
            {
                return attrib.Value;
            }
            return "";
        }

        private Guid tryGetAttributeValueAsGuid(XmlDocument xDoc, string attribXPath)
        {
            XmlAttribute attrib = xDoc.SelectSingleNode(attribXPath) as XmlAttribute;
            if (attrib != null && !string.IsNullOrEmpty(attrib.Value))
            {
                // Throws on a malformed value; the caller's catch logs it.
                return Guid.Parse(attrib.Value);
            }
            return Guid.Empty;
        }

        private int tryGetAttributeValueAsInt(XmlDocument xDoc, string attribXPath)
        {
            XmlAttribute attrib = xDoc.SelectSingleNode(attribXPath) as XmlAttribute;
            if (attrib != null && !string.IsNullOrEmpty(attrib.Value))
            {
                return int.Parse(attrib.Value);
            }
            // -1 marks an absent value; it replaces the 120000 default.
            return -1;
        }

        /// <summary>
        /// Builds a new client on every call after refreshing the token. Version below 15 or no
        /// version selects the web-service client; 15 or higher selects the client-API one. A
        /// non-numeric version returns null.
        /// </summary>
        public ISPGroupProviderClient GetSPGroupProviderClient()
        {
            ISPGroupProviderClient provider = null;
            UpdateOAuthAccessToken();

            if (!string.IsNullOrEmpty(_spversion))
            {
                int verNumber = 0;
                if (int.TryParse(_spversion, out verNumber))
                {
                    if (verNumber < 15)
                    {
                        // Use SPWebServicesClient for SharePoint & K2 versions < 2013.
                        provider = new SPWebServicesClient(_sharePointSiteURL, _providerName, _currentLabel, _certificates, _userProperties);
                    }
                    else if (verNumber >= 15)
                    {
                        // Use SPCsomClient for SharePoint & K2 versions >= 2013.
                        provider = new SourceCode.Security.Providers.SharePoint.Shared.SPCsomClient(_sharePointSiteURL, _oAuthResourceId, _lastRetrievedOAuthAccessToken, _providerName, _currentLabel, _serviceTimeOut, IsSharePointOnline, UseBackwardsSharePointOnlineBehaviour, TranslateDomainName);
                    }
                }
            }
            else
            {
                provider = new SPWebServicesClient(_sharePointSiteURL, _providerName, _currentLabel, _certificates, _userProperties);
            }
            return provider;
        }

        public IDictionary<IdentityReference, ICollection<IdentityData>> GetContainers(IEnumerable<IdentityReference> identities)
        {
            var provider = GetSPGroupProviderClient();
            if (provider == null)
            {
                // Reached only for a non-numeric version setting.
                throw new Exception("");
            }
            return provider.GetContainers(identities);
        }

        public IDictionary<IdentityReference, ICollection<IdentityData>> GetMembers(IEnumerable<IdentityReference> identities)
        {
            var provider = GetSPGroupProviderClient();
            if (provider == null)
            {
                throw new Exception("");
            }
            return provider.GetMembers(identities);
        }

        #endregion Utility Methods
    }
    #endregion GroupProvider
}
