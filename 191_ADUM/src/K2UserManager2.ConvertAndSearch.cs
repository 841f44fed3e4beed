/*
 * Converts Active Directory data between forms and runs directory lookups for this part of the
 * K2UserManager2 class. The conversion helpers turn binary SIDs into "S-" strings and build
 * escaped objectSid filter values. They also map between LDAP paths, their DC= components and
 * NetBIOS domain names, first through the shared DomainHolder list and then through RootDSE's
 * defaultNamingContext. The search helpers split a "DOMAIN\name" value in two: GetLDAPString turns
 * the domain part into an LDAP path and GetUserGroupName turns the name part into an escaped
 * search term. They then query for a user, a group or a membership list. Several methods rethrow
 * errors as a plain Exception carrying only the message, while others swallow them and return "",
 * null or an empty result.
 */
using System;
using System.Collections;
using System.DirectoryServices;
using System.IO;
using System.Text;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using SourceCode.K2UMI;
namespace ADUM
{
    public partial class K2UserManager2 : IK2UserManager2, IK2UserManager3, SourceCode.Hosting.Server.Interfaces.IMembershipProvider
    {
        #region Convert methods
        /// <summary>
        /// SID layout: byte 0 is the revision, byte 1 the sub-authority count, bytes 2-7 the
        /// big-endian authority, then one 4-byte little-endian sub-authority per count starting
        /// at offset 8. Any index past the end of the array is caught, and the method returns "".
        /// </summary>
        private static string ConvertByteToStringSid(byte[] sidBytes)
        {
            StringBuilder strSid = new StringBuilder();
            strSid.Append("S-");

            try
            {
                //Add SID revision.
                strSid.Append(sidBytes[0]);

                //next six bytes are SID authority value.
                if (sidBytes[2] != 0 || sidBytes[3] != 0)
                {
                    // Taken when byte 2 or byte 3 is non-zero. The six authority bytes are passed
                    // as Int16 values into a "0x"-prefixed format string.
                    string strAuthority = string.Format("0x{0:2x}{1:2x}{2:2x}{3:2x}{4:2x}{5:2x}", (Int16)sidBytes[2], (Int16)sidBytes[3], (Int16)sidBytes[4], (Int16)sidBytes[5], (Int16)sidBytes[6], (Int16)sidBytes[7]);
                    strSid.Append("-");
                    strSid.Append(strAuthority);
                }
                else
                {
                    // Used when bytes 2 and 3 are both zero. The value is assembled from bytes
                    // 4-7, with byte 7 as the lowest byte.
                    Int64 iVal = (UInt32)((sidBytes[7]) + (sidBytes[6] << 8) + (sidBytes[5] << 16) + (sidBytes[4] << 24));
                    // Worked example: bytes 4-7 of 0,0,0,5 give 5, so the string so far reads
                    // "S-1-5".
                    strSid.Append("-");
                    strSid.Append(iVal.ToString());
                }

                //Get sub authority count...
                int iSubCount = Convert.ToInt32(sidBytes[1]);
                // Sub-authorities start right after the 8-byte header. With a count of 2, four
                // bytes are read at offset 8 and four more at offset 12, giving "-a-b".
                int idxAuth = 0;
                for (int i = 0; i < iSubCount; i++)
                {
                    idxAuth = 8 + i * 4;
                    UInt32 iSubAuth = BitConverter.ToUInt32(sidBytes, idxAuth);
                    strSid.Append("-");
                    strSid.Append(iSubAuth.ToString());
                }
            }
            catch (Exception ex)
            {
                // A null array, or a count larger than the data holds, lands here. Callers get ""
                // instead of an exception and must treat it as "not converted".
                return "";
            }

            return strSid.ToString();
        }

        public string GetUserPrimaryGroup(string Domain, int primaryGroupID, byte[] objectSid)
        {
            // Copies the user's SID minus its last four bytes, which hold the final sub-authority.
            // Each byte is written as a "\xx" hex escape, the form an LDAP filter needs for binary
            // values.
            StringBuilder SIDbyte = new StringBuilder();
            for (int k = 0; k <= objectSid.Length - 4 - 1; k++)
            {
                SIDbyte.AppendFormat("\\{0:x2}", objectSid[k]);
            }
            // Replaces those four bytes with primaryGroupID in little-endian order. For 513
            // (0x201), the loop appends \01\02\00\00, and each division by 256 moves the next byte
            // into the low position.
            for (int i = 0; i <= 3; i++)
            {
                if (i == 0)
                {
                    SIDbyte.AppendFormat("\\{0:x2}", byte.Parse((primaryGroupID & 0xFF).ToString()));
                }
                else
                {
                    SIDbyte.AppendFormat("\\{0:x2}", byte.Parse(((primaryGroupID & 0xFF)).ToString()));
                }

                primaryGroupID = primaryGroupID / 256;
            }

            String PrimarySID = SIDbyte.ToString();
            int attempts = 0;
            // Retry loop. It only goes around again when FindOne throws an exception whose message
            // mentions "timeout period" and newAdum.DoRetry agrees for the current attempt count.
            // Any other exception leaves result null, and the method returns null.
            while (true)
            {
                // A new DirectoryEntry and searcher are built on each attempt, and both are
                // disposed when the attempt ends.
                using (DirectoryEntry src = GetDirectoryEntry(Domain))
                {
                    using (DirectorySearcher searcher = new DirectorySearcher(src))
                    {
                        searcher.Filter = "(&(objectCategory=Group)(objectSID=" + PrimarySID + "))";
                        searcher.PropertiesToLoad.Add("distinguishedName");
                        searcher.ClientTimeout = K2UserManager2.DirectorySearchTimeout;
                        SearchResult result = null;
                        try
                        {
                            result = searcher.FindOne();
                        }
                        catch (Exception ex)
                        {
                            if (ex.Message.Contains("timeout period"))
                            {
                                if (newAdum.DoRetry(attempts, "GetUserPrimaryGroup:", string.Empty, src.Path, ex))
                                {
                                    attempts += 1;
                                    continue;
                                }
                            }
                        }

                        // Returns the distinguishedName of the first matching group. When nothing
                        // matches, the loop exits and the method returns null.
                        if (result != null)
                            return result.Properties["distinguishedName"][0].ToString();
                        break;
                    }
                }
            }
            return null;
        }

        public string GetDomainUserName(string UserName, string Path)
        {
            try
            {
                string LDAPDomain = "";
                string NetBios = "";
                // A name that already contains a backslash is taken to be qualified and is
                // returned unchanged.
                if (Strings.InStr(UserName, @"\", CompareMethod.Binary) > 0)
                {
                    return UserName;
                }
                LDAPDomain = Strings.Mid(Path, 1, Path.LastIndexOf("/") + 1) + GetDCName(Path).ToUpper();
                NetBios = GetNetBiosNameFromDNS(LDAPDomain, DomainHolder);
                if (NetBios.Trim().Length == 0)
                {
                    throw new Exception("Could not Resolve the NETBIOS name from LDAP String:" + LDAPDomain);
                }
                return NetBios + @"\" + UserName;
            }
            catch (Exception ex)
            {
                // Any failure, including a null Path, reaches callers as a plain Exception with
                // only the original message.
                throw new Exception(ex.Message);
            }
        }

        public static string GetDCName(string LDAPString)
        {
            try
            {
                string DC = "";
                // When REF_PREF occurs anywhere in the string, the first seven characters of the
                // uppercased string are dropped.
                if (Strings.InStr(LDAPString.ToUpperInvariant(), REF_PREF, CompareMethod.Binary) > 0)
                {
                    LDAPString = LDAPString.ToUpper().Substring(7);
                }
                // Cuts everything before the first "DC=". If there is no "DC=", the original case
                // is kept and the loop below usually finds no DC pair.
                if (Strings.InStr(LDAPString.ToUpperInvariant(), "DC=", CompareMethod.Binary) != 0)
                {
                    LDAPString = LDAPString.ToUpper().Substring(LDAPString.ToUpperInvariant().IndexOf("DC="));
                }
                // Keeps only components whose key is DC, case-insensitively. For example,
                // "DC=CORP,DC=COM,OU=X" gives "DC=CORP,DC=COM", and input with no DC component
                // gives "".
                Array DomainList = LDAPString.Split(',');
                for (int i = 0; i <= DomainList.GetUpperBound(0); i++)
                {
                    Array DC1 = DomainList.GetValue(i).ToString().Split('=');
                    if (string.Compare(DC1.GetValue(0).ToString().Trim().ToUpperInvariant(), "DC", false) == 0)
                    {
                        DC = DC + "DC=" + DC1.GetValue(1).ToString() + ",";
                    }
                }
                if (DC.EndsWith(","))
                {
                    DC = DC.Substring(0, DC.Length - 1);
                }
                return DC;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        private string CheckDomain(string name)
        {
            if (name.IndexOf(@"\") == -1)
                return Domain + @"\" + name;
            return name;
        }

        private static string GetNetBiosNameFromDNS(string LDAPPath, System.Collections.Generic.List<Domain> DomainHolder)
        {
            try
            {
                // Matches an entry when the text after the last "/" in its Path equals the DC
                // components of LDAPPath, ignoring case. A null DomainHolder throws here and is
                // rethrown by the outer catch.
                foreach (Domain d in DomainHolder)
                {
                    if ((string.Compare(d.Path.Trim().Substring(d.Path.Trim().LastIndexOf("/") + 1).Trim().ToUpper(), GetDCName(LDAPPath).Trim().ToUpper(), false) == 0))
                    {
                        return d.Name;
                    }
                }
                try
                {
                    DSHelper tmpDSHelper = new DSHelper(DSHelper.DSHelperNewOptionsEnum.DefaultLDAPDomain);
                    tmpDSHelper.DomainHolder = DomainHolder;
                    string ldapUser;
                    string ldapPwd;

                    // Fallback when no list entry matches. It binds to RootDSE with the
                    // credentials found for the process's own user domain and asks DSHelper for
                    // the NetBIOS name of the default naming context, whatever LDAPPath was.
                    DSHelper.GetLDAPConnectionDataFromDomain(Environment.UserDomainName, DomainHolder, out ldapUser, out ldapPwd);
                    using (DirectoryEntry rootDSE = new DirectoryEntry("LDAP://RootDSE", ldapUser, ldapPwd, AuthenticationTypes.Secure | AuthenticationTypes.ReadonlyServer))
                    {
                        string TmpBiosName = tmpDSHelper.GetNetBiosName(REF_PREF + rootDSE.Properties["defaultNamingContext"][0].ToString());
                        if ((TmpBiosName != null))
                        {
                            // A name containing a backslash is trimmed and loses its last
                            // character, so "CORP\" becomes "CORP".
                            if (TmpBiosName.IndexOf(@"\") >= 0)
                            {
                                return TmpBiosName.Trim().Substring(0, TmpBiosName.Trim().Length - 1);
                            }
                            return TmpBiosName;
                        }
                        return "";
                    }
                }
                catch (Exception ex)
                {
                    // Any failure in the fallback is reported as "" rather than thrown.
                    return "";
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        private static string GetDNSNameFromNetBios(string NetBiosName, System.Collections.Generic.List<Domain> DomainHolder)
        {
            try
            {
                // The NetBIOS comparison ignores case and surrounding spaces, and a match returns
                // the entry's Path as stored.
                foreach (Domain d in DomainHolder)
                {
                    if (string.Compare(d.Name.Trim().ToUpper(), NetBiosName.ToUpper().Trim(), false) == 0)
                    {
                        return d.Path;
                    }
                }

                string ldapUser;
                string ldapPwd;

                DSHelper.GetLDAPConnectionDataFromDomain(Environment.UserDomainName, DomainHolder, out ldapUser, out ldapPwd);
                using (DirectoryEntry rootDSE = new DirectoryEntry("LDAP://RootDSE", ldapUser, ldapPwd, AuthenticationTypes.Secure | AuthenticationTypes.ReadonlyServer))
                {
                    // With no list match, this returns the process's default naming context
                    // prefixed with REF_PREF, whatever NetBiosName was passed in.
                    return REF_PREF + rootDSE.Properties["defaultNamingContext"][0].ToString();
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        public static string GetProperty(DirectoryEntry de, string psPropertyName)
        {
            // Returns the first value only. A missing property gives "", while a property that is
            // present with no values would throw.
            if (de.Properties.Contains(psPropertyName))
            {
                return de.Properties[psPropertyName][0].ToString();
            }
            else
            {
                return "";
            }
        }

        public static string GetProperty(SearchResult sr, string psPropertyName)
        {
            try
            {
                //Return value
                if ((sr != null))
                {
                    if (sr.Properties.Contains(psPropertyName))
                    {
                        // Byte-array values such as binary attributes are decoded as UTF-8 text,
                        // and all other values use ToString.
                        if(Information.IsArray(sr.Properties[psPropertyName][0]))
                        {
                            return Encoding.UTF8.GetString((byte[])sr.Properties[psPropertyName][0]);
                        }
                        else
                        {
                            return sr.Properties[psPropertyName][0].ToString();
                        }
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
                else
                {
                    return string.Empty;
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        private static string GetDomainName(DirectoryEntry de, System.Collections.Generic.List<Domain> DomainHolder)
        {
            try
            {
                DSHelper HelpMate = new DSHelper(DSHelper.DSHelperNewOptionsEnum.None);
                HelpMate.DomainHolder = DomainHolder;
                // An entry with an empty Path resolves to the NetBIOS name of DSHelper's default
                // LDAP domain. Otherwise the Path is looked up in the shared list, which must not
                // be null.
                if (de.Path.Trim().Length == 0)
                {
                    return (HelpMate.GetNetBiosNameFromDNS((DSHelper.ADPath + HelpMate.GetDefaultLDAPDomain())));
                }
                else if ((DomainHolder != null))
                {
                    return GetDomainNameFromHolder(de.Path, DomainHolder);
                }
                else
                {
                    throw new Exception("The Domains were not populated, please contact your network support or check your K2Server.Config file under Datasources.");
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        private static string GetDomainNameFromDistinguishedName(DirectoryEntry de, System.Collections.Generic.List<Domain> DomainHolder, string DistName)
        {
            try
            {
                // Keeps the text from the first "DC" to the end. A name without "DC" makes IndexOf
                // return -1, and Substring throws an exception that is rethrown.
                string CN = DistName.Substring(DistName.IndexOf("DC"), (DistName.Length - DistName.IndexOf("DC")));
                foreach (Domain d in DomainHolder)
                {
                    // Holder paths are compared with REF_PREF removed, ignoring case. A match
                    // returns "NAME\" with its trailing backslash, and no match falls through to
                    // null.
                    if (string.Compare(d.Path.Replace(REF_PREF, "").ToUpper(), CN.ToUpper(), false) == 0)
                    {
                        return (d.Name + @"\");
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            return null;
        }

        public static string ReplaceWithUnderScore(string s)
        {
            try
            {
                // Each character is replaced only when its first occurrence is past index 0, and
                // the Replace then changes every occurrence. So "a/b/" becomes "a_b_" while "/a/b"
                // is left unchanged.
                if (s.IndexOf("/") > 0)
                    s = s.Replace("/", "_");

                if (s.IndexOf("*") > 0)
                    s = s.Replace("*", "_");

                if (s.IndexOf("+") > 0)
                    s = s.Replace("+", "_");

                if (s.IndexOf("=") > 0)
                    s = s.Replace("=", "_");

                if (s.IndexOf("[") > 0)
                    s = s.Replace("[", "_");

                if (s.IndexOf("]") > 0)
                    s = s.Replace("]", "_");

                if (s.IndexOf(":") > 0)
                    s = s.Replace(":", "_");

                if (s.IndexOf(";") > 0)
                    s = s.Replace(";", "_");

                if (s.IndexOf("\"") > 0)
                    s = s.Replace("\"", "_");

                if (s.IndexOf("<") > 0)
                    s = s.Replace("<", "_");

                if (s.IndexOf(",") > 0)
                    s = s.Replace(",", "_");

                if (s.IndexOf(">") > 0)
                    s = s.Replace(">", "_");

                if (s.IndexOf("?") > 0)
                    s = s.Replace("?", "_");

                if (s.IndexOf("|") > 0)
                    s = s.Replace("|", "_");
                
                // The first backslash is kept as the domain separator and later ones become
                // underscores, so "DOM\a\b" becomes "DOM\a_b".
                if (s.IndexOf("\\") > 0)
                {
                	string tmpStr = s.Substring(s.IndexOf(@"\")+1);
                	s = s.Substring(0, s.IndexOf(@"\")+1) + tmpStr.Replace(@"\", "_");
                }

                return s;
				
            }
            catch (Exception ex)
            {
                // A null input throws inside the try and comes back as null.
                return s;
            }
        }

        public static ADType GetADTypeFromClassObject(ResultPropertyValueCollection ClassObject)
        {
            try
            {
                // Returns the type of the first recognised class in the collection's order. Values
                // that are not strings throw InvalidCastException, which is rethrown.
                foreach (string objectType in ClassObject)
                {
                    switch (objectType.ToLower())
                    {
                        case "user":
                            {
                                return ADType.User;
                            }
                        case "group":
                            {
                                return ADType.Group;
                            }
                        case "organizationalunit":
                            {
                                return ADType.OrganizationalUnit;
                            }
                        case "container":
                            {
                                return ADType.Container;
                            }
                    }
                }
                return ADType.Unknown;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        private static string GetDomainNameFromHolder(string LDAPPath, System.Collections.Generic.List<Domain> DomainHolder)
        {
            try
            {
                string NetBios = "";
                // The path is uppercased before matching. A resolved name gets a trailing
                // backslash, so "CORP" becomes "CORP\".
                NetBios = GetNetBiosNameFromDNS(LDAPPath.ToUpper(), DomainHolder);
                if ((NetBios != null))
                {
                    return (NetBios + @"\");
                }
                else
                {
                    throw new Exception("Could not find Domain NETBIOS name with LDAP string:" + LDAPPath);
                }
                
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        public static ArrayList GetMultiValuedProperty(SearchResult sr, string psPropertyName)
        {
            try
            {
                ArrayList A = new ArrayList();
                // Every value of the property is returned as a string, and an absent property
                // gives an empty list. A failure such as a null sr returns null instead.
                if (sr.Properties.Contains(psPropertyName))
                {
                    for (int i = 0; i <= sr.Properties[psPropertyName].Count - 1; i++)
                    {
                        A.Add(sr.Properties[psPropertyName][i].ToString());
                    }
                }
                return A;
            }
            catch (Exception ex)
            {
            }
            return null;
        }
        #endregion

        #region Search Domain Methods
        private ArrayList GetUserListForGroup(string psDomainReference)
        {
            DSHelper t = new DSHelper(ref DomainHolder);
            // GetNestedGroups decides whether members of nested groups are included. Only entries
            // whose objectClass resolves to User are kept, as raw SearchResults.
            Microsoft.VisualBasic.Collection mems = t.GetAllGroupMembersWithSearch(psDomainReference, this.GetNestedGroups);
            ArrayList users = new ArrayList();
            foreach (SearchResult srMember in mems)
            {
                if ((t.GetADTypeFromClassObject(srMember.Properties["objectClass"]) == DSHelper.ADType.User))
                {
                    users.Add(srMember);
                }
            }
            return users;
        }
        private ArrayList GetUsers(string psDomainReference)
        {
            using (DirectoryEntry oDE = GetDirectoryEntry(psDomainReference))
            {
                ArrayList ret = new ArrayList();
                DSHelper t = new DSHelper(ref DomainHolder);
                // The schema class of the entry decides how users are collected. Classes other
                // than group, organizationalunit and user give an empty list.
                string ObjType = oDE.SchemaClassName.ToLower();
                switch (ObjType)
                {
                    case "group":
                        Microsoft.VisualBasic.Collection mems = t.GetAllGroupMembersWithSearch(psDomainReference, this.GetNestedGroups);
                        foreach (SearchResult srMember in mems)
                        {
                            if ((t.GetADTypeFromClassObject(srMember.Properties["objectClass"]) == DSHelper.ADType.User))
                            {
                                // Group members are returned domain-qualified, with the NetBIOS
                                // prefix taken from each member's own path.
                                ret.Add(GetDomainUserName(srMember.Properties["samAccountName"][0].ToString(), srMember.Path));
                            }
                        }
                        break;
                    case "organizationalunit":
                        SearchResultCollection oSearch = t.GetUsers(psDomainReference);
                        foreach (SearchResult oResult in oSearch)
                        {
                            ret.Add(GetDomainUserName(GetProperty(oResult, "samAccountName"), GetProperty(oResult, "distinguishedName")));
                        }
                        if (!(oSearch == null))
                        {
                            oSearch.Dispose();
                        }
                        oSearch.Dispose();
                        break;
                    case "user":
                        // A single user entry adds its bare samAccountName, with no domain prefix.
                        ret.Add(GetProperty(oDE, "samAccountName"));
                        break;
                }
                oDE.Dispose();
                t = null;
                return ret;
            }
        }
        private SearchResult GetADUser(string Name = null, string mail = null, string manager = null)
        {
            try
            {
                // The LDAP path must be resolved from the original "DOMAIN\name" before Name is
                // reassigned below to its escaped account part. A name without a backslash gives
                // an empty path.
                using (DirectoryEntry de = GetDirectoryEntry(GetLDAPString(Name, DomainHolder)))
                {
                    using (DirectorySearcher ds = new DirectorySearcher(de))
                    {
                        Name = GetUserGroupName(Name);
                        ds.SearchRoot = de;
                        if (!(manager == null))
                        {
                            manager = GetUserGroupName(manager);
                        }
                        // The two extended clauses use the bitwise-OR matching rule
                        // 1.2.840.113556.1.4.804. The leading "!" excludes any entry for which
                        // either clause matches.
                        string adFilter = "(&(objectClass=user)(objectCategory=person)(objectSid=*)(!samAccountType:1.2.840.113556.1.4.804:=3)(!userAccountControl:1.2.840.113556.1.4.804:=2))";
                        if (Name != null)
                        {
                            // anr runs Active Directory's ambiguous name resolution across its
                            // indexed naming attributes. Name has already been escaped by
                            // GetUserGroupName.
                            adFilter = adFilter + "(anr=" + Name + ")";
                        }
                        if (mail != null)
                        {
                            // Backslash is escaped first so the backslashes added by the later
                            // replacements are not escaped a second time. For example, "a*b"
                            // becomes "a\2ab".
                            string escapedMail = mail.Replace("\\", "\\5c").Replace("*", "\\2a").Replace("(", "\\28").Replace(")", "\\29").Replace("\0", "\\00");
                            adFilter = adFilter + "(mail=" + escapedMail + ")";
                        }
                        if (manager != null)
                        {
                            adFilter = adFilter + "(manager=" + manager + ")";
                        }
                        // The base filter is already closed, so the clauses appended after it are
                        // its siblings. The outer "(&" joins them, giving
                        // "(&(&(objectClass=user)...)(anr=bob)(mail=x))".
                        ds.Filter = "(&" + adFilter + ")";
                        ds.PropertiesToLoad.Add("displayName");
                        ds.PropertiesToLoad.Add("mail");
                        ds.PropertiesToLoad.Add("manager");
                        ds.PropertiesToLoad.Add("samAccountName");
                        ds.ClientTimeout = K2UserManager2.DirectorySearchTimeout;
                        return ds.FindOne();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a bind or timeout error, returns null, just like a search
                // that finds nobody.
                return null;
            }
        }

        private SearchResult GetADGroup(string Name)
        {
            try
            {
                using (DirectoryEntry de = GetDirectoryEntry(GetLDAPString(Name, DomainHolder)))
                {
                    using (DirectorySearcher ds = new DirectorySearcher(de))
                    {
                        Name = GetUserGroupName(Name);
                        ds.SearchRoot = de;
                        // Matches the escaped name against either name or sAMAccountName. It is
                        // limited to groups whose groupType matches 14 under the bitwise-OR rule.
                        ds.Filter = "(&(&(objectCategory=group)(groupType:1.2.840.113556.1.4.804:=14))(|(name=" + Name + ")(sAMAccountName=" + Name + ")))";
                        ds.PropertiesToLoad.Add("name");
                        ds.PropertiesToLoad.Add("sAMAccountName");
                        ds.ClientTimeout = K2UserManager2.DirectorySearchTimeout;
                        return ds.FindOne();
                    }
                }
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        internal static string GetLDAPString(string UserGroupName, System.Collections.Generic.List<Domain> DomainHolder)
        {
            try
            {
                // For "CORP\bob", this resolves "CORP" through GetDNSNameFromNetBios. Unqualified
                // names and any error give "".
                if (Strings.InStr(UserGroupName, @"\", CompareMethod.Binary) != 0)
                {
                    return GetDNSNameFromNetBios((Conversions.ToString(UserGroupName.Split('\\').GetValue(0))), DomainHolder);
                }
                return "";
            }
            catch (Exception ex)
            {
                return "";
            }
        }

        internal static string GetIPAddressFromLDAP(string ldapPath)
        {
            try
            {
                   ldapPath = ldapPath.Replace(REF_PREF, "");
                   ldapPath = ldapPath.Replace("GC://", "");
                   if (ldapPath.Contains("/"))
                   {
                       string hostAndPort = ldapPath.Remove(ldapPath.IndexOf("/") + 1);
                       if (!string.IsNullOrEmpty(hostAndPort))
                            return hostAndPort;
                       else
                           return null;
                   }
                   else
                   {
                       return null;
                   }
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        public static string GetUserGroupName(string UserGroupName)
        {
            try
            {
                // For "CORP\bob", only "bob" is escaped and returned, and only the second segment
                // is used for "a\b\c". If escaping throws, the original unescaped string comes
                // back.
                if (Strings.InStr(UserGroupName, @"\", CompareMethod.Binary) != 0)
                {
                    return DSHelper.EscapeUserGroupName(Conversions.ToString(UserGroupName.Split('\\').GetValue(1)));
                }
                return DSHelper.EscapeUserGroupName(UserGroupName);
            }
            catch (Exception ex)
            {
                return UserGroupName;
            }
        }
        #endregion
    }
}
