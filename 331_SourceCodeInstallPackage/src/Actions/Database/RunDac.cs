/*
 * Deploys a dacpac package into an existing SQL Server database through DacFx. The constructor
 * gives DeployDac(Target) to the retry base class as its RetryMethod. That method reads the
 * connection string and destination folder from the target, builds the package path from the
 * action's Name, and calls the private overload. The overload listens to DacServices messages,
 * where any error message sets a shared flag. It throws after deployment if the flag was set.
 */
using System;
using System.ComponentModel;
using System.Data.SqlClient;
using System.IO;

using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.SQL;

using Microsoft.SqlServer.Dac;

namespace SourceCode.Install.Package.Actions.Database
{
	public class RunDac : RetryableAction
	{
		public const string ConnectionToken = "ConnectionString";
		public const string DestinationToken = "Destination";
		/// <summary>
		/// svc_Message sets this on any error message. It is reset at the start of each
		/// DeployDac(Target) call, so a retry starts clear.
		/// </summary>
		private bool _dacpacDeployHasError;
		
		public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection
																			{
																			new TargetParameter(ConnectionToken, true) { DefaultValue = "[HOSTSERVERCONNECTIONSTRING]", DesiredvalueType = DesiredValueType.SqlConnectionString },
																			new TargetParameter(DestinationToken, true) { DesiredvalueType = DesiredValueType.Folder }
																			};

		public RunDac()
		{
			RetryMethod = DeployDac;
		}

		public bool DeployDac(Target target)
		{
			bool ret = true;
			_dacpacDeployHasError = false;
            Log.WriteIndent("Start");

			var conn = DBQuery.GetConnectionStringBuilder(target.GetValue(TargetParameters[ConnectionToken]));
			// The package is read from Destination combined with Name; for example, "C:\Pkg" and
			// "Db.dacpac" give "C:\Pkg\Db.dacpac".
			var path = Path.Combine(target.GetValue(TargetParameters[DestinationToken]),Name);
			try
			{
				// The overload either returns true or throws, so failures are logged and rethrown
				// here, and a normal return always yields true.
				if(!DeployDac(conn.ToString(), conn.InitialCatalog, path ))
					throw new Exception("Could not deploy dac");
			}
			catch(Exception exc)
			{
                Log.Write($"DAC deployment failure: {exc}");
				throw;
			}
			Log.WriteUnindent($"End: Result: {ret}");
			return ret;
		}
		private void svc_Message(object sender, DacMessageEventArgs e)
		{
			if(e.Message.MessageType == DacMessageType.Error)
			{
				Log.Write($"DAC Deployment Error: {e.Message}");
				_dacpacDeployHasError = true;
			}
			else
			{
				Log.Write("{0}",e.Message);
			}
		}

		private bool DeployDac(string connectionString, string dbName, string package)
		{
			Log.WriteIndent("Start deploy dac package");
			// Only this logged copy has its password masked; the real connection string still goes
			// to DacServices.
			var loggedConnection = new SqlConnectionStringBuilder(connectionString);
			if(!string.IsNullOrEmpty(loggedConnection.Password))
				loggedConnection.Password = "********";
			Log.Write("Connection string: {0}",loggedConnection.ToString());
			Log.Write("Database name: {0}",dbName);
			Log.Write("Package: {0}",package);

			try
			{
				var svc = new DacServices(connectionString);
				var options = new DacDeployOptions
				              {
					              IncludeCompositeObjects = false,
					              IgnorePermissions = true,
					              IgnoreRoleMembership = false,
					              IgnoreFileSize = true,
					              IgnoreFilegroupPlacement = true,
					              IgnoreFileAndLogFilePath = true,
					              IgnoreObjectPlacementOnPartitionScheme = true,
					              IgnoreFillFactor = true,
					              IgnoreIndexPadding = true,
					              IgnoreWhitespace = true,
					              CompareUsingTargetCollation = false,
					              DropIndexesNotInSource = false,
					              DropObjectsNotInSource = false,
					              IgnoreComments = false,
					              CreateNewDatabase = false,
					              BlockWhenDriftDetected = false,
					              BlockOnPossibleDataLoss = false,
					              AllowIncompatiblePlatform = true,
				              };

				var dac = DacPackage.Load(package);

				Log.Write("Start deploying Dac");
				
				svc.Message += svc_Message;
				// The third argument allows an existing database to be upgraded. With these
				// options, objects missing from the package are not dropped, and possible data
				// loss does not block the deploy.
				svc.Deploy(dac, dbName, true, options);
				Log.Write("Dac deployed");
			}
			catch(Exception exc)
			{
				Log.Write("Could not deploy dac: {0}", exc.ToString());
				throw;
			}
			

			Log.WriteUnindent("End deploy dac package");

			
			// Error messages raised during Deploy only set the flag, so the flag is checked once
			// Deploy returns and turned into an exception here.
			if(_dacpacDeployHasError)
			{
				Log.Write("Deploy dac package failed");
				throw new Exception("DAC failed to deploy.");
			}

			Log.Write("Deploy dac package succeeded");
			return true;
		}
	}
}
