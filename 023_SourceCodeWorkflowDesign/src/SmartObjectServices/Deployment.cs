/*
 * Registers the SmartObject service deployment tasks on a deployment target and adds per-process
 * service descriptions to a deployment package. GetDeploymentTask looks up a task by its resource
 * text and creates it only when it is absent, so repeated calls for the same target and type share
 * one task. SetPackageResource likewise keys each resource by kind and process Guid, and builds
 * the XML only when that key is missing. Both methods switch on ServiceInstanceType, which selects
 * the workflow or the workflow reporting variant.
 */
using System;
using System.IO;

using SourceCode.Framework.Deployment;
using SourceCode.SmartObjects.Client;
using ConfigurationManager = SourceCode.Configuration.ConfigurationManager;
using System.Threading.Tasks;

namespace SourceCode.Workflow.Design.SmartObjectServices
{
	public class Deployment
	{
		//Task specific
        public enum ServiceInstanceType
		{
            WorkflowService,
            WorkflowReportingService
		}

        /// <summary>
        /// Resolved against the configuration folder when a task is created. Both task types are
        /// loaded from this one assembly.
        /// </summary>
        private const string TaskAssemblyFile = @"SourceCode.DeploymentTasks.dll";

        private const string TaskType_WorkflowService = @"SourceCode.DeploymentTasks.SmartObjectServices.WorkflowServiceTask";
        /// <summary>
        /// The workflow service task gets a lower ExecutionOrder value (100) than the reporting
        /// task (105), so the two keep a fixed relative order on the target.
        /// </summary>
        private const int TaskExecutionOrder_WorkflowService = 100;

        private const string TaskType_WorkflowReportingService = @"SourceCode.DeploymentTasks.SmartObjectServices.WorkflowReportingServiceTask";
        private const int TaskExecutionOrder_WorkflowReportingService = 105;

		public DeploymentTask GetDeploymentTask(ServiceInstanceType servicetype, Workflow.Authoring.Process process, DeploymentTarget target)
		{
			// Stays null if servicetype matches neither case, and in that case the caller receives
			// null.
			DeploymentTask task = null;
			string taskText = string.Empty;

			switch (servicetype)
			{
                case ServiceInstanceType.WorkflowService:
                    {
                        taskText = Resources.Resource.Task_Text_WorkflowService;
                        // The task text doubles as the lookup key, so a target that already holds
                        // a task with this text gets that task back unchanged instead of a second
                        // copy.
                        if (!target.Tasks.Contains(taskText))
                        {
                            task = new DeploymentTask();
                            task.Text = taskText;
                            task.Description = Resources.Resource.Task_Description_WorkflowService;
                            task.AssemblyFile = Path.Combine(ConfigurationManager.ConfigurationFolder, TaskAssemblyFile);
                            task.Type = TaskType_WorkflowService;
                            task.ExecutionOrder = TaskExecutionOrder_WorkflowService;

                            target.Tasks.Add(task);
                        }
                        else
                        {
                            task = target.Tasks[taskText];
                        }
                    }
                    break;

                case ServiceInstanceType.WorkflowReportingService:
                    {
                        taskText = Resources.Resource.Task_Text_WorkflowReportingService;
                        if (!target.Tasks.Contains(taskText))
                        {
                            task = new DeploymentTask();
                            task.Text = taskText;
                            task.Description = Resources.Resource.Task_Description_WorkflowReportingService;
                            task.AssemblyFile = Path.Combine(ConfigurationManager.ConfigurationFolder, TaskAssemblyFile);
                            task.Type = TaskType_WorkflowReportingService;
                            task.ExecutionOrder = TaskExecutionOrder_WorkflowReportingService;

                            target.Tasks.Add(task);
                        }
                        else
                        {
                            task = target.Tasks[taskText];
                        }
                    }
                    break;
			}

			return task;
		}



        public void SetPackageResource(ServiceInstanceType servicetype, Workflow.Authoring.Process process, Framework.PersistableObjectList< Workflow.Design.Associations.Association > association, Workflow.Design.SmartObjectServices.SmartObjectServicesDesignerMappingCollection mappings, bool useSmartObjectServicesDesignerMapping, SmartObjectCreation smartObjectCreation, DeploymentPackage package)
		{
			switch (servicetype)
			{
                case ServiceInstanceType.WorkflowService:
                    // For a process whose Guid is G, the resource name is "WorkflowServiceDetails
                    // G". An existing resource with that name is left as it is, so only the first
                    // call per process adds one.
                    if ( package.Resources.Contains(String.Format("WorkflowServiceDetails {0}", process.Guid)) == false)
                    {
                        // The service object is disposed after the item has been built and
                        // serialized to XML.
                        using (WorkflowService service = new WorkflowService())
                        {
                            package.Resources.Add(new DeploymentPackageResource(ResourceGroups.WorkflowSmartObjects, String.Format("WorkflowServiceDetails {0}", process.Guid), service.BuildServiceItemObject(process, association, mappings, useSmartObjectServicesDesignerMapping, smartObjectCreation).ToXmlString()));
                        }
                    }
                    break;
                case ServiceInstanceType.WorkflowReportingService:
                    // Follows the same pattern with the "WorkflowReportingServiceDetails" prefix
                    // and the reporting resource group, so both kinds of resource can exist for
                    // one process.
                    if ( package.Resources.Contains(String.Format("WorkflowReportingServiceDetails {0}", process.Guid)) == false)
                    {
                        using (WorkflowReportingService service = new WorkflowReportingService())
                        {
                            package.Resources.Add(new DeploymentPackageResource(ResourceGroups.WorkflowReportingSmartObjects, String.Format("WorkflowReportingServiceDetails {0}", process.Guid), service.BuildServiceItemObject(process, association, mappings, useSmartObjectServicesDesignerMapping, smartObjectCreation).ToXmlString()));
                        }
                    }
                     break;
			}
		}

	}
}
