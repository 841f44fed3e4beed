/*
 * Carries one flag to the server session and, when run there, picks a blocking or a background
 * deploy. Synchronous is written under the key "Synchronous" and read back by the private
 * constructor, so both must use the same key.
 */
namespace SourceCode.Deployment.Management
{
	using System;
	using System.Runtime.Serialization;
	using SourceCode.ComponentModel;
	using SourceCode.ComponentModel.Design;

	/// <summary>
	/// Deploys the server session's model: to the end when synchronous, else started in the background.
	/// </summary>
	[Serializable]
	public class BeginDeploySessionState : SyncState
	{
		public BeginDeploySessionState(bool synchronous)
		{
			Synchronous = synchronous;
		}

		private BeginDeploySessionState(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			Synchronous = (bool)info.GetValue("Synchronous", typeof(bool));
		}

		public override SyncState Execute(IServiceProvider provider)
		{
			var session = provider.GetRequiredService<Session>();
			// With Synchronous false, a later EndDeploySessionState calls EndDeploy on the same
			// session to wait for the background deploy.
			if (Synchronous)
				session.Deploy();
			else
				session.BeginDeploy();

			return null;
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("Synchronous", Synchronous, typeof(bool));
		}

		public bool Synchronous { get; private set; }
	}
}
