/*
 * Runs the SyncState passed at construction while holding the session's ModelSync lock, and turns
 * a result with status Failed into an exception carrying its message.
 */
namespace SourceCode.Deployment.Management
{
	using System;

	using SourceCode.ComponentModel.Design;

	sealed class CheckpointRequest : SyncRequest
	{
		public CheckpointRequest() : this(null)
		{
		}

		public CheckpointRequest(SyncState state) : base(null, state)
		{
		}

		protected override SyncState OnExecute(IServiceProvider provider)
		{
			if (AsyncState != null)
			{
				lock (provider.GetRequiredService<Session>().ModelSync)
				{
					var state = (SyncState)AsyncState;
					var result = state.Execute(provider);
					if (result != null && result.Status == ResultStatus.Failed)
					{
						throw new Exception(result.Message);
					}
					// A null result falls back to the state itself; with no state at all,
					// OnExecute returns null without taking the lock.
					return result ?? state;
				}
			}
			return null;
		}
	}
}
