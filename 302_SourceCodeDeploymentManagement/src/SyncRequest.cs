namespace SourceCode.Deployment.Management
{
	using System;
	using System.Threading;

	using SourceCode.ComponentModel.Design;

	/// <summary>
	/// An instruction that a session's send thread runs, one at a time and in the order queued. Its
	/// state travels as <see cref="AsyncState"/>; once it has run, the state it returned is
	/// <see cref="Result"/> and an error it raised is <see cref="LastException"/>, and whoever waits on
	/// <see cref="AsyncWaitHandle"/> is released.
	/// </summary>
	public abstract class SyncRequest : IAsyncResult
	{
		private readonly AsyncCallback _callback;
		private readonly ManualResetEvent _completed = new ManualResetEvent(false);

		protected SyncRequest(AsyncCallback callback, object state)
		{
			_callback = callback;
			AsyncState = state;
		}

		public object AsyncState { get; private set; }

		public WaitHandle AsyncWaitHandle
		{
			get { return _completed; }
		}

		public bool CompletedSynchronously
		{
			get { return false; }
		}

		public bool IsCompleted { get; private set; }

		public bool Cancelled { get; internal set; }

		public Exception LastException { get; internal set; }

		/// <summary>
		/// The state the instruction returned: for a request sent to the server, the server's reply.
		/// </summary>
		public SyncState Result { get; private set; }

		internal bool Enqueued { get; set; }

		/// <summary>
		/// Runs the instruction; the error it raises is kept, not thrown. The result and the error
		/// are set before the waiting callers are released, then the callback runs.
		/// </summary>
		internal void Complete(IServiceProvider provider)
		{
			try
			{
				Result = OnExecute(provider);
			}
			catch (Exception e)
			{
				LastException = e;
			}

			IsCompleted = true;
			_completed.Set();

			if (_callback != null)
				_callback(this);
		}

		protected abstract SyncState OnExecute(IServiceProvider provider);
	}
}
