/*
 * Times a named step: the constructor records the start, Done records the stop, and Duration
 * returns the local-clock time between them.
 */
using System;

namespace SourceCode.Install.Package
{
	public class MeasuredItem
	{
		public string Name { get; set; }
		private DateTime StartTime { get; set; }
		private DateTime StopTime { get; set; }
		public TimeSpan Duration
		{
			get
			{
				if (StartTime.Ticks == 0) StartTime = StopTime;
				// Before Done is called, the stop is copied from the start, so Duration reads
				// zero.
				if (StopTime.Ticks == 0) StopTime = StartTime;
				return StopTime - StartTime;
			}
		}
		public MeasuredItem(string name)
		{
			Name = name;
			StartTime = DateTime.Now;
		}

		public void Done()
		{
			StopTime = DateTime.Now;
		}
	}
}
