/*
 * Generates, for every picklist field of each described Salesforce object, a separate service
 * object listing the picklist's entries, and links it to the object's own service object.
 * AddServiceObjects drives the work: Create builds each picklist service object with its fixed
 * properties (from AddProperties) and its List method (from AddMethods). Only then is the object
 * registered, put into the object's folder and joined to the parent through an association. Parent
 * service objects are looked up by name, so they must already be registered when this runs.
 */
using System;
using System.Linq;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.Endpoints.Common.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.Salesforce.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.Salesforce.Properties;
using SourceCode.SmartObjects.Services.Endpoints.Salesforce.RestApi.Model;
using SourceCode.SmartObjects.Services.Endpoints.Salesforce.ServiceObjects.Extensions;
using MetaDataExtensions = SourceCode.SmartObjects.Services.Endpoints.Salesforce.ServiceObjects.Extensions.MetaDataExtensions;
using ServiceInstanceExtensions = SourceCode.SmartObjects.Services.Endpoints.Salesforce.ServiceObjects.Extensions.ServiceInstanceExtensions;

namespace SourceCode.SmartObjects.Services.Endpoints.Salesforce.ServiceObjects.Descriptors
{
    internal class PicklistDescriptor : ResourceDescriptor
    {
        internal PicklistDescriptor(Broker salesforceBroker) : base(salesforceBroker)
        {
        }
        /// <summary>
        /// Walks the object list from the describe manager and, for each picklist field, registers
        /// one service object and one association on the parent, so an object with three picklist
        /// fields gains three service objects and three associations.
        /// </summary>
        internal override void AddServiceObjects()
        {
            foreach (var sObject in SalesforceBroker.SalesforceClient.DescribeManager.GetListOfObjects())
            {
                // Objects that have no service object of the same name are skipped entirely, so
                // none of their picklist fields get service objects.
                ServiceObject serviceObject = SalesforceBroker.Service.ServiceObjects.FirstOrDefault(i => i.Name == sObject.Key.Name);
                if (serviceObject == null)
                    continue;

                foreach (SObjectField sObjectField in sObject.Key.Fields.Where(i => i.IsPicklist()))
                {
                    ServiceObject sObjectPicklistServiceObject = Create(SalesforceBroker.Service, sObject.Key, sObjectField);
                    // A picklist object lacking either properties or methods is dropped before it
                    // is registered, put in a folder or associated.
                    if (sObjectPicklistServiceObject.Properties.Count == 0 || sObjectPicklistServiceObject.Methods.Count == 0)
                        continue;

                    // The folder is resolved per object, so every picklist object of one sObject
                    // lands in that sObject's folder.
                    ServiceFolder serviceFolder = ServiceInstanceExtensions.GetFolder(SalesforceBroker.Service, sObject.Key);
                    SalesforceBroker.Service.ServiceObjects.Create(sObjectPicklistServiceObject);
                    serviceFolder.Add(sObjectPicklistServiceObject);

                    // The association and both of its metadata display names reuse the picklist
                    // object's name and display name, so the association has the same name as the
                    // object it points to.
                    Association association = new Association
                    {
                        Name = sObjectPicklistServiceObject.Name,
                        ServiceObjectName = sObjectPicklistServiceObject.Name,
                        AssociationMetaData = new MetaData { DisplayName = sObjectPicklistServiceObject.MetaData.DisplayName },
                        AssociatedServiceObjectMetaData = new MetaData { DisplayName = sObjectPicklistServiceObject.MetaData.DisplayName }
                    };
                    association.AssociationType = AssociationType.ManyToMany;
                    serviceObject.Associations.Add(association);

                    // Maps the parent's field, named after the picklist field, to the picklist
                    // object's Value property, so a record's field value can be matched with the
                    // entry of the same value.
                    AssociatedProperty associatedProperty = new AssociatedProperty { MapToPropertyName = sObjectField.Name, AssociatedPropertyName = "Value" };
                    association.AssociatedProperties.Add(associatedProperty);
                }
            }
        }

        /// <summary>
        /// The List method takes no inputs and returns all four properties that AddProperties
        /// creates, so their names here must stay in step with those property names.
        /// </summary>
        private static void AddMethodList(ServiceObject serviceObject)
        {
            Method listMethod = new Method();
            listMethod.Name = "List";
            listMethod.MetaData.DisplayName = Resources.ListMethodDisplayName;
            listMethod.Type = MethodType.List;
            MetaDataExtensions.AddEnumServiceElement(listMethod.MetaData, MethodType.List);
            listMethod.ReturnProperties.Add("Value");
            listMethod.ReturnProperties.Add("Active");
            listMethod.ReturnProperties.Add("DefaultValue");
            listMethod.ReturnProperties.Add("Label");
            serviceObject.Methods.Create(listMethod);
        }

        private static void AddMethods(ServiceObject serviceObject)
        {
            AddMethodList(serviceObject);
        }

        /// <summary>
        /// Adds four properties, each tagged with its picklist property type. Only the two YesNo
        /// properties, Active and DefaultValue, get an explicit .NET type from the value converter,
        /// while Value and Label are left as Text with no Type set.
        /// </summary>
        private void AddProperties(ServiceObject serviceObject)
        {
            Property valueProperty = new Property();
            valueProperty.Name = "Value";
            valueProperty.MetaData.DisplayName = Resources.ValuePropertyDisplayName;
            valueProperty.SoType = SoType.Text;
            MetaDataExtensions.AddEnumServiceElement(valueProperty.MetaData, PicklistServiceObject.PropertyType.Value);
            serviceObject.Properties.Create(valueProperty);

            Property activeProperty = new Property();
            activeProperty.Name = "Active";
            activeProperty.MetaData.DisplayName = Resources.ActivePropertyDisplayName;
            activeProperty.SoType = SoType.YesNo;
            activeProperty.Type = this.ValueConverter.GetDotNetType(activeProperty.SoType).FullName;
            MetaDataExtensions.AddEnumServiceElement(activeProperty.MetaData, PicklistServiceObject.PropertyType.Active);
            serviceObject.Properties.Create(activeProperty);

            Property defaultValueProperty = new Property();
            defaultValueProperty.Name = "DefaultValue";
            defaultValueProperty.MetaData.DisplayName = Resources.DefaultValuePropertyDisplayName;
            defaultValueProperty.SoType = SoType.YesNo;
            defaultValueProperty.Type = this.ValueConverter.GetDotNetType(defaultValueProperty.SoType).FullName;
            MetaDataExtensions.AddEnumServiceElement(defaultValueProperty.MetaData, PicklistServiceObject.PropertyType.DefaultValue);
            serviceObject.Properties.Create(defaultValueProperty);

            Property labelProperty = new Property();
            labelProperty.Name = "Label";
            labelProperty.MetaData.DisplayName = Resources.LabelPropertyDisplayName;
            labelProperty.SoType = SoType.Text;
            MetaDataExtensions.AddEnumServiceElement(labelProperty.MetaData, PicklistServiceObject.PropertyType.Label);
            serviceObject.Properties.Create(labelProperty);
        }

        /// <summary>
        /// Builds a picklist service object without registering it; AddServiceObjects does the
        /// registering after checking the result.
        /// </summary>
        private ServiceObject Create(ServiceInstance serviceInstance, SObject sObject, SObjectField sObjectField)
        {
            ServiceObject serviceObject = new ServiceObject();
            // The name comes from the object and field system names and is made unique within the
            // service instance through the common extension, while the display name is made unique
            // through the Salesforce-specific extension.
            serviceObject.Name = SourceCode.SmartObjects.Services.Endpoints.Common.Extensions.ServiceInstanceExtensions.GetUniqueServiceObjectName(serviceInstance, sObject.GetSystemName(sObjectField));
            // The service object's type is set to the same string as its unique name.
            serviceObject.Type = serviceObject.Name;
            serviceObject.MetaData.DisplayName = ServiceInstanceExtensions.GetUniqueServiceObjectDisplayName(serviceInstance, sObject.GetDisplayName(sObjectField));
            serviceObject.Active = true;
            MetaDataExtensions.AddEnumServiceElement(serviceObject.MetaData, SalesforceObjectType.Picklist);

            // Stores the object's describe URL and the field's name in the service object's
            // metadata, so the picklist can be traced back to its source object and field.
            serviceObject.MetaData.ServiceProperties.Add("describeurl", sObject.SObjectUrls.Describe);
            serviceObject.MetaData.ServiceProperties.Add("sobjectfieldName", sObjectField.Name);

            AddProperties(serviceObject);
            AddMethods(serviceObject);
            return serviceObject;
        }
    }
}
