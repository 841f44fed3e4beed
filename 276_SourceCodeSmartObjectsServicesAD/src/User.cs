/*
 * Exposes Active Directory user lookups as a SmartObject service object and returns their results
 * as DataTables. DescribeUserObject builds the object's metadata from GetProperties and
 * GetMethods, whose private helpers pick inputs, parameters and return properties by comparing the
 * method name with literal strings. Each lookup takes string-keyed dictionaries, gets a
 * K2UserManager2 built from the index-paired _ldapPaths and _domains lists, searches, and copies
 * the resulting K2User objects into a table with the same 24 string columns. The plain methods
 * build tables and rows inline. The WithQuery methods insert caller LDAP clauses into FILTER_USER
 * or FILTER_GROUP and share GetDataTable, MergeUsersWithDataTable and MergeUserWithDataRow.
 * Filtering by OU and removing the requested user from peer lists happen in memory after the
 * search.
 */
namespace SourceCode.SmartObjects.Services.AD
{
    #region Using

    using System;
    using System.Collections.Generic;
    using System.Security.Principal;
    using System.Data;
    using System.DirectoryServices;
    using SourceCode.SmartObjects.Services.ServiceSDK;
    using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
    using SourceCode.SmartObjects.Services.ServiceSDK.Types;
    using SourceCode.K2UMI;
    using System.Text.RegularExpressions;

    #endregion

    #region User Class

    public class User :IDisposable
    {
        #region Internal Variables

        /// <summary>
        /// Filled only by GetUserDetails, which builds a new table on each call, stores it here and
        /// also returns it. No method in this class reads it back, so it holds the result of the
        /// most recent detail lookup on this instance.
        /// </summary>
        internal DataTable UserTable;
        /// <summary>
        /// Paired by position with _domains. GetUserDetails adds one domain holder per entry,
        /// combining _ldapPaths[i] with _domains[i], so _domains needs at least as many entries as
        /// this list. The other lookups pass both lists to InitAdum.
        /// </summary>
        internal List<string> _ldapPaths = new List<string>();
        /// <summary>
        /// Starts as an empty list. GetUserDetails reads _domains[0], so it throws
        /// ArgumentOutOfRangeException while this list is empty. The two-list constructor replaces
        /// both defaults with the caller's own list instances.
        /// </summary>
        internal List<string> _domains = new List<string>();

        /// <summary>
        /// Read only by GetUserDetails. When true, which is the default, a lookup that finds no
        /// user throws an exception naming that user. When false, the caller gets an empty
        /// 24-column table instead.
        /// </summary>
        internal bool _raiseError = true;
        /// <summary>
        /// Passed to InitAdum only by GetUsersByGroup and GetUsersByGroupWithQuery, together with
        /// _returnAllUsersInNestedGroups. Every other lookup uses the two-argument InitAdum or
        /// builds its own manager, so this value does not reach those searches.
        /// </summary>
        internal bool _resolveNestedGroups;
        /// <summary>
        /// Defaults to false, like _resolveNestedGroups. Nothing in this class assigns either flag,
        /// so a caller must set both before calling the group lookups for them to have any effect.
        /// </summary>
        internal bool _returnAllUsersInNestedGroups;

        #endregion

        #region Internal Constant Variables

        /// <summary>
        /// Captures all objects that are objectClass user and objectCategory person,
        /// have an objectSid, have no samAccountType bit of 3 set
        /// and which are not disabled (userAccountControl bit 2).
        /// </summary>
        private const string FILTER_USER = "(&(objectClass=user)(objectCategory=person)(objectSid=*)(!samAccountType:1.2.840.113556.1.4.804:=3)(!userAccountControl:1.2.840.113556.1.4.804:=2))";
        /// <summary>
        /// Base filter for the group stage of GetUserPeersWithQuery. The mapped property clauses
        /// are inserted just before its final ')', so they join its outer AND and can only narrow
        /// the groups it selects. It uses the same matching-rule OID as the groupType test in
        /// FILTER_USER.
        /// </summary>
        private const string FILTER_GROUP = "(&(objectCategory=group)(groupType:1.2.840.113556.1.4.804:=14))";
        private const string FILTER_SECURITY_GROUP =
            "(&(objectcategory=group)(groupType:1.2.840.113556.1.4.803:=2147483648))";

        #endregion

        #region Constructor, Destructor

        /// <summary>
        /// Creates an instance with empty path and domain lists. DescribeUserObject uses this form
        /// because GetProperties and GetMethods read no instance state.
        /// </summary>
        public User()
        {
        }

        /// <summary>
        /// Keeps the caller's list references rather than copying them, so later changes the caller
        /// makes to those lists are seen by this instance's lookups. Dispose sets only this
        /// object's fields to null and leaves the caller's lists unchanged.
        /// </summary>
        public User(List<string> ldapPaths, List<string> domains)
        {
            _ldapPaths = ldapPaths;
            _domains = domains;
        }

        /// <summary>
        /// Sets only the seven descriptive properties, and the arguments are not assigned in
        /// parameter order: group goes to PrimaryGroup, desc to Description and ou to
        /// OrganizationalUnit. The path and domain lists stay empty, so an instance built this way
        /// cannot run GetUserDetails.
        /// </summary>
        public User(string name, string displayName, string email, string group, string manager, string desc, string ou)
        {
            Name = name;
            DisplayName = displayName;
            Email = email;
            Manager = manager;
            Description = desc;
            PrimaryGroup = group;
            OrganizationalUnit = ou;
        }

        /// <summary>
        /// Sets only the two list fields to null. The other fields hold managed objects, and each
        /// lookup keeps its manager object in a local variable, so the finalizer has nothing else
        /// to clear.
        /// </summary>
        ~User()
        {
            _ldapPaths = null;
            _domains = null;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Name of the User.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// DisplayName of the User.
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// The Email of the User.
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// The Manager of the User.
        /// </summary>
        public string Manager { get; set; }

        /// <summary>
        /// The Description of the User.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// The Primary Group of the User.
        /// </summary>
        public string PrimaryGroup { get; set; }

        /// <summary>
        /// The OU of the User.
        /// </summary>
        public string OrganizationalUnit { get; set; }

        /// <summary>
        /// The Sip Account of the User.
        /// </summary>
        public string SipAccount { get; set; }

        /// <summary>
        /// The DistinguishedName of the User.
        /// </summary>
        public string DistinguishedName { get; set; }

        /// <summary>
        /// The Domain of the User.
        /// </summary>
        public string Domain { get; set; }

        /// <summary>
        /// The Telephone Number of the User.
        /// </summary>
        public string TelephoneNumber { get; set; }

        /// <summary>
        /// The Mobile Number of the User.
        /// </summary>
        public string Mobile { get; set; }

        /// <summary>
        /// The Home Page of the User.
        /// </summary>
        public string HomePage { get; set; }

        /// <summary>
        /// The Fax Number of the User.
        /// </summary>
        public string FaxNumber { get; set; }

        /// <summary>
        /// The Home Phone of the User.
        /// </summary>
        public string HomePhone { get; set; }

        /// <summary>
        /// The IP Phone of the User.
        /// </summary>
        public string IPPhone { get; set; }

        /// <summary>
        /// The Street Address of the User.
        /// </summary>
        public string StreetAddress { get; set; }

        /// <summary>
        /// The City of the User.
        /// </summary>
        public string City { get; set; }

        /// <summary>
        /// The Country of the User.
        /// </summary>
        public string Country { get; set; }

        /// <summary>
        /// The State of the User.
        /// </summary>
        public string State { get; set; }

        /// <summary>
        /// The Department of the User.
        /// </summary>
        public string Department { get; set; }

        /// <summary>
        /// The Company of the User.
        /// </summary>
        public string Company { get; set; }

        /// <summary>
        /// The Title of the User.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// The Office of the User.
        /// </summary>
        public string Office { get; set; }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Uses a separate default User to call GetProperties and GetMethods. Both depend only on
        /// their arguments and Resources, so this instance's paths and domains play no part. The
        /// service object is added to a folder created here before its type, state and metadata are
        /// set, and only the service object is returned.
        /// </summary>
        internal ServiceObject DescribeUserObject()
        {
            User _user = new User();
            ServiceObject serviceObj = new ServiceObject(Resources.ADUserSO);
            ServiceFolder folder = new ServiceFolder(Resources.ADUserDisplayName);
            folder.Add(serviceObj);
            serviceObj.Type = "User";
            serviceObj.Active = true;
            serviceObj.MetaData.DisplayName = Resources.ADUserDisplayName;
            serviceObj.MetaData.Description = Resources.ADUserDesc;
            // Initialize and Set Properties
            serviceObj.Properties = _user.GetProperties();
            // Initialize and Set Methods
            serviceObj.Methods = _user.GetMethods();
            return serviceObj;

        }

        #endregion

        #region Properties

        /// <summary>
        /// This method creates the User ServiceObject properties.
        /// 
        /// </summary>
        public SourceCode.SmartObjects.Services.ServiceSDK.Objects.Properties GetProperties()
        {
            // Registers 24 text properties whose names match the column names every lookup writes,
            // although Domain comes before SipAccount here and after it in the tables. Any
            // exception from Create is caught and thrown again to the caller.
            try
            {
                SourceCode.SmartObjects.Services.ServiceSDK.Objects.Properties properties = new SourceCode.SmartObjects.Services.ServiceSDK.Objects.Properties();
                properties.Create(new Property("Name", "System.String", SoType.Text, new MetaData("Name", "Name")));
                properties.Create(new Property("DisplayName", "System.String", SoType.Text, new MetaData("DisplayName", "Display Name")));
                properties.Create(new Property("Email", "System.String", SoType.Text, new MetaData("Email", "Email")));
                properties.Create(new Property("Description", "System.String", SoType.Text, new MetaData("Description", "Description")));
                properties.Create(new Property("Manager", "System.String", SoType.Text, new MetaData("Manager", "Manager Name")));
                properties.Create(new Property("PrimaryGroup", "System.String", SoType.Text, new MetaData("PrimaryGroup", "Primary Group")));
                // This metadata name, PrimaryOU, is the only one that differs from its property
                // name. PrimaryOU is also the key GetUserPeers and GetUserPeersWithQuery read for
                // their OU filter, while GetUsers reads OrganizationalUnit.
                properties.Create(new Property("OrganizationalUnit", "System.String", SoType.Text, new MetaData("PrimaryOU", "Primary Organisational Unit")));
                properties.Create(new Property("Domain", "System.String", SoType.Text, new MetaData("Domain", "Domain")));
                properties.Create(new Property("SipAccount", "System.String", SoType.Text, new MetaData("SipAccount", "SipAccount")));
                properties.Create(new Property("DistinguishedName", "System.String", SoType.Text, new MetaData("DistinguishedName", "Distinguished Name")));
                properties.Create(new Property("TelephoneNumber", "System.String", SoType.Text, new MetaData("TelephoneNumber", "Telephone Number")));
                properties.Create(new Property("Mobile", "System.String", SoType.Text, new MetaData("Mobile", "Mobile Number")));
                properties.Create(new Property("HomePage", "System.String", SoType.Text, new MetaData("HomePage", "Home Page")));
                properties.Create(new Property("FaxNumber", "System.String", SoType.Text, new MetaData("FaxNumber", "Fax Number")));
                properties.Create(new Property("HomePhone", "System.String", SoType.Text, new MetaData("HomePhone", "Home Phone Number")));
                properties.Create(new Property("IPPhone", "System.String", SoType.Text, new MetaData("IPPhone", "IP Phone")));
                properties.Create(new Property("StreetAddress", "System.String", SoType.Text, new MetaData("StreetAddress", "Street Address")));
                properties.Create(new Property("City", "System.String", SoType.Text, new MetaData("City", "City")));
                properties.Create(new Property("Country", "System.String", SoType.Text, new MetaData("Country", "Country")));
                properties.Create(new Property("State", "System.String", SoType.Text, new MetaData("State", "State")));
                properties.Create(new Property("Department", "System.String", SoType.Text, new MetaData("Department", "Department")));
                properties.Create(new Property("Company", "System.String", SoType.Text, new MetaData("Company", "Company")));
                properties.Create(new Property("Title", "System.String", SoType.Text, new MetaData("Title", "Title")));
                properties.Create(new Property("Office", "System.String", SoType.Text, new MetaData("Office", "Office")));

                return properties;

            }
            catch (Exception ex)
            {

                throw ex;
            }
        }

        #endregion

        #region Methods

        public SourceCode.SmartObjects.Services.ServiceSDK.Objects.Methods GetMethods()
        {
            // Registers six methods, each built from the same four helpers using its Resources
            // name as the key. The helpers compare that key with literal strings, so a Resources
            // value that matches none of them gives that method null parameters, inputs and return
            // properties.
            Methods methods = new Methods();
            // GetInputProperties supplies inputs only for GetUsers, and GetMethodParameters
            // returns null for it. Its arguments therefore arrive as property filters such as
            // PrimaryGroup and OrganizationalUnit, which are the keys GetUsers reads.
            Method GetUsers = new Method(Resources.methGetUsers, MethodType.List, new MetaData(Resources.methGetUsers, "Displays a list of users in AD"), GetRequiredProperties(Resources.methGetUsers), GetMethodParameters(Resources.methGetUsers), GetInputProperties(Resources.methGetUsers), GetReturnProperties(Resources.methGetUsers));
            methods.Create(GetUsers);
            // A Read method with a single UserName parameter. GetUserDetails throws when that key
            // is missing or empty and, by default, when no user matches.
            Method GetDetails = new Method(Resources.methGetUserDetails, MethodType.Read, new MetaData(Resources.methGetUserDetails, "Displays details of a specified user"), GetRequiredProperties(Resources.methGetUserDetails), GetMethodParameters(Resources.methGetUserDetails), GetInputProperties(Resources.methGetUserDetails), GetReturnProperties(Resources.methGetUserDetails));
            methods.Create(GetDetails);
            // Its GroupName parameter is required: GetUsersByGroup throws before any search when
            // GroupName is missing or empty.
            Method GetUsersByGroup = new Method(Resources.methGetUsersByGroup, MethodType.List, new MetaData(Resources.methGetUsersByGroup, "Displays a list of users in a specified group"), GetRequiredProperties(Resources.methGetUsersByGroup), GetMethodParameters(Resources.methGetUsersByGroup), GetInputProperties(Resources.methGetUsersByGroup), GetReturnProperties(Resources.methGetUsersByGroup));
            methods.Create(GetUsersByGroup);
            // The OrganizationalUnitName parameter can be left out. GetOrganizationalUnitUsers
            // then passes null to GetOUMembers and does no OU filtering.
            Method GetUsersByOU = new Method(Resources.methGetOrganizationalUnitUsers, MethodType.List, new MetaData(Resources.methGetOrganizationalUnitUsers, "Displays a list of users in a specified Organizational Unit"), GetRequiredProperties(Resources.methGetOrganizationalUnitUsers), GetMethodParameters(Resources.methGetOrganizationalUnitUsers), GetInputProperties(Resources.methGetOrganizationalUnitUsers), GetReturnProperties(Resources.methGetOrganizationalUnitUsers));
            methods.Create(GetUsersByOU);
            // Its UserName parameter has two uses in GetUserPeers: it is the search key for the
            // user's groups, and it is the name removed from the peer list.
            Method GetUserPeers = new Method(Resources.methGetUserPeers, MethodType.List, new MetaData(Resources.methGetUserPeers, "Displays a list of peers for a specified user."), GetRequiredProperties(Resources.methGetUserPeers), GetMethodParameters(Resources.methGetUserPeers), GetInputProperties(Resources.methGetUserPeers), GetReturnProperties(Resources.methGetUserPeers));
            methods.Create(GetUserPeers);
            // The description here comes from Resources, while the other five methods use literal
            // descriptions. Its single LDAP parameter is the path that GetUsersByPath passes to
            // GetOUMembers.
            Method GetUsersByPath = new Method(Resources.methGetUsersByPath, MethodType.List, new MetaData(Resources.methGetUsersByPath, Resources.descGetUsersByPath), GetRequiredProperties(Resources.methGetUsersByPath), GetMethodParameters(Resources.methGetUsersByPath), GetInputProperties(Resources.methGetUsersByPath), GetReturnProperties(Resources.methGetUsersByPath));
            methods.Create(GetUsersByPath);
            return methods;
        }

        private InputProperties GetInputProperties(string type)
        {
            try
            {
                InputProperties inputProperties = new InputProperties();

                // Only GetUsers and GetUsersWithQuery get the six filter properties. Any other
                // name returns null rather than an empty collection, so the caller must allow for
                // a null InputProperties.
                if (type == "GetUsers" || type == "GetUsersWithQuery")
                {
                    inputProperties.Add(new Property("Name", "System.String", SoType.Text, new MetaData("Name", "Name")));
                    inputProperties.Add(new Property("Email", "System.String", SoType.Text, new MetaData("Email", "Email")));
                    inputProperties.Add(new Property("Description", "System.String", SoType.Text, new MetaData("Description", "Description")));
                    inputProperties.Add(new Property("Manager", "System.String", SoType.Text, new MetaData("Manager", "manager Name")));
                    inputProperties.Add(new Property("PrimaryGroup", "System.String", SoType.Text, new MetaData("PrimaryGroup", "Group Name")));
                    inputProperties.Add(new Property("OrganizationalUnit", "System.String", SoType.Text, new MetaData("OrganizationalUnit", "Organizational Unit Name")));
                    return inputProperties;
                }

                return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private ReturnProperties GetReturnProperties(string type)
        {
            try
            {
                ReturnProperties returnProperties = new ReturnProperties();

                // All twelve names, each plain method and its WithQuery version, share one list of
                // 24 return properties with the same names as the table columns. An unknown name
                // falls through and returns null.
                switch (type)
                {
                    case "GetUsers":
                    case "GetUserDetails":
                    case "GetUsersByGroup":
                    case "GetOrganizationalUnitUsers":
                    case "GetUserPeers":
                    case "GetUsersByPath":
                    case "GetUsersWithQuery":
                    case "GetUserDetailsWithQuery":
                    case "GetUsersByGroupWithQuery":
                    case "GetOrganizationalUnitUsersWithQuery":
                    case "GetUserPeersWithQuery":
                    case "GetUsersByPathWithQuery":

                        returnProperties.Add(new Property("Name", "System.String", SoType.Text, new MetaData("Name", "User Name")));
                        returnProperties.Add(new Property("DisplayName", "System.String", SoType.Text, new MetaData("DisplayName", "Display Name")));
                        returnProperties.Add(new Property("Email", "System.String", SoType.Text, new MetaData("Email", "Email")));
                        returnProperties.Add(new Property("Description", "System.String", SoType.Text, new MetaData("Description", "Description")));
                        returnProperties.Add(new Property("Manager", "System.String", SoType.Text, new MetaData("Manager", "Manager Name")));
                        returnProperties.Add(new Property("PrimaryGroup", "System.String", SoType.Text, new MetaData("PrimaryGroup", "Primary Group")));
                        returnProperties.Add(new Property("OrganizationalUnit", "System.String", SoType.Text, new MetaData("OrganizationalUnit", "Organizational Unit")));
                        returnProperties.Add(new Property("Domain", "System.String", SoType.Text, new MetaData("Domain", "Domain")));
                        returnProperties.Add(new Property("SipAccount", "System.String", SoType.Text, new MetaData("SipAccount", "SipAccount")));
                        returnProperties.Add(new Property("DistinguishedName", "System.String", SoType.Text, new MetaData("DistinguishedName", "Distinguished Name")));
                        returnProperties.Add(new Property("TelephoneNumber", "System.String", SoType.Text, new MetaData("TelephoneNumber", "Telephone Number")));
                        returnProperties.Add(new Property("Mobile", "System.String", SoType.Text, new MetaData("Mobile", "Mobile Number")));
                        returnProperties.Add(new Property("HomePage", "System.String", SoType.Text, new MetaData("HomePage", "HomePage")));
                        returnProperties.Add(new Property("FaxNumber", "System.String", SoType.Text, new MetaData("FaxNumber", "Fax Number")));
                        returnProperties.Add(new Property("HomePhone", "System.String", SoType.Text, new MetaData("HomePhone", "Home Phone Number")));
                        returnProperties.Add(new Property("IPPhone", "System.String", SoType.Text, new MetaData("IPPhone", "IP Phone")));
                        returnProperties.Add(new Property("StreetAddress", "System.String", SoType.Text, new MetaData("StreetAddress", "Street Address")));
                        returnProperties.Add(new Property("City", "System.String", SoType.Text, new MetaData("City", "City")));
                        returnProperties.Add(new Property("Country", "System.String", SoType.Text, new MetaData("Country", "Country")));
                        returnProperties.Add(new Property("State", "System.String", SoType.Text, new MetaData("State", "State")));
                        returnProperties.Add(new Property("Department", "System.String", SoType.Text, new MetaData("Department", "Department")));
                        returnProperties.Add(new Property("Company", "System.String", SoType.Text, new MetaData("Company", "Company")));
                        returnProperties.Add(new Property("Title", "System.String", SoType.Text, new MetaData("Title", "Title")));
                        returnProperties.Add(new Property("Office", "System.String", SoType.Text, new MetaData("Office", "Office")));


                        return returnProperties;

                }
                return null;
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }

        private Validation GetRequiredProperties(string type)
        {
            try
            {
                RequiredProperties requiredProperties = new RequiredProperties();
                // Returns null for every type, so no method built in GetMethods carries a
                // required-property validation.
                return null;
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }

        private MethodParameters GetMethodParameters(string type)
        {
            MethodParameters methodParameters = new MethodParameters();
            // Each plain method and its WithQuery version take the same single parameter, and
            // GetUserDetails and GetUserPeers both use UserName. GetUsers, GetUsersWithQuery and
            // any unknown name reach default and get null rather than an empty set.
            switch (type)
            {
                case "GetUserDetails":
                case "GetUserDetailsWithQuery":
                    methodParameters.Create(new MethodParameter("UserName", "System.String", SoType.Text, new MetaData("UserName", "User name")));
                    break;
                case "GetUsersByGroup":
                case "GetUsersByGroupWithQuery":
                    methodParameters.Create(new MethodParameter("GroupName", "System.String", SoType.Text, new MetaData("GroupName", "Group Name")));
                    break;
                case "GetOrganizationalUnitUsers":
                case "GetOrganizationalUnitUsersWithQuery":
                    methodParameters.Create(new MethodParameter("OrganizationalUnitName", "System.String", SoType.Text, new MetaData("OrganizationalUnitName", "Organizational Unit Name")));
                    break;
                case "GetUserPeers":
                case "GetUserPeersWithQuery":
                    methodParameters.Create(new MethodParameter("UserName", "System.String", SoType.Text, new MetaData("UserName", "User name")));
                    break;
                case "GetUsersByPath":
                case "GetUsersByPathWithQuery":
                    methodParameters.Create(new MethodParameter("LDAP", "System.String", SoType.Text, new MetaData("LDAP", "LDAP Path")));
                    break;
                default:
                    return null;
            }
            return methodParameters;
        }

        #endregion


        /// <summary>
        /// Lists users, optionally limited by the search to one primary group and then by the loop
        /// below to one OU. A null filter throws NullReferenceException at the first ContainsKey. A
        /// search with no match returns an empty 24-column table, not an error as in
        /// GetUserDetails.
        /// </summary>
        public DataTable GetUsers(Dictionary<string, object> filter, bool useendswith, bool loadsearchproperties)
        {
            object oPrimaryGroup = null;
            object oOrganizationalUnit = null;

            if (filter.ContainsKey("PrimaryGroup"))
                filter.TryGetValue("PrimaryGroup", out oPrimaryGroup);

            if (filter.ContainsKey("OrganizationalUnit"))
                filter.TryGetValue("OrganizationalUnit", out oOrganizationalUnit);

            // An absent key and a key holding null both give null here, and any other value is
            // turned into text with ToString. For example, { PrimaryGroup: "Sales" } gives
            // s_primaryGroup "Sales" and ou null, so no OU filtering is done. Both keys stay in
            // filter and are mapped along with the rest.
            string s_primaryGroup = oPrimaryGroup == null ? null : oPrimaryGroup.ToString();
            string ou = oOrganizationalUnit == null ? null : oOrganizationalUnit.ToString();

            var _common = new Common();
            ADUM.K2UserManager2 _adumObj = _common.InitAdum(_ldapPaths, _domains);
            // Both options are set on the manager returned by InitAdum before mapping and
            // searching. UseEndsWith is then read back from the manager and passed to the mapping,
            // so the mapping and the search use the same setting.
            _adumObj.UseEndsWith = useendswith;
            _adumObj.LoadSearchProperties = loadsearchproperties;

            IDictionary<string, object> adumProperties = _common.MapServicePropertiesToADUMProperties(filter, _adumObj.UseEndsWith);

            // s_primaryGroup may be null here when the filter has no PrimaryGroup. The search then
            // receives only the mapped properties as its constraints.
            IK2Users users = _adumObj.FindSecurityUsers(s_primaryGroup, adumProperties);

            // These column names must match the row keys used below and the names in
            // GetReturnProperties. Writing to a column name the table does not have throws
            // ArgumentException when the row is filled.
            DataTable dataTable = new DataTable("Users");

            //Create Table Columns 
            dataTable.Columns.Add("Name", typeof(string));
            dataTable.Columns.Add("DisplayName", typeof(string));
            dataTable.Columns.Add("Email", typeof(string));
            dataTable.Columns.Add("Description", typeof(string));
            dataTable.Columns.Add("Manager", typeof(string));
            dataTable.Columns.Add("PrimaryGroup", typeof(string));
            dataTable.Columns.Add("OrganizationalUnit", typeof(string));
            dataTable.Columns.Add("SipAccount", typeof(string));
            dataTable.Columns.Add("DistinguishedName", typeof(string));
            dataTable.Columns.Add("Domain", typeof(string));
            dataTable.Columns.Add("TelephoneNumber", typeof(string));
            dataTable.Columns.Add("Mobile", typeof(string));
            dataTable.Columns.Add("HomePage", typeof(string));
            dataTable.Columns.Add("FaxNumber", typeof(string));
            dataTable.Columns.Add("HomePhone", typeof(string));
            dataTable.Columns.Add("IPPhone", typeof(string));
            dataTable.Columns.Add("StreetAddress", typeof(string));
            dataTable.Columns.Add("City", typeof(string));
            dataTable.Columns.Add("Country", typeof(string));
            dataTable.Columns.Add("State", typeof(string));
            dataTable.Columns.Add("Department", typeof(string));
            dataTable.Columns.Add("Company", typeof(string));
            dataTable.Columns.Add("Title", typeof(string));
            dataTable.Columns.Add("Office", typeof(string));

            // If valid result
            if (users != null)
            {
                // Each K2User is copied field by field. The core values come from named members,
                // and the extended values are looked up in Properties under the column names and
                // stored as returned, without conversion.
                foreach (ADUM.K2UserManager2.K2User user in users)
                {
                    // When an OU is given, matching users are compared without case, and users
                    // without an OU are skipped. Users are included unfiltered only when no OU was
                    // given.
                    if (!string.IsNullOrEmpty(ou))
                    {
                        if (string.Equals(user.OU, ou, StringComparison.InvariantCultureIgnoreCase))
                        {
                            DataRow row = dataTable.NewRow();
                            row["Name"] = user.Name;
                            row["DisplayName"] = user.DisplayName;
                            row["Email"] = user.Email;
                            row["Description"] = user.Description;
                            row["Manager"] = user.Manager;
                            row["PrimaryGroup"] = user.GroupName;
                            row["OrganizationalUnit"] = user.OU;
                            row["SipAccount"] = user.Properties["SipAccount"];
                            row["DistinguishedName"] = user.Properties["DistinguishedName"];
                            row["Domain"] = user.Properties["Domain"];
                            row["TelephoneNumber"] = user.Properties["TelephoneNumber"];
                            row["Mobile"] = user.Properties["Mobile"];
                            row["HomePage"] = user.Properties["HomePage"];
                            row["FaxNumber"] = user.Properties["FaxNumber"];
                            row["HomePhone"] = user.Properties["HomePhone"];
                            row["IPPhone"] = user.Properties["IPPhone"];
                            row["StreetAddress"] = user.Properties["StreetAddress"];
                            row["City"] = user.Properties["City"];
                            row["Country"] = user.Properties["Country"];
                            row["State"] = user.Properties["State"];
                            row["Department"] = user.Properties["Department"];
                            row["Company"] = user.Properties["Company"];
                            row["Title"] = user.Properties["Title"];
                            row["Office"] = user.Properties["Office"];
                            dataTable.Rows.Add(row);
                        }
                    }
                    else
                    {
                        DataRow row = dataTable.NewRow();
                        row["Name"] = user.Name;
                        row["DisplayName"] = user.DisplayName;
                        row["Email"] = user.Email;
                        row["Description"] = user.Description;
                        row["Manager"] = user.Manager;
                        row["PrimaryGroup"] = user.GroupName;
                        row["OrganizationalUnit"] = user.OU;
                        row["SipAccount"] = user.Properties["SipAccount"];
                        row["DistinguishedName"] = user.Properties["DistinguishedName"];
                        row["Domain"] = user.Properties["Domain"];
                        row["TelephoneNumber"] = user.Properties["TelephoneNumber"];
                        row["Mobile"] = user.Properties["Mobile"];
                        row["HomePage"] = user.Properties["HomePage"];
                        row["FaxNumber"] = user.Properties["FaxNumber"];
                        row["HomePhone"] = user.Properties["HomePhone"];
                        row["IPPhone"] = user.Properties["IPPhone"];
                        row["StreetAddress"] = user.Properties["StreetAddress"];
                        row["City"] = user.Properties["City"];
                        row["Country"] = user.Properties["Country"];
                        row["State"] = user.Properties["State"];
                        row["Department"] = user.Properties["Department"];
                        row["Company"] = user.Properties["Company"];
                        row["Title"] = user.Properties["Title"];
                        row["Office"] = user.Properties["Office"];
                        dataTable.Rows.Add(row);
                    }
                }
            }
            
            _adumObj = null;
            users = null;
            return dataTable;
        }

        /// <summary>
        /// This method returns the details of the specified User.
        ///
        /// </summary>
        /// <returns>DataTable</returns>
        /// <param name="filter">The filter.</param>
        public DataTable GetUserDetails(Dictionary<string, object> filter)
        {
            object oparm = null;
            if (filter.ContainsKey("UserName"))
                filter.TryGetValue("UserName", out oparm);

            // A filter without UserName and one with UserName "" both leave userName null or
            // empty, so the check below throws Resources.ex_NameNotNull before any directory work.
            string userName = oparm == null ? null : oparm.ToString();

            if (String.IsNullOrEmpty(userName))
            {
                throw new Exception(Resources.ex_NameNotNull);
            }

            var _common = new Common();
            // The whole filter, UserName included, is mapped. The search below gets no separate
            // name argument, so the user is selected through adumProperties alone, and more than
            // one matching user gives more than one row.
            IDictionary<string, object> adumProperties = _common.MapServicePropertiesToADUMProperties(filter);

            // Builds its own manager instead of calling InitAdum. MultiDomain is set only when
            // more than one path is configured, and each path is added as its own domain holder.
            ADUM.K2UserManager2 _adumObj = new ADUM.K2UserManager2();
            if (_ldapPaths.Count > 1)
            {
                _adumObj.MultiDomain = true;
            }

            // Pairs paths and domains by position. For example, paths [P0, P1] with domains [D0,
            // D1] give holders (P0, D0) and (P1, D1). A shorter _domains list throws
            // ArgumentOutOfRangeException at the first missing index.
            for (int i = 0; i < _ldapPaths.Count; i++)
            {
                _adumObj.DomainHolder.Add(new ADUM.Domain(_ldapPaths[i], _domains[i]));
            }

            // The first domain becomes the manager's Domain, which needs at least one entry. Init
            // runs only after the holders and Domain have been set.
            _adumObj.Domain = _domains[0];
            _adumObj.Init();

            IK2Users _users = _adumObj.FindSecurityUsers(null, adumProperties);

            // Stored in the UserTable field as well as returned, replacing any table from an
            // earlier call on this instance.
            UserTable = new DataTable("User");

            //Create Table Columns 
            UserTable.Columns.Add("Name", typeof(string));
            UserTable.Columns.Add("DisplayName", typeof(string));
            UserTable.Columns.Add("Email", typeof(string));
            UserTable.Columns.Add("Description", typeof(string));
            UserTable.Columns.Add("Manager", typeof(string));
            UserTable.Columns.Add("PrimaryGroup", typeof(string));
            UserTable.Columns.Add("OrganizationalUnit", typeof(string));
            UserTable.Columns.Add("SipAccount", typeof(string));
            UserTable.Columns.Add("DistinguishedName", typeof(string));
            UserTable.Columns.Add("Domain", typeof(string));
            UserTable.Columns.Add("TelephoneNumber", typeof(string));
            UserTable.Columns.Add("Mobile", typeof(string));
            UserTable.Columns.Add("HomePage", typeof(string));
            UserTable.Columns.Add("FaxNumber", typeof(string));
            UserTable.Columns.Add("HomePhone", typeof(string));
            UserTable.Columns.Add("IPPhone", typeof(string));
            UserTable.Columns.Add("StreetAddress", typeof(string));
            UserTable.Columns.Add("City", typeof(string));
            UserTable.Columns.Add("Country", typeof(string));
            UserTable.Columns.Add("State", typeof(string));
            UserTable.Columns.Add("Department", typeof(string));
            UserTable.Columns.Add("Company", typeof(string));
            UserTable.Columns.Add("Title", typeof(string));
            UserTable.Columns.Add("Office", typeof(string));
            
            // If valid result
            if (_users != null)
            {
                foreach (ADUM.K2UserManager2.K2User user in _users)
                {
                    DataRow row = UserTable.NewRow();
                    row["Name"] = user.Name;
                    row["DisplayName"] = user.DisplayName;
                    row["Email"] = user.Email;
                    row["Description"] = user.Description;
                    row["Manager"] = user.Manager;
                    row["PrimaryGroup"] = user.GroupName;
                    row["OrganizationalUnit"] = user.OU;
                    row["SipAccount"] = user.Properties["SipAccount"];
                    row["DistinguishedName"] = user.Properties["DistinguishedName"];
                    row["Domain"] = user.Properties["Domain"];
                    row["TelephoneNumber"] = user.Properties["TelephoneNumber"];
                    row["Mobile"] = user.Properties["Mobile"];
                    row["HomePage"] = user.Properties["HomePage"];
                    row["FaxNumber"] = user.Properties["FaxNumber"];
                    row["HomePhone"] = user.Properties["HomePhone"];
                    row["IPPhone"] = user.Properties["IPPhone"];
                    row["StreetAddress"] = user.Properties["StreetAddress"];
                    row["City"] = user.Properties["City"];
                    row["Country"] = user.Properties["Country"];
                    row["State"] = user.Properties["State"];
                    row["Department"] = user.Properties["Department"];
                    row["Company"] = user.Properties["Company"];
                    row["Title"] = user.Properties["Title"];
                    row["Office"] = user.Properties["Office"];
                    UserTable.Rows.Add(row);
                }
            }

            // Throws only when nothing matched and _raiseError is true. The message is formatted
            // with the kind "user" and the requested userName. With _raiseError false, the empty
            // table is returned.
            if (UserTable.Rows.Count == 0 && _raiseError)
                throw new Exception(string.Format(Resources.ex_CouldNotResolve, "user",  userName));

            _adumObj = null;
            _users = null;
            return UserTable;
        }


        /// <summary>
        /// This method returns a list of Users of specified Group depending
        /// on the filter provided. By default this method returns all the users
        /// of the specific Group and if the filter is provided this method returns users
        /// of the specified group that meet the filter condition.
        /// </summary>
        /// <param name="filter">The filter.</param>
        public DataTable GetUsersByGroup(Dictionary<string, object> filter)
        {
            object oparm = null;

            if (filter.ContainsKey("GroupName"))
            {
                filter.TryGetValue("GroupName", out oparm);
                // GroupName is removed from the caller's dictionary, so the mapping below sees
                // only the remaining entries, and the caller's filter no longer holds GroupName
                // after the call.
                filter.Remove("GroupName");
            }

            // A missing key, a null value or a value whose text is empty all throw
            // Resources.ex_PrimaryGroup before any search.
            if (oparm == null || string.IsNullOrEmpty(oparm.ToString()))
            {
                throw new Exception(Resources.ex_PrimaryGroup);
            }

            var _common = new Common();
            IDictionary<string, object> adumProperties = _common.MapServicePropertiesToADUMProperties(filter);

            // The four-argument InitAdum also receives _resolveNestedGroups and
            // _returnAllUsersInNestedGroups, and the group name is passed as text. No OU filtering
            // follows, so every user returned becomes a row.
            IK2Users users = _common.InitAdum(_ldapPaths, _domains, _resolveNestedGroups, _returnAllUsersInNestedGroups).FindSecurityUsers(oparm.ToString(), adumProperties);
            DataTable dataTable = new DataTable("Users");

            //Create Table Columns 
            dataTable.Columns.Add("Name", typeof(string));
            dataTable.Columns.Add("DisplayName", typeof(string));
            dataTable.Columns.Add("Email", typeof(string));
            dataTable.Columns.Add("Description", typeof(string));
            dataTable.Columns.Add("Manager", typeof(string));
            dataTable.Columns.Add("PrimaryGroup", typeof(string));
            dataTable.Columns.Add("OrganizationalUnit", typeof(string));
            dataTable.Columns.Add("SipAccount", typeof(string));
            dataTable.Columns.Add("DistinguishedName", typeof(string));
            dataTable.Columns.Add("Domain", typeof(string));
            dataTable.Columns.Add("TelephoneNumber", typeof(string));
            dataTable.Columns.Add("Mobile", typeof(string));
            dataTable.Columns.Add("HomePage", typeof(string));
            dataTable.Columns.Add("FaxNumber", typeof(string));
            dataTable.Columns.Add("HomePhone", typeof(string));
            dataTable.Columns.Add("IPPhone", typeof(string));
            dataTable.Columns.Add("StreetAddress", typeof(string));
            dataTable.Columns.Add("City", typeof(string));
            dataTable.Columns.Add("Country", typeof(string));
            dataTable.Columns.Add("State", typeof(string));
            dataTable.Columns.Add("Department", typeof(string));
            dataTable.Columns.Add("Company", typeof(string));
            dataTable.Columns.Add("Title", typeof(string));
            dataTable.Columns.Add("Office", typeof(string));

            // If valid result
            if (users != null)
            {
                foreach (ADUM.K2UserManager2.K2User user in users)
                {
                    DataRow row = dataTable.NewRow();
                    row["Name"] = user.Name;
                    row["DisplayName"] = user.DisplayName;
                    row["Email"] = user.Email;
                    row["Description"] = user.Description;
                    row["Manager"] = user.Manager;
                    row["PrimaryGroup"] = user.GroupName;
                    row["OrganizationalUnit"] = user.OU;
                    row["SipAccount"] = user.Properties["SipAccount"];
                    row["DistinguishedName"] = user.Properties["DistinguishedName"];
                    row["Domain"] = user.Properties["Domain"];
                    row["TelephoneNumber"] = user.Properties["TelephoneNumber"];
                    row["Mobile"] = user.Properties["Mobile"];
                    row["HomePage"] = user.Properties["HomePage"];
                    row["FaxNumber"] = user.Properties["FaxNumber"];
                    row["HomePhone"] = user.Properties["HomePhone"];
                    row["IPPhone"] = user.Properties["IPPhone"];
                    row["StreetAddress"] = user.Properties["StreetAddress"];
                    row["City"] = user.Properties["City"];
                    row["Country"] = user.Properties["Country"];
                    row["State"] = user.Properties["State"];
                    row["Department"] = user.Properties["Department"];
                    row["Company"] = user.Properties["Company"];
                    row["Title"] = user.Properties["Title"];
                    row["Office"] = user.Properties["Office"];
                    dataTable.Rows.Add(row);
                }
            }
            return dataTable;
        }


        /// <summary>
        /// Lists the members GetOUMembers returns for the optional OrganizationalUnitName, then
        /// narrows them in memory to users whose OU equals that name, ignoring case. A null OU is
        /// written to the table as an empty string.
        /// </summary>
        public DataTable GetOrganizationalUnitUsers(Dictionary<string, object> filter)
        {
            object oparm = null;

            if (filter.ContainsKey("OrganizationalUnitName"))
                filter.TryGetValue("OrganizationalUnitName", out oparm);

            string additionalOUs = oparm == null ? null : oparm.ToString();

            var _common = new Common();
            IDictionary<string, object> adumProperties = _common.MapServicePropertiesToADUMProperties(filter);
            // GetOUMembers receives the raw name, or null when absent, together with 0. Its result
            // is cast to IK2Users, so a returned object of another type throws
            // InvalidCastException here.
            IK2Users users = (IK2Users)_common.InitAdum(_ldapPaths, _domains).GetOUMembers(additionalOUs, 0);

            DataTable dataTable = new DataTable("Users");

            //Create Table Columns 
            dataTable.Columns.Add("Name", typeof(string));
            dataTable.Columns.Add("DisplayName", typeof(string));
            dataTable.Columns.Add("Email", typeof(string));
            dataTable.Columns.Add("Description", typeof(string));
            dataTable.Columns.Add("Manager", typeof(string));
            dataTable.Columns.Add("PrimaryGroup", typeof(string));
            dataTable.Columns.Add("OrganizationalUnit", typeof(string));
            dataTable.Columns.Add("SipAccount", typeof(string));
            dataTable.Columns.Add("DistinguishedName", typeof(string));
            dataTable.Columns.Add("Domain", typeof(string));
            dataTable.Columns.Add("TelephoneNumber", typeof(string));
            dataTable.Columns.Add("Mobile", typeof(string));
            dataTable.Columns.Add("HomePage", typeof(string));
            dataTable.Columns.Add("FaxNumber", typeof(string));
            dataTable.Columns.Add("HomePhone", typeof(string));
            dataTable.Columns.Add("IPPhone", typeof(string));
            dataTable.Columns.Add("StreetAddress", typeof(string));
            dataTable.Columns.Add("City", typeof(string));
            dataTable.Columns.Add("Country", typeof(string));
            dataTable.Columns.Add("State", typeof(string));
            dataTable.Columns.Add("Department", typeof(string));
            dataTable.Columns.Add("Company", typeof(string));
            dataTable.Columns.Add("Title", typeof(string));
            dataTable.Columns.Add("Office", typeof(string));

            // If valid result
            if (users != null)
            {
                foreach (ADUM.K2UserManager2.K2User user in users)
                {
                    // Users without an OU bypass the filter and are kept, unlike in GetUsers,
                    // which skips them. For example, OrganizationalUnitName "Sales" keeps a user
                    // in "sales" and a user with no OU, and drops a user in "HR".
                    if (!string.IsNullOrEmpty(additionalOUs) && !string.IsNullOrEmpty(user.OU))
                    {
                        if (string.Equals(user.OU.ToLower(), additionalOUs.ToLower(), StringComparison.InvariantCultureIgnoreCase))
                        {
                            DataRow row = dataTable.NewRow();
                            row["Name"] = user.Name;
                            row["DisplayName"] = user.DisplayName;
                            row["Email"] = user.Email;
                            row["Description"] = user.Description;
                            row["Manager"] = user.Manager;
                            row["PrimaryGroup"] = user.GroupName;
                            row["OrganizationalUnit"] = user.OU == null ? String.Empty : user.OU;
                            row["SipAccount"] = user.Properties["SipAccount"];
                            row["DistinguishedName"] = user.Properties["DistinguishedName"];
                            row["Domain"] = user.Properties["Domain"];
                            row["TelephoneNumber"] = user.Properties["TelephoneNumber"];
                            row["Mobile"] = user.Properties["Mobile"];
                            row["HomePage"] = user.Properties["HomePage"];
                            row["FaxNumber"] = user.Properties["FaxNumber"];
                            row["HomePhone"] = user.Properties["HomePhone"];
                            row["IPPhone"] = user.Properties["IPPhone"];
                            row["StreetAddress"] = user.Properties["StreetAddress"];
                            row["City"] = user.Properties["City"];
                            row["Country"] = user.Properties["Country"];
                            row["State"] = user.Properties["State"];
                            row["Department"] = user.Properties["Department"];
                            row["Company"] = user.Properties["Company"];
                            row["Title"] = user.Properties["Title"];
                            row["Office"] = user.Properties["Office"];
                            dataTable.Rows.Add(row);
                        }
                    }
                    else
                    {
                        DataRow row = dataTable.NewRow();
                        row["Name"] = user.Name;
                        row["DisplayName"] = user.DisplayName;
                        row["Email"] = user.Email;
                        row["Description"] = user.Description;
                        row["Manager"] = user.Manager;
                        row["PrimaryGroup"] = user.GroupName;
                        row["OrganizationalUnit"] = user.OU == null ? String.Empty : user.OU;
                        row["SipAccount"] = user.Properties["SipAccount"];
                        row["DistinguishedName"] = user.Properties["DistinguishedName"];
                        row["Domain"] = user.Properties["Domain"];
                        row["TelephoneNumber"] = user.Properties["TelephoneNumber"];
                        row["Mobile"] = user.Properties["Mobile"];
                        row["HomePage"] = user.Properties["HomePage"];
                        row["FaxNumber"] = user.Properties["FaxNumber"];
                        row["HomePhone"] = user.Properties["HomePhone"];
                        row["IPPhone"] = user.Properties["IPPhone"];
                        row["StreetAddress"] = user.Properties["StreetAddress"];
                        row["City"] = user.Properties["City"];
                        row["Country"] = user.Properties["Country"];
                        row["State"] = user.Properties["State"];
                        row["Department"] = user.Properties["Department"];
                        row["Company"] = user.Properties["Company"];
                        row["Title"] = user.Properties["Title"];
                        row["Office"] = user.Properties["Office"];
                        dataTable.Rows.Add(row);
                    }
                }
            }
            return dataTable;
        }

        /// <summary>
        /// Finds the groups of the user named by UserName, collects each group's members once,
        /// leaves out the user itself, and can keep only peers in the OU given under PrimaryOU.
        /// When no groups are found, the result is an empty table.
        /// </summary>
        public DataTable GetUserPeers(Dictionary<string, object> filter)
        {
            object oPrimaryGroup = null;
            if (filter.ContainsKey("UserName"))
                filter.TryGetValue("UserName", out oPrimaryGroup);

            object oOrganizationalUnit = null;
            if (filter.ContainsKey("PrimaryOU"))
                filter.TryGetValue("PrimaryOU", out oOrganizationalUnit);

            // s_primaryGroup holds the UserName value. It is used both as the search key for the
            // groups and as the name to leave out of the peers.
            string s_primaryGroup = oPrimaryGroup == null ? null : oPrimaryGroup.ToString();
            string ou = oOrganizationalUnit == null ? null : oOrganizationalUnit.ToString();

            var _common = new Common();
            IDictionary<string, object> adumProperties = _common.MapServicePropertiesToADUMProperties(filter);

            ADUM.K2UserManager2 _adumObj = _common.InitAdum(_ldapPaths, _domains);

            IK2Groups groups = null;

            try
            {
                // Any exception from the group search is caught and treated as no groups. A failed
                // lookup therefore gives an empty table rather than an error.
                groups = _adumObj.FindSecurityGroups(s_primaryGroup, "", "");
            }
            catch
            {
                groups = null;
            }

            List<ADUM.K2UserManager2.K2User> kusers = new List<ADUM.K2UserManager2.K2User>();

            if (groups != null)
            {
                // usernames records each name already added, so a user who belongs to several of
                // the groups appears once, taken from the first group in which it is found.
                List<string> usernames = new List<string>();

                foreach (IK2Group group in groups)
                {
                    // Each group is searched by group.Name alone, with the four other arguments
                    // empty. The filter's other values play no part in choosing peers.
                    foreach (ADUM.K2UserManager2.K2User user in _adumObj.FindSecurityUsers(group.Name, "", "", "", ""))
                    {
                        // The self-exclusion is a case-sensitive substring test. With UserName
                        // "user1", the names "user1" and "user12" are both left out, while "USER1"
                        // passes here and is removed only by the exact test below, and only when
                        // PrimaryOU is given.
                        if (!usernames.Contains(user.Name) && !user.Name.Contains(s_primaryGroup))
                        {
                            kusers.Add(user);
                            usernames.Add(user.Name);
                        }
                    }
                }
            }

            DataTable dataTable = new DataTable("Users");

            //Create Table Columns 
            dataTable.Columns.Add("Name", typeof(string));
            dataTable.Columns.Add("DisplayName", typeof(string));
            dataTable.Columns.Add("Email", typeof(string));
            dataTable.Columns.Add("Description", typeof(string));
            dataTable.Columns.Add("Manager", typeof(string));
            dataTable.Columns.Add("PrimaryGroup", typeof(string));
            dataTable.Columns.Add("OrganizationalUnit", typeof(string));
            dataTable.Columns.Add("SipAccount", typeof(string));
            dataTable.Columns.Add("DistinguishedName", typeof(string));
            dataTable.Columns.Add("Domain", typeof(string));
            dataTable.Columns.Add("TelephoneNumber", typeof(string));
            dataTable.Columns.Add("Mobile", typeof(string));
            dataTable.Columns.Add("HomePage", typeof(string));
            dataTable.Columns.Add("FaxNumber", typeof(string));
            dataTable.Columns.Add("HomePhone", typeof(string));
            dataTable.Columns.Add("IPPhone", typeof(string));
            dataTable.Columns.Add("StreetAddress", typeof(string));
            dataTable.Columns.Add("City", typeof(string));
            dataTable.Columns.Add("Country", typeof(string));
            dataTable.Columns.Add("State", typeof(string));
            dataTable.Columns.Add("Department", typeof(string));
            dataTable.Columns.Add("Company", typeof(string));
            dataTable.Columns.Add("Title", typeof(string));
            dataTable.Columns.Add("Office", typeof(string));

            // If valid result
            if (kusers != null)
            {
                foreach (ADUM.K2UserManager2.K2User user in kusers)
                {
                    // With PrimaryOU given, a peer is kept only if its OU equals that value and
                    // its name differs from UserName, both compared ignoring case. Users without
                    // an OU are dropped. Without PrimaryOU, every collected peer becomes a row.
                    if (!String.IsNullOrEmpty(ou))
                    {
                        if (string.Equals(user.OU, ou, StringComparison.InvariantCultureIgnoreCase) && !String.Equals(user.Name, s_primaryGroup, StringComparison.InvariantCultureIgnoreCase))
                        {
                            DataRow row = dataTable.NewRow();
                            row["Name"] = user.Name;
                            row["DisplayName"] = user.DisplayName; 
                            row["Email"] = user.Email;
                            row["Description"] = user.Description;
                            row["Manager"] = user.Manager;
                            row["PrimaryGroup"] = user.GroupName;
                            row["OrganizationalUnit"] = user.OU;
                            row["SipAccount"] = user.Properties["SipAccount"];
                            row["DistinguishedName"] = user.Properties["DistinguishedName"];
                            row["Domain"] = user.Properties["Domain"];
                            row["TelephoneNumber"] = user.Properties["TelephoneNumber"];
                            row["Mobile"] = user.Properties["Mobile"];
                            row["HomePage"] = user.Properties["HomePage"];
                            row["FaxNumber"] = user.Properties["FaxNumber"];
                            row["HomePhone"] = user.Properties["HomePhone"];
                            row["IPPhone"] = user.Properties["IPPhone"];
                            row["StreetAddress"] = user.Properties["StreetAddress"];
                            row["City"] = user.Properties["City"];
                            row["Country"] = user.Properties["Country"];
                            row["State"] = user.Properties["State"];
                            row["Department"] = user.Properties["Department"];
                            row["Company"] = user.Properties["Company"];
                            row["Title"] = user.Properties["Title"];
                            row["Office"] = user.Properties["Office"];
                            dataTable.Rows.Add(row);
                        }
                    }
                    else
                    {
                        DataRow row = dataTable.NewRow();
                        row["Name"] = user.Name;
                        row["DisplayName"] = user.DisplayName;
                        row["Email"] = user.Email;
                        row["Description"] = user.Description;
                        row["Manager"] = user.Manager;
                        row["PrimaryGroup"] = user.GroupName;
                        row["OrganizationalUnit"] = user.OU;
                        row["SipAccount"] = user.Properties["SipAccount"];
                        row["DistinguishedName"] = user.Properties["DistinguishedName"];
                        row["Domain"] = user.Properties["Domain"];
                        row["TelephoneNumber"] = user.Properties["TelephoneNumber"];
                        row["Mobile"] = user.Properties["Mobile"];
                        row["HomePage"] = user.Properties["HomePage"];
                        row["FaxNumber"] = user.Properties["FaxNumber"];
                        row["HomePhone"] = user.Properties["HomePhone"];
                        row["IPPhone"] = user.Properties["IPPhone"];
                        row["StreetAddress"] = user.Properties["StreetAddress"];
                        row["City"] = user.Properties["City"];
                        row["Country"] = user.Properties["Country"];
                        row["State"] = user.Properties["State"];
                        row["Department"] = user.Properties["Department"];
                        row["Company"] = user.Properties["Company"];
                        row["Title"] = user.Properties["Title"];
                        row["Office"] = user.Properties["Office"];
                        dataTable.Rows.Add(row);
                    }
                }
            }
            return dataTable;
        }


        public DataTable GetUsersByPath(Dictionary<string, object> filter)
        {
            object oparm = null;
            if (filter.ContainsKey("LDAP"))
                filter.TryGetValue("LDAP", out oparm);

            string ldap = oparm == null ? null : oparm.ToString();

            var _common = new Common();
            IDictionary<string, object> adumProperties = _common.MapServicePropertiesToADUMProperties(filter);

            ADUM.K2UserManager2 _adumObj = _common.InitAdum(_ldapPaths, _domains);
            IK2Users users = null;
            // The catch order matters: the DirectoryServicesCOMException clause must come first
            // for that exception to reach the caller. The general clause after it turns every
            // other exception into a null result, and so into an empty table.
            try
            {
                users = _adumObj.GetOUMembers(ldap);
            }
            catch (DirectoryServicesCOMException dirSvrsCOM)
            {
                throw dirSvrsCOM;
            }
            catch
            {
                users = null;
            }

            DataTable dataTable = new DataTable("Users");

            //Create Table Columns 
            dataTable.Columns.Add("Name", typeof(string));
            dataTable.Columns.Add("DisplayName", typeof(string));
            dataTable.Columns.Add("Email", typeof(string));
            dataTable.Columns.Add("Description", typeof(string));
            dataTable.Columns.Add("Manager", typeof(string));
            dataTable.Columns.Add("PrimaryGroup", typeof(string));
            dataTable.Columns.Add("OrganizationalUnit", typeof(string));
            dataTable.Columns.Add("SipAccount", typeof(string));
            dataTable.Columns.Add("DistinguishedName", typeof(string));
            dataTable.Columns.Add("Domain", typeof(string));
            dataTable.Columns.Add("TelephoneNumber", typeof(string));
            dataTable.Columns.Add("Mobile", typeof(string));
            dataTable.Columns.Add("HomePage", typeof(string));
            dataTable.Columns.Add("FaxNumber", typeof(string));
            dataTable.Columns.Add("HomePhone", typeof(string));
            dataTable.Columns.Add("IPPhone", typeof(string));
            dataTable.Columns.Add("StreetAddress", typeof(string));
            dataTable.Columns.Add("City", typeof(string));
            dataTable.Columns.Add("Country", typeof(string));
            dataTable.Columns.Add("State", typeof(string));
            dataTable.Columns.Add("Department", typeof(string));
            dataTable.Columns.Add("Company", typeof(string));
            dataTable.Columns.Add("Title", typeof(string));
            dataTable.Columns.Add("Office", typeof(string));
            
            // If valid result
            if (users != null)
            {
                foreach (ADUM.K2UserManager2.K2User user in users) //user types
                {
                     DataRow row = dataTable.NewRow();
                    row["Name"] = user.Name;
                    row["DisplayName"] = user.DisplayName;
                    row["Email"] = user.Email;
                    row["Description"] = user.Description;
                    row["Manager"] = user.Manager;
                    row["PrimaryGroup"] = user.GroupName;
                    row["OrganizationalUnit"] = user.OU;
                    row["SipAccount"] = user.Properties["SipAccount"];
                    row["DistinguishedName"] = user.Properties["DistinguishedName"];
                    row["Domain"] = user.Properties["Domain"];
                    row["TelephoneNumber"] = user.Properties["TelephoneNumber"];
                    row["Mobile"] = user.Properties["Mobile"];
                    row["HomePage"] = user.Properties["HomePage"];
                    row["FaxNumber"] = user.Properties["FaxNumber"];
                    row["HomePhone"] = user.Properties["HomePhone"];
                    row["IPPhone"] = user.Properties["IPPhone"];
                    row["StreetAddress"] = user.Properties["StreetAddress"];
                    row["City"] = user.Properties["City"];
                    row["Country"] = user.Properties["Country"];
                    row["State"] = user.Properties["State"];
                    row["Department"] = user.Properties["Department"];
                    row["Company"] = user.Properties["Company"];
                    row["Title"] = user.Properties["Title"];
                    row["Office"] = user.Properties["Office"];
                    dataTable.Rows.Add(row);
                }
            }

            return dataTable;
        }

        
        internal DataTable GetUsersWithQuery(Dictionary<string, object> props, Dictionary<string, object> parms, string query, List<string> requestedproperties, bool useendswith, bool loadsearchproperties)
        {
            var _common = new Common();
            ADUM.K2UserManager2 _adumObj = _common.InitAdum(_ldapPaths, _domains);
            _adumObj.UseEndsWith = useendswith;
            _adumObj.LoadSearchProperties = loadsearchproperties;

            // Inserting at Length - 1 puts the text just before the closing parenthesis of the
            // outer (&...). For example, query "(department=Sales)" gives
            // "(&(objectClass=user)...(!userAccountControl:1.2.840.113556.1.4.804:=2)(department=Sales))".
            // An empty query leaves FILTER_USER as it is.
            query = FILTER_USER.Insert(FILTER_USER.Length - 1, query);

            // The mapped parms clauses are inserted the same way, after the caller's clauses and
            // again before the final ')', so they also narrow the outer AND. An empty mapping
            // leaves the filter unchanged.
            string propQuery = _common.MapServicePropertiesToADUMPropertiesForQueryType(parms, Common.eQueryType.User, requestedproperties, _adumObj.UseEndsWith);
            if (!String.IsNullOrEmpty(propQuery))
            {
                query = query.Insert(query.Length - 1, propQuery);
            }

            // Always add objectSID if there is a property selection - for consistency with other SmartObject calls and method descriptions
            if (requestedproperties.Count > 0)
            {
                // Adds to the caller's own list, so requestedproperties must not be null, and the
                // caller sees objectSID in the list after the call. An empty list stays empty and
                // is passed as an empty array.
                requestedproperties.Add("objectSID");
            }

            IK2Users users = _adumObj.FindSecurityUsersWithQuery(query, requestedproperties.ToArray());
            DataTable dataTable = GetDataTable();
            if (users != null)
            {
                // The OU is read back from the full filter text, so an ou= clause from either the
                // caller's query or the mapped parms narrows the rows. For example, "(ou=Sales)"
                // gives "ou=Sales", which splits into "ou" and "Sales", and only users whose OU
                // equals "Sales", ignoring case, are kept.
                string ou = GetOUFromQuery(query);

                if (!string.IsNullOrEmpty(ou))
                {
                    string[] parts = ou.Split(new char[] { '=' });

                    // A bare "ou=" splits into "ou" and "". The empty second part makes
                    // MergeUsersWithDataTable keep every user, the same result as when no OU
                    // clause is present.
                    if (parts.Length == 2)
                    {
                        dataTable = MergeUsersWithDataTable(users, dataTable, parts[1]);
                    }
                }
                else
                {
                    dataTable = MergeUsersWithDataTable(users, dataTable);
                }
            }

            _adumObj = null;
            users = null;
            return dataTable;
        }

        /// <summary>
        /// Returns the first text matching "ou=" followed by letters, digits or underscores, for
        /// example "ou=Sales" from "(ou=Sales)". The match is case-sensitive, so "OU=Sales" is not
        /// found, and it ends at the first other character, such as a space, comma or parenthesis.
        /// </summary>
        private string GetOUFromQuery(string query)
        {
            Regex regex = new Regex(@"(ou=\w*)");
            Match m = regex.Match(query);

            if (m != null)
            {
                // On no match, the returned Match has Success false and an empty Value, so the
                // caller gets an empty string in that case.
                return m.Value;
            }

            return string.Empty;
        }

        /// <summary>
        /// Builds its filter the same way as GetUsersWithQuery, but with the UsersByGroup mapping
        /// and a manager created with the nested-group flags. The mapping gets no end-matching
        /// setting, and there is no in-memory OU step, so every user found becomes a row.
        /// </summary>
        internal DataTable GetUsersByGroupWithQuery(Dictionary<string, object> props, Dictionary<string, object> parms, string query, List<string> requestedproperties)
        {
            var _common = new Common();
            ADUM.K2UserManager2 _adumObj = _common.InitAdum(_ldapPaths, _domains, _resolveNestedGroups, _returnAllUsersInNestedGroups);

            query = FILTER_USER.Insert(FILTER_USER.Length - 1, query);

            string propQuery = _common.MapServicePropertiesToADUMPropertiesForQueryType(parms, Common.eQueryType.UsersByGroup, requestedproperties);
            if (!String.IsNullOrEmpty(propQuery))
            {
                query = query.Insert(query.Length - 1, propQuery);
            }

            // Always add objectSID if there is a property selection - for consistency with other SmartObject calls and method descriptions
            if (requestedproperties.Count > 0)
            {
                // As in GetUsersWithQuery, objectSID is added to the caller's list whenever some
                // properties were requested.
                requestedproperties.Add("objectSID");
            }

            IK2Users users = _adumObj.FindSecurityUsersWithQuery(query, requestedproperties.ToArray());
            DataTable dataTable = GetDataTable();
            if (users != null)
            {
                dataTable = MergeUsersWithDataTable(users, dataTable);
            }

            _adumObj = null;
            users = null;
            return dataTable;
        }

        /// <summary>
        /// Reads only OrganizationalUnitName from parms and maps no property clauses, so the
        /// directory filter is FILTER_USER plus the caller's query. The OU is then applied in
        /// memory, and users without an OU are kept, as in GetOrganizationalUnitUsers.
        /// </summary>
        internal DataTable GetOrganizationalUnitUsersWithQuery(Dictionary<string, object> props, Dictionary<string, object> parms, string query, List<string> requestedproperties)
        {
            object oparm = null;

            if (parms.ContainsKey("OrganizationalUnitName"))
                parms.TryGetValue("OrganizationalUnitName", out oparm);

            string additionalOUs = oparm == null ? null : oparm.ToString();

            var _common = new Common();
            ADUM.K2UserManager2 _adumObj = _common.InitAdum(_ldapPaths, _domains);

            query = FILTER_USER.Insert(FILTER_USER.Length - 1, query);

            // Always add objectSID if there is a property selection - for consistency with other SmartObject calls and method descriptions
            if (requestedproperties.Count > 0)
            {
                requestedproperties.Add("objectSID");
            }

            IK2Users users = _adumObj.FindSecurityUsersWithQuery(query, requestedproperties.ToArray());
            DataTable dataTable = GetDataTable();
            if (users != null)
            {
                foreach (ADUM.K2UserManager2.K2User user in users)
                {
                    if (!string.IsNullOrEmpty(additionalOUs) && !string.IsNullOrEmpty(user.OU))
                    {
                        // A value with backslashes is reduced to its second part, in lower case,
                        // so "DOM\Sales" becomes "sales" and "Sales" stays "sales". additionalOUs
                        // is overwritten, but splitting the reduced value again gives the same
                        // text, so every later user is compared against the same name.
                        string[] tokens = additionalOUs.ToLower().Split(new char[] { '\\' });
                        additionalOUs = tokens.Length > 1 ? tokens[1] : tokens[0];

                        if (string.Equals(user.OU.ToLower(), additionalOUs.ToLower(), StringComparison.InvariantCultureIgnoreCase))
                        {
                            DataRow row = MergeUserWithDataRow(user, dataTable);
                            dataTable.Rows.Add(row);
                        }
                    }
                    else
                    {
                        DataRow row = MergeUserWithDataRow(user, dataTable);
                        dataTable.Rows.Add(row);
                    }
                }
            }

            users = null;

            return dataTable;
        }

        /// <summary>
        /// Searches in two stages: first for groups matching the mapped UserPeers clauses inside
        /// FILTER_GROUP, then, for each group, for users who are members of it and match the
        /// caller's query. Each peer is collected once, names containing UserName are left out, and
        /// the rest can then be narrowed to the PrimaryOU value.
        /// </summary>
        internal DataTable GetUserPeersWithQuery(Dictionary<string, object> props, Dictionary<string, object> parms, string query, List<string> requestedproperties)
        {
            object oPrimaryGroup = null;
            object oOrganizationalUnit = null;
            if (parms.ContainsKey("UserName"))
                parms.TryGetValue("UserName", out oPrimaryGroup);
            if (parms.ContainsKey("PrimaryOU"))
                parms.TryGetValue("PrimaryOU", out oOrganizationalUnit);

            string s_primaryGroup = oPrimaryGroup == null ? null : oPrimaryGroup.ToString();
            string ou = oOrganizationalUnit == null ? null : oOrganizationalUnit.ToString();
            // query2 keeps the caller's clauses because query is overwritten inside the loop. Each
            // group's filter is rebuilt from query2, so the memberOf clause of one group never
            // carries over into the next.
            string query2 = query;

            var _common = new Common();
            ADUM.K2UserManager2 _adumObj = _common.InitAdum(_ldapPaths, _domains);

            //Get property mappings and create query string
            string pMappings = _common.MapServicePropertiesToADUMPropertiesForQueryType(parms, Common.eQueryType.UserPeers, requestedproperties);
            // The mapped clauses are inserted before the last ')' of FILTER_GROUP. When the
            // mapping returns an empty string, the group search uses FILTER_GROUP alone.
            pMappings = FILTER_GROUP.Insert(FILTER_GROUP.Length - 1, pMappings);

            // The group search receives requestedproperties before objectSID is added, so it asks
            // for exactly the attributes in the caller's list.
            IK2Groups groups = _adumObj.FindSecurityGroupsWithQuery(pMappings, requestedproperties.ToArray());

            List<ADUM.K2UserManager2.K2User> kusers = new List<ADUM.K2UserManager2.K2User>();

            if (groups != null)
            {
                List<string> usernames = new List<string>();

                // Always add objectSID if there is a property selection - for consistency with other SmartObject calls and method descriptions
                if (requestedproperties.Count > 0)
                {
                    // objectSID is added only when some group was found and after the group search
                    // has run, so it applies only to the member searches below.
                    requestedproperties.Add("objectSID");
                }

                foreach (IK2Group group in groups)
                {
                    // Each pass builds FILTER_USER with one memberOf clause for the current group
                    // followed by query2, as in "...:=2)(memberOf=<value>)<query2>)". The value is
                    // the result of Tokenize with the MEMBEROF token, passed through
                    // EscapeFilterChars with false.
                    query = FILTER_USER.Insert(FILTER_USER.Length - 1, "(memberOf=" + Common.EscapeFilterChars(Common.Tokenize("MEMBEROF", group.Name), false) + ")" + query2);
                    foreach (ADUM.K2UserManager2.K2User user in _adumObj.FindSecurityUsersWithQuery(query, requestedproperties.ToArray()))
                    {
                        // Uses the same one-copy-per-name rule and case-sensitive substring
                        // exclusion as GetUserPeers, so a user in two matching groups is taken
                        // from the first group only.
                        if (!usernames.Contains(user.Name) && !user.Name.Contains(s_primaryGroup))
                        {
                            kusers.Add(user);
                            usernames.Add(user.Name);
                        }
                    }
                }
            }

            DataTable dataTable = GetDataTable();

            // If valid result
            if (kusers != null)
            {
                foreach (ADUM.K2UserManager2.K2User user in kusers)
                {
                    if (!String.IsNullOrEmpty(ou))
                    {
                        // This second check removes the user itself by exact, case-insensitive
                        // name. That covers a differently cased name that the substring test above
                        // let through. Users without an OU are skipped.
                        if (string.Equals(user.OU, ou, StringComparison.InvariantCultureIgnoreCase) && !String.Equals(user.Name, s_primaryGroup, StringComparison.InvariantCultureIgnoreCase))
                        {
                            DataRow row = MergeUserWithDataRow(user, dataTable);
                            dataTable.Rows.Add(row);
                        }
                    }
                    else
                    {
                        DataRow row = MergeUserWithDataRow(user, dataTable);
                        dataTable.Rows.Add(row);
                    }
                }
            }

            _adumObj = null;
            kusers = null;

            return dataTable;
        }

        /// <summary>
        /// Generates a table of users (user SmartBox properties) by the provided path
        /// </summary>
        /// <param name="props"></param>
        /// <param name="parms"></param>
        /// <param name="query"></param>
        /// <param name="requestedproperties"></param>
        /// <returns></returns>
        internal DataTable GetUsersByPathWithQuery(Dictionary<string, object> props, Dictionary<string, object> parms, string query, List<string> requestedproperties)
        {
            object oparm = null;
            
            if (parms.ContainsKey("LDAP"))
                parms.TryGetValue("LDAP", out oparm);

            // An absent LDAP key leaves ldap null, and ToUpper below then throws
            // NullReferenceException, so this method needs the LDAP parameter.
            string ldap = oparm == null ? null : oparm.ToString();

            if (!ldap.ToUpper().StartsWith("LDAP://", StringComparison.OrdinalIgnoreCase))
            {
                ldap = "LDAP://" + ldap;
            }

            var _common = new Common();
            ADUM.K2UserManager2 _adumObj = _common.InitAdum(_ldapPaths, _domains);

            query = FILTER_USER.Insert(FILTER_USER.Length - 1, query);
            
            // Always add objectSID if there is a property selection - for consistency with other SmartObject calls and method descriptions
            if (requestedproperties.Count > 0)
            {
                requestedproperties.Add("objectSID");
            }

            // The path limits where the search looks, and FILTER_USER plus the caller's query
            // selects the users within it. parms supplies only the path and no mapped clauses.
            IK2Users users = _adumObj.FindSecurityOUMembersWithQuery(ldap, query, requestedproperties.ToArray());
            DataTable dataTable = GetDataTable();
            if (users != null)
            {
                dataTable = MergeUsersWithDataTable(users, dataTable);
            }

            users = null;
            return dataTable;
        }

        /// <summary>
        /// Builds the empty 24-column string table used by every WithQuery method, with the same
        /// names and order as the inline tables in the other lookups. MergeUserWithDataRow writes
        /// to exactly these names, so a column added here needs a matching assignment there.
        /// </summary>
        private DataTable GetDataTable()
        {
            DataTable dataTable = new DataTable("Users") { Columns = {
                { "Name", typeof(string) },
                { "DisplayName", typeof(string) },
                { "Email", typeof(string) },
                { "Description", typeof(string) },
                { "Manager", typeof(string) },
                { "PrimaryGroup", typeof(string) },
                { "OrganizationalUnit", typeof(string) },
                { "SipAccount", typeof(string) },
                { "DistinguishedName", typeof(string) },
                { "Domain", typeof(string) },
                { "TelephoneNumber", typeof(string) },
                { "Mobile", typeof(string) },
                { "HomePage", typeof(string) },
                { "FaxNumber", typeof(string) },
                { "HomePhone", typeof(string) },
                { "IPPhone", typeof(string) },
                { "StreetAddress", typeof(string) },
                { "City", typeof(string) },
                { "Country", typeof(string) },
                { "State", typeof(string) },
                { "Department", typeof(string) },
                { "Company", typeof(string) },
                { "Title", typeof(string) },
                { "Office", typeof(string) }
                }};

            return dataTable;
        }

        /// <summary>
        /// An empty ou returns every user. Otherwise, only users whose OU equals it, ignoring case,
        /// are added, and users with no OU are skipped. The same table that was passed in is
        /// filled and returned.
        /// </summary>
        private DataTable MergeUsersWithDataTable(IK2Users users, DataTable datatable, string ou = "")
        {
            // Every caller checks users for null before calling, because a foreach over a null
            // collection throws NullReferenceException.
            foreach (ADUM.K2UserManager2.K2User user in users)
            {
                if (!string.IsNullOrEmpty(ou))
                {
                    if (string.Equals(user.OU, ou, StringComparison.InvariantCultureIgnoreCase))
                    {
                        DataRow row = MergeUserWithDataRow(user, datatable);
                        datatable.Rows.Add(row);
                    }
                }
                else
                {
                    DataRow row = MergeUserWithDataRow(user, datatable);
                    datatable.Rows.Add(row);
                }
            }

            return datatable;
        }

        /// <summary>
        /// Returns a detached row that has the table's columns. The caller must add it to Rows, as
        /// every caller does. The extended values are converted with ToString, and null becomes "",
        /// so these columns hold strings rather than the raw Properties values the inline lookups
        /// store.
        /// </summary>
        private DataRow MergeUserWithDataRow(ADUM.K2UserManager2.K2User user, DataTable datatable)
        {
            DataRow row = datatable.NewRow();
            row["Name"] = user.Name;
            row["DisplayName"] = user.DisplayName;
            row["Email"] = user.Email;
            row["Description"] = user.Description;
            row["Manager"] = user.Manager;
            row["PrimaryGroup"] = user.GroupName;
            row["OrganizationalUnit"] = user.OU;
            // SipAccount is read from the SipAccount member rather than from Properties as in the
            // inline lookups, and it is stored without the null check the later fields get.
            row["SipAccount"] = user.SipAccount;
            row["DistinguishedName"] = user.Properties["DistinguishedName"] != null ? user.Properties["DistinguishedName"].ToString() : "";
            row["Domain"] = user.Properties["Domain"] != null ? user.Properties["Domain"].ToString() : "";
            row["TelephoneNumber"] = user.Properties["TelephoneNumber"] != null ? user.Properties["TelephoneNumber"].ToString() : "";
            row["Mobile"] = user.Properties["Mobile"] != null ? user.Properties["Mobile"].ToString() : ""; 
            row["HomePage"] = user.Properties["HomePage"] != null ? user.Properties["HomePage"].ToString() : "";
            row["FaxNumber"] = user.Properties["FaxNumber"] != null ? user.Properties["FaxNumber"].ToString() : "";
            row["HomePhone"] = user.Properties["HomePhone"] != null ? user.Properties["HomePhone"].ToString() : "";
            row["IPPhone"] = user.Properties["IPPhone"] != null ? user.Properties["IPPhone"].ToString() : "";
            row["StreetAddress"] = user.Properties["StreetAddress"] != null ? user.Properties["StreetAddress"].ToString() : "";
            row["City"] = user.Properties["City"] != null ? user.Properties["City"].ToString() : "";
            row["Country"] = user.Properties["Country"] != null ? user.Properties["Country"].ToString() : "";
            row["State"] = user.Properties["State"] != null ? user.Properties["State"].ToString() : "";
            row["Department"] = user.Properties["Department"] != null ? user.Properties["Department"].ToString() : "";
            row["Company"] = user.Properties["Company"] != null ? user.Properties["Company"].ToString() : "";
            row["Title"] = user.Properties["Title"] != null ? user.Properties["Title"].ToString() : "";
            row["Office"] = user.Properties["Office"] != null ? user.Properties["Office"].ToString() : "";

            return row;
        }

        #region IDisposable Members

        /// <summary>
        /// Sets the path and domain lists to null without changing the lists themselves, which may
        /// be shared with the caller. GetUserDetails would then throw NullReferenceException at
        /// _ldapPaths.Count, so an instance must not run lookups after Dispose.
        /// </summary>
        public void Dispose()
        {
            _ldapPaths = null;
            _domains = null;
        }

        #endregion
    }

    #endregion
}
