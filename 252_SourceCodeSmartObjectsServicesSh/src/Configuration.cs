/*
 * Holds the settings the service needs to reach SharePoint: security provider, user name,
 * password, impersonation flag, connection string and timeout. The string setters ignore null, so
 * each string property starts as empty and stays non-null. SharePointFunctionsService fills one
 * instance from its service configuration before describing or executing, and Utils reads it to
 * choose credentials.
 */
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.ServiceSDK.Attributes;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePointFunctions.Definition;
using SourceCode.SmartObjects.Services.SharePointFunctions.Execution;
using SourceCode.SmartObjects.Services.SharePointFunctions.Properties;

namespace SourceCode.SmartObjects.Services.SharePointFunctions
{
	class Configuration
	{
		public string SecurityProvider
		{
			get { return _securityProvider; }
			set
			{
				if (value != null)
				{
					_securityProvider = value;
				}
			}
		}

		public string UserName
		{
			get { return _userName; }
			set
			{
				if (value != null)
				{
					_userName = value;
				}
			}
		}

		public string Password
		{
			get { return _password; }
			set
			{
				if (value != null)
				{
					_password = value;
				}
			}
		}

		public bool Impersonate
		{
			get { return _impersonate; }
			set { _impersonate = value; }
		}

		public string ConnectionString
		{
			get { return _connectionString; }
			set
			{
				if (value != null)
				{
					_connectionString = value;
				}
			}
		}

		/// <summary>
		/// Stored exactly as assigned; SharePointFunctionsService always writes milliseconds here,
		/// converting from the seconds given in the "Timeout" setting.
		/// </summary>
		public int Timeout
		{
			get { return _timeout; }
			set { _timeout = value; }
		}

		private string _securityProvider = "";
		private string _userName = "";
		private string _password = "";
		/// <summary>
		/// Impersonation is on by default, so UserName and Password stay empty unless the service
		/// configuration turns it off.
		/// </summary>
		private bool _impersonate = true;
		private string _connectionString = "";
		private int _timeout = 90;
	}
}
