/*
 * Exposes Active Directory groups as a service object: reading one group by account name, listing
 * the groups that match a fixed group-type filter plus an optional extra filter, and listing the
 * groups a user belongs to. Lookups by name first search the subtree under the configured RootDSE
 * for distinguished names. Each name is then bound through GetGroupOnUniqueName, which rejects
 * entries whose object class is not group. Every new node gets this node's ServiceConfiguration
 * before its DistinguishedName is set, because later searches and domain lookups read RootDSE from
 * it. In the list methods, groups that fail to bind are silently left out.
 */
using System;
using System.Reflection;
using System.Collections;
using System.DirectoryServices;
using System.Collections.Generic;
using System.Security.Principal;
using SourceCode.SmartObjects.Services.ServiceSDK.Attributes;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.Providers.ADProviders.Resx;
using SourceCode.Providers.ADProviders.Filters;

namespace SourceCode.Providers.ADProviders
{
    /// <summary>
    /// This Group object is used to represent Active Directory Groups.
    /// </summary>
    [ServiceObject("Group", "Active Directory Group", "Group Object in Active Directory")]
    public class GroupNode : ActiveDirectoryNode
    {
        #region Public Members
        /// <summary>
        /// The {0} slot receives an account name that has already been escaped by
        /// GetGroupOnSAMAccountName.
        /// </summary>
        public static string GROUPSAMACCOUNTNAMEFORMAT = "(&(objectCategory=group)(sAMAccountName={0}))";
        /// <summary>
        /// Uses the bitwise OR matching rule 1.2.840.113556.1.4.804 on the group type
        /// </summary>
        public static string GROUPSFILTERFORMAT = "(|(&(grouptype:1.2.840.113556.1.4.804:=-2147483648)(name=Users){0})(&(grouptype:1.2.840.113556.1.4.804:=6){0}))";
        #endregion

        /// <summary>
        /// Raw filter text set by the caller; GetGroups turns it into an LDAP fragment and inserts
        /// it into both branches of GROUPSFILTERFORMAT.
        /// </summary>
        private string _filter;

        /// <summary>
        /// Default constructor
        /// </summary>
        public GroupNode()
        {

        }

        /// <summary>
        /// Get a specific Group, according to the SAMAccountName that has been supplied in a GroupNode that has instantiated this method.
        /// </summary>
        /// <returns></returns>
        public GroupNode GetGroupOnSAMAccountName()
        {
            // SAMAccountName never returns null, so an unset name arrives here as an empty string
            // and ends in the InvalidOperationException below.
            if (this.SAMAccountName != string.Empty)
            {
                // The value is escaped so that characters such as '*' or '(' match literally
                // instead of changing the filter; Search(string) scans the whole subtree under
                // RootDSE and returns distinguished names only.
                List<string> output = Search(string.Format(GROUPSAMACCOUNTNAMEFORMAT, EscapeFilterValue(SAMAccountName)));

                if (output.Count > 0)
                {
                    // If several entries share the account name, only the first match is used.
                    return GetGroupOnUniqueName(output[0]);
                }
                throw new IndexOutOfRangeException(ErrorMessages.NoGroupFoundError);
            }
            throw new InvalidOperationException(ErrorMessages.InvalidUserLoginNameError);
        }

        public GroupNode GetGroupOnUniqueName(string uniqueName)
        {
            if (uniqueName != null && uniqueName != string.Empty)
            {
                GroupNode gNode = new GroupNode();
                gNode.ServiceConfiguration = ServiceConfiguration;
                // Binding happens in the DistinguishedName setter, which loads objectClass, name
                // and sAMAccountName and throws InvalidOperationException if the entry cannot be
                // read.
                gNode.DistinguishedName = uniqueName;
                // The DomainName setter only stores a value while its field is empty, so this
                // copies this node's domain, which is first resolved from RootDSE if it is not yet
                // known.
                gNode.DomainName = DomainName;
                gNode.SAMAccountName = gNode.GetSinglePropertyAsString("sAMAccountName");
                // An entry that exists but is a user or a container is rejected here.
                if (gNode.ObjectClass == "group")
                {
                    return gNode;
                }

                throw new InvalidOperationException(ErrorMessages.GroupNameNotSpecifiedError);
            }

            throw new InvalidOperationException(ErrorMessages.InvalidGroupError);
        }

        #region Properties
        [Property("managedBy", SoType.Text, "Group Manager", "Manager for the current active directory user node")]
        public string GroupManagerByName
        {
            get
            {
                // Holds the manager's distinguished name, or an empty string when the attribute is
                // absent.
                string managedBy = GetSinglePropertyAsString("managedBy");
                if (managedBy != null && managedBy != string.Empty)
                {
                    UserNode uNode = new UserNode();
                    uNode.ServiceConfiguration = ServiceConfiguration;
                    // Throws if the referenced manager entry cannot be bound, so reading this
                    // property can fail.
                    uNode.DistinguishedName = managedBy;
                    managedBy = uNode.Name;
                }
                return managedBy;
            }
            // Writes are ignored; the value is always read from the directory.
            set { }
        }
        #endregion

        public string Filter
        {
            get { return _filter; }
            set { _filter = value; }
        }

        #region Service Methods
        [Method("GetGroupByName", MethodType.Read, "Group Details by Group Name", "Get Group Details, by specifying the Group Name.", new string[] { "sAMAccountName" }, new string[] { "sAMAccountName" }, new string[] { "name", "distinguishedName", "objectClass", "description", "managedBy", "sAMAccountName", "domainname" })]
        public GroupNode GetGroupByName()
        {
            return GetGroupOnSAMAccountName();
        }

        [Method("GetDomainUserGroups", MethodType.List, "Domain User Groups", "Get a list of Groups that this User belongs to, by specifying the User Domain Name eg. user.", new string[] { }, new string[] { }, new string[] { "name", "distinguishedName", "objectClass", "description", "managedBy", "sAMAccountName", "domainname" })]
        public List<GroupNode> GetDomainUserGroups([Parameter("userdomainname", SoType.Text, "User Domain Name", "User Domain Name that you would like to find the Groups for")] string userdomainname)
        {
            UserNode uNode = new UserNode();
            uNode.ServiceConfiguration = ServiceConfiguration;
            uNode.SAMAccountName = userdomainname;
            // GetUserOnSAMAccountName resolves the account name to a user node, and that node's
            // distinguished name is then used for the membership lookup.
            return GetUserGroups(uNode.GetUserOnSAMAccountName().DistinguishedName);            
        }

        /// <summary>
        /// Get all Active Directory Groups
        /// </summary>
        /// <returns></returns>
        [Method("GetGroups", MethodType.List, "AD Groups", "Get a list of all Groups in Active Directory.", new string[] { }, new string[] { }, new string[] { "name", "distinguishedName", "objectClass", "description", "managedBy", "sAMAccountName", "domainname" })]
        public List<GroupNode> GetGroups()
        {
            string filters = string.Empty;

            if (Filter != null && Filter != string.Empty)
            {
                LDAPFilter ldap = new LDAPFilter(Filter);
                // The fragment appears twice in GROUPSFILTERFORMAT, once in each branch; '=**' is
                // collapsed to '=*' so that a doubled wildcard becomes a plain presence test.
                filters = String.Format(GROUPSFILTERFORMAT, ((object)ldap).ToString().Replace("=**", "=*"));
            }
            else
            {
                // With no extra filter, both branches keep only their group-type tests.
                filters = String.Format(GROUPSFILTERFORMAT, string.Empty);
            }

            List<string> results = Search(filters);

            List<GroupNode> node = new List<GroupNode>();
            foreach (string item in results)
            {
                try
                {
                    // Entries that fail to bind or are not groups throw here and are left out of
                    // the result instead of aborting the whole list.
                    node.Add(GetGroupOnUniqueName(item));
                }
                catch { }
            }

            return node;
        }

        /// <summary>
        /// Provide the Distinguished Name of the user
        /// </summary>
        /// <param name="userDistinguishedName"></param>
        /// <returns></returns>
        [Method("GetUserGroups", MethodType.List, "User Groups", "Get a list of Groups that this User belongs to, by specifying the User Unique Name.", new string[] { }, new string[] { }, new string[] { "name", "distinguishedName", "objectClass", "description", "managedBy", "sAMAccountName", "domainname" })]
        public List<GroupNode> GetUserGroups([Parameter("userDistinguishedName", SoType.Text, "User Unique Name", "Unique name of the user which groups you would like to resolve")] string userDistinguishedName)
        {
            if (userDistinguishedName == null || userDistinguishedName == string.Empty)
            {
                throw new ArgumentException(ErrorMessages.UserUniqueNameNotSpecifiedError);
            }

            UserNode uNode = new UserNode();
            uNode.ServiceConfiguration = ServiceConfiguration;
            // Any value that contains 'dc=' in any letter case is treated as a distinguished name,
            // for example 'CN=Ann,DC=corp,DC=local'; anything else is taken as an account name and
            // resolved first.
            if (userDistinguishedName.ToLower().Contains("dc="))
            {
                uNode.DistinguishedName = userDistinguishedName;
            }
            else
            {
                uNode.SAMAccountName = userDistinguishedName;
                uNode.DistinguishedName = uNode.GetUserOnSAMAccountName().DistinguishedName;
            }

            // Rejects entries such as groups or containers that were passed in by distinguished
            // name.
            if (uNode.DirectoryEntry.SchemaClassName != "user")
            {
                throw new ApplicationException(ErrorMessages.InvalidUserError);
            }

            List<GroupNode> output = null;
            // A user with no memberOf values raises an exception rather than returning an empty
            // list.
            if (ActiveDirectoryNode.HasPropertyValue(uNode.DirectoryEntry, "memberOf"))
            {
                output = new List<GroupNode>();
                IEnumerator groups = ActiveDirectoryNode.GetProperty(uNode.DirectoryEntry, "memberOf");
                while (groups.MoveNext())
                {
                    try
                    {
                        GroupNode gNode = new GroupNode();
                        gNode.ServiceConfiguration = ServiceConfiguration;
                        // Each memberOf value is a group distinguished name; values that cannot be
                        // bound are skipped by the empty catch.
                        gNode.DistinguishedName = groups.Current.ToString();
                        output.Add(gNode);
                    }
                    catch { }
                }
            }
            else
            {
                throw new ApplicationException(string.Format(ErrorMessages.ActiveDirectoryAttributeNotFoundError, "memberOf"));
            }

            // The result is never null here, because the case with no memberOf attribute threw
            // above.
            return output;
        }        
        #endregion        
    }
}
