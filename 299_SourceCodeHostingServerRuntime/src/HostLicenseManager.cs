/*
 * Keeps the host server's licensing state and the license-to-user assignments held in the
 * LicensedUsers and LicenseKeys database tables. Init wires in the security manager and a shared
 * SQL connection, loads the embedded component map, loads licenses and rewrites queued machine
 * codes. Component checks resolve a hosted type name through the XML map to product names, then to
 * product license checks. The user methods resolve an identity to a credential ID through the
 * security manager, falling back to the raw fully qualified name in TempFQN when no credential
 * exists. After each insert, update or delete, they notify the hosted license service; every query
 * first locks the shared connection.
 */
#region Using Directives

using System;
using System.Text;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using System.Reflection;

using System.Data;
using System.Data.SqlClient;

using SourceCode.Security;


using SourceCode.Licensing;
using SourceCode.Hosting.Server.Interfaces;

#endregion

namespace SourceCode.Hosting.Server.Runtime
{
    internal partial class HostLicenseManager : HostBase, ILicenseManager
    {
        #region Variables...

        /// <summary>
        /// Source of credential IDs, security label IDs and parsed fully qualified names for the
        /// user-assignment methods.
        /// </summary>
        ISecurityManager m_SecMgr;
        /// <summary>
        /// Shared connection used by every query; it also serves as the lock object, so all
        /// database calls in this class run one at a time. Each method throws if it is still null.
        /// </summary>
        SqlConnection m_SQLCon;

        /// <summary>
        /// Embedded map of common components and of products to their components, consulted by
        /// IsComponentLicensed.
        /// </summary>
        XmlDocument licensedComponentsXmlDoc;
        /// <summary>
        /// License objects keyed by string, handed out as-is by GetLicenses.
        /// </summary>
        Dictionary<string, K2License> m_Licenses;

        /// <summary>
        /// License IDs whose stored machine code Init rewrites with the current server key right
        /// after LoadLicenses.
        /// </summary>
        List<string> m_LicenseIDsToUpdate;

        #endregion Variables...

        #region Constructor...

        /// <summary>
        /// Only passes the framework context to the base; Init must still run before any other
        /// method, because it assigns the connection, security manager and component map they all
        /// read.
        /// </summary>
        public HostLicenseManager(IFramework FrameWorkContext) : base(FrameWorkContext) { }
        
        #endregion Constructor...

        #region Methods...

        /// <summary>
        /// The order matters: the collections must exist before LoadLicenses, and the machine-code
        /// loop runs after it, so any IDs queued in m_LicenseIDsToUpdate by then get the key from
        /// GetServerKey().
        /// </summary>
        public void Init(SqlConnection sqlCon)
        {
            m_SecMgr = m_FrameWorkContext.GetSecurityManagerContext();
            m_SQLCon = sqlCon;

            m_Licenses = new Dictionary<string, K2License>();
            m_LicenseIDsToUpdate = new List<string>();

            licensedComponentsXmlDoc = GetXmlResource("LicensedComponents.xml");

            LoadLicenses();

            //Force the machine code update.
            foreach (string LID in m_LicenseIDsToUpdate)
                SetLicenseKeyMachineCode(LID, GetServerKey());
        }

        /// <summary>
        /// Returns true at once when the name appears under CommonComponents. Otherwise it gathers
        /// every Product element that owns a Component with this name and returns true for the
        /// first one whose name passes IsProductLicensed. For example, a component listed under
        /// products A and B is licensed if either A or B is. A product name that is not a
        /// LicenseProduct member makes Enum.Parse throw rather than return false.
        /// </summary>
        public bool IsComponentLicensed(string hostableTypeName)
        {
            // Holds product names, not component names, despite the variable name.
            List<string> licensedComponentsList = new List<string>();
            
            if(licensedComponentsXmlDoc.SelectSingleNode(String.Format("//CommonComponents[Component/@name='{0}']", hostableTypeName)) != null)
                return true;
            
            // Each match is a Product element, so its own name attribute is the product to check.
            foreach(XmlNode compNode in licensedComponentsXmlDoc.SelectNodes(String.Format("//Products/Product[Component/@name='{0}']", hostableTypeName)))
                licensedComponentsList.Add(compNode.Attributes["name"].Value);

            foreach (string CN in licensedComponentsList)
                if(IsProductLicensed(CN))
                    return true;

            return false;
        }            

        /// <summary>
        /// Reads an XML manifest resource from this assembly by its exact resource name. If the
        /// name does not match, GetManifestResourceStream returns null and the StreamReader
        /// constructor throws. The reader is closed even when parsing fails.
        /// </summary>
        public virtual XmlDocument GetXmlResource(string identifier)
        {
            XmlDocument xDoc = new XmlDocument();
            StreamReader sReader = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream(identifier));
            try { xDoc.Load(sReader); }
            finally { sReader.Close(); }
            return xDoc;
        }

        /// <summary>
        /// Computes the server key for the assembly execution path reported by the framework,
        /// passing the flag through to the validator.
        /// </summary>
        private string GetServerKey(bool oldVersion)
        {
            if (oldVersion) 
                return K2LicenseValidator.GetServerKey(m_FrameWorkContext.GetAssemblyExecutionPath(), true);
            else 
                return K2LicenseValidator.GetServerKey(m_FrameWorkContext.GetAssemblyExecutionPath(), false);
            
        }

        /// <summary>
        /// Computes a server key for an explicit file path instead of the execution path.
        /// </summary>
        public virtual string GetServerKey(string filepath)
        {
            return K2LicenseValidator.GetServerKey(filepath);
        }

        /// <summary>
        /// The key used for machine codes in Init, computed with the flag set to false.
        /// </summary>
        public virtual string GetServerKey()
        {
            return GetServerKey(false);
        }

        public virtual string GetFixedKey(string inData)
        {
            return K2LicenseValidator.GetFixedKey(inData);
        }

        /// <summary>
        /// Passes true for the fifth argument only when a machine code is given, and an empty
        /// string for the sixth.
        /// </summary>
        public virtual K2License ValidateLicense(string licenseText, string licenseData, string licenseKey, string machineCode, bool returnExpired)
        {
            return ValidateLicense(licenseText, licenseData, licenseKey, machineCode, !string.IsNullOrEmpty(machineCode), "", returnExpired);
        }

        /// <summary>
        /// Same as the overload above with returnExpired fixed to false.
        /// </summary>
        public virtual K2License ValidateLicense(string licenseText, string licenseData, string licenseKey, string machineCode)
        {
            return ValidateLicense(licenseText, licenseData, licenseKey, machineCode, !string.IsNullOrEmpty(machineCode), "", false);
        }

        /// <summary>
        /// Returns the live dictionary itself, so callers that change it change this manager's
        /// state.
        /// </summary>
        public virtual Dictionary<string, K2License> GetLicenses()
        {
            return m_Licenses;
        }

        /// <summary>
        /// Upsert for a named user: it first tries to update an existing row, matched by credential
        /// ID or, lacking one, by TempFQN. It then falls back to AddLicensedUser. The return value
        /// is null when an existing row was updated or the name is empty, and the licensed-user ID
        /// when the insert path ran.
        /// </summary>
        public virtual string MergeLicensedUser(string licenseID, string fqUserName)
        {
            SqlCommand sCmd = null;

            string cmdText;
            bool retVal = false;

            string licensedUserID = null;

            string licID = licenseID;
            string credID = m_SecMgr.GetCredentialID(fqUserName);

            if (String.IsNullOrEmpty(fqUserName))
                return licensedUserID;

            // With no license given, the license tied to the user's security label in LicenseKeys
            // is used, which may itself be null.
            if (String.IsNullOrEmpty(licenseID))
                licID = this.GetLicenseForSecurityLabel(m_SecMgr.GetSecurityLabelID(m_SecMgr.GetFullyQualifiedName(fqUserName).Label));

            if (m_SQLCon == null)
                throw new Exception("HostServer DB not connected..");

            lock (m_SQLCon)
            {             
                // The WHERE column must match the parameter added below: CredentialID when the
                // security manager knows the user, otherwise TempFQN.
                cmdText = "UPDATE ";
                cmdText += "[LicensedUsers] ";
                cmdText += "SET [LicenseID] = @LicenseID, [UserType] = @UserType ";
                cmdText += "WHERE ";
                if (!String.IsNullOrEmpty(credID))
                    cmdText += "[CredentialID] = @CredentialID";
                else
                    cmdText += "[TempFQN] = @TempFQN";

                using (SqlCommand cmd = new SqlCommand())
                {
                    sCmd = cmd;
                    sCmd.Connection = m_SQLCon;
                    sCmd.CommandType = CommandType.Text;
                    sCmd.CommandText = cmdText;

                    sCmd.Parameters.Clear();
                    // An empty or null license ID is stored as database NULL, leaving the user
                    // unassigned.
                    if (String.IsNullOrEmpty(licID))
                        sCmd.Parameters.AddWithValue("@LicenseID", DBNull.Value);
                    else
                        sCmd.Parameters.AddWithValue("@LicenseID", licID);

                    // Merging always turns the row into a named-user row, whatever type it had.
                    sCmd.Parameters.AddWithValue("@UserType", LicensedUserType.Named);

                    if (!String.IsNullOrEmpty(credID))
                        sCmd.Parameters.AddWithValue("@CredentialID", credID);
                    else
                        sCmd.Parameters.AddWithValue("@TempFQN", fqUserName);

                    retVal = (sCmd.ExecuteNonQuery() > 0);
                    // The license service hears about the change only when a row was actually
                    // updated.
                    if (retVal)
                        ((ILicenseService)m_FrameWorkContext.GetHostedService("SourceCode.Hosting.Server.Services.LicenseService")).LicensedUsersTableChange(LicenseServiceEvents.Update, fqUserName);
                }
            }

            // Passes the caller's licenseID, not the resolved one; AddLicensedUser repeats the
            // label lookup itself when it is empty.
            if(!retVal) licensedUserID = this.AddLicensedUser(licenseID, fqUserName, (int)LicensedUserType.Named);

            return licensedUserID;

        }

        /// <summary>
        /// Inserts a licensed-user row and returns its new GUID string. When a row with this name
        /// in TempFQN already exists and a credential ID is now available, it moves that row onto
        /// the credential and returns the existing ID instead.
        /// </summary>
        public virtual string AddLicensedUser(string licenseID, string fqUserName, int licensedUserType)
        {
            SqlCommand sCmd = null;

            string cmdText;

            Guid licensedUserID = Guid.NewGuid();
            string nLicensedUserID = licensedUserID.ToString();

            string licID = licenseID;
            string credID = m_SecMgr.GetCredentialID(fqUserName);
            // The lookup matches TempFQN only, so rows already keyed by credential ID are not
            // found here.
            string exLUID = GetLicensedUserID(fqUserName);

            // Both values are needed for the early return; with only an existing TempFQN row,
            // execution goes on to insert.
            if (!String.IsNullOrEmpty(exLUID) && !String.IsNullOrEmpty(credID))
            {
                this.UpdateLicensedUserCredentialID(fqUserName, credID);
                return exLUID;
            }

            if (String.IsNullOrEmpty(licenseID))
                licID = this.GetLicenseForSecurityLabel(m_SecMgr.GetSecurityLabelID(m_SecMgr.GetFullyQualifiedName(fqUserName).Label));

            if (m_SQLCon == null)
                throw new Exception("HostServer DB not connected..");

            lock (m_SQLCon)
            {

                cmdText = "INSERT INTO [LicensedUsers] ([LicensedUserID], [LicenseID], [CredentialID], [TempFQN], [UserType]) VALUES (";
                cmdText += "@LicensedUserID, ";
                cmdText += "@LicenseID, ";
                cmdText += "@CredentialID, ";
                cmdText += "@TempFQN, ";
                cmdText += "@UserType)";

                using (SqlCommand cmd = new SqlCommand())
                {
                    sCmd = cmd;
                    sCmd.Connection = m_SQLCon;
                    sCmd.CommandType = CommandType.Text;
                    sCmd.CommandText = cmdText;

                    sCmd.Parameters.Clear();

                    sCmd.Parameters.AddWithValue("@LicensedUserID", nLicensedUserID);

                    if (String.IsNullOrEmpty(licID))
                        sCmd.Parameters.AddWithValue("@LicenseID", DBNull.Value);
                    else
                        sCmd.Parameters.AddWithValue("@LicenseID", licID);

                    // Exactly one of CredentialID and TempFQN is set: the credential when known,
                    // otherwise the raw name, matching how the other queries pick their WHERE
                    // column.
                    if (String.IsNullOrEmpty(credID))
                    {
                        sCmd.Parameters.AddWithValue("@CredentialID", DBNull.Value);
                        sCmd.Parameters.AddWithValue("@TempFQN", fqUserName);
                    }
                    else
                    {
                        sCmd.Parameters.AddWithValue("@CredentialID", credID);
                        sCmd.Parameters.AddWithValue("@TempFQN", DBNull.Value);
                    }

                    sCmd.Parameters.AddWithValue("@UserType", licensedUserType);

                    sCmd.ExecuteNonQuery();

                    ILicenseService licSvc = ((ILicenseService)m_FrameWorkContext.GetHostedService("SourceCode.Hosting.Server.Services.LicenseService"));

                    // Named inserts are reported as Insert and concurrent ones as Logon; any other
                    // type value sends no notification.
                    switch(licensedUserType)
                    {
                        case (int)LicensedUserType.Named:
                            licSvc.LicensedUsersTableChange(LicenseServiceEvents.Insert, fqUserName);
                            break;
                        case (int)LicensedUserType.Concurrent:
                            licSvc.LicensedUsersTableChange(LicenseServiceEvents.Logon, fqUserName);
                            break;
                    }
                    
                }
            }

            return nLicensedUserID;
        }

        /// <summary>
        /// Deletes every row for the user, matched by credential ID or TempFQN. Returns false only
        /// for an empty name; once the delete runs it returns true even if no row existed.
        /// </summary>
        public virtual bool RemoveLicensedUser(string fqUserName)
        {
            bool retVal = false;
            SqlCommand sCmd = null;

            string cmdText;

            string credID = m_SecMgr.GetCredentialID(fqUserName);

            if (String.IsNullOrEmpty(fqUserName))
                return retVal;

            if (m_SQLCon == null)
                throw new Exception("HostServer DB not connected..");

            lock (m_SQLCon)
            {

                cmdText = "DELETE ";
                cmdText += "FROM [LicensedUsers] ";
                cmdText += "WHERE ";
                if (!String.IsNullOrEmpty(credID))
                    cmdText += "[CredentialID] = @CredentialID";
                else
                    cmdText += "[TempFQN] = @TempFQN";

                using (SqlCommand cmd = new SqlCommand())
                {
                    sCmd = cmd;
                    sCmd.Connection = m_SQLCon;
                    sCmd.CommandType = CommandType.Text;
                    sCmd.CommandText = cmdText;

                    sCmd.Connection = m_SQLCon;
                    sCmd.CommandType = CommandType.Text;
                    sCmd.CommandText = cmdText;

                    if (!String.IsNullOrEmpty(credID))
                        sCmd.Parameters.AddWithValue("@CredentialID", credID);
                    else
                        sCmd.Parameters.AddWithValue("@TempFQN", fqUserName);

                    bool deleted = (sCmd.ExecuteNonQuery() > 0);
                    retVal = true;

                    // Delete is raised only when at least one row was removed.
                    if (deleted)
                        ((ILicenseService)m_FrameWorkContext.GetHostedService("SourceCode.Hosting.Server.Services.LicenseService")).LicensedUsersTableChange(LicenseServiceEvents.Delete, fqUserName);
                }
            }

            return retVal;

        }

        /// <summary>
        /// Lists the license IDs assigned to the user for one user type, skipping rows whose
        /// LicenseID is NULL. An empty name yields an empty list.
        /// </summary>
        public virtual List<string> GetLicensesForUser(string fqUserName, int licensedUserType)
        {
            string cmdText;
            SqlCommand sCmd = null;
            SqlDataReader reader = null;

            List<string> lLicIDs = new List<string>();

            string credID = m_SecMgr.GetCredentialID(fqUserName);

            if (String.IsNullOrEmpty(fqUserName))
                return lLicIDs;

            if (m_SQLCon == null)
                throw new Exception("HostServer DB not connected..");

            lock (m_SQLCon)
            {

                try
                {
                    cmdText = "SELECT ";
                    cmdText += "[LicenseID] ";
                    cmdText += "FROM ";
                    cmdText += "[LicensedUsers] ";
                    cmdText += "WHERE ";
                    cmdText += "[UserType] = @UserType AND ";
                    if (!String.IsNullOrEmpty(credID))
                        cmdText += "[CredentialID] = @CredentialID";
                    else
                        cmdText += "[TempFQN] = @TempFQN";

                    using (SqlCommand cmd = new SqlCommand())
                    {
                        sCmd = cmd;
                        sCmd.Connection = m_SQLCon;
                        sCmd.CommandType = CommandType.Text;
                        sCmd.CommandText = cmdText;

                        sCmd.Parameters.Clear();
                        sCmd.Parameters.AddWithValue("@UserType", licensedUserType);
                        if (!String.IsNullOrEmpty(credID))
                            sCmd.Parameters.AddWithValue("@CredentialID", credID);
                        else
                            sCmd.Parameters.AddWithValue("@TempFQN", fqUserName);

                        reader = sCmd.ExecuteReader();

                        while (reader.Read())
                        {
                            if (reader["LicenseID"] != DBNull.Value)
                                lLicIDs.Add(reader["LicenseID"].ToString());
                        }

                        // Cancelling the command before closing lets Close skip draining any rows
                        // left on the connection; the finally block closes the reader if an
                        // exception cut this short.
                        if (reader != null && !reader.IsClosed)
                        {
                            sCmd.Cancel();
                            reader.Close();
                        }
                    }
                }
                catch
                {
                    throw;
                }
                finally
                {
                    if (reader != null && !reader.IsClosed)
                        reader.Close();
                }
            }

            return lLicIDs;
        }

        /// <summary>
        /// Counts rows of one user type, either for one license or, when licenseID is empty, across
        /// all licenses. For example, (null, Named) counts every named user.
        /// </summary>
        public virtual int GetCountOfLicensedUsers(string licenseID, int licensedUserType)
        {
            string cmdText;
            SqlCommand sCmd = null;
            SqlDataReader reader = null;

            int usrCount = 0;

            if (m_SQLCon == null)
                throw new Exception("HostServer DB not connected..");

            lock (m_SQLCon)
            {
                bool addLicenseClause = !String.IsNullOrEmpty(licenseID);

                try
                {
                    cmdText = "SELECT ";
                    cmdText += "COUNT(*) ";
                    cmdText += "FROM ";
                    cmdText += "[LicensedUsers] ";
                    cmdText += "WHERE ";
                    cmdText += "[UserType] = @UserType";
                    if (addLicenseClause)
                        cmdText += " AND [LicenseID] = @LicenseID";

                    using (SqlCommand cmd = new SqlCommand())
                    {
                        sCmd = cmd;
                        sCmd.Connection = m_SQLCon;
                        sCmd.CommandType = CommandType.Text;
                        sCmd.CommandText = cmdText;

                        sCmd.Parameters.Clear();
                        sCmd.Parameters.AddWithValue("@UserType", licensedUserType);
                        if (addLicenseClause)
                            sCmd.Parameters.AddWithValue("@LicenseID", licenseID);

                        reader = sCmd.ExecuteReader();

                        if (reader.Read())
                            usrCount = (int)reader[0];

                        if (reader != null && !reader.IsClosed)
                        {
                            sCmd.Cancel();
                            reader.Close();
                        }
                    }
                }
                catch
                {
                    throw;
                }
                finally
                {
                    if (reader != null && !reader.IsClosed)
                        reader.Close();
                }   
            }

            return usrCount;
        }

        /// <summary>
        /// Returns display strings for users of one type, optionally limited to one license.
        /// </summary>
        public virtual List<string> GetLicensedUsers(string licenseID, int licensedUserType)
        {
            StringBuilder sb;

            SqlCommand sCmd = null;
            SqlDataReader reader = null;

            List<string> lLUS = new List<string>();

            if (m_SQLCon == null)
                throw new Exception("HostServer DB not connected..");

            lock (m_SQLCon)
            {

                bool addLicenseClause = !String.IsNullOrEmpty(licenseID);

                try
                {
                    sb = new StringBuilder();

                    sb.AppendLine("SELECT ");
                    sb.AppendLine("	lu.[TempFQN], ");
                    // LEFT JOINs keep rows with no credential or identity; UserName is the
                    // identity display name when one exists, else the label name joined to the
                    // credential user name.
                    sb.AppendLine("	COALESCE(id.[DisplayName], sl.[SecurityLabelName] + N':' + scc.[UserName]) AS [UserName], ");
                    sb.AppendLine("	sl.[SecurityLabelName] ");
                    sb.AppendLine("FROM ");
                    sb.AppendLine("	[LicensedUsers] AS lu ");
                    sb.AppendLine("	LEFT JOIN [SecurityCredentialCache] AS scc ");
                    sb.AppendLine("		ON lu.[CredentialID] = scc.[CredentialID] ");
                    sb.AppendLine("	LEFT JOIN [SecurityLabels] AS sl ");
                    sb.AppendLine("		ON scc.[SecurityLabelID] = sl.[SecurityLabelID] ");
                    sb.AppendLine("	LEFT JOIN [Identity].[Identity] AS id ");
                    sb.AppendLine("		ON id.[FQN] = sl.[SecurityLabelName] + N':' + scc.[UserName] ");
                    sb.AppendLine("WHERE ");
                    sb.AppendLine("	lu.[UserType] = @UserType ");

                    if (addLicenseClause)
                        sb.AppendLine("	AND lu.[LicenseID] = @LicenseID");

                    using (SqlCommand cmd = new SqlCommand())
                    {
                        sCmd = cmd;
                        sCmd.Connection = m_SQLCon;
                        sCmd.CommandType = CommandType.Text;
                        sCmd.CommandText = sb.ToString();

                        sCmd.Parameters.Clear();
                        sCmd.Parameters.AddWithValue("@UserType", licensedUserType);
                        if (addLicenseClause)
                            sCmd.Parameters.AddWithValue("@LicenseID", licenseID);

                        reader = sCmd.ExecuteReader();

                        while (reader.Read())
                        {
                            // A DBNull column gives an empty string from ToString, so rows without
                            // a resolved user name fall back to TempFQN; rows with neither are
                            // left out.
                            if (!String.IsNullOrEmpty((reader["UserName"].ToString())))
                                lLUS.Add(reader["SecurityLabelName"].ToString() + ":" + reader["UserName"].ToString());
                            else if (!String.IsNullOrEmpty((reader["TempFQN"].ToString())))
                                lLUS.Add(reader["TempFQN"].ToString());
                        }

                        if (reader != null && !reader.IsClosed)
                        {
                            sCmd.Cancel();
                            reader.Close();
                        }
                    }
                }
                catch
                {
                    throw;
                }
                finally
                {
                    if (reader != null && !reader.IsClosed)
                        reader.Close();
                }   
            }

            return lLUS;
        }

        /// <summary>
        /// Returns the LicenseID of the first LicenseKeys row for the label, or null when none
        /// exists. No ORDER BY is given, so with several rows the one returned is not fixed.
        /// </summary>
        public virtual string GetLicenseForSecurityLabel(string securityLabelID)
        {
            string cmdText;
            SqlCommand sCmd = null;
            SqlDataReader reader = null;

            string lic = null;

            if (m_SQLCon == null)
                throw new Exception("HostServer DB not connected..");

            lock (m_SQLCon)
            {
                try
                {
                    cmdText = "SELECT ";
                    cmdText += "[LicenseID] ";
                    cmdText += "FROM ";
                    cmdText += "[LicenseKeys] ";
                    cmdText += "WHERE ";
                    cmdText += "[SecurityLabelID] = @SecurityLabelID";

                    using (SqlCommand cmd = new SqlCommand())
                    {
                        sCmd = cmd;
                        sCmd.Connection = m_SQLCon;
                        sCmd.CommandType = CommandType.Text;
                        sCmd.CommandText = cmdText;

                        sCmd.Parameters.Clear();
                        sCmd.Parameters.AddWithValue("@SecurityLabelID", securityLabelID);

                        reader = sCmd.ExecuteReader();

                        if(reader.Read())
                            lic = reader["LicenseID"].ToString();

                        if (reader != null && !reader.IsClosed)
                        {
                            sCmd.Cancel();
                            reader.Close();
                        }
                    }
                }
                catch
                {
                    throw;
                }
                finally
                {
                    if (reader != null && !reader.IsClosed)
                        reader.Close();
                }
            }

            return lic;
        }

        /// <summary>
        /// The name must match a LicenseProduct member exactly; Enum.Parse throws ArgumentException
        /// otherwise.
        /// </summary>
        public virtual bool IsProductLicensed(string licenseProduct)
        {
            return this.IsProductLicensed((LicenseProduct)Enum.Parse(typeof(LicenseProduct), licenseProduct));
        }
        
        #region Private Methods...

        /// <summary>
        /// Overwrites the stored machine code of one license key; the affected row count is not
        /// checked, so an unknown ID changes nothing silently.
        /// </summary>
        private void SetLicenseKeyMachineCode(string licenseID, string machineCode)
        {
            SqlCommand sCmd = null;

            string cmdText;

            if (m_SQLCon == null)
                throw new Exception("HostServer DB not connected..");

            lock (m_SQLCon)
            {

                cmdText = "UPDATE [LicenseKeys] SET [MachineCode] = @MachineCode ";
                cmdText += "WHERE [LicenseID] = @LicenseID";

                using (SqlCommand cmd = new SqlCommand())
                {
                    sCmd = cmd;
                    sCmd.Connection = m_SQLCon;
                    sCmd.CommandType = CommandType.Text;
                    sCmd.CommandText = cmdText;

                    sCmd.Parameters.Clear();
                    sCmd.Parameters.AddWithValue("@MachineCode", machineCode);
                    sCmd.Parameters.AddWithValue("@LicenseID", licenseID);

                    sCmd.ExecuteNonQuery();
                }

            }

        }

        /// <summary>
        /// Finds a licensed-user ID by TempFQN only, returning null when no row matches; with
        /// several matches only the first read is used.
        /// </summary>
        private string GetLicensedUserID(string fqUserName)
        {
            string cmdText;
            SqlCommand sCmd = null;
            SqlDataReader reader = null;

            string luid = null;

            string credID = m_SecMgr.GetCredentialID(fqUserName);

            if (m_SQLCon == null)
                throw new Exception("HostServer DB not connected..");

            lock (m_SQLCon)
            {

                try
                {
                    cmdText = "SELECT ";
                    cmdText += "[LicensedUserID] ";
                    cmdText += "FROM ";
                    cmdText += "[LicensedUsers] ";
                    cmdText += "WHERE ";
                    cmdText += "[TempFQN] = @TempFQN";

                    using (SqlCommand cmd = new SqlCommand())
                    {
                        sCmd = cmd;
                        sCmd.Connection = m_SQLCon;
                        sCmd.CommandType = CommandType.Text;
                        sCmd.CommandText = cmdText;

                        sCmd.Parameters.Clear();
                        sCmd.Parameters.AddWithValue("@TempFQN", fqUserName);

                        reader = sCmd.ExecuteReader();

                        if(reader.Read())
                            luid = reader["LicensedUserID"].ToString();

                        if (reader != null && !reader.IsClosed)
                        {
                            sCmd.Cancel();
                            reader.Close();
                        }
                    }
                }
                catch
                {
                    throw;
                }
                finally
                {
                    if(reader != null && !reader.IsClosed)
                        reader.Close();
                }
            }
            return luid;

        }

        /// <summary>
        /// Moves a row from name-based to credential-based identity by setting CredentialID and
        /// clearing TempFQN. After that, the queries keyed on CredentialID find it and
        /// GetLicensedUserID no longer does. Returns whether any row changed.
        /// </summary>
        private bool UpdateLicensedUserCredentialID(string fqUserName, string credentialID)
        {
            bool recUpd = false;

            SqlCommand sCmd = null;

            string cmdText;

            if (m_SQLCon == null)
                throw new Exception("HostServer DB not connected..");

            lock (m_SQLCon)
            {

                cmdText = "UPDATE ";
                cmdText += "[LicensedUsers] ";
                cmdText += "SET [CredentialID] = @CredentialID, [TempFQN] = NULL ";
                cmdText += "WHERE ";
                cmdText += "[TempFQN] = @TempFQN";

                using (SqlCommand cmd = new SqlCommand())
                {
                    sCmd = cmd;
                    sCmd.Connection = m_SQLCon;
                    sCmd.CommandType = CommandType.Text;
                    sCmd.CommandText = cmdText;

                    sCmd.Parameters.Clear();
                    sCmd.Parameters.AddWithValue("@CredentialID", credentialID);
                    sCmd.Parameters.AddWithValue("@TempFQN", fqUserName);

                    recUpd = (sCmd.ExecuteNonQuery() > 0);
                }
            }

            return recUpd;

        }

        #endregion Private Methods...

        #endregion Methods...

    }
}
