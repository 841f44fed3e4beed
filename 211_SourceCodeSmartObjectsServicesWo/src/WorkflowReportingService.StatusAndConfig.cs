/*
 * Builds the service-object descriptions for workflow event status and workflow priority, and
 * registers the settings this service exposes. Each Describe method creates a ServiceObject, adds
 * it to a folder from GetFolder, and registers that folder in the supplied collection. It then
 * adds one property per entry from GetWorkflowProperties and attaches a single List method whose
 * return properties come from GetReturnProps. GetConfigSection adds the connection-string and
 * option settings before deferring to the base class.
 */
using System;
using System.Collections.Generic;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;


namespace SourceCode.SmartObjects.Services.WorkflowReporting
{
    public sealed partial class WorkflowReportingService : ServiceAssemblyBase, SourceCode.Hosting.Server.Interfaces.IHostableType
    {
        /// <summary>
        /// The incoming returnProps value is never read, because it is reassigned before use. Since
        /// it is passed by value, reassigning it does not change the caller's variable.
        /// </summary>
        private SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceObject DescribeWorkflowEventStatus(SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceFolders serviceFolders, SourceCode.SmartObjects.Services.ServiceSDK.Objects.ReturnProperties returnProps)
        {
            SourceCode.SmartObjects.Services.ServiceSDK.Objects.InputProperties inputProperties = new SourceCode.SmartObjects.Services.ServiceSDK.Objects.InputProperties();
            SourceCode.SmartObjects.Services.ServiceSDK.Objects.RequiredProperties requiredProperties = new SourceCode.SmartObjects.Services.ServiceSDK.Objects.RequiredProperties();
            SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceObject ExtTable = new SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceObject("WorkflowEventStatus");
            ExtTable.Type = "workflowEventStatus";
            ExtTable.Active = true;

            // The folder is registered with serviceFolders only after ExtTable has been added to
            // it. The object's metadata is filled in afterwards, on the same instance.
            SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceFolder SOFolder = GetFolder("Workflow Event Status", "WorkflowEventStatus");

            SOFolder.Add(ExtTable);

            serviceFolders.Create(SOFolder);

            ExtTable.MetaData.DisplayName = "WorkflowEventStatus";
            ExtTable.MetaData.Description = "";

            // Properties are taken from the "WorkflowStatus" set, not one named after this object.
            // Each is created with an empty string and the "Workflow" label as the remaining
            // GetProperty arguments.
            foreach (WorkflowProperty workflowProp in this.GetWorkflowProperties("WorkflowStatus"))
			{
            ExtTable.Properties.Create(this.GetProperty(workflowProp.DisplayName, workflowProp.Name, "", workflowProp.Type, workflowProp.SOType, "Workflow"));
			}

            // The freshly created collection is immediately replaced by GetReturnProps' result, so
            // only that result reaches GetMethod.
            returnProps = new SourceCode.SmartObjects.Services.ServiceSDK.Objects.ReturnProperties();
            returnProps = GetReturnProps("ListWorkflowStatus");
            // GroupName is the only input for this list. Required properties are passed as null
            // rather than as an empty collection.
            inputProperties.Add(new SourceCode.SmartObjects.Services.ServiceSDK.Objects.Property("GroupName", "System.String", SoType.Text, new SourceCode.SmartObjects.Services.ServiceSDK.Objects.MetaData("GroupName", "GroupName")));
            requiredProperties = null;

            ExtTable.Methods.Create(GetMethod("List Workflow Event Status", "ListWorkflowEventStatus", SourceCode.SmartObjects.Services.ServiceSDK.Types.MethodType.List, requiredProperties, inputProperties, returnProps));

            return ExtTable;
        }
        private SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceObject DescribeWorkflowPriority(SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceFolders serviceFolders, SourceCode.SmartObjects.Services.ServiceSDK.Objects.ReturnProperties returnProps)
        {
            SourceCode.SmartObjects.Services.ServiceSDK.Objects.InputProperties inputProperties = new SourceCode.SmartObjects.Services.ServiceSDK.Objects.InputProperties();
            SourceCode.SmartObjects.Services.ServiceSDK.Objects.RequiredProperties requiredProperties = new SourceCode.SmartObjects.Services.ServiceSDK.Objects.RequiredProperties();
            SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceObject ExtTable = new SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceObject("WorkflowPriority");
            ExtTable.Type = "workflowPriority";
            ExtTable.Active = true;

            SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceFolder SOFolder = GetFolder("Workflow Priority", "WorkflowPriority");

            SOFolder.Add(ExtTable);

            serviceFolders.Create(SOFolder);

            ExtTable.MetaData.DisplayName = "WorkflowPriority";
            ExtTable.MetaData.Description = "";
            // Same pattern as the event-status object, but drawing on the "WorkflowPriority"
            // property set.
            foreach (WorkflowProperty workflowProp in this.GetWorkflowProperties("WorkflowPriority"))
			{
            ExtTable.Properties.Create(this.GetProperty(workflowProp.DisplayName, workflowProp.Name, "", workflowProp.Type, workflowProp.SOType, "Workflow"));
			}
			
            returnProps = new SourceCode.SmartObjects.Services.ServiceSDK.Objects.ReturnProperties();
            returnProps = GetReturnProps("ListWorkflowPriority");
            // Unlike the event-status list, this list declares no inputs: both input and required
            // properties are passed as null.
            inputProperties = null;
            requiredProperties = null;

            ExtTable.Methods.Create(GetMethod("List Workflow Priority", "ListWorkflowPriority", SourceCode.SmartObjects.Services.ServiceSDK.Types.MethodType.List, requiredProperties, inputProperties, returnProps));

            return ExtTable;
        }

        public override string GetConfigSection()
        {
            // The three connection-string settings use the four-argument Add overload with empty
            // defaults. The identity one takes its name from Resources instead of a literal.
            Service.ServiceConfiguration.Add("Workflow DB Connection String", true, "", true);
            Service.ServiceConfiguration.Add("Workflow LogDB Connection String", true, "", true);
            Service.ServiceConfiguration.Add(SourceCode.SmartObjects.Services.WorkflowReporting.Resources.IdentityDbString, true, "", true);
            // These two options are stored as string defaults "True" and "False", not as booleans.
            Service.ServiceConfiguration.Add("Use Native SQL Execution", "True");
            Service.ServiceConfiguration.Add("DifferentSQLServer", "False");
            // The debugging flag uses a three-argument overload with a "False" default.
            Service.ServiceConfiguration.Add(SourceCode.SmartObjects.Services.WorkflowReporting.Resources.DebuggingEnabled, false, "False");
            // Impersonation is turned on for the service, but EnforceImpersonation is false, so it
            // is not enforced.
            Service.ServiceConfiguration.ServiceAuthentication.Impersonate = true;
            Service.ServiceConfiguration.ServiceAuthentication.EnforceImpersonation = false;
            // The base implementation is called last, so the section it returns is produced after
            // all the settings above have been added.
            return base.GetConfigSection();
        }
    }
}
