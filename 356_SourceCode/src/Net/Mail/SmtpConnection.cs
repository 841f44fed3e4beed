using System;
using System.Net.Mail;

namespace SourceCode.Net.Mail
{
    /// <summary>
    /// Represents a connection to an SMTP server that can be used to send a 
    /// <see cref="System.Net.Mail.MailMessage" />.
    /// </summary>
    public class SmtpConnection
    {
        SmtpConnectionStringBuilder _connectionString;

        /// <summary>
        /// Gets or sets a connection string used to provide parameters for a connection to the SMTP server.
        /// </summary>
        /// <value>A string containing the connection string for the connection to the mail server.</value>
        public string ConnectionString
        {
            get { return _connectionString == null ? null : _connectionString.ToString(); }
            set
            {
                // An empty string clears the connection, and later sends then throw.
                if (String.IsNullOrEmpty(value))
                {
                    _connectionString = null;
                }
                else
                {
                    _connectionString = new SmtpConnectionStringBuilder(value);
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SmtpConnection" /> class.
        /// </summary>
        public SmtpConnection()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SmtpConnection" /> class.
        /// </summary>
        /// <param name="connectionString">A string containing the connection string for the connection to the mail server.</param>
        public SmtpConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        /// <summary>
        /// Sends a <see cref="MailMessage"/> to the server built using this <see cref="SmtpConnection" />
        /// instance.
        /// </summary>
        /// <param name="message">The <see cref="MailMessage" /> to send.</param>
        public void Send(MailMessage message)
        {
	        // A new client is created and disposed for every message, so no connection is reused
	        // between sends.
	        using (var client = CreateClient())
		        client.Send(message);
        }

		/// <summary>
	    /// Creates a <see cref="SmtpClient" /> based on the settings of the connection string.
	    /// </summary>
	    /// <returns>A <see cref="SmtpClient" /> object that represents a connection to an SMTP server.</returns>
	    public SmtpClient CreateClient()
		{
            // With no connection string, no client can be built.
            if (_connectionString == null)
                throw new InvalidOperationException(Errors.SmtpConnection_NoConnectionString);

			var client = new SmtpClient();

			client.Host = _connectionString.Host;
		    client.Port = _connectionString.Port;
            // This is reset before the switch so that only the Windows mode uses the default
            // credentials.
            client.UseDefaultCredentials = false;

	        switch (_connectionString.AuthenticationType)
	        {
                case SmtpAuthenticationType.Anonymous:
                    client.Credentials = null;
                    break;
                case SmtpAuthenticationType.Plain:
                    client.Credentials = new System.Net.NetworkCredential(_connectionString.UserID, _connectionString.Password);
                    break;
                case SmtpAuthenticationType.Windows:
                    client.UseDefaultCredentials = true;
                    break;
            }

            // Every TLS mode other than None turns on SSL.
            client.EnableSsl = _connectionString.TlsMode != TlsMode.None;
			
			return client;
		}
	}
}
