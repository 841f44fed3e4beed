using System;
using System.Linq;
using SourceCode.Install.Logging;

namespace SourceCode.Install.SQL
{
	using static SourceCode.Install.Logging.CommonAttribute;

	/// <summary>
	/// Creates, checks and drops the database master key, certificate and symmetric key chain that
	/// protects stored secrets.
	/// </summary>
	public static class SqlEncryptionManager
	{
		public const string TemporaryKeyName = "ZZZ_TempKey_Remove_ZZZ";
		public const string DefaultKeyValue = "K2";
		public const string DefaultAlgorithm = "AES_256";

		public const string DefaultMasterKeyPwd = "5CE05F96-98A1-475C-9E8C-5053F057D312";
		public const string DefaultCertName = "SCHostServerCert";
		public const string DefaultKeyName = "SCSSOKey";

		/// <summary>
		/// Does a Database Master Key exist for the specified database?
		/// </summary>
		/// <param name="connectionString">Connection string to the database.</param>
		/// <returns>True, if a dmk exists, otherwise false.</returns>
		[AvailableAsVariable]
		public static bool DatabaseMasterKeyExists(string connectionString)
		{
			// SQL Server lists the database master key in sys.symmetric_keys under this reserved
			// name, so the symmetric key check covers it.
			return SymmetricKeyExists("##MS_DatabaseMasterKey##", connectionString);
		}

		public static void DropCertificate(string certificateName, string connectionString)
		{
			string query = string.Format("DROP CERTIFICATE {0}", SqlHelper.QuoteIdentifier(certificateName));
			DBQuery.RunQuery(query, connectionString);
			ThrowExceptionIfFailed("Could not drop certificate");
		}

		/// <summary>
		/// Drops all the database keys (cert/key/masterkey).
		/// </summary>
		/// <param name="certificateName">Certificate name.</param>
		/// <param name="keyName">Key name.</param>
		/// <param name="masterKeyPassword">Master key password.</param>
		/// <param name="connectionString">Connection string.</param>
		public static void DropDatabaseKeys(string certificateName, string keyName, string masterKeyPassword, string connectionString)
		{
			// Order matters: the symmetric key is encrypted by the certificate, and the
			// certificate by the master key, so dependents are dropped first.
			Log.WriteIndent("Start drop keys");
			DropSymmetricKey(keyName, certificateName, connectionString);
			DropCertificate(certificateName, connectionString);
			DropMasterKey(masterKeyPassword, connectionString);
			Log.WriteUnindent("End drop keys");
		}

		public static void DropMasterKey(string masterKeyPassword, string connectionString)
		{
			// Opening with the password must precede the drop; a wrong password makes the open
			// fail and the error is reported after the drop attempt.
			string query = string.Format("OPEN MASTER KEY DECRYPTION BY PASSWORD = '{0}'", SqlHelper.EscapeLiteral(masterKeyPassword));
			DBQuery.RunQuery(query, connectionString);

			query = "DROP MASTER KEY";
			DBQuery.RunQuery(query, connectionString);

			// Only the last query's error is inspected, so a failed open shows up through the
			// failure of the following drop.
			ThrowExceptionIfFailed("Could not drop master key");
		}

		public static void DropSymmetricKey(string keyName, string certificateName, string connectionString)
		{
			string openKeyQuery = string.Format("OPEN SYMMETRIC KEY {0} DECRYPTION BY CERTIFICATE {1};", SqlHelper.QuoteIdentifier(keyName), SqlHelper.QuoteIdentifier(certificateName));
			string dropKeyQuery = string.Format("DROP SYMMETRIC KEY {0}", SqlHelper.QuoteIdentifier(keyName));

			// The key is opened by its certificate before being dropped; both run as separate
			// queries on the same connection string.
			DBQuery.RunQuery(openKeyQuery, connectionString);
			DBQuery.RunQuery(dropKeyQuery, connectionString);

			ThrowExceptionIfFailed("Could not drop symmetric key");
		}

		/// <summary>
		/// Ensures that a certificate exists.
		/// </summary>
		/// <param name="certName">Certificate name.</param>
		/// <param name="connectionString">Connection string.</param>
		public static void EnsureCertificate(string certName, string connectionString)
		{
			// Creation is skipped when the certificate already exists, so repeated runs do not
			// fail.
			if (!SqlCertificateExist(certName, connectionString))
			{
				string createQuery = string.Format("CREATE CERTIFICATE {0} WITH SUBJECT = 'Host Server Certificate'", SqlHelper.QuoteIdentifier(certName));

				DBQuery.RunQuery(createQuery, connectionString);

				ThrowExceptionIfFailed("Ensure cert failed");
			}
		}

		/// <summary>
		/// Ensures the db is with a master key.
		/// </summary>
		/// <param name="password">The master key password.</param>
		/// <param name="connectionString">Connection string.</param>
		/// <returns>True, if the master key exists.</returns>
		public static bool EnsureMasterKey(string password, string connectionString)
		{
			if (!DatabaseMasterKeyExists(connectionString))
			{
				// Creating and opening run in one batch so the key is open for the following
				// certificate and key steps on that session.
				string createQuery = string.Format("CREATE MASTER KEY ENCRYPTION BY PASSWORD = '{0}' \n", SqlHelper.EscapeLiteral(password)) +
				                     string.Format("OPEN MASTER KEY DECRYPTION BY PASSWORD = '{0}'; \n", SqlHelper.EscapeLiteral(password));

				DBQuery.RunQuery(createQuery, connectionString);

				ThrowExceptionIfFailed("Ensure master key failed");
			}

			// Always true; failures surface as exceptions rather than a false result.
			return true;
		}

		/// <summary>
		/// Ensrues the symmetric key exist.
		/// </summary>
		/// <param name="keyName">Name of the symmetric key.</param>
		/// <param name="keySource">The key secret.</param>
		/// <param name="algorithm">Encryption algorithm.</param>
		/// <param name="keyValue">Key identity.</param>
		/// <param name="certName">Certificate name.</param>
		/// <param name="connectionString">Connection string.</param>
		/// <returns>True, if the key exist</returns>
		public static bool EnsureSymmetricKey(string keyName, string keySource, string algorithm, string keyValue, string certName, string connectionString)
		{
			if (SymmetricKeyExists(keyName, connectionString))
				return true;

			// The algorithm is inserted unquoted, so it must be a valid SQL Server algorithm
			// keyword such as AES_256.
			string createKeyQuery = string.Format("CREATE SYMMETRIC KEY {0} \n", SqlHelper.QuoteIdentifier(keyName)) +
			                        string.Format("WITH ALGORITHM = {0}, \n", algorithm) +
			                        string.Format("KEY_SOURCE = '{0}', \n", SqlHelper.EscapeLiteral(keySource)) +
			                        string.Format("IDENTITY_VALUE =  '{0}' \n", SqlHelper.EscapeLiteral(keyValue)) +
			                        string.Format("ENCRYPTION BY CERTIFICATE {0};", SqlHelper.QuoteIdentifier(certName));

			DBQuery.RunQuery(createKeyQuery, connectionString);

			ThrowExceptionIfFailed("Could not create symmetric key");

			return true;
		}

		/// <summary>
		/// True when the default symmetric key opens through its certificate, which needs the database master key.
		/// </summary>
		public static bool IsEncryptionValid(string connectionString)
		{
			string query = string.Format("OPEN SYMMETRIC KEY {0} DECRYPTION BY CERTIFICATE {1}; SELECT 1 FROM sys.openkeys WHERE [key_name] = '{2}'; CLOSE SYMMETRIC KEY {0};",
				SqlHelper.QuoteIdentifier(DefaultKeyName), SqlHelper.QuoteIdentifier(DefaultCertName), SqlHelper.EscapeLiteral(DefaultKeyName));
			var result = DBQuery.RunQuery(query, connectionString);
			return string.IsNullOrEmpty(DBQuery.LastException) && result != null && result.Any();
		}

		/// <summary>
		/// The tokens of the stored configuration values that the default key does not decrypt.
		/// </summary>
		public static System.Collections.Generic.List<string> GetUndecryptableVariables(string connectionString)
		{
			string query = string.Format("OPEN SYMMETRIC KEY {0} DECRYPTION BY CERTIFICATE {1}; SELECT [VariableToken] FROM [HostServer].[Configuration] WHERE [VariableValue] IS NOT NULL AND DecryptByKey([VariableValue]) IS NULL; CLOSE SYMMETRIC KEY {0};",
				SqlHelper.QuoteIdentifier(DefaultKeyName), SqlHelper.QuoteIdentifier(DefaultCertName));
			var result = DBQuery.RunQuery(query, connectionString);
			ThrowExceptionIfFailed("Unable to read the encrypted variables");
			return result.Select(row => row.FirstValue).ToList();
		}

		/// <summary>
		/// Rotates the key and certificate via a stored procedure, passing through a temporary
		/// identity before returning to the default one.
		/// </summary>
		public static bool RecreateEncryption(string newPassword, string connectionString)
		{
			// Braces are doubled because the script is later passed through string.Format; e.g. a
			// password "a{b" becomes "a{{b" and formats back to "a{b".
			string escapedPassword = (SqlHelper.EscapeLiteral(newPassword) ?? string.Empty).Replace("{", "{{").Replace("}", "}}");
			string queryScript = "EXEC [Utility].[RecreateEncryptionKey]" +
			                     "   @OldKeyName = 'SCSSOKey'," +
			                     "   @NewKeyName ='Temp_SCSSOKey'," +
			                     "   @OldCertName ='SCHostServerCert'," +
			                     "   @NewCertName ='Temp_SCHostServerCert'," +
			                     "   @KeyValue ='{0}', " +
			                     string.Format(" @KeySource ='{0}'", escapedPassword);

			// The first pass moves data to a key with a temporary identity; the second restores
			// the default identity with the same key source.
			string queryReady = string.Format(queryScript, "K2_temp");
			DBQuery.RunQuery(queryReady, connectionString);

			queryReady = string.Format(queryScript, DefaultKeyValue);
			DBQuery.RunQuery(queryReady, connectionString);

			// Only the second call's error is checked, because LastException reflects the latest
			// query alone.
			ThrowExceptionIfFailed("Could not recreate encryption");

			return true;
		}

		/// <summary>
		/// Does a Service Master Key exist for the specified database?
		/// </summary>
		/// <param name="connectionString">Connection string to the database.</param>
		/// <returns>True, if a mk exists on the given database, otherwise false.</returns>
		[AvailableAsVariable]
		public static bool ServiceMasterKeyExists(string connectionString)
		{
			System.Data.SqlClient.SqlConnectionStringBuilder builder = new System.Data.SqlClient.SqlConnectionStringBuilder(connectionString);
			// The service master key is only accessible from the master database
			builder.InitialCatalog = "Master";
			return SymmetricKeyExists("##MS_ServiceMasterKey##", builder.ToString());
		}

		/// <summary>
		/// Does the sql-certificate exist in the database?
		/// </summary>
		/// <param name="certName">Certificate name.</param>
		/// <param name="connectionString">Connection string to the database.</param>
		/// <returns>True, if the certificate already exists, otherwise false.</returns>
		[AvailableAsVariable]
		public static bool SqlCertificateExist(string certName, string connectionString)
		{
			string query = string.Format("SELECT 1 FROM sys.certificates WHERE name = '{0}'", SqlHelper.EscapeLiteral(certName));
			var result = DBQuery.RunQuery(query, connectionString);
			ThrowExceptionIfFailed("Unable to determine if certificate exists");
			return result.Any();
		}

		/// <summary>
		/// Does the symmetric key exist in the database?
		/// </summary>
		/// <param name="keyName">Key name.</param>
		/// <param name="connectionString">The connection string.</param>
		/// <returns>True exists.</returns>
		[AvailableAsVariable]
		public static bool SymmetricKeyExists(string keyName, string connectionString)
		{
			string query = string.Format("SELECT 1 FROM sys.symmetric_keys WHERE Name = '{0}'", SqlHelper.EscapeLiteral(keyName));
			var result = DBQuery.RunQuery(query, connectionString);
			ThrowExceptionIfFailed("Unable to determine if symmetric key exists");
			return result.Any();
		}

		/// <summary>
		/// DBQuery reports failures through LastException rather than throwing, so every caller
		/// must check it straight after its query.
		/// </summary>
		private static void ThrowExceptionIfFailed(string message)
		{
			if (!string.IsNullOrEmpty(DBQuery.LastException))
			{
				Log.WriteError("{0}: {1}", message, DBQuery.LastException);
				throw new Exception(DBQuery.LastException);
			}
		}
	}
}
