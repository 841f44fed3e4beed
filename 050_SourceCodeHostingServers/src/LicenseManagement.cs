/*
 * Exposes license management to the hosting server: adding, reading, updating and removing stored
 * license keys, tracking licensed users, and counting licensed objects across hosted servers. The
 * host calls Init first to hand over the license, configuration, security and load-balancing
 * managers, and RegisterSession supplies the session cookie used for calls to other hosted
 * servers. Stored rows go through the data service given to the constructor, while validation and
 * user tracking go through the license manager. Every write ends in RefreshLicenses(true), which
 * reloads licenses locally and tells the other load-balanced servers to reload without
 * broadcasting again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Resources;

using SourceCode.Hosting.Server.Interfaces;


using SourceCode.Hosting.Client;

using SourceCode.Logging;
using SourceCode.Licensing;

namespace SourceCode.Hosting.Servers
{
    public class LicenseManagement : IHostableServer
    {
        private Logger m_Logger;
        private ILicenseManager m_LicMgr;
        private IConfigurationManager m_CfgMgr;
        private ISecurityManager m_SecMgr;
        /// <summary>
        /// Set by RegisterSession and sent with the admin check in AddLicenseKey; it stays null
        /// until a session is registered.
        /// </summary>
        private string m_SessionCookie;
        private bool m_RunningInSession;
        private IServerMarshaling m_ServerMarshalling;
        /// <summary>
        /// Backing store for license key rows; every read or write of stored keys goes through it,
        /// while validation and user tracking use the license manager instead.
        /// </summary>
        private IK2DataService m_DataService;
        private ILoadBalancedServerManager m_LoadBalancedServerManager;

        /// <summary>
        /// Shared by all instances; supplies the exception messages for negative counts.
        /// </summary>
        private static ResourceManager m_ResourcesManager = new ResourceManager("LicenseManagement.Resources", Assembly.GetExecutingAssembly());


        /// <summary>
        /// Lets the caller supply its own data service, for example a test double; the
        /// parameterless constructor below uses LicenseDataService.
        /// </summary>
        public LicenseManagement(IK2DataService dataService)
        {
            m_DataService = dataService;
        }
        public LicenseManagement()
        {
            m_DataService = new LicenseDataService();
        }

        #region IHostableServer Implementation

        /// <summary>
        /// Must run before any other member except the constructors and RegisterSession, since the
        /// remaining methods read the manager and marshalling fields set here.
        /// </summary>
        virtual public void Init(IServiceMarshalling serviceMarshalling, IServerMarshaling serverMarshaling)
        {
            m_ServerMarshalling = serverMarshaling;
            m_LicMgr = serviceMarshalling.GetLicenseManagerContext();
            m_CfgMgr = serviceMarshalling.GetConfigurationManagerContext();
            m_SecMgr = serviceMarshalling.GetSecurityManagerContext();
            m_LoadBalancedServerManager = serviceMarshalling.GetLoadBalancedServerManagerContext();
        }

        virtual public void Unload()
        {
        }

        virtual public void RegisterSession(string SessionCookie)
        {
            m_SessionCookie = SessionCookie;
            m_RunningInSession = true;
        }

        virtual public void RegisterRSAKeyPair(string XMLKeyPair, int KeySize)
        {
        }

        virtual public bool RequiresAuthenticaton()
        {
            return true;
        }

        #endregion

        #region Externals

        /// <summary>
        /// Returns null without storing anything when the key is already stored or fails
        /// validation; otherwise stores the row, refreshes licenses on this and the other servers,
        /// and returns the string the data service produced.
        /// </summary>
        public string AddLicenseKey(string licenseText, string licenseData, string licenseKey, string hostName, int hostPort, string machineCode, string securityLabelName, string userName)
        {
            if (m_DataService.CheckIfLicenseExists(licenseKey))
            {
                return null;
            }

            K2License validatedLicense = m_LicMgr.ValidateLicense(licenseText, licenseData, licenseKey, machineCode);
            if (validatedLicense == null)
            {
                return null;
            }

            // The admin check applies only when one of these two products is licensed among the
            // licenses currently loaded, which do not yet include the one being added.
            if (m_LicMgr.IsProductLicensed(LicenseProduct.K2Five) || m_LicMgr.IsProductLicensed(LicenseProduct.K2Desktop))
            {
                // The result is unboxed straight to bool, so the remote call must return a boxed
                // bool; null or any other type would throw here.
                object imposibleToBeABool = m_ServerMarshalling.SingletonMarshal("K2Server", "VerifyAdminUser", new object[] { userName }, m_SessionCookie);
                bool isAdmin = (bool)imposibleToBeABool;

                if (isAdmin == false)
                {
                    Assembly thisExe;
                    thisExe = Assembly.GetExecutingAssembly();
                    // Throws instead of returning null, so callers can tell a denied add apart
                    // from a duplicate or invalid license.
                    throw new System.UnauthorizedAccessException(new System.Resources.ResourceManager("LicenseManagement.Resources", thisExe).GetString("AdminRightsRequired"));
                }
            }

            string strLicenseKeyDataRow = m_DataService.AddLicenseKey(licenseText, licenseData, licenseKey, hostName, hostPort, machineCode, securityLabelName);
            RefreshLicenses(true);
            return strLicenseKeyDataRow;
        }

        /// <summary>
        /// The shorter overloads fill the missing security label and user name with null and share
        /// every check of the full overload, including the admin check when it applies.
        /// </summary>
        public string AddLicenseKey(string licenseText, string licenseData, string licenseKey, string hostName, int hostPort, string machineCode, string securityLabelName)
        {
            return AddLicenseKey(licenseText, licenseData, licenseKey, hostName, hostPort, machineCode, securityLabelName, null);
        }

        public string AddLicenseKey(string licenseText, string licenseData, string licenseKey, string hostName, int hostPort, string machineCode)
        {
            return AddLicenseKey(licenseText, licenseData, licenseKey, hostName, hostPort, machineCode, null, null);
        }

        /// <summary>
        /// Same duplicate and validation checks as AddLicenseKey but with no admin-user check; the
        /// user name goes to the data service's AddLicenseKeyWithAuth instead.
        /// </summary>
        public string AddLicenseKeyWithAuth(string licenseText, string licenseData, string licenseKey, string hostName, int hostPort, string machineCode, string securityLabelName, string userName)
        {
            if (m_DataService.CheckIfLicenseExists(licenseKey))
            {
                return null;
            }

            K2License validatedLicense = m_LicMgr.ValidateLicense(licenseText, licenseData, licenseKey, machineCode);
            if (validatedLicense == null)
            {
                return null;
            }

            string strLicenseKeyDataRow = m_DataService.AddLicenseKeyWithAuth(licenseText, licenseData, licenseKey, hostName, hostPort, machineCode, securityLabelName, userName);
            RefreshLicenses(true);
            return strLicenseKeyDataRow;
        }

        public object GetLicenseKeyItem(string licenseID, string itemName)
        {
            // The item name is checked before any data access, so a rejected name reaches neither
            // this read nor the write in SetLicenseKeyItem.
            LicenseManagementAPI.ValidateLicenseKeyItem(itemName);

            object licenseKeyItem = m_DataService.GetLicenseKeyItem(licenseID, itemName);
            return licenseKeyItem;
        }

        public void SetLicenseKeyItem(string licenseID, string itemName, object itemValue)
        {
            LicenseManagementAPI.ValidateLicenseKeyItem(itemName);

            m_DataService.SetLicenseKeyItem(licenseID, itemName, itemValue);
            // Refreshes after the write so the loaded licenses reflect the new item value on every
            // server.
            RefreshLicenses(true);
        }

        public void RemoveLicenseKey(string licenseID)
        {
            m_DataService.RemoveLicenseKey(licenseID);
            // The broadcast refresh makes the other servers drop the removed license as well.
            RefreshLicenses(true);
        }

        public List<K2License> GetLicenseKeys()
        {

            List<K2License> liceses = new List<K2License>();
            // Passing null asks the data service for all stored rows. Each row is validated again
            // with an extra true flag, and rows that fail are left out, so the list can be shorter
            // than the stored table.
            foreach (DataRow licensKeyDataRow in (m_DataService.GetLicenseKeys(null).Rows as IEnumerable))
            {
                K2License validateLicense = m_LicMgr.ValidateLicense((string)licensKeyDataRow["LicenseText"], (string)licensKeyDataRow["LicenseData"], (string)licensKeyDataRow["LicenseKey"], (string)licensKeyDataRow["MachineCode"], true);
                if (validateLicense != null)
                {
                    liceses.Add(validateLicense);
                }
            }
            return liceses;
        }


        public DataTable GetLicenseKeysTable()
        {
            // The computed columns are added once to the whole table and then filled row by row;
            // rows whose license fails validation keep DBNull in those columns.
            DataTable dt = m_DataService.GetLicenseKeys(null);

            AddExtraLicenseKeyColumns(dt);

            foreach (DataRow row in (dt.Rows as IEnumerable))
            {
                CompleteLicenseDataRow(row);
            }

            return dt;
        }

        public DataTable GetLicenseKeysRow(string licenseID)
        {
            // Expects the lookup by ID to return at least one row, since only the first row is
            // completed and Rows[0] throws IndexOutOfRangeException on an empty table.
            DataTable dt = m_DataService.GetLicenseKeys(licenseID);

            AddExtraLicenseKeyColumns(dt);
            CompleteLicenseDataRow(dt.Rows[0]);

            return dt;
        }

        public bool CheckIfLicenseExists(string licenseKey)
        {
            return m_DataService.CheckIfLicenseExists(licenseKey);
        }

        public List<K2License> GetLicensesForProduct(LicenseProduct licenseProduct)
        {
            return m_LicMgr.GetLicensesForProduct(licenseProduct);
        }

        public int GetUserObjectCountForLicenses()
        {
            LicensedObjects currentObjectCount = GetObjectCountForLicenses();
            // Example: 5 SmartObjects, 3 workflows and 2 forms give 10 user objects.
            int workflowAndFormCount = currentObjectCount.Workflows + currentObjectCount.Forms;
            return currentObjectCount.SmartObjects + workflowAndFormCount;
        }


        public LicensedObjects GetObjectCountForLicenses()
        {
            int count, workflowCount, smartObjectCount, formCount;

            workflowCount = 0;
            formCount = 0;
            smartObjectCount = 0;

            // Walks every hosted server and asks only those implementing IProvideObjectCount for a
            // count, summing the counts by object type.
            string[] hostedServiceTypes = m_ServerMarshalling.ListHostedServers();
            for (int i = 0; i < hostedServiceTypes.Length; i++)
            {
                string serviceTypeName = hostedServiceTypes[i];

                if (m_ServerMarshalling.TypeImplementsInterface(serviceTypeName, "IProvideObjectCount"))
                {
                    // The as-cast yields null when the singleton does not implement the interface,
                    // and such servers are skipped.
                    IProvideObjectCount objectCounter = m_ServerMarshalling.GetHostedSingletonServer(serviceTypeName) as IProvideObjectCount;
                    if (objectCounter != null)
                    {
                        count = objectCounter.GetUserObjectCount();

                        // A negative count from any server aborts the whole tally instead of
                        // lowering a total.
                        if (count < 0)
                        {
                            throw new InvalidOperationException(m_ResourcesManager.GetString("UserObjectCountLessThan0Exception"));
                        }

                        switch (objectCounter.ObjectType)
                        {
                            case LicensedObjectType.Form:
                                formCount += count;
                                break;
                            case LicensedObjectType.SmartObject:
                                smartObjectCount += count;
                                break;
                            case LicensedObjectType.Workflow:
                                workflowCount += count;
                                break;
                            // Counts for any other object type are read and checked but added to
                            // no total.
                            default:
                                break;
                        }
                    }
                }
            }

            // Constructor order is SmartObjects, workflows, forms.
            return new LicensedObjects(smartObjectCount, workflowCount, formCount);
        }

        /// <summary>
        /// Gets the number of licensed users in the system.
        /// </summary>
        virtual public int GetLicensedUserCount()
        {
            int count = m_DataService.GetLicensedUserCount();

            // A negative count from the data service is rejected with an exception instead of
            // being returned.
            if (count < 0)
            {
                throw new InvalidOperationException(m_ResourcesManager.GetString("UserCountLessThan0Exception"));
            }

            return count;
        }

        /// <summary>
        /// Gets the server key.
        /// </summary>
        /// <returns>string</returns>
        public string GetServerKey()
        {
            return m_LicMgr.GetServerKey();
        }

        public string GetFixedKey(string inData)
        {
            return m_LicMgr.GetFixedKey(inData);
        }

        public void ResetValidationCount(string licenseKey)
        {
            m_CfgMgr.ResetValidationCount(licenseKey);
        }

        public string AddLicensedUser(string licenseID, string fqUserName, int licensedUserType)
        {
            return m_LicMgr.AddLicensedUser(licenseID, fqUserName, licensedUserType);
        }

        public bool RemoveLicensedUser(string fqUserName)
        {
            return m_LicMgr.RemoveLicensedUser(fqUserName);
        }

        public List<string> GetLicensesForUser(string fqUserName, int licensedUserType)
        {
            return m_LicMgr.GetLicensesForUser(fqUserName, licensedUserType);
        }

        public int GetCountOfLicensedUsers(string licenseID, int licensedUserType)
        {
            return m_LicMgr.GetCountOfLicensedUsers(licenseID, licensedUserType);
        }

        public List<string> GetLicensedUsers(string licenseID, int licensedUserType)
        {
            return m_LicMgr.GetLicensedUsers(licenseID, licensedUserType);
        }

        #region "GetLicenseProductsWithServerKeys"

        public Dictionary<string, string> GetLicenseProductsWithServerKeys()
        {
            Dictionary<string, string> serverKeys = new Dictionary<string, string>();
            string binPath;
            string configInstallDir;

            configInstallDir = m_SecMgr.GetHostServerConfigurationValue("[INSTALLDIR]");
            // No separator is added, so the configured install directory must end with a
            // backslash; for example D:\App\ yields D:\App\Host Server\Bin.
            binPath = string.Format("{0}Host Server\\Bin", configInstallDir);
            // All three product entries get a server key computed from the same bin path.
            serverKeys.Add("CALRELIO Five", m_LicMgr.GetServerKey(binPath));
            serverKeys.Add("CALRELIO Cloud", m_LicMgr.GetServerKey(binPath));
            serverKeys.Add("CALRELIO Connect", m_LicMgr.GetServerKey(binPath));

            return serverKeys;
        }

        #endregion

        public void RefreshLicenses(bool broadcast)
        {
            m_LicMgr.LoadLicenses();
            if (broadcast)
            {
                // Receiving servers are called with false, so each one reloads its licenses
                // without broadcasting again, which keeps the refresh from bouncing between
                // servers.
                object[] arguments = new object[] { false };
                Type[] argumentTypes = new Type[] { typeof(bool) };
                DateTime expectedMessageArivalDateTime = DateTime.Now;

                // The message names this class and method, so the receiving side invokes
                // RefreshLicenses with the single bool argument built above.
                m_LoadBalancedServerManager.BroadcastMessage(typeof(LicenseManagement).FullName, "RefreshLicenses", arguments, argumentTypes, expectedMessageArivalDateTime, 0, false);
            }
        }

        #endregion

        #region InternalsForTesting

        /// <summary>
        /// Adds the computed columns that CompleteLicenseDataRow fills; it must run once per table
        /// before that method, since adding a column name that already exists throws
        /// DuplicateNameException.
        /// </summary>
        internal void AddExtraLicenseKeyColumns(DataTable dataTable)
        {
            dataTable.Columns.Add("LicensedProduct", Type.GetType("System.String"));
            dataTable.Columns.Add("LicensedType", Type.GetType("System.String"));
            dataTable.Columns.Add("LicensedUsers", Type.GetType("System.Int32"));
            dataTable.Columns.Add("LicensedFormUsers", Type.GetType("System.Int32"));
            dataTable.Columns.Add("LicensedProcessors", Type.GetType("System.Int32"));
            dataTable.Columns.Add("ExpiryDate", Type.GetType("System.DateTime"));
            dataTable.Columns.Add("Expires", Type.GetType("System.Boolean"));
            dataTable.Columns.Add("LicensedMode", Type.GetType("System.String"));
            dataTable.Columns.Add("LicensedForms", Type.GetType("System.Int32"));
            dataTable.Columns.Add("LicensedWorkflows", Type.GetType("System.Int32"));
        }

        /// <summary>
        /// Fills the computed columns of one row from the license it validates; the row must
        /// already carry LicenseText, LicenseData and LicenseKey as strings.
        /// </summary>
        internal void CompleteLicenseDataRow(DataRow dataRow)
        {
            string machineCode;

            // A DBNull machine code becomes an empty string, since casting DBNull straight to
            // string would throw InvalidCastException.
            if (dataRow["MachineCode"] == DBNull.Value)
            {
                machineCode = "";
            }
            else
            {
                machineCode = (string)dataRow["MachineCode"];
            }

            K2License validatedLicense = m_LicMgr.ValidateLicense((string)dataRow["LicenseText"], (string)dataRow["LicenseData"], (string)dataRow["LicenseKey"], machineCode, true);

            if (validatedLicense != null)
            {
                // Enum values are stored as their descriptions from GetEnumDesc, not as their
                // numeric values.
                dataRow["LicensedProduct"] = K2License.GetEnumDesc(validatedLicense.LicensedProduct);
                dataRow["LicensedType"] = K2License.GetEnumDesc(validatedLicense.LicensedType);
                dataRow["LicensedUsers"] = validatedLicense.LicensedUsers;
                // These two columns are always set to 0 for a validated license, whatever the
                // license holds.
                dataRow["LicensedFormUsers"] = 0;
                dataRow["LicensedProcessors"] = 0;
                DateTime expiryDate = validatedLicense.ExpiryDate;
                dataRow["ExpiryDate"] = expiryDate;
                dataRow["Expires"] = validatedLicense.Expires;
                dataRow["LicensedMode"] = K2License.GetEnumDesc(validatedLicense.LicensedMode);
                dataRow["LicensedForms"] = validatedLicense.LicensedForms;
                dataRow["LicensedWorkflows"] = validatedLicense.LicensedWorkflows;
            }
        }

        #endregion
    }
}
