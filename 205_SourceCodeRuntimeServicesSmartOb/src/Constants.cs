/*
 * Holds string keys, fully qualified service broker type names and one fixed service instance GUID
 * shared across the namespace. ExcludedServiceInstances and ExcludedServiceObjectTypes build their
 * sets from some of the type names and compare them with exact, case-sensitive string equality, so
 * a type name must be written exactly as the service reports it. The remaining type names and keys
 * are not read by either set.
 */
namespace SourceCode.Runtime.Services.SmartObjects
{
	using System;

	/// <summary>
	/// Values declared const are copied into assemblies that reference them at compile time, so
	/// changing one needs those assemblies rebuilt.
	/// </summary>
	public static class Constants
	{
		public const string ActivityName = "ActivityName";
		/// <summary>
		/// ConnectServiceType, WorkflowReportingServiceType and SalesforceServiceType are in both
		/// exclusion sets.
		/// </summary>
		public const string ConnectServiceType = "SourceCode.SmartObjects.Services.ConnectService.ConnectService";
		public const string Crm5EntityServiceType = "SourceCode.SmartObjects.CRM5Entity.CRMEntityService";
		public const string CrmEntityServiceType = "SourceCode.SmartObjects.CRMEntity.CRMEntityService";
		public const string SmartBoxType = "SourceCode.SmartObjects.Services.SmartBox.SBService";
		public const string WCFServiceType = "SourceCode.SmartObjects.Services.Endpoints.WCFService.WCFServiceBroker";
		public const string WorkflowReportingServiceType = "SourceCode.SmartObjects.Services.WorkflowReporting.WorkflowReportingService";
		/// <summary>
		/// WorkflowServiceType, SmartBoxType, SharePointServiceType and
		/// SmartObjectServiceFunctionsServiceType are only in ExcludedServiceInstances.
		/// </summary>
		public const string WorkflowServiceType = "SourceCode.SmartObjects.Services.Workflow.WorkflowService";
		public const string AzureServicetype = "SourceCode.SmartObjects.Services.AzureActiveDirectory.AadServiceBroker";
		public const string SharePointServiceType = "SourceCode.SmartObjects.Services.SharePoint.SharePointService";
		public const string SmartObjectServiceFunctionsServiceType = "SourceCode.SmartObjects.Services.SmartObjectServiceFunctions.SmartObjectServiceFunctionsService";
		public const string SharePointIntegrationServiceType = "SourceCode.SmartObjects.Services.SharePoint.Integration.IntegrationService";
		public const string PackageAndDeploymentServiceType = "SourceCode.SmartObjects.Services.Deployment.DeploymentService";
		public const string K2ManagementServiceType = "SourceCode.SmartObjects.Services.K2Management.K2ManagementBroker";
		public const string ADService2 = "SourceCode.SmartObjects.Services.AD.ADService";
		public const string AccountManagementServiceType = "SourceCode.SmartObjects.Services.ActiveDirectoryAccountManagement.AccountManagementService";
		public const string SQLServerService = "SourceCode.SmartObjects.Services.SQL.SqlServerService";
		public const string MobileServiceType = "SourceCode.SmartObjects.Services.MobileService.MobileServiceBroker";
		public const string Data = "Data";
		public const string EventName = "EventName";
		public const string ProcessFullName = "ProcessFullName";
		public const string SalesforceServiceType = "SourceCode.SmartObjects.Services.Salesforce";
		public const string ServerName = "RuntimeService";
		public const string SmartObjectClientServerType = "SourceCode.SmartObjects.Runtime.SmartObjectClientServer";
		public const string SmartObjectManagementServerType = "SourceCode.SmartObjects.Runtime.SmartObjectManagementServer";
		public const string WorkflowReferenceActivityType = "Activity";
		public const string WorkflowReferenceProcessType = "Process";
		public const string InternalNameProperty = "InternalName";

		/// <summary>
		/// A Guid cannot be const, so this is static readonly and read at run time.
		/// </summary>
		public static readonly Guid SmartBoxServiceInstanceGuid = new Guid("e5609413-d844-4325-98c3-db3cacbd406d");
	}
}
