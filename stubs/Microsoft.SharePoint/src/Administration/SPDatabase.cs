// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
namespace Microsoft.SharePoint.Administration
{
    /// <summary>
    /// A SQL Server database of the farm, by its connection string.
    /// </summary>
    public class SPDatabase : SPPersistedObject
    {
        public SPDatabase(string name, string databaseConnectionString)
            : base(name, null)
        {
            DatabaseConnectionString = databaseConnectionString;
        }

        public string DatabaseConnectionString { get; private set; }

        /// <summary>
        /// The kind of database, such as "Content Database".
        /// </summary>
        public string TypeName { get; set; }

        /// <summary>
        /// Whether the database has been made on its server.
        /// </summary>
        public bool Exists { get; set; }
    }
}
