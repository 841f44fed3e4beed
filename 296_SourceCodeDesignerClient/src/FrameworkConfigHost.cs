using System;
using SourceCode.Hosting.Client.BaseAPI;

namespace SourceCode.Designer.Client
{
	/// <summary>
	/// Interface for the CALRELIO Designer Client API
	/// </summary>
	public class FrameworkConfigHost
		: BaseAPI, IFrameworkConfig
	{
		#region Class constants

		/// <summary>
		/// Server qualified name
		/// </summary>
		const string SERVERQUALIFIEDNAME = "SourceCode.Designer.Runtime.BeltaTiaHostedServer";

		/// <summary>
		/// Server framework method.
		/// </summary>
		const string SERVERFRAMEWORKMETHOD = "ExecuteMethod";

		#endregion

		/// <summary>
		/// Server qualified name
		/// </summary>
		protected string ServerQualifiedName { get; set; } = SERVERQUALIFIEDNAME;
		
		/// <summary>
		/// Server framework method
		/// </summary>
		protected string ServerFrameworkMethod { get; set; } = SERVERFRAMEWORKMETHOD;

		/// <summary>
		/// Execute framework method
		/// </summary>
		/// <param name="frameworkMethodInfo">Framework method info object</param>
		/// <returns>object of execute generic</returns>
		public object ExecuteFrameworkMethod(IFrameworkMethodInfo frameworkMethodInfo)
		{
			// The method info is unpacked here, so GetParameters() is sent as the params array
			// exactly as stored, including when it is null.
			if (frameworkMethodInfo == null)
			{
				throw new ArgumentNullException("frameworkMethodInfo");
			}
			return ExecuteFrameworkMethod(frameworkMethodInfo.Host, frameworkMethodInfo.Id, frameworkMethodInfo.ClassId, frameworkMethodInfo.Method, frameworkMethodInfo.UICulture, frameworkMethodInfo.GetParameters());
		}

		/// <summary>
		/// Execute framework method
		/// </summary>
		/// <param name="host">Framework ezenvironment.
		///		Valid values:
		///			- Runtime
		///			- Designer
		///			- Worklist
		///			- Development
		///			- ServiceBroker
		///			- JobServer
		///			- Config
		///			                                       
		/// </param>
		/// <param name="id">Id of the instance</param>
		/// <param name="classId">Class id executd</param>
		/// <param name="method">Method executed</param>
		/// <param name="uiCulture">Culture info to use</param>
		/// <param name="parameters">Parameters to the execute call</param>
		/// <returns></returns>
		public object ExecuteFrameworkMethod(string host, string id, string classId, string method, string uiCulture, params object[] parameters)
		{
			// The host is checked before the remote call, so an unknown environment name fails
			// locally and never reaches the server.
			ValidateHost(host);
			// This call passes the constants rather than the ServerQualifiedName and
			// ServerFrameworkMethod properties, so changing those properties has no effect here.
			return base.RemoteSessionCall(SERVERQUALIFIEDNAME, SERVERFRAMEWORKMETHOD, host, id, classId, method, uiCulture, parameters);
		}

		/// <summary>
		/// Validate if host environment exists
		/// </summary>
		/// <param name="host">Host name</param>
		public static void ValidateHost(string host)
		{
			// The parse ignores case, so "designer" and "Designer" both pass; a numeric string
			// also passes because Enum.TryParse accepts numbers.
			if (Enum.TryParse<HostEnvironment>(host, true, out _) == false)
			{
				throw new InvalidOperationException(Properties.Resources.HostParameterError);
			}
		}
	}
}
