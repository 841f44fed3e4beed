using SourceCode.Hosting.Client.BaseAPI;

namespace SourceCode.SmartObjects.Services.K2Management.Extensions
{
    /// <summary>
    /// Extensions to the <see cref="SourceCode.Hosting.Client.BaseAPI.BaseAPIConnection"/> class.
    /// </summary>
    internal static class BaseAPIConnectionExtensions
    {
        /// <summary>
        /// Impersonates to the session user specified by the <paramref name="brokerBase"/>.
        /// </summary>
        /// <param name="connection">The <see cref="BaseAPIConnection"/> object.</param>
        /// <param name="brokerBase">The <see cref="BrokerBase"/> object.</param>
        internal static void ImpersonateSessionUser(this BaseAPIConnection connection, BrokerBase brokerBase)
        {
            connection.ThrowIfNull(nameof(connection));
            brokerBase.ThrowIfNull(nameof(brokerBase));

            try
            {
                // The session cookie is read by reflection from a property named "SessionCookie";
                // with no cookie, nothing is impersonated.
                var sessionCookie = connection.GetPropertyValue("SessionCookie") as string;

                if (string.IsNullOrEmpty(sessionCookie))
                {
                    return;
                }

                var hostSession = brokerBase.SessionManager.GetActiveSession(sessionCookie);
                // Impersonation is skipped when the session owner's FQN already matches the broker
                // user, compared case-insensitively; a null at any link makes the comparison fail.
                if (System.String.Equals(brokerBase.UserName, hostSession?.Owner?.PrimaryCredential?.FullyQualifiedName?.FQN, System.StringComparison.OrdinalIgnoreCase))
                {
                    // impersonation not needed.
                    return;
                }

                //Only impersonate if we are trusted:
                var scBuilder = new SCConnectionStringBuilder(brokerBase.SessionConnectionString);
                // Impersonation is only done on an integrated connection that has no password.
                if (!scBuilder.Integrated || !string.IsNullOrEmpty(scBuilder.Password))
                {
                    return;
                }

                K2ManagementServerBase.SecurityManager.ImpersonateSessionUserByName(sessionCookie, brokerBase.UserName, SourceCode.Hosting.Server.Interfaces.ImpersonationType.Domain, true);
            }
            catch
            {
                // On any failure the connection is disposed before the exception is rethrown, so
                // the caller must not use it afterwards.
                connection?.Dispose();

                throw;
            }
        }
    }
}
