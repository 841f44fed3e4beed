/*
 * Authenticates a caller by validating a signed JWT passed in extraData after a bearer prefix; the
 * password argument is ignored. IHostableType.Init must run first, because it stores the security
 * manager and logger that validation reads. ValidateToken loads a signing certificate and password
 * from host server configuration and checks the token's signature, lifetime, issuer and audience.
 * It then compares three claims against a configured value, the supplied user name and a fixed
 * audience. Group and user searches return empty collections, and the property queries return
 * fixed schemas.
 */
using Microsoft.IdentityModel.Tokens.JWT;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using SourceCode.Security.Providers.CloudElements.Resources;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IdentityModel.Tokens;
using System.Linq;
using System.Security.Claims;
using System.Security.Cryptography.X509Certificates;

namespace SourceCode.Security.Providers.CloudElements
{
    /// <summary>
    /// A SecurityProvider that allows a user to pass the JWT
    /// token returned from Cloud Elements as the password when challenged for
    /// credentials. The JWT token must have been signed with the same certificate
    /// configuretd on the CALRELIO server.
    /// </summary>
    public sealed class SecurityProvider : IHostableSecurityProvider
    {
        #region Member Variables

        /// <summary>
        /// Set in IHostableType.Init; ValidateToken reads every configuration value through it.
        /// </summary>
        private ISecurityManager _securityManager;
        private ILogger _logger;
        private IServiceMarshalling _serviceMarshalling;

        /// <summary>
        /// Used as the log source for the debug message written in IHostableType.Init.
        /// </summary>
        internal const string MessageSource = @"Cloud Elements Security Provider";
        #endregion

        #region IAuthenticationProvider Members

        bool IAuthenticationProvider.AuthenticateUser(string userName, string password, string extraData)
        {
            // With no extraData there is no token, so the caller is rejected before any
            // configuration is read.
            if (string.IsNullOrWhiteSpace(extraData))
            {
                return false;
            }

            // BearerValue "CE" gives the prefix "CE " with a trailing space. For example,
            // extraData "CE aaa.bbb.ccc" yields the token "aaa.bbb.ccc".
            string bearerPreFix = $"{Constants.BearerValue} ";

            if (!extraData.StartsWith(bearerPreFix))
            {
                return false;
            }

            // ValidateToken can throw instead of returning false, for example on an expired token
            // or a user name that is not a GUID, and the exception reaches the host.
            return ValidateToken(extraData.Substring(bearerPreFix.Length), userName);
        }

        void IAuthenticationProvider.Init(string label, string authInit)
        {
        }

        string IAuthenticationProvider.Login(string connectionString)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Vaidate the JWT token
        /// </summary>
        /// <param name="tokenString">JWT token to validate</param>
        /// <param name="username">Username</param>
        private bool ValidateToken(string tokenString, string username)
        {
            byte[] X509CertificatePrivate = null;
            string X509Password = null;
            X509Certificate2 cert = null;
            bool Success = false;

            JWTSecurityTokenHandler passiveJWTMessageHandler = new JWTSecurityTokenHandler();

            try
            {
                // The certificate is stored as Base64 text; malformed text makes FromBase64String
                // throw, and the catch below logs and rethrows.
                X509CertificatePrivate = Convert.FromBase64String(_securityManager.GetHostServerConfigurationValue(Constants.SigningCertificateTokenName));
                X509Password = _securityManager.GetHostServerConfigurationValue(Constants.SigningPasswordTokenName);

                // The certificate is built only when both the bytes and the password are present;
                // otherwise cert stays null.
                if (X509CertificatePrivate != null && X509CertificatePrivate.Length != 0 && !string.IsNullOrEmpty(X509Password))
                {
                    cert = new X509Certificate2(X509CertificatePrivate, X509Password, X509KeyStorageFlags.Exportable);
                }

                string ValueToValidate = _securityManager.GetHostServerConfigurationValue(Constants.ValueToValidateTokenName);
                // The expected issuer is the fixed issuer id, then "@", then the configured value.
                // For a configured value "env1" this is "<issuer id>@env1".
                string ValueToEncrypt = $"{Constants.TokenIssuerName}@{_securityManager.GetHostServerConfigurationValue(Constants.ValueToEncryptTokenName)}";

                // A missing configured value is reported by throwing rather than by returning
                // false, so it is logged as an error.
                if (string.IsNullOrWhiteSpace(ValueToValidate))
                {
                    throw new Exception(Resources.Resources.FailedToRetrieveAuthData);
                }

                // Expiry, not-before, issuer, the site-name audience and the certificate signature
                // are all checked by the handler.
                var validationParameters = new TokenValidationParameters
                {
                    ValidateExpiration = true,
                    ValidateNotBefore = true,
                    ValidateIssuer = true,
                    ValidIssuer = ValueToEncrypt,
                    AllowedAudience = _securityManager.GetHostServerConfigurationValue(Constants.SiteNameTokenName),
                    SigningToken = new X509SecurityToken(cert)
                };

                // The handler throws on any failed check, so these failures are not turned into a
                // false result.
                var tokenPrincipal = passiveJWTMessageHandler.ValidateToken(tokenString, validationParameters);

                // SingleOrDefault returns null when a claim is absent but throws when it appears
                // twice, so duplicate claims raise an error instead of a rejection.
                var ValueFromToken = tokenPrincipal.Claims.Where(c => c.Type == Constants.ValueToValidateTokenName).Select(c => c.Value).SingleOrDefault();
                var UsernameInToken = tokenPrincipal.Claims.Where(c => c.Type == "unique_name").Select(c => c.Value).SingleOrDefault();
                var Audience = tokenPrincipal.Claims.Where(c => c.Type == Constants.AudienceClaimName).Select(c => c.Value).SingleOrDefault();

                // A missing claim is a plain rejection with nothing logged; the finally block
                // still releases the certificate.
                if (ValueFromToken == null || UsernameInToken == null || Audience == null)
                {
                    return false;
                }

                // Both user names must parse as GUIDs and are compared as Guid values. For
                // example, "{0A...}" and "0a..." match despite braces and case, while a non-GUID
                // name throws FormatException.
                Success = ValueFromToken == ValueToValidate && Guid.Parse(username).Equals(Guid.Parse(UsernameInToken)) && Audience == Constants.Audience;
            }
            catch (Exception ex)
            {
                // The exception is logged under the type name plus ".GetAuthData" with id 1.
                _logger.LogExceptionMsg(GetType().ToString() + ".GetAuthData", 1L, new string[] { ex.Message }, ex);

                // A bare throw keeps the original stack trace for the host.
                throw;
            }
            finally
            {
                // This runs on every exit path, including both returns and exceptions.
                if (cert != null)
                {
                    cert.Reset();
                }
            }

            return Success;
        }

        #endregion

        #region IRoleProvider Members

        IGroupCollection IRoleProvider.FindGroups(string userName, IDictionary<string, object> properties)
        {
            // Empty results mean this provider reports no group membership for any user.
            return new GroupCollection();
        }

        IGroupCollection IRoleProvider.FindGroups(string userName, IDictionary<string, object> properties, string extraData)
        {
            return new GroupCollection();
        }

        IUserCollection IRoleProvider.FindUsers(string groupName, IDictionary<string, object> properties)
        {
            return new UserCollection();
        }

        IUserCollection IRoleProvider.FindUsers(string groupName, IDictionary<string, object> properties, string extraData)
        {
            return new UserCollection();
        }

        string IRoleProvider.FormatItemName(string name)
        {
            return name;
        }

        IGroup IRoleProvider.GetGroup(string name)
        {
            throw new NotImplementedException();
        }

        IGroup IRoleProvider.GetGroup(string name, string extraData)
        {
            throw new NotImplementedException();
        }

        IUser IRoleProvider.GetUser(string name)
        {
            throw new NotImplementedException();
        }

        IUser IRoleProvider.GetUser(string name, string extraData)
        {
            throw new NotImplementedException();
        }

        void IRoleProvider.Init(string label, string roleInit)
        {
        }

        string IRoleProvider.Login(string connectionString)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The keys match the Properties entries filled by the Group constructor.
        /// </summary>
        Dictionary<string, string> IRoleProvider.QueryGroupProperties()
        {
            return new Dictionary<string, string>() {
                { "Name", "System.String" },
                { "Description", "System.String" }
            };
        }

        /// <summary>
        /// The first four keys match the Properties entries filled by the User constructor.
        /// </summary>
        Dictionary<string, string> IRoleProvider.QueryUserProperties()
        {
            return new Dictionary<string, string>() {
                { "Name", "System.String" },
                { "Description", "System.String" },
                { "Email", "System.String" },
                { "Manager", "System.String" },
                { "AdditionalCustomProperties", "String.Empty" }
            };
        }

        ArrayList IRoleProvider.ResolveQueue(string data)
        {
            return null;
        }

        #endregion

        #region IHostableSecurityProvider Members

        bool IHostableSecurityProvider.RequiresAuthentication()
        {
            // Returning false tells the host that this provider needs no separate login of its
            // own.
            return false;
        }

        #endregion

        #region IHostableType Members

        /// <summary>
        /// This must run before AuthenticateUser, since ValidateToken depends on _securityManager
        /// and _logger being set here.
        /// </summary>
        void IHostableType.Init(IServiceMarshalling ServiceMarshalling, IServerMarshaling ServerMarshaling)
        {
            _serviceMarshalling = ServiceMarshalling;
            _securityManager = ServerMarshaling.GetSecurityManagerContext();
            _logger = (ILogger)ServiceMarshalling.GetHostedService(typeof(ILogger));
            _logger.LogDebugMessage(MessageSource, "IHostableType.Init()");
        }

        void IHostableType.Unload()
        {
        }
        #endregion
    }
}
