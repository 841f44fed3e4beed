/*
 * Calls SqlEncryptionManager.RecreateEncryption with a new key and the bound connection string.
 * Populate binds the tokens and supplies a random GUID string when no key was given. Execute logs
 * any failure and then rethrows it.
 */
#region

using System;
using System.Data.SqlClient;

using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.Security;
using SourceCode.Install.SQL;

#endregion

namespace SourceCode.Install.Package.Actions.Database
{
	public class UpdateEncryptionKey : SimpleAction
	{
		public readonly Tokens InputTokens = new Tokens();

		#region ICommand Members

		public override TargetParameterCollection TargetParameters => InputTokens.TargetParameters;

		public override bool Execute()
		{
			try
			{
				Log.Write("Reencrypting key.");
				SqlEncryptionManager.RecreateEncryption(InputTokens.NewKey, InputTokens.ConnectionString);
			}
			catch(Exception exc)
			{
				Log.WriteError(string.Format("Error while securing encryption key: {0}", exc));
				throw;
			}

			return true;
		}

		public override bool Populate(Target target)
		{
			// A key is generated only when the load succeeded and NewKey is empty; a failed load
			// returns false without one.
			bool ret = InputTokens.Load(target);

			//If we did not get a new key, generate a new GUID
			if(ret && string.IsNullOrEmpty(InputTokens.NewKey))
				InputTokens.NewKey = Guid.NewGuid().ToString();

			return ret;
		}

		#endregion ICommand Members


		public class Tokens : SqlTokenPayload
		{
			[InputParameter("NewKey")]
			public string NewKey { get; set; }

		}
		
	}
}
