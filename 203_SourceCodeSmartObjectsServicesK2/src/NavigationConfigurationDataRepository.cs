/*
 * Maps navigation configuration rows, read and written through stored procedures in the Workspace
 * schema, to and from NavigationConfigurationData objects. List, Load, Save and Delete each build
 * a flat array of alternating parameter names and values and hand it to the base class helpers,
 * which open a new Dac for every call. Both reads use the same select procedure and share
 * PopulateResultList as the row mapper; Load just sends the ID alone. Apart from the connection
 * string name, no state is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace SourceCode.SmartObjects.Services.K2Management
{
    using K2Management.Extensions;

    /// <summary>
    /// Data layer related to the Web Designer collection: NavigationConfigurationDataCollection
    /// </summary>
    public class NavigationConfigurationData
    {
        /// <summary>
        /// Every property is nullable, so a filter passed to List can leave fields unset; TypeName
        /// is filled when reading but is not among the values Save sends.
        /// </summary>
        public Guid? ID { get; set; }
        public Guid? TypeID { get; set; }
        public string TypeName { get; set; }
        public Guid? WorkspaceID { get; set; }
        public string UserFqn { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// Data layer related to the Web Designer collection: NavigationConfigurationDataCollection
    /// </summary>
    public class NavigationConfigurationDataRepository : DataRepositoryBase, INavigationConfigurationDataRepository
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NavigationConfigurationDataRepository" /> class.
        /// </summary>
        /// <param name="connectionStringName">Name of the connection string.</param>
        public NavigationConfigurationDataRepository(string connectionStringName)
            : base(connectionStringName)
        { }

        /// <summary>
        /// Populates the result list.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <exception cref="System.ArgumentNullException">reader</exception>
        private static List<NavigationConfigurationData> PopulateResultList(IDataReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            var items = new List<NavigationConfigurationData>();

            // Column positions are resolved once, before the loop; GetOrdinal throws if the result
            // set lacks a named column, so a missing column fails here before any row is read. The
            // column is "UserFQN" while the property is UserFqn.
            int idPos = reader.GetOrdinal("ID");
            int typeIdPos = reader.GetOrdinal("TypeID");
            int typeNamePos = reader.GetOrdinal("TypeName");
            int scopeIdPos = reader.GetOrdinal("WorkspaceID");
            int fqnPos = reader.GetOrdinal("UserFQN");
            int configDataPos = reader.GetOrdinal("Value");

            // When the procedure returns no rows the loop never runs and an empty list, not null,
            // comes back.
            while (reader.Read())
            {
                var item = new NavigationConfigurationData();
                item.ID = reader.GetGuidOrNull(idPos);
                item.TypeID = reader.GetGuidOrNull(typeIdPos);
                item.TypeName = reader.GetStringOrDefault(typeNamePos);
                item.WorkspaceID = reader.GetGuidOrNull(scopeIdPos);
                item.UserFqn = reader.GetStringOrDefault(fqnPos);
                item.Value = reader.GetStringOrDefault(configDataPos);
                items.Add(item);
            }

            return items;
        }

        /// <summary>
        /// Lists the specified filter.
        /// </summary>
        /// <param name="filter">The filter.</param>
        public IList<NavigationConfigurationData> List(NavigationConfigurationData filter)
        {
            object[] parameters = null;

            if (filter != null)
            {
                // Names and values alternate, so this array has twelve elements and each name must
                // sit directly before its value; filter properties that are null are still sent,
                // with null as their value.
                parameters = new object[]{
                    "ID", filter.ID,
                    "TypeID", filter.TypeID,
                    "TypeName", filter.TypeName,
                    "WorkspaceID", filter.WorkspaceID,
                    "UserFQN", filter.UserFqn,
                    "Value", filter.Value
                };
            }
            else
            {
                // A null filter sends no parameters at all rather than six names with null values.
                parameters = new object[0];
            }

            return ExecuteReader<NavigationConfigurationData>("[Workspace].[NavigationConfigurationDataSelect]", PopulateResultList, parameters);
        }

        /// <summary>
        /// Loads the specified id.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <exception cref="System.ArgumentOutOfRangeException">id</exception>
        public NavigationConfigurationData Load(Guid id)
        {
            // Guid.Empty is refused before any database call is made.
            if (id.Equals(Guid.Empty))
            {
                throw new ArgumentOutOfRangeException("id");
            }

            // This is the same select procedure that List uses, given only the ID; if several rows
            // match, only the first is kept, and no rows gives null.
            var result = ExecuteReader<NavigationConfigurationData>("[Workspace].[NavigationConfigurationDataSelect]", PopulateResultList, "ID", id);

            if (result?.Count > 0)
            {
                return result[0];
            }

            return null;
        }

        /// <summary>
        /// Saves the specified navigation configuration data.
        /// </summary>
        /// <param name="navigationConfigurationData">The navigation configuration data.</param>
        /// <exception cref="System.ArgumentNullException">navigationConfigurationData</exception>
        public Guid Save(NavigationConfigurationData navigationConfigurationData)
        {
            if (navigationConfigurationData == null)
            {
                throw new ArgumentNullException("navigationConfigurationData");
            }

            // A missing or empty ID is replaced with a new Guid written back into the caller's
            // object, so the caller's instance holds that ID once Save returns.
            if (navigationConfigurationData.ID == null || navigationConfigurationData.ID == Guid.Empty)
            {
                navigationConfigurationData.ID = Guid.NewGuid();
            }

            // Five name/value pairs (ten elements) are sent; TypeName is left out here, unlike in
            // List.
            object[] parameters = new object[]{
                "ID", navigationConfigurationData.ID,
                "TypeID", navigationConfigurationData.TypeID,
                "WorkspaceID", navigationConfigurationData.WorkspaceID,
                "UserFQN", navigationConfigurationData.UserFqn,
                "Value", navigationConfigurationData.Value
            };

            // The scalar the update procedure returns is cast straight to Guid and becomes the
            // method's result.
            return ExecuteScalar<Guid>("[Workspace].[NavigationConfigurationDataUpdate]", parameters);
        }

        /// <summary>
        /// Deletes the specified id.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <exception cref="System.ArgumentOutOfRangeException">id</exception>
        public void Delete(Guid id)
        {
            // As in Load, an empty ID throws before the delete procedure is called.
            if (id.Equals(Guid.Empty))
            {
                throw new ArgumentOutOfRangeException("id");
            }

            ExecuteNonQuery("[Workspace].[NavigationConfigurationDataDelete]", "ID", id);
        }
    }
}
