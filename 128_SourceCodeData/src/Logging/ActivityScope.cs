using System;
using System.Diagnostics.Tracing;

namespace SourceCode.Data.Logging
{
	/// <summary>
	/// An open logging activity. Disposing it runs the stop method it was started with, once.
	/// </summary>
	public sealed class ActivityScope : IDisposable
	{
		private Action<ActivityScope> _stop;

		/// <summary>
		/// Initializes a new instance of the <see cref="ActivityScope"/> class.
		/// </summary>
		/// <param name="stop">The method that ends the activity.</param>
		public ActivityScope(Action<ActivityScope> stop)
		{
			_stop = stop;
		}

		/// <summary>
		/// Gets or sets the id of the activity the scope was started under.
		/// </summary>
		public Guid ActivityId { get; set; }

		/// <summary>
		/// Makes <see cref="ActivityId"/> the current thread's activity until the returned object is disposed.
		/// A scope started with no activity id (no tracing session listened) has nothing to resume.
		/// </summary>
		public IDisposable Resume()
		{
			if (ActivityId == Guid.Empty)
				return new ResumedScope(null);

			Guid previous;
			EventSource.SetCurrentThreadActivityId(ActivityId, out previous);
			return new ResumedScope(previous);
		}

		public void Dispose()
		{
			Action<ActivityScope> stop = _stop;
			_stop = null;
			if (stop != null)
				stop(this);
		}

		private sealed class ResumedScope : IDisposable
		{
			private readonly Guid? _previous;

			public ResumedScope(Guid? previous)
			{
				_previous = previous;
			}

			public void Dispose()
			{
				if (_previous.HasValue)
					EventSource.SetCurrentThreadActivityId(_previous.Value);
			}
		}
	}
}
