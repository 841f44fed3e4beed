/*
 * Picks one user from a K2 role by a chosen rule and returns that login as a SmartObject result.
 * Each public method copies its inputs onto a new Role and fills UserName from a helper. Each
 * helper resolves the role's members through the User Role Manager, then ranks them by open
 * worklist count, by average activity duration from the log database, or by position after the
 * last user stored in a round-robin SmartObject. The K2Server, K2ServerPort, K2LogConnection,
 * RoundRobinSO and DefaultUser settings come from ServiceConfiguration. When no member fits or a
 * lookup fails, the rules mostly return DefaultUser.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Attributes;
using SourceCode.Hosting.Client.BaseAPI;
using System.Data.SqlClient;

using SourceCode.Workflow.Client;

namespace SourceCode.SmartObjects.Services.TaskAllocation
{
    [ServiceObject("TaskAllocRole", "Task Allocation Role methods", "Handles Role-based Work Item Allocation Functions")]
    public class Role
    {
        #region Global Variables
        private string _sUserName;
        private string _sRoleName;
        /// <summary>
        /// MinTime and MaxTime are average durations in seconds, matching the DATEDIFF(ss, ...) in
        /// getUserAveTimeHelper, and both bounds are exclusive.
        /// </summary>
        private int _iMinTime;
        private int _iMaxTime;

        /// <summary>
        /// Every helper reads these settings, so this must be set before any method runs.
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

        [Property("RoleName", SoType.Text, "Role Name", "Role Name")]
        public string RoleName
        {
            get { return _sRoleName; }
            set { _sRoleName = value; }
        }

        [Property("MinTime", SoType.Number, "Minimum Time", "Minimum Time")]
        public int MinTime
        {
            get { return _iMinTime; }
            set { _iMinTime = value; }
        }

        [Property("MaxTime", SoType.Number, "Maximum Time", "Maximum Time")]
        public int MaxTime
        {
            get { return _iMaxTime; }
            set { _iMaxTime = value; }
        }
        #endregion

        #region SmartBox Methods
        [Method("GetLeastWork", MethodType.Read,
            "Get Least Work", "Get User with the least work in a specified role",
            new string[] {"RoleName"},new string[] {"RoleName"},new string[] {"UserName"})]
        public Role GetLeastWork()
        {
            // The returned Role is new and carries only the role name and the chosen user.
            Role newRole = new Role();

            newRole.RoleName = this.RoleName;
            newRole.UserName = getMinWorkloadHelper(this.RoleName);

            return newRole;
        }

        [Method("GetMostWork", MethodType.Read,
            "Get Most Work", "Get User with the most work in a specified role",
            new string[] { "RoleName" }, new string[] { "RoleName" }, new string[] { "UserName" })]
        public Role GetMostWork()
        {
            Role newRole = new Role();

            newRole.RoleName = this.RoleName;
            newRole.UserName = getMaxWorkloadHelper(this.RoleName);

            return newRole;
        }

        [Method("GetRoundRobin", MethodType.Read,
            "Get Round Robin", "Get the next User in the specified role via Round Robin",
            new string[] { "RoleName" }, new string[] { "RoleName" }, new string[] { "UserName" })]
        public Role GetRoundRobin()
        {
            Role newRole = new Role();

            newRole.RoleName = this.RoleName;
            // Each call advances and saves the stored position, so repeated calls on one role walk
            // through its members in turn.
            newRole.UserName = getRoundRobinHelper(this.RoleName);

            return newRole;
        }

        [Method("GetFastestUser", MethodType.Read,
            "Get Fastest User", "Get the User in the specified role that on average completes their work the fastest",
            new string[] { "RoleName","MinTime","MaxTime" }, new string[] { "RoleName", "MinTime", "MaxTime" }, new string[] { "UserName" })]
        public Role GetFastestUser()
        {
            Role newRole = new Role();

            newRole.RoleName = this.RoleName;
            newRole.MinTime = this.MinTime;
            newRole.MaxTime = this.MaxTime;
            // Members whose average lies outside the MinTime to MaxTime window are skipped,
            // including an average of 0 for no logged work whenever MinTime is 0 or more.
            // DefaultUser is returned if nobody qualifies.
            newRole.UserName = getRoleFastestUserHelper(this.RoleName, this.MinTime, this.MaxTime);

            return newRole;
        }

        [Method("GetSlowestUser", MethodType.Read,
            "Get Slowest User", "Get the User in the specified role that on average completes their work the slowest",
            new string[] { "RoleName", "MinTime", "MaxTime" }, new string[] { "RoleName", "MinTime", "MaxTime" }, new string[] { "UserName" })]
        public Role GetSlowestUser()
        {
            Role newRole = new Role();

            newRole.RoleName = this.RoleName;
            newRole.MinTime = this.MinTime;
            newRole.MaxTime = this.MaxTime;
            newRole.UserName = getRoleSlowestUserHelper(this.RoleName, this.MinTime, this.MaxTime);

            return newRole;
        }

        [Method("GetRolePeers", MethodType.List,
            "Get Role Peers", "Get Users Peers in specified Role",
            new string[] { "RoleName", "UserName" }, new string[] { "RoleName", "UserName" }, new string[] { "UserName" })]
        public List<Role> GetRolePeers()
        {
            List<Role> lstRole = new List<Role>();

            // The named user is left out case-insensitively, and a role with nobody else gives one
            // row holding DefaultUser.
            string[] sRolePeers = getRolePeersHelper(this.RoleName, this.UserName);

            for (int i = 0; i < sRolePeers.Length; i++)
            {
                Role newRole = new Role();
                newRole.UserName = sRolePeers[i];
                lstRole.Add(newRole);
            }

            return lstRole;
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// Counts one user's open worklist items by opening a connection to the K2Server setting
        /// and impersonating that user, so the count is what that user would see in their own
        /// worklist.
        /// </summary>
        private int getWorkloadHelper(string userName)
        {
            Connection conn = new Connection();
            WorklistCriteria wlCriteria = new WorklistCriteria();
            int iWorkload = 0;

            try
            {
                conn.Open(_serviceConfig["K2Server"].ToString());
                conn.ImpersonateUser(userName);
                // NoData skips loading item data, since only TotalCount is read.
                wlCriteria.NoData = true;
                wlCriteria.Platform = "ASP";
                Worklist wlItems = conn.OpenWorklist(wlCriteria);
                iWorkload = wlItems.TotalCount;               
            }
            catch (Exception)
            {
                // A failed connection, impersonation or worklist read counts as zero items, which
                // getMinWorkloadHelper then treats as the lightest load.
                iWorkload = 0;
            }
            finally
            {                
                // Closing in finally releases the connection on both the success and the failure
                // path.
                conn.Close();
            }           
            
            return iWorkload;
        }

        private string getMinWorkloadHelper(string roleName)
        {
            string sReturnUser;
            int iUserWorkload, iReturnUserWorkload;

            string[] sRoleUsers = getRoleUserListHelper(roleName);

            if (sRoleUsers != null && sRoleUsers.Length > 0)
            {
                // The first member seeds the comparison, and the strict less-than keeps the
                // earliest member on ties: loads [3, 1, 1] for members A, B, C pick B. Each member
                // costs its own server connection.
                sReturnUser = sRoleUsers[0];
                iReturnUserWorkload = getWorkloadHelper(sReturnUser);

                for (int i = 1; i < sRoleUsers.Length; i++)
                {
                    iUserWorkload = getWorkloadHelper(sRoleUsers[i]);
                    if (iUserWorkload < iReturnUserWorkload)
                    {
                        sReturnUser = sRoleUsers[i];
                        iReturnUserWorkload = iUserWorkload;
                    }
                }

                return sReturnUser;
            }
            else
            {
                // A failed role lookup (null) and a role with no members both fall back to
                // DefaultUser.
                return _serviceConfig["DefaultUser"].ToString();
            }
        }

        private string getMaxWorkloadHelper(string roleName)
        {
            string sReturnUser;
            int iUserWorkload, iReturnUserWorkload;

            string[] sRoleUsers = getRoleUserListHelper(roleName);

            if (sRoleUsers != null && sRoleUsers.Length > 0)
            {
                sReturnUser = sRoleUsers[0];
                iReturnUserWorkload = getWorkloadHelper(sReturnUser);

                for (int i = 1; i < sRoleUsers.Length; i++)
                {
                    iUserWorkload = getWorkloadHelper(sRoleUsers[i]);
                    // The strict greater-than keeps the earlier member on ties: loads [2, 5, 5]
                    // for A, B, C pick B.
                    if (iUserWorkload > iReturnUserWorkload)
                    {
                        sReturnUser = sRoleUsers[i];
                        iReturnUserWorkload = iUserWorkload;
                    }
                }

                return sReturnUser;
            }
            else
            {
                return _serviceConfig["DefaultUser"].ToString();
            }
        }        

        /// <summary>
        /// Returns each member's UserID in the order ResolveQueue yields them, using an integrated
        /// login to K2Server on K2ServerPort. It gives null on a failure inside the try and an
        /// empty array for a role with no members, so callers test both.
        /// </summary>
        private string[] getRoleUserListHelper(string roleName)
        {
            ArrayList arrValues = new ArrayList();
            SourceCode.Security.UserRoleManager.Client.UserRoleManagerServer urm = new SourceCode.Security.UserRoleManager.Client.UserRoleManagerServer();
            SCConnectionStringBuilder connString = new SCConnectionStringBuilder();

            connString.Host = _serviceConfig["K2Server"].ToString();
            // uint.Parse runs before the try, so a non-numeric K2ServerPort setting throws to the
            // caller instead of producing null.
            connString.Port = uint.Parse(_serviceConfig["K2ServerPort"].ToString());
            connString.Integrated = true;
            connString.IsPrimaryLogin = true;

            try
            {
                urm.CreateConnection();
                urm.Connection.Open(connString.ToString());

                foreach (SourceCode.Hosting.Server.Interfaces.IUser user in urm.ResolveQueue(roleName))
                {
                    arrValues.Add(user.UserID);
                }
                                
                return arrValues.ToArray(typeof(string)) as string[];                
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                // The finally block closes the User Role Manager connection after both success and
                // failure.
                urm.Connection.Close();
            }
        }

        private string[] getRolePeersHelper(string roleName, string userName)
        {
            ArrayList arrValues = new ArrayList();
            SourceCode.Security.UserRoleManager.Client.UserRoleManagerServer urm = new SourceCode.Security.UserRoleManager.Client.UserRoleManagerServer();
            SCConnectionStringBuilder connString = new SCConnectionStringBuilder();

            connString.Host = _serviceConfig["K2Server"].ToString();
            connString.Port = uint.Parse(_serviceConfig["K2ServerPort"].ToString());
            connString.Integrated = true;
            connString.IsPrimaryLogin = true;

            try
            {
                urm.CreateConnection();
                urm.Connection.Open(connString.ToString());

                foreach (SourceCode.Hosting.Server.Interfaces.IUser user in urm.ResolveQueue(roleName))
                {
                    if (user.UserID.ToUpper() != userName.ToUpper())
                    {
                        arrValues.Add(user.UserID);
                    }
                }

                if (arrValues.Count > 0)
                {
                    return arrValues.ToArray(typeof(string)) as string[];
                }
                else
                {
                    // With every member excluded, DefaultUser is returned as the only peer, the
                    // same as on failure below.
                    string[] sDefaultUser = { _serviceConfig["DefaultUser"].ToString() };
                    return sDefaultUser;
                }
            }
            catch (Exception)
            {
                string[] sDefaultUser = { _serviceConfig["DefaultUser"].ToString() };
                return sDefaultUser;
            }
            finally
            {
                urm.Connection.Close();
            }
        }

        /// <summary>
        /// Returns the member after the given last user in role order, wrapping to the first. With
        /// members [A, B, C]: last B gives C, and last C finds no successor and gives A. Matching
        /// is case-insensitive. A null list from a failed lookup gives "", which
        /// getRoundRobinHelper turns into DefaultUser.
        /// </summary>
        private string getRoundRobinLookupHelper(string sRoleName, string sUserName)
        {
            string[] sRoleUsers = getRoleUserListHelper(sRoleName);

            if (sRoleUsers != null)
            {
                // An empty last name, meaning no stored position, and a single-member role both
                // start at the first member.
                if (sUserName == "" || sRoleUsers.Length == 1)
                {
                    return sRoleUsers[0];
                }
                else
                {
                    for (int i = 1; i < sRoleUsers.Length; i++)
                    {
                        if (sRoleUsers[i - 1].ToUpper() == sUserName.ToUpper())
                        {
                            return sRoleUsers[i];
                        }
                    }
                }

                // Reached when the last user was the final member or is no longer in the role,
                // which wraps round to the start.
                return sRoleUsers[0];
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Keeps the round-robin position in the SmartObject named by the RoundRobinSO setting, one
        /// record per RoleName holding LastUserName and LastDateTime. It loads that record, picks
        /// the next member, then saves the choice so the next call continues from it.
        /// </summary>
        private string getRoundRobinHelper(string roleName)
        {
            string sLastUserName = "";
            string sReturnUserName = "";
            SourceCode.SmartObjects.Client.SmartObjectClientServer soServer = new SourceCode.SmartObjects.Client.SmartObjectClientServer();
            SCConnectionStringBuilder connString = new SCConnectionStringBuilder();

            connString.Host = _serviceConfig["K2Server"].ToString();
            connString.Port = uint.Parse(_serviceConfig["K2ServerPort"].ToString());
            connString.Integrated = true;
            connString.IsPrimaryLogin = true;

            try
            {
                soServer.CreateConnection();
                soServer.Connection.Open(connString.ToString());

                SourceCode.SmartObjects.Client.SmartObject soRoundRobin = soServer.GetSmartObject(_serviceConfig["RoundRobinSO"].ToString());
                soRoundRobin.MethodToExecute = "Load";
                soRoundRobin.Properties["RoleName"].Value = roleName;
                soServer.ExecuteScalar(soRoundRobin);

                // A record with no LastUserName leaves the name empty, so selection starts from
                // the first member.
                if (soRoundRobin.Properties["LastUserName"].Value != null)
                {
                    sLastUserName = soRoundRobin.Properties["LastUserName"].Value;
                }

                sReturnUserName = getRoundRobinLookupHelper(roleName, sLastUserName);

                // No save happens when the role lookup failed, so the stored position stays as it
                // was.
                if (sReturnUserName == "")
                {
                    return _serviceConfig["DefaultUser"].ToString();
                }
                else
                {
                    soRoundRobin.Properties["LastUserName"].Value = sReturnUserName;
                    // LastDateTime is stored as local time in the text format of the running
                    // culture.
                    soRoundRobin.Properties["LastDateTime"].Value = DateTime.Now.ToString();
                    soRoundRobin.MethodToExecute = "Save";
                    soServer.ExecuteScalar(soRoundRobin);

                    return sReturnUserName;
                }               
            }
            catch (Exception)
            {
                // A failure loading or saving the record returns DefaultUser. This includes a
                // failed Save after a member was already chosen.
                return _serviceConfig["DefaultUser"].ToString(); ;
            }
            finally
            {
                soServer.Connection.Close();
            }
        }

        /// <summary>
        /// Averages, in seconds, the time from each activity destination's StartDate to the
        /// matching slot's FinishDate for slots worked by the user. Slots are joined to
        /// destinations on process and activity instance IDs, and the user name goes in as a
        /// parameter rather than as SQL text. Returns 0 when there are no rows or the query fails.
        /// </summary>
        private int getUserAveTimeHelper(string userName)
        {
            int iUserAveTime = 0;
            SqlConnection conn = new SqlConnection(_serviceConfig["K2LogConnection"].ToString());
            string sSqlQuery = "SELECT AVG(DATEDIFF(ss,aid.StartDate,ais.FinishDate))";
            sSqlQuery = sSqlQuery + " AS AveDuration";
            sSqlQuery = sSqlQuery + " FROM _ActInstSlot ais";
            sSqlQuery = sSqlQuery + " INNER JOIN _ActInstDest aid ON ais.ProcInstID = aid.ProcInstID AND ais.ActInstID = aid.ActInstID";
            sSqlQuery = sSqlQuery + " WHERE ais.[User] = @UserName";
            sSqlQuery = sSqlQuery + " GROUP BY ais.[User]";

            try
            {
                conn.Open();
                SqlCommand sqlQuery = new SqlCommand(sSqlQuery, conn);
                sqlQuery.Parameters.AddWithValue("@UserName", userName);
                sqlQuery.CommandType = System.Data.CommandType.Text;
                SqlDataReader sqlReader = sqlQuery.ExecuteReader();

                if (sqlReader.HasRows)
                {
                    sqlReader.Read();
                    // AVG ignores rows whose FinishDate is null. If every row is null, the value
                    // is DBNull, the conversion throws, and the catch returns 0.
                    iUserAveTime = Convert.ToInt32(sqlReader["AveDuration"]);
                    sqlReader.Close();
                }

                return iUserAveTime;
            }
            catch (Exception)
            {
                return 0;
            }
            finally
            {
                // Closing in finally releases the database connection whether the query succeeded
                // or not.
                conn.Close();
            }
        }

        /// <summary>
        /// The best average starts at maxTime, and a member wins only if strictly above minTime,
        /// below maxTime and below the current best. For example, with minTime 10, maxTime 600 and
        /// averages [0, 120, 90, 700], the member at 90 wins. Ties keep the earlier member.
        /// </summary>
        private string getRoleFastestUserHelper(string roleName, int minTime, int maxTime)
        {
            string _fastestUser = _serviceConfig["DefaultUser"].ToString();
            string[] _roleUsers = getRoleUserListHelper(roleName);
            int _userAveDuration = 0;
            int _fastestUserAveDuration = maxTime;

            if (_roleUsers != null)
            {
                for (int i = 0; i < _roleUsers.Length; i++)
                {
                    _userAveDuration = getUserAveTimeHelper(_roleUsers[i]);
                    if (_userAveDuration < _fastestUserAveDuration && _userAveDuration > minTime && _userAveDuration < maxTime)
                    {
                        _fastestUserAveDuration = _userAveDuration;
                        _fastestUser = _roleUsers[i];
                    }
                }
            }

            return _fastestUser;
        }

        private string getRoleSlowestUserHelper(string roleName, int minTime, int maxTime)
        {
            string _fastestUser = _serviceConfig["DefaultUser"].ToString();
            string[] _roleUsers = getRoleUserListHelper(roleName);
            int _userAveDuration = 0;
            // The best starts at minTime and must be beaten by a strictly greater average inside
            // the same window. With the example above, the member at 120 wins.
            int _fastestUserAveDuration = minTime;

            if (_roleUsers != null)
            {
                for (int i = 0; i < _roleUsers.Length; i++)
                {
                    _userAveDuration = getUserAveTimeHelper(_roleUsers[i]);
                    if (_userAveDuration > _fastestUserAveDuration && _userAveDuration > minTime && _userAveDuration < maxTime)
                    {
                        _fastestUserAveDuration = _userAveDuration;
                        _fastestUser = _roleUsers[i];
                    }
                }
            }

            return _fastestUser;
        }
        #endregion
    }
}
