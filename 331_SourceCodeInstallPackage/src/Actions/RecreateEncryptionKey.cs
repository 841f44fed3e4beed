using System;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.SQL;
namespace SourceCode.Install.Package.Actions
{
	/// <summary>
	/// This action will create a master key and cert (if not exists) and then create a the SCSSOKey encryption key  or recreate the existing SCSSOKey encryption key.
	/// </summary>
	public class RecreateEncryptionKey : ActionBase
	{
		/// <summary>
		/// This function creates or recreates the encryption key
		/// </summary>
		public override bool Execute(ITarget target)
		{
			// Runs the key step only once per target: a recorded run for this target ID skips all
			// SQL and counts as success.
			Log.WriteIndent("Start RecreateEncryptionKey");

			var result = false;

			try
			{
				var t = target as Target;
				if (!(target is Target))
				{
					throw new Exception("Invalid target specified.");
				}

				string connectionString = t.GetValue(TargetParameters["ConnectionString"]);
				// Single quotes are doubled because the value is spliced into a T-SQL string
				// literal; a null KeySource stays null and is interpolated as an empty literal.
				string keySource = t.GetValue(TargetParameters["KeySource"])?.Replace("'", "''");

				if (!ActionHelper.CheckDbIfTargetHasRun(target.ID, connectionString, Run))
				{
					// An empty result means no SCSSOKey exists yet, so the master key and
					// certificate may also be missing and Create builds them first.
					if (DBQuery.RunQuery($"SELECT 1 FROM sys.symmetric_keys WHERE name = 'SCSSOKey'", connectionString).Empty)
					{
						Log.Write($"No key found, create new.");
						result = Create(target, keySource, connectionString);
					}
					else
					{
						Log.Write($"Existing key found, recreate");
						result = Recreate(target, keySource, connectionString);
					}
				}
				else
				{
					result = true;
				}
			}
			catch (Exception ex)
			{
				Log.WriteError($"Could not recreate key: {ex}");
			}

			Log.WriteUnindent($"End RecreateEncryptionKey, Result: {result}");

			return result;
		}

		/// <summary>
		/// Create the encryption key.
		/// </summary>
		/// <param name="target">The execution target.</param>
		/// <param name="keySource">The key's source.</param>
		/// <param name="connectionString">The SQL connection string.</param>
		/// <returns>True if successful, false if unsuccessful.</returns>
		static bool Create(ITarget target, string keySource, string connectionString)
		{
			bool result = false;
			
			Log.WriteIndent("Start");

			// Both creations are guarded by IF NOT EXISTS, so an existing master key or
			// certificate is reused rather than replaced.
			DBQuery.RunQuery(" IF NOT EXISTS (SELECT 1 FROM Sys.Symmetric_Keys WHERE name = '##MS_DatabaseMasterKey##') "+
				"  CREATE MASTER KEY ENCRYPTION BY PASSWORD = 'MASTER_KEY_PASSWORD_PLACEHOLDER' OPEN MASTER KEY DECRYPTION BY PASSWORD = 'MASTER_KEY_PASSWORD_PLACEHOLDER'; "+
				"IF NOT EXISTS (SELECT 1 FROM sys.certificates WHERE name = 'SCHostServerCert') "+
				"  CREATE CERTIFICATE SCHostServerCert "+
				" WITH SUBJECT = 'Host Server Certificate', START_DATE = '01/01/2016', EXPIRY_DATE = '01/01/2026'",
				connectionString);
			// DBQuery reports failure through LastException instead of throwing, so each query
			// must be checked right after it runs.
			if (string.IsNullOrEmpty(DBQuery.LastException))
			{
				result = true;
				Log.Write(@"Finished creating cert and master key.");

				DBQuery.RunQuery("EXEC [Utility].[CreateEncryptionKey] " +
					"  @KeyName = 'SCSSOKey', " +
					"  @CertName ='SCHostServerCert', "+
					"  @KeyValue ='CALRELIO', " +
					$"  @KeySource ='{keySource}' ", connectionString);
				if (string.IsNullOrEmpty(DBQuery.LastException))
				{
					Log.Write($@"Finished creating key.");
					// The target is recorded as run only after the key exists, so a failed attempt
					// is retried on the next run.
					ActionHelper.UpdateDbForTarget(connectionString, target.ID);
				}
				else
				{
					result = false;
					Log.WriteError($"Could not create key: {DBQuery.LastException}");
				}
			}
			else
			{
				Log.WriteError($"Could not create cert and master key: {DBQuery.LastException}");
			}

			Log.WriteUnindent("End");

			return result;
		}

		/// <summary>
		/// Recreates the encryption key.
		/// </summary>
		/// <param name="target">The execution target.</param>
		/// <param name="keySource">The key's source.</param>
		/// <param name="connectionString">The SQL connection string.</param>
		/// <returns>True if successful, false if unsuccessful.</returns>
		static bool Recreate(ITarget target, string keySource, string connectionString)
		{
			bool result = false;

			Log.WriteIndent("Start");

			// Success here depends only on LastException being empty after the stored procedure;
			// the run is then recorded for this target.
			DBQuery.RunQuery("EXEC [Utility].[RecreateEncryptionKey] "+
				"  @OldKeyName = 'SCSSOKey', "+
				"  @NewKeyName ='Temp_SCSSOKey', "+
				"  @OldCertName ='SCHostServerCert', "+
				"  @NewCertName ='Temp_SCHostServerCert', "+
				"  @KeyValue ='CALRELIO', "+
				$" @KeySource ='{keySource}'", connectionString);
			if(string.IsNullOrEmpty(DBQuery.LastException))
			{
				result = true;
				Log.Write($@"Finished recreating key.");
				ActionHelper.UpdateDbForTarget(connectionString, target.ID);
			}
			else
			{
				Log.WriteError($"Could not recreate key: {DBQuery.LastException}");
			}

			Log.WriteUnindent("End");

			return result;
		}

        /// <summary>
        /// Specification for the action created.
        /// </summary>
        public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection {

            new TargetParameter("ConnectionString", true)
            {
                Required= true,
                DefaultValue = "[HOSTSERVERCONNECTIONSTRING]",
                DesiredvalueType = DesiredValueType.SqlConnectionString
            },
            new TargetParameter("KeySource", true)
            {
                Required = true
            }
        };
    }
}
