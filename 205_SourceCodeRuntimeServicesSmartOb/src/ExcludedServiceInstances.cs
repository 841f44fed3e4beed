/*
 * Holds a fixed set of seven service type names, built once by the static constructor from
 * Constants; Contains checks exact, case-sensitive membership.
 */
namespace SourceCode.Runtime.Services.SmartObjects
{
	using System.Collections.Generic;

	public static class ExcludedServiceInstances
	{
		static readonly HashSet<string> _serviceInstances;

		static ExcludedServiceInstances()
		{
			if (_serviceInstances == null)
			{
				_serviceInstances = new HashSet<string>();
				LoadServices();
			}
		}

		/// <summary>
		/// A null argument returns false.
		/// </summary>
		public static bool Contains(string serviceType)
		{
			return _serviceInstances.Contains(serviceType);
		}

		private static void LoadServices()
		{
			_serviceInstances.Add(Constants.WorkflowServiceType);
			_serviceInstances.Add(Constants.WorkflowReportingServiceType);
			_serviceInstances.Add(Constants.SmartBoxType);
			_serviceInstances.Add(Constants.SalesforceServiceType);
			_serviceInstances.Add(Constants.ConnectServiceType);
			_serviceInstances.Add(Constants.SharePointServiceType);
			_serviceInstances.Add(Constants.SmartObjectServiceFunctionsServiceType);
		}
	}
}
