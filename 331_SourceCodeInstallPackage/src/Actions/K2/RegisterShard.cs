/*
 * Registers a shard value with the configuration service. Populate loads the nested Tokens from
 * the target and must run before Execute, because GetClient and UpdateShard read those properties;
 * Value defaults to the host server connection string token.
 */
namespace SourceCode.Install.Package.Actions.K2
{
	using SourceCode.Install.IO;
	using SourceCode.Install.Logging;
	using SourceCode.Install.Package.Targets;

	public class RegisterShard : SimpleAction
	{
		public class Tokens : ConfigurationEndpointPayload
		{
			[InputParameter("Value")]
			[Default("[HOSTSERVERCONNECTIONSTRING]")]
			public string Value { get; set; }
		}

		public Tokens InputTokens = new Tokens();

		public override TargetParameterCollection TargetParameters => InputTokens.TargetParameters;

		public override bool Execute()
		{
			Log.Write("Start Registering Shard");
			
			var client = InputTokens.GetClient();
			client.UpdateShard(InputTokens.Value);

			Log.Write("Shard registered.");

			return true;
		}

		public override bool Populate(Target target)
		{
			return InputTokens.Load(target);
		}
	}
}
