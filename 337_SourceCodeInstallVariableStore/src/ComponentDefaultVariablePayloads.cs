/*
 * Builds, on first read, one static map from short component keys such as "WEB", "RUN" or "KDB" to
 * the bracketed installer variable tokens each component uses. The ComponentVariableDictionary
 * getter creates the shared dictionary and then calls seventeen private methods in a fixed
 * sequence. Each method adds one key with its own token list through Dictionary.Add. Those methods
 * write straight into the static field, so they work only after the getter has created it. Later
 * reads skip the fill and return the same dictionary and the same list objects.
 */
using System.Collections.Generic;

namespace SourceCode.Install.VariableStore
{
    public static class ComponentDefaultVariablePayloads
    {
        /// <summary>
        /// Cached map, null until the first read of the property. Nothing in this class sets it
        /// back to null, so once it has been assigned it stays assigned.
        /// </summary>
        private static Dictionary<string, List<string>> _componentVariableDictionary;
        /// <summary>
        /// Returns the live dictionary, not a copy. A caller that adds a key, removes one or edits
        /// a list changes what every later reader gets, because the fill never runs again to
        /// restore it.
        /// </summary>
        public static Dictionary<string, List<string>> ComponentVariableDictionary
        {
            get
            {
                // This null check is the only thing that decides whether the fill runs.
                if (_componentVariableDictionary == null)
                {
                    // Assigned before the fill calls because each of them calls Add on this field;
                    // with this line moved after them, the first call would throw
                    // NullReferenceException. It also means that if any Add below throws, the
                    // field already holds the partly filled map and later reads return it as is.
                    _componentVariableDictionary = new Dictionary<string, List<string>>();
                    // Keys are added in this order. Dictionary.Add throws ArgumentException on a
                    // key it already holds, so a new component method needs a key that none of the
                    // other methods uses. It also has to be called from this block, or its key
                    // never appears in the map.
                    InstallVariables();
                    ServerVariables();
                    CoreVariables();
                    DesignerVariables();
                    DatabaseVariables();
                    PandDVariables();
                    ReportingVariables();
                    RuntimeVariables();
                    Sharepoint14Variables();
                    Sharepoint15Variables();
                    FormsInstallMethods();
                    FormsSharepointVariables();
                    StudioVariables();
                    Vs13Variables();
                    Vs15Variables();
                    WebVariables();
                    WizardsVariables();
                }
                // Reached on every read; after the first read it hands back the cached instance
                // without rebuilding any list.
                return _componentVariableDictionary;
            }
        }

        private static void WizardsVariables()
        {
            // Smallest entry: "WIZ" gets only [INSTALLDIR], the one token present in every list in
            // this class. Entries keep their square brackets, so a List.Contains check must use
            // "[INSTALLDIR]"; plain "INSTALLDIR" matches nothing.
            _componentVariableDictionary.Add("WIZ", new List<string>
            {
                "[INSTALLDIR]"
            });
        }

        private static void WebVariables()
        {
            // Tokens ending or starting with _WS/WS_ ([IDENTITY_WS], [WS_FIELDNAME],
            // [SP_CERT_THUMBPRINT_WS] and others) appear only in this list. The "RUN" and "DES"
            // lists carry parallel tokens marked _RT and _DE. The list also holds both the old and
            // the current site URL tokens, [OLD_K2SITEURL] and [K2SITEURL].
            _componentVariableDictionary.Add("WEB", new List<string>
            {
                "[INSTALLDIR]",
                "[CURRENT_INSTALL_STATE]",
                "[IDENTITY_WS]",
                "[HOSTSERVERNAME]",
                "[WORKFLOWSERVERPORT]",
                "[LBHOSTSERVERNAME]",
                "[HOSTSERVERPORT]",
                "[HOSTSERVERCONNECTIONSTRING]",
                "[FULLREPORTSITEURL]",
                "[PRIMARY_WORKSPACE]",
                "[WORKSPACECONNECTIONSTRING]",
                "[COMLDAP]",
                "[SMTP]",
                "[NETBIOSNAME]",
                "[SMARTBOXCONNECTIONSTRING]",
                "[EVENTBUSCONNECTIONSTRING]",
                "[LBDISCOVERYPORT]",
                "[DECRYPTION_KEY]",
                "[VALIDATION_KEY]",
                "[K2WFCONNECTIONSTRING]",
                "[K2HOSTCONNECTIONSTRING]",
                "[PREVK2SITEURL]",
                "[K2SITENAME]",
                "[K2SITEURL]",
                "[SYSTEMDRIVE]",
                "[K2APPPOOL]",
                "[K2APPPOOL_NET4]",
                "[WORKSUSER]",
                "[WORKSPASS]",
                "[SYSTEMROOT]",
                "[K2SITEURL_SSL]",
                "[SP_GENERATE_CERT_PASS_WS]",
                "[SP_CERT_THUMBPRINT_WS]",
                "[WS_FIELDNAME_SSL]",
                "[PRESERVE_ENVIRONMENTFIELDS_WS]",
                "[WS_FIELDNAME]",
                "[OLD_K2SITEURL]",
                "[ENVIRONMENTLIBRARYCONNECTIONSTRING]",
                "[OLD_K2SITEURL_SSL]",
                "[STS_CERTIFICATE]",
                "[STS_THUMBPRINT]",
                "[USERSNAME]",
                "[VS12DIR]",
                "[VS15DIR]",
                "[COMMONFILESFOLDER]",
                "[SPADMINSITEURL]",
                "[K2SERVERNAME]",
                "[K2SERVERPORT]",
                "[CURRENTSITEURL]"
            });
        }

        private static void Vs15Variables()
        {
            // Holds the same eleven tokens as the "V13" list, in a different order. Both lists
            // carry [VS12DIR] and [VS15DIR], so code that depends on position within a list will
            // see the two differ even though their contents match.
            _componentVariableDictionary.Add("V15", new List<string>
            {
                "[INSTALLDIR]",
                "[VS15DIR]",
                "[VSDEVEXE]",
                "[CONFIGURATIONFOLDER]",
                "[K2HOSTCONNECTIONSTRING]",
                "[LICENSEDPRODUCT]",
                "[PRIMARY_WORKSPACE]",
                "[USERSNAME]",
                "[VS12DIR]",
                "[COMMONFILESFOLDER]",
                "[SPADMINSITEURL]"
            });
        }

        private static void Vs13Variables()
        {
            // Same token set as "V15". [VSDEVEXE] is second here but third there, and [VS12DIR]
            // and [VS15DIR] swap places.
            _componentVariableDictionary.Add("V13", new List<string>
            {
                "[INSTALLDIR]",
                "[VSDEVEXE]",
                "[VS12DIR]",
                "[CONFIGURATIONFOLDER]",
                "[K2HOSTCONNECTIONSTRING]",
                "[LICENSEDPRODUCT]",
                "[PRIMARY_WORKSPACE]",
                "[USERSNAME]",
                "[VS15DIR]",
                "[COMMONFILESFOLDER]",
                "[SPADMINSITEURL]"
            });
        }

        private static void StudioVariables()
        {
            // Its first seven tokens are the first seven of "PDC" in the same order. The six after
            // [INSTALLDIR] ([PRIMARY_WORKSPACE] through [SPADMINSITEURL]) also appear in "COR",
            // "S14", "BPS", "V13" and "V15". Each of these lists is a separate List object, so
            // editing one leaves the others unchanged.
            _componentVariableDictionary.Add("STU", new List<string>
            {
                "[INSTALLDIR]",
                "[PRIMARY_WORKSPACE]",
                "[USERSNAME]",
                "[VS12DIR]",
                "[VS15DIR]",
                "[COMMONFILESFOLDER]",
                "[SPADMINSITEURL]",
                "[CURRENT_INSTALL_STATE]",
                "[HOSTSERVERNAME]",
                "[HOSTSERVERPORT]",
                "[LICENSEDPRODUCT]"
            });
        }

        private static void FormsSharepointVariables()
        {
            // Only two tokens. Both are also the first two tokens of "S15".
            _componentVariableDictionary.Add("SFSP", new List<string>
            {
                "[INSTALLDIR]",
                "[COMMONFILESFOLDER]"
            });
        }

        private static void FormsInstallMethods()
        {
            // Same four tokens in the same order as "BPI", but built as a separate List, so
            // changing one list after the fill leaves the other untouched.
            _componentVariableDictionary.Add("SFI", new List<string>
            {
                "[INSTALLDIR]",
                "[PROGRAMFILESFOLDER]",
                "[PRODUCTFOLDER]",
                "[CONFIGURATIONFOLDER]"
            });
        }

        private static void Sharepoint15Variables()
        {
            // Every token in this list also appears in "S14", which holds twelve more.
            _componentVariableDictionary.Add("S15", new List<string>
            {
                "[INSTALLDIR]",
                "[COMMONFILESFOLDER]",
                "[CURRENT_INSTALL_STATE]",
                "[LBHOSTSERVERNAME]",
                "[HOSTSERVERPORT]",
                "[LBSITENAME]",
                "[WEBDESIGNERCONNECTIONSTRING]",
                "[CONFIGURATIONFOLDER]"
            });
        }

        private static void Sharepoint14Variables()
        {
            // Contains all eight "S15" tokens plus [REPORTSITEPATH], several connection strings,
            // [SMTP], and the [PRIMARY_WORKSPACE]/[USERSNAME]/[VS12DIR]/[VS15DIR] group shared
            // with "COR" and "STU".
            _componentVariableDictionary.Add("S14", new List<string>
            {
                "[INSTALLDIR]",
                "[REPORTSITEPATH]",
                "[COMMONFILESFOLDER]",
                "[CURRENT_INSTALL_STATE]",
                "[CONFIGURATIONFOLDER]",
                "[LICENSEDPRODUCT]",
                "[K2HOSTCONNECTIONSTRING]",
                "[WEBDESIGNERCONNECTIONSTRING]",
                "[HOSTSERVERNAME]",
                "[HOSTSERVERPORT]",
                "[LBHOSTSERVERNAME]",
                "[K2WFCONNECTIONSTRING]",
                "[PRIMARY_WORKSPACE]",
                "[WEBWORKFLOWCONNECTIONSTRING]",
                "[SMTP]",
                "[LBSITENAME]",
                "[SPADMINSITEURL]",
                "[USERSNAME]",
                "[VS12DIR]",
                "[VS15DIR]"
            });
        }

        private static void RuntimeVariables()
        {
            // [3DES_KEY], [3DES_IV], [DECRYPTION_KEY] and [VALIDATION_KEY] appear here and also in
            // "DES". The tokens marked _RT are found only in this list. [_COUNTRYCODE] is stored
            // with its leading underscore, and lookups must match it exactly.
            _componentVariableDictionary.Add("RUN", new List<string>
            {
                "[INSTALLDIR]",
                "[CURRENT_INSTALL_STATE]",
                "[_COUNTRYCODE]",
                "[LBHOSTSERVERNAME]",
                "[HOSTSERVERPORT]",
                "[WORKFLOWSERVERPORT]",
                "[3DES_KEY]",
                "[3DES_IV]",
                "[NET2FRAMEWORKARCH]",
                "[CPUARC]",
                "[DECRYPTION_KEY]",
                "[VALIDATION_KEY]",
                "[IDENTITY_RT]",
                "[K2RUNTIMESITENAME]",
                "[K2RUNTIMESITEURL]",
                "[SYSTEMDRIVE]",
                "[K2RUNTIMEAPPPOOL]",
                "[K2SITENAME]",
                "[RUNTIMEUSER]",
                "[RUNTIMEPASS]",
                "[USERSNAME]",
                "[HOSTSERVERCONNECTIONSTRING]",
                "[K2HOSTCONNECTIONSTRING]",
                "[K2WFCONNECTIONSTRING]",
                "[RT_FIELDNAME]",
                "[OLD_K2RUNTIMESITEURL]",
                "[ENVIRONMENTLIBRARYCONNECTIONSTRING]",
                "[PRESERVE_ENVIRONMENTFIELDS_RT]",
                "[RT_FIELDNAME_SSL]",
                "[K2RUNTIMESITEURL_SSL]",
                "[SP_GENERATE_CERT_PASS_RT]",
                "[SP_CERT_THUMBPRINT_RT]",
                "[SYSTEMROOT]",
                "[RUNTIME_WEBSERVER]",
                "[PRIMARY_WORKSPACE]",
                "[HOSTSERVERNAME]",
                "[INSTALLTYPE]",
                "[K2SITEURL_SSL]"
            });
        }

        private static void ReportingVariables()
        {
            // One of two lists, with "KDB", that does not start with [INSTALLDIR]. List<string>
            // keeps insertion order, so readers see the tokens exactly as written here.
            _componentVariableDictionary.Add("RPT", new List<string>
            {
                "[REPORTSITEPATH]",
                "[INSTALLDIR]",
                "[FULLREPORTSITEURL]",
                "[OOBREPORTSFQN]",
                "[LBHOSTSERVERNAME]",
                "[HOSTSERVERPORT]",
                "[REPORTSERVERVDIR]",
                "[REPORTPORTSITEURL]",
                "[PRIMARY_WORKSPACE]",
                "[WORKSPACEDBSQLSERVER]",
                "[WORKSPACEDBNAME]",
                "[CURRENT_INSTALL_STATE]"
            });
        }

        private static void PandDVariables()
        {
            // Starts with the same seven tokens as "STU", then adds path and user tokens. Of
            // those, [USRMGRTYPE] also appears in "KDB" and "BPS", and [USERSNAME_SIMPLE] also
            // appears in "BPS".
            _componentVariableDictionary.Add("PDC", new List<string>
            {
                "[INSTALLDIR]",
                "[PRIMARY_WORKSPACE]",
                "[USERSNAME]",
                "[VS12DIR]",
                "[VS15DIR]",
                "[COMMONFILESFOLDER]",
                "[SPADMINSITEURL]",
                "[PROGRAMDATA]",
                "[SYSTEMDRIVE]",
                "[USERSNAME_SIMPLE]",
                "[USRMGRTYPE]",
                "[CURRENT_INSTALL_STATE]"
            });
        }

        private static void DatabaseVariables()
        {
            // Second longest list. It names credential tokens such as [ADMINPASS],
            // [K2SERVICEUSERPSWD], [EXCHANGEPASS] and [AZURE_PASS] next to the connection strings.
            // The map stores only token names, never their values, so nothing secret is held here.
            _componentVariableDictionary.Add("KDB", new List<string>
            {
                "[HOSTSERVERCONNECTIONSTRING]",
                "[SERVER_BUSY]",
                "[DB_BUSY]",
                "[HOSTSERVERDBNAME]",
                "[USERSNAME]",
                "[USRMGRTYPE]",
                "[ADMINUSER]",
                "[ENV_ID]",
                "[USESQLENCRYPTION]",
                "[AZURE_FILE]",
                "[AZURE_PASS]",
                "[AZURE_THUMBPRINT]",
                "[K2SQL_ROLEINIT_TEMP]",
                "[INSTALLDIR]",
                "[BP_DB_VERSION]",
                "[SF_DB_VERSION]",
                "[SP_DB_VERSION]",
                "[K2DBSQLSERVER]",
                "[K2DBNAME]",
                "[K2LOGDBSQLSERVER]",
                "[K2LOGDBNAME]",
                "[HOSTSERVERNAME]",
                "[HOSTSERVERPORT]",
                "[WORKFLOWSERVERNAME]",
                "[WORKFLOWSERVERPORT]",
                "[NETBIOSNAME]",
                "[K2SITEURL]",
                "[K2SITEPORT]",
                "[K2SERVICEUSERNAME]",
                "[K2SERVICEUSERPSWD]",
                "[SMTP]",
                "[PRODUCTVERSION]",
                "[DB_INSTALL_FLAG]",
                "[EXCHANGEDEFAULTSERVER]",
                "[LBHOSTSERVERNAME]",
                "[INCOMINGNOTIFYEMAIL]",
                "[NOTIFYEMAIL]",
                "[LICENSEDPRODUCT]",
                "[EXCHANGEDEFAULTSTORAGEGROUP]",
                "[EXCHANGEDEFAULTMAILBOXDATABASE]",
                "[CRMURL]",
                "[CRMORGANIZATION]",
                "[INSTALLTYPE]",
                "[CRMVERSION]",
                "[EXCH_MANAGEMENT]",
                "[EXCH_ADMINISTRATION]",
                "[EXCHANGEVERSION]",
                "[K2LOGCONNECTIONSTRING]",
                "[K2CONNECTIONSTRING]",
                "[SMARTBOXCONNECTIONSTRING]",
                "[K2HOSTCONNECTIONSTRING]",
                "[NETLDAP]",
                "[EXCHANGEONLINE]",
                "[EXCHANGEPASS]",
                "[EWSURL]",
                "[USEAUTODISCOVER]",
                "[EXCHANGEEMAIL]",
                "[FQDN]",
                "[SPACCELERATORBASEURI]",
                "[SPACCELERATORCDNENDPOINT]",
                "[SPACCELERATORTHUMBPRINT]",
                "[INSTALLUSER]",
                "[FULLADMINUSER]",
                "[FULLUSERSNAME]",
                "[K2_AUTHINIT_TEMP]",
                "[K2_ROLEINIT_TEMP]",
                "[K2SQL_AUTHINIT_TEMP]",
                "[ADMINPASS]",
                "[K2ADMINFQN]"
            });
        }

        private static void DesignerVariables()
        {
            // The only list with the FORMS_ tokens and [HTML5ENABLED]. [FORMS_LICENSEKEY],
            // [FORMS_LICENSEDATA] and [FORMS_MACHINEKEY] parallel [LICENSEKEY], [LICENSEDATA] and
            // [MACHINEKEY] in "BPS". The NOUSER connection string tokens are shared with "BPS".
            _componentVariableDictionary.Add("DES", new List<string>
            {
                "[INSTALLDIR]",
                "[CURRENT_INSTALL_STATE]",
                "[HOSTSERVERCONNECTIONSTRING]",
                "[FORMS_LICENSEKEY]",
                "[FORMS_LICENSEDATA]",
                "[FORMS_WFENAME]",
                "[FORMS_MACHINEKEY]",
                "[SFUSER]",
                "[SF_WEBSERVER]",
                "[HTML5ENABLED]",
                "[HOSTSERVERNAME]",
                "[HOSTSERVERPORT]",
                "[WORKFLOWSERVERPORT]",
                "[K2HOSTCONNECTIONSTRING]",
                "[PRIMARY_WORKSPACE]",
                "[WEBDESIGNERCONNECTIONSTRING]",
                "[K2HOSTCONNECTIONSTRINGNOUSER]",
                "[K2WFCONNECTIONSTRINGNOUSER]",
                "[LBHOSTSERVERNAME]",
                "[NET2FRAMEWORKARCH]",
                "[CPUARC]",
                "[ASSEMBLYFILEVERSION]",
                "[SYSTEMDRIVE]",
                "[K2RUNTIMESITEURL]",
                "[K2SITENAME]",
                "[USERSNAME]",
                "[3DES_KEY]",
                "[3DES_IV]",
                "[DECRYPTION_KEY]",
                "[VALIDATION_KEY]",
                "[K2WFCONNECTIONSTRING]",
                "[DE_FIELDNAME_RUNTIME]",
                "[OLD_K2SFSITEURL]",
                "[ENVIRONMENTLIBRARYCONNECTIONSTRING]",
                "[PRESERVE_ENVIRONMENTFIELDS_DE]",
                "[DE_FIELDNAME]",
                "[DE_FIELDNAME_SSL]",
                "[SP_GENERATE_CERT_PASS_DE]",
                "[SP_CERT_THUMBPRINT_DE]",
                "[SYSTEMROOT]"
            });
        }

        private static void CoreVariables()
        {
            // [PRODUCTVERSION] appears only here and in "KDB"; the rest of this list overlaps
            // heavily with "STU" and "S14".
            _componentVariableDictionary.Add("COR", new List<string>
            {
                "[INSTALLDIR]",
                "[REPORTSITEPATH]",
                "[CURRENT_INSTALL_STATE]",
                "[HOSTSERVERCONNECTIONSTRING]",
                "[PRIMARY_WORKSPACE]",
                "[USERSNAME]",
                "[VS12DIR]",
                "[VS15DIR]",
                "[COMMONFILESFOLDER]",
                "[SPADMINSITEURL]",
                "[CONFIGURATIONFOLDER]",
                "[HOSTSERVERNAME]",
                "[HOSTSERVERPORT]",
                "[LICENSEDPRODUCT]",
                "[PRODUCTVERSION]"
            });
        }

        private static void ServerVariables()
        {
            // Longest list in the map. Many connection string tokens, such as
            // [SMTPCONNECTIONSTRING], [EVENTBUSSCHEDULERCONNECTIONSTRING] and
            // [K2SQLUMCONNECTIONSTRING], occur only here.
            _componentVariableDictionary.Add("BPS", new List<string>
            {
                "[INSTALLDIR]",
                "[HOSTSERVERDBNAME]",
                "[APP_ID]",
                "[CRMVERSION]",
                "[AZURE_THUMBPRINT]",
                "[K2HOSTCONNECTIONSTRING]",
                "[HOSTSERVERCONNECTIONSTRING]",
                "[HOSTSERVERFQDN]",
                "[WORKFLOWSERVERPORT]",
                "[K2CONNECTIONSTRING]",
                "[K2LOGCONNECTIONSTRING]",
                "[NETLDAP]",
                "[NETBIOSNAME]",
                "[WEBDESIGNERCONNECTIONSTRING]",
                "[HOSTSERVERNAME]",
                "[HOSTSERVERPORT]",
                "[EXCHANGEPASS]",
                "[CURRENT_INSTALL_STATE]",
                "[USRMGRTYPE]",
                "[PRIMARY_WORKSPACE]",
                "[PTA_OPTION]",
                "[SKIP_PANELS]",
                "[LBHOSTSERVERFQDN]",
                "[SMOS_PORT]",
                "[SERVICEACCOUNTK2FQN]",
                "[SMARTACTIONSENABLED]",
                "[CONFIGURATIONFOLDER]",
                "[INSTALLTYPE]",
                "[NOTIFYEMAIL]",
                "[DATABASESTRUCTURE]",
                "[K2ADMINFQN]",
                "[K2HOSTCONNECTIONSTRING_NOPASS]",
                "[LICENSEDPRODUCT]",
                "[K2WFCONNECTIONSTRING_NOPASS]",
                "[CATEGORIESCONNECTIONSTRING]",
                "[DEPENDANCIESCONNECTIONSTRING]",
                "[ENVIRONMENTLIBRARYCONNECTIONSTRING]",
                "[EVENTBUSCONNECTIONSTRING]",
                "[EVENTBUSSCHEDULERCONNECTIONSTRING]",
                "[SMARTBOXCONNECTIONSTRING]",
                "[SMARTBROKERCONNECTIONSTRING]",
                "[K2SQLUMCONNECTIONSTRING]",
                "[WEBWORKFLOWCONNECTIONSTRING]",
                "[WORKSPACECONNECTIONSTRING]",
                "[EXCHANGECONNECTIONSTRING]",
                "[SMTPCONNECTIONSTRING]",
                "[USESMTP]",
                "[SMTPCONNECTIONSTRINGANONYMOUS]",
                "[K2WFCONNECTIONSTRING]",
                "[K2HOSTCONNECTIONSTRINGNOUSER]",
                "[K2WFCONNECTIONSTRINGNOUSER]",
                "[ENV_ID]",
                "[EXCHANGE_CHANGED]",
                "[LICENSEKEY]",
                "[LICENSEDATA]",
                "[MACHINEKEY]",
                "[K2_SIGNING_PASSWORD]",
                "[K2_SIGNING_CERTIFICATE_THUMBPRINT]",
                "[AZURE_FILE]",
                "[AZURE_PASS]",
                "[AZURE_THUMPRINT]",
                "[USERSNAME]",
                "[PROGRAMDATA]",
                "[USERSPASS]",
                "[SERVICE_NAME]",
                "[SERVICEUSERCHANGED]",
                "[HOSTSERVERARGS]",
                "[WINDOWSDIRECTORY]",
                "[ADMINUSER]",
                "[WORKSUSER]",
                "[GUID]",
                "[VSDNETURLMSG]",
                "[VSDVERSIONMSG]",
                "[VSDUIANDADVERTISED]",
                "[ALLUSERS]",
                "[K2SERVERSHORTCUT]",
                "[VS12DIR]",
                "[VS15DIR]",
                "[COMMONFILESFOLDER]",
                "[SPADMINSITEURL]",
                "[ENV_NAME]",
                "[SYSTEMDRIVE]",
                "[USERSNAME_SIMPLE]"
            });
        }

        private static void InstallVariables()
        {
            // Added first by the getter, so this entry is already in the cached map if a later Add
            // throws.
            _componentVariableDictionary.Add("BPI", new List<string>
            {
                "[INSTALLDIR]",
                "[PROGRAMFILESFOLDER]",
                "[PRODUCTFOLDER]",
                "[CONFIGURATIONFOLDER]"
            });
        }
    }
}
