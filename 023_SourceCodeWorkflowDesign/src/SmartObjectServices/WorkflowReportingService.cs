using System;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Common.DeploymentDataObjects.SmartObjectServices;
using SsRes = SourceCode.Workflow.Design.SmartObjectServices.Resources.Resource;
using Auth = SourceCode.Workflow.Authoring;
using Design = SourceCode.Workflow.Design;

namespace SourceCode.Workflow.Design.SmartObjectServices
{
	/// <summary>
	/// Provides base functionality for the K2 SmartObject Services Report Service as well as the K2 Report Data SmartObject Service.
	/// </summary>
	public class WorkflowReportingService : ServiceBase
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="WorkflowReportingService"/> class.
		/// </summary>
		public WorkflowReportingService() : base() { }

		/// <summary>
		/// Gets the name of the service instance GUID configuration.
		/// </summary>
		/// <value>The name of the service instance GUID config.</value>
		internal override string ServiceInstanceGuidConfigName
		{
			// The config key that holds this service's instance Guid; it differs from the one used
			// by WorkflowService, so the two services keep separate instances.
			get { return SsRes.ServiceInstanceGuidConfigName_WorkflowReportingService; }
		}

		/// <summary>
		/// Gets the name of the root category.
		/// </summary>
		/// <value>The name of the root category.</value>
		internal override string RootCategoryName
		{
			get { return SsRes.RootCategoryName_WorkflowReportingService; }
		}

		/// <summary>
		/// Gets the name of the root subcategory.
		/// </summary>
		/// <value>The name of the root subcategory.</value>
		string RootSubCategoryName
		{
			get { return SsRes.RootSubCategoryName_WorkflowReportingService; }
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
		public override ServiceItem BuildServiceItemObject(Process process, SourceCode.Framework.PersistableObjectList<Design.Associations.Association> association, SmartObjectServicesDesignerMappingCollection mappings, bool useSmartObjectServicesDesignerMapping, SmartObjectCreation smartObjectCreation)
		{
			// The base call must run first: it returns the service item that the process, activity
			// and event smart objects are added to below.
			ServiceItem serviceitem = base.BuildServiceItemObject(process, association, mappings, useSmartObjectServicesDesignerMapping, smartObjectCreation);
			// Walks process, then its activities, then their events, adding one reporting smart
			// object per item the creation rules allow.
			ConfigureServiceItem(process, serviceitem);
			return serviceitem;
		}

		/// <summary>
		/// Fix the data type part, used for construction of the SmartObject property name for a Process/Activity data field
		/// </summary>
		/// <returns></returns>
		internal override string GetPropertyNameForDataField(DataField df)
		{
			// Scopes other than Activity, Destination and Process fall through the switch and
			// leave the name empty.
			string propName = string.Empty;
			switch (df.Scope)
			{
				case FieldScope.Activity:
				case FieldScope.Destination:
					// The data type is part of the name, so two fields with the same name but
					// different types get distinct properties, e.g. "Amount" of type Number
					// becomes "Amount_Int64_ActDataField" before fixing.
					propName = FixStringForService(String.Format("{0}_{1}_ActDataField", df.Name, PropertyNameDataTypePart(df.Type)));
					break;
				case FieldScope.Process:
					// Same shape as the activity case but with the "_ProcDataField" suffix, so a
					// process field and an activity field sharing a name do not collide.
					propName = FixStringForService(String.Format("{0}_{1}_ProcDataField", df.Name, PropertyNameDataTypePart(df.Type)));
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
			// As with data fields, an unhandled scope returns an empty name.
			string propName = string.Empty;
			switch (xmlf.Scope)
			{
				case FieldScope.Activity:
				case FieldScope.Destination:
					// XML field names carry no type part, only the scope suffix.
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
				smo.Guid = Mappings[process.Guid, SmartObjectServicesDesignerMappingCollection.GuidType.Designer].WorkflowReportingSmartObjectGuid;
				// The "Rpt_" prefix keeps this name apart from the WorkflowService name for the
				// same process, which has no prefix, e.g. folder "Sales" and process "Order" give
				// "Rpt_Sales_Order" before fixing.
				smo.Name = FixStringForService(String.Format("Rpt_{0}_{1}", process.ProcSetFolderName, process.Name));
				smo.Displayname = process.Name + " Process Instances";
				smo.Description = process.Description;
				smo.ServiceInstanceExtenderType = "process";
				// The extend name leaves out the "Rpt_" prefix; it identifies the process itself
				// rather than the smart object.
				smo.ServiceInstanceExtendName = FixStringForService(process.ProcSetFolderName + "_" + process.Name);

				//If the smartobject contain more information then the bare minimum, create the information as well
				if (!BasicSmartObjectInfoOnly)
				{
					smo.ServiceElement.Name = "ProcessFullName";
					// Full name uses a backslash between folder and process, e.g. "Sales\Order",
					// unlike the underscore used in names.
					smo.ServiceElement.Value = process.ProcSetFolderName + @"\" + process.Name;

					smo.CategoryPathFromRoot = new CategoryCollection();
					smo.CategoryPathFromRoot.Add(RootCategoryName);
					smo.CategoryPathFromRoot.Add(RootSubCategoryName);
					// Category path is root, sub category, project, process; activities and events
					// extend this path so they sit under their process.
					smo.CategoryPathFromRoot.Add(process.Project.Name);
					smo.CategoryPathFromRoot.Add(process.Name);

					smo.DefaultMethods = new DefaultMethodItem();
					smo.DefaultMethods.ReadMethod = string.Empty;
					smo.DefaultMethods.ListMethod = string.Empty;
					// ReportMethod is left unset here, while the event branch sets it to empty.
					smo.DefaultMethods.ReadMethod = string.Empty;

					smo.Methods = new MethodCollection();
					smo.Properties = new PropertyCollection();
					// Properties come from process-level fields only, data fields first and then
					// XML fields appended to the same collection.
					smo.Properties = SetProperties(new DataFieldCollection[] { process.DataFields }, smo.Properties);
					smo.Properties = SetProperties(new XmlFieldCollection[] { process.XmlFields }, smo.Properties);

					//Create a new association collection
					smo.Associations = new AssociationCollection();
					//Create the assoications and add them to the smartobject instance
					smo.Associations = SetAssociations(Association, smo.Name);
				}

				//Add SMO to existing service item smo collection
				serviceitem.SmartObjects.Add(smo);
			}

			// Activities are visited even when the process object itself was not created, so each
			// child decides on its own.
			foreach (Auth.Activity oact in process.Activities)
			{
				ConfigureServiceItem(oact, serviceitem);
			}
		}

		/// <summary>
		/// Configures the service item.
		/// </summary>
		/// <param name="activity">The activity.</param>
		/// <param name="serviceitem">The serviceitem.</param>
		private void ConfigureServiceItem(Auth.Activity activity, ServiceItem serviceitem)
		{
			//Create the smartobject information, for the process/activity
			if (CreateSmartObject(SmartObjectType.Activity, activity.Guid))
			{
				//Create a new smartobject instance
				SmartObjectItem smo = new SmartObjectItem();
				//Add the information to the new smartobject instance
				smo.Guid = Mappings[activity.Guid, SmartObjectServicesDesignerMappingCollection.GuidType.Designer].WorkflowReportingSmartObjectGuid;
				// Includes folder, process and activity name so activities of the same name in
				// different processes stay unique.
				smo.Name = FixStringForService(String.Format("Rpt_{0}_{1}_{2}", activity.Process.ProcSetFolderName, activity.Process.Name, activity.Name));
				smo.Displayname = activity.DisplayName;
				smo.Description = activity.Description;
				smo.ServiceInstanceExtenderType = "activity";
				smo.ServiceInstanceExtendName = FixStringForService(String.Format("{0}_{1}_{2}", activity.Process.ProcSetFolderName, activity.Process.Name, activity.Name));

				//If the smartobject contain more information then the bare minimum, create the information as well
				if (!BasicSmartObjectInfoOnly)
				{
					smo.ServiceElement.Name = "ProcessFullName";
					smo.ServiceElement.Value = activity.Process.ProcSetFolderName + @"\" + activity.Process.Name;

					smo.CategoryPathFromRoot = new CategoryCollection();
					smo.CategoryPathFromRoot.Add(RootCategoryName);
					smo.CategoryPathFromRoot.Add(RootSubCategoryName);
					smo.CategoryPathFromRoot.Add(activity.Project.Name);
					smo.CategoryPathFromRoot.Add(activity.Process.Name);
					smo.CategoryPathFromRoot.Add(activity.Name);

					smo.DefaultMethods = new DefaultMethodItem();
					smo.DefaultMethods.ReadMethod = string.Empty;
					smo.DefaultMethods.ListMethod = string.Empty;
					smo.DefaultMethods.ReadMethod = string.Empty;

					smo.Methods = new MethodCollection();
					smo.Properties = new PropertyCollection();
					// Activity reporting objects still take only the process's fields, not the
					// activity's own fields.
					smo.Properties = SetProperties(new DataFieldCollection[] { activity.Process.DataFields }, smo.Properties);
					smo.Properties = SetProperties(new XmlFieldCollection[] { activity.Process.XmlFields }, smo.Properties);

					//Create a new association collection
					smo.Associations = new AssociationCollection();

					//Create the assoications and add them to the smartobject instance
					smo.Associations = SetAssociations(Association, smo.Name);
				}

				//Add SMO to existing service item smo collection
				serviceitem.SmartObjects.Add(smo);
			}

			// Every event of the activity is visited, whatever its type; WorkflowService visits
			// client events only.
			foreach (Auth.Event oev in activity.Events)
			{
				ConfigureServiceItem(oev, serviceitem);
			}
		}

		/// <summary>
		/// Configures the service item.
		/// </summary>
		/// <param name="eventitem">The eventitem.</param>
		/// <param name="serviceitem">The serviceitem.</param>
		private void ConfigureServiceItem(Auth.Event eventitem, ServiceItem serviceitem)
		{
			//Create the smartobject information, for the process/activity
			if (CreateSmartObject(SmartObjectType.Event, eventitem.Guid))
			{
				//Create a new smartobject instance
				SmartObjectItem smo = new SmartObjectItem();
				//Add the information to the new smartobject instance
				smo.Guid = Mappings[eventitem.Guid, SmartObjectServicesDesignerMappingCollection.GuidType.Designer].WorkflowReportingSmartObjectGuid;
				// Four-part name, e.g. "Rpt_Sales_Order_Approve_Notify" before fixing.
				smo.Name = FixStringForService(String.Format("Rpt_{0}_{1}_{2}_{3}",
					eventitem.Activity.Process.ProcSetFolderName, eventitem.Activity.Process.Name, eventitem.Activity.Name, eventitem.Name));

				smo.Displayname = eventitem.Name + " Event Instances";

				smo.Description = eventitem.Description;
				smo.ServiceInstanceExtenderType = "event";
				smo.ServiceInstanceExtendName = FixStringForService(
					eventitem.Activity.Process.ProcSetFolderName + "_" +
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
					smo.CategoryPathFromRoot.Add(RootSubCategoryName);
					smo.CategoryPathFromRoot.Add(eventitem.Project.Name);
					smo.CategoryPathFromRoot.Add(eventitem.Activity.Process.Name);
					smo.CategoryPathFromRoot.Add(eventitem.Activity.Name);
					// The fixed "Events" segment groups all event objects under their activity.
					smo.CategoryPathFromRoot.Add("Events");

					smo.DefaultMethods = new DefaultMethodItem();
					smo.DefaultMethods.ReadMethod = string.Empty;
					smo.DefaultMethods.ListMethod = string.Empty;
					smo.DefaultMethods.ReportMethod = string.Empty;

					smo.Methods = new MethodCollection();
					smo.Properties = new PropertyCollection();
					smo.Properties = SetProperties(new DataFieldCollection[] { eventitem.Activity.Process.DataFields }, smo.Properties);
					smo.Properties = SetProperties(new XmlFieldCollection[] { eventitem.Activity.Process.XmlFields }, smo.Properties);

					//Create a new association collection
					smo.Associations = new AssociationCollection();

					//Create the assoications and add them to the smartobject instance
					smo.Associations = SetAssociations(Association, smo.Name);
				}

				//Add SMO to existing service item smo collection
				serviceitem.SmartObjects.Add(smo);
			}
		}

		/// <summary>
		/// Convert Auth.NAM.DataType to unique string to fit various microscoft environments and standards for property
		/// types, specified names or types <br />
		/// This is used to construct the SmartObject Property name
		/// </summary>
		/// <param name="datatype"></param>
		/// <returns></returns>
		private string PropertyNameDataTypePart(DataTypes datatype)
		{
			// Boolean is named "Int32" and Number "Int64", so the name part reflects the stored
			// type; other types use their enum name.
			switch (datatype)
			{
				case DataTypes.Boolean:
					return "Int32";
				case DataTypes.String:
					return "String";
				case DataTypes.Date:
					return "DateTime";
				case DataTypes.Long:
					return "Int64";
				default:
					return datatype.ToString();
			}
		}
	}
}
