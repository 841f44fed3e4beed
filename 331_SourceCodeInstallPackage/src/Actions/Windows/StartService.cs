using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.Windows;

namespace SourceCode.Install.Package.Actions.Windows
{
	/// <summary>
	/// Starts the Windows service a target names in its Destination, waiting up to TimeOut
	/// seconds for it to run.
	/// </summary>
	public class StartService : ActionBase, ISpecialVariableStorage
	{
		public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection
		{
			new TargetParameter("Destination") { DesiredvalueType = DesiredValueType.String },
			new TargetParameter("TimeOut") { DefaultValue = Settings.LongProcessTimeOutInSeconds, Required = false }
		};

		public override bool Execute(Target target)
		{
			return Start(target.GetValue(TargetParameters["Destination"]), Convert.ToInt32(target.GetValue(TargetParameters["TimeOut"])));
		}

		public static bool Start(string serviceName)
		{
			return Start(serviceName, Settings.LongProcessTimeOutInSeconds);
		}

		public static bool Start(string serviceName, int timeOutInSeconds)
		{
			try
			{
				var started = Services.StartService(Environment.MachineName, serviceName, timeOutInSeconds);
				Log.Write($"Service {serviceName} running: {started}");
				return started;
			}
			catch (Exception ex)
			{
				Log.WriteError($"Could not start service {serviceName}: {ex.Message}");
				return false;
			}
		}

		/// <summary>
		/// The variables its targets refer to, such as the service name.
		/// </summary>
		public List<string> GetSpecialVariables()
		{
			return Targets.SelectMany(t => t.GetVariables()).Distinct().ToList();
		}
	}
}
