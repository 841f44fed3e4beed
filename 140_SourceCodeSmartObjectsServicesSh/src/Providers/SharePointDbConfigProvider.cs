using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using SourceCode.SmartObjects.Services.SharePoint.Providers.DataAccess;
using SourceCode.SmartObjects.Services.SharePoint.Providers.SPConfig;

namespace SourceCode.SmartObjects.Services.SharePoint.Providers
{
    /// <summary>
    /// A singleton class which accesses the SharePoint Broker setup db to retrieve configuration data
    /// </summary>
    public class SharePointDbConfigProvider
    {
        // ReSharper disable once InconsistentNaming
        private static volatile Lazy<SharePointDbConfigProvider> _singletonInstance =
            new Lazy<SharePointDbConfigProvider>(() => new SharePointDbConfigProvider());

        // ReSharper disable once InconsistentNaming
        private readonly string _hostServerConnectionString;

        /// <summary>
        /// Throws NullReferenceException on first use of Instance if the "HostserverDB" connection
        /// string is missing, and Lazy caches that exception for every later call.
        /// </summary>
        private SharePointDbConfigProvider()
        {
            _hostServerConnectionString = ConfigurationManager.ConnectionStrings["HostserverDB"].ConnectionString;
        }

        public static SharePointDbConfigProvider Instance
        {
            // Lazy gives thread-safe one-time creation by default.
            get { return _singletonInstance.Value; }
        }

        /// <summary>
        /// Gets the Excluded or Included SharePoint object names from the Broker setup database
        /// </summary>
        /// <param name="included"> True for Included and False for Excluded objects</param>
        /// <param name="configObjectType">The type of object types to retrieve</param>
        /// <param name="sharePointVersion">The SharePoint version for which inclusions or exclusions exist</param>
        public DataTable GetSharePointObjectInclusions(bool included, SPConfig.SharePointConfigObjectType configObjectType, SPConfig.SharePointVersion sharePointVersion)
        {
            // A new data-access object is created on each call; only the connection string is
            // shared.
            var sqlDbDataAccess = new SQLDbDataAccess(_hostServerConnectionString);

            var spIncludedParam = new SqlParameter("@Included", SqlDbType.Bit)
            {
                Value = included
            };

            var spInclusionTypeParam = new SqlParameter("@InclusionType", SqlDbType.NVarChar, 50)
            {
                Value = configObjectType.ToString()
            };

            var spInclusionVersionParam = new SqlParameter("@InclusionVersion", SqlDbType.NVarChar, 50)
            {
                Value = sharePointVersion == SharePointVersion.Version14 ? "14" : "15"
            };

            return sqlDbDataAccess.QueryStoredProcedure("Integration.GetSharePointObjectInclusions",
                new[]
                {
                    spIncludedParam, spInclusionTypeParam, spInclusionVersionParam
                });
        }
    }
}
