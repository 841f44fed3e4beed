using System;
using System.Linq;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using Microsoft.Xrm.Sdk;
using System.Data;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Query;
using Microsoft.Xrm.Sdk.Client;

namespace SourceCode.SmartObjects.CRM5Functions.Execution
{
	class Workflow
	{
		private Configuration _config;

		internal Workflow(Configuration config)
		{
			_config = config;
		}

		/// <summary>
		/// Starts an on-demand workflow against one record and returns a one-row table holding the
		/// async job id. EntityId and WorkflowId must parse as Guids, so a bad value throws before
		/// any CRM call.
		/// </summary>
		internal DataTable ExecuteStartCRMWorkflow(ServiceInstance serviceInstance, ServiceObject serviceObject)
		{
			//Get Method Parameters
			string crmServerUrl = serviceObject.Properties["CRMServerURL"].Value.ToString();
			string orgName = serviceObject.Properties["OrganizationName"].Value.ToString();
			Guid entityId = new Guid(serviceObject.Properties["EntityId"].Value.ToString());
			Guid workflowId = new Guid(serviceObject.Properties["WorkflowId"].Value.ToString());
			DataTable res = null;
			try
			{
				string user = null, domain = null, password = null;

				//Get Credentials from the service authentication
				Utils.GetUser(serviceInstance, ref domain, ref user, ref password);

				string entityUserGuid = null;
				//Impersonate the user and get the user Guid from CRM.
				if (domain != null && user != null && password == null)
				{
					entityUserGuid = Utils.GetImpersonateGuid(crmServerUrl, orgName, domain, user);

					//Clear username and pssword, because it will cause conflicts while configuring CRMService
					domain = null;
					user = null;
				}

				// Get the OrganizationService for the specified CRM Server.
				//This helper function handles any authentication requirements 
				//that must be met before a service can be invoked.
				IOrganizationService service = Utils.GetCrmService(crmServerUrl, orgName, entityUserGuid, domain, user, password);

				// Create the request object.
				ExecuteWorkflowRequest request = new ExecuteWorkflowRequest();

				// Set the request properties.
				request.WorkflowId = workflowId;

				// Optional - specify an entity to be acted upon by the workflow.
				request.EntityId = entityId;

				// Execute the request.
				ExecuteWorkflowResponse response = new ExecuteWorkflowResponse();
				response = (ExecuteWorkflowResponse)service.Execute(request);
				Guid AsyncJobId = response.Id;
				res = new DataTable("resultTable");
				res.Columns.Add("JobId", typeof(Guid));
				res.AcceptChanges();
				DataRow row = res.NewRow();
				// The job id is written in "B" format, with braces, into the Guid column.
				row["JobId"] = AsyncJobId.ToString("B");
				res.Rows.Add(row);
				res.AcceptChanges();

			}
			finally { }

			return res;
		}

		/// <summary>
		/// Returns the id and name of every workflow definition that can be run on demand. The
		/// lookup follows the same impersonation rules as starting a workflow.
		/// </summary>
		internal DataTable ExecuteGetCRMWorkflows(ServiceInstance serviceInstance, ServiceObject serviceObject)
		{
			//Get Method Parameters
			string crmServerUrl = serviceObject.Properties["CRMServerURL"].Value.ToString();
			string orgName = serviceObject.Properties["OrganizationName"].Value.ToString();
			DataTable res = null;
			IOrganizationService service = null;
			try
			{
				string user = null, domain = null, password = null;

				Utils.GetUser(serviceInstance, ref domain, ref user, ref password);

				string entityUserGuid = null;
				//Impersonate the user and get the user Guid from CRM.
				if (domain != null && user != null && password == null)
				{
					entityUserGuid = Utils.GetImpersonateGuid(crmServerUrl, orgName, domain, user);

					//Clear username and pssword, because it will cause conflicts while configuring CRMService
					domain = null;
					user = null;
				}

				// Get the OrganizationService for the specified CRM Server.
				//This helper function handles any authentication requirements 
				//that must be met before a service can be invoked.
				service = Utils.GetCrmService(crmServerUrl, orgName, entityUserGuid, domain, user, password);

				res = new DataTable("resultTable");
				res.Columns.Add("WorkflowId", typeof(Guid));
				res.Columns.Add("WorkflowName", typeof(String));
				res.AcceptChanges();

				var query = new QueryExpression
				{
					EntityName = "workflow",
					ColumnSet = new ColumnSet(true),
					Criteria = new FilterExpression(),
				};
				// Criteria - type = 1 (Definition), ondemand = true
				query.Criteria.AddCondition("type", ConditionOperator.Equal, 1);
				// Only workflows flagged as on demand are listed, since only those can be started
				// from here.
				query.Criteria.AddCondition("ondemand", ConditionOperator.Equal, true);

				var wfEnts = service.RetrieveMultiple(query).Entities;

				foreach (var wfEnt in wfEnts)
				{
					DataRow row = res.NewRow();
					row["WorkflowId"] = wfEnt.Id;
					// Every returned workflow must carry a "name" attribute; the indexer throws
					// for any record without one.
					var wfName = wfEnt.Attributes["name"].ToString();
					row["WorkflowName"] = wfName;
					res.Rows.Add(row);
				}


			}
			finally
			{
				service = null;
			}

			return res;
		}
	}
}
