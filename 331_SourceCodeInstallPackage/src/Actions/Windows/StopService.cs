using System;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.Windows;

namespace SourceCode.Install.Package.Actions.Windows
{
	/// <summary>
	/// Stops the Windows service a target names in its Destination, waiting up to TimeOut
	/// seconds for it to stop.
	/// </summary>
	public class StopService : ActionBase
	{
		public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection
		{
			new TargetParameter("Destination") { DesiredvalueType = DesiredValueType.String },
			new TargetParameter("TimeOut") { DefaultValue = Settings.LongProcessTimeOutInSeconds, Required = false }
		};

		public override bool Execute(Target target)
		{
			var serviceName = target.GetValue(TargetParameters["Destination"]);
			var stopped = Services.StopService(Environment.MachineName, serviceName, Convert.ToInt32(target.GetValue(TargetParameters["TimeOut"])));
			Log.Write($"Service {serviceName} stopped: {stopped}");
			return stopped;
		}
	}
}
