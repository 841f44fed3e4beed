/*
 * Exposes Active Directory groups as a SmartObject service object and runs the lookups behind it.
 * DescribeGroupObject builds the design-time description from GetProperties and GetMethods, and
 * GetMethods fills each method from helper switches keyed by method-name strings. At run time each
 * lookup creates a Common, gets a K2UserManager2 from InitAdum using this instance's _ldapPaths
 * and _domains, and runs a group search. It then copies Name, DisplayName and Description of every
 * result into a DataTable named "Groups". The lists must be set before any lookup runs, and
 * _raiseError decides whether empty input or results throw in GetGroupDetails and GetGroupsByUser.
 */
using System;
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.K2UMI;
using ADUM;
using System.DirectoryServices;
using System.Data;

namespace SourceCode.SmartObjects.Services.AD
{
    public class Group : IDisposable
    {
        #region private properties
        internal bool _resolveNestedGroups = false;
        /// <summary>
        /// LDAP paths handed to Common.InitAdum by every lookup method, together with _domains, to
        /// build the directory manager used for that one call.
        /// </summary>
        internal List<string> _ldapPaths = new List<string>();
        internal List<string> _domains = new List<string>();
        /// <summary>
        /// When true, GetGroupDetails throws if nothing is found and GetGroupsByUser throws on a
        /// missing or empty UserName; when false both return what they found, possibly an empty
        /// table.
        /// </summary>
        internal bool _raiseError = true;
        private const string FILTER_USER = "(&(objectClass=user)(objectCategory=person)(objectSid=*)(!samAccountType:1.2.840.113556.1.4.804:=3)(!userAccountControl:1.2.840.113556.1.4.804:=2))";
        /// <summary>
        /// Base LDAP filter for the three *WithQuery methods; they insert extra clauses just before
        /// its final ')', so the added clauses join the outer '&amp;' and narrow the group search.
        /// </summary>
        private const string FILTER_GROUP = "(&(objectCategory=group)(groupType:1.2.840.113556.1.4.804:=14))";
        private const string FILTER_SECURITY_GROUP = "(&(objectcategory=group)(groupType:1.2.840.113556.1.4.803:=2147483648))";
        #endregion

        #region public properties

        public string Name
        {
            get;
            set;
        }

        public string DisplayName
        {
            get;
            set;
        }

        public string Description
        {
            get;
            set;
        }
        #endregion

        #region public constructors
        public Group()
        {
        }

        /// <summary>
        /// Keeps the caller's list references, not copies, so later changes the caller makes to
        /// those lists change which directories this instance searches.
        /// </summary>
        public Group(List<string> ldapPaths, List<string> domains)
        {
            _ldapPaths = ldapPaths;
            _domains = domains;
        }

        public Group(string name, string displayName, string desc)
        {
            Name = name;
            DisplayName = displayName;
            Description = desc;
        }
        #endregion 

        #region internal/private functions


        /// <summary>
        /// Builds the service object description: typed "Group", active, holding the three
        /// properties and four methods, and added to a ServiceFolder named by the display-name
        /// resource.
        /// </summary>
        internal ServiceObject DescribeGroupObject()
        {
            // A fresh Group is used, so this instance's paths, domains and flags play no part in
            // the description.
            Group group = new Group();
            ServiceObject groupSO = new ServiceObject(Resources.ADGroupSO);

            ServiceFolder sf_groups = new ServiceFolder(Resources.ADGroupDisplayName);
            sf_groups.Add(groupSO);

            groupSO.Type = "Group";
            groupSO.Active = true;
            groupSO.MetaData.DisplayName = Resources.ADGroupDisplayName;
            groupSO.MetaData.Description = Resources.ADGroupDesc;
            // Properties and methods come from helpers whose names match the DataTable column
            // names filled by the lookups, so renaming one side means renaming the other.
            groupSO.Properties = group.GetProperties();
            groupSO.Methods = group.GetMethods();

            return groupSO;
        }

        /// <summary>
        /// Declares the three text properties that every returned row carries, in the same order as
        /// the DataTable columns built by the lookup methods.
        /// </summary>
        internal Properties GetProperties()
        {
            try
            {
                Properties properties = new Properties();

                //create user property
                properties.Create(new Property("Name", "System.String",
                                   SoType.Text,
                                   new MetaData("Name", "Group Name")));
                properties.Create(new Property("DisplayName", "System.String",
                                   SoType.Text,
                                   new MetaData("DisplayName", "Display Name")));
                properties.Create(new Property("Description", "System.String",
                                   SoType.Text,
                                   new MetaData("Description", "Description")));
                return properties;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Only "GetGroups" gets input properties (Name and Description); every other type falls
        /// through to null, so those methods declare no inputs.
        /// </summary>
        private InputProperties GetInputProperties(string type)
        {
            try
            {
                InputProperties inputProperties = new InputProperties();
                switch (type)
                {
                    case "GetGroups":
                        inputProperties.Add(new Property("Name", "System.String",
                              SoType.Text,
                              new MetaData("Name", "Group Name")));
                        inputProperties.Add(new Property("Description", "System.String",
                              SoType.Text,
                              new MetaData("Description", "Description")));
                        return inputProperties;
                }
                return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// All eight recognised type names return the same Name, DisplayName and Description trio;
        /// any other name returns null. GetMethods passes only the four names without "WithQuery".
        /// </summary>
        private ReturnProperties GetReturnProperties(string type)
        {
            try
            {
                ReturnProperties returnProperties = new ReturnProperties();
                switch (type)
                {
                    case "GetGroups":
                    case "GetGroupsWithQuery":
                        returnProperties.Add(new Property("Name", "System.String",
                              SoType.Text,
                              new MetaData("Name", "Group Name")));
                        returnProperties.Add(new Property("DisplayName", "System.String",
                              SoType.Text,
                              new MetaData("DisplayName", "Display Name")));
                        returnProperties.Add(new Property("Description", "System.String",
                               SoType.Text,
                               new MetaData("Description", "Description")));
                        return returnProperties;

                    case "GetGroupsByUser":
                    case "GetGroupsByUserWithQuery":
                        returnProperties.Add(new Property("Name", "System.String",
                              SoType.Text,
                              new MetaData("Name", "Group Name")));
                        returnProperties.Add(new Property("DisplayName", "System.String",
                              SoType.Text,
                              new MetaData("DisplayName", "Display Name")));
                        returnProperties.Add(new Property("Description", "System.String",
                               SoType.Text,
                               new MetaData("Description", "Description")));
                        return returnProperties;

                    case "GetGroupDetails":
                    case "GetGroupDetailsWithQuery":
                        returnProperties.Add(new Property("Name", "System.String",
                              SoType.Text,
                              new MetaData("Name", "Group Name")));
                        returnProperties.Add(new Property("DisplayName", "System.String",
                              SoType.Text,
                              new MetaData("DisplayName", "Display Name")));
                        returnProperties.Add(new Property("Description", "System.String",
                               SoType.Text,
                               new MetaData("Description", "Description")));
                        return returnProperties;

                    case "GetOrganizationalUnitGroups":
                    case "GetOrganizationalUnitGroupsWithQuery":
                        returnProperties.Add(new Property("Name", "System.String",
                              SoType.Text,
                              new MetaData("Name", "Group Name")));
                        returnProperties.Add(new Property("DisplayName", "System.String",
                              SoType.Text,
                              new MetaData("DisplayName", "Display Name")));
                        returnProperties.Add(new Property("Description", "System.String",
                               SoType.Text,
                               new MetaData("Description", "Description")));
                        return returnProperties;
                }
                return null;
            }
            catch (Exception ex)
            {                
                throw ex;
            }
        }

        /// <summary>
        /// Every type, listed in the switch or not, yields null, so no method registered by
        /// GetMethods declares required properties.
        /// </summary>
        private Validation GetRequiredProperties(string type)
        {
            try
            {
                RequiredProperties requiredProperties = new RequiredProperties();
                switch (type)
                {
                    case "GetGroupDetails":
                    case "GetGroupDetailsWithQuery":
                        return null;
                    case "GetGroupsByUser":
                    case "GetGroupsByUserWithQuery":
                        return null;
                }
                return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Registers four methods. Each helper is called with the method's own name, so these
        /// strings must match the helper switch cases exactly, or that helper returns null for the
        /// method.
        /// </summary>
        public Methods GetMethods()
        {
            Methods methods = new Methods();
            Method method;

            // GetMethodParameters has no case for "GetGroups", so this List method gets input
            // properties but null parameters.
            method = new Method("GetGroups",
                		MethodType.List,
                		new MetaData("GetGroups", "Displays a list of groups in AD"),
                		GetRequiredProperties("GetGroups"),
                		GetMethodParameters("GetGroups"),
                        GetInputProperties("GetGroups"),
                		GetReturnProperties("GetGroups"));

            methods.Create(method);

            method = new Method("GetGroupDetails",
                		MethodType.Read,
                		new MetaData("GetGroupDetails", "Displays details of a specified group"),
                		GetRequiredProperties("GetGroupDetails"),
                		GetMethodParameters("GetGroupDetails"),
                        GetInputProperties("GetGroupDetails"),
                		GetReturnProperties("GetGroupDetails"));

            methods.Create(method);

            method = new Method("GetGroupsByUser",
                            MethodType.List,
                            new MetaData("GetGroupsByUser", "Displays all groups a specified user belongs to."),
                            GetRequiredProperties("GetGroupsByUser"),
                            GetMethodParameters("GetGroupsByUser"),
                            GetInputProperties("GetGroupsByUser"),
                            GetReturnProperties("GetGroupsByUser"));

            methods.Create(method);

            method = new Method("GetOrganizationalUnitGroups",
                            MethodType.List,
                            new MetaData("GetOrganizationalUnitGroups", "Displays all groups within a specified Organizational Unit"),
                            GetRequiredProperties("GetOrganizationalUnitGroups"),
                            GetMethodParameters("GetOrganizationalUnitGroups"),
                            GetInputProperties("GetOrganizationalUnitGroups"),
                            GetReturnProperties("GetOrganizationalUnitGroups"));

            methods.Create(method);

            return methods;
        }

        /// <summary>
        /// Gives each method except GetGroups one text parameter naming what to look up. For
        /// example, "GetGroupsByUser" yields a single UserName parameter, matching the "UserName"
        /// key that GetGroupsByUser reads from its filter dictionary.
        /// </summary>
        private MethodParameters GetMethodParameters(string type)
        {
            MethodParameters parameters = new MethodParameters();
            switch (type)
            {
                case "GetGroupDetails":
                case "GetGroupDetailsWithQuery":
                    parameters.Create(new MethodParameter("GroupName", "System.String",
                                SoType.Text,
                                new MetaData("GroupName", "Group Name")));
                    break;
                case "GetGroupsByUser":
                case "GetGroupsByUserWithQuery":
                    parameters.Create(new MethodParameter("UserName", "System.String",
                                SoType.Text,
                                new MetaData("UserName", "User Name")));
                    break;
                case "GetOrganizationalUnitGroups":
                case "GetOrganizationalUnitGroupsWithQuery":
                    parameters.Create(new MethodParameter("OrganizationalUnitName", "System.String",
                                SoType.Text,
                                new MetaData("OrganizationalUnitName", "Organizational Unit Name")));
                    break;
                // Unknown types, "GetGroups" included, get null rather than an empty collection.
                default:
                    return null;
            }
            return parameters;
        }

        /// <summary>
        /// Searches security groups matching the mapped filter and returns one row per group; a
        /// null search result leaves an empty table that still has the three columns.
        /// </summary>
        public DataTable GetGroups(Dictionary<string, object> filter, bool useendswith, bool loadsearchproperties)
        {
            Common Common = new Common();
            K2UserManager2 adum = Common.InitAdum(_ldapPaths, _domains);
            // Both options are set before the mapping below, which receives adum.UseEndsWith as an
            // argument; reordering these lines would map the filter with the manager's prior
            // setting.
            adum.UseEndsWith = useendswith;
            adum.LoadSearchProperties = loadsearchproperties;
            IDictionary<string, object> adumFilter = Common.MapServicePropertiesToADUMProperties(filter, adum.UseEndsWith);
            IK2Groups k2groups = adum.FindSecurityGroups(null, adumFilter);

            DataTable dt = new DataTable("Groups");
            dt.Columns.Add("Name", typeof(string));
            dt.Columns.Add("DisplayName", typeof(string));
            dt.Columns.Add("Description", typeof(string));

            if (k2groups != null)
            {
                foreach (K2UserManager2.K2Group k2Group in k2groups)
                {
                    DataRow dr = dt.NewRow();
                    dr["Name"] = k2Group.Name;
                    dr["DisplayName"] = k2Group.DisplayName;
                    dr["Description"] = k2Group.Description;
                    dt.Rows.Add(dr);
                }
            }
            return dt;
        }

        /// <summary>
        /// Runs the same search as GetGroups, but uses the mapping overload without the ends-with
        /// argument and leaves the manager's UseEndsWith and LoadSearchProperties untouched.
        /// </summary>
        public DataTable GetGroupDetails(Dictionary<string, object> filter)
        {
            Common Common = new Common();
            IDictionary<string, object> adumFilter = Common.MapServicePropertiesToADUMProperties(filter);
            IK2Groups k2groups = Common.InitAdum(_ldapPaths, _domains).FindSecurityGroups(null, adumFilter);
            DataTable dt = new DataTable("Groups");
            dt.Columns.Add("Name", typeof(string));
            dt.Columns.Add("DisplayName", typeof(string));
            dt.Columns.Add("Description", typeof(string));

            if (k2groups != null)
            {
                foreach (K2UserManager2.K2Group k2Group in k2groups)
                {
                    DataRow dr = dt.NewRow();
                    dr["Name"] = k2Group.Name;
                    dr["DisplayName"] = k2Group.DisplayName;
                    dr["Description"] = k2Group.Description;
                    dt.Rows.Add(dr);
                }
            }

            // Finding nothing is an error only when _raiseError is set; the message quotes the
            // value under "Name" in the mapped filter, and only this path reads that key.
            if (dt.Rows.Count == 0 && _raiseError)
                throw new Exception(String.Format(SourceCode.SmartObjects.Services.AD.Resources.ex_CouldNotResolve, "group", adumFilter["Name"]));

            return dt;
        }

        /// <summary>
        /// Lists the groups GetUserGroups returns for the user named by the "UserName" filter
        /// entry.
        /// </summary>
        public DataTable GetGroupsByUser(Dictionary<string, object> filter)
        {
            object sanstrUserName = null;
            if (filter.ContainsKey("UserName"))
                filter.TryGetValue("UserName", out sanstrUserName);

            // A missing key and a null value are treated alike: both leave sanstrUser null.
            string sanstrUser = (sanstrUserName != null) ? sanstrUserName.ToString() : null;
            // With _raiseError false, an empty or null name is still passed to GetUserGroups, and
            // any exception it raises is caught below.
            if (String.IsNullOrEmpty(sanstrUser) && _raiseError)
                throw new Exception(SourceCode.SmartObjects.Services.AD.Resources.ex_PrimaryGroup);

            Common Common = new Common();
            IDictionary<string, object> adumFilter = Common.MapServicePropertiesToADUMProperties(filter);
            K2UserManager2 adum = Common.InitAdum(_ldapPaths, _domains);

            IK2Groups k2groups = null;

            // Any exception from GetUserGroups is swallowed and treated as no result, so the
            // caller gets an empty table instead of an error.
            try
            {
                k2groups = adum.GetUserGroups(sanstrUser);
            }
            catch
            {
                k2groups = null;
            }

            DataTable dt = new DataTable("Groups");
            dt.Columns.Add("Name", typeof(string));
            dt.Columns.Add("DisplayName", typeof(string));
            dt.Columns.Add("Description", typeof(string));

            if (k2groups != null)
            {
                foreach (K2UserManager2.K2Group k2Group in k2groups)
                {
                    DataRow dr = dt.NewRow();
                    dr["Name"] = k2Group.Name;
                    dr["DisplayName"] = k2Group.DisplayName;
                    dr["Description"] = k2Group.Description;
                    dt.Rows.Add(dr);
                }
            }

            return dt;
        }

        /// <summary>
        /// Lists the groups GetOUMembers returns for the OU named by the "OrganizationalUnitName"
        /// entry. A missing entry passes null through, and an empty result never throws, whatever
        /// _raiseError holds.
        /// </summary>
        public DataTable GetOrganizationalUnitGroups(Dictionary<string, object> filter)
        {
            object sanstrOrganizationalUnitName = null;
            if (filter.ContainsKey("OrganizationalUnitName"))
                filter.TryGetValue("OrganizationalUnitName", out sanstrOrganizationalUnitName);

            string sanstrOU = (sanstrOrganizationalUnitName == null) ? null : sanstrOrganizationalUnitName.ToString();
            
            Common Common = new Common();
            IDictionary<string, object> adumFilter = Common.MapServicePropertiesToADUMProperties(filter);
            // GetOUMembers is asked only for group-type members. Its result is cast to IK2Groups:
            // a null result stays null, and a non-null object of another type throws
            // InvalidCastException.
            IK2Groups k2groups = (IK2Groups)Common.InitAdum(_ldapPaths, _domains).GetOUMembers(sanstrOU, ((int)K2Object_Types.Groups));

            DataTable dt = new DataTable("Groups");
            dt.Columns.Add("Name", typeof(string));
            dt.Columns.Add("DisplayName", typeof(string));
            dt.Columns.Add("Description", typeof(string));

            if (k2groups != null)
            {
                foreach (K2UserManager2.K2Group k2Group in k2groups)
                {
                    DataRow dr = dt.NewRow();
                    dr["Name"] = k2Group.Name;
                    dr["DisplayName"] = k2Group.DisplayName;
                    dr["Description"] = k2Group.Description;
                    dt.Rows.Add(dr);
                }
            }
            return dt;
        }

        /// <summary>
        /// Runs a caller-built LDAP clause restricted to groups. requestedproperties must be
        /// non-null, because ToArray is called on it, and it limits which attributes the search
        /// loads.
        /// </summary>
        internal DataTable GetGroupsWithQuery(Dictionary<string, object> props, Dictionary<string, object> parms, string query, List<string> requestedproperties, bool useendswith, bool loadsearchproperties)
        {
            Common Common = new Common();
            K2UserManager2 adum = Common.InitAdum(_ldapPaths, _domains);
            adum.UseEndsWith = useendswith;
            adum.LoadSearchProperties = loadsearchproperties;

            // Puts the caller's clause inside the outer '&'. For example, a query "(cn=Sales*)"
            // becomes "(&(objectCategory=group)(groupType...)(cn=Sales*))".
            query = FILTER_GROUP.Insert(FILTER_GROUP.Length - 1, query);
            string seperatedQuery = Common.MapServicePropertiesToADUMPropertiesForQueryType(parms, Common.eQueryType.Group, requestedproperties, adum.UseEndsWith);
            // Clauses mapped from parms are inserted the same way, before the last ')'. An empty
            // mapping leaves the query unchanged.
            if (!string.IsNullOrEmpty(seperatedQuery))
                query = query.Insert(query.Length - 1, seperatedQuery);
            IK2Groups k2groups = adum.FindSecurityGroupsWithQuery(query, requestedproperties.ToArray());

            DataTable dt = GetDataTable();

            // A null search result leaves the empty three-column table from GetDataTable.
            if (k2groups != null)
                dt = MergeGroupsWithDataTable(k2groups, dt);

            adum = null;
            k2groups = null;

            return dt;
        }

        /// <summary>
        /// Follows the same flow as GetGroupsWithQuery, but maps parms with the GroupsByUser query
        /// type and keeps the manager's default matching options.
        /// </summary>
        internal DataTable GetGroupsByUserWithQuery(Dictionary<string, object> props, Dictionary<string, object> parms, string query, List<string> requestedproperties)
        {
            Common common = new Common();
            K2UserManager2 adum = common.InitAdum(_ldapPaths, _domains);

            query = FILTER_GROUP.Insert(FILTER_GROUP.Length - 1, query);
            string seperatedQuery = common.MapServicePropertiesToADUMPropertiesForQueryType(parms, Common.eQueryType.GroupsByUser, requestedproperties);
            if (!string.IsNullOrEmpty(seperatedQuery))
                query = query.Insert(query.Length - 1, seperatedQuery);
            IK2Groups k2groups = adum.FindSecurityGroupsWithQuery(query, requestedproperties.ToArray());

            DataTable dt = GetDataTable();

            if (k2groups != null)
                dt = MergeGroupsWithDataTable(k2groups, dt);

            adum = null;
            k2groups = null;

            return dt;
        }


        /// <summary>
        /// Like GetGroupsByUserWithQuery, but uses the OUGroups query type. Both still search with
        /// FILTER_GROUP, so they differ only in the clauses the mapping builds from parms.
        /// </summary>
        internal DataTable GetOrganizationalUnitGroupsWithQuery(Dictionary<string, object> props, Dictionary<string, object> parms, string query, List<string> requestedproperties)
        {
            Common common = new Common();
            K2UserManager2 adum = common.InitAdum(_ldapPaths, _domains);

            query = FILTER_GROUP.Insert(FILTER_GROUP.Length - 1, query);
            string seperatedQuery = common.MapServicePropertiesToADUMPropertiesForQueryType(parms, Common.eQueryType.OUGroups, requestedproperties);
            if (!string.IsNullOrEmpty(seperatedQuery))
                query = query.Insert(query.Length - 1, seperatedQuery);
            IK2Groups k2groups = adum.FindSecurityGroupsWithQuery(query, requestedproperties.ToArray());

            DataTable dt = GetDataTable();

            if (k2groups != null)
                dt = MergeGroupsWithDataTable(k2groups, dt);

            adum = null;
            k2groups = null;

            return dt;
        }


        /// <summary>
        /// Builds an empty "Groups" table with the same three string columns that the non-query
        /// methods create inline.
        /// </summary>
        private DataTable GetDataTable()
        {
            return new DataTable("Groups") { Columns = { { "Name", typeof(String) }, { "DisplayName", typeof(String) }, { "Description", typeof(String) } } };
        }

        /// <summary>
        /// Appends one row per group to the given table and returns that same table, so callers
        /// that assign the result get back the object they passed in.
        /// </summary>
        private DataTable MergeGroupsWithDataTable(IK2Groups groups, DataTable datatable)
        {
            foreach (K2UserManager2.K2Group k2Group in groups)
            {
                DataRow dr = datatable.NewRow();
                dr["Name"] = k2Group.Name;
                dr["DisplayName"] = k2Group.DisplayName;
                dr["Description"] = k2Group.Description;
                datatable.Rows.Add(dr);
            }
            return datatable;
        }
        /// <summary>
        /// Drops only the list references; the instance holds no directory manager, because each
        /// lookup creates its own through InitAdum. Lookups run after this pass null lists to
        /// InitAdum.
        /// </summary>
        public void Dispose()
        {
            _ldapPaths = null;
            _domains = null;
        }
        #endregion
    }
}
