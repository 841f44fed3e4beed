/*
 * Resolves a user's manager or direct reports from Active Directory and exposes both as
 * SmartObject methods. GetManager and GetDirectReports take the login name in UserName and strip
 * it to the bare account name. They search on SAMAccountName, then follow the distinguished names
 * in the manager or directReports attribute to read each linked account's SAMAccountName. Results
 * get the caller's domain prefix back, and a not-found or failed lookup falls back to the
 * DefaultUser setting in ServiceConfiguration, so that property must be set before either method
 * runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Text;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Attributes;

namespace SourceCode.SmartObjects.Services.TaskAllocation
{
    [ServiceObject("TaskAllocActiveDirectory", "Task Allocation Active Directory Methods", "Handles Active Directory Work Item Allocation Functions")]
    public class ActiveDirectory
    {
        #region Global Variables
        private string _sUserName;
        private string _sManagerName;

        /// <summary>
        /// Only the DefaultUser key is read from these settings, for every fallback result in this
        /// class.
        /// </summary>
        private ServiceConfiguration _serviceConfig;
        #endregion

        #region Properties
        public ServiceConfiguration ServiceConfiguration
        {
            get { return _serviceConfig; }
            set { _serviceConfig = value; }
        }

        [Property("UserName", SoType.Text, "User Name", "User Name")]
        public string UserName
        {
            get { return _sUserName; }
            set { _sUserName = value; }
        }

        [Property("ManagerName", SoType.Text, "Manager Name", "Manager Name")]
        public string ManagerName
        {
            get { return _sManagerName; }
            set { _sManagerName = value; }
        }
        #endregion

        #region SmartBox Methods
        [Method("GetManager", MethodType.Read,
            "Get Manager", "Get User Manager in AD",
            new string[] { "UserName" }, new string[] { "UserName" }, new string[] { "ManagerName" })]
        public ActiveDirectory GetManager()
        {
            // The result is a fresh object holding the input name and the resolved manager;
            // ServiceConfiguration is not copied onto it.
            ActiveDirectory newActiveDirectory = new ActiveDirectory();

            newActiveDirectory.UserName = this.UserName;
            newActiveDirectory.ManagerName = getManagerHelper(this.UserName);

            return newActiveDirectory;
        }

        [Method("GetDirectReports", MethodType.List,
            "Get Direct Reports", "Get User Direct Reports in AD",
            new string[] { "UserName" }, new string[] { "UserName" }, new string[] { "UserName" })]
        public List<ActiveDirectory> GetDirectReports()
        {
            List<ActiveDirectory> lstActiveDirectory = new List<ActiveDirectory>();

            // Gets either the sorted, de-duplicated reports or a single DefaultUser entry, so a
            // user without reports still yields one row.
            string[] sDirectReports = getDirectReportsHelper(this.UserName);

            for (int i = 0; i < sDirectReports.Length; i++)
            {
                ActiveDirectory newActiveDirectory = new ActiveDirectory();
                newActiveDirectory.UserName = sDirectReports[i];
                lstActiveDirectory.Add(newActiveDirectory);                
            }

            return lstActiveDirectory;
        }
        #endregion

        #region Helper Methods
        private string getUserNameHelper(string path)
        {
            string[] sPath = path.Split('\\');
            return sPath[sPath.Length-1];
        }

        private string getDomainNameHelper(string path)
        {
            return path.Substring(0, path.IndexOf('\\') + 1);
        }

        private string escapeLdapFilterHelper(string value)
        {
            // Replaces each character that has meaning in an LDAP filter with a backslash and its
            // two hex digits, so "a*b" becomes "a\2ab". A searched name then matches literally
            // instead of changing the filter.
            StringBuilder sbEscaped = new StringBuilder();
            foreach (char c in value)
            {
                switch (c)
                {
                    case '\\': sbEscaped.Append("\\5c"); break;
                    case '*': sbEscaped.Append("\\2a"); break;
                    case '(': sbEscaped.Append("\\28"); break;
                    case ')': sbEscaped.Append("\\29"); break;
                    case '\0': sbEscaped.Append("\\00"); break;
                    default: sbEscaped.Append(c); break;
                }
            }
            return sbEscaped.ToString();
        }

        private string getManagerHelper(string loginName)
        {
            try
            {
                string sUserManager = "";
                string sUserName = getUserNameHelper(loginName);

                // No search root is given, so the search runs against the default domain of the
                // current security context.
                DirectorySearcher dirSearcher = new DirectorySearcher();
                dirSearcher.Filter = String.Format("(SAMAccountName={0})", escapeLdapFilterHelper(sUserName));
                dirSearcher.PropertiesToLoad.Add("manager");
                SearchResult sResult = dirSearcher.FindOne();

                if (sResult != null)
                {
                    // The manager attribute holds a distinguished name, so it is bound as an LDAP
                    // path to read that account's SAMAccountName.
                    DirectoryEntry dirEntry = new DirectoryEntry("LDAP://" + (string)sResult.Properties["manager"][0]);
                    sUserManager = (string)dirEntry.Properties["SAMAccountName"].Value;
                    // Adding the caller's domain prefix gives the manager in the same
                    // "domain\account" form as the input login.
                    sUserManager = getDomainNameHelper(loginName) + sUserManager;
                }
                else
                {
                    sUserManager = _serviceConfig["DefaultUser"].ToString();
                }

                return sUserManager;
            }
            catch (Exception)
            {
                // A failure anywhere in the search or the bind also yields DefaultUser instead of
                // an exception.
                return _serviceConfig["DefaultUser"].ToString();
            }
        }

        private string[] getDirectReportsHelper(string loginName)
        {
            try
            {
                DirectorySearcher dirSearcher = new DirectorySearcher();
                ArrayList arrValues = new ArrayList();
                string sUserName = string.Empty;

                // Uses the same escaped SAMAccountName filter as getManagerHelper.
                dirSearcher.Filter = "(samaccountname=" + escapeLdapFilterHelper(getUserNameHelper(loginName)) + ")";
                dirSearcher.PropertiesToLoad.Add("directReports");
                dirSearcher.PropertiesToLoad.Add("userPrincipalName");

                SearchResult sResult = dirSearcher.FindOne();

                if (sResult != null)
                {
                    if (sResult.Properties["directReports"].Count > 0)
                    {
                        for (int i = 0; i < sResult.Properties["directReports"].Count; i++)
                        {
                            // Each directReports value is a distinguished name, bound the same way
                            // as the manager entry.
                            DirectoryEntry dirEntry = new DirectoryEntry("LDAP://" + (string)sResult.Properties["directReports"][i]);
                            sUserName = getDomainNameHelper(loginName) + (string)dirEntry.Properties["SAMAccountName"].Value;
                            // Checking before adding means an account reached twice appears only
                            // once.
                            if (!arrValues.Contains(sUserName))
                            {
                                arrValues.Add(sUserName);
                            }
                        }

                        // list is sorted so that the first user is predictable
                        arrValues.Sort();

                        return arrValues.ToArray(typeof(string)) as string[];
                    }
                    else
                    {
                        // A user found with no directReports values gets a one-element array
                        // holding DefaultUser rather than an empty array, the same result as a
                        // user not found or a failed search.
                        string[] sDefaultUser = { _serviceConfig["DefaultUser"].ToString() };
                        return sDefaultUser;
                    }
                }
                else
                {
                    string[] sDefaultUser = { _serviceConfig["DefaultUser"].ToString() };
                    return sDefaultUser;
                }
            }
            catch (Exception)
            {
                string[] sDefaultUser = { _serviceConfig["DefaultUser"].ToString() };
                return sDefaultUser;
            }
        }
        #endregion
    }
}
