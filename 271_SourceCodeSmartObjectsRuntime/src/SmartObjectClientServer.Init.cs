using System;
using SourceCode.Data;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using SourceCode.SmartObjects.Interfaces;

namespace SourceCode.SmartObjects.Runtime
{
	public partial class SmartObjectClientServer
	{
		/// <summary>
		/// Called by the host when it loads the server and for each session's instance. The first
		/// call reads the SmartObjects runtime configuration (the SmartBrokerDB connection, the
		/// command timeout, the transfer page size and the package logging) and hosts the
		/// SmartObject service for the other hosted servers.
		/// </summary>
		public void Init(IServiceMarshalling ServiceMarshalling, IServerMarshaling ServerMarshaling)
		{
			const string methodName = "Init";
			try
			{
				_serverMarchaling = ServerMarshaling;
				_serviceMarshalling = ServiceMarshalling;
				_nlbManager = _serviceMarshalling.GetLoadBalancedServerManagerContext();
				if (_logger == null && ServiceMarshalling.IsServiceHosted(typeof(ILogger).ToString()))
				{
					_logger = (ILogger)ServiceMarshalling.GetHostedService(typeof(ILogger).ToString());
				}
				LogMessage(string.Empty, methodName, 10500, new string[0]);
				DisplayAssemblyInformation(methodName);
				SecurityManager = ServerMarshaling.GetSecurityManagerContext();

				if (!_gotConfiguration)
				{
					var configuration = Configuration.ConfigurationManager.SmartObjectsRuntimeConfiguration;
					_dacSettings = new DacSettings(Configuration.Constants.SmartBrokerDBConnectionStringName);
					_dacSettings.CommandTimeout = configuration.CommandTimeout ?? ServiceBrokerStore.Store._defaultCommandTimeout;
					if (configuration.BufferRecords > 0)
					{
						_transferRecords = configuration.BufferRecords;
					}
					SetLoggingVariables();

					if (!ServiceMarshalling.IsServiceHosted(typeof(ISmartObjectService).ToString()))
					{
						ServiceMarshalling.AddHostedService(typeof(ISmartObjectService), new SmartObjectService(SecurityManager));
					}
					_gotConfiguration = true;
					LogMessage(string.Empty, methodName, 10505, new string[0]);
				}
			}
			catch (Exception ex)
			{
				throw LogException(ex, methodName);
			}
		}
	}
}
