using System;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Common.DeploymentDataObjects.SmartObjectServices;
using SsRes = SourceCode.Workflow.Design.SmartObjectServices.Resources.Resource;
using Auth = SourceCode.Workflow.Authoring;
using Design = SourceCode.Workflow.Design;

namespace SourceCode.Workflow.Design.SmartObjectServices
{
	/// <summary>
	/// Provides base functionality for the K2 SmartObject Services Workflow Service as well as the K2 SmartObject Service.
	/// </summary>
	public class WorkflowService : ServiceBase
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="WorkflowService"/> class.
		/// </summary>
		public WorkflowService() : base() { }

		/// <summary>
		/// Gets the name of the service instance GUID configuration.
		/// </summary>
		/// <value>The name of the service instance GUID config.</value>
		internal override string ServiceInstanceGuidConfigName
		{
			// Separate config key from the reporting service, so each has its own instance.
			get { return SsRes.ServiceInstanceGuidConfigName_WorkflowService; }
		}

		/// <summary>
		/// Gets the name of the root category.
		/// </summary>
		/// <value>The name of the root category.</value>
		internal override string RootCategoryName
		{
			get { return SsRes.RootCategoryName_WorkflowService; }
		}

		/// <summary>
		/// Builds the service item object.
		/// </summary>
		/// <param name="process">The process.</param>
		/// <param name="association">The association.</param>
		/// <param name="mappings">The mappings.</param>
		/// <param name="useSmartObjectServicesDesignerMapping">if set to <c>true</c> [use smart object services designer mapping].</param>
		/// <param name="smartObjectCreation">The smart object creation type.</param>
		/// <returns>Service item.</returns>
		public override ServiceItem BuildServiceItemObject(Process process,SourceCode.Framework.PersistableObjectList<Design.Associations.Association> association, SmartObjectServicesDesignerMappingCollection mappings, bool useSmartObjectServicesDesignerMapping, SmartObjectCreation smartObjectCreation)
		{
			// The base call must run first to create the service item the objects are added to.
			ServiceItem serviceitem = base.BuildServiceItemObject(process, association, mappings, useSmartObjectServicesDesignerMapping, smartObjectCreation);
			ConfigureServiceItem(process, serviceitem);
			return serviceitem;
		}

		/// <summary>
		/// Fix the data type part, used for construction of the SmartObject property name for a Process/Activity data field
		/// </summary>
		/// <returns></returns>
		internal override string GetPropertyNameForDataField(DataField df)
		{
			string propName = string.Empty;
			switch (df.Scope)
			{
				case FieldScope.Activity:
				case FieldScope.Destination:
					// Unlike the reporting service, no data type part is included, so the name is
					// the field name plus the scope suffix only.
					propName = FixStringForService(df.Name + "_ActDataField");
					break;
				case FieldScope.Process:
					propName = FixStringForService(df.Name + "_ProcDataField");
					break;
			}
			return propName;
		}

		/// <summary>
		/// Fix the XML part, used for construction of the SmartObject property name for a Process/Activity data field
		/// </summary>
		/// <returns></returns>
		internal override string GetPropertyNameForXmlField(Auth.XmlField xmlf)
		{
			string propName = string.Empty;
			switch (xmlf.Scope)
			{
				case FieldScope.Activity:
				case FieldScope.Destination:
					propName = FixStringForService(xmlf.Name + "_ActXMLField");
					break;
				case FieldScope.Process:
					propName = FixStringForService(xmlf.Name + "_ProcXMLField");
					break;
			}
			return propName;
		}

		/// <summary>
		/// Configures the service item.
		/// </summary>
		/// <param name="process">The process.</param>
		/// <param name="serviceitem">The serviceitem.</param>
		private void ConfigureServiceItem(Process process, ServiceItem serviceitem)
		{
			//Create the smartobject information, for the process
			if (CreateSmartObject(SmartObjectType.Process, process.Guid))
			{
				//Create a new smartobject instance
				SmartObjectItem smo = new SmartObjectItem();
				//Add the information to the new smartobject instance
				smo.Guid = Mappings[process.Guid, SmartObjectServicesDesignerMappingCollection.GuidType.Designer].WorkflowSmartObjectGuid;
				// No prefix here, so names differ from the reporting service's "Rpt_" names for
				// the same process.
				smo.Name = FixStringForService(process.ProcSetFolderName + "_" + process.Name);
				smo.Displayname = process.Name + " Process Instances";
				smo.Description = process.Description;
				smo.ServiceInstanceExtenderType = "Process";
				smo.ServiceInstanceExtendName = FixStringForService(process.ProcSetFolderName + "_" + process.Name);

				//If the smartobject contain more information then the bare minimum, create the information as well
				if (!BasicSmartObjectInfoOnly)
				{
					smo.ServiceElement.Name = "ProcessFullName";
					smo.ServiceElement.Value = process.ProcSetFolderName + @"\" + process.Name;

					smo.CategoryPathFromRoot = new CategoryCollection();
					smo.CategoryPathFromRoot.Add(RootCategoryName);
					// Category path has no sub category: root, project, process.
					smo.CategoryPathFromRoot.Add(process.Project.Name);
					smo.CategoryPathFromRoot.Add(process.Name);

					smo.DefaultMethods = new DefaultMethodItem();
					smo.DefaultMethods.ReadMethod = string.Empty;
					smo.DefaultMethods.ListMethod = string.Empty;
					smo.DefaultMethods.ReadMethod = string.Empty;

					smo.Methods = new MethodCollection();
					smo.Properties = new PropertyCollection();
					smo.Properties = SetProperties(new DataFieldCollection[] { process.DataFields }, smo.Properties);
					smo.Properties = SetProperties(new XmlFieldCollection[] { process.XmlFields }, smo.Properties);

					//Create the assoications and add them to the smartobject instance
					smo.Associations = SetAssociations(Association, smo.Name);
				}

				//Add SMO to existing service item smo collection
				serviceitem.SmartObjects.Add(smo);
			}

			// Activities get no object of their own; only client events are visited, since they
			// are the user-facing tasks with actions.
			foreach (Auth.Activity act in process.Activities)
			{
				foreach (Auth.Event oev in act.Events)
				{
					if (oev.Type == EventTypes.Client)
					{ ConfigureServiceItem(oev, serviceitem); }
				}
			}
		}

		/// <summary>
		/// Configures the service item.
		/// </summary>
		/// <param name="eventitem">The eventitem.</param>
		/// <param name="serviceitem">The serviceitem.</param>
		private void ConfigureServiceItem(Event eventitem, ServiceItem serviceitem)
		{
			//Create the smartobject information, for the client event
			if (CreateSmartObject(SmartObjectType.Event, eventitem.Guid))
			{
				//Create a new base smartobject instance
				SmartObjectItem smo = new SmartObjectItem();
				//Add the information to the new smartobject instance
				smo.Guid = Mappings[eventitem.Guid, SmartObjectServicesDesignerMappingCollection.GuidType.Designer].WorkflowSmartObjectGuid;
				// Four-part name, e.g. "Sales_Order_Approve_Review" before fixing.
				smo.Name = FixStringForService(eventitem.Activity.Process.ProcSetFolderName + "_" +
							 eventitem.Activity.Process.Name + "_" +
							 eventitem.Activity.Name + "_" +
							 eventitem.Name);

				smo.Displayname = eventitem.Name + " Event Instances";

				smo.Description = eventitem.Description;
				smo.ServiceInstanceExtenderType = "Client";
				smo.ServiceInstanceExtendName = FixStringForService(eventitem.Activity.Process.ProcSetFolderName + "_" +
							 eventitem.Activity.Process.Name + "_" +
							 eventitem.Activity.Name + "_" +
							 eventitem.Name);

				//If the smartobject contain more information then the bare minimum, create the information as well
				if (!BasicSmartObjectInfoOnly)
				{
					smo.ServiceElement.Name = "ProcessFullName";
					smo.ServiceElement.Value = eventitem.Activity.Process.ProcSetFolderName + @"\" +
											 eventitem.Activity.Process.Name;

					smo.CategoryPathFromRoot = new CategoryCollection();
					smo.CategoryPathFromRoot.Add(RootCategoryName);
					smo.CategoryPathFromRoot.Add(eventitem.Project.Name);
					smo.CategoryPathFromRoot.Add(eventitem.Activity.Process.Name);
					smo.CategoryPathFromRoot.Add("Events");

					smo.DefaultMethods = new DefaultMethodItem();
					smo.DefaultMethods.ReadMethod = string.Empty;
					// Listing and reporting both point at the worklist method, so the default list
					// shows work items for this task.
					smo.DefaultMethods.ListMethod = "ListWorkListItems";
					smo.DefaultMethods.ReportMethod = "ListWorkListItems";

					// One execute method per event action, so each action can be run on a work
					// item.
					smo.Methods = SetMethods(eventitem);

					smo.Properties = new PropertyCollection();
					// Process fields come first, then the activity's own; both sets go into one
					// collection, so SetProperties must keep them apart through their scope
					// suffixes.
					smo.Properties = SetProperties(new DataFieldCollection[] { eventitem.Activity.Process.DataFields, eventitem.Activity.DataFields }, smo.Properties);
					smo.Properties = SetProperties(new XmlFieldCollection[] { eventitem.Activity.Process.XmlFields, eventitem.Activity.XmlFields }, smo.Properties);


					//Create the assoications and add them to the smartobject instance
					smo.Associations = SetAssociations(Association, smo.Name);
				}

				//Add SMO to existing service item smo collection
				serviceitem.SmartObjects.Add(smo);
			}
		}

		/// <summary>
		/// Sets the methods.
		/// </summary>
		/// <param name="eventitem">The eventitem.</param>
		/// <returns>Method collection.</returns>
		private MethodCollection SetMethods(Auth.Event eventitem)
		{
			MethodCollection methods = new MethodCollection();

			foreach (Auth.EventAction e in eventitem.Actions)
			{
				MethodItem method = new MethodItem();
				// Method name is fixed for the service while the display name keeps the action
				// name as written.
				method.Name = FixStringForService(e.Name);
				method.DisplayName = e.Name;
				method.Description = e.Description;
				method.Type = MethodItem.MethodType.Execute;
				methods.Add(method);
			}
			return methods;
		}
	}
}
