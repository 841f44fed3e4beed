/*
 * Holds a fixed set of three service type names, all also in ExcludedServiceInstances, built once
 * at type load; Contains matches exactly and case-sensitively.
 */
namespace SourceCode.Runtime.Services.SmartObjects
{
	using System.Collections.Generic;

	internal static class ExcludedServiceObjectTypes
	{
		static readonly HashSet<string> _serviceTypes;

		static ExcludedServiceObjectTypes()
		{
			if (_serviceTypes == null)
			{
				_serviceTypes = new HashSet<string>();
				LoadServiceTypes();
			}
		}

		public static bool Contains(string serviceType)
		{
			return _serviceTypes.Contains(serviceType);
		}

		private static void LoadServiceTypes()
		{
			_serviceTypes.Add(Constants.WorkflowReportingServiceType);
			_serviceTypes.Add(Constants.SalesforceServiceType);
			_serviceTypes.Add(Constants.ConnectServiceType);
		}
	}
}
