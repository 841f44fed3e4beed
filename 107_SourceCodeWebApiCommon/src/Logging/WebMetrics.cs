using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace SourceCode.Web.Api.Common.Logging
{
	/// <summary>
	/// Generic version of Metrics for inheriting
	/// </summary>
	/// <typeparam name="T"></typeparam>
	public class WebMetrics<T> : WebMetrics where T : class
	{
		/// <summary>
		/// Names the metric "TypeName.CallerMember", e.g. "OrdersController.Get"; the compiler
		/// fills in the caller's member name.
		/// </summary>
		public WebMetrics([CallerMemberName] string callingMethod = null) : base($"{typeof(T).Name}.{callingMethod ?? "UNKNOWN"}")
		{
		}
	}

	/// <summary>
	/// Metrics for using and disposing... this class does not evaluate calling types to create metrics, for that create an inheritable 'Metrics.cs' class in your project.
	/// </summary>
	public class WebMetrics : IDisposable
	{
		public Stopwatch sw { get; protected set; }
		public string CallingMethod { get; protected set; }

		public WebMetrics(string callingMethod)
		{
			CallingMethod = callingMethod ?? "UNKNOWN";
			sw = new Stopwatch();
			sw.Start();
		}

		public void Dispose()
		{
			sw.Stop();
			System.Diagnostics.Trace.WriteLine("ELAPSED: " + sw.Elapsed.ToString() + " - " + CallingMethod);
			// Fields are cleared after logging, so a second Dispose throws NullReferenceException.
			sw = null;
			CallingMethod = null;
		}
	}
}
