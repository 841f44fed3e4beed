using SourceCode.Forms.Controls.Web.Utilities;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Web.Api.Scim.Interfaces;

namespace SourceCode.Web.Api.Scim.DataContext
{
    /// <summary>
    /// Factory to obtain Connection object to be wrapped and returned.
    /// </summary>
    public class ScimConnectionFactory : IConnectionFactory
    {
        /// <summary>
        /// Each call wraps the user role manager client's connection. The cast requires that client
        /// to be a BaseAPI.
        /// </summary>
        public IConnection GetConnection()
        {
            return new ConnectionWrapper(((BaseAPI)ConnectionClass.GetUserRoleManagerClient()).Connection);
        }
    }
}
