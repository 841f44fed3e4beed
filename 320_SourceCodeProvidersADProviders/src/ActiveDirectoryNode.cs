using System;
using System.Collections.Generic;
using System.Text;
using System.DirectoryServices;
using System.Collections;
using System.Threading;
using System.Security.Principal;
using System.Collections.Specialized;
using SourceCode.SmartObjects.Services.ServiceSDK.Attributes;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.Providers.ADProviders.Resx;
using static SourceCode.Providers.ADProviders.Services.ServiceInfo;
using SourceCode.Providers.ADProviders.Filters;

namespace SourceCode.Providers.ADProviders
{
    /// <summary>
    /// This is the node which is going to be used to retrieve all the properties for the current active directory node.
    /// It is used to get and set all properties that are defined under AD's schema. It can be used to get a list of sub AD
    /// nodes based on the default AD node.
    /// </summary>
    [ServiceObject("ActiveDirectory", "Active Directory Base", "Base Object in Active Directory")]
    public class ActiveDirectoryNode
    {
        #region Members
        #region Protected Members
        protected IPrincipal _principal;
        protected const string LDAPFORMAT = "LDAP://{0}";
        #endregion

        #region Private Members
        private DirectoryEntry _entry;
        protected string _domainname;
        protected bool _isDefault;
        protected ServiceConfiguration _config;
        /// <summary>
        /// Per-instance cache of service object property values keyed by attribute name; a null
        /// value means "not filled yet" and is resolved from the directory entry when Properties is
        /// read.
        /// </summary>
        protected HybridDictionary _properties = new HybridDictionary();
        #endregion
        #endregion

        #region Constructors
        /// <summary>
        /// Default constructor
        /// </summary>
        public ActiveDirectoryNode()
        {
        }
        #endregion

        #region Public Properties

        public ServiceConfiguration ServiceConfiguration
        {
            get
            {
                return _config;
            }
            set
            {
                _config = value;
            }
        }

        #region Properties

        [Property("distinguishedName", SoType.Text, "Unique Name", "Unique name that uniquely identifies the current active directory object")]
        public string DistinguishedName
        {
            get
            {
                return (string)Get("distinguishedName");
            }
            set
            {
                // An empty or blank name binds to the default entry and marks the node as default,
                // so GetSubNodes returns this node itself instead of its children.
                if (value == null || value.Trim() == string.Empty)
                {
                    _entry = new DirectoryEntry();
                    _isDefault = true;
                    // For the default entry the name is read back from the directory, since none
                    // was supplied.
                    Set("distinguishedName", GetSinglePropertyAsString("distinguishedName"));
                }
                else
                {
                    Set("distinguishedName", value);
                    _isDefault = false;
                    // The cached value is formatted rather than the raw value so the path always
                    // matches what Get returns.
                    _entry = new DirectoryEntry(string.Format(LDAPFORMAT, Get("distinguishedName")));
                    _entry.AuthenticationType = AuthenticationTypes.Delegation;
                }

                // Reading SchemaClassName and Name is the first access that binds to the
                // directory, so a bad name surfaces here rather than at construction.
                try
                {
                    Set("objectClass", _entry.SchemaClassName);
                    Set("name", _entry.Name);
                    SAMAccountName = GetSinglePropertyAsString("sAMAccountName");
                }
                catch (Exception ex)
                {
                    string nodeType = this.GetType().Name;
                    // Turns the runtime type name into a label for the message, e.g. "GroupNode"
                    // gives "Group"; this relies on the type name containing "Node".
                    string node = nodeType.Substring(0, nodeType.IndexOf("Node"));
                    throw new InvalidOperationException(String.Format(ErrorMessages.UniqueNameError, node, value), ex);
                }
            }
        }
                
        [Property("domainname", SoType.Text, "Domain Name", "Name of the Default Domain")]
        public string DomainName
        {
            get
            {
                // Resolved lazily from the RootDSE entry's "name" attribute the first time it is
                // read while empty.
                if (_domainname == null || _domainname == string.Empty)
                {
                    this.DomainName = (GetSinglePropertyAsObject(new DirectoryEntry(string.Format(LDAPFORMAT, ServiceConfiguration["RootDSE"])), "name")).ToString();
                }

                return _domainname;
            }
            set
            {
                // Write-once: once a non-empty domain name is held, later assignments are ignored.
                if (_domainname == null || _domainname == string.Empty)
                {
                    _domainname = value;
                }
            }
        }

        [Property("name", SoType.Text, "User Friendly Name", "User friendly name for the current active directory object")]
        public string Name
        {
            get
            {
                return GetSinglePropertyAsString("name");
            }
            // The assigned value is ignored; the cache is refreshed from the directory entry
            // instead.
            set
            {
                Set("name", GetSinglePropertyAsString("name"));
            }
        }

        [Property("objectClass", SoType.Text, "Active Directory Object Type", "Schema type that has being used to define the current active directory object")]
        public string ObjectClass
        {
            get
            {
                return _entry.SchemaClassName;
            }
            // The assigned value is ignored; the cache takes the directory's objectClass, while
            // the getter reads SchemaClassName directly.
            set
            {
                Set("objectClass", GetSinglePropertyAsString("objectClass"));
            }
        }

        [Property("sAMAccountName", SoType.Text, "Account Name", "Unique Account Name for a Group or User eg. groupc or userb")]
        public string SAMAccountName
        {
            get 
            {
                object groupsamaccountname = Get("sAMAccountName");
                return groupsamaccountname != null ? groupsamaccountname.ToString() : string.Empty;
            }
            set
            {
                Set("sAMAccountName", value);
            }
        }

        [Property("description", SoType.Text, "Description", "Description for the current Active Directory node")]
        public string Description
        {
            get
            {
                return GetSinglePropertyAsString("description");
            }
            // The assigned value is ignored; the cache takes the directory's description.
            set
            {
                Set("description", GetSinglePropertyAsString("description"));
            }
        }

        public IPrincipal Principal
        {
            get
            {
                try
                {
                    // Username comes from the property cache; reading it when absent adds a null
                    // entry, so a missing or empty name falls back to the thread principal.
                    if (!string.IsNullOrEmpty(Username))
                    {
                        // Built once per instance and reused on later reads.
                        _principal = _principal != null ? _principal : new WindowsPrincipal(new WindowsIdentity(Username));
                    }
                    else
                    {
                        _principal = Thread.CurrentPrincipal;
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }

                return _principal;
            }
        }

        public string Username
        {
            get
            {
                return (string)Get("username");
            }
        }

        #endregion

        #region Methods
        
        /// <summary>
        /// This method retrieves a List of ActiveDirectoryNode Object. to uniquely identify an AD Node,
        /// it retrieves the AD NODE SchemaName and AD Node Unique Name.
        /// </summary>
        /// <returns>List of ActiveDirectoryNodes</returns>
        [Method("GetSubNodes", MethodType.List, "AD Node Sub Directories", "Get a list of the Sub AD Nodes, according to the AD Node specified. If no Unique Name is specified, it will get all the Sub Active Directory Nodes under the default.", new string[] { }, new string[] { "distinguishedName" }, new string[] { "name", "distinguishedName", "objectClass", "sAMAccountName", "domainname" })]
        public List<ActiveDirectoryNode> GetSubNodes()
        {
            List<Filter> filters = new List<Filter>();
            // The resulting filter selects the Users container plus child containers, users,
            // groups and organizational units; how the connectors combine is decided by
            // ActiveDirectoryFilter.
            filters.Add(new Filter("name", "", "equal", "", "", "Users"));
            filters.Add(new Filter("objectClass", "and", "equal", "", "", "container"));
            filters.Add(new Filter("objectClass", "or", "equal", "", "", "user"));
            filters.Add(new Filter("objectClass", "or", "equal", "", "", "group"));
            filters.Add(new Filter("objectClass", "or", "equal", "", "", "organizationalUnit"));

            GetSubNodes(filters);
            return GetSubNodes(filters);
        }

        /// <summary>
        /// This method retrieves a List of ActiveDirectoryNode Object. to uniquely identify an AD Node,
        /// it retrieves the AD NODE SchemaName and AD Node Unique Name.
        /// </summary>
        /// <param name="filters">Filters that you would like to use to restrict your request</param>
        /// <returns>List of ActiveDirectoryNodes</returns>
        public List<ActiveDirectoryNode> GetSubNodes(List<Filter> filters)
        {
            // A named node lists its direct children; the default node returns only itself, with
            // its account name refreshed.
            if (!_isDefault)
            {
                return Search(filters, SearchScope.OneLevel);
            }

            List<ActiveDirectoryNode> activeDirectoryNodes = new List<ActiveDirectoryNode>();
            SAMAccountName = GetSinglePropertyAsString("sAMAccountName");
            activeDirectoryNodes.Add(this);

            return activeDirectoryNodes;
        }

        /// <summary>
        /// Search One Level
        /// </summary>
        /// <returns></returns>
        public List<ActiveDirectoryNode> SearchOneLevel()
        {
            return Search(null, SearchScope.OneLevel);
        }

        /// <summary>
        /// Search One level with certain filters provided
        /// </summary>
        /// <param name="filters"></param>
        /// <returns></returns>
        public List<ActiveDirectoryNode> SearchOneLevel(List<Filter> filters)
        {
            return Search(filters, SearchScope.OneLevel);
        }

        /// <summary>
        /// Search Sub Tree
        /// </summary>
        /// <returns></returns>
        public List<ActiveDirectoryNode> SearchSubTree()
        {
            return Search(null, SearchScope.Subtree);
        }

        /// <summary>
        /// Search Sub Tree with Filters
        /// </summary>
        /// <param name="filters"></param>
        /// <returns></returns>
        public List<ActiveDirectoryNode> SearchSubTree(List<Filter> filters)
        {
            return Search(filters, SearchScope.Subtree);
        }

        /// <summary>
        /// Search Base
        /// </summary>
        /// <returns></returns>
        public List<ActiveDirectoryNode> SearchBase()
        {
            return Search(null, SearchScope.Base);
        }

        /// <summary>
        /// Search Base with filters
        /// </summary>
        /// <param name="filters"></param>
        /// <returns></returns>
        public List<ActiveDirectoryNode> SearchBase(List<Filter> filters)
        {
            return Search(filters, SearchScope.Base);
        }

        /// <summary>
        /// Search the sub tree of the root domain with an LDAP filter and return the distinguished names found
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        public List<string> Search(string filter)
        {
            List<string> results = new List<string>();

            using (DirectorySearcher distinguishedNameSearcher = new DirectorySearcher())
            {
                distinguishedNameSearcher.SearchRoot = new DirectoryEntry(string.Format(LDAPFORMAT, ServiceConfiguration["RootDSE"]));
                // Searches the whole tree under RootDSE; with no filter the searcher keeps its
                // default filter. "=**" is collapsed to "=*" so a wildcard added on top of another
                // wildcard stays a presence test.
                if (filter != null && filter != null && filter != string.Empty)
                {
                    distinguishedNameSearcher.Filter = filter.Replace("=**", "=*");
                }

                distinguishedNameSearcher.SearchScope = SearchScope.Subtree;
                distinguishedNameSearcher.PropertiesToLoad.Add("distinguishedName");
                using (SearchResultCollection found = distinguishedNameSearcher.FindAll())
                foreach (SearchResult result in found)
                {
                    // Only distinguishedName is loaded, and each hit is read at index 0, its
                    // single value.
                    results.Add(result.Properties["distinguishedName"][0].ToString());
                }
                distinguishedNameSearcher.Dispose();
            }

            return results;
        }

        /// <summary>
        /// Search below the current node with the given filters and scope
        /// </summary>
        /// <param name="filters"></param>
        /// <returns></returns>
        public List<ActiveDirectoryNode> Search(List<Filter> filters, SearchScope scope)
        {
            List<ActiveDirectoryNode> search = new List<ActiveDirectoryNode>();

            using (DirectorySearcher distinguishedNameSearcher = new DirectorySearcher())
            {
                // Searches under this node's entry; for the default node that is the default
                // directory entry.
                distinguishedNameSearcher.SearchRoot = DirectoryEntry;
                if (filters != null && filters.Count > 0)
                {
                    distinguishedNameSearcher.Filter = new ActiveDirectoryFilter().Filter(filters).ToString();
                }

                distinguishedNameSearcher.SearchScope = scope;
                distinguishedNameSearcher.PropertiesToLoad.Add("distinguishedName");
                using (SearchResultCollection found = distinguishedNameSearcher.FindAll())
                foreach (SearchResult myresult in found)
                {
                    ActiveDirectoryNode entry = new ActiveDirectoryNode();
                    entry.ServiceConfiguration = this.ServiceConfiguration;
                    // Setting DistinguishedName binds the new node and fills its name, class and
                    // account name from the directory.
                    entry.DistinguishedName = myresult.Properties["distinguishedName"][0].ToString();
                    entry.SAMAccountName = GetSinglePropertyAsString(entry.DirectoryEntry, "sAMAccountName");
                    search.Add(entry);
                }
            }

            return search;
        }

        /// <summary>
        /// This method will take in a name of a property in Active Directory, the value of that property and
        /// an ActiveDirectoryNode which serves as the base for the search.
        /// </summary>
        /// <param name="name">Name of the Property in Active Directory</param>
        /// <param name="value">Value of the Property in Active Directory</param>
        /// <param name="node">ActiveDirectoryNode Used in inspection</param>
        /// <returns></returns>
        public static ActiveDirectoryNode GetActiveDirectoryOnSinglePropertyValue(string name, string value, ActiveDirectoryNode node)
        {
            using (DirectorySearcher searcher = new DirectorySearcher(node.DirectoryEntry))
            {
                if (value != string.Empty && value != null)
                {
                    // The value is escaped so characters such as '*' or '(' match literally and
                    // cannot change the filter's structure.
                    searcher.Filter = "(" + name + "=" + EscapeFilterValue(value) + ")";
                }
                else
                {
                    // An empty or null value finds entries that lack the attribute altogether.
                    searcher.Filter = "(!(" + name + "=*))";
                }

                searcher.SearchScope = SearchScope.Subtree;
                // Only the first match in the subtree is used; null when nothing matches.
                SearchResult result = searcher.FindOne();
                if (result != null)
                {
                    ActiveDirectoryNode eTarget = new ActiveDirectoryNode();
                    eTarget.DistinguishedName = GetSinglePropertyAsString(result.GetDirectoryEntry(), "distinguishedName");
                    return eTarget;
                }
            }

            return null;
        }
        #endregion
        #endregion

        #region Internal Properties
        internal DirectoryEntry DirectoryEntry
        {
            get { return _entry; }
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// Check if the current instance of a DirectoryEntry obtains the Property in question
        /// </summary>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        protected bool HasPropertyValue(string propertyName)
        {
            return HasPropertyValue(DirectoryEntry, propertyName);
        }

        /// <summary>
        /// Get Single Property as a String value
        /// </summary>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        protected string GetSinglePropertyAsString(string propertyName)
        {
            return GetSinglePropertyAsString(DirectoryEntry, propertyName);
        }

        /// <summary>
        /// Get Single Property as an Object
        /// </summary>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        protected object GetSinglePropertyAsObject(string propertyName)
        {
            return GetSinglePropertyAsObject(DirectoryEntry, propertyName);
        }

        /// <summary>
        /// Get the values of a specific property
        /// </summary>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        protected IEnumerator GetProperty(string propertyName)
        {
            return GetProperty(DirectoryEntry, propertyName);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Check if the current instance of a DirectoryEntry obtains the Property in question
        /// </summary>
        /// <param name="entry"></param>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        protected static bool HasPropertyValue(DirectoryEntry entry, string propertyName)
        {
            return entry.Properties.Contains(propertyName);
        }
        /// <summary>
        /// Get a single property value according the Property Name, from the Active Directory Entry
        /// </summary>
        /// <param name="entry"></param>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        protected static string GetSinglePropertyAsString(DirectoryEntry entry, string propertyName)
        {
            object property = GetSinglePropertyAsObject(entry, propertyName);
            return property == null ? string.Empty : property.ToString();
        }

        /// <summary>
        /// Get Singe property as an Object
        /// </summary>
        /// <param name="entry"></param>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        protected static object GetSinglePropertyAsObject(DirectoryEntry entry, string propertyName)
        {
            // Returns the first value of a multi-valued attribute, or null when the entry is null
            // or the attribute is absent.
            if (entry != null && HasPropertyValue(entry, propertyName))
            {
                IEnumerator properties = GetProperty(entry, propertyName);
                if (properties.MoveNext())
                {
                    return properties.Current;
                }
            }

            return null;
        }

        /// <summary>
        /// Get the values of a specific property
        /// </summary>
        /// <param name="entry"></param>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        protected static IEnumerator GetProperty(DirectoryEntry entry, string propertyName)
        {
            // Callers must check for a null return when the attribute is absent.
            if (!HasPropertyValue(entry, propertyName))
            {
                return null;
            }

            return entry.Properties[propertyName].GetEnumerator();
        }

        /// <summary>
        /// Escape the special characters of a value used inside an LDAP filter
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        protected static string EscapeFilterValue(string value)
        {
            if (value == null)
            {
                return value;
            }

            // Escapes the characters that are special in LDAP filter values as a backslash and two
            // hex digits, e.g. "a*(b)" becomes "a\2a\28b\29".
            StringBuilder escaped = new StringBuilder();
            foreach (char c in value)
            {
                switch (c)
                {
                    case '\\': escaped.Append("\\5c"); break;
                    case '*': escaped.Append("\\2a"); break;
                    case '(': escaped.Append("\\28"); break;
                    case ')': escaped.Append("\\29"); break;
                    case '\0': escaped.Append("\\00"); break;
                    default: escaped.Append(c); break;
                }
            }

            return escaped.ToString();
        }

        /// <summary>
        /// Get a cached property value, adding an empty entry when it is not present yet
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        internal object Get(string name)
        {
            if (_properties.Contains(name))
            {
                return _properties[name];
            }

            // A missing key is added with a null value, so every read leaves the key in the cache
            // and the second lookup always hits.
            Set(name, null);
            return Get(name);
        }
        /// <summary>
        /// Set a cached property value, overriding an existing value
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        protected void Set(string name, object value)
        {
            Set(name, value, true);
        }

        /// <summary>
        /// With forceOverride false an existing value is kept and only missing keys are added.
        /// </summary>
        public void Set(string name, object value, bool forceOverride)
        {
            if (_properties.Contains(name))
            {
                if (forceOverride)
                {
                    _properties[name] = value;
                }
            }
            else
            {
                _properties.Add(name, value);
            }
        }

        public HybridDictionary Properties
        {
            get
            {
                HybridDictionary properties = new HybridDictionary();
                IEnumerator enumerator = _properties.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    DictionaryEntry property = (DictionaryEntry)enumerator.Current;
                    // Empty cached values are filled from the directory entry, and the cache is
                    // replaced with the filled copy, so reading this property changes the
                    // instance's state.
                    if (property.Value == null || property.Value.ToString() == string.Empty)
                    {
                        properties.Add(property.Key, GetSinglePropertyAsString(property.Key.ToString()));
                    }
                    else
                    {
                        properties.Add(property.Key, property.Value);
                    }
                }

                _properties.Clear();
                _properties = properties;

                return _properties;
            }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            IEnumerator enumerator = this.Properties.GetEnumerator();
            while (enumerator.MoveNext())
            {
                DictionaryEntry property = (DictionaryEntry)enumerator.Current;
                // Each property becomes one "key=value" line.
                sb.Append(string.Format("{0}={1}\n", property.Key.ToString(), property.Value.ToString()));
            }

            return sb.ToString();
        }
        #endregion
    }
}
