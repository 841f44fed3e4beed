/*
 * Copies the configuration's SQL connection string into a private field once, at construction.
 */
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.SharePoint.Common;
using System.Data.OleDb;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.Definition
{
    public partial class Describe
    {
        /// <summary>
        /// Holds an empty string until the constructor overwrites it.
        /// </summary>
        private string _connectionString = "";
        public Describe(Configuration config)
        {
            // Later changes to config.SQLConnString do not reach this field.
            _connectionString = config.SQLConnString;
        }
    }
}
