/*
 * Turns service-level property dictionaries into ADUM property maps or LDAP filter clauses, and
 * builds K2UserManager2 instances for one or more domains. The query-type mapper renames each key
 * to a directory attribute. It prepares each value with NormalizeNameForLDAP, Tokenize and
 * EscapeFilterChars, then concatenates the clauses into one filter string and adds the attributes
 * to the caller's requested-property list. The simpler mapper only renames the name keys and can
 * trim a leading wildcard. The class holds no state, so calls need no particular order.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using ADUM;
using System.Text.RegularExpressions;

namespace SourceCode.SmartObjects.Services.AD
{
    class Common
    {
        #region Enumeration declarations

        public enum eVisitorType
        {
            Equals,

            StartsWith,

            EndsWith,

            Contains,
        }

        /// <summary>
        /// Chooses which directory attribute the name-like keys (UserName, GroupName,
        /// OrganizationalUnitName, Name) are matched against in
        /// MapServicePropertiesToADUMPropertiesForQueryType.
        /// </summary>
        public enum eQueryType
        {
            User,

            UserPeers,

            UsersByGroup,

            Group,

            GroupsByUser,

            OU,

            OUUsers,

            OUGroups,
        }

        #endregion

        #region Helper methods

        /// <summary>
        /// MapServicePropertiesToADUMProperties
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        internal IDictionary<string, object> MapServicePropertiesToADUMProperties(Dictionary<string, object> filter)
        {
            // Keeps a leading '*' on every value, so callers get prefix-wildcard behaviour by
            // default.
            return MapServicePropertiesToADUMProperties(filter, true);
        }

        /// <summary>
        /// MapServicePropertiesToADUMProperties
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        internal IDictionary<string, object> MapServicePropertiesToADUMProperties(Dictionary<string, object> filter, bool useendswith)
        {
            // Keys are added with Add, so a filter holding both UserName and GroupName (both
            // become "Name") throws ArgumentException.
            Dictionary<string, object> retVal = new Dictionary<string, object>();

            foreach (KeyValuePair<string, object> kvp in filter)
            {
                // A null value throws NullReferenceException here, since every value is converted
                // to text before any key is checked.
                string sValue = kvp.Value.ToString();
                // With useendswith false only the first character is dropped when it is '*', e.g.
                // "*smith" becomes "smith" while "**smith" becomes "*smith".
                if (!useendswith && sValue.StartsWith("*"))
                {
                    sValue = sValue.Remove(0, 1);
                }

                switch (kvp.Key)
                {
                    case "UserName":
                        retVal.Add("Name", sValue);
                        break;
                    case "GroupName":
                        retVal.Add("Name", sValue);
                        break;
                    default:
                        retVal.Add(kvp.Key, sValue);
                        break;
                }
            }

            return retVal;
        }

        /// <summary>
        /// MapServicePropertiesToADUMPropertiesForQueryType
        /// </summary>
        /// <param name="properties"></param>
        /// <returns></returns>
        internal string MapServicePropertiesToADUMPropertiesForQueryType(Dictionary<string, object> properties, eQueryType querytype, List<string> requestedproperties)
        {
            // Defaults useendswith to true, so a leading '*' stays in the value and is then
            // escaped along with any other '*'.
            return MapServicePropertiesToADUMPropertiesForQueryType(properties, querytype, requestedproperties, true);
        }

        /// <summary>
        /// MapServicePropertiesToADUMPropertiesForQueryType
        /// </summary>
        /// <param name="properties"></param>
        /// <param name="querytype"></param>
        /// <returns></returns>
        internal string MapServicePropertiesToADUMPropertiesForQueryType(Dictionary<string, object> properties, eQueryType querytype, List<string> requestedproperties, bool useendswith)
        {
            // Holds attribute-to-escaped-value pairs; two keys mapping to the same attribute (for
            // example UserName and Name) make Add throw ArgumentException.
            Dictionary<string, object> retVal = new Dictionary<string, object>();

            foreach (KeyValuePair<string, object> kvp in properties)
            {
                string sValue = kvp.Value.ToString();
                // This trim happens before escaping. With useendswith true, "*smith" reaches
                // EscapeFilterChars intact and becomes "\2Asmith".
                if (!useendswith && sValue.StartsWith("*"))
                {
                    sValue = sValue.Remove(0, 1);
                }

                switch (kvp.Key)
                {
                    #region Main Properties

                    case "UserName": 
                    case "GroupName": 
                    case "OrganizationalUnitName":
                    case "Name":
                        // The query type decides what the name is compared with: the account name
                        // for User/Group, group membership for OUUsers/UsersByGroup, members for
                        // OUGroups/GroupsByUser/UserPeers, and the plain Name attribute for every
                        // other type, such as OU.
                        if (querytype == eQueryType.Group || querytype == eQueryType.User)
                        {
                            // The domain prefix is stripped before escaping, so "CORP\jdoe" yields
                            // "jdoe" and never produces an escaped "\5C".
                            retVal.Add("sAMAccountName", EscapeFilterChars(NormalizeNameForLDAP(sValue), false));
                        }
                        else if (querytype == eQueryType.OUUsers || querytype == eQueryType.UsersByGroup)
                        {
                            // Wraps the value as "[MEMBEROF[value]]" and escapes it with
                            // parentheses left as they are, so a name such as "Sales (EU)" keeps
                            // its brackets.
                            retVal.Add("memberOf", EscapeFilterChars(Tokenize("MEMBEROF", sValue), true));
                        }
                        else if (querytype == eQueryType.OUGroups || querytype == eQueryType.GroupsByUser || querytype == eQueryType.UserPeers)
                        {
                            // Unlike the memberOf branch, parentheses here are escaped, so "("
                            // becomes "\28" inside the "[MEMBER[...]]" token.
                            retVal.Add("member", EscapeFilterChars(Tokenize("MEMBER", sValue), false));
                        }
                        else
                        {
                            retVal.Add("Name", EscapeFilterChars(sValue, false));
                        }
                        break;
                    case "DisplayName":
                        retVal.Add("displayName", EscapeFilterChars(sValue, false));
                        break;
                    case "Email":
                        retVal.Add("mail", EscapeFilterChars(sValue, false));
                        break;
                    case "Manager":
                        // Manager values get the same token wrapping as membership values, e.g.
                        // "jdoe" becomes "[MANAGER[jdoe]]".
                        retVal.Add("manager", EscapeFilterChars(Tokenize("MANAGER", sValue), false));
                        break;
                    case "Description":
                        retVal.Add("description", EscapeFilterChars(sValue, false));
                        break;
                    case "PrimaryGroup":
                        retVal.Add("primaryGroupID", EscapeFilterChars(sValue, false));
                        break;
                    case "OrganizationalUnit":
                        retVal.Add("ou", EscapeFilterChars(sValue, false));
                        break;
                    case "SipAccount":
                        retVal.Add("msRTCSIP-PrimaryUserAddress", EscapeFilterChars(sValue, false));
                        break;
                    case "DistinguishedName":
                        retVal.Add("distinguishedName", EscapeFilterChars(sValue, false));
                        break;
                    // Domain shares the "Name" attribute with the fallback name branch, so Domain
                    // and a name key together on an OU query throw on Add.
                    case "Domain":
                        retVal.Add("Name", EscapeFilterChars(sValue, false));
                        break;
                    #endregion

                    #region Workflow Attributes

                    case "TelephoneNumber":
                        retVal.Add("telephoneNumber", EscapeFilterChars(sValue, false));
                        break;
                    case "Mobile":
                        retVal.Add("mobile", EscapeFilterChars(sValue, false));
                        break;
                    case "HomePage":
                        retVal.Add("wWWHomePage", EscapeFilterChars(sValue, false));
                        break;
                    case "FaxNumber":
                        retVal.Add("facsimileTelephoneNumber", EscapeFilterChars(sValue, false));
                        break;
                    case "HomePhone":
                        retVal.Add("homePhone", EscapeFilterChars(sValue, false));
                        break;
                    case "IPPhone":
                        retVal.Add("ipPhone", EscapeFilterChars(sValue, false));
                        break;
                    case "StreetAddress":
                        retVal.Add("streetAddress", EscapeFilterChars(sValue, false));
                        break;
                    case "City":
                        // City maps to the short LDAP attribute "l", and State to "st" below.
                        retVal.Add("l", EscapeFilterChars(sValue, false));
                        break;
                    case "Country":
                        retVal.Add("countryCode", EscapeFilterChars(sValue, false));
                        break;
                    case "State":
                        retVal.Add("st", EscapeFilterChars(sValue, false));
                        break;
                    case "Department":
                        retVal.Add("department", EscapeFilterChars(sValue, false));
                        break;
                    case "Company":
                        retVal.Add("company", EscapeFilterChars(sValue, false));
                        break;
                    case "Title":
                        retVal.Add("title", EscapeFilterChars(sValue, false));
                        break;
                    case "Office":
                        retVal.Add("physicalDeliveryOfficeName", EscapeFilterChars(sValue, false));
                        break;

                    #endregion

                    // Unknown keys are passed through as attribute names unchanged; only their
                    // values are escaped.
                    default:
                        retVal.Add(kvp.Key, EscapeFilterChars(sValue, false));
                        break;
                }
            }

            // Build the filter
            string retString = string.Empty;
            // Produces one "(attr=value)" clause per entry joined with nothing between them, e.g.
            // "(sAMAccountName=jdoe)(mail=j\2A)". No enclosing operator is added.
            foreach (KeyValuePair<string, object> kvp in retVal)
            {
                retString = retString + "(" + kvp.Key + "=" + kvp.Value + ")";

                // Mutates the caller's list. An empty list is left empty, and an attribute already
                // in the list is not added twice.
                if (requestedproperties.Count > 0 && !requestedproperties.Contains(kvp.Key))
                {
                    requestedproperties.Add(kvp.Key);
                }
            }

            return retString;
        }

        /// <summary>
        /// GetDomainNameFromName
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        internal string GetDomainNameFromName(string name)
        {
            // Names matching neither form, such as "jdoe", return an empty string.
            string retVal = string.Empty;
            if (name.Contains("@"))
            {
                int iStart = name.IndexOf('@');
                int iEnd = name.LastIndexOf('.');
                retVal = name.Substring(iStart + 1, iEnd - iStart - 1);
            }

            else if (name.Contains("\\"))
            {
                int iEnd = name.IndexOf('\\');
                // For the down-level form, everything before the first backslash is the domain,
                // e.g. "CORP\jdoe" gives "CORP".
                retVal = name.Substring(0, iEnd);
            }

            return retVal;
        }

        #region ADUM intergration methods

        internal K2UserManager2 InitAdum(List<string> ldapPaths, List<string> domains)
        {
            try
            {
                K2UserManager2 adum = new K2UserManager2();
                // Multi-domain mode is switched on only when more than one LDAP path is supplied.
                if (ldapPaths.Count > 1)
                {
                    adum.MultiDomain = true;
                }
                // ldapPaths and domains are paired by index, so domains needs at least as many
                // entries as ldapPaths, or indexing throws ArgumentOutOfRangeException.
                for (int i = 0; i < ldapPaths.Count; i++)
                {
                    adum.DomainHolder.Add(new Domain(ldapPaths[i], domains[i]));
                }
                // The first domain becomes the default, so domains must not be empty.
                adum.Domain = domains[0];
                adum.Init();

                return adum;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        internal K2UserManager2 InitAdum(List<string> ldapPaths, List<string> domains, bool resolveNestedGroups, bool returnAllUsersInNestedGroups)
        {
            try
            {
                K2UserManager2 adum = new K2UserManager2();
                if (ldapPaths.Count > 1)
                {
                    adum.MultiDomain = true;
                }
                for (int i = 0; i < ldapPaths.Count; i++)
                {
                    adum.DomainHolder.Add(new Domain(ldapPaths[i], domains[i]));
                }
                adum.Domain = domains[0];
                adum.Init();

                // The nested-group flags are assigned only after Init has run, on the already
                // initialised manager.
                adum.GetNestedGroups = resolveNestedGroups;
                adum.ReturnAllUsersInNestedGroups = returnAllUsersInNestedGroups;
                
                return adum;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

       
        #endregion

        /// <summary>
        /// EscapeFilterChars
        /// </summary>
        /// <param name="value"></param>
        /// <param name="excludeParenthesis"></param>
        public static string EscapeFilterChars(object value, bool excludeParenthesis = false)
        {
            try
            {
                string value1 = value.ToString();
                if (value1.Contains("\\"))
                {
                    // Backslashes are escaped first. If they came later, the "\2A", "\28" and
                    // "\29" sequences written below would have their backslash turned into "\5C".
                    value1 = value1.Replace("\\", "\\5C");
                }
                if (value1.Contains("*"))
                {
                    value1 = value1.Replace("*", "\\2A");
                }

                // Callers pass true when the value carries a token whose parentheses must stay
                // literal, as the memberOf branch does.
                if (!excludeParenthesis)
                {
                    if (value1.Contains("("))
                    {
                        value1 = value1.Replace("(", "\\28");
                    }
                    if (value1.Contains(")"))
                    {
                        value1 = value1.Replace(")", "\\29");
                    }
                }
                // Only a value that is exactly "NUL" is replaced, becoming "\00". Text merely
                // containing NUL is left alone.
                if (value1.Equals("NUL"))
                {
                    value1 = value1.Replace("NUL", "\\00");
                }
                if (value1.Contains("/"))
                {
                    // A slash becomes "\/", e.g. "HR/Payroll" becomes "HR\/Payroll".
                    value1 = value1.Replace("/", "\\/");
                }

                return value1;
            }

            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Tokenize
        /// </summary>
        /// <param name="property"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string Tokenize(string property, object value)
        {
            string ret = value.ToString();

            // Property names other than the four listed return the value's text unchanged.
            switch (property)
            {
                case "MEMBEROF":
                    // The check keeps an already wrapped value from being wrapped twice.
                    // "[MEMBEROF[Sales]]" passes through as is, while "Sales" becomes
                    // "[MEMBEROF[Sales]]".
                    if (!ret.Contains("[MEMBEROF["))
                        ret = "[MEMBEROF[" + value.ToString() + "]]";
                    break;
                case "MEMBER":
                    if (!ret.Contains("[MEMBER["))
                        ret = "[MEMBER[" + value.ToString() + "]]";
                    break;
                case "MANAGER":
                    if (!ret.Contains("[MANAGER["))
                        ret = "[MANAGER[" + value.ToString() + "]]";
                    break;
                case "PRIMARYGROUPID":
                    if (!ret.Contains("[PRIMARYGROUPID["))
                        ret = "[PRIMARYGROUPID[" + value.ToString() + "]]";
                    break;
            }

            return ret;
        }

        /// <summary>
        /// NormalizeNameForLDAP
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string NormalizeNameForLDAP(string value)
        {
            // Only the segment after the first backslash is kept, so "CORP\jdoe" gives "jdoe" and
            // "A\B\C" gives "B". A value without a backslash is returned unchanged.
            if (value.IndexOf("\\") != -1)
            {
                value = value.Split('\\')[1];
            }
            return value;
        }

        #endregion
    }
}
