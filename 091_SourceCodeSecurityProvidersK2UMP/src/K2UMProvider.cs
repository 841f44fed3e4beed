/*
 * Adapts a user manager that is loaded at run time to the host's authentication, role, certificate
 * and membership provider interfaces. The host first calls Init to hand over its configuration and
 * security managers. The label-specific Init methods then read XML from the security manager,
 * decode its init string and load the implementation type by reflection; the role side also builds
 * the user and group property lists. Lookups parse incoming names as FQName, pass the FullName to
 * the user manager, and wrap the results as K2User and K2Group objects whose names are completed
 * by GetFQN. Managers implementing IK2UserManager2 take a property dictionary, while older ones
 * take fixed name, description, email and manager arguments.
 */
namespace SourceCode.Security.Providers.K2UMProvider
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;
  using System.Reflection;
  using System.Text;
  using System.Xml;
  using System.Xml.XPath;
  using SourceCode.Hosting.Server.Interfaces;
  using SourceCode.K2UMI;
  using Microsoft.VisualBasic;

  /// <summary>
  /// Serializable group result: the constructor splits an FQName into its FQN string, kept as
  /// GroupID, and its FullName, kept as GroupName.
  /// </summary>
  [Serializable]
  internal class K2Group : IGroup
  {
    private string _fqn;
    private string _name;
    /// <summary>
    /// Kept by reference as passed in; the provider fills it with only the configured group
    /// properties, or with fixed Name and Description keys for older managers.
    /// </summary>
    private IDictionary<string, object> _properties;

    internal K2Group(FQName fqn, IDictionary<string, object> properties)
    {
      this._fqn = fqn.FQN;
      this._name = fqn.FullName;
      this._properties = properties;
    }

    public string GroupID
    {
      get
      {
        return _fqn;
      }
      set
      {
        _fqn = value;
      }
    }

    public string GroupName
    {
      get
      {
        return _name;
      }
      set
      {
        _name = value;
      }
    }

    public IDictionary<string, object> Properties
    {
      get
      {
        return _properties;
      }
      set
      {
        _properties = value;
      }
    }
  }

  [Serializable]
  internal class K2GroupCollection : IGroupCollection
  {
    /// <summary>
    /// A VisualBasic Collection, which is one-based and keyed here by GroupID.
    /// </summary>
    private Collection _collection;

    internal K2GroupCollection()
    {
      _collection = new Collection();
    }

    public IGroup this[int index]
    {
      get
      {
        // Callers index from zero while Collection starts at one, so index 0 reads the first group
        // added.
        return (IGroup)_collection[index + 1];
      }
    }

    public IEnumerator GetEnumerator()
    {
      return _collection.GetEnumerator();
    }

    internal void Add(IGroup group)
    {
      // GroupID is used as the Collection key, so adding a second group with the same ID throws an
      // ArgumentException.
      _collection.Add(group, group.GroupID, null, null);
    }
  }

  public class K2UMProvider : IHostableSecurityProvider, IHostableType, IAuthenticationProvider, IRoleProvider, ICertificateProvider, IMembershipProvider
  {
    private ISecurityManager _securityManager;
    private IConfigurationManager _cfgMgr;
    private string _labelName;
    /// <summary>
    /// Set once by whichever label Init first finds configuration for, then shared by both
    /// interfaces; every lookup dereferences it.
    /// </summary>
    private IK2UserManager _userManager;
    /// <summary>
    /// Maps each user property name to its type name; it is set only in IRoleProvider.Init and
    /// drives both query validation and result filtering.
    /// </summary>
    private Dictionary<string, string> _userPropertyList;
    /// <summary>
    /// The group counterpart of the user list; GetContainers also sends every one of its keys as a
    /// query field.
    /// </summary>
    private Dictionary<string, string> _groupPropertyList;

    #region IHostableType Methods
    public bool RequiresAuthentication()
    {
      return false;
    }

    /// <summary>
    /// Must run before either label Init, because those read their XML through the security manager
    /// stored here.
    /// </summary>
    public void Init(IServiceMarshalling ServiceMarshalling, IServerMarshaling ServerMarshaling)
    {

      _cfgMgr = ServiceMarshalling.GetConfigurationManagerContext();
      _securityManager = ServerMarshaling.GetSecurityManagerContext();
    }

    /// <summary>
    /// Only the host contexts are dropped; the loaded user manager and the property lists stay in
    /// place.
    /// </summary>
    public void Unload()
    {
      _cfgMgr = null;
      _securityManager = null;
    }
    #endregion

    #region IAuthenticationProvider Methods
    bool IAuthenticationProvider.AuthenticateUser(string userName, string password, string extraData)
    {
      // Builds a connection string for Login; for user bob and password pw it becomes
      // [;];Authentication=External;User=bob;Password=pw.
      StringBuilder ConnectionString = new StringBuilder();
      ConnectionString.Append("[;];Authentication=External;User=");
      ConnectionString.Append(userName);
      ConnectionString.Append(";");
      ConnectionString.Append("Password=");
      ConnectionString.Append(password);

      try
      {
        // Succeeds only when Login returns the same name, ignoring case; any exception thrown by
        // Login yields false instead of propagating.
        if (string.Compare(((IRoleProvider)this).Login(ConnectionString.ToString()), userName, true) == 0)
        {
          return true;
        }
        else
        {
          return false;
        }
      }
      catch (Exception)
      {
        return false;
      }
    }
    #endregion
    #region IAuthenticationProvider Specific Methods
    /// <summary>
    /// The authInit argument is replaced by the AuthInit item stored for the label, and an empty
    /// item leaves the provider unchanged.
    /// </summary>
    void IAuthenticationProvider.Init(string label, string authInit)
    {

      authInit = _securityManager.GetSecurityLabelItem("AuthInit", label) as string;
      if (!string.IsNullOrEmpty(authInit))
      {
        XmlReader objXmlReader = XmlReader.Create(new StringReader(authInit));
        XPathDocument AuthInitDoc = new XPathDocument(objXmlReader);
        // Expects an AuthInit root with an init child holding XML-escaped text and an
        // implementation child whose attributes name the assembly and the type.
        XPathNavigator nav = AuthInitDoc.CreateNavigator().SelectSingleNode("AuthInit");

        //decode the init string
        string init = DecodeString(nav.SelectSingleNode("init").InnerXml);

        // dynamically load the implementation
        XPathNavigator impl = nav.SelectSingleNode("implementation");
        string assemblyName = impl.GetAttribute("assembly", string.Empty);
        string typeName = impl.GetAttribute("type", string.Empty);
        // The user manager is created only once. If the role provider Init has already created it,
        // this path keeps it instead of loading it again.
        if (_userManager == null)
        {
          Type objType = null; ;
          try
          {
            // attempt to load the assembly from the application's directory
            objType = Assembly.Load(assemblyName).GetType(typeName);

          }
          catch (Exception)
          {
            throw;

          }
          object obj = null;

          // The interface is matched by its simple name; the instance is created through a
          // parameterless constructor and then given the decoded init string.
          if (objType.GetInterface(typeof(IK2UserManager).Name) != null)
          {
            obj = Activator.CreateInstance(objType);
            _userManager = (IK2UserManager)obj;
            _userManager.Init(init);
          }
          else
          {
            // A type without the interface stops initialization with a resource error message.
            throw new Exception(global::SourceCode.Security.Providers.K2UMProvider.Properties.Resources.errorInterfaceNotFound);
          }
        }
      }
    }

    /// <summary>
    /// Takes the same path as the role provider's Login, so both interfaces reach the one shared
    /// user manager.
    /// </summary>
    string IAuthenticationProvider.Login(string connectionString)
    {
      return ((IRoleProvider)this).Login(connectionString);
    }
    #endregion

    #region IRoleProvider Specific Methods
    /// <summary>
    /// Reads RoleInit for the label in place of the roleInit argument and, unlike the
    /// authentication Init, throws when it is empty. The label name is recorded only after every
    /// step succeeds, and GetFQN and error messages use it from then on.
    /// </summary>
    void IRoleProvider.Init(string label, string roleInit)
    {

      roleInit = _securityManager.GetSecurityLabelItem("RoleInit", label) as string;
      if (!string.IsNullOrEmpty(roleInit))
      {
        XmlReader objXmlReader = XmlReader.Create(new StringReader(roleInit));
        XPathDocument roleInitDoc = new XPathDocument(objXmlReader);
        // Expects a roleprovider root with init and implementation children, plus properties/user
        // and properties/group lists for newer managers.
        XPathNavigator nav = roleInitDoc.CreateNavigator().SelectSingleNode("roleprovider");

        //decode the init string
        string init = DecodeString(nav.SelectSingleNode("init").InnerXml);

        // dynamically load the implementation
        XPathNavigator impl = nav.SelectSingleNode("implementation");
        string assemblyName = impl.GetAttribute("assembly", string.Empty);
        string typeName = impl.GetAttribute("type", string.Empty);
        // The user manager is loaded only when none exists yet. The property lists are built
        // either way.
        if (_userManager == null)
        {
          Type objType = null;
          try
          {
            // attempt to load the assembly from the application's directory
            objType = Assembly.Load(assemblyName).GetType(typeName);

          }
          catch (Exception)
          {
            throw;
          }
          object obj = null;

          if (objType.GetInterface(typeof(IK2UserManager).Name) != null)
          {
            obj = Activator.CreateInstance(objType);
            _userManager = (IK2UserManager)obj;
            _userManager.Init(init);
          }
          else
          {
            throw new Exception(global::SourceCode.Security.Providers.K2UMProvider.Properties.Resources.errorInterfaceNotFound);
          }
        }

          // load the type for the User
          if (_userManager is IK2UserManager2)
          {
            // Newer managers take their property names and types from the XML. The user list and
            // the group list must each be present with at least one property, and a repeated name
            // makes Dictionary.Add throw.
            _userPropertyList = new Dictionary<string, string>();          

            XPathNavigator userPropertyList = nav.SelectSingleNode("properties/user");
            if (userPropertyList != null)
            {
              XPathNodeIterator propertyList = userPropertyList.Select("property");
              if (propertyList.Count > 0)
              {
                foreach (XPathNavigator property in propertyList)
                {
                  // The key is the name attribute and the value the type attribute of each
                  // property element.
                  _userPropertyList.Add(property.GetAttribute("name", string.Empty), property.GetAttribute("type", string.Empty));
                }
              }
              else
              {
                throw new Exception(SourceCode.Security.Providers.K2UMProvider.Properties.Resources.errorUserPropertiesNotConfigured);
              }
            }
            else
            {
              throw new Exception(SourceCode.Security.Providers.K2UMProvider.Properties.Resources.errorUserPropertiesNotConfigured);
            }

            
            _groupPropertyList = new Dictionary<string, string>();
            XPathNavigator groupPropertyList = nav.SelectSingleNode("properties/group");
            if (groupPropertyList != null)

            {
              XPathNodeIterator propertyList = groupPropertyList.Select("property");
              if (propertyList.Count > 0)
              {
                foreach (XPathNavigator property in propertyList)
                {
                  _groupPropertyList.Add(property.GetAttribute("name", string.Empty), property.GetAttribute("type", string.Empty));
                }
              }
              else
              {
                throw new Exception(SourceCode.Security.Providers.K2UMProvider.Properties.Resources.errorGroupPropertiesNotConfigured);
              }
            }
            else
            {
              throw new Exception(SourceCode.Security.Providers.K2UMProvider.Properties.Resources.errorGroupPropertiesNotConfigured);
            }

            
          }
          // backward compatibility with older user managers
          else
          {
            // load the default properties
            _userPropertyList = new Dictionary<string, string>();
            // Older managers get fixed entries from resources, four for users and two for groups,
            // each typed with typeString.
            _userPropertyList.Add(SourceCode.Security.Providers.K2UMProvider.Properties.Resources.pName, SourceCode.Security.Providers.K2UMProvider.Properties.Resources.typeString);
            _userPropertyList.Add(SourceCode.Security.Providers.K2UMProvider.Properties.Resources.pDescription, SourceCode.Security.Providers.K2UMProvider.Properties.Resources.typeString);
            _userPropertyList.Add(SourceCode.Security.Providers.K2UMProvider.Properties.Resources.pEmail, SourceCode.Security.Providers.K2UMProvider.Properties.Resources.typeString);
            _userPropertyList.Add(SourceCode.Security.Providers.K2UMProvider.Properties.Resources.pManager, SourceCode.Security.Providers.K2UMProvider.Properties.Resources.typeString);

            // load the defaults for the group properties
            _groupPropertyList = new Dictionary<string, string>();
            _groupPropertyList.Add(SourceCode.Security.Providers.K2UMProvider.Properties.Resources.pName, SourceCode.Security.Providers.K2UMProvider.Properties.Resources.typeString);
            _groupPropertyList.Add(SourceCode.Security.Providers.K2UMProvider.Properties.Resources.pDescription, SourceCode.Security.Providers.K2UMProvider.Properties.Resources.typeString);
          }
      }
      else
      {
        // Missing role data is fatal here, while missing authentication data is passed over
        // without error.
        throw new Exception("K2UMProvider for label " + label + "failed to initialize. Role init data not found");
      }
      _labelName = label;
    }

    /// <summary>
    /// Passes the connection string straight to the user manager and rethrows whatever it throws.
    /// </summary>
    string IRoleProvider.Login(string connectionString)
    {
      try
      {
        return _userManager.Login(connectionString);
      }
      catch (Exception ex)
      {
        throw ex;
      }
    }

    /// <summary>
    /// Searches groups by the given properties for the user's FullName. Every configured group
    /// property must be a key in properties, or ValidateProperties throws KeyNotFoundException;
    /// extra keys go through unchecked. On the newer path a null result from the manager gives a
    /// null collection rather than an empty one.
    /// </summary>
    IGroupCollection IRoleProvider.FindGroups(string userName, IDictionary<string, object> properties)
    {
      K2GroupCollection collection = null;
      try
      {
        FQName  FQN =new FQName(userName);
        if (_userManager is IK2UserManager2)
        {
          IK2UserManager2 userManager = (IK2UserManager2)_userManager;
          IK2Groups groups = null;
          ValidateProperties("group", properties);
          groups = userManager.FindSecurityGroups(FQN.FullName, properties);

          if (groups != null)
          {
            collection = new K2GroupCollection();
            foreach (IK2Group2 group in groups)
            {
              // Trims the manager's properties down to the configured group property names.
              Dictionary<string, object> returnProperties = GetGroupReturnProperties(group.Properties);
              K2Group k2Group = new K2Group(GetFQN(group.Name), returnProperties);
              collection.Add(k2Group);
            }
          }
        }
        else
        {
          // we're dealing with an older user manager
          // validate property
          ValidateProperties("group", properties);
            // we have no choice but to use specific profiles
            string name = null;
            string description = null;

            // Older managers accept only a name and a description, so only these two entries are
            // read, each converted with ToString when not null.
            if (properties["Name"] != null)
            {
              name = properties["Name"].ToString();
            }

            if (properties["Description"] != null)
            {
              description = properties["Description"].ToString();
            }
            IK2Groups groups = _userManager.FindSecurityGroups(FQN.FullName, name, description);

            // build the collection
            collection = new K2GroupCollection();
            foreach (IK2Group group in groups)
            {
              Dictionary<string, object> currentProperties = new Dictionary<string, object>();
              // Results from older managers are rebuilt with fixed Name and Description keys.
              currentProperties.Add("Name", group.Name);
              currentProperties.Add("Description", group.Description);
              K2Group k2Group = new K2Group(GetFQN(group.Name), currentProperties);
              collection.Add(k2Group);
            }
          

        }

        return collection;
      }
      catch (Exception)
      {
        throw;

      }
    }

    /// <summary>
    /// extraData is not used; the call goes to the two-argument overload.
    /// </summary>
    IGroupCollection IRoleProvider.FindGroups(string userName, IDictionary<string, object> properties, string extraData)
    {
      return ((IRoleProvider)this).FindGroups(userName, properties);
    }

    /// <summary>
    /// Passes a null extraData, so no size entry is added.
    /// </summary>
    IUserCollection IRoleProvider.FindUsers(string groupName, IDictionary<string, object> properties)
    {
      return ((IRoleProvider)this).FindUsers(groupName,  properties, null);
    }

    IUserCollection IRoleProvider.FindUsers(string groupName, IDictionary<string, object> properties, string extraData)
    {
      K2UserCollection collection = null;
      try
      {
        FQName FQN = new FQName(groupName);
        if (_userManager is IK2UserManager2)
        {
          IK2UserManager2 userManager = (IK2UserManager2)_userManager;
          IK2Users users = null;
          ValidateProperties("user", properties);
          // A non-null extraData is written into the caller's own dictionary under size before the
          // search, so the caller sees that entry afterwards; both branches then make the same
          // call.
          if(extraData != null)
          {
            properties["size"] = extraData;
            users = userManager.FindSecurityUsers(FQN.FullName, properties);
          }
          else
          {
            users = userManager.FindSecurityUsers(FQN.FullName, properties);
          }
          if (users != null)
          {
            collection = new K2UserCollection();
            foreach (IK2User2 user in users)
            {
              Dictionary<string, object> returnProperties = GetUserReturnProperties(user.Properties);
              K2User k2user = new K2User(GetFQN(user.Name), returnProperties);
              collection.Add(k2user);
            }
          }
        }
        else
        {
          // we're dealing with an older user manager
          // validate property
          ValidateProperties("user", properties);

          // we have no choice but to use specific profiles
            string name = null;
            string description = null;
            string email = null;
            string manager = null;
            // Older managers accept only these four fixed values; each non-null one is converted
            // with ToString.
            if (properties["Name"] != null)
            {
              name = properties["Name"].ToString();
            }

            if (properties["Description"] != null)
            {
              description = properties["Description"].ToString();
            }

            if (properties["Email"] != null)
            {
              email = properties["Email"].ToString();
            }

            if (properties["Manager"] != null)
            {
              manager = properties["Manager"].ToString();
            }

            IK2Users users = _userManager.FindSecurityUsers(FQN.FullName, name, description, email, manager);

            // build the collection
            collection = new K2UserCollection();
            foreach (IK2User user in users)
            {
              Dictionary<string, object> currentProperties = new Dictionary<string, object>();
              currentProperties.Add("Name", user.Name);
              currentProperties.Add("Description", user.Description);
              currentProperties.Add("Email", user.Email);
              currentProperties.Add("Manager", user.Manager);
              K2User k2user = new K2User(GetFQN(user.Name), currentProperties);
              collection.Add(k2user);
            }

          

        }
      }
      catch (Exception)
      {
        throw;
      }

      return collection;
    }

    /// <summary>
    /// Looks up one group by FullName and returns null when none is found. The newer path casts the
    /// manager's result to IK2Group2, so its group objects must implement that interface.
    /// </summary>
    IGroup IRoleProvider.GetGroup(string name)
    {
      IGroup group = null;
      FQName FQN = new FQName(name);
      if (_userManager is IK2UserManager2)
      {
        IK2UserManager2 userManager = (IK2UserManager2)_userManager;
        IK2Group2 currentGroup = (IK2Group2)userManager.GetGroup(FQN.FullName);
        if(currentGroup != null)
        {
          Dictionary<string, object> returnProperties = GetGroupReturnProperties(currentGroup.Properties);
          group = new K2Group(GetFQN(currentGroup.Name), returnProperties);
        }
      }
      else
      {
        // we're dealing with an older user manager

        // we have no choice but to use specific profiles
        IK2Group currentGroup = _userManager.GetGroup(FQN.FullName);
        
        if (currentGroup != null)
        {
          Dictionary<string, object> currentProperties = new Dictionary<string, object>();
          currentProperties.Add("Name", currentGroup.Name);
          currentProperties.Add("Description", currentGroup.Description);
          group = new K2Group(GetFQN(currentGroup.Name), currentProperties);
        }
      }
      return group;
    }

    IGroup IRoleProvider.GetGroup(string name, string extraData)
    {
      return ((IRoleProvider)this).GetGroup(name);
    }

    /// <summary>
    /// Mirrors GetGroup for users: the newer path needs IK2User2 results, and results from older
    /// managers are mapped to Name, Description, Email and Manager keys.
    /// </summary>
    IUser IRoleProvider.GetUser(string name)
    {
      IUser user = null;
      try
      {
        FQName FQN=new FQName(name);
        if (_userManager is IK2UserManager2)
        {
          IK2UserManager2 userManager = (IK2UserManager2)_userManager;
          IK2User2 currentUser = (IK2User2)userManager.GetUser(FQN.FullName);
          if (currentUser != null)
          {
            Dictionary<string, object> properties = GetUserReturnProperties(currentUser.Properties);
            user = new K2User(GetFQN(currentUser.Name), properties);

          }

        }
        else
        {
          // we're dealing with an older user manager
          IK2User currentUser = _userManager.GetUser(FQN.FullName);

          // we have no choice but to use specific profiles
          if (currentUser != null)
          {
            Dictionary<string, object> currentProperties = new Dictionary<string, object>();
            currentProperties.Add("Name", currentUser.Name);
            currentProperties.Add("Description", currentUser.Description);
            currentProperties.Add("Email", currentUser.Email);
            currentProperties.Add("Manager", currentUser.Manager);
            user = new K2User(GetFQN(currentUser.Name), currentProperties);
          
          }
        }
      }
      catch(Exception)
      {
        throw;

      }
      return user;
    }

    IUser IRoleProvider.GetUser(string name, string extraData)
    {
      return ((IRoleProvider)this).GetUser(name);
    }

    /// <summary>
    /// Newer managers decide the display form of a name; older ones get it back unchanged.
    /// </summary>
    string IRoleProvider.FormatItemName(string name)
    {
      if (_userManager is IK2UserManager2)
      {
        return ((IK2UserManager2)_userManager).FormatItemName(name);
      }
      else
      {
        return name;
      }
    }

    /// <summary>
    /// Returns the live dictionary rather than a copy, so a caller that changes it also changes
    /// what validation and filtering use; it is null before IRoleProvider.Init.
    /// </summary>
    Dictionary<string, string> IRoleProvider.QueryGroupProperties()
    {
      return _groupPropertyList;
    }

    Dictionary<string, string> IRoleProvider.QueryUserProperties()
    {
      return _userPropertyList;
    }

    /// <summary>
    /// The data is handed straight to the user manager, which decides how a queue is resolved.
    /// </summary>
    ArrayList IRoleProvider.ResolveQueue(string data)
    {
      return _userManager.ResolveQueue(data);
    }
    #endregion
    #region Internal methods
    /// <summary>
    /// Adds this provider's label when the parsed name has none. When no provider name is present,
    /// it sets Name to FormatItemName applied to the whole input string, not just the parsed name
    /// part.
    /// </summary>
    private FQName GetFQN(string Name)
    {
      FQName FQN = new FQName(Name);
      if (string.IsNullOrEmpty(FQN.Label))
      {
        FQN.Label = this._labelName;
      }
      if(string.IsNullOrEmpty(FQN.ProviderName))
      {
        string currentName = ((IRoleProvider)this).FormatItemName(Name);
        FQN.Name = currentName;
      }
      return FQN;
    }

    /// <summary>
    /// Keeps only properties named in the configured user list; configured names that the manager
    /// did not return are left out rather than added as null. For example, configured Name and
    /// Email against returned Name, Email and Phone gives Name and Email.
    /// </summary>
    private Dictionary<string, object> GetUserReturnProperties(IDictionary<string, object> userProperties)
    {
      Dictionary<string, object> properties = new Dictionary<string, object>();
      foreach (string prop in _userPropertyList.Keys)
      {
        if (userProperties.ContainsKey(prop))
        {
          properties.Add(prop, userProperties[prop]);
        }
      }
      return properties;
    }
    
    /// <summary>
    /// Group counterpart of GetUserReturnProperties, filtered by the group list.
    /// </summary>
    private Dictionary<string, object> GetGroupReturnProperties(IDictionary<string, object> groupProperties)
    {
      Dictionary<string, object> properties = new Dictionary<string, object>();
      foreach (string prop in _groupPropertyList.Keys)
      {
        if (groupProperties.ContainsKey(prop))
        {
          properties.Add(prop, groupProperties[prop]);
        }
      }
      return properties;
    }

    /// <summary>
    /// Checks that every configured property of the given kind is a key in properties. Values and
    /// extra keys are not checked, and a type other than user or group checks nothing. The error
    /// message is formatted with the label, the missing name and the IUser or IGroup type name.
    /// </summary>
    private void ValidateProperties(string type, IDictionary<string, object> properties)
    {
      if (type == "user")
      {
        foreach (string propertyName in _userPropertyList.Keys)
        {
          if (!properties.ContainsKey(propertyName))
          {
            throw new KeyNotFoundException(String.Format(SourceCode.Security.Providers.K2UMProvider.Properties.Resources.errorPropertyNotFound, _labelName, propertyName, typeof(IUser).ToString()));
          }
        }
      }
      else if (type == "group")
      {
        foreach (string propertyName in _groupPropertyList.Keys)
        {
          if (!properties.ContainsKey(propertyName))
          {
            throw new KeyNotFoundException(String.Format(SourceCode.Security.Providers.K2UMProvider.Properties.Resources.errorPropertyNotFound, _labelName, propertyName, typeof(IGroup).ToString()));
          }
        }
      }
    }

    #region String Encoding/Decoding
    /// <summary>
    /// Escapes text as XML content by setting InnerText on a throwaway element and reading InnerXml
    /// back, so a&lt;b becomes a&amp;lt;b.
    /// </summary>
    public static string EncodeString(string value)
    {
      XmlDocument objXmlDoc = new XmlDocument();
      objXmlDoc.LoadXml("<xml/>");
      objXmlDoc.DocumentElement.InnerText = value;
      return objXmlDoc.DocumentElement.InnerXml;
    }

    /// <summary>
    /// Reverses EncodeString: the value is parsed as markup inside the element and its text is
    /// returned, so a&amp;lt;b gives a&lt;b; malformed markup throws XmlException.
    /// </summary>
    public static string DecodeString(string value)
    {
      XmlDocument objXmlDoc = new XmlDocument();
      objXmlDoc.LoadXml("<xml/>");
      objXmlDoc.DocumentElement.InnerXml = value;
      return objXmlDoc.DocumentElement.InnerText;

    }
    #endregion

    #endregion

    #region ICertificateProvider Specific Methods

    /// <summary>
    /// Only managers implementing IK2UserManager3 supply certificates; for any other manager the
    /// result is null.
    /// </summary>
    public System.Collections.Generic.List<byte[]> GetUserCertificates(string UserName)
    {
      try
      {
        FQName FQN = new FQName(UserName);
        if (_userManager is IK2UserManager3)
        {
          IK2UserManager3 userManager = (IK2UserManager3)_userManager;
          return userManager.GetUserCertificates(FQN.FullName);
        }
        else
        {
          return null;
        }
      }
      catch (Exception ex)
      {
        throw ex;
      }
    }
    #endregion

    #region IMembershipProvider Specific Methods
    /// <summary>
    /// This method returns the parent identities of the provided identities.
    /// </summary>
    public System.Collections.Generic.IDictionary<IdentityReference, System.Collections.Generic.ICollection<IdentityData>> GetContainers(IEnumerable<IdentityReference> identities)
    {
      // A manager that implements membership itself answers directly; otherwise groups are looked
      // up one identity at a time through FindGroups.
      if (_userManager is IMembershipProvider)
      {
        return ((IMembershipProvider)_userManager).GetContainers(identities);
      }
      else
      {
        IRoleProvider thisRole = (IRoleProvider)this;
        var identityCollection = new Dictionary<IdentityReference, System.Collections.Generic.ICollection<IdentityData>>();
        // Starts empty, so IntersectProperties below maps every configured group property name to
        // null, which satisfies ValidateProperties inside FindGroups.
        var providerProperties = new Dictionary<string, object>();
        var groupProperties = thisRole.QueryGroupProperties();

        // Get all the unqueried groups properties which the user manager doesn't know about
        // They are not shared between user manager implementations, so treat it specially.
        providerProperties = IntersectProperties(groupProperties, providerProperties);

        // Only include cached identities
        var cachedIdentities = identities.OfType<ICachedIdentity>();

        // Identities that are not ICachedIdentity are skipped and get no entry in the result. Each
        // cached identity's ProviderData goes in as extraData, which that FindGroups overload
        // ignores, and a null group collection becomes an empty set.
        foreach (var identity in cachedIdentities)
        {
          var members = new HashSet<IdentityData>();
          foreach (IGroup group in thisRole.FindGroups(identity.FullyQualifiedName.FullName, providerProperties, identity.ProviderData) ?? new K2GroupCollection())
          {
            // Each group is reported under the identity's label with its GroupName, which is the
            // FullName taken from the group's FQName.
            members.Add(new IdentityData(new FQName(identity.FullyQualifiedName.Label, group.GroupName), IdentityType.Group, group.Properties));
          }
          // The same identity appearing twice in the input makes Dictionary.Add throw.
          identityCollection.Add((object)identity as IdentityReference, members);
        }
        return identityCollection;
      }
    }

    /// <summary>
    /// Finds the intersection of two dictionaries, but ignoring the values of the source.
    /// </summary>
    /// <param name="source">The source.</param>
    /// <param name="result">The result.</param>
    /// <returns></returns>
    internal Dictionary<string, object> IntersectProperties(Dictionary<string, string> source, Dictionary<string, object> result)
    {
      // Every source key ends up in result: a key already present takes the source value, which is
      // a type name, and a new key is set to null. With the empty result that GetContainers
      // passes, all values come out null.
      foreach (KeyValuePair<string, string> sourceProperty in source)
      {
        if (result.ContainsKey(sourceProperty.Key))
        {
          result[sourceProperty.Key] = sourceProperty.Value;
        }
        else
        {
          result[sourceProperty.Key] = null;
        }
      }
      return result;
    }

    /// <summary>
    /// This method returns the child identities of the provided identities.
    /// </summary>
    public System.Collections.Generic.IDictionary<IdentityReference, System.Collections.Generic.ICollection<IdentityData>> GetMembers(IEnumerable<IdentityReference> identities)
    {
      // Only a manager that implements membership can list members; for any other manager the
      // result is null.
      if (_userManager is IMembershipProvider)
      {
        return ((IMembershipProvider)_userManager).GetMembers(identities);
      }
      return null;
    }
    #endregion
  }
}
