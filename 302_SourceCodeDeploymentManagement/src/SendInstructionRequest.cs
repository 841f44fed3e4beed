namespace SourceCode.Deployment.Management
{
	using System;

	using SourceCode.ComponentModel.Design;

	/// <summary>
	/// Sends its state through the session, to the server for a client session; the reply is the
	/// request's result.
	/// </summary>
	sealed class SendInstructionRequest : SyncRequest
	{
		public SendInstructionRequest(SyncState state) : this(null, state)
		{
		}

		public SendInstructionRequest(AsyncCallback callback, SyncState state) : base(callback, state)
		{
		}

		protected override SyncState OnExecute(IServiceProvider provider)
		{
			return provider.GetRequiredService<Session>().Send((SyncState)AsyncState);
		}
	}
}
