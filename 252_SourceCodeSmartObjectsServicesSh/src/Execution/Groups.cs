/*
 * Runs the SharePoint group methods. Each Execute method reads the site URL and group input from
 * the first method of the service object, calls the site's users-and-groups web service, and
 * flattens the returned members into a DataTable of Email, FQDN and Name keyed on FQDN. Plain
 * users are added directly; domain groups are expanded through the identity service by
 * GetUsersInGroup, which recurses into nested roles, or, for claims members in the label variants,
 * by GetUsersInClaimsGroup. The Execute methods store the identity service, the security manager
 * and a fresh visited-role set in thread-static fields before any helper runs, so the helpers rely
 * on an Execute method having run first on the same thread. The WithLabel variants prefix FQDN
 * values with a security label, and the plural variants take an XML list of group names instead of
 * one name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Xml;

using SourceCode.Hosting.Server.Interfaces;
using SourceCode.SharePoint.WebServices;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using System.Xml.Serialization;

namespace SourceCode.SmartObjects.Services.SharePointFunctions.Execution
{
    class Groups
    {
        /// <summary>
        /// Static and reassigned by every Execute method before use, so the private helpers read
        /// whatever the most recent call on the same thread stored; each thread keeps its own copy
        /// of these fields.
        /// </summary>
        [ThreadStatic]
        internal static Hosting.Server.Interfaces.IIdentityService IdentityService;
        /// <summary>
        /// Supplies the timeout, and whatever Utils reads for credentials and SSL certificate
        /// setup, for every web service proxy created here.
        /// </summary>
        private Configuration _config;

        /// <summary>
        /// Set by each Execute method and read by the helpers to get the issuer-to-label map and
        /// the default security label.
        /// </summary>
        [ThreadStatic]
        internal static Hosting.Server.Interfaces.ISecurityManager SecurityManager;

        /// <summary>
        /// A fresh case-insensitive set for each Execute call, holding the full names of nested
        /// roles already expanded by GetUsersInGroup; it stays null on a thread until an Execute
        /// method runs there.
        /// </summary>
        [ThreadStatic]
        private static HashSet<string> _visitedRoles;

        internal Groups(Configuration config)
        {
            this._config = config;
        }

        /// <summary>
        /// Expands one SharePoint group into users with unlabeled FQDN values. Example: a group
        /// holding user X and domain group G yields a row for X from the web service, plus one row
        /// for each member of role G resolved through the identity service.
        /// </summary>
        internal DataTable ExecuteGetUsersInGroup(ServiceObject serviceObject, Hosting.Server.Interfaces.IIdentityService IdentitySrvc, Hosting.Server.Interfaces.ISecurityManager SecurityMgr)
        {
            _visitedRoles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            SecurityManager = SecurityMgr;
            IdentityService = IdentitySrvc;

            // Methods[0] is the method being executed; Value.ToString throws if either input value
            // is null.
            string siteURL = serviceObject.Methods[0].MethodParameters["SharePointSiteURL"].Value.ToString();

            string groupName = serviceObject.Methods[0].MethodParameters["GroupName"].Value.ToString();

            K2SPUsersGroups usersGroupsWS = new K2SPUsersGroups();

            // The service endpoint sits under the site's _vti_bin path, and CombinePaths joins it
            // to the site URL given by the caller.
            usersGroupsWS.Url = Utils.CombinePaths(siteURL, "_vti_bin/K2SPUsersGroups.asmx");
            Utils.GetCertificateForSsl(usersGroupsWS, this._config);

            usersGroupsWS.Credentials = Utils.GetCredentials(this._config, siteURL);
            usersGroupsWS.Timeout = this._config.Timeout;

            // An empty result array gives a table that has its columns but no rows.
            K2SPUser[] users = usersGroupsWS.GetUsersInGroup(groupName, true, true);
            DataTable table = new DataTable("resultTable");
            DataColumn[] pk = new DataColumn[1];

            table.Columns.Add("Email", typeof(String));
            table.Columns.Add("FQDN", typeof(String));
            // After Email and FQDN are added, Count is 2, so index 1 picks FQDN as the key column;
            // adding another column before this line would change which column becomes the key.
            pk[0] = table.Columns[table.Columns.Count - 1];
            table.Columns.Add("Name", typeof(String));

            //set user login as primary key for duplicate detection
            table.PrimaryKey = pk;
            table.AcceptChanges();

            foreach (K2SPUser user in users)
            {
                if (!user.IsDomainGroup)
                {
                    // Rows.Contains searches the primary key, so a login already present from
                    // another path, including nested group expansion, is not added twice; Rows.Add
                    // would throw a ConstraintException on a duplicate key.
                    if (!table.Rows.Contains(user.LoginName))
                    {
                        DataRow row = table.NewRow();

                        row["Email"] = user.Email;
                        row["FQDN"] = user.LoginName;
                        row["Name"] = user.Name;

                        table.Rows.Add(row);
                    }
                }
                else
                {
                    // Domain groups are resolved through the identity service as a role under the
                    // default security label, and no label is added to their members' FQDN.
                    GetUsersInGroup(user.LoginName, ref table, serviceObject, usersGroupsWS, false);
                }
            }

            return table;
        }

        //Update the FQDN field to include the label
        internal DataTable ExecuteGetUsersInGroupWithLabel(ServiceObject serviceObject, Hosting.Server.Interfaces.IIdentityService IdentitySrvc, Hosting.Server.Interfaces.ISecurityManager SecurityMgr)
        {
            _visitedRoles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            SecurityManager = SecurityMgr;
            IdentityService = IdentitySrvc;

            string siteURL = serviceObject.Methods[0].MethodParameters["SharePointSiteURL"].Value.ToString();

            string groupName = serviceObject.Methods[0].MethodParameters["GroupName"].Value.ToString();

            K2SPUsersGroups usersGroupsWS = new K2SPUsersGroups();

            usersGroupsWS.Url = Utils.CombinePaths(siteURL, "_vti_bin/K2SPUsersGroups.asmx");
            Utils.GetCertificateForSsl(usersGroupsWS, this._config);
            usersGroupsWS.Credentials = Utils.GetCredentials(this._config, siteURL);
            usersGroupsWS.Timeout = this._config.Timeout;

            K2SPUser[] users = usersGroupsWS.GetUsersInGroup(groupName, true, true);
            DataTable table = new DataTable("resultTable");
            DataColumn[] pk = new DataColumn[1];

            table.Columns.Add("Email", typeof(String));
            table.Columns.Add("FQDN", typeof(String));
            pk[0] = table.Columns[table.Columns.Count - 1];
            table.Columns.Add("Name", typeof(String));

            //set user login as primary key for duplicate detection
            table.PrimaryKey = pk;
            table.AcceptChanges();

            // Fetched once per call. Its keys are matched against upper-cased issuers below, and
            // an issuer missing from the map throws KeyNotFoundException, which ends the whole
            // call.
            Dictionary<string, string> OriginalIssuerToLabelMap = SecurityManager.OriginalIssuerToSecurityLabelMap();

            foreach (K2SPUser user in users)
            {
                if (!user.IsDomainGroup)
                {
                    if (!table.Rows.Contains(user.LoginName))
                    {
                        DataRow row = table.NewRow();

                        row["Email"] = user.Email;
                        if (user.ClaimInfo != null)
                        {
                            //append the appropriate label
                            string metaRoleName = OriginalIssuerToLabelMap[user.ClaimInfo.OriginalIssuer.ToUpper()];
                            row["FQDN"] = metaRoleName + ":" + user.ClaimInfo.Value;
                        }
                        else
                        {
                            //append the default label
                            string metaRoleName = SecurityManager.GetDefaultSecurityLabel();
                            row["FQDN"] = metaRoleName + ":" + user.LoginName;
                        }
                        row["Name"] = user.Name;

                        // The key check is repeated on the labeled FQDN because that is the value
                        // stored in the key column; without it, a duplicate labeled value would
                        // make Rows.Add throw.
                        if (!table.Rows.Contains(row["FQDN"]))
                            table.Rows.Add(row);
                    }
                }
                else
                {
                    if (user.ClaimInfo != null)
                    {
                        // A claims group is looked up as a role named with the label of its own
                        // issuer rather than the default label.
                        GetUsersInClaimsGroup(user.ClaimInfo.Value, ref table, serviceObject, usersGroupsWS, user.ClaimInfo.OriginalIssuer);
                    }
                    else
                    {
                        GetUsersInGroup(user.LoginName, ref table, serviceObject, usersGroupsWS, true);
                    }
                }
            }

            return table;
        }

        /// <summary>
        /// Like ExecuteGetUsersInGroup, but GroupName holds XML such as &lt;Groups&gt;&lt;Group
        /// Name="a"/&gt;&lt;Group Name="b"/&gt;&lt;/Groups&gt;. Members of every listed group go
        /// into one table, and the FQDN key drops duplicates across groups.
        /// </summary>
        internal DataTable ExecuteGetUsersInGroups(ServiceObject serviceObject, Hosting.Server.Interfaces.IIdentityService IdentitySrvc, Hosting.Server.Interfaces.ISecurityManager SecurityMgr)
        {
            _visitedRoles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            SecurityManager = SecurityMgr;
            IdentityService = IdentitySrvc;

            string siteURL = serviceObject.Methods[0].MethodParameters["SharePointSiteURL"].Value.ToString();

            string groupsXML = serviceObject.Methods[0].MethodParameters["GroupName"].Value.ToString();

            K2SPUsersGroups usersGroupsWS = new K2SPUsersGroups();
            usersGroupsWS.Url = Utils.CombinePaths(siteURL, "_vti_bin/K2SPUsersGroups.asmx");
            Utils.GetCertificateForSsl(usersGroupsWS, this._config);
            usersGroupsWS.Credentials = Utils.GetCredentials(this._config, siteURL);
            usersGroupsWS.Timeout = this._config.Timeout;

            DataTable table = new DataTable("resultTable");
            DataColumn[] pk = new DataColumn[1];

            table.Columns.Add("Email", typeof(String));
            table.Columns.Add("FQDN", typeof(String));
            pk[0] = table.Columns[table.Columns.Count - 1];
            table.Columns.Add("Name", typeof(String));

            //set user login as primary key for duplicate detection
            table.PrimaryKey = pk;
            table.AcceptChanges();

            XmlDocument xmldata = new XmlDocument();

            XmlReaderSettings settings = new XmlReaderSettings();
            // With DTD processing prohibited, input that carries a DOCTYPE makes Load throw
            // instead of expanding entities.
            settings.DtdProcessing = DtdProcessing.Prohibit;

            using (StringReader stream = new StringReader(groupsXML))
            using (XmlReader reader = XmlReader.Create(stream, settings))
            {
                xmldata.Load(reader);
                // The path is relative to the document node, so only Group elements directly under
                // a root Groups element are read; any other root element yields no rows.
                XmlNodeList groupNames = xmldata.SelectNodes("Groups/Group");

                foreach (XmlNode nodegroup in groupNames)
                {
                    // Groups with an empty Name are skipped. A Group element without a Name
                    // attribute makes Attributes["Name"] null, and reading Value then throws.
                    if (nodegroup.Attributes["Name"].Value != "")
                    {
                        K2SPUser[] users = usersGroupsWS.GetUsersInGroup(nodegroup.Attributes["Name"].Value, true, true);

                        foreach (K2SPUser user in users)
                        {
                            if (!user.IsDomainGroup)
                            {
                                if (!table.Rows.Contains(user.LoginName))
                                {
                                    DataRow row = table.NewRow();

                                    row["Email"] = user.Email;
                                    row["FQDN"] = user.LoginName;
                                    row["Name"] = user.Name;

                                    table.Rows.Add(row);
                                }
                            }
                            else
                            {
                                GetUsersInGroup(user.LoginName, ref table, serviceObject, usersGroupsWS, false);
                            }
                        }
                    }
                }
            }
            return table;
        }

        //update the FQDN field to include the label
        internal DataTable ExecuteGetUsersInGroupsWithLabel(ServiceObject serviceObject, Hosting.Server.Interfaces.IIdentityService IdentitySrvc, Hosting.Server.Interfaces.ISecurityManager SecurityMgr)
        {
            _visitedRoles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            SecurityManager = SecurityMgr;
            IdentityService = IdentitySrvc;

            string siteURL = serviceObject.Methods[0].MethodParameters["SharePointSiteURL"].Value.ToString();
            string groupsXML = serviceObject.Methods[0].MethodParameters["GroupName"].Value.ToString();

            K2SPUsersGroups usersGroupsWS = new K2SPUsersGroups();
            usersGroupsWS.Url = Utils.CombinePaths(siteURL, "_vti_bin/K2SPUsersGroups.asmx");
            Utils.GetCertificateForSsl(usersGroupsWS, this._config);
            usersGroupsWS.Credentials = Utils.GetCredentials(this._config, siteURL);
            usersGroupsWS.Timeout = this._config.Timeout;

            DataTable table = new DataTable("resultTable");
            DataColumn[] pk = new DataColumn[1];

            table.Columns.Add("Email", typeof(String));
            table.Columns.Add("FQDN", typeof(String));
            pk[0] = table.Columns[table.Columns.Count - 1];
            table.Columns.Add("Name", typeof(String));

            //set user login as primary key for duplicate detection
            table.PrimaryKey = pk;
            table.AcceptChanges();

            XmlDocument xmldata = new XmlDocument();

            XmlReaderSettings settings = new XmlReaderSettings();
            settings.DtdProcessing = DtdProcessing.Prohibit;

            using (StringReader stream = new StringReader(groupsXML))
            using (XmlReader reader = XmlReader.Create(stream, settings))
            {
                xmldata.Load(reader);
                XmlNodeList groupNames = xmldata.SelectNodes("Groups/Group");
                Dictionary<string, string> OriginalIssuserToLabelMap = SecurityManager.OriginalIssuerToSecurityLabelMap();

                foreach (XmlNode nodegroup in groupNames)
                {
                    if (nodegroup.Attributes["Name"].Value != "")
                    {
                        K2SPUser[] users = usersGroupsWS.GetUsersInGroup(nodegroup.Attributes["Name"].Value, true, true);

                        foreach (K2SPUser user in users)
                        {
                            if (!user.IsDomainGroup)
                            {
                                if (!table.Rows.Contains(user.LoginName))
                                {
                                    DataRow row = table.NewRow();

                                    row["Email"] = user.Email;
                                    if (user.ClaimInfo != null)
                                    {
                                        //append the appropriate label
                                        string metaRoleName = OriginalIssuserToLabelMap[user.ClaimInfo.OriginalIssuer.ToUpper()];
                                        row["FQDN"] = metaRoleName + ":" + user.ClaimInfo.Value;
                                    }
                                    else
                                    {
                                        //append the default label
                                        string metaRoleName = SecurityManager.GetDefaultSecurityLabel();
                                        row["FQDN"] = metaRoleName + ":" + user.LoginName;
                                    }
                                    row["Name"] = user.Name;

                                    if (!table.Rows.Contains(row["FQDN"]))
                                        table.Rows.Add(row);
                                }
                            }
                            else
                            {
                                if (user.ClaimInfo != null)
                                {
                                    GetUsersInClaimsGroup(user.ClaimInfo.Value, ref table, serviceObject, usersGroupsWS, user.ClaimInfo.OriginalIssuer);
                                }
                                else
                                {
                                    GetUsersInGroup(user.LoginName, ref table, serviceObject, usersGroupsWS, true);
                                }
                            }
                        }
                    }
                }
            }
            return table;
        }
        //update the FQDN field to include the label
        private void GetUsersInClaimsGroup(string userName, ref DataTable table, ServiceObject serviceObject, K2SPUsersGroups usersGroupsWS, string originalIssuer)
        {
            Dictionary<string, string> OriginalIssuserToLabelMap = SecurityManager.OriginalIssuerToSecurityLabelMap();
            // An unknown issuer throws before the loop; a role not found by the identity service
            // adds no members.
            ICachedIdentity metaRole = IdentityService.GetIdentityFromName(new FQName(OriginalIssuserToLabelMap[originalIssuer.ToUpper()] + ":" + userName), IdentityType.Role, "");
            if (metaRole == null)
                return;

            // The flags ask the identity service for nested members, users and groups in one call;
            // this method does not recurse itself.
            ICollection<ICachedIdentity> memberColl = IdentityService.GetIdentityMembers(metaRole.ID, IdentitySearchOptions.IncludeNestedMembers | IdentitySearchOptions.IncludeUsers | IdentitySearchOptions.IncludeGroups);
            if (memberColl != null)
            {
                foreach (ICachedIdentity member in memberColl)
                {
                    // Any exception while building one member's row is swallowed, so that member
                    // is skipped and the remaining members are still processed.
                    try
                    {
                        DataRow row = table.NewRow();

                        // Members whose Email property is null are left out, as are FQNs already
                        // in the table; in those cases the row created above is discarded without
                        // being added.
                        if (member.Properties["Email"] != null && !table.Rows.Contains(member.FullyQualifiedName.FQN))
                        {
                            row["Email"] = member.Properties["Email"];
                            row["FQDN"] = member.FullyQualifiedName.FQN;
                            row["Name"] = member.Properties["Name"];

                            table.Rows.Add(row);
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        //update the FQDN field to include the label
        private void GetUsersInGroup(string userName, ref DataTable table, ServiceObject serviceObject, K2SPUsersGroups usersGroupsWS, bool appendLabel)
        {
            Dictionary<string, string> OriginalIssuserToLabelMap = SecurityManager.OriginalIssuerToSecurityLabelMap();
            ICachedIdentity metaRole = IdentityService.GetIdentityFromName(new FQName(SecurityManager.GetDefaultSecurityLabel() + ":" + userName), IdentityType.Role, "");
            if (metaRole == null)
                return;

            // Asks for nested members, users and groups together. Roles in the result are still
            // expanded by the recursion below.
            ICollection<ICachedIdentity> memberColl = IdentityService.GetIdentityMembers(metaRole.ID, IdentitySearchOptions.IncludeNestedMembers | IdentitySearchOptions.IncludeUsers | IdentitySearchOptions.IncludeGroups);
            if (memberColl != null)
            {
                foreach (ICachedIdentity member in memberColl)
                {
                    try
                    {
                        if (member.Type == IdentityType.Role)
                        {
                            // Roles already visited in this call are skipped, so roles that
                            // contain each other do not recurse endlessly.
                            if (_visitedRoles.Add(member.FullyQualifiedName.FullName))
                                GetUsersInGroup(member.FullyQualifiedName.FullName, ref table, serviceObject, usersGroupsWS, appendLabel);
                        }
                        else
                        {
                            DataRow row = table.NewRow();

                            // Members whose Email property is null are not added.
                            if (member.Properties["Email"] != null && !table.Rows.Contains(member.FullyQualifiedName.FullName))
                            {
                                row["Email"] = member.Properties["Email"];
                                // appendLabel is true only when this method is called from a
                                // WithLabel method, and it is passed unchanged to nested calls, so
                                // every level of the expansion labels rows the same way.
                                if (appendLabel)
                                {
                                    //append the appropriate label
                                    string metaRoleName = SecurityManager.GetDefaultSecurityLabel();
                                    // Example: default label D and full name n give FQDN D:n.
                                    row["FQDN"] = metaRoleName + ":" + member.FullyQualifiedName.FullName;
                                }
                                else
                                {
                                    row["FQDN"] = member.FullyQualifiedName.FullName;
                                }
                                row["Name"] = member.Properties["Name"];

                                table.Rows.Add(row);
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }
    }

}
