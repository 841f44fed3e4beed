/*
 * Logs only the UserName property of a user name and password credential; the password is never
 * read. The text has no trailing newline, and null input returns null.
 */
using System.ServiceModel.Security;
using System.Text;

namespace SourceCode.SmartObjects.Services.Endpoints.WCFService.Extensions
{
    public static class UserNamePasswordClientCredentialExtensions
    {
        #region Methods

        public static string ToLogMessage(this UserNamePasswordClientCredential userNamePassword)
        {
            if (userNamePassword == null)
            {
                return null;
            }

            var logBuilder = new StringBuilder();

            logBuilder.Append(Logging.GetPropertyLogMessage(userNamePassword, "UserName"));

            return logBuilder.ToString();
        }

        #endregion
    }
}
