using System.Collections.Generic;

namespace SourceCode.PerformanceMonitoring
{
	/// <summary>
	/// The counters of one performance category, kept by name while the monitor runs: values set
	/// or added to before StartMonitor or after StopMonitor are dropped.
	/// </summary>
	internal class PerformanceMonitor
	{
		private readonly Dictionary<string, long> m_Counters = new Dictionary<string, long>();
		private bool m_Running;

		public PerformanceMonitor(string categoryName)
		{
		}

		public string PerfMonCategoryDescription { get; set; }

		public void StartMonitor()
		{
			lock (m_Counters)
				m_Running = true;
		}

		public void StopMonitor()
		{
			lock (m_Counters)
			{
				m_Running = false;
				m_Counters.Clear();
			}
		}

		public void SetCounterValue(string counterName, long value)
		{
			lock (m_Counters)
			{
				if (m_Running)
					m_Counters[counterName] = value;
			}
		}

		public void IncrementCounterValue(string counterName)
		{
			IncrementCounterValueBy(counterName, 1);
		}

		public void IncrementCounterValueBy(string counterName, long value)
		{
			lock (m_Counters)
			{
				if (m_Running)
				{
					long current;
					m_Counters.TryGetValue(counterName, out current);
					m_Counters[counterName] = current + value;
				}
			}
		}
	}
}
