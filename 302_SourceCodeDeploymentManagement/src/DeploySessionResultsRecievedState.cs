namespace SourceCode.Deployment.Management
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Runtime.Serialization;
	using SourceCode.ComponentModel;
	using SourceCode.ComponentModel.Design;

	/// <summary>
	/// Brings a client session the deployment results its server session has so far. Run on the
	/// client, it asks the server, which answers with its results; each one the client does not hold
	/// yet is passed to the client's deployment observers.
	/// </summary>
	[Serializable]
	public class DeploySessionResultsRecievedState : SyncState
	{
		public DeploySessionResultsRecievedState()
		{
		}

		public DeploySessionResultsRecievedState(IEnumerable<DeploymentResult> results)
		{
			Results = results.ToList();
		}

		private DeploySessionResultsRecievedState(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			Results = (List<DeploymentResult>)info.GetValue("Results", typeof(List<DeploymentResult>));
		}

		public override SyncState Execute(IServiceProvider provider)
		{
			var session = provider.GetRequiredService<Session>();
			if (!(session is IClientSession))
				return new DeploySessionResultsRecievedState(session.DeploymentResults);

			var reply = (DeploySessionResultsRecievedState)session.Send(this);
			foreach (var result in reply.Results.Where(x => !session.DeploymentResults.Any(y => y.SourceId == x.SourceId)))
				session.NotifyObserversOnNextResult(result);

			return reply;
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("Results", Results, typeof(List<DeploymentResult>));
		}

		public List<DeploymentResult> Results { get; private set; }
	}
}
