/*
 * Deploys the service items in a resource group to a SmartObject management server. Each
 * resource's XML is loaded into a ServiceItem and checked against the SmartObjects the server
 * already holds, matched by name and GUID. Each item then becomes an extend object and a
 * SmartObjectDefinition, and the definitions are published in one call per resource.
 * PublishWorkflowService drives the run: it opens the connection through ConnectToServers first
 * and calls DisconnectFromServers in its finally block. Private helpers keep caches of association
 * SmartObjects and server definitions, map data-object enums onto authoring enums, and send
 * progress and errors to an optional TaskLogger. Disposal closes any open connection and drops the
 * caches.
 */
using System;

namespace SourceCode.DeploymentTasks.SmartObjectServices
{
    using System.Collections;
    using System.IO;
    using System.Xml;
    using System.Xml.Schema;

    using Microsoft.Build.Framework;

    using SourceCode.DeploymentTasks.Deployment.SmartObjectServices;
    using SourceCode.Hosting.Client.BaseAPI;
    using SourceCode.Workflow.Common.DeploymentDataObjects.SmartObjectServices;

    /// <summary>
    ///   Common
    /// </summary>
    public class Common : IDisposable
    {
        #region Fields (7)

        /// <summary>
        ///   _resourcegroup
        /// </summary>
        private DeploymentResourceGroup _resourcegroup;

        /// <summary>
        ///   _tasklogging
        /// </summary>
        private TaskLogger _tasklogging;

        /// <summary>
        ///   _associationSmartObjects
        /// </summary>
        private ArrayList _associationSmartObjects = new ArrayList();

        /// <summary>
        ///   _soManagementServer
        /// </summary>
        private SourceCode.SmartObjects.Management.SmartObjectManagementServer _soManagementServer;

        /// <summary>
        ///   _existingSmartObjects
        /// </summary>
        private SourceCode.SmartObjects.Management.SmartObjectInfoCollection _existingSmartObjects;

        /// <summary>
        ///   _smartObjectDefinitions
        /// </summary>
        private ArrayList _smartObjectDefinitions = new ArrayList();

        /// <summary>
        ///   _isDisposed
        /// </summary>
        private bool _isDisposed;

        #endregion Fields

        #region Constructors

        #region Construction (2)

        /// <summary>
        ///   Constructor
        /// </summary>
        public Common()
            : this(string.Empty, null)
        {
        }

        /// <summary>
        ///   Constructor
        /// </summary>
        /// <param name="serverConnectionString"> </param>
        /// <param name="deploymentResourceGroup"> </param>
        public Common(string serverConnectionString, DeploymentResourceGroup deploymentResourceGroup)
        {
            // The connection string is only checked when PublishWorkflowService calls
            // ConnectToServers, so an empty value is accepted here and fails later with the
            // ConnectionStringEmpty error. The parameterless constructor relies on this and
            // produces exactly that case.
            this.ServerConnectionString = serverConnectionString;
            // With no logger, WriteTaskMessage and WriteTaskError do nothing, so a caller must set
            // TaskLogging before publishing to see any progress or errors.
            this.TaskLogging = null;
            // With TestingMode false, PublishWorkflowService sends each resource's package to the
            // server. Setting it true skips only the final publish call.
            this.TestingMode = false;
            // The group may be null, as the parameterless constructor passes.
            // PublishWorkflowService reads ResourceGroup.Resources only after connecting, and that
            // read is outside the per-resource try, so a null group is not logged as a resource
            // failure.
            this.ResourceGroup = deploymentResourceGroup;
        }

        #endregion Construction

        #endregion Constructors

        #region Properties

        #region Public (3)

        /// <summary>
        ///   ResourceGroup
        /// </summary>
        public DeploymentResourceGroup ResourceGroup
        {
            get
            {
                // The backing field is also set to null by Dispose, so after disposal this getter
                // returns null.
                return this._resourcegroup;
            }

            set
            {
                this._resourcegroup = value;
            }
        }

        /// <summary>
        ///   ServerConnectionString
        /// </summary>
        public string ServerConnectionString { get; set; }

        /// <summary>
        ///   TaskLogging
        /// </summary>
        public TaskLogger TaskLogging
        {
            get
            {
                // Every logging helper tests this value before use, so null is a legal state that
                // silences all output.
                return this._tasklogging;
            }

            set
            {
                this._tasklogging = value;
            }
        }

        /// <summary>
        ///   TestingMode
        /// </summary>
        public bool TestingMode { get; set; }

        /// <summary>
        ///   PublishWorkflowService
        /// </summary>
        /// <returns> </returns>
        public bool PublishWorkflowService()
        {
            // This only ever changes from true to false. It becomes false when a resource fails
            // the GUID check or any of its steps throws, so one bad resource makes the whole
            // result false while the loop keeps going.
            bool isSuccess = true;

            // This is incremented as each definition is added to the package, before any publish
            // call, and is logged in the finally block even when the run fails.
            int soCount = 0;
            // ReSharper disable RedundantAssignment
            SourceCode.SmartObjects.Authoring.SmartObjectDefinitionsPublish defsToPublish = null;
            // ReSharper restore RedundantAssignment
            try
            {
                // One publish package serves the whole run. It is cleared after a successful
                // publish or a failed resource, so in test mode the definitions from each resource
                // stay in it until a resource fails.
                defsToPublish = new SourceCode.SmartObjects.Authoring.SmartObjectDefinitionsPublish();

                // connect to servers
                this.ConnectToServers();

                // Each resource is handled in its own try block. An error in one resource is
                // logged, clears the package and lets the loop move on to the next resource. Only
                // errors raised outside this loop reach the outer catch.
                foreach (
                    SourceCode.DeploymentTasks.DeploymentResource resource in this.ResourceGroup.Resources)
                {
                    // load into data object
                    try
                    {
                        // The resource content is the ServiceItem XML. A parse failure is caught
                        // by the per-resource catch, which fails just this resource.
                        ServiceItem serviceitem = ServiceItem.LoadFromXmlString(resource.Content);
                        // This must run before GuidIntegrityCheckIfCanPublish and
                        // GetSmartObjectGuidToPublish, because both read _existingSmartObjects.
                        // This call replaces that field for every resource, so it only ever
                        // reflects the current service item's SmartObject names.
                        this.GetExistingSmartObjectsForServiceItemInstance(serviceitem.SmartObjects);

                        // A failed check throws nothing. It sets isSuccess to false and skips the
                        // resource, and the package is not cleared on this path.
                        if (this.GuidIntegrityCheckIfCanPublish(serviceitem))
                        {
                            this.WriteTaskMessage(
                                string.Format(
                                    Deployment.SmartObjectServices.Resource.TaskLoggerMessage_ServiceInstance_TryAndGet,
                                    serviceitem.ServiceInstanceGuid));

                            // An empty service object name requests the whole service instance in
                            // a form that can be extended. ServiceInstance.Create builds the
                            // authoring object from the server's reply.
                            SourceCode.SmartObjects.Authoring.ServiceInstance serviceinstance =
                                SourceCode.SmartObjects.Authoring.ServiceInstance.Create(
                                    this._soManagementServer.GetServiceInstanceForExtend(serviceitem.ServiceInstanceGuid,string.Empty));

                            // A null instance leads to the exception below, which the per-resource
                            // catch turns into a logged failure for this resource.
                            if (serviceinstance != null)
                            {
                                this.WriteTaskMessage(
                                    string.Format(
                                        Deployment.SmartObjectServices.Resource.
                                            TaskLoggerMessage_ServiceInstance_Created,
                                        serviceitem.ServiceInstanceGuid));

                                // process the smartobjects
                                foreach (SmartObjectItem smartobjectitem in serviceitem.SmartObjects)
                                {
                                    // Each SmartObjectItem yields one extend object and one
                                    // SmartObjectDefinition, and that definition joins the shared
                                    // package.
                                    this.WriteTaskMessage(
                                        string.Format(
                                            Deployment.SmartObjectServices.Resource.
                                                TaskLoggerMessage_SmartObjectToCreateUpdate,
                                            smartobjectitem.Name));

                                    // This is set when any of this item's properties has the
                                    // Container data type. Such properties are not added to the
                                    // extend object, and the flag later turns on the XML schema
                                    // mapping against the refreshed service object.
                                    bool containsFloatCurrencyOrDecimal = false;

                                    #region create new extend object

                                    this.WriteTaskMessage(
                                        Deployment.SmartObjectServices.Resource.TaskLoggerMessage_ExtendObject);
                                    this.WriteTaskMessage(
                                        string.Format(
                                            Deployment.SmartObjectServices.Resource.
                                                TaskLoggerMessage_ExtendObject_TryAndCreate,
                                            smartobjectitem.ServiceInstanceExtenderType));
                                    // The extender is picked by the item's extender type. If none
                                    // is returned, the else branch throws and the remaining
                                    // SmartObjects of this resource are abandoned.
                                    SourceCode.SmartObjects.Authoring.ExtendObject extendobject =
                                        serviceinstance.GetCreateExtender(smartobjectitem.ServiceInstanceExtenderType);
                                    if (extendobject != null)
                                    {
                                        this.WriteTaskMessage(
                                            string.Format(
                                                Deployment.SmartObjectServices.Resource.
                                                    TaskLoggerMessage_ExtendObject_Created,
                                                smartobjectitem.ServiceInstanceExtenderType));
                                        // The extend object's name and metadata come straight from
                                        // the item, and the definition created from it below takes
                                        // its structure from this object.
                                        extendobject.Name = smartobjectitem.ServiceInstanceExtendName;
                                        extendobject.Metadata.DisplayName = smartobjectitem.Displayname;
                                        extendobject.Metadata.Description = smartobjectitem.Description;
                                        // A service element is added only when both its name and
                                        // value are non-empty. Either one missing means no element
                                        // at all.
                                        if (!string.IsNullOrEmpty(smartobjectitem.ServiceElement.Name) &&
                                            !string.IsNullOrEmpty(smartobjectitem.ServiceElement.Value))
                                        {
                                            extendobject.Metadata.AddServiceElement(
                                                smartobjectitem.ServiceElement.Name,
                                                smartobjectitem.ServiceElement.Value);
                                        }

                                        // Go here for special formatting
                                        foreach (SourceCode.SmartObjects.Authoring.ExtendObjectProperty extendobjectproperty2 in extendobject.Properties)
                                        {
                                            foreach (PropertyItem propertyItem in smartobjectitem.Properties)
                                            {
                                                if (string.Compare(extendobjectproperty2.Metadata.DisplayName, propertyItem.DisplayName, true) == 0)
                                                {
                                                    FormatDisplayNameToContainPostFix(propertyItem);
                                                }
                                            }
                                        }

                                        // This second pass handles clashes among the incoming
                                        // items themselves. For example, A "Total" with postfix
                                        // "1" and B "total" with postfix "2": when A is the outer
                                        // item it finds B, so B becomes "total 2" and then A
                                        // becomes "Total 1". When B is the outer item, "total 2"
                                        // no longer matches "Total 1".
                                        foreach (PropertyItem propertItem2 in smartobjectitem.Properties)
                                        {
                                            bool postFixNameWasApplied = false;
                                            foreach (PropertyItem capturedpropitem in smartobjectitem.Properties)
                                            {
                                                // The reference comparison stops an item from
                                                // matching itself, and string.Compare with true
                                                // ignores case.
                                                if (capturedpropitem != propertItem2 &&
                                                    string.Compare(propertItem2.DisplayName, capturedpropitem.DisplayName, true) == 0)
                                                {
                                                    FormatDisplayNameToContainPostFix(capturedpropitem);
                                                    postFixNameWasApplied = true;
                                                }
                                            }
                                            // The outer item gets its postfix only after the inner
                                            // loop ends. Changing it earlier would alter the name
                                            // being compared against the remaining items, and it
                                            // is postfixed once however many items matched.
                                            if (postFixNameWasApplied)
                                            {
                                                FormatDisplayNameToContainPostFix(propertItem2);
                                            }
                                        }

                                        // Only non-container properties become extend properties,
                                        // each marked Dynamic and typed through
                                        // GetPropertyDefinitionType. Container properties only
                                        // raise the flag.
                                        foreach (PropertyItem propertyitem in smartobjectitem.Properties)
                                        {
                                            if (propertyitem.DataType != PropertyItem.PropertyDataType.Container)
                                            {
                                                this.WriteTaskMessage(
                                                    string.Format(
                                                        Deployment.SmartObjectServices.Resource.
                                                            TaskLoggerMessage_ExtendObject_Property,
                                                        propertyitem.Name));
                                                // Each property is built new here. Its Name later
                                                // becomes the key for the IsSystem lookup on the
                                                // definition.
                                                SourceCode.SmartObjects.Authoring.ExtendObjectProperty thePropertyToAdd =
                                                    new SourceCode.SmartObjects.Authoring.ExtendObjectProperty();
                                                thePropertyToAdd.Name = propertyitem.Name;
                                                thePropertyToAdd.Metadata.DisplayName = propertyitem.DisplayName;

                                                thePropertyToAdd.Metadata.Description = propertyitem.Description;
                                                // Money becomes Decimal and TimeSpan becomes Time in
                                                // this mapping. See GetPropertyDefinitionType for
                                                // the full table.
                                                thePropertyToAdd.Type = GetPropertyDefinitionType(propertyitem.DataType);
                                                thePropertyToAdd.ExtendType =
                                                    SourceCode.SmartObjects.Authoring.ExtendPropertyType.Dynamic;

                                                extendobject.Properties.Add(thePropertyToAdd);
                                            }
                                            else
                                            {
                                                // The container property is not added. Its schema is
                                                // handled only by the refresh block further down.
                                                containsFloatCurrencyOrDecimal = true;
                                            }
                                        }

                                        // Add the metods to the extend object 
                                        foreach (MethodItem methoditem in smartobjectitem.Methods)
                                        {
                                            this.WriteTaskMessage(
                                                string.Format(
                                                    Deployment.SmartObjectServices.Resource.
                                                        TaskLoggerMessage_ExtendObject_Method,
                                                    methoditem.Name));

                                            // GetMethodDefinitionType maps Report to list, so a
                                            // Report method item extends the extender's list
                                            // method. The item's name set below is the key that
                                            // the default-method lookups later use.
                                            SourceCode.SmartObjects.Authoring.ExtendObjectMethod extendobjectmethod =
                                                extendobject.GetExtendibleMethod(GetMethodDefinitionType(methoditem.Type));
                                            extendobjectmethod.Name = methoditem.Name;
                                            extendobjectmethod.Metadata.DisplayName = methoditem.DisplayName;
                                            extendobjectmethod.Metadata.Description = methoditem.Description;

                                            // The renamed method is registered on the extend
                                            // object so that the definition created from it
                                            // contains this method under the item's name.
                                            extendobject.AddExtendMethod(extendobjectmethod);
                                        }

                                        #endregion create new extend object

                                        #region create new smartobject

                                        this.WriteTaskMessage(
                                            Deployment.SmartObjectServices.Resource.
                                                TaskLoggerMessage_SmartObjectDefinition);
                                        this.WriteTaskMessage(
                                            Deployment.SmartObjectServices.Resource.
                                                TaskLoggerMessage_SmartObjectDefinition_TryAndCreateForExtendObject);

                                        // The definition is created from the finished extend
                                        // object in XML form, so it takes the properties and
                                        // methods added above. Later lookups by name, for default
                                        // methods, system properties and association properties,
                                        // depend on those names.
                                        SourceCode.SmartObjects.Authoring.SmartObjectDefinition smartobjectdef =
                                            new SourceCode.SmartObjects.Authoring.SmartObjectDefinition();

                                        smartobjectdef.Create(extendobject,
                                                              SourceCode.SmartObjects.Authoring.
                                                                  SmartObjectDefinitionType.Xml);
                                        if (smartobjectdef != null)
                                        {
                                            this.WriteTaskMessage(
                                                Deployment.SmartObjectServices.Resource.
                                                    TaskLoggerMessage_SmartObjectDefinition_CreatedFromExtendObject);

                                            // The definition name is the item name. The
                                            // deleted-association step uses it to fetch the
                                            // server's current definition of this SmartObject.
                                            smartobjectdef.Metadata.DisplayName = smartobjectitem.Displayname;
                                            smartobjectdef.Metadata.Description = smartobjectitem.Description;
                                            smartobjectdef.Name = smartobjectitem.Name;

                                            // Publish mode is set so that this definition is ready
                                            // to go into the package sent through
                                            // PublishSmartObjects.
                                            smartobjectdef.Mode = SourceCode.SmartObjects.Authoring.SmartObjectDefinitionMode.Publish;

                                            // add in the associations
                                            this.WriteTaskMessage(
                                                Deployment.SmartObjectServices.Resource.
                                                    TaskLoggerMessage_SmartObjectDefinition_Associations);

                                            // Deleted associations are all handled before any new
                                            // one is added. For each one, the server's current
                                            // definition with this name is found and, if it has an
                                            // association under the alias, that association is
                                            // removed from the new definition. Any exception here
                                            // is swallowed, so a SmartObject not yet on the server
                                            // does not fail the resource.
                                            foreach (AssociationItem associationitem in smartobjectitem.Associations)
                                            {
                                                if (associationitem.Deleted)
                                                {
                                                    try
                                                    {
                                                        // The pool caches definitions by name for this
                                                        // object's lifetime. A second lookup of the same
                                                        // name does not go back to the server.
                                                        SourceCode.SmartObjects.Authoring.SmartObjectDefinition existingsmartobjectdefinition =
                                                            this.GetSmartObjectDefinitionFromPool(
                                                                smartobjectdef.Name);

                                                        // ContainsName is checked first so the alias indexer
                                                        // is used only when the alias exists on the server
                                                        // definition.
                                                        if (existingsmartobjectdefinition != null &&
                                                            existingsmartobjectdefinition.Associations.ContainsName(
                                                                associationitem.soAliasName))
                                                        {
                                                            smartobjectdef.RemoveAssociation(
                                                                existingsmartobjectdefinition.Associations[
                                                                    associationitem.soAliasName]);
                                                        }
                                                    }
                                                    catch
                                                    {
                                                        // throw it away. it doesnt matter
                                                    }
                                                }
                                            }

                                            // This second pass adds every association not flagged
                                            // as deleted. It logs each one's GUID, properties,
                                            // alias and type before adding it.
                                            foreach (AssociationItem associationitem in smartobjectitem.Associations)
                                            {
                                                if (!associationitem.Deleted)
                                                {
                                                    this.WriteTaskMessage(
                                                        string.Format(
                                                            Deployment.SmartObjectServices.Resource.
                                                                TaskLoggerMessage_SmartObjectDefinition_Association,
                                                            String.Format(
                                                                Deployment.SmartObjectServices.Resource.
                                                                    TaskLoggerMessage_SmartObjectDefinition_Association_Guid,
                                                                associationitem.soGuid),
                                 String.Format(
                                     Deployment.SmartObjectServices.Resource.
                                         TaskLoggerMessage_SmartObjectDefinition_Association_Property,
                                     associationitem.soProperty),
                                 String.Format(
                                     Deployment.SmartObjectServices.Resource.
                                         TaskLoggerMessage_SmartObjectDefinition_Association_PropertyReferenced,
                                     associationitem.soPropertyReferenced),
                                 String.Format(
                                     Deployment.SmartObjectServices.Resource.
                                         TaskLoggerMessage_SmartObjectDefinition_Association_AliasName,
                                     associationitem.soAliasName),
                                 String.Format(
                                     Deployment.SmartObjectServices.Resource.
                                         TaskLoggerMessage_SmartObjectDefinition_Association_AliasDisplayName,
                                     associationitem.soAliasDisplayName),
                                 String.Format(
                                     Deployment.SmartObjectServices.Resource.
                                         TaskLoggerMessage_SmartObjectDefinition_Association_Type,
                                     associationitem.soType)));

                                                    // This is the property on the new definition that
                                                    // the association links from, found by
                                                    // soPropertyReferenced among the properties created
                                                    // from the extend object.
                                                    SourceCode.SmartObjects.Authoring.SmartPropertyDefinition smartpropertydef =
                                                        smartobjectdef.Properties[associationitem.soPropertyReferenced];

                                                    // This is the other SmartObject of the association,
                                                    // found by GUID through the cache and otherwise
                                                    // fetched from the server. soProperty then names the
                                                    // property on it that the link targets.
                                                    SourceCode.SmartObjects.Authoring.AssociationSmartObject associationso =
                                                        this.GetAssociationSmartOjectFromPool(
                                                            associationitem.soGuid);
                                                    SourceCode.SmartObjects.Authoring.SmartPropertyDefinition associationspproperty =
                                                        associationso.Properties[associationitem.soProperty];

                                                    // soType must spell an AssociationType member
                                                    // exactly, because Enum.Parse is used without
                                                    // ignoring case. Any other text throws, and the
                                                    // per-resource catch fails the whole resource.
                                                    SourceCode.SmartObjects.Authoring.AssociationType associationtype =
                                                        (SourceCode.SmartObjects.Authoring.AssociationType)
                                                        Enum.Parse(
                                                            typeof (
                                                                SourceCode.SmartObjects.Authoring.
                                                                    AssociationType),
                                                            associationitem.soType);

                                                    // Add the association to the Smart Object
                                                    smartobjectdef.AddAssociation(
                                                        associationso,
                                                        associationspproperty,
                                                        smartpropertydef,
                                                        associationtype,
                                                        associationitem.soAliasName,
                                                        new SourceCode.SmartObjects.Authoring.Display(
                                                            associationitem.soAliasDisplayName));
                                                }
                                            }

                                            // set the default methodss
                                            this.WriteTaskMessage(
                                                Deployment.SmartObjectServices.Resource.
                                                    TaskLoggerMessage_SmartObjectDefinition_DefaultMethods);
                                            // The read, list and report defaults are each set only
                                            // when the item names a method. The name is looked up
                                            // in the definition's Methods, so it has to be one of
                                            // the method names assigned to the extend object. A
                                            // blank name logs the none-specified text instead.
                                            if (!string.IsNullOrEmpty(smartobjectitem.DefaultMethods.ReadMethod))
                                            {
                                                this.WriteTaskMessage(
                                                    string.Format(
                                                        Deployment.SmartObjectServices.Resource.
                                                            TaskLoggerMessage_SmartObjectDefinition_DefaultMethod_Read,
                                                        smartobjectitem.DefaultMethods.ReadMethod));
                                                SourceCode.SmartObjects.Authoring.SmartMethodDefinition defaultmethod =
                                                    smartobjectdef.Methods[smartobjectitem.DefaultMethods.ReadMethod];
                                                smartobjectdef.Default.AddDefaultMethod(
                                                    SourceCode.SmartObjects.Authoring.DefaultMethodType.Read,
                                                    defaultmethod);
                                            }
                                            else
                                            {
                                                this.WriteTaskMessage(
                                                    string.Format(
                                                        Deployment.SmartObjectServices.Resource.
                                                            TaskLoggerMessage_SmartObjectDefinition_DefaultMethod_Read,
                                                        Deployment.SmartObjectServices.Resource.
                                                            TaskLoggerMessage_SmartObjectDefinition_DefaultMethod_NoneSpecified));
                                            }

                                            // The list default uses the same lookup rule as read.
                                            // A Report method item also lives on a list method,
                                            // because of the type mapping.
                                            if (!string.IsNullOrEmpty(smartobjectitem.DefaultMethods.ListMethod))
                                            {
                                                this.WriteTaskMessage(
                                                    string.Format(
                                                        Deployment.SmartObjectServices.Resource.
                                                            TaskLoggerMessage_SmartObjectDefinition_DefaultMethod_List,
                                                        smartobjectitem.DefaultMethods.ListMethod));
                                                SourceCode.SmartObjects.Authoring.SmartMethodDefinition defaultmethod =
                                                    smartobjectdef.Methods[smartobjectitem.DefaultMethods.ListMethod];
                                                smartobjectdef.Default.AddDefaultMethod(
                                                    SourceCode.SmartObjects.Authoring.DefaultMethodType.List,
                                                    defaultmethod);
                                            }
                                            else
                                            {
                                                this.WriteTaskMessage(
                                                    string.Format(
                                                        Deployment.SmartObjectServices.Resource.
                                                            TaskLoggerMessage_SmartObjectDefinition_DefaultMethod_List,
                                                        Deployment.SmartObjectServices.Resource.
                                                            TaskLoggerMessage_SmartObjectDefinition_DefaultMethod_NoneSpecified));
                                            }

                                            // The report default follows the same pattern, keyed
                                            // by the report method name.
                                            if (
                                                !string.IsNullOrEmpty(
                                                    smartobjectitem.DefaultMethods.ReportMethod))
                                            {
                                                this.WriteTaskMessage(
                                                    string.Format(
                                                        Deployment.SmartObjectServices.Resource.
                                                            TaskLoggerMessage_SmartObjectDefinition_DefaultMethod_Report,
                                                        smartobjectitem.DefaultMethods.ReportMethod));
                                                SourceCode.SmartObjects.Authoring.SmartMethodDefinition
                                                    defaultmethod =
                                                        smartobjectdef.Methods[
                                                            smartobjectitem.DefaultMethods.ReportMethod];
                                                smartobjectdef.Default.AddDefaultMethod(
                                                    SourceCode.SmartObjects.Authoring.DefaultMethodType.Report,
                                                    defaultmethod);
                                            }
                                            else
                                            {
                                                this.WriteTaskMessage(
                                                    string.Format(
                                                        Deployment.SmartObjectServices.Resource.
                                                            TaskLoggerMessage_SmartObjectDefinition_DefaultMethod_Report,
                                                        Deployment.SmartObjectServices.Resource.
                                                            TaskLoggerMessage_SmartObjectDefinition_DefaultMethod_NoneSpecified));
                                            }

                                            // set the system properties
                                            foreach (PropertyItem systempropitem in smartobjectitem.Properties)
                                            {
                                                // Only properties flagged as system are touched, so
                                                // the assignment always writes true. The property is
                                                // found on the definition by the item's Name.
                                                if (systempropitem.IsSystem)
                                                {
                                                    this.WriteTaskMessage(
                                                        string.Format(
                                                            Deployment.SmartObjectServices.Resource.
                                                                TaskLoggerMessage_SmartObjectDefinition_SystemProperty,
                                                            systempropitem.Name));
                                                    smartobjectdef.Properties[systempropitem.Name].IsSystem =
                                                        systempropitem.IsSystem;
                                                }
                                            }

                                            #region Resolve any Refresh object schemas

                                            // A failure anywhere in the schema mapping is logged
                                            // as a task error but does not fail the resource or
                                            // change isSuccess. The definition is still added to
                                            // the package without the mapped XML fields.
                                            try
                                            {
                                                // The mapping runs only when this item had a
                                                // Container property. Items without one keep their
                                                // definitions exactly as created from the extend
                                                // object.
                                                if (containsFloatCurrencyOrDecimal)
                                                {
                                                    bool hasRefreshedServiceObject = false;
                                                    // Methods are walked from last to first, and each
                                                    // one's first execution block supplies the service
                                                    // instance and service object.
                                                    for (int i = smartobjectdef.Methods.Count - 1; i >= 0; i--)
                                                    {
                                                        SourceCode.SmartObjects.Authoring.SmartMethodDefinition xmlSmartMethodDefinition = smartobjectdef.Methods[i];
                                                        SourceCode.SmartObjects.Authoring.ExecutionBlock executionBlock = xmlSmartMethodDefinition.ExecutionBlocks[0];

                                                        // The service object is refreshed on the server at
                                                        // most once per definition, using the block of the
                                                        // first method visited. The flag takes the call's
                                                        // return value, so a false result causes another
                                                        // refresh attempt on the next method.
                                                        if (!hasRefreshedServiceObject)
                                                        {
                                                            hasRefreshedServiceObject = this._soManagementServer.
                                                                RefreshServiceInstanceObject(executionBlock.ServiceInstance.Guid, executionBlock.ServiceInstance.ServiceObjects[0].
                                                                                                                                      GetServiceObjectXMLforRefresh());
                                                        }

                                                        // The service instance is fetched again after the
                                                        // refresh, this time for the named service object,
                                                        // so its return properties describe the refreshed
                                                        // schema.
                                                        SourceCode.SmartObjects.Authoring.ServiceInstance serviceObjectInstance =
                                                            SourceCode.SmartObjects.Authoring.ServiceInstance.Create(
                                                                this._soManagementServer.GetServiceInstanceForExtend(
                                                                    executionBlock.ServiceInstance.Guid, executionBlock.ServiceInstance.ServiceObjects[0].Name));


                                                        // The method is matched by the name of the first
                                                        // method on the block's service object, and its
                                                        // return properties are read from the refreshed
                                                        // instance.
                                                        SourceCode.SmartObjects.Authoring.ServiceObjectMethod svcMethod = serviceObjectInstance.
                                                            ServiceObjects[0].Methods[executionBlock.ServiceInstance.ServiceObjects[0].Methods[0].Name];

                                                        // Return properties are walked backwards, and only
                                                        // those of XML type are mapped into definition
                                                        // fields.
                                                        for (int j = svcMethod.ReturnProperties.Count - 1; j >= 0; j--)
                                                        {
                                                            SourceCode.SmartObjects.Authoring.ServiceObjectProperty methReturProp = svcMethod.ReturnProperties[j];
                                                            if (methReturProp.Type == SourceCode.SmartObjects.Authoring.PropertyDefinitionType.XML)
                                                            {
                                                                // The property is cast to XmlServiceObjectProperty.
                                                                // An InvalidCastException here lands in the mapping
                                                                // catch and is logged.
                                                                SourceCode.SmartObjects.Authoring.XmlServiceObjectProperty methXmlReturProp =
                                                                    (SourceCode.SmartObjects.Authoring.XmlServiceObjectProperty)serviceObjectInstance.ServiceObjects[0].Properties[methReturProp.Name];

                                                                // The schema text comes from the MetaData of the
                                                                // item property that shares the return property's
                                                                // name. With a null resolver, loading it fetches no
                                                                // external resources.
                                                                XmlDocument schemaDoc = new XmlDocument();
                                                                schemaDoc.XmlResolver = null;
                                                                schemaDoc.LoadXml(smartobjectitem.Properties[methReturProp.Name].MetaData);

                                                                // Every schema string is read with DTDs ignored and
                                                                // no resolver, the same settings used when loading
                                                                // the document above.
                                                                XmlReaderSettings schemaReaderSettings = new XmlReaderSettings();
                                                                schemaReaderSettings.DtdProcessing = DtdProcessing.Ignore;
                                                                schemaReaderSettings.XmlResolver = null;

                                                                XmlSchemaSet schemaSet = new XmlSchemaSet();
                                                                // MetaData holds either a "Schemas" root whose
                                                                // children each carry one schema as inner text, or a
                                                                // single schema document. For example, a root with
                                                                // two children adds two schemas, while a bare schema
                                                                // root adds one.
                                                                if (schemaDoc.FirstChild.Name == "Schemas")
                                                                {
                                                                    foreach (XmlNode inSchema in schemaDoc.FirstChild.ChildNodes)
                                                                    {
                                                                        schemaSet.Add(XmlSchema.Read(XmlReader.Create(new StringReader(inSchema.InnerText), schemaReaderSettings), null));
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    schemaSet.Add(XmlSchema.Read(XmlReader.Create(new StringReader(schemaDoc.InnerXml), schemaReaderSettings), null));
                                                                }

                                                                // Compiling resolves the types across all added
                                                                // schemas before the helper walks them. An invalid
                                                                // schema throws here and is logged by the mapping
                                                                // catch.
                                                                schemaSet.Compile();
                                                                schemaDoc = null;

                                                                // The helper lists the top-level nodes of the return
                                                                // property's schema, and each node becomes one
                                                                // definition property mapped by XPath.
                                                                using (SourceCode.Common.SmartObjectXmlServicePropertySchemaHelper schemaHelper = new SourceCode.Common.SmartObjectXmlServicePropertySchemaHelper(methXmlReturProp.Name, schemaSet))
                                                                {
                                                                    foreach (SourceCode.Common.SmartObjectXmlServicePropertySchemaProperty schemaProperty in schemaHelper.BuildTopLevelNodesList())
                                                                    {
                                                                        // The node's full system name is formatted into a
                                                                        // property name. A new property is created only when
                                                                        // the definition lacks that name, so nodes seen
                                                                        // again through another method reuse the existing
                                                                        // property.
                                                                        string propertyName = SourceCode.Common.FormatSmartObject.FormatSystemName(schemaProperty.FullSystemName);
                                                                        if (!smartobjectdef.Properties.Contains(propertyName))
                                                                        {
                                                                            SourceCode.SmartObjects.Authoring.SmartPropertyDefinition spDef = new SourceCode.SmartObjects.Authoring.SmartPropertyDefinition();
                                                                            spDef.Name = propertyName;
                                                                            spDef.Metadata.DisplayName = schemaProperty.FullName;

                                                                            smartobjectdef.Properties.Add(spDef);
                                                                        }
                                                                        // The property is bound to the node's XPath within
                                                                        // the XML property for this execution block and
                                                                        // method. It is bound once per method that reaches
                                                                        // it.
                                                                        smartobjectdef.MapXmlField(smartobjectdef.Properties[propertyName], methXmlReturProp, schemaProperty.Xpath,
                                                                                                   executionBlock.Name, xmlSmartMethodDefinition.Name);
                                                                        this.WriteTaskMessage(
                                                                                    String.Format(Deployment.SmartObjectServices.Resource.TaskLoggerMessage_SmartObjectDefinition_XmlProperty,
                                                                                    propertyName, methXmlReturProp.Name));
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            catch (Exception NoHope)
                                            {
                                                // The error text combines the resource message with
                                                // the exception message, and processing continues
                                                // with the category and GUID.
                                                this.WriteTaskError(
                                                    String.Format(
                                                        Deployment.SmartObjectServices.Resource.TaskLoggerError_ErrorOccurredXMLMapping,
                                                        NoHope.Message));
                                            }

                                            #endregion Resolve any Refresh object schemas
                                            // set the category of the smartobject
                                            string categorypath = string.Empty;
                                            // The root-first segments are joined with
                                            // Path.Combine, which uses the platform's directory
                                            // separator. For example, "Finance" and "Invoices"
                                            // become "Finance\Invoices" on Windows, and an empty
                                            // list leaves an empty path.
                                            foreach (string category in smartobjectitem.CategoryPathFromRoot)
                                            {
                                                if (!string.IsNullOrEmpty(categorypath))
                                                {
                                                    categorypath = Path.Combine(categorypath, category);
                                                }
                                                else
                                                {
                                                    categorypath = category;
                                                }
                                            }
                                            this.WriteTaskMessage(
                                                string.Format(
                                                    Deployment.SmartObjectServices.Resource.
                                                        TaskLoggerMessage_SmartObjectDefinition_Category,
                                                    categorypath));
                                            // The category path, even when empty, is attached to
                                            // the definition and logged just before.
                                            smartobjectdef.AddDeploymentCategory(categorypath);

                                            // set the guid of the smartobject
                                            Guid guidtouse = (serviceitem.UseSmartObjectServicesDesignerMapping
                                                                  ? smartobjectitem.Guid
                                                                  : this.GetSmartObjectGuidToPublish(smartobjectitem));
                                            // The GUID in use was chosen just above. With designer
                                            // mapping it is the item's own GUID, which the
                                            // integrity check has already compared with the
                                            // server. Otherwise GetSmartObjectGuidToPublish reuses
                                            // the GUID of an existing server SmartObject with the
                                            // same name.
                                            this.WriteTaskMessage(
                                                string.Format(
                                                    Deployment.SmartObjectServices.Resource.
                                                        TaskLoggerMessage_SmartObjectDefinition_PublishPackageAdd,
                                                    guidtouse));
                                            // The chosen GUID is attached to the definition, so a
                                            // republish under a known name keeps the server's
                                            // identity.
                                            smartobjectdef.AddDeploymentGuid(guidtouse);

                                            // add the smartobject to the list to publish
                                            defsToPublish.SmartObjects.Add(smartobjectdef);
                                            // The count rises when the definition joins the
                                            // package, not when the server accepts it.
                                            soCount++;

                                            #endregion create new smartobject
                                        }
                                        else
                                        {
                                            throw new Exception(
                                                Deployment.SmartObjectServices.Resource.
                                                    TaskLoggerError_SmartObjectDefinition_UnableToCreateFromExtendObject);
                                        }
                                    }
                                    else
                                    {
                                        // A missing extender ends processing of this resource's
                                        // remaining SmartObjects, and the per-resource catch
                                        // clears the package.
                                        throw new Exception(
                                            string.Format(
                                                Deployment.SmartObjectServices.Resource.
                                                    TaskLoggerError_ExtendObject_UnableToCreate,
                                                smartobjectitem.ServiceInstanceExtenderType));
                                    }
                                }

                                // publish the smartobjects to the server
                                this.WriteTaskMessage(
                                    Deployment.SmartObjectServices.Resource.TaskLoggerMessage_Publish);


                                // Test mode still connects and still reads from the server:
                                // instances, extenders, definitions and association objects. It
                                // also still calls RefreshServiceInstanceObject. Only this publish
                                // call is skipped.
                                if (!this.TestingMode)
                                {
                                    this.WriteTaskMessage(
                                        Deployment.SmartObjectServices.Resource.TaskLoggerMessage_Publish_Try);
                                    // All definitions built for this resource are sent in one
                                    // call. If the call throws, none of this resource's items are
                                    // counted as published, and the package is cleared by the
                                    // resource's error handling.
                                    this._soManagementServer.PublishSmartObjects(defsToPublish.ToPublishXml());
                                    // The package is cleared after a successful publish so the
                                    // next resource's call does not send these definitions again.
                                    defsToPublish.SmartObjects.Clear();
                                    this.WriteTaskMessage(
                                        Deployment.SmartObjectServices.Resource.TaskLoggerMessage_Publish_Done);
                                }
                                else
                                {
                                    this.WriteTaskMessage(
                                        Deployment.SmartObjectServices.Resource.
                                            TaskLoggerMessage_Publish_TestMode);
                                }
                            }
                            else
                            {
                                // The message names the service instance GUID that could not be
                                // retrieved, and the per-resource catch records the failure.
                                throw new Exception(
                                    string.Format(
                                        Deployment.SmartObjectServices.Resource.
                                            TaskLoggerError_ServiceInstance_UnableToRetrieve,
                                        serviceitem.ServiceInstanceGuid));
                            }
                        }
                        else
                        {
                            // The integrity check has already logged one error per mismatched
                            // SmartObject, so this branch only records the failure.
                            isSuccess = false;
                        }
                    }
                    catch (SourceCode.SmartObjects.Authoring.SmartObjectDefinitionException smartObjectDefinitionException)
                    {
                        // Definition exceptions carry a list of detail entries.
                        // GetSmartObjectDefinitionExceptionMessage joins them into one logged
                        // message.
                        isSuccess = false;
                        defsToPublish.SmartObjects.Clear();
                        this.WriteTaskError(GetSmartObjectDefinitionExceptionMessage(smartObjectDefinitionException));
                    }
                    catch (Exception exception)
                    {
                        // Any other exception, including parse, lookup or server errors, clears
                        // the package so none of this resource's definitions are carried into the
                        // next resource's publish.
                        isSuccess = false;
                        defsToPublish.SmartObjects.Clear();
                        this.WriteTaskError(exception.Message);
                    }
                }
            }
            catch (SourceCode.SmartObjects.Authoring.SmartObjectDefinitionException smartObjectDefinitionException)
            {
                // Only definition exceptions raised outside the per-resource loop reach this
                // handler, and they are rethrown as a plain Exception with the joined detail text.
                // Other exceptions from outside the loop, such as a failed connection, propagate
                // unchanged after the finally block runs.
                throw new Exception(
                    GetSmartObjectDefinitionExceptionMessage(smartObjectDefinitionException));
            }
            finally
            {
                // disconnect to servers
                this.DisconnectFromServers();

                if (defsToPublish != null)
                {
                    defsToPublish = null;
                }
                // The created count is logged whether the run succeeded, partly failed or threw.
                this.WriteTaskMessage(
                    string.Format(
                        Deployment.SmartObjectServices.Resource.
                            TaskLoggerMessage_SmartObjectsCreated,
                        soCount));
            }

            // False means at least one resource failed. The per-resource errors were already sent
            // to the logger.
            return isSuccess;
        }

        #endregion Public

        #region Private (8)

        /// <summary>
        ///   ConnectToServers
        /// </summary>
        private void ConnectToServers()
        {
            // An empty or null connection string throws before any server object is created, which
            // is why DisconnectFromServers has to accept a null server object.
            if (string.IsNullOrEmpty(this.ServerConnectionString))
            {
                throw new Exception(Resources.ConnectionStringEmpty);
            }

            this.WriteTaskMessage(
                Deployment.SmartObjectServices.Resource.TaskLoggerMessage_ServerConnection);

            // The builder parses the string only to report host and port in the log. Open receives
            // the builder's full connection string.
            SCConnectionStringBuilder scConnBuilder = new SCConnectionStringBuilder(this.ServerConnectionString);

            this.WriteTaskMessage(
                string.Format(
                    Deployment.SmartObjectServices.Resource.
                        TaskLoggerMessage_ServerConnection_Management_TryAndOpen,
                    scConnBuilder.Host, scConnBuilder.Port));
            // A new management server object is created on every run. CreateConnection has to run
            // before Connection.Open, because Open is called on the connection it creates.
            this._soManagementServer = new SourceCode.SmartObjects.Management.SmartObjectManagementServer();
            this._soManagementServer.CreateConnection();
            this._soManagementServer.Connection.Open(scConnBuilder.ConnectionString);
            this.WriteTaskMessage(
                string.Format(
                    Deployment.SmartObjectServices.Resource.
                        TaskLoggerMessage_ServerConnection_Management_Connected,
                    scConnBuilder.Host, scConnBuilder.Port));
        }

        /// <summary>
        ///   DisconnectFromServers
        /// </summary>
        private void DisconnectFromServers()
        {
            // This runs from the finally block of PublishWorkflowService, so it can also follow a
            // connection attempt that failed.
            this.WriteTaskMessage(
                Deployment.SmartObjectServices.Resource.
                    TaskLoggerMessage_ServerDisconnection);

            SCConnectionStringBuilder scConnBuilder = new SCConnectionStringBuilder(this.ServerConnectionString);

            this.WriteTaskMessage(
                string.Format(
                    Deployment.SmartObjectServices.Resource.
                        TaskLoggerMessage_ServerDisconnection_Management_TryAndClose,
                    scConnBuilder.Host, scConnBuilder.Port));
            // The connection is closed only when the server object exists and reports being
            // connected. ConnectToServers may have thrown before or during opening.
            if ((this._soManagementServer != null) &&
                (this._soManagementServer.Connection.IsConnected))
            {
                this._soManagementServer.Connection.Close();
            }
            // Clearing the reference makes a later Dispose skip closing, and the next publish run
            // creates a fresh server object.
            this._soManagementServer = null;
            this.WriteTaskMessage(
                string.Format(
                    Deployment.SmartObjectServices.Resource.
                        TaskLoggerMessage_ServerDisconnection_Management_Done,
                    scConnBuilder.Host, scConnBuilder.Port));
            scConnBuilder = null;
        }

        /// <summary>
        ///   Changes the DisplayName to contain the postfix in its name
        /// </summary>
        /// <param name="propertyItem"> </param>
        private static void FormatDisplayNameToContainPostFix(PropertyItem propertyItem)
        {
            // The item is changed in place, and every call appends again. For example, display
            // name "A" with postfix "x", formatted twice, becomes "A x x". A null item or an empty
            // postfix leaves the item unchanged.
            if (propertyItem != null)
            {
                if (!String.IsNullOrEmpty(propertyItem.DisplayNamePostFix))
                {
                    propertyItem.DisplayName = String.Format("{0} {1}", propertyItem.DisplayName, propertyItem.DisplayNamePostFix);
                }
            }
        }

        /// <summary>
        ///   GetPropertyDefinitionType
        /// </summary>
        /// <param name="propdatatype"> </param>
        /// <returns> </returns>
        private static SourceCode.SmartObjects.Authoring.PropertyDefinitionType GetPropertyDefinitionType(
            PropertyItem.PropertyDataType propdatatype)
        {
            SourceCode.SmartObjects.Authoring.PropertyDefinitionType type;
            // Yesno, Datetime, Decimal, Image, Number, Memo, Text and Xml map to their same-named
            // authoring types, while Money becomes Decimal and TimeSpan becomes Time.
            switch (propdatatype)
            {
                case PropertyItem.PropertyDataType.Yesno:
                    type = SourceCode.SmartObjects.Authoring.PropertyDefinitionType.YesNo;
                    break;

                case PropertyItem.PropertyDataType.Datetime:
                    type = SourceCode.SmartObjects.Authoring.PropertyDefinitionType.DateTime;
                    break;

                case PropertyItem.PropertyDataType.Decimal:
                    type = SourceCode.SmartObjects.Authoring.PropertyDefinitionType.Decimal;
                    break;

                case PropertyItem.PropertyDataType.Image:
                    type = SourceCode.SmartObjects.Authoring.PropertyDefinitionType.Image;
                    break;

                case PropertyItem.PropertyDataType.Number:
                    type = SourceCode.SmartObjects.Authoring.PropertyDefinitionType.Number;
                    break;

                case PropertyItem.PropertyDataType.Memo:
                    type = SourceCode.SmartObjects.Authoring.PropertyDefinitionType.Memo;
                    break;

                case PropertyItem.PropertyDataType.Money:
                    type = SourceCode.SmartObjects.Authoring.PropertyDefinitionType.Decimal;
                    break;

                case PropertyItem.PropertyDataType.Text:
                    type = SourceCode.SmartObjects.Authoring.PropertyDefinitionType.Text;
                    break;

                case PropertyItem.PropertyDataType.TimeSpan:
                    type = SourceCode.SmartObjects.Authoring.PropertyDefinitionType.Time;
                    break;

                case PropertyItem.PropertyDataType.Xml:
                    type = SourceCode.SmartObjects.Authoring.PropertyDefinitionType.XML;
                    break;

                // Any other value is converted by its name, so it works only when the authoring
                // enum has a member with exactly that spelling. Otherwise Enum.Parse throws and
                // the resource fails. Container values never arrive here from
                // PublishWorkflowService because they are filtered out first.
                default:
                    string itemname = propdatatype.ToString();
                    if (string.IsNullOrEmpty(itemname))
                    {
                        itemname =
                            Enum.GetValues(typeof (SourceCode.SmartObjects.Authoring.PropertyDefinitionType)).
                                GetValue(0).ToString();
                    }
                    type =
                        (SourceCode.SmartObjects.Authoring.PropertyDefinitionType)
                        Enum.Parse(typeof (SourceCode.SmartObjects.Authoring.PropertyDefinitionType), itemname);
                    break;
            }
            return type;
        }

        /// <summary>
        ///   GetMethodDefinitionType
        /// </summary>
        /// <param name="methodtype"> </param>
        /// <returns> </returns>
        private static SourceCode.SmartObjects.Authoring.MethodDefinitionType GetMethodDefinitionType(MethodItem.MethodType methodtype)
        {
            // Create is the starting value, so any method type not listed below also maps to
            // create.
            SourceCode.SmartObjects.Authoring.MethodDefinitionType type =
                SourceCode.SmartObjects.Authoring.MethodDefinitionType.create;
            switch (methodtype)
            {
                case MethodItem.MethodType.Read:
                    type = SourceCode.SmartObjects.Authoring.MethodDefinitionType.read;
                    break;

                case MethodItem.MethodType.List:
                    type = SourceCode.SmartObjects.Authoring.MethodDefinitionType.list;
                    break;

                // Report shares the list definition type, so the extender's list method is the one
                // extended for report items.
                case MethodItem.MethodType.Report:
                    type = SourceCode.SmartObjects.Authoring.MethodDefinitionType.list;
                    break;

                case MethodItem.MethodType.Create:
                    type = SourceCode.SmartObjects.Authoring.MethodDefinitionType.create;
                    break;

                case MethodItem.MethodType.Delete:
                    type = SourceCode.SmartObjects.Authoring.MethodDefinitionType.delete;
                    break;

                case MethodItem.MethodType.Update:
                    type = SourceCode.SmartObjects.Authoring.MethodDefinitionType.update;
                    break;
            }
            return type;
        }

        /// <summary>
        /// An existing server SmartObject with the same name keeps its GUID; otherwise the item's
        /// GUID is used. For example, item "Order" with GUID A, while the server has "Order" with
        /// GUID B, gives B. This relies on _existingSmartObjects having been loaded for the current
        /// resource.
        /// </summary>
        private Guid GetSmartObjectGuidToPublish(SmartObjectItem smartobjectitem)
        {
            Guid guidtouse = smartobjectitem.Guid;
            if (this._existingSmartObjects.Contains(smartobjectitem.Name))
            {
                guidtouse = this._existingSmartObjects[smartobjectitem.Name].Guid;
            }
            return guidtouse;
        }

        /// <summary>
        ///   GetAssociationSmartOjectFromPool
        /// </summary>
        /// <param name="soGuid"> </param>
        /// <returns> </returns>
        private SourceCode.SmartObjects.Authoring.AssociationSmartObject GetAssociationSmartOjectFromPool(Guid soGuid)
        {
            // This is a linear search by GUID over the association cache. On a miss the object is
            // fetched from the server and cached when not null. The cache lasts as long as this
            // object, so repeated references in later resources reuse the first copy.
            SourceCode.SmartObjects.Authoring.AssociationSmartObject assoSO = null;

            this.WriteTaskMessage(
                Deployment.SmartObjectServices.Resource.TaskLoggerMessage_AssociationPool);
            this.WriteTaskMessage(
                string.Format(
                    Deployment.SmartObjectServices.Resource.
                        TaskLoggerMessage_AssociationPool_Query,
                    soGuid));

            foreach (SourceCode.SmartObjects.Authoring.AssociationSmartObject so in this._associationSmartObjects)
            {
                if (so.Guid == soGuid)
                {
                    this.WriteTaskMessage(
                        string.Format(
                            Deployment.SmartObjectServices.Resource.
                                TaskLoggerMessage_AssociationPool_Found,
                            soGuid));
                    assoSO = so;
                    break;
                }
            }

            if (assoSO == null)
            {
                this.WriteTaskMessage(
                    string.Format(
                        Deployment.SmartObjectServices.Resource.
                            TaskLoggerMessage_AssociationPool_NotFound,
                        soGuid));
                assoSO = SourceCode.SmartObjects.Authoring.AssociationSmartObject.Create(this._soManagementServer.GetAssociationSmartObject(soGuid));

                if (assoSO != null)
                {
                    this.WriteTaskMessage(
                        string.Format(
                            Deployment.SmartObjectServices.Resource.
                                TaskLoggerMessage_AssociationPool_Add,
                            soGuid));
                    this._associationSmartObjects.Add(assoSO);
                }
            }
            return assoSO;
        }

        /// <summary>
        ///   GetSmartObjectDefinitionFromPool
        /// </summary>
        /// <param name="soName"> </param>
        /// <returns> </returns>
        private SourceCode.SmartObjects.Authoring.SmartObjectDefinition GetSmartObjectDefinitionFromPool(string soName)
        {
            // Definitions are matched by exact, case-sensitive name. Server fetches are cached
            // only when not null, so a name with no server definition is requested again each
            // time.
            SourceCode.SmartObjects.Authoring.SmartObjectDefinition soDef = null;

            foreach (SourceCode.SmartObjects.Authoring.SmartObjectDefinition so in this._smartObjectDefinitions)
            {
                if (so.Name == soName)
                {
                    soDef = so;
                    break;
                }
            }

            if (soDef == null)
            {
                soDef = SourceCode.SmartObjects.Authoring.SmartObjectDefinition.Create(this._soManagementServer.GetSmartObjectDefinition(soName));

                if (soDef != null)
                {
                    this._smartObjectDefinitions.Add(soDef);
                }
            }

            return soDef;
        }

        /// <summary>
        ///   GetExistingSmartObjectsForServiceItemInstance
        /// </summary>
        /// <param name="soCollection"> </param>
        private void GetExistingSmartObjectsForServiceItemInstance(SmartObjectCollection soCollection)
        {
            this.WriteTaskMessage(
                Deployment.SmartObjectServices.Resource.TaskLoggerMessage_GetExistingSmartObjectsForServiceItemInstance);
            // The field is reset first, so if the server query throws, no stale collection from a
            // previous resource is left behind.
            this._existingSmartObjects = null;

            // The array holds one slot per SmartObject in the service item, filled in enumeration
            // order.
            string[] XfrNames = new string[soCollection.Count];
            int cntSmartObjects = 0;
            foreach (SourceCode.Workflow.Common.DeploymentDataObjects.SmartObjectServices.SmartObjectItem smartobjectitem in soCollection)
            {
                XfrNames[cntSmartObjects] = smartobjectitem.Name;
                cntSmartObjects++;
            }

            SourceCode.SmartObjects.Management.SmartObjectExplorer soExplorer = null;
            try
            {
                // The server is asked only about this item's names, so the collection holds
                // existing SmartObjects among those names and nothing else.
                soExplorer = this._soManagementServer.GetSmartObjects(XfrNames);
                this._existingSmartObjects = soExplorer.SmartObjects;
            }
            finally
            {
                soExplorer = null;
            }
        }

        /// <summary>
        ///   GuidIntegrityCheckIfCanPublish
        /// </summary>
        /// <param name="serviceitem"> </param>
        /// <returns> </returns>
        private bool GuidIntegrityCheckIfCanPublish(ServiceItem serviceitem)
        {
            // The check applies only when designer mapping is on, because only then is the item's
            // own GUID published. For example, server "Order" with GUID B and item "Order" with
            // GUID A blocks the resource. Names not on the server pass.
            bool canpublish = true;
            //Check if we are going to use the GUIDs we have that are in the service
            if (serviceitem.UseSmartObjectServicesDesignerMapping)
            {
                this.WriteTaskMessage(
                    Deployment.SmartObjectServices.Resource.TaskLoggerMessage_GUIDIntegrityCheck);
                // Every item is checked, not just the first mismatch, so one run logs all
                // conflicting GUIDs, each with its display name, name and both GUIDs.
                foreach (SmartObjectItem smartobjectitem in serviceitem.SmartObjects)
                {
                    bool containerror = false;
                    if (this._existingSmartObjects.Contains(smartobjectitem.Name))
                    {
                        if (this._existingSmartObjects[smartobjectitem.Name].Guid != smartobjectitem.Guid)
                        {
                            containerror = true;
                        }
                    }
                    if (containerror)
                    {
                        canpublish = false;
                        this.WriteTaskError(String.Format(
                            Deployment.SmartObjectServices.Resource.TaskLoggerError_GuidIntegrityCheck,
                            smartobjectitem.Displayname, smartobjectitem.Name,
                            this._existingSmartObjects[smartobjectitem.Name].Guid,
                            smartobjectitem.Guid));
                    }
                }
            }
            return canpublish;
        }

        /// <summary>
        ///   GetSmartObjectDefinitionExceptionMessage
        /// </summary>
        /// <param name="ex"> </param>
        /// <returns> </returns>
        private static string GetSmartObjectDefinitionExceptionMessage(
            SourceCode.SmartObjects.Authoring.SmartObjectDefinitionException ex)
        {
            // Each detail entry is formatted with its category, object name, description and type,
            // and appended with no separator beyond what the resource format adds. An exception
            // with no entries gives an empty string.
            string errormessage = string.Empty;

            foreach (
                SourceCode.SmartObjects.Authoring.SmartObjectDefinitionExceptionData definitiondata in
                    ex.DefinitionData)
            {
                errormessage +=
                    String.Format(
                        Deployment.SmartObjectServices.Resource.TaskLoggerError_SmartObjectDefinitionExceptionMessage,
                        definitiondata.Category, definitiondata.ObjectName, definitiondata.Description,
                        definitiondata.Type);
            }
            return errormessage;
        }

        /// <summary>
        ///   WriteTaskMessage
        /// </summary>
        /// <param name="message"> </param>
        private void WriteTaskMessage(string message)
        {
            // Messages without an explicit importance are logged at Normal importance.
            this.WriteTaskMessage(MessageImportance.Normal, message);
        }

        /// <summary>
        ///   WriteTaskMessage
        /// </summary>
        /// <param name="messageimportance"> </param>
        /// <param name="message"> </param>
        private void WriteTaskMessage(MessageImportance messageimportance, string message)
        {
            // Without a logger the message is dropped, which is the default after construction.
            if (this.TaskLogging != null)
            {
                this.TaskLogging.LogMessage(messageimportance, message);
            }
        }

        /// <summary>
        ///   WriteTaskError
        /// </summary>
        /// <param name="error"> </param>
        private void WriteTaskError(string error)
        {
            // Errors are only reported through the logger. They do not change isSuccess, which the
            // callers set themselves.
            if (this.TaskLogging != null)
            {
                this.TaskLogging.LogError(error);
            }
        }

        #endregion Private

        #endregion Methods

        #region Destrution implementation

        /// <summary>
        /// Destructor: Finalizes an instance of the <see cref="Common"/> class. 
        /// </summary>
        ~Common()
        {
            // Do not re-create Dispose clean-up code here.
            // Calling Dispose(false) is optimal in terms of
            // readability and maintainability.
            this.Dispose(false);
            // The flag is set after cleanup. The finalizer does not check it, since Dispose
            // suppresses finalization.
            this._isDisposed = true;
        }

        /// <summary>
        /// Disposes the object. This is the entry point to disposing the object.
        /// </summary>
        public void Dispose()
        {
            // A second Dispose call returns at once, so cleanup and SuppressFinalize run only
            // once.
            if (this._isDisposed)
                return; // already disposed by user, skip finalization in GC

            this.Dispose(true);

            // take this object off the finalization queue
            // and prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
            
            this._isDisposed = true;
        }

        /// <summary>
        /// Subclasses should override this method to perform extra Dispose behavior.
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // When disposing is true, managed objects are still usable, so the connection is
            // closed and the caches are cleared. From the finalizer only references are dropped,
            // because the objects they point to may already have been finalized.
            if (disposing)
            {
                // Dispose managed resources.
                if ((this._soManagementServer != null) && (this._soManagementServer.Connection.IsConnected))
                {
                    this._soManagementServer.Connection.Close();
                }

                if (this._associationSmartObjects != null)
                {
                    this._associationSmartObjects.Clear();
                }
               
                if (this._smartObjectDefinitions != null)
                {
                    this._smartObjectDefinitions.Clear();
                }

                if (this._existingSmartObjects != null)
                {
                    this._existingSmartObjects.Clear();
                }
            }
            
            // Release references.
            this._soManagementServer = null;
            // Every reference is dropped, including the resource group and logger. A
            // PublishWorkflowService call after disposal would meet a null ResourceGroup and null
            // caches.
            this._resourcegroup = null;
            this._tasklogging = null;
            this._associationSmartObjects = null;
            this._existingSmartObjects = null;
            this._smartObjectDefinitions = null;
        }

        /// <summary>
        /// Gets the is disposed.
        /// </summary>
        /// <value>The is disposed.</value>
        public bool IsDisposed
        {
            // The value is true after Dispose or finalization has run. Nothing else in the class
            // reads it besides Dispose.
            get { return this._isDisposed; }
        }

        #endregion Destrution implementation
    }
}
