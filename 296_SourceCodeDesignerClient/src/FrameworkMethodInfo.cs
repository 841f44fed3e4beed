using System.Threading;
using Newtonsoft.Json;

namespace SourceCode.Designer.Client
{
	/// <summary>
	/// Framework Method Info
	/// </summary>
	public class FrameworkMethodInfo
		: IFrameworkMethodInfo
	{
		private object[] _parameters;

		/// <summary>
		/// current culture
		/// </summary>
		public string UICulture { get; set; }

		/// <summary>
		/// Host to use (example: Designer)
		/// </summary>
		public string Host { get; set; }

		/// <summary>
		/// id of the instance
		/// </summary>
		public string Id { get; set; }

		/// <summary>
		/// class id of the instance
		/// </summary>
		public string ClassId { get; set; }

		/// <summary>
		/// Method to execute on the instance
		/// </summary>
		public string Method { get; set; }


		/// <summary>
		/// Parameters to the execute call
		/// </summary>
		public object[] GetParameters()
		{
			return _parameters;
		}

		/// <summary>
		/// Constructor for a session call
		/// </summary>
		/// <param name="parameters">Parameters to the execute call</param>
		public FrameworkMethodInfo(params object[] parameters)
		{
			// The array is stored as given, not copied, so changes the caller makes to it later
			// show up in GetParameters().
			_parameters = parameters;
			// The culture is taken once, from the thread that builds the object, not from the
			// thread that later runs the call.
			UICulture = Thread.CurrentThread.CurrentUICulture.Name;
		}
	}
}
