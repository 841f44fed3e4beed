using System;
using System.Collections.Generic;
using System.Text;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Security.UserRoleManager.Management;
using System.Xml;
using System.Xml.XPath;
using System.IO;

namespace SourceCode.Security.UserRoleManager.Management
{
    /// <summary>
    /// This is the User and Role Manager Class Library,
    /// here you can add Roles and associate individual Users to that Role.
    /// </summary>
    public class UserRoleManager : BaseAPI
    {
        private const string SERVER_TYPE = "SourceCode.Security.UserRoleManager.Runtime.UserRoleManagerServer";

        /// <summary>
        /// Constructor for the UserRoleManager Class.
        /// </summary>
        public UserRoleManager()
        {
        }


        #region Create role methods

        /// <summary>
        /// This method creates a role for you to assign users to.
        /// </summary>
        /// <param name="role">Supply a role object.</param>
        public void CreateRole(Role role)
        {
            if (role == null)
            {
                throw new ArgumentNullException("role");
            }

            if (string.IsNullOrEmpty(role.Name))
            {
                throw new Exception(Properties.Resources.errorRoleNameMustBeSupplied);
            }

            // A role without an authorization guid is sent with a freshly generated one, so every
            // created role reaches the server with a non-empty guid. A role that already has a
            // guid keeps it.
            RemoteSessionCall(SERVER_TYPE, "CreateRole", role.Name, role.GetData(), (role.AuthorizationGuid.Equals(Guid.Empty)) ? Guid.NewGuid() : role.AuthorizationGuid);
        }

        /// <summary>
        /// Creates multiple roles at once.
        /// </summary>
        /// <param name="roles">The roles to create.</param>
        public void CreateRoles(Role[] roles)
        {
            // The roles are wrapped in one root element and sent in a single call. A null array
            // throws before any call is made. An empty array sends an empty roles element.
            StringBuilder strData = new StringBuilder();
            strData.Append("<roles>");
            foreach (Role role in roles)
                strData.Append(role.GetData());
            strData.Append("</roles>");

            RemoteSessionCall(SERVER_TYPE, "CreateRoles", strData.ToString());
        }
        #endregion


        /// <summary>
        /// Gets a Role object with the specified criteria.
        /// </summary>
        /// <param name="roleName">The role name to get.</param>
        /// <returns>A role object</returns>
        private Role GetRole(string roleName, string whereClase, string orderbyClause, string paramList, string paramNames, Dictionary<string, object> WhereParamters, int StartPage, Int32 maxRows)
        {
            return (Role)RemoteSessionCall(SERVER_TYPE, "GetRole", roleName, whereClase, orderbyClause, paramList, paramNames, WhereParamters, StartPage, maxRows);
        }


        /// <summary>
        /// Gets a Role object with the specified criteria.
        /// </summary>
        /// <param name="roleName">The role name to get.</param>
        /// <param name="filter">The criteria filter.</param>
        /// <returns>A role object</returns>
        public Role GetRole(string roleName, UserRoleCriteria.UserRoleCriteriaFilter filter)
        {
            // An empty where clause becomes the always-true "1=1", so the server query always
            // receives a valid predicate. BuildWhere also removes filters whose value is DBNull,
            // so the parameter list and names built below skip them.
            string whereClause = filter.BuildWhere();
            if (whereClause == String.Empty)
                whereClause = "1=1";
            string orderBy = "";
            bool isFirstPass = true;
            // The first OrderBy keeps its " ORDER BY " prefix and later ones have it trimmed by
            // AddQueryToCollection. Joining them with ", " gives a single clause, for example "
            // ORDER BY a ASC, b DESC".
            foreach (UserRoleCriteria.OrderBy ob in filter.OrderByCollection)
            {
                if (!isFirstPass)
                    orderBy += ", ";
                orderBy += ob.OrderString;
                isFirstPass = false;
            }

            // With no sort given, results are ordered by name, so paging stays deterministic.
            if (orderBy == String.Empty)
                orderBy = "ORDER BY [#includeTable].[name]";

            // Passing true leaves the first parameter declaration without a leading comma.
            string paramList = filter.buildParameterList(true);
            string paramNames = filter.buildParameterNames();

            Dictionary<string, object> whereParamters = filter.buildParameterDictionary();
            return GetRole(roleName, whereClause, orderBy, paramList, paramNames, whereParamters, filter.PageIndex, filter.PageSize);

        }


        #region Get role methods

        /// <summary>
        /// Gets a role by specifying the full name of the role.
        /// </summary>
        /// <param name="roleName">The full name of the Role</param>
        /// <returns>Returns a <see cref="Role"/>.</returns>
        public Role GetRole(string roleName)
        {
            // An empty or null reply means the role was not found and is returned as null rather
            // than as an empty Role.
            string roleData = (string)RemoteSessionCall(SERVER_TYPE, "GetRole", roleName);

            if (!string.IsNullOrEmpty(roleData))
            {
                Role role = new Role();
                role.LoadData(roleData);

                return role;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Gets all roles in the system.
        /// </summary>
        /// <returns>An array of roles.</returns>
        public Role[] GetRoles()
        {
            return GetRoles(string.Empty);
        }

        /// <summary>
        /// Gets all the roles in the system by name.
        /// </summary>
        /// <param name="roleNames">The names of the roles to get.</param>
        /// <returns>An array of roles.</returns>
        public Role[] GetRoles(string[] roleNames)
        {
            string resultString = string.Empty;
            // The array is wrapped in an object array so it travels as one argument and is not
            // spread across the params list.
            resultString = (string)RemoteSessionCall(SERVER_TYPE, "GetRoles", new object[] { roleNames });
            // Like the other GetRoles overloads, an empty reply returns null, not an empty array,
            // so callers must check for null.
            if (!string.IsNullOrEmpty(resultString))
            {
                return GetRoleArrayFromXml(resultString);
            }
            else
            {
                return null;
            }
        }
        

        /// <summary>
        /// Gets all the roles in the system.
        /// </summary>
        /// <param name="searchableName">This param is used to search roles on the Name property</param>
        /// <returns>An array of roles.</returns>
        public Role[] GetRoles(string searchableName)
        {

            return GetRoles(searchableName, 0, 0);
        }

        /// <summary>
        /// Gets all the roles in the system.
        /// </summary>
        /// <param name="pageNumber">The current page number.</param>
        /// <param name="pageSize">The amount of records per page.</param>
        /// <returns>An array of roles.</returns>
        public Role[] GetRoles(int pageNumber, int pageSize)
        {
            return GetRoles(string.Empty, pageNumber, pageSize);
        }

        /// <summary>
        /// Gets all the roles in the system.
        /// </summary>
        /// <param name="searchableName">String value that you can search the name of a role</param>
        /// <param name="pageNumber">The current page number.</param>
        /// <param name="pageSize">The amount of records per page.</param>
        /// <returns>An array of roles.</returns>
        public Role[] GetRoles(string searchableName, int pageNumber, int pageSize)
        {
            string resultString = string.Empty;

            if (searchableName == null)
                searchableName = string.Empty;

            object[] paramList = null;
            // Paging is sent only when both values are non-zero. If either is zero, the server
            // receives the name alone and returns every match.
            if (pageNumber != 0 && pageSize != 0)
            {
                paramList = new object[] { searchableName, pageNumber, pageSize };
            }
            else
            {
                paramList = new object[] { searchableName };
            }

            resultString = (string)RemoteSessionCall(SERVER_TYPE, "GetRoles", paramList);

            if (!string.IsNullOrEmpty(resultString))
            {
                return GetRoleArrayFromXml(resultString);
            }
            else
            {
                return null;
            }
        }


        /// <summary>
        /// Gets all the role names in the system.
        /// </summary>
        /// <returns>An array of role names.</returns>
        public string[] GetRoleNameList()
        {
            return (string[])RemoteSessionCall(SERVER_TYPE, "GetRoleNameList", (object[])null);
        }
        #endregion


        #region Update role methods

        /// <summary>
        /// Updates properties on a <see cref="Role"/>.
        /// </summary>
        /// <param name="role">The Role to update with updated proeprties.</param>
        public void UpdateRole(Role role)
        {
            if (role == null)
            {
                throw new ArgumentNullException("role");
            }

            if (string.IsNullOrEmpty(role.Name))
            {
                throw new Exception(Properties.Resources.errorRoleNameMustBeSupplied);
            }

            // Updates are keyed by the role guid, so the role's Guid must identify an existing
            // role.
            RemoteSessionCall(SERVER_TYPE, "UpdateRole", role.Guid, role.Name, role.GetData());
        }



        /// <summary>
        /// Updates Multiple roles at once.
        /// </summary>
        /// <param name="roles">The roles to update.</param>
        public void UpdateRoles(Role[] roles)
        {
            // The roles are batched the same way as CreateRoles: one root element wraps each
            // role's data.
            StringBuilder strData = new StringBuilder();
            strData.Append("<roles>");
            foreach (Role role in roles)
                strData.Append(role.GetData());
            strData.Append("</roles>");

            RemoteSessionCall(SERVER_TYPE, "UpdateRoles", strData.ToString());
        }
        #endregion


        #region Delete role methods

        /// <summary>
        /// Deletes a role.
        /// </summary>
        /// <param name="roleGuid">The Guid of the role to delete.</param>
        /// <param name="roleName">The name of the role to delete.</param>
        public void DeleteRole(Guid roleGuid, string roleName)
        {
            RemoteSessionCall(SERVER_TYPE, "DeleteRole", roleGuid, roleName);
        }

        /// <summary>
        /// Deletes multiple roles at once.
        /// </summary>
        /// <param name="roleNames">The roles to delete, the Guids are the keys, and the names are the values.</param>
        public void DeleteRoles(Dictionary<Guid, string> roleNames)
        {
            RemoteSessionCall(SERVER_TYPE, "DeleteRoles", roleNames);
        }
        #endregion


        #region Role data methods

        /// <summary>
        /// Gets compressed role data as xml string.
        /// </summary>
        /// <param name="role">The role used to compress.</param>
        /// <returns>Xml string.</returns>
        public string GetRoleData(Role role)
        {
            return role.GetData();
        }

        /// <summary>
        /// Gets a role object from compressed xml data.
        /// </summary>
        /// <param name="roleData">Xml string.</param>
        public Role GetRoleObject(string roleData)
        {
            Role role = new Role();
            role.LoadData(roleData);
            return role;
        }
        #endregion


        #region Helper methods

        /// <summary>
        /// Parses a roles/role document into Role objects, one per role element, in document order.
        /// DTDs are prohibited and no resolver is set, so external entities are never fetched while
        /// parsing server output.
        /// </summary>
        private static Role[] GetRoleArrayFromXml(string resultString)
        {
            StringReader sr = null;
            try
            {
                sr = new StringReader(resultString);
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.DtdProcessing = DtdProcessing.Prohibit;
                settings.XmlResolver = null;
                XPathDocument xpd = new XPathDocument(XmlReader.Create(sr, settings));
                XPathNavigator nav = xpd.CreateNavigator();

                // select roles
                XPathNodeIterator xni = nav.Select("roles/role");

                // create role array
                Role[] roles = new Role[xni.Count];

                int i = 0;
                foreach (XPathNavigator node in xni)
                {
                    Role role = new Role();
                    // Each role is loaded from its own element's outer XML, the same form
                    // Role.GetData produces.
                    role.LoadData(node.OuterXml);
                    roles[i] = role;

                    i += 1;
                }

                return roles;
            }
            finally
            {
                if (sr != null)
                {
                    sr.Close();
                    sr.Dispose();
                }
            }
        }


        #endregion

        #region Identity

        public void ResolveIdentity(FQName fqn, IdentityType type, IdentitySection section)
        {
            RemoteSessionCall(SERVER_TYPE, "ResolveIdentity", fqn, type, section);
        }

        public void ExpireIdentities(IdentityExpireOptions options)
        {
            RemoteSessionCall(SERVER_TYPE, "ExpireIdentities", options);
        }
        #endregion

        /// <summary>
        /// Gets a role's rights for a specific class, using the class name.
        /// </summary>
        /// <param name="roleName">The name of the role.</param>
        /// <param name="className">The name of the class to check the rights against.</param>
        /// <returns>Returns a roles right. For list of available rights check: <see cref="Rights" /></returns>
        public long GetRoleClassRights(string roleName, string className)
        {
            return (long)RemoteSessionCall(SERVER_TYPE, "GetRoleClassRights", roleName, className);
        }

        /// <summary>
        /// Gets a role's rights for a specific class, using the class guid.
        /// </summary>
        /// <param name="roleName">The name of the role.</param>
        /// <param name="classID">The class guid to check the rights against.</param>
        /// <returns>Returns a roles right. For list of available rights check: <see cref="Rights" /></returns>
        public long GetRoleClassRights(string roleName, Guid classID)
        {
            return (long)RemoteSessionCall(SERVER_TYPE, "GetRoleClassRights", roleName, classID);
        }

        public bool IsAuthorized(string roleName, long rights)
        {
            // The server decides whether the role holds the given rights value.
            return (bool)RemoteSessionCall(SERVER_TYPE, "IsAuthorized", roleName, rights);
        }

    }
}
