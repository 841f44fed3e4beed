/*
 * Init turns a connection string into settings through LoadCS, reading each key in its own
 * try/catch so that a missing or unparsable value falls back to a default instead of stopping
 * start-up. It then picks a translation mode and initialises InternalTranslate, builds an inner
 * SourceCode.Security.ADManager.K2UserManager2 (newAdum), calls its Init with the same string, and
 * copies settings and DomainHolder entries onto it. Logging levels are pushed to static fields so
 * the inner class and DSHelper log at the same level. FindSecurityGroups reads MultiDomain,
 * UseEndsWith and DomainHolder, which Init sets, so Init has to run before any search.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.K2UMI;
using SourceCode.Security.ADManager;

namespace ADUM
{
    public partial class K2UserManager2 : IK2UserManager2, IK2UserManager3, IMembershipProvider
    {

        #region Init

        public void Init(string ConnectionString)
        {
            // Manditory Check :  Checks the Validity of the passed ConnectionString and sets Flags accordingly.
            System.Collections.Specialized.StringDictionary csValues = LoadCS(ConnectionString);
 
            try 
            { 
                // Conversions.ToBoolean accepts "True"/"False" and numeric strings such as "1";
                // any value it rejects throws into the catch and leaves the flag false.
                GetNestedGroups = Conversions.ToBoolean(csValues["ResolveNestedGroups"]);
            }
            catch 
            { 
                GetNestedGroups = false ;
            }

            try
            {
                IgnoreForeignPrincipals = Conversions.ToBoolean(csValues["IgnoreForeignPrincipals"]);
            }
            catch
            {
                IgnoreForeignPrincipals = false;
            }

            try
            {
                IgnoreUserGroups = Conversions.ToBoolean(csValues["IgnoreUserGroups"]);
            }
            catch
            {
                IgnoreUserGroups = false;
            }

            try 
            { 
                // The StringDictionary indexer returns null for an absent key rather than
                // throwing, so ConfigFile is null, not empty, when the key is missing.
                ConfigFile = csValues["ConfigFile"]; 
            }
            catch
            { 
                ConfigFile = ""; 
            }

            try
            {
                MultiDomain = Conversions.ToBoolean(csValues["MultiDomain"]);
            }
            catch
            {
                MultiDomain = false;
            }

            try
            {
                if (csValues.ContainsKey("DataSources"))
                {
                    _dataSources = csValues["DataSources"];
                }
                else
                {
                    _dataSources = "";
                }
            }
            catch
            {
                _dataSources = "";
            }

            try
            {
                if (csValues.ContainsKey("OnlyUseSecurityGroups"))
                {
                    // Unlike the ToBoolean reads, bool.Parse accepts only "true" or "false" in any
                    // case, so "1" throws and the catch sets false.
                    OnlyUseSecurityGroups = (bool.Parse(csValues["OnlyUseSecurityGroups"]));
                }
                else
                {
                    OnlyUseSecurityGroups = false;
                }
            }
            catch
            {
                // Not critical if it fails. Once the new ADUM is instantiated this can be false for whatever else the user wants to do.
                OnlyUseSecurityGroups = false;
            }

            try
            {
                if (csValues.ContainsKey("DirectorySearchTimeout"))
                {
                    // The value is in whole seconds, e.g. "30" gives 00:00:30, and is also copied
                    // to the static DSHelper timeout; without the key both keep their previous
                    // values.
                    DirectorySearchTimeout = new TimeSpan(0, 0, (Conversions.ToInteger(csValues["DirectorySearchTimeout"])));
                    DSHelper.DirectorySearchTimeout = DirectorySearchTimeout;
                }
            }
            catch
            {
                // Not critical if it fails; the existing timeout is kept.
            }

            try 
            { 
                if (csValues.ContainsKey("RetryCount"))
                {
                    RetryCount = Conversions.ToInteger(csValues["RetryCount"]); 
                }

                // Zero means no limit here: an explicit "0", or a field still at 0 when the key is
                // absent, becomes -1, and a parse failure also gives -1.
                if (RetryCount == 0)
                { 
                    RetryCount = -1; 
                }
            }
            catch 
            { 
                RetryCount = -1; 
            }

            var defaultLogLevel = false;
            var defaultLogSize = false;

            try
            {
                if (csValues.ContainsKey("LogLevel"))
                {
                    // Support multiple selections, e.g "Information, Warning, Error" applying a bitmask using the OR operator
                    if (csValues["LogLevel"].Contains(","))
                    {
                        // Example: "Information, Warning" splits into two entries; each is
                        // trimmed, parsed without regard to case and ORed into LoggingLevel, which
                        // is not reset first, so the bits add to whatever level it already held.
                        var logEntries = csValues["LogLevel"].Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);

                        foreach (var entry in logEntries)
                        {
                            // If the user passes None, then nothing needs to be logged
                            if (Conversions.ToInteger(Enum.Parse(typeof(LogLevel), entry.Trim(), true)) == (int)LogLevel.None)
                            {
                                LoggingLevel = LogLevel.None;
                                break;
                            }

                            LoggingLevel |= (LogLevel)Conversions.ToInteger(Enum.Parse(typeof(LogLevel), entry.Trim(), true));
                        }
                    }
                    else
                    {
                        // A single value is parsed case-sensitively, unlike the list form, so
                        // "error" fails here and falls to the default path.
                        LoggingLevel = (LogLevel)Conversions.ToInteger(Enum.Parse(typeof(LogLevel), csValues["LogLevel"].Trim()));
                    }
                }
                else { defaultLogLevel = true; }
            }
            catch { defaultLogLevel = true; }

            // Sizes below 1 become 5: "0" gives 5 and "10" gives 10. A non-numeric value throws
            // into the catch and flags the default-size message.
            try
            { if (csValues.ContainsKey("LogSize")) { ErrorFile.LogFileSize = Conversions.ToInteger(Microsoft.VisualBasic.Interaction.IIf((Conversions.ToInteger(csValues["LogSize"].Trim()) < 1), 5, Conversions.ToInteger(csValues["LogSize"].Trim()))); } else { defaultLogSize = true; } }
            catch { defaultLogSize = true; }

            try
            {
                if (csValues.ContainsKey("IgnoreCharLimitOnSearch"))
                {
                    // Only an explicit "true" suppresses the character-limit warning logged at the
                    // end of Init.
                    searchCharLimitIgnored = bool.Parse(csValues["IgnoreCharLimitOnSearch"]);
                }
                else
                {
                    searchCharLimitIgnored = false;
                }
            }
            catch
            {
                searchCharLimitIgnored = false;
            }

            try
            {
                if (csValues.ContainsKey("RaiseErrors"))
                {
                    RaiseErrors = bool.Parse(csValues["RaiseErrors"]);
                }
                else
                {
                    RaiseErrors = true;
                }
            }
            catch
            {
                RaiseErrors = true;
            }

            try
            {
                // This flag chooses between DirectoryServices and PInvoke translation further
                // down; it defaults to true when absent or unparsable.
                if (csValues.ContainsKey("TranslateWithDirectoryServices"))
                {
                    TranslateWithDirectoryServices = bool.Parse(csValues["TranslateWithDirectoryServices"]);
                }
                else
                {
                    TranslateWithDirectoryServices = true;
                }
            }
            catch
            {
                TranslateWithDirectoryServices = true;
            }

            try
            {
                if (csValues.ContainsKey("SearchLimit"))
                {
                    SearchLimit = Conversions.ToInteger(csValues["SearchLimit"]);
                }

                // Same rule as RetryCount: 0 or a parse failure becomes -1.
                if (SearchLimit == 0)
                {
                    SearchLimit = -1;
                }
            }
            catch
            {
                SearchLimit = -1;
            }

            try
            { 
                // Defaults to true; when false, FindSecurityGroups strips one leading "*" from
                // each filter value.
                UseEndsWith = Conversions.ToBoolean(csValues["UseEndsWith"]);
            }
            catch 
            { 
                UseEndsWith = true;
            }

            try
            {
                LoadSearchProperties = Conversions.ToBoolean(csValues["LoadSearchProperties"]);
            }
            catch
            { 
                LoadSearchProperties = true;
            }

            try
            {
                AllowUPNInSamAccName = Conversions.ToBoolean(csValues["AllowUPNInSamAccName"]);
            }
            catch
            {
                AllowUPNInSamAccName = false;
            }

            // Both static levels are set only after all parsing, so they receive the final
            // combined LoggingLevel.
            SourceCode.Security.ADManager.K2UserManager2.LoggingLevel = LoggingLevel;

            DSHelper.LoggingLevel = LoggingLevel;

            #region Set Domain

            string currentUser = System.Security.Principal.WindowsIdentity.GetCurrent().Name;
            Domain = currentUser.Substring(0, currentUser.IndexOf("\\"));

            #endregion

            var translationType = SourceCode.Security.ADManager.K2UserManager2.eTranslationType.DirectoryServices;

            if (!TranslateWithDirectoryServices)
            {
                translationType = SourceCode.Security.ADManager.K2UserManager2.eTranslationType.PInvoke;
            }

            // InternalTranslate and newAdum are given the same translation type so both resolve
            // names the same way.
            InternalTranslate.Initialize(translationType);

            newAdum = new SourceCode.Security.ADManager.K2UserManager2(translationType);
            // newAdum parses the connection string itself; the assignments below then overwrite
            // the fields this class has already resolved, including Domain, which the inner
            // instance cannot derive on its own.
            newAdum.Init(ConnectionString);

            // PopulateDomainHolder runs before the copy loop below, which reads DomainHolder.
            PopulateDomainHolder();

            #region Applying Extra Settings to the ADUM instance

            newAdum.OnlyUseSecurityGroups = OnlyUseSecurityGroups;
            newAdum.Domain = Domain;
            newAdum.IgnoreUserGroups = IgnoreUserGroups;
            newAdum.IgnoreForeignPrincipals = IgnoreForeignPrincipals;

            //lets add all the domains to the internal instance.
            foreach (var domain in DomainHolder)
            {
                // Each entry is rebuilt as a SourceCode.Security.ADManager.Domain and appended to
                // whatever the inner holder already contains.
                newAdum.DomainHolder.Add(new SourceCode.Security.ADManager.Domain(domain.Name, domain.Path, domain.UserName, domain.Password));
            }

            newAdum.DirectorySearchTimeout = DirectorySearchTimeout;
            newAdum.RetryCount = RetryCount;
            newAdum.RaiseErrors = RaiseErrors;

            #endregion

            // These messages are written only after the inner instance is configured, through
            // ErrorFile, whose size was set above.
            if (defaultLogLevel)
            {
                ErrorFile.LogErrorMessage("Adum.Init", "LogLevel was not specified. Default LogLevel 'Error' will be applied.");
            }

            if (defaultLogSize)
            {
                ErrorFile.LogErrorMessage("Adum.Init", "LogSize was not specified. Default LogSize of '0 (infinite)' will be applied.");
            }

            // Logged whenever the flag is false, including when the key is present and set to
            // "false".
            if (!searchCharLimitIgnored)
            {
                ErrorFile.LogWarningMessage("Adum.Init", "Boolean setting IgnoreCharLimitOnSearch not specified. The default character limit on filter/search is set to 20.");
            }
        }

        /// <summary>
        /// Casts the supplied translator to Translate, which throws InvalidCastException for any
        /// other implementation; the return value is always null.
        /// </summary>
        internal object Init(ref ITranslate translate)
        {
            InternalTranslate = (Translate)translate;
            return null;
        }

        /// <summary>
        /// Ignores the connection string and returns an empty string.
        /// </summary>
        public string Login(string ConStr) => string.Empty;

        #endregion

        #region ResolveQueue

        /// <summary>
        /// Empty or whitespace-only data returns an empty ArrayList without calling
        /// ResolveQueueInternal; null data throws on Trim.
        /// </summary>
        public ArrayList ResolveQueue(string Data) => 
            Data.Trim().Length > 0 ? ResolveQueueInternal(Data) : new ArrayList();

        #endregion

        #region FindSecurityGroups

        /// <summary>
        /// Each of the four filters stays null when its key is absent from properties.
        /// </summary>
        public IK2Groups FindSecurityGroups(string User, IDictionary<string, object> properties)
        {
            IK2Groups k2Groups;
            string name = null;
            string description = null;
            string email = null;
            string organizationalUnit = null;

            // Extract properties provided
            if (properties.ContainsKey("Name"))
            {
                name = Conversions.ToString(properties["Name"]);
            }

            if (properties.ContainsKey("Description"))
            {
                description = Conversions.ToString(properties["Description"]);
            }

            if (properties.ContainsKey("OrganizationalUnit"))
            {
                organizationalUnit = Conversions.ToString(properties["OrganizationalUnit"]);
            }

            if (properties.ContainsKey("Email"))
            {
                email = Conversions.ToString(properties["Email"]);
            }

            if (!UseEndsWith)
            {
                // Only the first character is removed, e.g. "*Admins" becomes "Admins", while
                // "**Admins" keeps one "*".
                if (name != null && name.StartsWith("*")) { name = name.Remove(0, 1); }
                if (description != null && description.StartsWith("*")) { description = description.Remove(0, 1); }
                if (organizationalUnit != null && organizationalUnit.StartsWith("*")) { organizationalUnit = organizationalUnit.Remove(0, 1); }
                if (email != null && email.StartsWith("*")) { email = email.Remove(0, 1); }
            }

            // If the user name was passed in, format is <domain>\<username> do the lookup for the domain only and return the results.
            if (name != null && name.Contains("\\"))
            {
                // Example: "CORP\Admins" gives splitName[0] "CORP", used to look up the LDAP path,
                // and splitName[1] "Admins", used as the name filter; any further backslash
                // segments are ignored.
                var splitName = name.Split('\\');
                var domainLdap = GetDomainLDapByName(ref splitName[0]);

                // An empty path means the domain name matched nothing, and the method returns null
                // rather than an empty collection.
                if (Operators.CompareString(domainLdap, string.Empty, false) == 0)
                {
                    k2Groups = null;
                }
                else
                {
                    k2Groups = FindSecurityGroupsWithDefault(User, splitName[1], description, email, domainLdap, organizationalUnit);
                }
            }
            else if (!MultiDomain)
            {
                // With MultiDomain off, only the first DomainHolder entry is searched, so an empty
                // holder makes the index throw.
                k2Groups = FindSecurityGroupsWithDefault(User, name, description, email, DomainHolder[0].Path, organizationalUnit);
            }
            else
            {
                List<IK2Group> finalResults = new List<IK2Group>();

                // Each domain is searched with the same filters, and AddDomainSpecificGroups
                // merges that domain's results into finalResults.
                foreach (var domain in DomainHolder)
                {
                    IK2Groups results = null;

                    results = FindSecurityGroupsWithDefault(User, name, description, email, domain.Path, organizationalUnit);

                    AddDomainSpecificGroups(ref results, ref finalResults);
                }

                // The merged list is copied into a K2Groups so the method returns the IK2Groups
                // type in every branch.
                K2Groups newResults = new K2Groups();

                foreach (var result in finalResults)
                {
                    newResults.Add(result);
                }

                finalResults.Clear();

                k2Groups = newResults;
            }

            return k2Groups;
        }

        #endregion

    }
}
