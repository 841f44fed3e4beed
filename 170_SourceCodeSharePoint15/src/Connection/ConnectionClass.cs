//Extemded code to support Claims Base Authentication
using System;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.Hosting.Client.BaseAPI;
using System.Threading;
using System.Reflection;
using System.Security.Principal;
using SourceCode.SmartObjects.Client;

namespace SourceCode.SharePoint15.Connection
{
    /// <summary>
    /// Class for establishing a K2 API connection
    /// </summary>
    public static class ConnectionClass
    {
        /// <summary>
        /// Creates a SmartObject client server and opens its connection
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        /// <returns>The connected SmartObject client server</returns>
        public static SmartObjectClientServer GetSmartObjectClient(string connectionString)
        {
            // Each call builds a new client and leaves it connected, so the caller owns it and
            // should release it through Dispose.
            SourceCode.SmartObjects.Client.SmartObjectClientServer Client = new SmartObjectClientServer();

                //Connection to your K2

            Connect(Client, connectionString);
            
            return Client;

        }

        /// <summary>
        /// A claims identity on the current thread is checked before connecting. The connection
        /// object is created only when the API has none, so a repeated call opens the existing
        /// connection object again rather than making a new one.
        /// </summary>
        private static void Connect(SourceCode.Hosting.Client.BaseAPI.BaseAPI baseAPI, string connectionString)
        {
            if (IsClaims == true)
            {
                CheckClaimsToken();
            }
            if (baseAPI.Connection == null)
            {
                baseAPI.CreateConnection();
            }
            baseAPI.Connection.Open(connectionString);
        }

        /// <summary>
        /// Finds the IClaimsIdentity interface on the identity's runtime type by name through
        /// reflection, and reads its BootstrapToken property only when both the interface and the
        /// property exist.
        /// </summary>
        private static void CheckClaimsToken()
        {
            if (Thread.CurrentPrincipal != null && Thread.CurrentPrincipal.Identity != null)
            {
                Type identityType = Thread.CurrentPrincipal.Identity.GetType();
                Type claimsType = identityType.GetInterface("IClaimsIdentity");
                if (claimsType != null && claimsType.GetProperty("BootstrapToken") != null)
                {
                    var valueOfBootstrapToken = claimsType.GetProperty("BootstrapToken").GetValue(Thread.CurrentPrincipal.Identity, null);
                }
            }
        }

        /// <summary>
        /// Returns false when the thread has no principal or identity, so Connect then skips the
        /// claims token step.
        /// </summary>
        private static bool IsClaims
        {
            get
            {
                bool result = false;
                if (System.Threading.Thread.CurrentPrincipal != null &&
                    System.Threading.Thread.CurrentPrincipal.Identity != null)
                {
                    if (IsClaimsIdentity(System.Threading.Thread.CurrentPrincipal.Identity))
                    {
                        result = true;
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Example: an identity with AuthenticationType "federation" that is not a WindowsIdentity
        /// gives true, because case is ignored. A WindowsIdentity gives false whatever its type. A
        /// null identity throws.
        /// </summary>
        private static bool IsClaimsIdentity(System.Security.Principal.IIdentity identity)
        {
            if (identity == null)
                throw new ArgumentNullException("identity");

            return identity.AuthenticationType.Equals("Federation", StringComparison.OrdinalIgnoreCase) &&
                   !(identity is WindowsIdentity);
        }


        /// <summary>
        /// Disposes a K2 BaseAPI connection.
        /// </summary>
        /// <param name="baseAPI">The api.</param>
        public static void Dispose(BaseAPI baseAPI)
        {
            // A null API does nothing. Otherwise the connection is closed only if connected, then
            // disposed, and DeleteConnection runs even when the API had no connection.
            if (baseAPI != null)
            {
                if (baseAPI.Connection != null)
                {
                    if (baseAPI.Connection.IsConnected)
                    {
                        baseAPI.Connection.Close();
                    }
                    baseAPI.Connection.Dispose();
                }
                baseAPI.DeleteConnection();
            }
        }
    }
}
