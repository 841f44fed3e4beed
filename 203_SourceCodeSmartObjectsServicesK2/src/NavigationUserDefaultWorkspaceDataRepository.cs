namespace SourceCode.SmartObjects.Services.K2Management
{
    using K2Management.Extensions;

    using System;
    using System.Collections.Generic;
    using System.Data;

    /// <summary>
    /// Data layer related to the Web Designer collection: NavigationUserDefaultWorkspaceDataCollection
    /// </summary>
    public class NavigationUserDefaultWorkspaceData
    {
        /// <summary>
        /// These are non-nullable and filled with GetBoolean and GetGuid, which throw on a database
        /// null.
        /// </summary>
        public bool IsUserDefault { get; set; }
        public Guid DefaultWorkspaceID { get; set; }
    }

    /// <summary>
    /// Data layer related to the Web Designer collection: NavigationUserDefaultWorkspaceDataCollection
    /// </summary>
    public class NavigationUserDefaultWorkspaceDataRepository : DataRepositoryBase, INavigationUserDefaultWorkspaceDataRepository
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NavigationUserDefaultWorkspaceDataRepository" /> class.
        /// </summary>
        /// <param name="connectionStringName">Name of the connection string.</param>
        public NavigationUserDefaultWorkspaceDataRepository(string connectionStringName)
            : base(connectionStringName)
        { }

        /// <summary>
        /// Gets the user default workspace ID.
        /// </summary>
        /// <param name="fqn">The FQN.</param>
        /// <exception cref="System.ArgumentNullException">fqn</exception>
        public NavigationUserDefaultWorkspaceData GetUserDefaultWorkspaceID(string fqn)
        {
            // An empty string also throws ArgumentNullException. A whitespace-only name passes.
            if (string.IsNullOrEmpty(fqn))
            {
                throw new ArgumentNullException("fqn");
            }

            var result = ExecuteReader<NavigationUserDefaultWorkspaceData>("[Workspace].[NavigationUserDefaultWorkspaceIDSelect]", PopulateResultList, "FQN", fqn);

            // Only the first row is used. The result is null when the user has no row.
            if (result?.Count > 0)
            {
                return result[0];
            }

            return null;
        }

        /// <summary>
        /// Sets the user default workspace ID.
        /// </summary>
        /// <param name="fqn">The FQN.</param>
        /// <param name="workspaceID">The workspace ID.</param>
        /// <exception cref="System.ArgumentNullException">fqn</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">fqn</exception>
        public void SetUserDefaultWorkspaceID(string fqn, Guid workspaceID)
        {
            if (string.IsNullOrEmpty(fqn))
            {
                throw new ArgumentNullException("fqn");
            }

            // An empty workspace ID is rejected before the procedure is called.
            if (workspaceID.Equals(Guid.Empty))
            {
                throw new ArgumentOutOfRangeException("fqn");
            }

            // Parameters alternate name and value: FQN, then DefaultWorkspaceID.
            ExecuteNonQuery("[Workspace].[NavigationUserDefaultWorkspaceIDSet]", "FQN", fqn, "DefaultWorkspaceID", workspaceID);
        }

        /// <summary>
        /// Deletes the user default workspace.
        /// </summary>
        /// <param name="fqn">The FQN.</param>
        /// <exception cref="System.ArgumentNullException">fqn</exception>
        public void DeleteUserDefaultWorkspace(string fqn)
        {
            // An empty string throws too. A whitespace-only name passes.
            if (string.IsNullOrEmpty(fqn))
            {
                throw new ArgumentNullException("fqn");
            }

            ExecuteNonQuery("[Workspace].[NavigationUserDefaultWorkspaceDelete]", "FQN", fqn);
        }

        /// <summary>
        /// Populates the result list.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <exception cref="System.ArgumentNullException">reader</exception>
        private static List<NavigationUserDefaultWorkspaceData> PopulateResultList(IDataReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            var items = new List<NavigationUserDefaultWorkspaceData>();

            // Both ordinals are resolved before reading, so a missing column throws even with no
            // rows.
            int isUserDefaultPos = reader.GetOrdinal("IsUserDefault");
            int defaultWorkspaceIDPos = reader.GetOrdinal("DefaultWorkspaceID");

            while (reader.Read())
            {
                var item = new NavigationUserDefaultWorkspaceData();
                // A database null in either column throws here instead of yielding a default.
                item.IsUserDefault = reader.GetBoolean(isUserDefaultPos);
                item.DefaultWorkspaceID = reader.GetGuid(defaultWorkspaceIDPos);
                items.Add(item);
            }

            return items;
        }
    }
}
