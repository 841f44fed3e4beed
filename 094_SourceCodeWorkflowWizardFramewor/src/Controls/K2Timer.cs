/*
 * Wraps a DispatcherTimer so ticks arrive on the dispatcher with this wrapper as sender, takes its
 * interval in milliseconds, and tracks whether Start or Stop was called last.
 */
using System;
using System.Windows.Threading;

namespace SourceCode.Workflow.WizardFramework.Controls
{
	internal class K2Timer : IDisposable
	{
		public event EventHandler Tick;
		DispatcherTimer _timer;
		bool _running = false;

		public K2Timer() : this(0) { }
		public K2Timer(int milliSeconds)
		{
			_timer = new DispatcherTimer();
			_timer.Tick += new EventHandler(_timer_Tick);
			Interval = milliSeconds;
		}
		void _timer_Tick(object sender, EventArgs e)
		{
			if (Tick != null)
				Tick(this, e);
		}

		public void Start()
		{
			_timer.Start();
			_running = true;
		}
		public void Stop()
		{
			_timer.Stop();
			_running = false;
		}
		public bool IsRunning
		{
			get
			{
				return _running;
			}
		}
		public int Interval
		{
			set
			{
				// A TimeSpan tick is 100 ns, so 10000 ticks make a millisecond; 250 gives
				// 2,500,000 ticks, a quarter second.
				_timer.Interval = new TimeSpan(10000L * value);
			}
		}

		public void Dispose()
		{
			_timer.Tick -= new EventHandler(_timer_Tick);
			_timer = null;
			Tick = null;
		}
	}
}
