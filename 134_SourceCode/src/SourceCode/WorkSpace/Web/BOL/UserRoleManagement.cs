/*
 * Wraps a UserRoleManager connection to a host server and reads a role's members into a DataTable
 * for a grid. The constructor records the server and port, chooses integrated or non-integrated
 * authentication from the appSettings key "authenticationMode", and opens the connection at once;
 * the explicit Dispose closes it. Callers convert a CriteriaFilter with CreateRoleCriteriaFilter,
 * then pass the result to GetUserRoleDataTable, which fetches the role and hands row building to
 * UserRoleAccess.
 */
using System;
using System.Data;
using SourceCode.Security.UserRoleManager.Management;
using SourceCode.SmartObjects.Management;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.WorkSpace.Web.Filtering;
using CriteriaFilter = SourceCode.WorkSpace.Web.Filtering.CriteriaFilter;
using RegularFilter = SourceCode.WorkSpace.Web.Filtering.RegularFilter;
using SourceCode.WorkSpace.Web.BOL;
using SourceCode.Security.UserRoleManager.Management.UserRoleCriteria;
using System.Security.Principal;
using System.Web;
using System.Web.Configuration;

namespace SourceCode.WorkSpace.Web.BOL
{
    public class UserRoleManagement : IDisposable
    {
        private SourceCode.Security.UserRoleManager.Management.UserRoleManager _roleManager = null;
        /// <summary>
        /// Replaced on every GetUserRoleDataTable call on this instance.
        /// </summary>
        DataTable dt = null;

        private string hostServerName = string.Empty;
        private string hostServerPort = string.Empty;
        private bool _useIntegrated = false;

        public UserRoleManagement(string HostServerName, string HostServerPort)
        {
            hostServerPort = HostServerPort;
            hostServerName = HostServerName;

            // The comparison is exact and case-sensitive; any other value, or a missing key,
            // selects integrated authentication.
            if (WebConfigurationManager.AppSettings["authenticationMode"] == "Forms")
            {
                UseIntegrated = false;
            }
            else
            {
                UseIntegrated = true;
            }

            // UseIntegrated must already be set at this point, because OpenUserRoleManager uses it
            // to choose the connection string.
            OpenUserRoleManager();
        }

        #region Default Methods
        public bool UseIntegrated
        {
            get { return _useIntegrated; }
            set { _useIntegrated = value; }
        }

        /// <summary>
        /// This is an explicit interface implementation, so it runs only through an IDisposable
        /// reference or a using block. _roleManager exists only if OpenUserRoleManager had a
        /// non-empty server name and port.
        /// </summary>
        void System.IDisposable.Dispose()
        {
            _roleManager.Connection.Close();
            ConnectionClass.DisposeOfBaseApi(_roleManager);
        }

        #endregion

        #region Roll Manager
        /// <summary>
        /// A null qry returns a filter with its default settings. Otherwise the paging, name,
        /// default flag, each regular filter in order and an optional sort are copied onto the new
        /// filter.
        /// </summary>
        public UserRoleCriteriaFilter CreateRoleCriteriaFilter(CriteriaFilter qry, string SortColumn, string SortDirection)
        {
            UserRoleCriteriaFilter filter = new UserRoleCriteriaFilter();

            try
            {
                if (qry == null)
                {
                    return filter;
                }

                // A negative page index is clamped to 0, so the -2 or -5 that
                // TopQueryBuilder.SetQueryGrid can pass through starts at the first page.
                if (qry.PageIndex < 0)
                {
                    filter.PageIndex = 0;
                }
                else
                {
                    filter.PageIndex = qry.PageIndex;
                }

                filter.PageSize = qry.PageSize;
                filter.QueryName = qry.QueryName;
                filter.DefaultFilter = qry.DefaultFilter;

                foreach (RegularFilter filtr in qry.RegularFilterCollection)
                {
                    filter.BuildRegularQuery(filtr.ColumnName, filtr.Condition.ToString(), filtr.Comparison, filtr.ParameterValue);
                }

                if (SortColumn != string.Empty)
                {
                    filter.BuildOrderByQuery(SortColumn, SortDirection);
                }

            }
            catch (Exception ex)
            {
                throw new Exception("Could not Build Versions Query Object: " + ex.Message);
            }
            return filter;
        }

        private SourceCode.Security.UserRoleManager.Management.Role GetRole(string NameValue, UserRoleCriteriaFilter filter)
        {
            // A null name or a null filter gives a null role, and GetUserRoleDataTable then
            // returns a DataTable with no columns rather than the UserRoleAccess schema.
            if (filter != null && NameValue != null)
            {
                return _roleManager.GetRole(NameValue, filter);
            }

            return null;
        }

        public DataTable GetUserRoleDataTable(string RoleName, out int TotalPages, out string Description, out bool isDynamic, UserRoleCriteriaFilter filter, string TypeUser, string IncludeString, string ExcludeString, string TypeGroup)
        {
            // The out values start as defaults so callers get 0, empty and false when no role is
            // found.
            dt = new DataTable();
            TotalPages = 0;
            Description = string.Empty;
            isDynamic = false;
            try
            {
                SourceCode.Security.UserRoleManager.Management.Role r = GetRole(RoleName, filter);
                if (r != null)
                {
                    Description = r.Description;
                    isDynamic = r.IsDynamic;
                    TotalPages = r.TotalPages;

                    UserRoleAccess u = new UserRoleAccess(r, TypeUser, IncludeString, ExcludeString, TypeGroup);
                    dt = u.GetDataTable();
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one from GetRole or from UserRoleAccess, is rethrown with
                // only its message kept.
                throw new Exception("Failed to return Security Data Table: " + ex.Message);
            }
            return dt;
        }
        #endregion

        #region Private Methods

        private WindowsImpersonationContext Impersonate()
        {
            IIdentity hostUser = HttpContext.Current.User.Identity;
            // This cast throws InvalidCastException when the request identity is not a
            // WindowsIdentity, for example under forms authentication.
            WindowsIdentity identity = (WindowsIdentity)hostUser;
            return identity.Impersonate();
        }

        private void OpenUserRoleManager()
        {
            // With an empty server name or port nothing is created or opened, and _roleManager
            // stays null.
            if (hostServerName != string.Empty && hostServerPort != string.Empty)
            {
                string connectionString = string.Empty;
                // An existing manager is reused, so only the connection is created again.
                if (_roleManager == null) _roleManager = new SourceCode.Security.UserRoleManager.Management.UserRoleManager();

                _roleManager.CreateConnection();
                if (!_roleManager.Connection.IsConnected)
                {
                    if (!UseIntegrated)
                    {
                        // UInt32.Parse throws for a port such as "abc" or "-1".
                        connectionString = ConnectionClass.GetConnectionString(
                        hostServerName,
                        UInt32.Parse(hostServerPort));
                    }
                    else
                    {
                        // The third argument true requests the integrated form of the connection
                        // string.
                        connectionString =
                            ConnectionClass.GetConnectionString(
                            hostServerName,
                            UInt32.Parse(hostServerPort),
                            true);
                    }
                }

                _roleManager.Connection.Open(connectionString);
            }
        }

        #endregion
    }
}
