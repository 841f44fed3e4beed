using System;
using SourceCode.Hosting.Server.Interfaces;
using System.Data;
using System.Net;
using System.Collections.Generic;
using SourceCode.Logging;
using System.Security.Principal;
using System.IO;
using System.Xml;
using System.Text;
using IdentityReference = SourceCode.Hosting.Server.Interfaces.IdentityReference;

namespace SourceCode.Security.Providers.SharePoint.Shared
{
    /// <summary>
    /// Implements ISPGroupProviderClient explicitly, so its query methods are reachable only
    /// through that interface; the values passed to the constructor are kept for the instance's
    /// lifetime and reused by every call.
    /// </summary>
    public class SPWebServicesClient : ISPGroupProviderClient
    {
        /// <summary>
        /// Used when wrapping exceptions, and as the prefix for login names that carry no
        /// backslash, as in provider\name.
        /// </summary>
        string _providerName = String.Empty;
        /// <summary>
        /// Site root that every service URL is built from by CombinePaths and that credentials are
        /// requested for.
        /// </summary>
        string _sharePointSiteURL = String.Empty;
        /// <summary>
        /// Security label given to the FQNames of returned groups and members, and passed as the
        /// classic label where callers choose it.
        /// </summary>
        string _currentLabel = String.Empty;
        /// <summary>
        /// Stays null until IsClaimsSite first queries the site; after that the cached answer is
        /// reused for this instance.
        /// </summary>
        private bool? _isClaimsSite; //tri state just in case something is wrong...
        /// <summary>
        /// Certificate data and provider user properties are handed to Utils.GetCertificateForSsl
        /// for each proxy created.
        /// </summary>
        List<Byte[]> _certificateList;
        Dictionary<string, Object> _providerUserProperties;

        /// <summary>
        /// Asks the site's sites service whether it is a claims site on first read and caches the
        /// answer in _isClaimsSite, so later reads make no request.
        /// </summary>
        public bool? IsClaimsSite
        {
            get
            {
                if (_isClaimsSite == null)
                {
                    // The proxy is set up like every users-and-groups proxy in this class:
                    // credentials for the site, the .asmx path joined to the site root, then
                    // certificate handling.
                    SourceCode.SharePoint.WebServices.K2SPSites splcheck = new SourceCode.SharePoint.WebServices.K2SPSites();
                    splcheck.Credentials = GetCredentials(_sharePointSiteURL);
                    splcheck.Url = CombinePaths(_sharePointSiteURL, "_vti_bin/K2SPSites.asmx");
                    Utils.GetCertificateForSsl(splcheck, _certificateList, _providerUserProperties);
                    _isClaimsSite = splcheck.IsClaimsSite();
                }
                return _isClaimsSite;
            }
        }

        /// <summary>
        /// Stores the arguments only; no service is contacted until a query method or IsClaimsSite
        /// runs.
        /// </summary>
        public SPWebServicesClient(string sharePointSiteUrl, string providerName, string currentLabel, List<Byte[]> certificateList, Dictionary<string, Object> providerUserProps)
        {
            _sharePointSiteURL = sharePointSiteUrl;
            _providerName = providerName;
            _currentLabel = currentLabel;
            _certificateList = certificateList;
            _providerUserProperties = providerUserProps;
        }

        /// <summary>
        /// Looks a SharePoint group up by the name part of groupName and returns an SPGroup whose
        /// ID, Name and GroupName are all the mapped full name. Returns null when the service finds
        /// nothing or the group's claim issuer has no label mapping.
        /// </summary>
        SPGroup ISPGroupProviderClient.GetGroup(string groupName)
        {
            SPGroup sharepointGroup = null;
            SourceCode.SharePoint.WebServices.K2SPGroup spGroup = null;
            try
            {
                // Only Name goes to the service; fqName.Label is later passed on as the label for
                // a classic login.
                FQName fqName = new FQName(_currentLabel, groupName);

                SourceCode.SharePoint.WebServices.K2SPUsersGroups splGroup = new SourceCode.SharePoint.WebServices.K2SPUsersGroups();
                splGroup.Credentials = GetCredentials(_sharePointSiteURL);
                splGroup.Url = CombinePaths(_sharePointSiteURL, "_vti_bin/K2SPUsersGroups.asmx");
                Utils.GetCertificateForSsl(splGroup, _certificateList, _providerUserProperties);
                spGroup = splGroup.GetGroup(fqName.Name, true, false);

                if (spGroup != null)
                {
                    Dictionary<string, object> groupProps = new Dictionary<string, object>();
                    // LoginName is preferred over Name. With no claim info the issuer is empty, so
                    // the classic path is taken, and because the last argument is false,
                    // fqName.Label is kept unless it is empty.
                    fqName = GetFQNameFromClaimsInfo(spGroup.LoginName == null ? spGroup.Name : spGroup.LoginName, (spGroup.ClaimInfo == null ? string.Empty :spGroup.ClaimInfo.OriginalIssuer), (spGroup.ClaimInfo == null ? string.Empty : spGroup.ClaimInfo.Value), fqName.Label, false);
                    // A null result means the issuer had no label mapping, and the method then
                    // returns null.
                    if (fqName != null && fqName.FQN != null)
                    {
                        groupProps.Add("ID", fqName.FullName);
                        groupProps.Add("Name", fqName.FullName);
                        groupProps.Add("Description", spGroup.Description);
                        sharepointGroup = new SPGroup(groupProps);
                        sharepointGroup.GroupName = fqName.FullName;
                    }
                }

                return sharepointGroup;

            }
            catch (Exception e)
            {
                // The prepared exception replaces the original, so callers see the
                // provider-specific wrapping rather than the raw service error.
                throw ExceptionUtils.PrepareException(e, _providerName);
            }
            finally
            {
            }
        }

        /// <summary>
        /// Returns the groups that contain groupName, keyed by FQN and all typed Group. The form of
        /// the name sent depends on whether the site uses claims and on the claim type info for the
        /// name's label.
        /// </summary>
        IDictionary<string, IdentityType> ISPGroupProviderClient.GetGroupContainers(string groupName)
        {
            SourceCode.SharePoint.WebServices.K2SPUsersGroups usersGroups = null;
            Dictionary<string, IdentityType> containers = new Dictionary<string, IdentityType>();
            try
            {
                FQName fqName = new FQName(groupName);
                SourceCode.SharePoint.WebServices.K2SPGroup[] data = null;

                usersGroups = new SourceCode.SharePoint.WebServices.K2SPUsersGroups();
                usersGroups.Credentials = GetCredentials(_sharePointSiteURL);
                usersGroups.Url = CombinePaths(_sharePointSiteURL, "_vti_bin/K2SPUsersGroups.asmx");
                Utils.GetCertificateForSsl(usersGroups, _certificateList, _providerUserProperties);

                // Claim type info for the label, looked up with both mapping directions; null
                // means the label has no claim mapping.
                ClaimTypeInfo info = GroupProvider.securityManager.GetClaimTypeInformation(fqName.Label, ClaimInfo.All, ClaimMappingType.Both);

                // On a claims site with a mapping, Windows or AD AUTHORITY issuers, or the default
                // label with no issuer, are converted to SharePoint's Windows group form. Any
                // other issuer is sent as issuer, claim type and full name joined by pipes: issuer
                // X, type T and name N give X|T|N.
                if (IsClaimsSite.Value && info != null)
                {
                    if (string.Equals(info.OriginalIssuer, "Windows", StringComparison.OrdinalIgnoreCase)
                        || string.Equals(info.OriginalIssuer, "AD AUTHORITY", StringComparison.OrdinalIgnoreCase)
                        || (string.Equals(info.SecurityLabel, GroupProvider.defaultSecurityLabel, StringComparison.OrdinalIgnoreCase)
                        && string.IsNullOrEmpty(info.OriginalIssuer)))
                    {
                        string spGroupFQN = GroupProvider.K2GroupFqnToSPGroupFqn(fqName.FQN);
                        data = usersGroups.GetGroupContainers(spGroupFQN, true, false);
                    }
                    else
                    {
                        string orignalIssuer = info.OriginalIssuer;
                        string claimType = info.ClaimType;
                        string groupFQName = fqName.FullName;
                        data = usersGroups.GetGroupContainersFromPipeDelimetedLoginNameInfo(String.Format("{0}|{1}|{2}", orignalIssuer, claimType, groupFQName), true, false);
                    }
                }
                else if (info == null)
                {
                    // Without claim info the full name is sent as is, whether or not the site uses
                    // claims.
                    data = usersGroups.GetGroupContainers(fqName.FullName, true, false);
                }
                else if (String.Equals(info.OriginalIssuer, "Windows", StringComparison.OrdinalIgnoreCase)
                    || String.Equals(info.OriginalIssuer, "AD AUTHORITY", StringComparison.OrdinalIgnoreCase)
                    || (string.Equals(info.SecurityLabel, GroupProvider.defaultSecurityLabel, StringComparison.OrdinalIgnoreCase)
                    && string.IsNullOrEmpty(info.OriginalIssuer)))
                {
                    data = usersGroups.GetGroupContainers(fqName.FullName, true, false);
                }


                // data stays null when a non-claims site meets a mapping for any other issuer, and
                // the method then returns an empty dictionary.
                if (data != null)
                {
                    foreach (SourceCode.SharePoint.WebServices.K2SPGroup g in data)
                    {
                        // Returned groups are renamed into this provider's namespace as
                        // provider\group under the current label; any claim info on them is not
                        // used.
                        FQName nfqn = new FQName(_currentLabel, string.Format("{0}\\{1}", this._providerName, g.Name));

                        if (nfqn != null)
                        {
                            // Add throws if two returned groups give the same FQN, and the catch
                            // then wraps that error.
                            containers.Add(nfqn.FQN, IdentityType.Group);
                        }
                    }
                }

                return containers;
            }
            catch (Exception e)
            {
                throw ExceptionUtils.PrepareException(e, _providerName);
            }
            finally
            {
                usersGroups = null;
            }
        }

        /// <summary>
        /// Lists the users and domain groups in a SharePoint group, keyed by FQN; IsDomainGroup
        /// chooses between Group and User.
        /// </summary>
        IDictionary<string, IdentityType> ISPGroupProviderClient.GetGroupMembers(string groupName)
        {
            // Keys compare without regard to case, so members whose FQNs differ only in case
            // collapse into the first one seen.
            IDictionary<string , IdentityType> members = new Dictionary<string, IdentityType>(StringComparer.OrdinalIgnoreCase);
            try
            {
                FQName fqName = new FQName(_currentLabel, groupName);
                SourceCode.SharePoint.WebServices.K2SPUsersGroups spls = new SourceCode.SharePoint.WebServices.K2SPUsersGroups();
                spls.Credentials = GetCredentials(_sharePointSiteURL);
                spls.Url = CombinePaths(_sharePointSiteURL, "_vti_bin/K2SPUsersGroups.asmx");
                Utils.GetCertificateForSsl(spls, _certificateList, _providerUserProperties);
                SourceCode.SharePoint.WebServices.K2SPUser[] data = spls.GetUsersInGroup(fqName.Name, true, false);

                foreach (SourceCode.SharePoint.WebServices.K2SPUser user in data)
                {
                    // Passing true forces the default label for classic logins, so fqName.Label is
                    // not used for them. Members with an unmapped claim issuer come back null and
                    // are skipped.
                    FQName nfqn = GetFQNameFromClaimsInfo(user.LoginName, user.ClaimInfo.OriginalIssuer, user.ClaimInfo.Value, fqName.Label, true);

                    if (nfqn != null)
                    {
                        if (user.IsDomainGroup)
                        {
                            if (!members.ContainsKey(nfqn.FQN))
                            {
                                members.Add(nfqn.FQN, IdentityType.Group);
                            }
                        }
                        else
                        {
                            if (!members.ContainsKey(nfqn.FQN))
                            {
                                members.Add(nfqn.FQN, IdentityType.User);
                            }
                        }
                    }
                }
                return members;
            }
            catch (Exception e)
            {
                throw ExceptionUtils.PrepareException(e, _providerName);
            }
            finally
            {
            }

        }

        /// <summary>
        /// Fetches every site group and filters them in memory with filterResult. Returns null, not
        /// an empty collection, when the service returns no array.
        /// </summary>
        SPGroupCollection ISPGroupProviderClient.GetGroups(IDictionary<string, object> properties)
        {
            SPGroupCollection groupCollection = null;
            SourceCode.SharePoint.WebServices.K2SPGroup[] spollgroups = null;
            try
            {
                SourceCode.SharePoint.WebServices.K2SPUsersGroups spls = new SourceCode.SharePoint.WebServices.K2SPUsersGroups();
                spls.Credentials = GetCredentials(_sharePointSiteURL);
                spls.Url = CombinePaths(_sharePointSiteURL, "_vti_bin/K2SPUsersGroups.asmx");
                Utils.GetCertificateForSsl(spls, _certificateList, _providerUserProperties);
                spollgroups = spls.GetSiteGroups(true, false);

                if (spollgroups != null)
                {
                    groupCollection = filterResult(spollgroups, properties);
                }
                return groupCollection;
            }
            catch (Exception e)
            {
                // PrepareException is used only for the log text; throw; rethrows the original
                // exception with its stack trace.
                GroupProvider.logger.LogErrorMessage("1", "SharePointRoleProvider.GetGroups: " + ExceptionUtils.PrepareException(e, _providerName).ToString());
                throw;
            }
            finally
            {
            }
        }

        /// <summary>
        /// Returns the groups a user belongs to. The lookup form is chosen as in
        /// GetGroupContainers, but with reverse claim mapping only.
        /// </summary>
        SPGroupCollection ISPGroupProviderClient.GetGroups(string userName)
        {
            SourceCode.SharePoint.WebServices.K2SPUsersGroups spls = null;
            SPGroupCollection userGroupsCollection = new SPGroupCollection();
            // The label comes from the user's own fully qualified name and selects the claim type
            // info.
            FQName fqName = new FQName(userName);
            SourceCode.SharePoint.WebServices.K2SPGroup[] data = null;
            SPGroup group = null;
            string label = fqName.Label;
            try
            {


                spls = new SourceCode.SharePoint.WebServices.K2SPUsersGroups();
                spls.Credentials = GetCredentials(_sharePointSiteURL);
                spls.Url = CombinePaths(_sharePointSiteURL, "_vti_bin/K2SPUsersGroups.asmx");
                Utils.GetCertificateForSsl(spls, _certificateList, _providerUserProperties);

                ClaimTypeInfo info = GroupProvider.securityManager.GetClaimTypeInformation(label, ClaimInfo.All, ClaimMappingType.Reverse);

                if (IsClaimsSite.Value && info != null)
                {
                    if (string.Equals(info.OriginalIssuer, "Windows", StringComparison.OrdinalIgnoreCase)
                        || string.Equals(info.OriginalIssuer, "AD AUTHORITY", StringComparison.OrdinalIgnoreCase)
                        || (string.Equals(info.SecurityLabel, GroupProvider.defaultSecurityLabel, StringComparison.OrdinalIgnoreCase)
                        && string.IsNullOrEmpty(info.OriginalIssuer)))
                    {
                        // Windows-style issuers use SharePoint's user login form; other claim
                        // issuers use the issuer|claim type|full name string.
                        string spUserFqn = GroupProvider.K2UserFqnToSPUserFqn(fqName.FQN);
                        data = spls.GetUserGroups(spUserFqn, true, false);
                    }
                    else
                    {
                        string orignalIssuer = info.OriginalIssuer;
                        string claimType = info.ClaimType;
                        string userFQName = fqName.FullName;
                        data = spls.GetUserGroupsFromPipeDelimetedLoginNameInfo(String.Format("{0}|{1}|{2}", orignalIssuer, claimType, userFQName), true, false);
                    }
                }
                else if (info == null)
                {
                    data = spls.GetUserGroups(fqName.FullName, true, false);
                }
                else if (string.Equals(info.OriginalIssuer, "Windows", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(info.OriginalIssuer, "AD AUTHORITY", StringComparison.OrdinalIgnoreCase)
                    || (string.Equals(info.SecurityLabel, GroupProvider.defaultSecurityLabel, StringComparison.OrdinalIgnoreCase)
                    && string.IsNullOrEmpty(info.OriginalIssuer)))
                {
                    // As in GetGroupContainers, a non-claims site with a non-Windows mapping
                    // leaves data null and yields an empty collection.
                    data = spls.GetUserGroups(fqName.FullName, true, false);
                }



                if (data != null)
                {
                    foreach (SourceCode.SharePoint.WebServices.K2SPGroup g in data)
                    {
                        Dictionary<string, object> groupProps = new Dictionary<string, object>();
                        // An empty label and the true flag give classic group names the default
                        // label; groups whose claim issuer has no label mapping are dropped.
                        FQName fqn = GetFQNameFromClaimsInfo(g.Name, g.ClaimInfo == null ?  string.Empty : g.ClaimInfo.OriginalIssuer, g.ClaimInfo == null ? string.Empty : g.ClaimInfo.Value, string.Empty, true);
                        if (fqn != null)
                        {
                            // ID holds the FQN and Name the full name, whereas GetGroup stores the
                            // full name in both.
                            groupProps.Add("ID", fqn.FQN);
                            groupProps.Add("Name", fqn.FullName);
                            groupProps.Add("Description", g.Description);
                            group = new SPGroup(groupProps);
                            group.GroupName = fqn.FullName;
                            userGroupsCollection.Add(group);
                        }
                    }
                }

                return userGroupsCollection;
            }
            catch (Exception e)
            {
                GroupProvider.logger.LogErrorMessage("1", "SharePointRoleProvider.GetGroups: " + ExceptionUtils.PrepareException(e, _providerName).ToString());
                throw;
            }
            finally
            {
                spls = null;
            }
        }

        /// <summary>
        /// Sends all identities in one XML request. For each i element in the reply, it returns
        /// that group's members as IdentityData, typed from the idg attribute.
        /// </summary>
        IDictionary<IdentityReference, ICollection<IdentityData>> ISPGroupProviderClient.GetMembers(IEnumerable<IdentityReference> identities)
        {
            SourceCode.SharePoint.WebServices.K2SPUsersGroups usersGroups = null;
            IDictionary<IdentityReference, ICollection<IdentityData>> container = new Dictionary<IdentityReference, ICollection<IdentityData>>();
            FQName nfqn = null;

            StringBuilder sb = new StringBuilder();

            try
            {
                usersGroups = new SourceCode.SharePoint.WebServices.K2SPUsersGroups();
                usersGroups.Credentials = GetCredentials(_sharePointSiteURL);
                usersGroups.Url = CombinePaths(_sharePointSiteURL, "_vti_bin/K2SPUsersGroups.asmx");
                Utils.GetCertificateForSsl(usersGroups, _certificateList, _providerUserProperties);

                //setup the query
                using (XmlWriter xwrBuilder = XmlWriter.Create(sb))
                {
                    xwrBuilder.WriteStartElement("c"); //startSource collection

                    // Each identity becomes a g element whose n attribute is its full name, under
                    // a single c root; an empty sequence sends an empty c element.
                    foreach (IdentityReference identity in identities)
                    {
                        xwrBuilder.WriteStartElement("g"); //start the group element
                        xwrBuilder.WriteStartAttribute("n");
                        xwrBuilder.WriteValue(identity.FullyQualifiedName.FullName);
                        xwrBuilder.WriteEndAttribute();
                        xwrBuilder.WriteEndElement(); //stop group element
                    }

                    xwrBuilder.WriteEndElement(); //end the source
                    xwrBuilder.Flush();
                }

                // The reply is read as a root whose i children name a group in n and hold ug
                // children for its members; elements with other names are passed over.
                using (StringReader sr = new StringReader(usersGroups.GetMembers(sb.ToString()))) //have to stringReader
                {
                    using (XmlReader xrdReader = XmlReader.Create(sr))
                    {
                        xrdReader.MoveToContent();

                        // An empty root means no groups, and the empty dictionary is returned.
                        if (!xrdReader.IsEmptyElement)
                        {
                            while (xrdReader.Read() && xrdReader.NodeType != XmlNodeType.EndElement)
                            {
                                if (xrdReader.LocalName == "i" && xrdReader.NodeType == XmlNodeType.Element)
                                {
                                    // Every i becomes a Group-typed key built from its n
                                    // attribute; assigning by index means a repeated name replaces
                                    // the earlier list.
                                    IdentityReference ir = new IdentityReference(new FQName(xrdReader.GetAttribute("n")), IdentityType.Group);

                                    container[ir] = new List<IdentityData>();

                                    if (!xrdReader.IsEmptyElement)
                                    {
                                        while (xrdReader.Read() && xrdReader.NodeType != XmlNodeType.EndElement)
                                        {
                                            if (xrdReader.LocalName == "ug" && xrdReader.NodeType == XmlNodeType.Element)
                                            {
                                                string name = xrdReader.GetAttribute("n");
                                                string display = xrdReader.GetAttribute("d");
                                                string description = xrdReader.GetAttribute("ds");
                                                // idg says whether the member is a group; cioi and
                                                // civ carry the claim issuer and claim value, and an
                                                // empty issuer means a classic login.
                                                string isgroup = xrdReader.GetAttribute("idg");
                                                string cioi = xrdReader.GetAttribute("cioi");
                                                string civ = xrdReader.GetAttribute("civ");

                                                // Members resolve with the current label and the
                                                // classic flag set, so classic logins take the
                                                // default label; an unmapped claim issuer gives null
                                                // and the member is dropped.
                                                nfqn = GetFQNameFromClaimsInfo(name, cioi, civ, _currentLabel, true);


                                                if (nfqn != null)
                                                {
                                                    IDictionary<string, object> data_members = new Dictionary<string, object>();
                                                    data_members.Add("Name", nfqn.FullName);
                                                    data_members.Add("DisplayName", display);
                                                    data_members.Add("Description", description);

                                                    // idg is upper-cased before comparing, so True and
                                                    // TRUE both mean Group; any other value means User.
                                                    container[ir].Add(new IdentityData(nfqn,
                                                        isgroup.ToUpper() == "TRUE" ? IdentityType.Group : IdentityType.User, data_members));
                                                }
                                            }
                                        }
                                        // Consumes the closing tag of the i element before the
                                        // outer loop reads on.
                                        xrdReader.ReadEndElement();
                                    }
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception e)
            {
                GroupProvider.logger.LogErrorMessage("1", "SharePointRoleProvider.GetMembers: " + ExceptionUtils.PrepareException(e, _providerName).ToString());
                throw;
            }

            return container;
        }


        /// <summary>
        /// Sends all identities in one XML request and returns the groups containing each. Results
        /// are keyed by the caller's own identity reference when the reply's name can be matched
        /// back to it.
        /// </summary>
        IDictionary<IdentityReference, ICollection<IdentityData>> ISPGroupProviderClient.GetContainers(IEnumerable<IdentityReference> identities)
        {
            SourceCode.SharePoint.WebServices.K2SPUsersGroups usersGroups = null;
            IDictionary<IdentityReference, ICollection<IdentityData>> containers = new Dictionary<IdentityReference, ICollection<IdentityData>>();
            // GetClaimFromFqn sets this for each identity written, so the last identity in the
            // sequence decides which service method the request goes to.
            bool istrusted = false;

            StringBuilder sb = new StringBuilder();
            string data = string.Empty;
            try
            {
                usersGroups = new SourceCode.SharePoint.WebServices.K2SPUsersGroups();
                usersGroups.Credentials = GetCredentials(_sharePointSiteURL);
                usersGroups.Url = CombinePaths(_sharePointSiteURL, "_vti_bin/K2SPUsersGroups.asmx");
                Utils.GetCertificateForSsl(usersGroups, _certificateList, _providerUserProperties);

                using (XmlWriter xwrBuilder = XmlWriter.Create(sb))
                {
                    xwrBuilder.WriteStartElement("c"); //startSource collection

                    foreach (IdentityReference identity in identities)
                    {
                        xwrBuilder.WriteStartElement("g"); //start the group element
                        xwrBuilder.WriteStartAttribute("n");

                        // Names are sent in the form GetClaimFromFqn produces: Windows login form,
                        // issuer|claim type|FQN, or the plain FQN.
                        xwrBuilder.WriteValue(GetClaimFromFqn(identity.FullyQualifiedName,IsClaimsSite.Value, out istrusted));
                        xwrBuilder.WriteEndAttribute();
                        xwrBuilder.WriteEndElement(); //stop group element
                    }

                    xwrBuilder.WriteEndElement(); //end the source
                    xwrBuilder.Flush();
                }
                // A claims site whose last identity was not in Windows form uses the claim-info
                // service call; every other case uses the plain one.
                if (IsClaimsSite.Value && !istrusted)
                {

                    data = usersGroups.GetContainersFromClaimInfo(sb.ToString());
                }
                else
                {
                    data = usersGroups.GetContainers(sb.ToString());
                }

                using (StringReader sr = new StringReader(data)) //have to stringReader
                {
                    using (XmlReader xrdReader = XmlReader.Create(sr))
                    {
                        xrdReader.MoveToContent();

                        if (!xrdReader.IsEmptyElement)
                        {
                            while (xrdReader.Read() && xrdReader.NodeType != XmlNodeType.EndElement)
                            {
                                if (xrdReader.LocalName == "i" && xrdReader.NodeType == XmlNodeType.Element)
                                {
                                    FQName fqn = new FQName(xrdReader.GetAttribute("n")); //have to compare the fqn's now
                                    // When no input identity matches, the key keeps the reply's
                                    // name and is typed User.
                                    IdentityType fqntype = IdentityType.User;
                                    foreach (IdentityReference idref in identities)
                                    {

                                        // Both the input and reply names pass through
                                        // GetClaimFromFqn, and the strings are compared with ==,
                                        // so matching is exact and case-sensitive. Each pass costs
                                        // two claim type lookups.
                                        string rtfqn = GetClaimFromFqn(idref.FullyQualifiedName, IsClaimsSite.Value, out istrusted);
                                        string usfqn = GetClaimFromFqn(fqn, IsClaimsSite.Value, out istrusted);
                                        if (rtfqn == usfqn) //could be either name, claim, etc..
                                        {
                                            // On a match the key is rebuilt from the caller's FQN
                                            // and type, so callers can look results up by what
                                            // they sent.
                                            fqn = new FQName(idref.FullyQualifiedName.FQN);
                                            fqntype = idref.Type;
                                            break;
                                        }
                                    }
                                    {
                                        // The braces only scope ir; every i element produces an
                                        // entry whether or not it matched.
                                        IdentityReference ir = new IdentityReference(fqn, fqntype);

                                        // Indexer assignment lets a later i with the same key
                                        // replace an earlier one's list.
                                        containers[ir] = new List<IdentityData>();

                                        if (!xrdReader.IsEmptyElement)
                                        {
                                            while (xrdReader.Read() && xrdReader.NodeType != XmlNodeType.EndElement)
                                            {
                                                if (xrdReader.LocalName == "g" && xrdReader.NodeType == XmlNodeType.Element)
                                                {
                                                    string name = xrdReader.GetAttribute("n");
                                                    string display = xrdReader.GetAttribute("d");
                                                    string description = xrdReader.GetAttribute("ds");

                                                    // Containing groups are named directly from the
                                                    // provider name, the reply name and the current
                                                    // label, with no claim mapping, and are always typed
                                                    // Group.
                                                    FQName nfqn = new FQName();
                                                    nfqn.ProviderName = _providerName;
                                                    nfqn.Name = name;
                                                    nfqn.Label = _currentLabel;

                                                    IDictionary<string, object> data_containers = new Dictionary<string, object>();
                                                    data_containers.Add("Name", nfqn.FullName);
                                                    data_containers.Add("DisplayName", display);
                                                    data_containers.Add("Description", description);

                                                    containers[ir].Add(new IdentityData(nfqn,
                                                        IdentityType.Group, data_containers));
                                                }
                                            }
                                            // Moves past the closing tag of the i element.
                                            xrdReader.ReadEndElement();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception e)
            {
                GroupProvider.logger.LogErrorMessage("1", "SharePointRoleProvider.GetContainers: " + ExceptionUtils.PrepareException(e, _providerName).ToString());
                throw;
            }
            finally
            {
                usersGroups = null;
            }

            return containers;
        }

        /// <summary>
        /// Converts an FQName to the string the service expects and reports through istrusted
        /// whether the Windows login form was used.
        /// </summary>
        string GetClaimFromFqn(FQName fqn,bool isclaimssite, out bool istrusted)
        {
            // Reverse claim mapping for the name's label decides the form.
            ClaimTypeInfo info = GroupProvider.securityManager.GetClaimTypeInformation(fqn.Label, ClaimInfo.All, ClaimMappingType.Reverse);
            istrusted = false;
            if (isclaimssite && info != null)
            {
                if (string.Equals(info.OriginalIssuer, "Windows", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(info.OriginalIssuer, "AD AUTHORITY", StringComparison.OrdinalIgnoreCase)
                    || (string.Equals(info.SecurityLabel, GroupProvider.defaultSecurityLabel, StringComparison.OrdinalIgnoreCase)
                    && string.IsNullOrEmpty(info.OriginalIssuer)))
                {
                    // Only this branch sets istrusted; the claim-string and plain branches leave
                    // it false.
                    istrusted = true;
                    return GroupProvider.K2UserFqnToSPUserFqn(fqn.FQN);

                }
                else
                {
                    string orignalIssuer = info.OriginalIssuer;
                    string claimType = info.ClaimType;
                    // The FQN is used here, whereas GetGroups(userName) builds its pipe string
                    // from the full name.
                    string userFQName = fqn.FQN;
                    return String.Format("{0}|{1}|{2}", orignalIssuer, claimType, userFQName);
                }
            }
            else
            {
                // Non-claims sites, and labels with no claim info, send the plain FQN.
                return fqn.FQN;
            }
        }

        /// <summary>
        /// Reads a SharePoint user by login name, maps it to an FQName, and returns the IUser that
        /// GroupProvider.getUser builds from its full name and label.
        /// </summary>
        IUser ISPGroupProviderClient.GetUser(string userName)
        {
            IUser user = null;
            try
            {

                SourceCode.SharePoint.WebServices.K2SPUsersGroups spls = new SourceCode.SharePoint.WebServices.K2SPUsersGroups();
                spls.Credentials = GetCredentials(_sharePointSiteURL);
                spls.Url = CombinePaths(_sharePointSiteURL, "_vti_bin/K2SPUsersGroups.asmx");
                Utils.GetCertificateForSsl(spls, _certificateList, _providerUserProperties);
                SourceCode.SharePoint.WebServices.K2SPUser spuser = spls.GetUser(userName, false);
                // Uses the current label and the classic flag, so a classic login gets the default
                // label and a claims login gets the label mapped from its issuer.
                FQName fqn = GetFQNameFromClaimsInfo(spuser.LoginName, spuser.ClaimInfo.OriginalIssuer, spuser.ClaimInfo.Value, _currentLabel, true);
                user = GroupProvider.getUser(fqn.FullName, fqn.Label);
            }
            catch (Exception e)
            {
                GroupProvider.logger.LogErrorMessage("1", "SharePointRoleProvider.GetUser: " + ExceptionUtils.PrepareException(e, _providerName).ToString());
                throw;
            }
            return user;
        }

        /*************************
         * Private methods
         * **********************/
        private string getUserName()
        {
            // Returns the name of the Windows account the current process or thread runs as.
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            return identity.Name;
        }

        /// <summary>
        /// Asks a new ADCredentials object for credentials for the given URL; it is called once for
        /// each proxy built.
        /// </summary>
        internal static CredentialCache GetCredentials(string sharePointSiteURL)
        {
            SourceCode.Workflow.Common.Authentication.ADCredentials cred = new SourceCode.Workflow.Common.Authentication.ADCredentials();
            return cred.GetCredentials(sharePointSiteURL);
        }

        /// <summary>
        /// Joins a and b with one slash between them when b has at most one leading slash: root
        /// with _vti_bin/x.asmx gives root/_vti_bin/x.asmx, and root/ with /x gives root/x.
        /// </summary>
        internal static string CombinePaths(string a, string b)
        {
            string path = a;

            if (!path.EndsWith("/"))
            {
                path += "/";
            }
            if (b.StartsWith("/"))
            {
                b = b.Substring(1);
            }

            path += b;

            return path;
        }

        /// <summary>
        /// Turns the property filter into a DataTable expression, loads the mapped groups into a
        /// table, and returns the rows the expression selects as SPGroups.
        /// </summary>
        private SPGroupCollection filterResult(SourceCode.SharePoint.WebServices.K2SPGroup[] spGroups, IDictionary<string, Object> properties)
        {
            //build the filter
            string filterCondition = "";
            bool otherProps = false;
            DataRow drow = null;
            FQName nfqn = null;
            SPGroupCollection spGroupCol;

            if (properties != null)
            {
                foreach (string key in properties.Keys)
                {
                    // Null or empty values add no condition; each value must be a string, or the
                    // cast throws.
                    if (!string.IsNullOrEmpty((string)properties[key]))
                    {
                        if (otherProps == true)
                            filterCondition += " and ";
                        else
                            otherProps = true;

                        // Doubling single quotes keeps a value inside its quoted literal: a'b
                        // becomes 'a''b'.
                        string filterValue = ((string)properties[key]).Replace("'", "''");
                        // The Name filter matches the raw SharePoint name in GroupName; every
                        // other key is used as a column name and must be ID, Name, Description or
                        // GroupName. Conditions are joined with and, so Name=Sales and
                        // Description=Team give GroupName like 'Sales' and Description like
                        // 'Team'. Values may carry the * or % wildcards that DataTable LIKE
                        // accepts.
                        if (key == "Name")
                            filterCondition += "GroupName like '" + filterValue + "' ";
                        else
                            filterCondition += key + " like '" + filterValue + "' ";
                    }
                }
            }

            //Now build a table to select the data from
            DataTable resultTable = new DataTable("resultTable");
            // All four columns are untyped; GroupName keeps the unmapped SharePoint name so the
            // Name filter can match it.
            resultTable.Columns.Add("ID");
            resultTable.Columns.Add("Name");
            resultTable.Columns.Add("Description");
            resultTable.Columns.Add("GroupName");
            resultTable.AcceptChanges();

            foreach (SourceCode.SharePoint.WebServices.K2SPGroup spGroup in spGroups)
            {
                drow = resultTable.NewRow();

                // An empty label and the classic flag give classic groups the default label;
                // groups with an unmapped claim issuer get no row and can never be selected.
                nfqn = GetFQNameFromClaimsInfo(spGroup.Name, spGroup.ClaimInfo == null ? string.Empty : spGroup.ClaimInfo.OriginalIssuer, spGroup.ClaimInfo == null ? string.Empty : spGroup.ClaimInfo.Value, string.Empty, true);
                if (nfqn != null)
                {
                    drow["ID"] = nfqn.FQN;
                    drow["Name"] = nfqn.FullName;
                    drow["Description"] = spGroup.Description;
                    drow["GroupName"] = spGroup.Name;
                    resultTable.Rows.Add(drow);
                }
            }

            // An empty condition string selects every row.
            DataRow[] selResult = resultTable.Select(filterCondition);

            spGroupCol = new SPGroupCollection();
            if (selResult != null)
            {
                foreach (DataRow row in selResult)
                {
                    Dictionary<string, object> groupProps = new Dictionary<string, object>();
                    FQName container;
                    object value;
                    // The stored FQN is wrapped again with the current label to form the ID.
                    container = new FQName(_currentLabel, row["ID"].ToString());
                    value = container.FQN;
                    groupProps.Add("ID", value);

                    value = row["Name"].ToString();
                    groupProps.Add("Name", value);

                    value = row["Description"].ToString();
                    groupProps.Add("Description", value);

                    SPGroup spGroup = new SPGroup(groupProps);
                    // GroupName on the result is the mapped full name, not the raw name used for
                    // filtering.
                    spGroup.GroupName = row["Name"].ToString();
                    spGroupCol.Add(spGroup);
                }
            }

            return spGroupCol;
        }

        /// <summary>
        /// Uses classic mapping when the issuer is null or empty, and claim mapping otherwise;
        /// claim mapping ignores loginName, and classic mapping ignores claimValue.
        /// </summary>
        private FQName GetFQNameFromClaimsInfo(string loginName, string originalIssuer, string claimValue, string nonClaimLabel, bool isClassicSiteCheck)
        {
            if (string.IsNullOrEmpty(originalIssuer))
            {
                return GetFQNameForClassic(loginName, nonClaimLabel, isClassicSiteCheck);
            }
            else
            {
                return GetFQNameForClaims(originalIssuer, claimValue);
            }
        }

        /// <summary>
        /// Looks the upper-cased issuer up in GroupProvider's issuer-to-label map, then formats the
        /// claim value into a login name for that label. For an unmapped issuer it logs a debug
        /// message and returns null, which callers treat as an entry to skip.
        /// </summary>
        private FQName GetFQNameForClaims(string originalIssuer, string claimValue)
        {
            if (GroupProvider.OriginalIssuerToSecurityLabelMap.ContainsKey(originalIssuer.ToUpper()))
            {
                string securityLabel = GroupProvider.OriginalIssuerToSecurityLabelMap[originalIssuer.ToUpper()];
                string formattedLoginName = GroupProvider.getFormattedName(claimValue, securityLabel);
                return new FQName(securityLabel, formattedLoginName);
            }
            else
            {
                GroupProvider.logger.LogDebugMessage("SourceCode.Security.Providers.SharePoint.GroupProvider.GetFQNameFromClaimsInfo", "OriginalIssuers not found. Ensure that TrustedIssuer mappings are setup correctly.");
                return null;
            }
        }

        private FQName GetFQNameForClassic(string loginName, string nonClaimLabel, bool isClassicSiteCheck)
        {
            // The single | evaluates both operands, and either condition alone switches to the
            // default label.
            if (string.IsNullOrEmpty(nonClaimLabel) | isClassicSiteCheck)
            {
                nonClaimLabel = GroupProvider.defaultSecurityLabel;
            }

            if (loginName.IndexOf("\\") > -1)
            {
                return new FQName(nonClaimLabel, loginName);
            }
            else
            {
                return new FQName(nonClaimLabel, _providerName + "\\" + loginName);
            }
        }
    }
}
