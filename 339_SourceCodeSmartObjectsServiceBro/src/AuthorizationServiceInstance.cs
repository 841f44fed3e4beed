/*
 * Holds the authorization settings of one service instance, read from a DataTable with
 * Authorization, ApplicationName, SecurityProvider and Domain columns and exposed through
 * read-only properties.
 */
using System.Data;

namespace SourceCode.SmartObjects.ServiceBroker
{
    public class AuthorizationServiceInstance
    {
        private string _applicationName;

        private bool _authorization;

        private string _domain;

        private string _securityProvider;

        public string ApplicationName => _applicationName;

        public bool Authorization => _authorization;

        public string Domain => _domain;

        public string SecurityProvider => _securityProvider;

        internal void ReadDataTable(DataTable dtMaps)
        {
            // Every row overwrites all four fields, so the last row wins and an empty table leaves
            // the defaults. Authorization must hold a boolean, or the cast throws.
            foreach (DataRow dr in dtMaps.Rows)
            {
                _authorization = (bool)dr["Authorization"];
                _applicationName = dr["ApplicationName"].ToString();
                _securityProvider = dr["SecurityProvider"].ToString();
                _domain = dr["Domain"].ToString();
            }
        }
    }
}
