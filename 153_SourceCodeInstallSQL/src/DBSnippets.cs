/// <summary>
/// Contains a collection of DB snippets for querys
/// </summary>
namespace SourceCode.Install.SQL
{
    /// <summary>
    /// A collection of commonly used DB connection strings
    /// </summary>
    public static class DBSnippets
    {
        /// <summary>
        /// Gets the var from db.
        /// </summary>
        public const string GetVarFromDB = "SELECT [VariableValue] FROM [HostServer].[Configuration] WHERE [VariableToken] = '{0}'";

        /// <summary>
        /// The update or create install variable
        /// </summary>
        public const string UpdateOrCreateInstallVariable =
                               "IF EXISTS(SELECT * from Configuration where [VariableToken]='{0}') " +
                               "BEGIN " +
                               "UPDATE [Configuration] SET [VariableValue] =  N'{1}' WHERE [VariableToken] = '{0}' " +
                               "END " +
                               "ELSE " +
                               "BEGIN " +
                               "INSERT INTO [Configuration]([VariableToken],[VariableValue])VALUES ('{0}',N'{1}') " +
                               "END ";

        /// <summary>
        /// Encrypted version of the SQL insert
        /// </summary>
        public const string UpdateOrCreateEncryptedInstallVariable =
                               "OPEN SYMMETRIC KEY [SCSSOKey] DECRYPTION BY CERTIFICATE [SCHostServerCert]; IF EXISTS(SELECT * from Configuration where [VariableToken]='{0}') " +
                               "BEGIN " +
                               "UPDATE [Configuration] SET [Encrypted]=1, [VariableValue] = EncryptByKey(Key_GUID(N'SCSSOKey'), N'{1}') WHERE [VariableToken] = '{0}' " +
                               "END " +
                               "ELSE " +
                               "BEGIN " +
                               "INSERT INTO [Configuration]([VariableToken], [VariableValue], [Encrypted])VALUES ('{0}',EncryptByKey(Key_GUID(N'SCSSOKey'), N'{1}'), 1) " +
                               "END " +
                               "CLOSE SYMMETRIC KEY SCSSOKey;";

        /// <summary>
        /// The update or create install setting
        /// </summary>
        public const string UpdateOrCreateInstallSetting =
                               "IF EXISTS(SELECT * from _Setting where [Name]='{0}') " +
                               "BEGIN " +
                               "UPDATE [_Setting] SET [Value] =  N'{1}' WHERE [Name] = '{0}' " +
                               "END " +
                               "ELSE " +
                               " BEGIN " +
                               "INSERT INTO [_Setting]([Name],[Value])VALUES ('{0}',N'{1}') " +
                               "END ";

        /// <summary>
        /// The get sys login
        /// </summary>
        public const string GetSysLogin = "SELECT LoginName FROM SysLogins WHERE LoginName = '{0}'";

        /// <summary>
        /// Gets the database setting value.
        /// </summary>
        private const string GetDatabaseSettingValue = "SELECT [Value] FROM _Setting WHERE Name = '{0}'";

        /// <summary>
        /// Gets the pearl database version.
        /// </summary>
        public static string GetPearlDatabseVersion = string.Format(GetDatabaseSettingValue, "VERSION");

        /// <summary>
        /// Gets the sharepoint database version.
        /// </summary>
        public static string GetSharepointDatabaseVersion = string.Format(GetDatabaseSettingValue, "SP2013_VERSION");

        /// <summary>
        /// Gets the installation guid.
        /// </summary>
        public static string GetDatabaseGuid = string.Format(GetDatabaseSettingValue, "GUID");

        /// <summary>
        /// Gets the smart forms database version.
        /// </summary>
        public static string GetSmartFormsDatabaseVersion = string.Format(GetDatabaseSettingValue, "SF_VERSION");

        /// <summary>
        /// Gets the encrypted variable check statement.
        /// {0} = Key Name
        /// {1} = Cert Name
        /// {2} = Variable Token
        /// </summary>
        public const string GetEncryptedVariableWithSpesificCertAndKey =
            "OPEN SYMMETRIC KEY [{0}] DECRYPTION BY CERTIFICATE [{1}]; SELECT " +
            "CONVERT(NVARCHAR(MAX), DecryptByKey(VariableValue)) AS 'Decrypted' " +
            "FROM Configuration WHERE [VariableToken]='{2}' CLOSE SYMMETRIC KEY [{0}]; ";

        /// <summary>
        /// Gets the encrypted variable that uses the default hard coded key and certificate names.
        /// </summary>
        public static string GetEncryptedVariable =
            string.Format(
                GetEncryptedVariableWithSpesificCertAndKey,
                "SCSSOKey",
                "SCHostServerCert",
                "{0}");

        /// <summary>
        /// Gets the server user rights snippet.
        /// </summary>
        public const string GetServerUserRights = "SELECT Admin, Export, Impersonate FROM [Server].[ServerUser] WHERE [User]='{0}'";

        /// <summary>
        /// Updates the autodiscover env field.
        /// </summary>
        public const string UpdateAutodiscoverEnvField = @"UPDATE [Environment].[Field] SET [Autodiscover] = '{0}' WHERE TypeId = '{1}'";

        /// <summary>
        /// Updates the identity claims issuer thumbprint.
        /// </summary>
        public const string UpdateIdentityClaimsIssuerThumbprint =
            @"UPDATE [Identity].[ClaimIssuer] SET [Thumbprint] = '{0}' WHERE [Uri] = '{1}'";

	    /// <summary>
	    /// Updates the license using a simple update statement.
	    /// </summary>
	    public const string UpdateLicenseSimple = "IF EXISTS (SELECT [HostName] FROM [LicenseKeys] WHERE UPPER([MachineCode]) = UPPER('{0}')) " +
                                        " BEGIN " +
                                        " UPDATE [LicenseKeys] " +
                                        " SET [LicenseKey] = '{1}' " +
                                        " WHERE UPPER([MachineCode]) = UPPER('{0}') END ";

		/// <summary>
		/// Updates the server.
		/// </summary>
		public const string UpdateServer = "IF NOT EXISTS (SELECT [Name] FROM [Server].[Server] WHERE [Name] = UPPER('{0}')) " +
									" BEGIN " +
									" INSERT INTO [Server].[Server] " +
									" ([Name] " +
									" ,[Port] " +
									" ,[LicenseKey] " +
									" ,[Processor] " +
									" ,[ClusterConStr] " +
									" ,[Running] " +
									" ,[LastUpdate]) " +
									" VALUES (UPPER('{0}')" +
									" ,'{1}'" +
									" ,'{2}'" +
									" ,'{3}'" +
									" ,'{4}'" +
									" ,'{5}'" +
									" , getDate()) " +
									" END " +
									" ELSE " +
									" BEGIN " +
									" UPDATE [Server].[Server] " +
									" SET [LicenseKey] = '{2}', " +
									" [Port] = '{1}', " +
									" [Running] = '{5}', " +
									" [LastUpdate] = getDate() " +
									" WHERE [Name] = UPPER('{0}') END ";

		/// <summary>
		/// Updates the default user manager
		/// </summary>
		public const string UpdateDefaultUserManagerNone = @"UPDATE [SecurityLabels] " +
														 " SET [DefaultLabel] = '{0}' " +
														 " WHERE [SecurityLabelName] = '{2}' " +
														   "UPDATE [SecurityLabels] " +
														 " SET [DefaultLabel] = '{1}' WHERE [SecurityLabelName] <> '{2}'";

		/// <summary>
		/// Updates the value of freshness
		/// </summary>
		public const string ClaimsFreshness = "UPDATE [Identity].[ClaimRealm] " +
											"SET [Freshness] = {0} " +
											"WHERE [Freshness] = {1} ";

		/// <summary>
		/// Sets the exchange account password.
		/// </summary>
		public const string SetExchangePassword = @"DECLARE @SIGUID UNIQUEIDENTIFIER " +
												  "SET @SIGUID = '{0}' " +
												  "DECLARE @PWD NVARCHAR (MAX) SET @PWD = N'{1}' " +
												  "DECLARE @TMP NVARCHAR(MAX) " +
                                                  "DECLARE @VAR NVARCHAR(MAX) = N'{1}' " +
												  "SET @TMP = CONVERT(NVARCHAR(MAX), @PWD) " +
                                                  "SET @VAR = REPLACE(@VAR, '{1}', @TMP) " +
												  "UPDATE SmartBroker.ServiceInstance " +
												  "SET AuthenticationPassword = CONVERT(VARBINARY(MAX), @VAR) " +
												  "WHERE ServiceInstanceGUID = @SIGUID";

		/// <summary>
		/// The back up query
		/// </summary>
		public const string BackupQuery = "SELECT TOP 100 s.database_name, s.backup_finish_date, " +
				"CASE s.[type] WHEN 'D' THEN 'Full' WHEN 'I' THEN 'Differential' WHEN 'L' THEN 'Transaction Log' END AS BackupType " +
				"FROM msdb.dbo.backupset s " +
				"INNER JOIN msdb.dbo.backupmediafamily m ON s.media_set_id = m.media_set_id " +
				"WHERE s.database_name = '{0}' ORDER BY backup_start_date DESC, backup_finish_date";
    }
}
