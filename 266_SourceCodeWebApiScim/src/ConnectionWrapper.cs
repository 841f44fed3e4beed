using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Web.Api.Scim.Interfaces;

namespace SourceCode.Web.Api.Scim
{
    /// <summary>
    /// A wrapper around the hostserver connection class that suppresses or exposes certain members.
    /// </summary>
    /// <seealso cref="IConnection" />
    public class ConnectionWrapper : IConnection
    {
        /// <summary>
        /// This is null after the parameterless constructor. Open and Dispose dereference it
        /// directly, so it must be set before either is called.
        /// </summary>
        internal BaseAPIConnection Connection { get; set; }

        /// <summary>
        /// Creates a connection wrapper without an underlying connection.
        /// </summary>
        public ConnectionWrapper() { }

        /// <summary>
        /// Creates a connection wrapper around the specified <see cref="BaseAPIConnection"/>.
        /// </summary>
        public ConnectionWrapper(BaseAPIConnection connection)
        {
            Connection = connection;
        }

        /// <inheritdoc />
        public void Dispose()
        {
            Connection.Dispose();
        }

        /// <inheritdoc />
        public void Open(string ConStr)
        {
            Connection.Open(ConStr);
        }
    }
}
