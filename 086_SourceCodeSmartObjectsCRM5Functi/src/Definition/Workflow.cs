/*
 * Declares a workflow service object with two methods that share one property list.
 * ListCRMWorkflows takes the connection pair and returns WorkflowId and WorkflowName columns.
 * StartCRMWorkflow takes the connection pair, an EntityId and a WorkflowId, and returns a JobId.
 * Since both methods use the same WorkflowId property, an id read from the list can be supplied
 * unchanged to the start method. DescribeSchema adds the properties, then the two methods, and
 * registers the object last.
 */
using System;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.CRM5Functions.Definition
{
    class Workflow
    {
        internal void DescribeSchema(ServiceInstance Service)
        {

            ServiceObject obj = new ServiceObject();
            obj.Active = true;
            obj.Name = "CRM5 Workflow";
            obj.MetaData.DisplayName = "CRM5 Workflow";
            DescribeProperties(obj);
            DescribeStartCRMWorkflow(obj);
            DescribeListCRMWorkflows(obj);
            Service.ServiceObjects.Create(obj);
        }

        internal void DescribeProperties(ServiceObject serviceObject)
        {
            // Seven properties are added, each as a new instance. The three identifiers EntityId,
            // WorkflowId and JobId are typed Guid/System.Guid; the rest pair Text with
            // System.String.
            Property prop = new Property();
            prop.Name = "CRMServerURL";
            prop.MetaData.DisplayName = "CRM Server Url";
            prop.SoType = SoType.Text;
            prop.Type = "System.String";
            serviceObject.Properties.Add(prop);
            prop = new Property();
            prop.Name = "OrganizationName";
            prop.MetaData.DisplayName = "Organization Name";
            prop.SoType = SoType.Text;
            prop.Type = "System.String";
            serviceObject.Properties.Add(prop);
            prop = new Property();
            prop.Name = "EntityType";
            prop.MetaData.DisplayName = "Entity Type";
            prop.SoType = SoType.Text;
            prop.Type = "System.String";
            serviceObject.Properties.Add(prop);
            prop = new Property();
            prop.Name = "EntityId";
            prop.MetaData.DisplayName = "Entity Id";
            prop.SoType = SoType.Guid;
            prop.Type = "System.Guid";
            serviceObject.Properties.Add(prop);
            prop = new Property();
            prop.Name = "WorkflowId";
            prop.MetaData.DisplayName = "Workflow Id";
            prop.SoType = SoType.Guid;
            prop.Type = "System.Guid";
            serviceObject.Properties.Add(prop);
            prop = new Property();
            prop.Name = "WorkflowName";
            prop.MetaData.DisplayName = "Workflow Name";
            prop.SoType = SoType.Text;
            prop.Type = "System.String";
            serviceObject.Properties.Add(prop);
            prop = new Property();
            prop.Name = "JobId";
            prop.MetaData.DisplayName = "Job Id";
            prop.SoType = SoType.Guid;
            prop.Type = "System.Guid";
            serviceObject.Properties.Add(prop);
        }

        internal void DescribeStartCRMWorkflow(ServiceObject serviceObject)
        {
            // All four inputs are required. EntityType is not among them, so the entity is given
            // only by EntityId. JobId is the single return value.
            Method method = new Method("StartCRMWorkflow");
            method.Type = MethodType.Read;
            method.MetaData.DisplayName = "Start CRM Workflow";
            method.InputProperties.Add("CRMServerURL");
            method.InputProperties.Add("OrganizationName");
            method.InputProperties.Add("EntityId");
            method.InputProperties.Add("WorkflowId");
            method.Validation.RequiredProperties.Add("CRMServerURL");
            method.Validation.RequiredProperties.Add("OrganizationName");
            method.Validation.RequiredProperties.Add("EntityId");
            method.Validation.RequiredProperties.Add("WorkflowId");
            method.ReturnProperties.Add("JobId");
            serviceObject.Methods.Add(method);
        }

        internal void DescribeListCRMWorkflows(ServiceObject serviceObject)
        {
            // A List method whose only inputs, both required, are the server URL and the
            // organization name. Each returned row carries a WorkflowId and a WorkflowName.
            Method method = new Method("ListCRMWorkflows");
            method.Type = MethodType.List;
            method.MetaData.DisplayName = "List CRM Workflows";
            method.InputProperties.Add("CRMServerURL");
            method.InputProperties.Add("OrganizationName");
            method.Validation.RequiredProperties.Add("CRMServerURL");
            method.Validation.RequiredProperties.Add("OrganizationName");
            method.ReturnProperties.Add("WorkflowId");
            method.ReturnProperties.Add("WorkflowName");
            serviceObject.Methods.Add(method);       
        }
    }
}
