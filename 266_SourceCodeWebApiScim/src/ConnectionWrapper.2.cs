/*
 * Forwards the Open and Dispose calls of IConnection to a wrapped BaseAPIConnection, so callers
 * can depend on the interface alone.
 */
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Web.Api.Scim.Interfaces;

namespace SourceCode.Web.Api.Scim
{
    public class ConnectionWrapper : IConnection
    {
        internal BaseAPIConnection Connection { get; set; }

        /// <summary>
        /// Leaves Connection null, so it must be set before Open or Dispose is called.
        /// </summary>
        public ConnectionWrapper()
        {

        }

        public ConnectionWrapper(BaseAPIConnection connection)
        {
            Connection = connection;
        }

        public void Dispose()
        {
            Connection.Dispose();
        }

        public void Open(string ConStr)
        {
            Connection.Open(ConStr);
        }
    }
}
