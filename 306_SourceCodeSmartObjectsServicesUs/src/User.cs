/*
 * Exposes a user service object whose methods look up user identities through URMService's
 * identity and security services and return them as User rows. Properties set on the instance
 * before a call act as inputs: SetProperties copies them into the private snapshot fields, and
 * ResetProperties restores them at the start of each filter group that URMFilter yields. Each list
 * method runs one lookup per filter group and merges the results into a dictionary keyed by FQN,
 * so every user appears once. GetUsersByNames and GetRolesUsers parse an XML list of child
 * elements and call GetUser or GetRoleUsers once per entry. The two multivalue methods turn
 * GetRoleUsers' result back into a single <values><value>…</value></values> string held in
 * UserNameList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SourceCode.SmartObjects.Services.ServiceSDK.Attributes;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Xml;
using System.Collections;
using System.Xml;
using System.IO;
using System.Xml.XPath;

namespace SourceCode.SmartObjects.Services.UserRoleManagerService
{
    /// <summary>
    /// User service object.
    /// </summary>
    [ServiceObject("User", "User", "User Object")]
    public class User
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public User()
        {
        }

        #region Private Fields

        /// <summary>
        /// Host-supplied settings, set through the ServiceConfiguration property. GetUsers indexes
        /// it for "FindUsersDefaultFilter" without a null check, so the property must be set before
        /// GetUsers runs.
        /// </summary>
        private ServiceConfiguration _config;
        /// <summary>
        /// Snapshot of the input properties, written by SetProperties and copied back by
        /// ResetProperties. These fields are not the backing fields of the auto-properties, which
        /// keep their own storage. They start as empty strings, but SetProperties overwrites them
        /// with whatever the properties hold, null included.
        /// </summary>
        private string _fqn = String.Empty;
        private string _userName = String.Empty;
        private string _name = String.Empty;
        private string _description = String.Empty;
        private string _email = String.Empty;
        private string _manager = String.Empty;
        private string _sipAccount = String.Empty;
        private string _userNameList = String.Empty;
        private string _objectSid = String.Empty;
        private string _displayName = String.Empty;

        #endregion

        #region Public Properties

        /// <summary>
        /// FQN
        /// </summary>
        [Property("FQN", SoType.Text, "FQN", "Fully Qualified name of the User object")]
        public string FQN { get; set; }

        /// <summary>
        /// UserName
        /// </summary>
        [Property("UserName", SoType.Text, "UserName", "User Name as provided by label provider")]
        public string UserName { get; set; }

        /// <summary>
        /// Name
        /// </summary>
        [Property("Name", SoType.Text, "Name", "Name of the user")]
        public string Name { get; set; }

        /// <summary>
        /// Description
        /// </summary>
        [Property("Description", SoType.Text, "Description", "User Description")]
        public string Description { get; set; }

        /// <summary>
        /// Email
        /// </summary>
        [Property("Email", SoType.Text, "Email", "Email address")]
        public string Email { get; set; }

        /// <summary>
        /// Manager
        /// </summary>
        [Property("Manager", SoType.Text, "Manager", "User manager")]
        public string Manager { get; set; }

        /// <summary>
        /// SipAccount
        /// </summary>
        [Property("SipAccount", SoType.Text, "Sip Account", "User Sip Account")]
        public string SipAccount { get; set; }

        /// <summary>
        /// UserNameList
        /// </summary>
        [Property("UserNameList", SoType.Memo, "User Name List", "List of UserNames in MutliValue format")]
        public string UserNameList { get; set; }

        /// <summary>
        /// ObjectSID
        /// </summary>
        [Property("ObjectSID", SoType.Text, "Object SID", "User SID")]
        public string ObjectSID { get; set; }

        /// <summary>
        /// DisplayName
        /// </summary>
        [Property("DisplayName", SoType.Text, "DisplayName", "Display name of the User object")]
        public string DisplayName { get; set; }

        /// <summary>
        /// Service Configuration
        /// </summary>
        public ServiceConfiguration ServiceConfiguration
        {
            get { return _config; }
            set { _config = value; }
        }

        #endregion

        #region Public Methods

        #region GetUser
        /// <summary>
        /// Method to retrieve details of a user.
        /// </summary>
        /// <returns>A User instance</returns>
        [Method("GetUserDetails", MethodType.Read, "Get User Details", "Gets the details for a specified user", new string[] { "FQN" },
            new string[] { "FQN" },
            new string[] { "FQN", "UserName", "Name", "Description", "Email", "Manager", "SipAccount", "ObjectSID", "DisplayName" })]
        public User GetUser()
        {
            // Checks run in this order: null gives NullReferenceException, empty gives
            // ArgumentException, and a value without a colon gives FormatException. A value such
            // as "label:name" passes all three. The messages come from the Resources class.
            if (FQN == null)
            {
                throw new NullReferenceException(Resources.exFQNNull);
            }

            if (FQN == string.Empty)
            {
                throw new ArgumentException(Resources.exFQNEmpty);
            }

            if (!FQN.Contains(":"))
            {
                throw new FormatException(Resources.exFQNFormat);
            }

            // The result is created before the lookup. When no identity matches, the caller gets a
            // User whose properties are all null rather than a null reference. GetUsersByNames
            // relies on that null FQN to skip names that do not resolve.
            User user = new User();

            try
            {
                // The FQN string is turned into an FQName by the security manager and then
                // resolved as a User identity. A null identity leaves the result empty rather than
                // raising an error.
                FQName fqname = URMService.SecurityManager.GetFullyQualifiedName(FQN);

                ICachedIdentity cachedIdentity = URMService.IdentityService.GetIdentityFromName(fqname, IdentityType.User, null);
                if (cachedIdentity != null)
                {
                    user.FQN = cachedIdentity.FullyQualifiedName.FQN;
                    user.UserName = cachedIdentity.FullyQualifiedName.FullName;
                    // Each property is copied only when its key is present and its value is not
                    // null; otherwise it stays null. GetUserProperties behaves differently: it
                    // stores an empty string when the key is present but the value is null.
                    if (cachedIdentity.Properties.ContainsKey("Name") && cachedIdentity.Properties["Name"] != null)
                    {
                        user.Name = cachedIdentity.Properties["Name"].ToString();
                    }
                    if (cachedIdentity.Properties.ContainsKey("Description") && cachedIdentity.Properties["Description"] != null)
                    {
                        user.Description = cachedIdentity.Properties["Description"].ToString();
                    }
                    if (cachedIdentity.Properties.ContainsKey("Email") && cachedIdentity.Properties["Email"] != null)
                    {
                        user.Email = cachedIdentity.Properties["Email"].ToString();
                    }
                    if (cachedIdentity.Properties.ContainsKey("Manager") && cachedIdentity.Properties["Manager"] != null)
                    {
                        user.Manager = cachedIdentity.Properties["Manager"].ToString();
                    }
                    if (cachedIdentity.Properties.ContainsKey("SipAccount") && cachedIdentity.Properties["SipAccount"] != null)
                    {
                        user.SipAccount = cachedIdentity.Properties["SipAccount"].ToString();
                    }
                    if (cachedIdentity.Properties.ContainsKey("ObjectSID") && cachedIdentity.Properties["ObjectSID"] != null)
                    {
                        user.ObjectSID = cachedIdentity.Properties["ObjectSID"].ToString();
                    }
                    if (cachedIdentity.Properties.ContainsKey("DisplayName") && cachedIdentity.Properties["DisplayName"] != null)
                    {
                        user.DisplayName = cachedIdentity.Properties["DisplayName"].ToString();
                    }
                }
            }
            catch (Exception)
            {
                // Rethrows the same exception with its original stack trace, so failures in name
                // resolution or lookup reach the caller unchanged.
                throw;
            }
            return user;
        }

        /// <summary>
        /// Strips quote marks from a filter value but keeps a leading or trailing * wildcard.
        /// "N'Smith'" loses the N' prefix and then the trailing quote, giving "Smith". "*'abc'*"
        /// becomes "*abc'*" and then "*abc*". "*N'abc'*" also ends as "*abc*". The argument must
        /// not be null, since StartsWith is called on it directly.
        /// </summary>
        private string RemoveAppos(string filter)
        {
            if (filter.StartsWith("N'"))
            {
                filter = filter.Remove(0, 2);
            }
            else if (filter.StartsWith("*N'"))
            {
                filter = filter.Remove(1, 2);
            }
            else if (filter.StartsWith("'"))
            {
                filter = filter.Remove(0, 1);
            }
            else if (filter.StartsWith("*'"))
            {
                filter = filter.Remove(1, 1);
            }

            // The trailing check runs whether or not a leading prefix matched, so "abc'" becomes
            // "abc". A value without quotes, such as "abc*", is returned unchanged.
            if (filter.EndsWith("'"))
            {
                filter = filter.Remove(filter.Length - 1);
            }
            else if (filter.EndsWith("'*"))
            {
                filter = filter.Remove(filter.Length - 2, 1);
            }
            return filter;
        }
        #endregion
        #region GetUsers

        /// <summary>
        /// Method to retrieve users.
        /// </summary>
        /// <param name="labelName">The name of the label</param>
        /// <returns>An array of User objects</returns>
        [Method("GetUsers", MethodType.List, "Get Users", "Gets a list of users", new string[] { },
        new string[] { "Name", "Description", "Email", "Manager", "DisplayName" },
        new string[] { "FQN", "UserName", "Name", "Description", "Email", "Manager", "SipAccount", "ObjectSID", "DisplayName" })]
        public User[] GetUsers([Parameter("labelName", SoType.Text, "Label Name", "Name of the label the user belongs")] string labelName)
        {


            // A null or empty labelName throws NullReferenceException before any search runs.
            // Because of this check, the Label entry added further down is set on every pass.
            if (string.IsNullOrEmpty(labelName))
            {
                throw new NullReferenceException("Method Get Users requires a label name property and cannot be null or an empty string.");
            }

            // Filter criteria are read from the filter of the first method on the current service
            // object. GetFilterCollection yields one dictionary of property name to value per
            // group. The loop below runs one search per group and merges all results. With no
            // groups, the method returns an empty array.
            URMFilter filter = new URMFilter(URMService.CurrentServiceObject.Methods[0].Filter);

            // Sorted by FQN with the default string comparer. The returned array is therefore
            // ordered by FQN and holds each FQN once across all groups.
            SortedDictionary<string, User> dictUsers = new SortedDictionary<string, User>();
            // Snapshot the caller's inputs once. ResetProperties at the top of each group restores
            // them, so values parsed for one group do not carry into the next.
            this.SetProperties();
            foreach (Dictionary<string, string> filterCollection in filter.GetFilterCollection().Values)
            {
                this.ResetProperties();
                foreach (KeyValuePair<string, string> item in filterCollection)
                {
                    switch (item.Key)
                    {
                        case "Name":
                            // Filter values can arrive wrapped in quotes, optionally with an N
                            // prefix or a * wildcard. RemoveAppos strips the quotes and keeps the
                            // wildcard. Keys not listed in this switch, such as ObjectSID, are
                            // ignored.
                            this.Name = RemoveAppos(item.Value);
                            break;
                        case "Description":
                            this.Description = RemoveAppos(item.Value);
                            break;
                        case "Email":
                            this.Email = RemoveAppos(item.Value);
                            break;
                        case "Manager":
                            this.Manager = RemoveAppos(item.Value);
                            break;
                        case "SipAccount":
                            this.SipAccount = RemoveAppos(item.Value);
                            break;
                        case "DisplayName":
                            this.DisplayName = RemoveAppos(item.Value);
                            break;
                        case "FQN":
                            this.FQN = RemoveAppos(item.Value);
                            break;
                    }
                }

                ICollection<ICachedIdentity> Identities = null;


                // Empty strings are passed to the identity service as null. A property that is
                // already null is also passed as null.
                Dictionary<string, object> properties = new Dictionary<string, object>();
                properties.Add("Name", Name == string.Empty ? null : Name);
                properties.Add("Description",  Description == string.Empty ? null : Description);
                properties.Add("Email",  Email == string.Empty ? null : Email);
                properties.Add("Manager",  Manager== string.Empty ? null : Manager);
                properties.Add("SipAccount", SipAccount == string.Empty ? null : SipAccount);
                properties.Add("DisplayName", DisplayName == string.Empty ? null : DisplayName);
                // FQN is sent as a search property only when resolving is disabled on the identity
                // service.
                if (!URMService.IdentityService.ResolvingEnabled)
                {
                    properties.Add("FQN", FQN == string.Empty ? null : FQN);
                }

                // Adds every user property the label defines, with a null value, unless the key is
                // already present. The search dictionary therefore carries the label's full
                // property set.
                this.AddNonStandardProperties(properties, URMService.IdentityService.QueryUserProperties(labelName));

                if (!string.IsNullOrEmpty(labelName))
                    properties["Label"] = labelName;

                string find = null;

                // The optional FindUsersDefaultFilter setting is a semicolon-separated list of
                // key=value pairs, parsed by GetDefaultFilterStuff. With no setting the parsed
                // dictionary is empty, and the plain property search in the else branch runs.
                if (_config["FindUsersDefaultFilter"] != null)
                    find = _config["FindUsersDefaultFilter"].ToString();

                Dictionary<string, string> dictDefaults = GetDefaultFilterStuff(find);
                if (dictDefaults.Count > 0)
                {
                    string groupName = null;
                    // Key lookup is case-sensitive, so only a lowercase "groupname" key is
                    // recognised. A value of "null", in any letter case, means no group.
                    if (dictDefaults.ContainsKey("groupname"))
                    {
                        groupName = dictDefaults["groupname"].ToString();
                        if (groupName.ToLower() == "null")
                            groupName = null;
                    }

                    // A size of "-1", the default, means no row limit is applied.
                    string size = "-1";
                    if (dictDefaults.ContainsKey("size"))
                        size = dictDefaults["size"].ToString();


                    // With a group configured, the rows are the recursive members of that group
                    // within the label, and the search properties built above are not used. If the
                    // group is not found, Identities stays null and this group adds no users.
                    if (groupName != null)
                    {
                        ICachedIdentity idGroup = URMService.IdentityService.GetIdentityFromName(URMService.SecurityManager.GetFullyQualifiedName(labelName, groupName), IdentityType.Group, null);
                        if (idGroup != null)
                        {
                            Identities = URMService.IdentityService.GetIdentityMembers(idGroup, IdentitySearchOptions.RecursiveMembers);
                        }

                    }
                    else
                    {
                        // A size such as "50" sets RowCount to 50 and PageNumber to 1 on the
                        // search. int.Parse throws FormatException on a non-numeric size.
                        if (size != "-1")
                        {
                            properties["RowCount"] = int.Parse(size);
                            properties["PageNumber"] = 1;
                        }

                        Identities = URMService.IdentityService.FindIdentities(properties, IdentitySearchOptions.RecursiveGroups);
                    }
                }
                else
                {
                    Identities = URMService.IdentityService.FindIdentities(properties, IdentitySearchOptions.RecursiveGroups);
                }

                // totalCount holds the row limit when RowCount was set. Otherwise it stays 0,
                // rowCount is false, and no limit applies.
                bool rowCount = properties.ContainsKey("RowCount");
                int totalCount = 0;
                if(rowCount)
                    int.TryParse(Convert.ToString(properties["RowCount"]), out totalCount);
                
                
                if (Identities != null)
                {
                    // Only members of type User become rows; other identity types in the result
                    // are skipped. Properties are copied under the same rule as GetUser, leaving
                    // absent or null values as null.
                    foreach (ICachedIdentity id in Identities)
                    {
                        if (id.Type == IdentityType.User)
                        {
                            User user = new User();
                            user.FQN = id.FullyQualifiedName.FQN;
                            user.UserName = id.FullyQualifiedName.FullName;
                            if (id.Properties.ContainsKey("Name") && id.Properties["Name"] != null)
                            {
                                user.Name = id.Properties["Name"].ToString();
                            }
                            if (id.Properties.ContainsKey("Description") && id.Properties["Description"] != null)
                            {
                                user.Description = id.Properties["Description"].ToString();
                            }
                            if (id.Properties.ContainsKey("Email") && id.Properties["Email"] != null)
                            {
                                user.Email = id.Properties["Email"].ToString();
                            }
                            if (id.Properties.ContainsKey("Manager") && id.Properties["Manager"] != null)
                            {
                                user.Manager = id.Properties["Manager"].ToString();
                            }
                            if (id.Properties.ContainsKey("SipAccount") && id.Properties["SipAccount"] != null)
                            {
                                user.SipAccount = id.Properties["SipAccount"].ToString();
                            }
                            if (id.Properties.ContainsKey("ObjectSID") && id.Properties["ObjectSID"] != null)
                            {
                                user.ObjectSID = id.Properties["ObjectSID"].ToString();
                            }
                            if (id.Properties.ContainsKey("DisplayName") && id.Properties["DisplayName"] != null)
                            {
                                user.DisplayName = id.Properties["DisplayName"].ToString();
                            }
                            if (!dictUsers.ContainsKey(user.FQN))
                                dictUsers.Add(user.FQN, user);

                            // dictUsers spans all filter groups, so this check compares the
                            // running total across groups, not this group's own count. With
                            // size=50, the loop stops once the 50th distinct user is added. A
                            // repeated FQN is not added and does not raise the count.
                            if (rowCount && dictUsers.Count == totalCount)
                                break;
                        }
                    }
                }
            }

            // Copies the values, in FQN order, into a new array.
            return new List<User>(dictUsers.Values).ToArray();
        }

        /// <summary>
        /// Splits the setting on ';', then splits each part that contains '=' on '='.
        /// "groupname=Sales;size=50" gives groupname=Sales and size=50. Parts without '=' are
        /// skipped, and "a=b=c" stores key a with value b. Keys keep their case. Null or empty
        /// input returns an empty dictionary.
        /// </summary>
        private Dictionary<string, string> GetDefaultFilterStuff(string defaultFilter)
        {
            Dictionary<string, string> stuff = new Dictionary<string, string>();

            try
            {
                if (!String.IsNullOrEmpty(defaultFilter))
                {
                    string[] find = defaultFilter.Split(';');

                    for (int i = 0; i < find.Length; i++)
                    {
                        if (find[i].Contains("="))
                        {
                            string[] p = find[i].Split('=');
                            stuff.Add(p[0], p[1]);
                        }
                    }
                }
            }
            catch
            {
                // This block runs when parsing throws, for example on a repeated key. It adds the
                // entries that mean no group and no row limit.
                stuff.Add("groupname", "null");
                stuff.Add("size", "-1");
            }
            return stuff;
        }

        #endregion
        #region GetUsersByNames
        /// <summary>
        /// Method to retrieve a list of users by name.
        /// </summary>
        /// <param name="userNames">The list of users</param>
        /// <returns>An array of User objects</returns>
        [Method("GetUsersByNames", MethodType.List, "Get Users By Names", "Get Users by List of fqn names.", new string[] { },
        new string[] { },
        new string[] { "FQN", "Name", "Description", "Email", "Manager", "SipAccount", "ObjectSID", "DisplayName" })]
        public User[] GetUsersByNames([Parameter("userNames", SoType.Memo, "UserNames", "List of user names to be returned.")] string userNames)
        {
            // The list is required: null or empty throws NullReferenceException before any lookup.
            if (string.IsNullOrEmpty(userNames))
            {
                throw new NullReferenceException("Method Get Users By Names requires user name list parameter and cannot be null or empty.");
            }

            URMFilter filter = new URMFilter(URMService.CurrentServiceObject.Methods[0].Filter);

            // A plain Dictionary keyed by FQN, so duplicate names give one row. Unlike GetUsers,
            // no sorting is applied.
            Dictionary<string, User> dictUsers = new Dictionary<string, User>();
            this.SetProperties();
            foreach (Dictionary<string, string> filterCollection in filter.GetFilterCollection().Values)
            {
                this.ResetProperties();
                foreach (KeyValuePair<string, string> item in filterCollection)
                {
                    switch (item.Key)
                    {
                        case "Name":
                            this.Name = item.Value;
                            break;
                        case "Description":
                            this.Description = item.Value;
                            break;
                        case "Email":
                            this.Email = item.Value;
                            break;
                        case "Manager":
                            this.Manager = item.Value;
                            break;
                        case "SipAccount":
                            this.SipAccount = item.Value;
                            break;
                        case "FQN":
                            this.FQN = item.Value;
                            break;
                    }
                }

                // The XML is parsed once per filter group. The expected shape is a root element
                // whose child elements each hold one FQN, for example
                // "<values><value>label:a</value><value>label:b</value></values>".
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.DisableDtdProcessing();
                using (StringReader reader = new StringReader(userNames))
                {
                    using (XmlReader xmlReader = XmlReader.Create(reader, settings))
                    {
                        XPathDocument xmlDoc = new XPathDocument(xmlReader);
                        XPathNavigator xmlNav = xmlDoc.CreateNavigator();
                        // Moves from the document node to the root element, so SelectChildren
                        // lists that element's children.
                        xmlNav.MoveToFirstChild();
                        foreach (XPathNavigator nav in xmlNav.SelectChildren(XPathNodeType.Element))
                        {
                            // The name is handed to GetUser through the instance FQN property,
                            // which GetUser reads. InnerXml is the element's inner markup, so
                            // escaped characters reach GetUser still escaped. An empty or
                            // colon-less entry makes GetUser throw, which ends the whole call.
                            FQN = nav.InnerXml;
                            User user = GetUser();
                            if (user != null)
                            {
                                // GetUser never returns null here, but it leaves FQN null when a
                                // name does not resolve. This check drops such names and any
                                // repeats.
                                if(user.FQN != null && !dictUsers.ContainsKey(user.FQN))
                                    dictUsers.Add(user.FQN, user);
                            }
                        }
                    }
                }
            }

            return new List<User>(dictUsers.Values).ToArray();
        }
        #endregion
        #region FindGroupUsers

        /// <summary>
        /// Method to find the users of a group
        /// </summary>
        /// <param name="groupName">The name of the group</param>
        /// <param name="labelName">The name of the label</param>
        /// <returns>An array of User objects</returns>
        [Method("FindGroupUsers", MethodType.List, "Find Group Users ", "Find all users for the specified group", new string[] { },
        new string[] { "Name", "Description", "Email", "Manager" },
        new string[] { "FQN", "UserName", "Name", "Description", "Email", "Manager", "SipAccount", "ObjectSID", "DisplayName" })]
        public User[] FindGroupUsers([Parameter("groupName", SoType.Text, "Group name", "The name of the Group to use")] string groupName, [Parameter("labelName", SoType.Text, "LabelName", "Name of the label the user and group name belongs to")] string labelName)
        {
            // As in GetUsers, one pass runs per filter group from the first method's filter, and
            // results are merged by FQN.
            URMFilter filter = new URMFilter(URMService.CurrentServiceObject.Methods[0].Filter);

            Dictionary<string, User> dictUsers = new Dictionary<string, User>();
            this.SetProperties();
            foreach (Dictionary<string, string> filterCollection in filter.GetFilterCollection().Values)
            {
                this.ResetProperties();
                foreach (KeyValuePair<string, string> item in filterCollection)
                {
                    switch (item.Key)
                    {
                        case "Name":
                            this.Name = item.Value;
                            break;
                        case "Description":
                            this.Description = item.Value;
                            break;
                        case "Email":
                            this.Email = item.Value;
                            break;
                        case "Manager":
                            this.Manager = item.Value;
                            break;
                    }
                }


                Dictionary<string, object> properties = new Dictionary<string, object>();
                properties.Add("Name",Name == string.Empty ? null : Name);
                properties.Add("Description", Description == string.Empty ? null : Description);
                properties.Add("Email", Email == string.Empty ? null : Email);
                properties.Add("Manager", Manager == string.Empty ? null : Manager);
                // An empty label falls back to the default security label. labelName is
                // reassigned, so the fallback also holds for later filter groups.
                if (string.IsNullOrEmpty(labelName))
                {
                    labelName = URMService.SecurityManager.GetDefaultSecurityLabel();
                }
                this.AddNonStandardProperties(properties, URMService.IdentityService.QueryUserProperties(labelName));

                // A null group name is treated like an empty one. In both cases no lookup runs and
                // the group contributes no rows.
                if (groupName == null)
                   groupName = string.Empty;

                ICollection<ICachedIdentity> Identities = null; 
                if (!string.IsNullOrEmpty(groupName))
                { 
                    // Resolves the group within the label and collects its members recursively. A
                    // group that is not found leaves Identities null, and this pass adds nothing.
                    ICachedIdentity idGroup = URMService.IdentityService.GetIdentityFromName(URMService.SecurityManager.GetFullyQualifiedName(labelName, groupName), IdentityType.Group, null);
                    if (idGroup != null)
                    {
                        Identities = URMService.IdentityService.GetIdentityMembers(idGroup, IdentitySearchOptions.RecursiveMembers);
                    }
                    
                }

                if (Identities != null)
                {
                    foreach (ICachedIdentity id in Identities)
                    {
                        // Only User members become rows. Properties are copied under GetUser's
                        // rule, leaving absent or null values as null.
                        if (id.Type == IdentityType.User)
                        {
                            User user = new User();
                            user.FQN = id.FullyQualifiedName.FQN;
                            user.UserName = id.FullyQualifiedName.FullName;
                            if (id.Properties.ContainsKey("Name") && id.Properties["Name"] != null)
                            {
                                user.Name = id.Properties["Name"].ToString();
                            }
                            if (id.Properties.ContainsKey("Description") && id.Properties["Description"] != null)
                            {
                                user.Description = id.Properties["Description"].ToString();
                            }
                            if (id.Properties.ContainsKey("Email") && id.Properties["Email"] != null)
                            {
                                user.Email = id.Properties["Email"].ToString();
                            }
                            if (id.Properties.ContainsKey("Manager") && id.Properties["Manager"] != null)
                            {
                                user.Manager = id.Properties["Manager"].ToString();
                            }
                            if (id.Properties.ContainsKey("SipAccount") && id.Properties["SipAccount"] != null)
                            {
                                user.SipAccount = id.Properties["SipAccount"].ToString();
                            }
                            if (id.Properties.ContainsKey("ObjectSID") && id.Properties["ObjectSID"] != null)
                            {
                                user.ObjectSID = id.Properties["ObjectSID"].ToString();
                            }
                            if (id.Properties.ContainsKey("DisplayName") && id.Properties["DisplayName"] != null)
                            {
                                user.DisplayName = id.Properties["DisplayName"].ToString();
                            }
                            // The first member seen with a given FQN wins. Repeats, for example
                            // through nested groups, are dropped.
                            if (!dictUsers.ContainsKey(user.FQN))
                                dictUsers.Add(user.FQN, user);
                        }
                    }
                }
            }

            return new List<User>(dictUsers.Values).ToArray();
        }

        #endregion
        #region GetRoleUsers

        /// <summary>
        /// Method used to retrieve the users for a role.
        /// </summary>
        /// <param name="roleName">The name of the role</param>
        /// <returns>An array of User objects</returns>
        [Method("GetRoleUsers", MethodType.List, "Get Role Users", "Gets a list of users for a given Role name", new string[] { },
            new string[] { },
            new string[] { "FQN", "UserName", "Name", "Description", "Email", "Manager", "SipAccount", "ObjectSID", "DisplayName" })]
        public User[] GetRoleUsers([Parameter("roleName", SoType.Text, "Role Name", "Name of the Role")] string roleName)
        {
            // Same filter-group pattern as the other list methods. The role lookup below does not
            // depend on the parsed values, so each group repeats the same role lookup.
            URMFilter filter = new URMFilter(URMService.CurrentServiceObject.Methods[0].Filter);
            Dictionary<string, User> dictUsers = new Dictionary<string, User>();
            this.SetProperties();
            foreach (Dictionary<string, string> filterCollection in filter.GetFilterCollection().Values)
            {
                this.ResetProperties();
                foreach (KeyValuePair<string, string> item in filterCollection)
                {
                    switch (item.Key)
                    {
                        case "FQN":
                            FQN = item.Value;
                            break;
                        case "Name":
                            Name = item.Value;
                            break;

                        case "Description":
                            Description = item.Value;
                            break;

                        case "Email":
                            Email = item.Value;
                            break;

                        case "Manager":
                            Manager = item.Value;
                            break;

                        case "SipAccount":
                            SipAccount = item.Value;
                            break;
                    }
                }

                // The role name is wrapped directly in an FQName rather than resolved through the
                // security manager, unlike the user and group lookups.
                ICachedIdentity idRole = URMService.IdentityService.GetIdentityFromName(new FQName(roleName), IdentityType.Role, null);
                // Recursive members of the role. As in GetUsers, only users become rows.
                ICollection<ICachedIdentity> Identities = URMService.IdentityService.GetIdentityMembers(idRole, IdentitySearchOptions.RecursiveMembers);

                if (Identities != null)
                {
                    foreach (ICachedIdentity id in Identities)
                    {
                        if (id.Type != IdentityType.User)
                            continue;
                        User user = new User();
                        user.FQN = id.FullyQualifiedName.FQN;
                        user.UserName = id.FullyQualifiedName.FullName;
                        // Unlike the inline copies in GetUser and GetUsers, GetUserProperties
                        // stores an empty string for a present but null value. Role rows can
                        // therefore show empty strings where other methods return null.
                        GetUserProperties(user, id.Properties);
                        // Keyed by FQN: a member met more than once gives one row, the
                        // first one met.
                        if (!dictUsers.ContainsKey(user.FQN))
                            dictUsers.Add(user.FQN, user);
                    }
                }
            }

            // Not sorted. GetRoleUserNames, GetRoleUserNameList and GetRolesUsers all build on
            // this array.
            return new List<User>(dictUsers.Values).ToArray();
        }
        #endregion

        #region GetRoleUserNames
        /// <summary>
        /// Method to return the usernames for a given Role
        /// </summary>
        /// <param name="roleName">The name of the role</param>
        /// <returns>A User object</returns>
        [Method("GetRoleUserNames", MethodType.Read, "Get Role User Names", "Gets a multivalue name list of users for a role", new string[] { },
        new string[] { },
        new string[] { "UserNameList" })]
        public User GetRoleUserNames([Parameter("roleName", SoType.Text, "Role Name", "Name of the Role")] string roleName)
        {
            User user = new User();
            User[] users = GetRoleUsers(roleName);
            // Builds the multivalue form. Two users with FQNs a and b give
            // "<values><value>a</value><value>b</value></values>", and a role with no users gives
            // "<values></values>". Only UserNameList is set on the returned User.
            StringBuilder list = new StringBuilder();

            if (users != null)
            {
                list.Append("<values>");
                foreach (User user1 in users)
                {
                    list.Append("<value>");
                    list.Append(user1.FQN);
                    list.Append("</value>");
                }
                list.Append("</values>");
            }

            user.UserNameList = list.ToString();

            return user;
        }
        #endregion

        #region GetRolesUsers
        /// <summary>
        /// Method to retrieve role users from a list of role names.
        /// </summary>
        /// <param name="roleNames">The list of roles</param>
        /// <returns>An array of User objects</returns>
        [Method("GetRolesUsers", MethodType.List, "Get Roles Users", "Gets users for a list of role names.", new string[] { },
        new string[] { },
        new string[] { "FQN", "UserName", "Name", "Description", "Email", "Manager", "SipAccount", "ObjectSID", "DisplayName" })]
        public User[] GetRolesUsers([Parameter("roleNames", SoType.Memo, "Role Names", "List of role names to retrieve users for")] string roleNames)
        {

            // The role list is required: null or empty throws NullReferenceException before any
            // lookup.
            if (string.IsNullOrEmpty(roleNames))
            {
                throw new NullReferenceException("Method Get Users By Names requires user name list parameter and cannot be null or empty.");
            }

            URMFilter filter = new URMFilter(URMService.CurrentServiceObject.Methods[0].Filter);

            // Merges users across all listed roles and filter groups by FQN; the order is not
            // sorted.
            Dictionary<string, User> dictUsers = new Dictionary<string, User>();
            this.SetProperties();
            foreach (Dictionary<string, string> filterCollection in filter.GetFilterCollection().Values)
            {
                this.ResetProperties();
                foreach (KeyValuePair<string, string> item in filterCollection)
                {
                    switch (item.Key)
                    {
                        case "FQN":
                            FQN = item.Value;
                            break;
                        case "Name":
                            Name = item.Value;
                            break;

                        case "Description":
                            Description = item.Value;
                            break;

                        case "Email":
                            Email = item.Value;
                            break;

                        case "Manager":
                            Manager = item.Value;
                            break;

                        case "SipAccount":
                            SipAccount = item.Value;
                            break;

                    }
                }

                // Same XML shape as GetUsersByNames, but each child element holds a role name that
                // is passed to GetRoleUsers.
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.DisableDtdProcessing();
                using (StringReader reader = new StringReader(roleNames))
                {
                    using (XmlReader xmlReader = XmlReader.Create(reader, settings))
                    {
                        XPathDocument xmlDoc = new XPathDocument(xmlReader);
                        XPathNavigator xmlNav = xmlDoc.CreateNavigator();
                        xmlNav.MoveToFirstChild();
                        foreach (XPathNavigator nav in xmlNav.SelectChildren(XPathNodeType.Element))
                        {
                            // GetRoleUsers runs on this same instance and calls SetProperties and
                            // ResetProperties itself. It therefore replaces the snapshot fields
                            // with the property values current at this point.
                            User[] users = GetRoleUsers(nav.InnerXml);
                            for (int j = 0; j < users.Length; j++)
                            {
                                // Keyed by FQN, so a user found in several roles
                                // gives one row, the first one seen.
                                if (!dictUsers.ContainsKey(users[j].FQN))
                                    dictUsers.Add(users[j].FQN, users[j]);
                            }
                        }
                    }
                }
            }

            return new List<User>(dictUsers.Values).ToArray();
        }

        #endregion

        #region GetRoleUserNamesMultiValue

        /// <summary>
        /// Method to return the usernames from a given role in a multivalue list
        /// </summary>
        /// <param name="roleName">The name of the role</param>
        /// <returns>User object</returns>
        [Method("GetRoleUserNamesMultiValue", MethodType.Read, "Get Role User Names MultiValue", "", new string[] { },
        new string[] { },
        new string[] { "UserNameList" })]
        public User GetRoleUserNameList([Parameter("roleName", SoType.Text, "Role Name", "Name of the Role")] string roleName)
        {
            User user = new User();

            // Produces the same string as GetRoleUserNames, for example
            // "<values><value>a</value></values>" for one user. It is published under the method
            // name GetRoleUserNamesMultiValue.
            StringBuilder list = new StringBuilder();
            list.Append("<values>");
            foreach (User uit in GetRoleUsers(roleName))
            {
                list.Append("<value>");
                list.Append(uit.FQN);
                list.Append("</value>");
            }
            list.Append("</values>");
            user.UserNameList = list.ToString();

            return user;
        }
        #endregion
        #endregion

        #region Private Methods

        /// <summary>
        /// Adds each key from the label's user properties that the search dictionary lacks, with a
        /// null value; existing entries keep their values. With label properties Name and
        /// Department and a dictionary holding Name, only Department is added, as null.
        /// </summary>
        private void AddNonStandardProperties(Dictionary<string, object> properties, IDictionary<string, object> labelUserProperties)
        {
            foreach (string key in labelUserProperties.Keys)
            {
                if (!properties.ContainsKey(key))
                {
                    properties.Add(key, null);
                }
            }
        }

        /// <summary>
        /// Copies the standard user properties from an identity's property bag onto the row. A
        /// present key with a null value becomes an empty string, while a missing key leaves the
        /// property untouched. Only GetRoleUsers uses this helper.
        /// </summary>
        private static void GetUserProperties(User user, IDictionary<string, object> properties)
        {
            if (properties.ContainsKey("Name"))
            {
                user.Name = properties["Name"] != null ? properties["Name"].ToString() : String.Empty;
            }

            if (properties.ContainsKey("Description"))
            {
                user.Description = properties["Description"] != null ? properties["Description"].ToString() : String.Empty;
            }

            if (properties.ContainsKey("Email"))
            {
                user.Email = properties["Email"] != null ? properties["Email"].ToString() : String.Empty;
            }

            if (properties.ContainsKey("Manager"))
            {
                user.Manager = properties["Manager"] != null ? properties["Manager"].ToString() : String.Empty;
            }

            if (properties.ContainsKey("SipAccount"))
            {
                user.SipAccount = properties["SipAccount"] != null ? properties["SipAccount"].ToString() : String.Empty;
            }

            if (properties.ContainsKey("ObjectSID"))
            {
                user.ObjectSID = properties["ObjectSID"] != null ? properties["ObjectSID"].ToString() : String.Empty;
            }

            if (properties.ContainsKey("DisplayName"))
            {
                user.DisplayName = properties["DisplayName"] != null ? properties["DisplayName"].ToString() : String.Empty;
            }
        }

        /// <summary>
        /// Restores every input property from the snapshot, including UserName and UserNameList,
        /// which the filter switches never set.
        /// </summary>
        private void ResetProperties()
        {
            FQN = _fqn;
            UserName = _userName;
            Name = _name;
            Description = _description;
            Email = _email;
            Manager = _manager;
            SipAccount = _sipAccount;
            UserNameList = _userNameList;
            ObjectSID = _objectSid;
            DisplayName = _displayName;
        }

        /// <summary>
        /// Must run before the first ResetProperties in a call. Otherwise ResetProperties copies
        /// back whatever the fields last held, which on a fresh instance is empty strings.
        /// </summary>
        private void SetProperties()
        {
            _fqn = FQN;
            _userName = UserName;
            _name = Name;
            _description = Description;
            _email = Email;
            _manager = Manager;
            _sipAccount = SipAccount;
            _userNameList = UserNameList;
            _objectSid = ObjectSID;
            _displayName = DisplayName;
        }

        #endregion
    }
}
