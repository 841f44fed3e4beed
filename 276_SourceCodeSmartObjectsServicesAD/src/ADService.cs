/*
 * Exposes Active Directory users, groups and organizational units as service objects and runs
 * their list and lookup methods against one or more LDAP paths. DescribeSchema and Execute both
 * call GetConfigData first, which reads the semicolon-separated LDAP and NETBIOSNAME settings into
 * paired lists and reads the error and nested-group flags into fields. Execute then walks each
 * service object's methods and gathers the non-empty property and parameter values. It turns the
 * method filter into an LDAP query through ADFilter, may combine it with an attribute filter from
 * configuration, and dispatches by method name. Each dispatch goes to a thin wrapper that builds a
 * User, Group or OrganizationalUnit helper from the shared fields and returns its DataTable, which
 * becomes the package's result.
 */
using System;
using System.Collections.Generic;
using System.Data;
using SourceCode.SmartObjects.Services;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using System.Data.Odbc;

namespace SourceCode.SmartObjects.Services.AD
{
    /// <summary>
    /// Service broker whose configuration fields are filled by GetConfigData and then handed to
    /// each User, Group or OrganizationalUnit helper it creates, so a helper sees the settings as
    /// they stood when Execute reached it.
    /// </summary>
    public class ADService : ServiceAssemblyBase
    {
        
        /// <summary>
        /// Recomputed for every method in Execute from ADattributeFilterEnabled and the method
        /// name, then read by the WithQuery wrappers' ArgumentException handlers, so those handlers
        /// see the value set for the method currently being run.
        /// </summary>
        internal bool _adAttributeFilterEnabled = false;    //ADServices Specific Filter

        #region Variables

        private string RootDSE = string.Empty;
        /// <summary>
        /// LDAP paths and NetBIOS domain names, paired by index: entry 0 of each list describes the
        /// same domain. GetConfigData rejects a configuration where the two counts differ.
        /// </summary>
        internal List<string> _ldapPaths = new List<string>();
        internal List<string> _domains = new List<string>();
        /// <summary>
        /// Defaults to true when RAISEERROR is absent. It is handed only to the details lookups and
        /// the groups-by-user calls.
        /// </summary>
        internal bool _raiseError = true;
        /// <summary>
        /// Both nested-group flags reach only the users-by-group calls, with and without a query.
        /// </summary>
        internal bool _resolveNestedGroups = false;
        internal bool _returnAllUsersInNestedGroups = false;
        #endregion


        #region Describe
        /// <summary>
        /// Sets the service's names from resources and loads configuration. It then asks temporary
        /// User, Group and OrganizationalUnit instances for their service object descriptions and
        /// registers the three descriptions before calling the base implementation.
        /// </summary>
        public override string DescribeSchema()
        {
            //Set Service Name, Display Name, Description
            this.Service.Name = Resources.ADServiceName;
            this.Service.MetaData.DisplayName = Resources.ADServiceDisplayName;
            this.Service.MetaData.Description = Resources.ADServiceDescription;

            // Load Config Data
            this.GetConfigData();

            //Create Service Objects.
            User user = new User();
            Group group = new Group();
            OrganizationalUnit ou = new OrganizationalUnit();
            // Each helper produces its own object description. Failures recorded by GetConfigData
            // above only mark the service package and do not stop the schema from being built, but
            // a FormatException from its flag parsing would propagate out of this method.
            ServiceObject userObject = user.DescribeUserObject();
            ServiceObject groupObject = group.DescribeGroupObject();
            ServiceObject ouObject = ou.DescribeOUObject();
            // The helpers are needed only to produce the descriptions, so they are disposed before
            // the objects are registered.
            user.Dispose();
            group.Dispose();
            group = null;
            ou.Dispose();
            ou = null;
            this.Service.ServiceObjects.Create(userObject);
            this.Service.ServiceObjects.Create(groupObject);
            this.Service.ServiceObjects.Create(ouObject);
            return base.DescribeSchema();
        }
        #endregion

        #region Execute

        /// <summary>
        /// Runs the requested method. For each service object it scans the methods until a name
        /// matches a supported operation, runs that operation and breaks to the next object. The
        /// table from the last matched method becomes ResultTable. Any exception is turned into an
        /// error message with IsSuccessful set to false rather than propagating to the caller.
        /// </summary>
        public override void Execute()
        {
            // Cleared first so that an early return on bad configuration, or a caught exception,
            // leaves no stale result from an earlier call.
            this.ServicePackage.ResultTable = null;
            DataTable resultDataTable = new DataTable("Result");

            try
            {
                // Get config data
                this.ServicePackage.IsSuccessful = true;
                // IsSuccessful is reset to true just above because GetConfigData reports problems
                // only by setting it to false and adding a message. The check below stops before
                // any directory call is made.
                this.GetConfigData();
                if (!this.ServicePackage.IsSuccessful)
                {
                    return;
                }

               //Run methods.
                foreach (ServiceObject so in this.Service.ServiceObjects)
	            {
		            foreach(SourceCode.SmartObjects.Services.ServiceSDK.Objects.Method method in so.Methods)
		            {
                        #region ADService filter
                        // Per-method filter state. The four attribute strings stay empty unless
                        // the attribute filter is enabled for this method and at least one of its
                        // keys is present.
                        ServiceConfiguration conf = this.Service.ServiceConfiguration;
                        string adsFilter = "";
                        bool blUseEndsWith=true;
                        bool blLoadSearchProperties=true;
                        string adAttributeOperator="";
                        string adAttributeIncludeNonSet="";
                        string adAttributeFilterType="";
                        string adAttributeFilterValue="";
                        // bool.TryParse writes false into its out variable when the text is not a
                        // valid boolean. An unparseable UseEndsWith or LoadSearchProperties
                        // therefore turns the default true into false, while a missing key keeps
                        // true.
                        if (conf["UseEndsWith"] != null) {
                            bool.TryParse(conf["UseEndsWith"].ToString(), out blUseEndsWith);
                        }
                        if (conf["LoadSearchProperties"] != null) {
                            bool.TryParse(conf["LoadSearchProperties"].ToString(), out blLoadSearchProperties);
                        }
                        // When this key is missing, the shared field keeps whatever value the
                        // previous method left, unless the name check below clears it.
                        if(conf["ADattributeFilterEnabled"] != null) {
                            bool.TryParse(conf["ADattributeFilterEnabled"].ToString(), out _adAttributeFilterEnabled);
                        }
                        // The attribute filter applies only to user-returning methods: names
                        // containing User, except GetGroupsByUser, which also contains User but
                        // returns groups. For example, GetUsersByGroup keeps the setting, while
                        // GetGroups and GetGroupsByUser force it off.
                        if(!method.Name.Contains("User") || method.Name.Contains("GetGroupsByUser")) {
                            _adAttributeFilterEnabled=false;
                        }
                        if (_adAttributeFilterEnabled) {
                            // Reads the four attribute settings as text. The later placeholder
                            // comparison decides whether they are actually used.
                            if (conf["ADattributeOperator"] != null || conf["ADattributeIncludeNonSet"] != null || conf["ADattributeFilterType"] != null || conf["ADattributeFilterValue"] != null) {
                                adAttributeOperator = conf["ADattributeOperator"].ToString();
                                adAttributeIncludeNonSet = conf["ADattributeIncludeNonSet"].ToString();
                                adAttributeFilterType = conf["ADattributeFilterType"].ToString();
                                adAttributeFilterValue = conf["ADattributeFilterValue"].ToString();
                            }
                        }
                        #endregion
                        // Only properties whose value is non-null and has a non-empty string form
                        // are passed on, so an empty input is treated the same as an absent one.
                        // Dictionary.Add throws on a repeated name, which would end in the catch
                        // at the bottom.
                        Dictionary<string, object> methodProperties = new Dictionary<string, object>();
			            foreach (SourceCode.SmartObjects.Services.ServiceSDK.Objects.Property prop in so.Properties)
			            {
                            if (prop.Value != null && (prop.Value).ToString() != string.Empty)
                            {
                                methodProperties.Add(prop.Name, prop.Value);
                            }
			            }

			            // Method parameters are collected the same way. Most of the plain wrappers
			            // search by these, while the users, groups and organizational units list
			            // calls search by the properties.
			            Dictionary<string, object> methodPrarmaters = new Dictionary<string, object>();
			            foreach (SourceCode.SmartObjects.Services.ServiceSDK.Objects.MethodParameter param in method.MethodParameters)
			            {
                            if (param.Value != null && (param.Value).ToString() != string.Empty)
                            {
                                methodPrarmaters.Add(param.Name, param.Value);
                            }
			            }

                        // The LDAP filter is built from the object's first method's filter and
                        // name. It is given the service's paths and domains so that domain
                        // expressions can be resolved. The dispatch below treats an empty result
                        // from ToString as no filter.
                        ADFilter filterexpression = new ADFilter(so.Methods[0].Filter, blUseEndsWith);
                        filterexpression.MethodName = so.Methods[0].Name;
                        filterexpression.LDAPPaths = this._ldapPaths;
                        filterexpression.Domains = this._domains;
                        string filter = filterexpression.ToString();
                        #region ADServices Filter
                        if(_adAttributeFilterEnabled){
                            // The attribute filter is used when any of the four settings differs,
                            // ignoring case, from the placeholder default written by
                            // GetConfigSection. For example, an operator changed from its
                            // placeholder still enables the filter while the other three keep
                            // theirs. All four left at their placeholders falls back to the plain
                            // filter.
                            if(!adAttributeOperator.ToLower().Equals("operator to use for filter") || !adAttributeIncludeNonSet.ToLower().Equals("include users with filter not set") || !adAttributeFilterType.ToLower().Equals("filter type") || !adAttributeFilterValue.ToLower().Equals("filter value")) {
                                //using ADServices Filter
                                if(methodProperties.Count>0 && string.IsNullOrEmpty(filter)){
                                    // With property values supplied and no method filter, the
                                    // attribute filter is built from the properties. Otherwise it
                                    // is combined with the existing filter text. The operator and
                                    // include-non-set values are lower-cased; the filter type and
                                    // value are passed as typed.
                                    adsFilter = filterexpression.ADServiceFilterWithProperties(methodProperties, adAttributeOperator.ToLower(),adAttributeIncludeNonSet.ToLower(), adAttributeFilterType, adAttributeFilterValue);
                                    }
                                else {
                                    adsFilter = filterexpression.ADServiceFilterOnly(adAttributeOperator.ToLower(), adAttributeIncludeNonSet.ToLower(), adAttributeFilterType, adAttributeFilterValue, filter);
                                }
                            } else {
                                // The placeholders are unchanged, so the method filter is used as
                                // is.
                                adsFilter = filter;
                            }
                        } else {
                            // The attribute filter is off for this method, so the query is exactly
                            // the method filter text.
                            adsFilter = filter;
                        }
                        #endregion
                        //Update expression lookup if it used domain expressions to use full ldap path and netbios name.
                        if(filterexpression.HasDomainExpression){
                            // A filter with domain expressions replaces the service's paths and
                            // domains with those held by the ADFilter. The wrapper called below,
                            // and any later method in this run, then search with them.
                            this._ldapPaths = filterexpression.LDAPPaths;
                            this._domains = filterexpression.Domains;
                        }

                        //filter only properties requested
                        bool filterFields = false;
                        // Stays empty unless ReturnOnlyFilteredFields parses as true, in which
                        // case only the properties named in the filter are requested from the
                        // query calls.
                        List<string> reqProps = new List<string>();
                        if (conf["ReturnOnlyFilteredFields"] != null)
                        {
                            if (Boolean.TryParse(conf["ReturnOnlyFilteredFields"].ToString(), out filterFields))
                            {
                                if (filterFields)
                                {
                                    reqProps = filterexpression.RequestedProperties;
                                }
                            }
                        }


                        // Method names are matched case-insensitively against resource names or
                        // literals. Each matching branch breaks out of the method loop, so at most
                        // one method runs per service object, and its table overwrites any table
                        // from an earlier object.
                        if (string.Equals(method.Name.ToLower(), Resources.methGetUsers.ToLower(),StringComparison.InvariantCultureIgnoreCase) == true)
                        {
                            // No query text and no domain expression means the plain call;
                            // otherwise the query call receives the combined filter. UseEndsWith
                            // and LoadSearchProperties are passed only to the users and groups
                            // list calls.
                            if (String.IsNullOrEmpty(adsFilter) == true && !filterexpression.HasDomainExpression)
                            {
                                resultDataTable = this.GetUsers(methodProperties, methodPrarmaters, blUseEndsWith, blLoadSearchProperties);
                                break;
                            }
                            resultDataTable = this.GetUsersWithQuery(methodProperties, methodPrarmaters, adsFilter, reqProps, blUseEndsWith, blLoadSearchProperties);
                            // Clears the first method's filter after it has been turned into the
                            // query passed above. The plain branch leaves the filter in place.
                            so.Methods[0].Filter = null;
                            break;

                        }
                        else if (string.Equals(method.Name.ToLower(), Resources.methGetUserDetails.ToLower(),StringComparison.InvariantCultureIgnoreCase) == true)
                        {
                            // Details lookups take no query and always use the parameter values,
                            // so they ignore any filter built above.
                            resultDataTable = this.GetUserDetails(methodProperties, methodPrarmaters);
                            break;
                        }
                        else if (string.Equals(method.Name.ToLower(), Resources.methGetUsersByGroup.ToLower(), StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (String.IsNullOrEmpty(adsFilter) == true && !filterexpression.HasDomainExpression)
                            {
                                resultDataTable = this.GetUsersByGroup(methodProperties, methodPrarmaters);
                                break;
                            }
                            resultDataTable = this.GetUsersByGroupWithQuery(methodProperties, methodPrarmaters, adsFilter, reqProps);
                            so.Methods[0].Filter = null;
                            break;
                        }
                        else if (string.Equals(method.Name.ToLower(), Resources.methGetOrganizationalUnitUsers.ToLower(), StringComparison.InvariantCultureIgnoreCase) == true)
                        {
                            if (String.IsNullOrEmpty(adsFilter) == true && !filterexpression.HasDomainExpression)
                            {
                                resultDataTable = this.GetOrganizationalUnitUsers(methodProperties, methodPrarmaters);
                                break;
                            }
                            resultDataTable = this.GetOrganizationalUnitUsersWithQuery(methodProperties, methodPrarmaters, adsFilter, reqProps);
                            so.Methods[0].Filter = null;
                            break;
                        }
                        else if (string.Equals(method.Name.ToLower(), Resources.methGetUserPeers.ToLower(), StringComparison.InvariantCultureIgnoreCase) == true)
                        {
                            if (String.IsNullOrEmpty(adsFilter) == true && !filterexpression.HasDomainExpression)
                            {
                                resultDataTable = this.GetUserPeers(methodProperties, methodPrarmaters);
                                break;
                            }
                            resultDataTable = this.GetUserPeersWithQuery(methodProperties, methodPrarmaters, adsFilter, reqProps);
                            so.Methods[0].Filter = null;
                            break;
                        }
                        else if (string.Equals(method.Name.ToLower(), Resources.methGetUsersByPath.ToLower(), StringComparison.InvariantCultureIgnoreCase) == true)
                        {
                            if (String.IsNullOrEmpty(adsFilter) == true && !filterexpression.HasDomainExpression)
                            {
                                resultDataTable = this.GetUsersByPath(methodProperties, methodPrarmaters);
                                break;
                            }
                            resultDataTable = this.GetUsersByPathWithQuery(methodProperties, methodPrarmaters, adsFilter, reqProps);
                            so.Methods[0].Filter = null;
                            break;
                        }
                        else if (string.Equals(method.Name.ToLower(), "getgroups", StringComparison.InvariantCultureIgnoreCase) == true)
                        {
                            if (String.IsNullOrEmpty(adsFilter) == true && !filterexpression.HasDomainExpression)
                            {
                                resultDataTable = this.GetGroups(methodProperties, methodPrarmaters, blUseEndsWith, blLoadSearchProperties);
                                break;
                            }
                            resultDataTable = this.GetGroupsWithQuery(methodProperties, methodPrarmaters, adsFilter, reqProps, blUseEndsWith, blLoadSearchProperties);
                            so.Methods[0].Filter = null;
                            break;
                        }
                        else if (string.Equals(method.Name.ToLower(), "getgroupsbyuser", StringComparison.InvariantCultureIgnoreCase) == true)
                        {
                            if (String.IsNullOrEmpty(adsFilter) == true && !filterexpression.HasDomainExpression)
                            {
                                resultDataTable = this.GetGroupsByUser(methodProperties, methodPrarmaters);
                                break;
                            }
                            resultDataTable = this.GetGroupsByUserWithQuery(methodProperties, methodPrarmaters, adsFilter, reqProps);
                            so.Methods[0].Filter = null;
                            break;
                        }
                        else if (string.Equals(method.Name.ToLower(), "getgroupdetails", StringComparison.InvariantCultureIgnoreCase) == true)
                        {
                            // Group details, like user details, runs without the filter regardless
                            // of its content.
                            resultDataTable = this.GetGroupDetails(methodProperties, methodPrarmaters);
                            break;
                        }
                        else if (string.Equals(method.Name.ToLower(), "getorganizationalunitgroups", StringComparison.InvariantCultureIgnoreCase) == true)
                        {
                            if (String.IsNullOrEmpty(adsFilter) == true && !filterexpression.HasDomainExpression)
                            {
                                resultDataTable = this.GetOrganizationalUnitGroups(methodProperties, methodPrarmaters);
                                break;
                            }
                            resultDataTable = this.GetOrganizationalUnitGroupsWithQuery(methodProperties, methodPrarmaters, adsFilter, reqProps);
                            so.Methods[0].Filter = null;
                            break;
                        }
                        else if (string.Equals(method.Name.ToLower(), "getorganizationalunits", StringComparison.InvariantCultureIgnoreCase) == true)
                        {
                            if (String.IsNullOrEmpty(adsFilter) == true && !filterexpression.HasDomainExpression)
                            {
                                resultDataTable = this.GetOrganizationalUnits(methodProperties, methodPrarmaters);
                                break;
                            }
                            resultDataTable = this.GetOrganizationalUnitsWithQuery(methodProperties, methodPrarmaters, adsFilter, reqProps);
                            so.Methods[0].Filter = null;
                            break;
                        }
                        else if (string.Equals(method.Name.ToLower(), "getorganizationalunitdetails", StringComparison.InvariantCultureIgnoreCase) == true)
                        {
                            resultDataTable = this.GetOrganizationalUnitDetails(methodProperties, methodPrarmaters);
                            break;
                        }
                        else
                        {
                            // A name outside this list moves on to the next method of the same
                            // object.
                            continue;
                        }
                    }
	            }
                // If no method name matched, this is the empty table named Result created at the
                // start. It is null when a WithQuery wrapper swallowed an ArgumentException
                // because the attribute filter was enabled.
                this.ServicePackage.ResultTable = resultDataTable;
                this.ServicePackage.IsSuccessful = true;
            }
            catch (Exception ex)
            {
                // Any failure from configuration parsing, filter building or a search is reported
                // as an error message instead of being thrown to the host.
                this.ServicePackage.IsSuccessful = false;
                this.ServicePackage.ServiceMessages.Add(new ServiceMessage(ex.Message, MessageSeverity.Error));
            }

        }
        #endregion


        /// <summary>
        /// Registers every configuration key with its default text. The four ADattribute defaults
        /// are placeholder phrases that Execute compares, ignoring case, to detect whether the
        /// attribute filter has been set up. LDAP and NETBIOSNAME take semicolon-separated lists
        /// whose positions must match, as in the sample values.
        /// </summary>
        public override string GetConfigSection()
        {
            this.Service.ServiceConfiguration.Add("LDAP", true, "LDAP://DC=DOMAIN1,DC=COM;LDAP://DC=DOMAIN2,DC=COM");
            this.Service.ServiceConfiguration.Add("NETBIOSNAME", true, "DOMAIN1;DOMAIN2");
            this.Service.ServiceConfiguration.Add("RAISEERROR", false, "True");
            this.Service.ServiceConfiguration.Add("ResolveNestedGroups", false, "False");
            this.Service.ServiceConfiguration.Add("ReturnAllUsersInNestedGroups", false, "False");
            // Impersonation is switched off for this service's authentication settings.
            this.Service.ServiceConfiguration.ServiceAuthentication.Impersonate = false;
            this.Service.ServiceConfiguration.Add("ReturnOnlyFilteredFields", false, "False");
            this.Service.ServiceConfiguration.Add("UseEndsWith", true, "True");
            this.Service.ServiceConfiguration.Add("LoadSearchProperties", true, "True");
            this.Service.ServiceConfiguration.Add("ADattributeFilterEnabled", false, "False");
            this.Service.ServiceConfiguration.Add("ADattributeOperator", false, "Operator to use for filter");
            this.Service.ServiceConfiguration.Add("ADattributeIncludeNonSet", false, "Include users with filter not set");
            this.Service.ServiceConfiguration.Add("ADattributeFilterType", false, "Filter Type");
            this.Service.ServiceConfiguration.Add("ADattributeFilterValue", false, "Filter Value");

            return base.GetConfigSection();
        }

        /// <summary>
        /// Validates configuration and loads it into the fields. Each failure sets IsSuccessful to
        /// false, adds a message and returns, so the fields handled after the failing check keep
        /// their earlier values. Presence is checked before emptiness because calling ToString on a
        /// missing key's null entry would throw.
        /// </summary>
        private void GetConfigData()
        {
            SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceConfiguration conf = this.Service.ServiceConfiguration;

            if (conf["LDAP"] == null)
            {
                this.ServicePackage.IsSuccessful = false;
                this.ServicePackage.ServiceMessages.Add(new ServiceMessage("LDAP must be set", MessageSeverity.Error));
                return;
            }
            if (conf["NETBIOSNAME"] == null)
            {
                this.ServicePackage.IsSuccessful = false;
                this.ServicePackage.ServiceMessages.Add(new ServiceMessage("NETBIOSNAME must be set", MessageSeverity.Error));
                return;
            }
            if (String.IsNullOrEmpty(conf["LDAP"].ToString()))
            {
                this.ServicePackage.IsSuccessful = false;
                this.ServicePackage.ServiceMessages.Add(new ServiceMessage("LDAP must be set. Multiple LDAP paths must be seperated using a semi-colon (;)", MessageSeverity.Error));
                return;
            }
            if (String.IsNullOrEmpty(conf["NETBIOSNAME"].ToString()))
            {
                this.ServicePackage.IsSuccessful = false;
                this.ServicePackage.ServiceMessages.Add(new ServiceMessage("NETBIOSNAME must be set. Multiple NETBIOSNAMES must be seperated using a semi-colon (;)", MessageSeverity.Error));
                return;
            }
            string[] ldapPath = conf["LDAP"].ToString().Split(';');
            string[] netbiosname = conf["NETBIOSNAME"].ToString().Split(';');

            for (int i = 0; i < ldapPath.Length; i++)
            {
                this._ldapPaths.Add(ldapPath[i]);
            }
            for (int i = 0; i < netbiosname.Length; i++)
            {
                this._domains.Add(netbiosname[i]);
            }
            // Paths and names are matched by position, so the counts must agree: two LDAP paths
            // need exactly two NetBIOS names.
            if (this._ldapPaths.Count != this._domains.Count)
            {
                this.ServicePackage.IsSuccessful = false;
                this.ServicePackage.ServiceMessages.Add(new ServiceMessage("Each LDAP path must have a corresponding NetBiosName value.", MessageSeverity.Error));
                return;
            }


            // bool.Parse accepts True or False in any case, with surrounding spaces, and throws
            // FormatException otherwise. That exception is not caught here, so in Execute it lands
            // in the outer catch.
            if (conf["RAISEERROR"] == null)
            {
                this._raiseError = true;
            }
            else
            {
                this._raiseError = bool.Parse(conf["RAISEERROR"].ToString());
            }
            // Missing nested-group keys reset both flags to false instead of keeping earlier
            // values.
            if (conf["ResolveNestedGroups"] != null)
            {
                this._resolveNestedGroups = bool.Parse(conf["ResolveNestedGroups"].ToString());
            }
            else
            {
                this._resolveNestedGroups = false;
            }
            if (conf["ReturnAllUsersInNestedGroups"] != null)
            {
                this._returnAllUsersInNestedGroups = bool.Parse(conf["ReturnAllUsersInNestedGroups"].ToString());
            }
            else
            {
                this._returnAllUsersInNestedGroups = false;
            }

        }

        /// <summary>
        /// Returns a new table holding only the rows of dt that match the filter text, used as a
        /// DataTable.Select expression, or returns dt itself when no filter is given. The copy has
        /// the same column names and types but none of the source's keys or constraints.
        /// </summary>
        private DataTable ApplyFilter(DataTable dt, SqlFilter sqlfilter)
        {
            if (sqlfilter != null)
            {
                string filter = sqlfilter.ToString();
                DataRow[] rows =dt.Select(filter);
                DataTable table = new DataTable(dt.TableName);
                foreach (DataColumn dc in dt.Columns)
                {
                    table.Columns.Add(new DataColumn(dc.ColumnName, dc.DataType));
                }
                // Rows are imported between BeginLoadData and EndLoadData, which suspends
                // notifications and constraint checks during the load. AcceptChanges then marks
                // every imported row as unchanged.
                table.BeginLoadData();
                if (rows !=null)
                {
                    foreach (DataRow dr in rows)
                    {
                        table.ImportRow(dr);
                    }
                }

                table.EndLoadData();
                table.AcceptChanges();
                return table;
            }
            else
            {
                return dt;
            }

        }


        #region Common

        /// <summary>
        /// The using block disposes the User helper once its table has been returned. Only the
        /// property values and the two search switches reach the search, and errors are rethrown to
        /// Execute's catch.
        /// </summary>
        public DataTable GetUsers(Dictionary<string, object> props, Dictionary<string, object> mParams, bool useendswith, bool loadsearchproperties)
        {
            try
            {
                using (User user = new User(this._ldapPaths, this._domains))
                {
                return user.GetUsers(props, useendswith, loadsearchproperties);
            }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region Users
        /// <summary>
        /// Hands the paths, domains and raise-error flag to the helper and looks up by parameter
        /// values. The helper is disposed in finally whether the lookup succeeds or throws.
        /// </summary>
        public DataTable GetUserDetails(Dictionary<string, object> props, Dictionary<string, object> mParams)
        {
            User user = new User();
            try
            {
                user._ldapPaths = this._ldapPaths;
                user._domains = this._domains;
                user._raiseError = this._raiseError;
                return user.GetUserDetails(mParams);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                user.Dispose();
                user = null;
            }

        }

        /// <summary>
        /// Of the plain wrappers, only this one passes the two nested-group flags to the helper.
        /// </summary>
        public DataTable GetUsersByGroup(Dictionary<string, object> props, Dictionary<string, object> mParams)
        {
            try
            {
                User usr = new User();
                usr._ldapPaths = this._ldapPaths;
                usr._domains = this._domains;
                usr._resolveNestedGroups = this._resolveNestedGroups;
                usr._returnAllUsersInNestedGroups = this._returnAllUsersInNestedGroups;
                return usr.GetUsersByGroup(mParams);
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Organizational unit users are found from the parameter values with only paths and
        /// domains set on the helper.
        /// </summary>
        public DataTable GetOrganizationalUnitUsers(Dictionary<string, object> props, Dictionary<string, object> mParams)
        {
            try
            {
                User usr = new User();
                usr._ldapPaths = this._ldapPaths;
                usr._domains = this._domains;

                return usr.GetOrganizationalUnitUsers(mParams);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Peers are looked up from the parameter values with paths and domains only.
        /// </summary>
        public DataTable GetUserPeers(Dictionary<string, object> props, Dictionary<string, object> mParams)
        {
            try
            {
                User usr = new User();
                usr._ldapPaths = this._ldapPaths;
                usr._domains = this._domains;

                return usr.GetUserPeers(mParams);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Users under a path are found from the parameter values with paths and domains only.
        /// </summary>
        public DataTable GetUsersByPath(Dictionary<string, object> props, Dictionary<string, object> mParams)
        {
            try
            {
                User usr = new User();
                usr._ldapPaths = this._ldapPaths;
                usr._domains = this._domains;

                return usr.GetUsersByPath(mParams);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion

        #region Groups

        /// <summary>
        /// Group search by property values with the UseEndsWith and LoadSearchProperties switches
        /// chosen in Execute.
        /// </summary>
        public DataTable GetGroups(Dictionary<string, object> props, Dictionary<string, object> mParams, bool useendswith, bool loadsearchproperties)
        {
            try
            {
                Group grp = new Group(this._ldapPaths, this._domains);
                return grp.GetGroups(props, useendswith, loadsearchproperties);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Group helpers receive paths and domains through the constructor. The details and
        /// groups-by-user calls also pass the raise-error flag.
        /// </summary>
        public DataTable GetGroupDetails(Dictionary<string, object> props, Dictionary<string, object> mParams)
        {
            try
            {
                Group grp = new Group(this._ldapPaths, this._domains);
                grp._raiseError = this._raiseError;
                return grp.GetGroupDetails(mParams);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public DataTable GetGroupsByUser(Dictionary<string, object> props, Dictionary<string, object> mParams)
        {
            try
            {
                Group grp = new Group(this._ldapPaths, this._domains);
                grp._raiseError = this._raiseError;
                return grp.GetGroupsByUser(mParams);
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Groups of an organizational unit are found from the parameter values.
        /// </summary>
        public DataTable GetOrganizationalUnitGroups(Dictionary<string, object> props, Dictionary<string, object> mParams)
        {
            try
            {
                Group grp = new Group(this._ldapPaths, this._domains);
                return grp.GetOrganizationalUnitGroups(mParams);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region Organizational Units

        /// <summary>
        /// Organizational units are listed by property values, not by parameters.
        /// </summary>
        public DataTable GetOrganizationalUnits(Dictionary<string, object> props, Dictionary<string, object> mParams)
        {
            try
            {
                OrganizationalUnit ou = new OrganizationalUnit(this._ldapPaths, this._domains);
                return ou.GetOrganizationalUnits(props);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Details lookup by parameter values with the raise-error flag passed to the helper.
        /// </summary>
        public DataTable GetOrganizationalUnitDetails(Dictionary<string, object> props, Dictionary<string, object> mParams)
        {
            try
            {
                OrganizationalUnit ou = new OrganizationalUnit(this._ldapPaths, this._domains);
                ou._raiseError = this._raiseError;
                return ou.GetOrganizationalUnitDetails(mParams);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion


        #region Filters

        #region Users

        /// <summary>
        /// Runs the combined LDAP query with the property and parameter values and the requested
        /// property list. While the attribute filter is enabled for the current method, an
        /// ArgumentException becomes a null result, so Execute sets ResultTable to null instead of
        /// reporting an error. With the filter off, the exception is rethrown.
        /// </summary>
        private DataTable GetUsersWithQuery(Dictionary<string, object> props, Dictionary<string, object> mParams, string query, List<string> requestedproperties, bool useendswith, bool loadsearchproperties)
        {
            try
            {
                using (User user = new User(this._ldapPaths, this._domains))
                {
                return user.GetUsersWithQuery(props, mParams, query, requestedproperties, useendswith, loadsearchproperties);
            }
            }
            catch (ArgumentException arg){
                if (this._adAttributeFilterEnabled) { return null; } else { throw arg; }
                }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// Passes the nested-group flags like the plain version and handles ArgumentException the
        /// same way as GetUsersWithQuery.
        /// </summary>
        private DataTable GetUsersByGroupWithQuery(Dictionary<string, object> props, Dictionary<string, object> mParams, string query, List<string> requestedproperties)
        {
            try
            {
                User usr = new User();
                usr._ldapPaths = this._ldapPaths;
                usr._domains = this._domains;
                usr._resolveNestedGroups = this._resolveNestedGroups;
                usr._returnAllUsersInNestedGroups = this._returnAllUsersInNestedGroups;
                return usr.GetUsersByGroupWithQuery(props, mParams, query, requestedproperties);
            }
            catch (ArgumentException arg)
            {
                if (this._adAttributeFilterEnabled) { return null; } else { throw arg; }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// Same ArgumentException handling as the other user query wrappers, with only paths and
        /// domains set on the helper.
        /// </summary>
        private DataTable GetOrganizationalUnitUsersWithQuery(Dictionary<string, object> props, Dictionary<string, object> mParams, string query, List<string> requestedproperties)
        {
            try
            {
                User usr = new User();
                usr._ldapPaths = this._ldapPaths;
                usr._domains = this._domains;

                return usr.GetOrganizationalUnitUsersWithQuery(props, mParams, query, requestedproperties);
            }
            catch (ArgumentException arg)
            {
                if (this._adAttributeFilterEnabled) { return null; } else { throw arg; }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Peers query with the same null-on-ArgumentException rule while the attribute filter is
        /// enabled.
        /// </summary>
        private DataTable GetUserPeersWithQuery(Dictionary<string, object> props, Dictionary<string, object> mParams, string query, List<string> requestedproperties)
        {
            try
            {
                User usr = new User();
                usr._ldapPaths = this._ldapPaths;
                usr._domains = this._domains;
                return usr.GetUserPeersWithQuery(props, mParams, query,requestedproperties);
            }
            catch (ArgumentException arg)
            {
                if (this._adAttributeFilterEnabled) { return null; } else { throw arg; }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Users-by-path query with the same null-on-ArgumentException rule while the attribute
        /// filter is enabled.
        /// </summary>
        private DataTable GetUsersByPathWithQuery(Dictionary<string, object> props, Dictionary<string, object> mParams, string query, List<string> requestedproperties)
        {
            try
            {
                User usr = new User();
                usr._ldapPaths = this._ldapPaths;
                usr._domains = this._domains;

                return usr.GetUsersByPathWithQuery(props, mParams, query,requestedproperties);
            }
            catch (ArgumentException arg)
            {
                if (this._adAttributeFilterEnabled) { return null; } else { throw arg; }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region Groups

        /// <summary>
        /// Group search by query. It has no ArgumentException case, so such errors always reach
        /// Execute's catch; the attribute filter is off for this method anyway, since its name
        /// lacks User. The helper is disposed when the using block exits.
        /// </summary>
        private DataTable GetGroupsWithQuery(Dictionary<string, object> props, Dictionary<string, object> mParams, string query, List<string> requestedproperties, bool useendswith, bool loadsearchproperties)
        {
            try
            {
                using (Group grp = new Group(this._ldapPaths, this._domains))
                {
                return grp.GetGroupsWithQuery(props, mParams, query, requestedproperties, useendswith, loadsearchproperties);
            }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Execute turns the attribute filter off for GetGroupsByUser, so when this wrapper is
        /// reached from Execute, the ArgumentException handler rethrows.
        /// </summary>
        private DataTable GetGroupsByUserWithQuery(Dictionary<string, object> props, Dictionary<string, object> mParams, string query, List<string> requestedproperties)
        {
            try
            {
                Group grp = new Group(this._ldapPaths, this._domains);
                grp._raiseError = this._raiseError;
                return grp.GetGroupsByUserWithQuery(props, mParams, query,requestedproperties);
            }
            catch (ArgumentException arg)
            {
                if (this._adAttributeFilterEnabled) { return null; } else { throw arg; }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// No ArgumentException case, so every error from the group query propagates to Execute's
        /// catch.
        /// </summary>
        private DataTable GetOrganizationalUnitGroupsWithQuery(Dictionary<string, object> props, Dictionary<string, object> mParams, string query, List<string> requestedproperties)
        {
            try
            {
                Group grp = new Group(this._ldapPaths, this._domains);
                return grp.GetOrganizationalUnitGroupsWithQuery(props, mParams, query,requestedproperties);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region Organizational Units

        /// <summary>
        /// Organizational unit query. Every error, including ArgumentException, propagates to
        /// Execute's catch.
        /// </summary>
        private DataTable GetOrganizationalUnitsWithQuery(Dictionary<string, object> props, Dictionary<string, object> mParams, string query, List<string> requestedproperties)
        {
            try
            {
                OrganizationalUnit ou = new OrganizationalUnit(this._ldapPaths, this._domains);
                return ou.GetOrganizationalUnitsWithQuery(props, mParams, query,requestedproperties);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion
        #endregion

        /// <summary>
        /// Extension is not supported, so any call throws NotSupportedException.
        /// </summary>
        public override void Extend()
        {
            throw new NotSupportedException();
        }
    }
}
