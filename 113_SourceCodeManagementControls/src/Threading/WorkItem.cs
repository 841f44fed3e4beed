/*
 * Holds a WaitCallback, its state object and an ExecutionContext, fixed at construction; the
 * constructor and the getters are internal, so only this assembly creates and reads them.
 */
using System.Security.Permissions;
using System.Threading;


namespace SourceCode.Management.Controls.Threading
{
	public sealed class  WorkItem
	{
		WaitCallback _callback;
		object _state;
		ExecutionContext _ctx;

		internal WorkItem(WaitCallback wc, object state, ExecutionContext ctx)
		{
			_callback = wc;
			_state = state;
			_ctx = ctx;
		}

		internal WaitCallback Callback
		{
			get { return _callback; }
		}

		internal object State
		{
			get { return _state; }
		}

		internal ExecutionContext Context
		{
			get { return _ctx; }
		}
	}
}
