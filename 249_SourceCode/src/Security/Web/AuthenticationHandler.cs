using System;
using System.Security;
using System.Text;
using System.Web.Security;
using SourceCode.Security.Web.Properties;

namespace SourceCode.Security.Web
{
    /// <summary>
    /// Reads the credentials of an authentication header: its token is the password protected
    /// with the site's machine key (MachineKey.Protect, purpose TokenPurpose) in base64.
    /// </summary>
    public static class AuthenticationHandler
    {
        public const string TokenPurpose = "SourceCode.Security.Web.AuthenticationHeader";

        /// <summary>
        /// Gives the authentication header of the credentials: the password protected with the site's machine key, the
        /// token BuildCredentials reads back.
        /// </summary>
        public static AuthenticationHeader BuildToken(string userName, string password)
        {
            return new AuthenticationHeader { UserName = userName, Token = Convert.ToBase64String(MachineKey.Protect(Encoding.UTF8.GetBytes(password), TokenPurpose)) };
        }

        public static AuthenticationCredentials BuildCredentials(AuthenticationHeader header)
        {
            if (header == null)
                throw new ArgumentNullException("header", Resources.AuthenticationHeaderIsNull);
            if (header.UserName == null)
                throw new ArgumentNullException("header", Resources.AuthenticationHeaderUserNameIsNull);
            if (header.UserName.Length == 0)
                throw new ArgumentException(Resources.AuthenticationHeaderUserNameIsEmpty, "header");
            if (header.Token == null)
                throw new ArgumentNullException("header", Resources.AuthenticationHeaderTokenIsNull);
            if (header.Token.Length == 0)
                throw new ArgumentException(Resources.AuthenticationHeaderTokenIsEmpty, "header");

            byte[] password;
            try
            {
                password = MachineKey.Unprotect(Convert.FromBase64String(header.Token), TokenPurpose);
            }
            catch (Exception ex)
            {
                throw new SecurityException(Resources.SecurityGetCredentialsFailed, ex);
            }

            return new AuthenticationCredentials { UserName = header.UserName, Password = Encoding.UTF8.GetString(password) };
        }
    }
}
