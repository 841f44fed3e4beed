namespace SourceCode.Forms.AppFramework
{
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.Linq;
	using System.Timers;

	/// <summary>
	/// TimedAccumulationQueue object that waits a set number of milliseconds to process a group of items.
	/// </summary>
	/// <typeparam name="T">Any generic type that will be provided to this Queue.</typeparam>
	public class TimedAccumulationQueue<T>
	{
		private ConcurrentQueue<T> _queue;
		private Timer _timer;
		internal const int DefaultDelayTime = 2000;

		/// <summary>
		/// Without an argument the batch is handed over after 2000 ms with no new items.
		/// </summary>
		public TimedAccumulationQueue()
			: this(DefaultDelayTime)
		{
		}

		public TimedAccumulationQueue(int processingDelay)
		{
			_queue = new ConcurrentQueue<T>();
			_timer = new Timer();
			_timer.Enabled = false;
			_timer.Elapsed += new ElapsedEventHandler(DelayTimer_Elapsed);
			_timer.Interval = processingDelay;
		}

		/// <summary>
		/// Queue Accumilation Handler delegate to be used for the QueueAccumilated event type.
		/// </summary>
		/// <param name="items">A Enumerable of Queued items.</param>
		public delegate void QueueAccumilatedHandler(IEnumerable<T> items);

		/// <summary>
		/// OnAccumulationComplete event used that an accumilation of items to process has arrived.
		/// </summary>
		public event QueueAccumilatedHandler OnAccumulationComplete;

		/// <summary>
		/// Enqueue an item to be put into the queue.
		/// </summary>
		/// <param name="item">An item of a type that matches the type for this Queue.</param>
		public void Enqueue(T item)
		{
			// Every call restarts the timer, so a steady stream of items keeps delaying the batch
			// until a full quiet interval passes.
			_queue.Enqueue(item);

			if (_timer.Enabled)
			{
				_timer.Stop();
			}

			_timer.Start();
		}

		private void DelayTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			// Items are gathered into a set, so duplicates queued during one interval are handed
			// over once.
			var returnSet = new HashSet<T>();
			T item;
			while (_queue.TryDequeue(out item))
			{
				returnSet.Add(item);
			}

			// An empty drain raises no event, so handlers never receive an empty batch.
			if (returnSet.Any())
			{
				OnAccumulationComplete?.Invoke(returnSet);
			}
		}
	}
}
