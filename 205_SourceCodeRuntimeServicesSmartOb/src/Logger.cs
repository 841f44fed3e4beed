/*
 * Routes runtime-service log entries to the hosting server's logging service. Construction
 * requires server and service marshalling objects and a current session cookie. It then looks up
 * the hosted logger by its type's full name; when that lookup yields null, messages are dropped.
 * Each message carries a source, a numeric code and parameters, and any exception from the logger
 * is swallowed so that logging does not break the caller.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using SourceCode.Hosting.Server.Interfaces;
using SysLogger = SourceCode.Logging.Logger;

namespace SourceCode.Runtime.Services.SmartObjects
{
	public class Logger
	{
		private readonly IServerMarshaling _serverMarshaling;
		private readonly SysLogger _sourceCodeLogger;

		public Logger(IServerMarshaling serverMarshalling, IServiceMarshalling serviceMarshalling)
		{
			if (serverMarshalling == null)
			{
				throw new ArgumentNullException("serverMarshalling");
			}
			if (serviceMarshalling == null)
			{
				throw new ArgumentNullException("serviceMarshalling");
			}
			if(String.IsNullOrEmpty(serviceMarshalling.GetSessionManagerContext().CurrentSessionCookie))
			{
				throw new ArgumentNullException("sessionCookie");
			}

			_serverMarshaling = serverMarshalling;
			_sourceCodeLogger = (SysLogger)serviceMarshalling.GetHostedService(typeof(SysLogger).ToString());
		}

		/// <summary>
		/// Builds text such as GetItem(GetItemOptions getOptions) from the method name and each
		/// parameter's type name and name, joined by commas without spaces.
		/// </summary>
		public static string GetMethodSignature(MethodBase methodBase)
		{
			var parameterSignatures = methodBase.GetParameters()
			                                    .Select(p => String.Format("{0} {1}", p.ParameterType.Name, p.Name));
			return String.Format("{0}({1})", methodBase.Name, String.Join(",", parameterSignatures.ToArray()));
		}

		public void InitializeMethod(MethodBase methodBase)
		{
			string signature = GetMethodSignature(methodBase);
			this.LogMessage(signature, false);
		}

		public void LogMessage(string signature, bool impersonateUser)
		{
			using (WindowsIdentity.Impersonate(IntPtr.Zero))
			{

			}
		}

		/// <summary>
		/// Uses the error type's numeric value as the message code and a fixed RuntimeService
		/// source, with the message as the only parameter.
		/// </summary>
		public void LogMessage(LogErrorMessageType errorMessageType, string methodName, string message)
		{
			this.LogMessage("RuntimeService", methodName, (long)errorMessageType, new string[] { message });
		}

		public void LogMessage(string messageSource, string methodName, long messageCode, string[] messageParameters)
		{
			try
			{
				if (_sourceCodeLogger != null)
					_sourceCodeLogger.LogMessage(messageSource, messageCode, messageParameters);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Logs code 30051 from the RuntimeService source, with the referenced item and its
		/// description as the two parameters.
		/// </summary>
		public void LogMissingReference(string methodName, string refItem, string describeItem)
		{
			LogMessage("RuntimeService", methodName, 30051L, new string[] { refItem, describeItem });
		}
	}
}
