namespace SourceCode.Deployment.Management
{
	using System;
	using System.Runtime.Serialization;
	using SourceCode.ComponentModel;
	using SourceCode.ComponentModel.Design;

	/// <summary>
	/// Waits on the server session for the deployment started in the background to end.
	/// </summary>
	[Serializable]
	public class EndDeploySessionState : SyncState
	{
		public EndDeploySessionState()
		{
		}

		private EndDeploySessionState(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		public override SyncState Execute(IServiceProvider provider)
		{
			provider.GetRequiredService<Session>().EndDeploy();
			return null;
		}
	}
}
