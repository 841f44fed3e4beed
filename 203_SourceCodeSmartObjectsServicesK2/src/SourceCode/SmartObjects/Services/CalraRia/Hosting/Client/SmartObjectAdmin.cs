using System;
using System.Data;
using System.Linq;
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.Management;
using SourceCode.SmartObjects.Services.K2Management.Extensions;
using SourceCode.SmartObjects.Services.K2Management.Model.Cache;

namespace SourceCode.SmartObjects.Services.K2Management.Hosting.Client
{
    /// <summary>
    /// One administrator entry, either a user or a group, with its publish and delete rights on
    /// SmartObjects. It is moved to and from the DataTable shape used by the mapping calls.
    /// </summary>
    public class SmartObjectAdmin
    {
        #region Constants

        /// <summary>
        /// The Application and Domain names are static for SmartObjects
        /// </summary>
        public const string Application = "SmartObjects", Domain = "SmartObjects";

        /// <summary>
        /// These column names must match what the server mapping tables expect. Renaming them
        /// breaks both reading and writing.
        /// </summary>
        private const string _deleteSmartObject = "delete";
        private const string _publishSmartObject = "publish";
        private const string _usersGroups = "UsersGroups";

        #endregion Constants

        /// <summary>
        /// Gets or sets a value indicating whether to [delete smart object].
        /// </summary>
        /// <value><c>true</c> if [delete smart object]; otherwise, <c>false</c>.</value>
        public bool DeleteSmartObject { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the display name.
        /// </summary>
        /// <value>The display name.</value>
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to [publish smart object].
        /// </summary>
        /// <value><c>true</c> if [publish smart object]; otherwise, <c>false</c>.</value>
        public bool PublishSmartObject { get; set; }

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>The type.</value>
        public string Type { get; set; }

        /// <summary>
        /// Converts the specified user groups.
        /// </summary>
        /// <param name="UserGroups">The user groups.</param>
        /// <returns>IEnumerable{SmartObjectAdmin}.</returns>
        internal static IEnumerable<SmartObjectAdmin> Convert(SourceCode.SmartObjects.Services.K2Management.Security.UserRoleManager.Client.UserGroup[] UserGroups, UserRoleManagerCache userRoleManagerCache)
        {
            foreach (var usergroup in UserGroups)
            {
                // The FQN becomes Name. This is the key later used for display-name lookups.
                var smartObjectAdmin = new SmartObjectAdmin() { Name = usergroup.FQN, Type = usergroup.Type };
                smartObjectAdmin.DisplayName = userRoleManagerCache.GetUserGroupDisplayName(smartObjectAdmin.Name);
                yield return smartObjectAdmin;
            }
        }

        /// <summary>
        /// Converts the specified data row.
        /// </summary>
        /// <param name="dataRow">The data row.</param>
        /// <param name="type">The type.</param>
        /// <returns><see cref="SmartObjectAdmin"/>.</returns>
        internal static SmartObjectAdmin Convert(DataRow dataRow, string type)
        {
            // The publish and delete columns must already be non-null and convertible.
            // GetEnumerable normalises them first, and a DBNull here would make Convert.ToBoolean
            // throw.
            return new SmartObjectAdmin()
            {
                Name = dataRow[_usersGroups] as string,
                PublishSmartObject = System.Convert.ToBoolean(dataRow[_publishSmartObject]),
                DeleteSmartObject = System.Convert.ToBoolean(dataRow[_deleteSmartObject]),
                Type = type
            };
        }

        #region Table Handling

        /// <summary>
        /// Gets the data table schema.
        /// </summary>
        /// <returns>
        /// A <see cref="System.Data.DataTable" />.
        /// </returns>
        internal static System.Data.DataTable GetDataTable()
        {
            // The same empty schema serves as the buffer for loading mappings and as the base for
            // the tables being saved.
            return new DataTable
            {
                Columns =
                {
                    {_usersGroups, typeof (string)},
                    {_publishSmartObject, typeof (bool)},
                    {_deleteSmartObject, typeof (bool)}
                }
            };
        }

        internal static DataTable GetDataTable(SmartObjectAdmin[] values, string type, bool delete = false)
        {
            var dataTable = GetDataTable();
            // loop through the rows
            foreach (var value in values.EmptyIfNull())
            {
                // Rows of the other type are skipped, so each call builds a table holding only
                // users or only groups.
                if (value.Type != type) continue;
                var row = dataTable.NewRow();
                row[_usersGroups] = value.Name;
                // With delete set, the row is still sent but with both rights false, which clears
                // them rather than dropping the row.
                row[_publishSmartObject] = !delete && value.PublishSmartObject;
                row[_deleteSmartObject] = !delete && value.DeleteSmartObject;
                dataTable.Rows.Add(row);
            }
            return dataTable;
        }

        /// <summary>
        /// Gets the enumerable.
        /// </summary>
        /// <param name="dataTable">The data table.</param>
        /// <param name="type">The type.</param>
        /// <returns>IEnumerable{SmartObjectAdmin}.</returns>
        internal static IEnumerable<SmartObjectAdmin> GetEnumerable(DataTable dataTable, string type)
        {
            // normalise the bit values from the database
            dataTable.ReplaceValues(false, true);

            // return the enumerable object
            foreach (DataRow row in dataTable.Rows)
            {
                // This is lazy. The rows are converted only when the caller enumerates, after
                // ReplaceValues has run on first enumeration.
                yield return Convert(row, type);
            }
        }

        #endregion
    }
}
