/*
 * Asks the forms server to clear its translation caches, using the "HostServer" connection string
 * read once when the manager is constructed.
 */
using SourceCode.Forms.Management;
using System.Configuration;

namespace SourceCode.SmartObjects.Services.Translation.Cache
{
    public class FormsCacheManager : IFormsCacheManager
    {
        private readonly string _connectionString;

        public FormsCacheManager()
        {
            // If no "HostServer" entry is configured the indexer returns null, so construction
            // fails here rather than when a clear is requested.
            _connectionString = ConfigurationManager.ConnectionStrings["HostServer"].ConnectionString;
        }

        public void RequestFormCacheClear()
        {
            var manager = new FormsManager(_connectionString);
            manager.ClearTranslationCaches(true);
        }
    }
}
