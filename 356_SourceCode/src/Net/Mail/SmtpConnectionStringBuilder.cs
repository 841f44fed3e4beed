using System;
using System.Collections.Generic;

namespace SourceCode.Net.Mail
{
    /// <summary>
    /// A helper that can be used to build a connection string that can establish a connection to the SMTP
    /// server using a <see cref="SmtpConnection" />.
    /// </summary>
    public class SmtpConnectionStringBuilder : SocketConnectionStringBuilder
    {
        /// <summary>
        /// Gets or sets the user ID to be used when connecting to the data source.
        /// </summary>
        /// <value>The user ID to be used when connecting to the mail server. This can be 'CALRELIO' or 'Domain\Username'.</value>
        /// <remarks>
        /// Use this to set the user name if you are using Plain authentication. You can use this property in conjunction
        /// with <see cref="Password" />.
        /// </remarks>
        public string UserID
        {
            get { return GetConvertedValue<string>("User ID", null); }
            set { SetConvertedValue("User ID", value, null); }
        }

        /// <summary>
        /// Gets or sets the password to be used when connecting to the mail server.
        /// </summary>
        /// <value>The password to use when connecting to the mail server.</value>
        public string Password
        {
            get { return GetConvertedValue<string>("Password", null); }
            set { SetConvertedValue("Password", value, null); }
        }

        /// <summary>
        /// Gets or sets the <see cref="SmtpAuthenticationType" /> that is used when establishing the connection.
        /// </summary>
        /// <value>The authentication type.</value>
        public SmtpAuthenticationType AuthenticationType
        {
            // A missing value means Anonymous. Parsing ignores case, and an unknown name throws
            // ArgumentException.
            get { return (SmtpAuthenticationType)Enum.Parse(typeof(SmtpAuthenticationType), GetConvertedValue<string>("Authentication", "Anonymous"), true); }
            set { SetConvertedValue("Authentication", value.ToString(), "Anonymous"); }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SmtpConnectionStringBuilder" /> class.
        /// </summary>
        public SmtpConnectionStringBuilder()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SmtpConnectionStringBuilder" /> class.
        /// </summary>
        /// <param name="connectionString">A string containing the connection string for the mail server.</param>
        public SmtpConnectionStringBuilder(string connectionString) : base(connectionString)
        {
        }

        /// <summary>
        /// The keywords of this class come first, followed by those of the base builder.
        /// </summary>
        protected override IEnumerable<string> GetKeywords()
        {
            yield return "User ID";
            yield return "Password";
            yield return "Authentication";

            foreach (var keyword in base.GetKeywords())
	            yield return keyword;
        }

        protected override int GetDefaultPort(TlsMode tlsMode)
        {
            // BootTls defaults to port 587; every other mode defaults to 25.
            return tlsMode == TlsMode.BootTls ? 587 : 25;
        }
    }
}
