/*
 * Creates or updates one machine's license row in [LicenseKeys]. Execute runs a single
 * insert-or-update statement keyed on MachineCode. Every input defaults to a bracketed install
 * variable, and null values are sent as empty strings. Failures, whether thrown or left in
 * DBQuery.LastException, are logged and turned into a false result instead of an exception.
 */
#region

using System;
using System.Data;
using System.Data.SqlClient;

using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.SQL;

#endregion

namespace SourceCode.Install.Package.Actions.Database
{
	public class UpdateLicensekey : SimpleAction
	{
		public UpdateLicensekey.Tokens InputTokens = new UpdateLicensekey.Tokens();

		#region ICommand Members

		public override TargetParameterCollection TargetParameters => InputTokens.TargetParameters;

		private static SqlParameter Parameter(string name, string value) => new SqlParameter(name, (object)value ?? string.Empty);

		public override bool Execute()
		{
			bool ret = true;
			try
			{
				// The match ignores case on both sides, so "abc" finds a row stored as "ABC". A
				// new row gets a fresh NEWID() as LicenseID. Both branches blank LicenseText,
				// store HostName in upper case and write MachineCode as the caller spelled it.
				DBQuery.RunQuery("IF NOT EXISTS (SELECT [HostName] FROM [LicenseKeys] WHERE UPPER([MachineCode]) = UPPER(@MachineCode)) " +
								 " BEGIN "
									+ " INSERT INTO [LicenseKeys] ([LicenseID] ,[LicenseText] ,[LicenseData] ,[LicenseKey] ,[HostName] ,[HostPort] ,[MachineCode]) "
									+ " VALUES (NEWID() ,'' ,@LicenseData ,@LicenseKey ,UPPER(@HostName) ,@HostPort ,@MachineCode) "
								 + " END "
								 + " ELSE BEGIN "
                                 + " UPDATE [LicenseKeys] "
									 + " SET [LicenseKey] = @LicenseKey, [MachineCode] = @MachineCode, [LicenseText] = '', [LicenseData] = @LicenseData, [HostName] = UPPER(@HostName), [HostPort] = @HostPort "
									 + " WHERE UPPER([MachineCode]) = UPPER(@MachineCode)"
                                 + " END ", InputTokens.ConnectionString, 5, true, CommandType.Text,
								 Parameter("@LicenseKey", InputTokens.LicenseKey),
								 Parameter("@HostName", InputTokens.HostName),
								 Parameter("@LicenseData", InputTokens.LicenseData),
								 Parameter("@HostPort", InputTokens.HostPort),
								 Parameter("@MachineCode", InputTokens.MachineCode));

				// LastException is raised as an exception here so the catch below handles both
				// kinds of failure the same way.
				if(!string.IsNullOrEmpty(DBQuery.LastException))
					throw new Exception(DBQuery.LastException);
			}
			catch(Exception exc)
			{
				Log.WriteError($"Could not update license key {exc}");
				ret = false;
			}

			return ret;
		}

		public override bool Populate(Target target) => InputTokens.Load(target);

		#endregion ICommand Members

		public class Tokens : SqlTokenPayload
		{
			[InputParameter("LicenseKey")]
			[Default("[LICENSEKEY]")]
			public string LicenseKey { get; set; }

			[InputParameter("HostName")]
			[Default("[HOSTSERVERNAME]")]
			public string HostName { get; set; }

			[InputParameter("LicenseData")]
			[Default("[LICENSEDATA]")]
			public string LicenseData { get; set; }

			[InputParameter("HostPort")]
			[Default("[HOSTSERVERPORT]")]
			public string HostPort { get; set; }

			[InputParameter("MachineCode")]
			[Default("[MACHINEKEY]")]
			public string MachineCode { get; set; }

		}
	}
}
