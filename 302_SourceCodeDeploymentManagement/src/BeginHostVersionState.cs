namespace SourceCode.Deployment.Management
{
	using System;
	using System.Runtime.Serialization;
	using SourceCode.ComponentModel;
	using SourceCode.ComponentModel.Design;

	/// <summary>
	/// Asks the server session for the version of the host it deploys to.
	/// </summary>
	[Serializable]
	public class BeginHostVersionState : SyncState
	{
		public BeginHostVersionState()
		{
		}

		private BeginHostVersionState(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		public override SyncState Execute(IServiceProvider provider)
		{
			return new HostVersionResultState(provider.GetRequiredService<Session>().GetHostVersion());
		}
	}
}
