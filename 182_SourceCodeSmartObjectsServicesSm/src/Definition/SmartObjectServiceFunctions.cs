/*
 * Builds the schema this service exposes: one active service object carrying a shared set of typed
 * properties and fifteen methods that look up service instances, SmartObjects, their methods and
 * method properties, either by name or GUID or from supplied definition XML. DescribeSchema drives
 * everything in a fixed order. It sets the object's name and metadata, registers all 34 properties
 * through DescribeProperties, and lets each Describe method add one Method built from those same
 * Property fields. Only then does it create the object on the service instance. The Property
 * fields are the shared state, since a single instance per property is reused as input, required
 * or return property across many methods.
 */
using System;
using System.IO;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using MetaData = SourceCode.SmartObjects.Services.ServiceSDK.Objects.MetaData;
using Property = SourceCode.SmartObjects.Services.ServiceSDK.Objects.Property;

namespace SourceCode.SmartObjects.Services.SmartObjectServiceFunctions.Definition
{
	/// <summary>
	/// Holds the 34 Property definitions as instance fields, initialised when an instance is
	/// created, so each instance of this class builds its own set and every method description made
	/// by that instance points at the same objects.
	/// </summary>
	class SmartObjectServiceFunctions
	{
		#region Describe Schema

		/// <summary>
		/// Mutates the passed ServiceInstance by adding exactly one service object to it; nothing
		/// is added to Service until the whole object, with all its properties and methods, has
		/// been assembled locally.
		/// </summary>
		internal void DescribeSchema(ServiceInstance Service)
		{
			//Create one service Object. This service Object contains all methods for this service
			ServiceObject serviceObject = new ServiceObject();

			// The Name string is the object's system name and stays fixed, while the display name
			// and description are taken from Resource, so those texts can change without affecting
			// the name callers bind to.
			serviceObject.Active = true;
			serviceObject.Name = "SmartObjectServiceFunctions";
			serviceObject.MetaData.DisplayName = Resource.service_DiplayName;
			serviceObject.MetaData.Description = Resource.service_Description;


            // Runs before any method description so every Property that a method later lists as
            // input, required or return is already a member of the object's own property
            // collection.
            DescribeProperties(serviceObject);

            // Each call below appends one Method to serviceObject.Methods. None reads another's
            // result, so the order only decides the order in which the methods are added.
            DescibeGetServiceInstances(serviceObject);
            DescibeGetServiceInstance(serviceObject);
            DescribeGetServiceInstanceForSmartObject(serviceObject);
            DescibeGetSmartObjects(serviceObject);
            DescribeGetSmartObjectsForServiceFolders(serviceObject);
            DescibeGetSmartObjectMethods(serviceObject);
            DescribeGetSmartObjectMethodProperties(serviceObject);
            DescibeGetSmartObjectMethodsFromDefinitionXml(serviceObject);
            DescibeGetSmartObjectMethodPropertiesFromDefinitionXml(serviceObject);
            DescibeRefreshServiceInstance(serviceObject);
            DescribeDoesMethodExistOnSmartObject(serviceObject);
            DescribeDoesSmartObjectExist(serviceObject);
            DescribeGetMethodType(serviceObject);
            DescribeGetMethodServiceTypes(serviceObject);
            // Last of the fifteen method descriptions; the object is handed to
            // Service.ServiceObjects.Create only after this call, so all methods and properties
            // are in place when it is created.
            DescribeGetDefaultLoadMethod(serviceObject);

            //Finally create Service Object
            Service.ServiceObjects.Create(serviceObject);
		}

        # region Properties

        /// <summary>
        /// Registers each of the 34 Property fields exactly once, in the same order as the field
        /// declarations below. A new property field becomes part of the object only if it is also
        /// created here, in addition to being added to the methods that use it.
        /// </summary>
        internal void DescribeProperties(ServiceObject serviceObject)
        {
            serviceObject.Properties.Create(propServiceTypeName);
            serviceObject.Properties.Create(propServiceInstanceName);
            serviceObject.Properties.Create(propServiceInstanceSystemName);
            serviceObject.Properties.Create(propServiceInstanceDisplayName);
            serviceObject.Properties.Create(propServiceInstanceDescription);
            serviceObject.Properties.Create(propServiceInstanceGuid);
            serviceObject.Properties.Create(propServiceObjectName);
            serviceObject.Properties.Create(propSmartObjectGuid);
            serviceObject.Properties.Create(propSmartObjectName);
            serviceObject.Properties.Create(propSmartObjectDisplayName);
            serviceObject.Properties.Create(propSmartObjectDescription);
            serviceObject.Properties.Create(propMethodName);
            serviceObject.Properties.Create(propMethodDisplayName);
            serviceObject.Properties.Create(propMethodType);
            serviceObject.Properties.Create(propMethodMetadata);
            serviceObject.Properties.Create(propMethodExists);
            serviceObject.Properties.Create(propParentCategory);
            serviceObject.Properties.Create(propParentCategoryFullPath);
            serviceObject.Properties.Create(propFilterMethodName);
            serviceObject.Properties.Create(propMethodDefinitionXml);
            serviceObject.Properties.Create(propMethodPropertiesType);
            serviceObject.Properties.Create(propMethodPropertiesXml);
            serviceObject.Properties.Create(propMethodPropertiesToExclude);
            serviceObject.Properties.Create(propSmartObjectValue);
            serviceObject.Properties.Create(propSmartObjectExist);
            serviceObject.Properties.Create(propMethodPropertyName);
            serviceObject.Properties.Create(propMethodPropertyDisplayName);
            serviceObject.Properties.Create(propMethodPropertyType);
            serviceObject.Properties.Create(propIgnoreIfDefaultLoadFound);
            serviceObject.Properties.Create(propReturnOnlyKeys);
            serviceObject.Properties.Create(propServiceTypes);
            serviceObject.Properties.Create(propServiceObjectTypes);
            serviceObject.Properties.Create(propServiceObjectNames);
            serviceObject.Properties.Create(propReturnDefaultLoadProperties);
        }

        /// <summary>
        /// Each field pairs a system name with a .NET type name and a matching SoType: Text for
        /// System.String, Guid for System.Guid and YesNo for System.Boolean. Display names come
        /// from Resource and every description is empty. Because one instance is shared by many
        /// methods, editing a field here changes it for every method that lists it.
        /// </summary>
        private Property propServiceTypeName = new Property("ServiceTypeName", "System.String", SoType.Text, new MetaData(Resource.prop_ServiceTypeName,""));
        private Property propServiceInstanceName = new Property("ServiceInstanceName", "System.String", SoType.Text, new MetaData(Resource.prop_ServiceInstanceName, ""));
        private Property propServiceInstanceSystemName = new Property("ServiceInstanceSystemName", "System.String", SoType.Text, new MetaData(Resource.prop_ServiceInstanceSystemName, ""));
        private Property propServiceInstanceDisplayName = new Property("ServiceInstanceDisplayName", "System.String", SoType.Text, new MetaData(Resource.prop_ServiceInstanceDisplayName, ""));
        private Property propServiceInstanceDescription = new Property("ServiceInstanceDescription", "System.String", SoType.Text, new MetaData(Resource.prop_ServiceInstanceDescription, ""));
        /// <summary>
        /// One of only two GUID-typed properties, together with SmartObjectGuid; it is the key that
        /// most instance-based methods below require as input.
        /// </summary>
        private Property propServiceInstanceGuid = new Property("ServiceInstanceGuid", "System.Guid", SoType.Guid, new MetaData(Resource.prop_ServiceInstanceGuid, ""));
        private Property propServiceObjectName = new Property("ServiceObjectName", "System.String", SoType.Text, new MetaData(Resource.prop_ServiceObjectName, ""));
        private Property propSmartObjectGuid = new Property("SmartObjectGuid", "System.Guid", SoType.Guid, new MetaData(Resource.prop_SmartObjectGuid, ""));
        private Property propSmartObjectName = new Property("SmartObjectName", "System.String", SoType.Text, new MetaData(Resource.prop_SmartObjectName, ""));
        private Property propSmartObjectDisplayName = new Property("SmartObjectDisplayName", "System.String", SoType.Text, new MetaData(Resource.prop_SmartObjectDisplayName, ""));
        private Property propSmartObjectDescription = new Property("SmartObjectDescription", "System.String", SoType.Text, new MetaData(Resource.prop_SmartObjectDescription, ""));        
        private Property propMethodName = new Property("MethodName", "System.String", SoType.Text, new MetaData(Resource.prop_MethodName, ""));
        private Property propMethodDisplayName = new Property("MethodDisplayName", "System.String", SoType.Text, new MetaData(Resource.prop_MethodDisplayName, ""));
        private Property propMethodType = new Property("MethodType", "System.String", SoType.Text, new MetaData(Resource.prop_MethodType, ""));
        private Property propMethodMetadata = new Property("MethodMetadata", "System.String", SoType.Text, new MetaData(Resource.prop_MethodMetadata, ""));
        /// <summary>
        /// Boolean result of DoesMethodExistOnSmartObject, returned as a YesNo value rather than
        /// text.
        /// </summary>
        private Property propMethodExists = new Property("MethodExists", "System.Boolean", SoType.YesNo, new MetaData(Resource.prop_MethodExists, ""));
        private Property propParentCategory = new Property("ParentCategory", "System.String", SoType.Text, new MetaData(Resource.prop_ParentCategory, ""));
        private Property propParentCategoryFullPath = new Property("ParentCategoryFullPath", "System.String", SoType.Text, new MetaData(Resource.prop_ParentCategoryFullPath, ""));
        private Property propFilterMethodName = new Property("FilterMethodName", "System.String", SoType.Text, new MetaData(Resource.prop_FilterMethodName, ""));
        /// <summary>
        /// Carries a whole SmartObject definition as a text value. It is the required input of both
        /// FromDefinitionXml methods and an optional input of GetSmartObjectMethods.
        /// </summary>
        private Property propMethodDefinitionXml = new Property("MethodDefinitionXml", "System.String", SoType.Text, new MetaData(Resource.prop_MethodDefinitionXml, ""));
        private Property propMethodPropertiesType = new Property("MethodPropertiesType", "System.String", SoType.Text, new MetaData(Resource.prop_MethodPropertiesType, ""));
        private Property propMethodPropertiesXml = new Property("MethodPropertiesXml", "System.String", SoType.Text, new MetaData(Resource.prop_MethodPropertiesXml, ""));
        /// <summary>
        /// Optional input of both method-property lookups, held as a single text value rather than
        /// a list type.
        /// </summary>
        private Property propMethodPropertiesToExclude = new Property("MethodPropertiesToExclude", "System.String", SoType.Text, new MetaData(Resource.prop_MethodPropertiesToExclude, ""));      
        private Property propSmartObjectValue = new Property("SmartObjectValue", "System.String", SoType.Text, new MetaData(Resource.prop_SmartObjectValue, ""));
        /// <summary>
        /// Boolean result of DoesSmartObjectExist, paired with SmartObjectName as that method's
        /// only required input.
        /// </summary>
        private Property propSmartObjectExist = new Property("SmartObjectExist", "System.Boolean", SoType.YesNo, new MetaData(Resource.prop_SmartObjectExist, ""));
        private Property propMethodPropertyName = new Property("MethodPropertyName", "System.String", SoType.Text, new MetaData(Resource.prop_MethodPropertyName, ""));
        private Property propMethodPropertyDisplayName = new Property("MethodPropertyDisplayName", "System.String", SoType.Text, new MetaData(Resource.prop_MethodPropertyDisplayName, ""));
        private Property propMethodPropertyType = new Property("MethodPropertyType", "System.String", SoType.Text, new MetaData(Resource.prop_MethodPropertyType, ""));
        /// <summary>
        /// This flag, ReturnOnlyKeys and ReturnDefaultLoadProperties are inputs of
        /// GetSmartObjectMethodProperties alone and are never returned by any method.
        /// </summary>
        private Property propIgnoreIfDefaultLoadFound = new Property("IgnoreIfDefaultLoadFound", "System.Boolean", SoType.YesNo, new MetaData(Resource.prop_IgnoreIfDefaultLoadFound, ""));
        private Property propReturnOnlyKeys = new Property("ReturnOnlyKeys", "System.Boolean", SoType.YesNo, new MetaData(Resource.prop_ReturnOnlyKeys, ""));
        /// <summary>
        /// These three plural-named properties are plain text and appear only as return properties
        /// of GetMethodServiceTypes.
        /// </summary>
        private Property propServiceTypes = new Property("ServiceTypes", "System.String", SoType.Text, new MetaData(Resource.prop_ServiceTypes, ""));
        private Property propServiceObjectTypes = new Property("ServiceObjectTypes", "System.String", SoType.Text, new MetaData(Resource.prop_ServiceObjectTypes, ""));
        private Property propServiceObjectNames = new Property("ServiceObjectNames", "System.String", SoType.Text, new MetaData(Resource.prop_ServiceObjectNames, ""));
        private Property propReturnDefaultLoadProperties = new Property("ReturnDefaultLoadProperties", "System.Boolean", SoType.YesNo, new MetaData(Resource.prop_ReturnDefaultLoadProperties, ""));

        #endregion

        #region Methods

		/// <summary>
		/// Registers GetServiceInstances as a Read method. Its one input, ServiceTypeName, is also
		/// required, and it returns the instance GUID, system name and name, so its GUID output can
		/// feed the GUID input of the instance-based methods below.
		/// </summary>
		internal void DescibeGetServiceInstances(ServiceObject serviceObject)
		{
			Method method = new Method("GetServiceInstances");

			// The MethodType chosen here is Read; the methods that follow use Read, List or
			// Create, and that value is the only thing distinguishing their kind in this schema.
			method.Type = MethodType.Read;
			method.MetaData.DisplayName = Resource.method_GetServiceInstances;

			//Define input parameters			
			method.InputProperties.Add(propServiceTypeName);

			//Define required parameters
			method.Validation.RequiredProperties.Add(propServiceTypeName);

			//Define return parameters
            method.ReturnProperties.Add(propServiceInstanceGuid);
            method.ReturnProperties.Add(propServiceInstanceSystemName);
            method.ReturnProperties.Add(propServiceInstanceName);

			serviceObject.Methods.Create(method);
		}

        /// <summary>
        /// Registers GetServiceInstance. ServiceInstanceGuid serves as both the required input and
        /// a return property, so each result row echoes the key it was looked up by, together with
        /// name, display name, description and service type name.
        /// </summary>
        internal void DescibeGetServiceInstance(ServiceObject serviceObject)
        {
            Method method = new Method("GetServiceInstance");

            method.Type = MethodType.Read;
            method.MetaData.DisplayName = Resource.method_GetServiceInstance;

            //Define input parameters			
            method.InputProperties.Add(propServiceInstanceGuid);

            //Define required parameters
            method.Validation.RequiredProperties.Add(propServiceInstanceGuid);

            //Define return parameters
            method.ReturnProperties.Add(propServiceInstanceGuid);
            method.ReturnProperties.Add(propServiceInstanceName);
            method.ReturnProperties.Add(propServiceInstanceDisplayName);
            method.ReturnProperties.Add(propServiceInstanceDescription);
            method.ReturnProperties.Add(propServiceTypeName);           

            serviceObject.Methods.Create(method);
        }

        /// <summary>
        /// Registers GetSmartObjects. ServiceInstanceGuid is required, while ServiceObjectName is
        /// an optional second input; each row returns the SmartObject GUID, name, display name and
        /// description.
        /// </summary>
        internal void DescibeGetSmartObjects(ServiceObject serviceObject)
        {
            Method method = new Method("GetSmartObjects");

            method.Type = MethodType.Read;
            method.MetaData.DisplayName = Resource.method_GetSmartObjects;

            //Define input parameters			
            method.InputProperties.Add(propServiceInstanceGuid);
            method.InputProperties.Add(propServiceObjectName);

            //Define required parameters
            method.Validation.RequiredProperties.Add(propServiceInstanceGuid);

            //Define return parameters
            method.ReturnProperties.Add(propSmartObjectGuid);
            method.ReturnProperties.Add(propSmartObjectName);
            method.ReturnProperties.Add(propSmartObjectDisplayName);
            method.ReturnProperties.Add(propSmartObjectDescription);

            serviceObject.Methods.Create(method);
        }

        /// <summary>
        /// Registers GetSmartObjectMethods with five inputs and no required properties, so the
        /// SmartObject can be given by name or through MethodDefinitionXml. MethodType is both an
        /// optional input and a return property, making it usable as a filter and also reported on
        /// each returned method.
        /// </summary>
        internal void DescibeGetSmartObjectMethods(ServiceObject serviceObject)
        {
            Method method = new Method("GetSmartObjectMethods");

            method.Type = MethodType.Read;
            method.MetaData.DisplayName = Resource.method_GetSmartObjectMethods;

            //Define input parameters			
            method.InputProperties.Add(propSmartObjectName);
            method.InputProperties.Add(propMethodType);
            method.InputProperties.Add(propFilterMethodName);
            method.InputProperties.Add(propMethodMetadata);
            method.InputProperties.Add(propMethodDefinitionXml);

            //Define return parameters
            method.ReturnProperties.Add(propMethodName);
            method.ReturnProperties.Add(propMethodDisplayName);
            method.ReturnProperties.Add(propMethodType);

            serviceObject.Methods.Create(method);
        }

        /// <summary>
        /// Registers GetSmartObjectMethodProperties with seven inputs, three of them required:
        /// SmartObjectName, MethodName and MethodPropertiesType. The exclusion list and the three
        /// YesNo flags stay optional. Each row returns the property name, display name and type.
        /// </summary>
        internal void DescribeGetSmartObjectMethodProperties(ServiceObject serviceObject)
        {
            Method method = new Method("GetSmartObjectMethodProperties");

            method.Type = MethodType.Read;
            method.MetaData.DisplayName = Resource.method_GetSmartObjectMethodProperties;

            //Define input parameters			
            method.InputProperties.Add(propSmartObjectName);
            method.InputProperties.Add(propMethodName);
            method.InputProperties.Add(propMethodPropertiesType);            
            method.InputProperties.Add(propMethodPropertiesToExclude);
            method.InputProperties.Add(propIgnoreIfDefaultLoadFound);
            method.InputProperties.Add(propReturnOnlyKeys);
            method.InputProperties.Add(propReturnDefaultLoadProperties);

            //Define required parameters
            method.Validation.RequiredProperties.Add(propSmartObjectName);
            method.Validation.RequiredProperties.Add(propMethodName);
            method.Validation.RequiredProperties.Add(propMethodPropertiesType);

            //Define return parameters
            method.ReturnProperties.Add(propMethodPropertyName);
            method.ReturnProperties.Add(propMethodPropertyDisplayName);
            method.ReturnProperties.Add(propMethodPropertyType);

            serviceObject.Methods.Create(method);
        }
        /// <summary>
        /// Registers GetSmartObjectMethodsFromDefinitionXml. It takes the same inputs as
        /// GetSmartObjectMethods minus SmartObjectName, but here MethodDefinitionXml is required
        /// because the XML is its only source, and it returns the same three method columns.
        /// </summary>
        internal void DescibeGetSmartObjectMethodsFromDefinitionXml(ServiceObject serviceObject)
        {
            Method method = new Method("GetSmartObjectMethodsFromDefinitionXml");

            method.Type = MethodType.Read;
            method.MetaData.DisplayName = Resource.method_GetSmartObjectMethodsFromDefinitionXml;

            //Define input parameters			
            method.InputProperties.Add(propMethodDefinitionXml);
            method.InputProperties.Add(propMethodType);
            method.InputProperties.Add(propFilterMethodName);
            method.InputProperties.Add(propMethodMetadata);

            //Define required parameters
            method.Validation.RequiredProperties.Add(propMethodDefinitionXml);

            //Define return parameters
            method.ReturnProperties.Add(propMethodName);
            method.ReturnProperties.Add(propMethodDisplayName);
            method.ReturnProperties.Add(propMethodType);

            serviceObject.Methods.Create(method);
        }

        /// <summary>
        /// Registers GetSmartObjectMethodPropertiesFromDefinitionXml as a List method, unlike its
        /// Read sibling above. The XML, method name and properties type are required, and the
        /// result is a single MethodPropertiesXml text value rather than one row per property.
        /// </summary>
        internal void DescibeGetSmartObjectMethodPropertiesFromDefinitionXml(ServiceObject serviceObject)
        {
            Method method = new Method("GetSmartObjectMethodPropertiesFromDefinitionXml");

            method.Type = MethodType.List;
            method.MetaData.DisplayName = Resource.method_GetSmartObjectMethodPropertiesFromDefinitionXml;

            //Define input parameters			
            method.InputProperties.Add(propMethodDefinitionXml);
            method.InputProperties.Add(propMethodName);
            method.InputProperties.Add(propMethodPropertiesType);
            method.InputProperties.Add(propMethodPropertiesToExclude);

            //Define required parameters
            method.Validation.RequiredProperties.Add(propMethodDefinitionXml);
            method.Validation.RequiredProperties.Add(propMethodName);
            method.Validation.RequiredProperties.Add(propMethodPropertiesType);

            //Define return parameters
            method.ReturnProperties.Add(propMethodPropertiesXml);

            serviceObject.Methods.Create(method);
        }

        /// <summary>
        /// Registers RefreshServiceInstance as a Create method whose single required input is the
        /// instance GUID. It declares no return properties, so callers get no data back from it.
        /// </summary>
        internal void DescibeRefreshServiceInstance(ServiceObject serviceObject)
        {
            Method method = new Method("RefreshServiceInstance");

            method.Type = MethodType.Create;
            method.MetaData.DisplayName = Resource.method_RefreshServiceInstance;
            
            //Define input parameters			
            method.InputProperties.Add(propServiceInstanceGuid);

            //Define required parameters
            method.Validation.RequiredProperties.Add(propServiceInstanceGuid);

            serviceObject.Methods.Create(method);
        }

        /// <summary>
        /// Registers GetSmartObjectsForServiceFolders with five inputs, of which only
        /// ServiceInstanceGuid is required. ParentCategory and ParentCategoryFullPath are both
        /// optional inputs and return properties, and the seven return columns add SmartObjectValue
        /// to the four SmartObject columns returned by GetSmartObjects.
        /// </summary>
        internal void DescribeGetSmartObjectsForServiceFolders(ServiceObject serviceObject)
        {
            Method method = new Method("GetSmartObjectsForServiceFolders");

            method.Type = MethodType.Read;
            method.MetaData.DisplayName = Resource.method_GetSmartObjectsForServiceFolders;

            //Define input parameters			
            method.InputProperties.Add(propServiceInstanceGuid);
            method.InputProperties.Add(propServiceObjectName);
            method.InputProperties.Add(propSmartObjectName);
            method.InputProperties.Add(propParentCategory);
            method.InputProperties.Add(propParentCategoryFullPath);

            //Define required parameters
            method.Validation.RequiredProperties.Add(propServiceInstanceGuid);

            //Define return parameters
            method.ReturnProperties.Add(propParentCategory);
            method.ReturnProperties.Add(propParentCategoryFullPath);
            method.ReturnProperties.Add(propSmartObjectGuid);
            method.ReturnProperties.Add(propSmartObjectName);
            method.ReturnProperties.Add(propSmartObjectDisplayName);
            method.ReturnProperties.Add(propSmartObjectDescription);
            method.ReturnProperties.Add(propSmartObjectValue);

            serviceObject.Methods.Create(method);
        }

        /// <summary>
        /// Registers DoesSmartObjectExist as a List method taking a required SmartObjectName and
        /// returning the single YesNo property SmartObjectExist.
        /// </summary>
        internal void DescribeDoesSmartObjectExist(ServiceObject serviceObject)
        {
            Method method = new Method("DoesSmartObjectExist");
            
            method.Type = MethodType.List;
            method.MetaData.DisplayName = Resource.method_DoesSmartObjectExist;
            
            method.InputProperties.Add(propSmartObjectName);

            method.Validation.RequiredProperties.Add(propSmartObjectName);

            method.ReturnProperties.Add(propSmartObjectExist);

            serviceObject.Methods.Create(method);
        }

        /// <summary>
        /// Registers DoesMethodExistOnSmartObject. Both SmartObjectName and MethodName are
        /// required, and the answer comes back as the single YesNo property MethodExists.
        /// </summary>
        internal void DescribeDoesMethodExistOnSmartObject(ServiceObject serviceObject)
        {
            Method method = new Method("DoesMethodExistOnSmartObject");

            method.Type = MethodType.List;
            method.MetaData.DisplayName = Resource.method_DoesMethodExistOnSmartObject;

            method.InputProperties.Add(propSmartObjectName);
            method.InputProperties.Add(propMethodName);

            method.Validation.RequiredProperties.Add(propSmartObjectName);
            method.Validation.RequiredProperties.Add(propMethodName);

            method.ReturnProperties.Add(propMethodExists);

            serviceObject.Methods.Create(method);
        }

        /// <summary>
        /// Registers GetServiceInstanceForSmartObject, which goes in the opposite direction to
        /// GetSmartObjects. From a required SmartObjectName it returns the owning instance's GUID,
        /// name, display name and description, but not the service type name that
        /// GetServiceInstance adds.
        /// </summary>
        internal void DescribeGetServiceInstanceForSmartObject(ServiceObject serviceObject)
        {
            Method method = new Method("GetServiceInstanceForSmartObject");

            method.Type = MethodType.Read;
            method.MetaData.DisplayName = Resource.method_GetServiceInstanceForSmartObject;

            //Define input parameters			
            method.InputProperties.Add(propSmartObjectName);

            //Define required parameters
            method.Validation.RequiredProperties.Add(propSmartObjectName);

            //Define return parameters
            method.ReturnProperties.Add(propServiceInstanceGuid);
            method.ReturnProperties.Add(propServiceInstanceName);
            method.ReturnProperties.Add(propServiceInstanceDisplayName);
            method.ReturnProperties.Add(propServiceInstanceDescription);

            serviceObject.Methods.Create(method);
        }

        /// <summary>
        /// The registered method name is the string GetSmartObjectMethodType, not the name of this
        /// C# method. Callers bind to that string, which takes a required SmartObjectName and
        /// MethodName and returns MethodType as its only column.
        /// </summary>
        internal void DescribeGetMethodType(ServiceObject serviceObject)
        {
            Method method = new Method("GetSmartObjectMethodType");

            method.Type = MethodType.List;
            method.MetaData.DisplayName = Resource.method_GetSmartObjectMethodType;

            method.InputProperties.Add(propSmartObjectName);
            method.InputProperties.Add(propMethodName);

            method.Validation.RequiredProperties.Add(propSmartObjectName);
            method.Validation.RequiredProperties.Add(propMethodName);

            method.ReturnProperties.Add(propMethodType);

            serviceObject.Methods.Create(method);
        }

        /// <summary>
        /// Registers GetMethodServiceTypes with the same two required inputs as the method-type
        /// lookup. It returns three text columns: service types, service object types and service
        /// object names.
        /// </summary>
        internal void DescribeGetMethodServiceTypes(ServiceObject serviceObject)
        {
            Method method = new Method("GetMethodServiceTypes");

            method.Type = MethodType.List;
            method.MetaData.DisplayName = Resource.method_GetMethodServiceTypes;

            method.InputProperties.Add(propSmartObjectName);
            method.InputProperties.Add(propMethodName);

            method.Validation.RequiredProperties.Add(propSmartObjectName);
            method.Validation.RequiredProperties.Add(propMethodName);

            method.ReturnProperties.Add(propServiceTypes);
            method.ReturnProperties.Add(propServiceObjectTypes);
            method.ReturnProperties.Add(propServiceObjectNames);

            serviceObject.Methods.Create(method);
        }

        /// <summary>
        /// Registers GetDefaultLoadMethod, which takes a required SmartObjectName and returns only
        /// MethodName, reusing the same property that other methods use as an input.
        /// </summary>
        internal void DescribeGetDefaultLoadMethod(ServiceObject serviceObject)
        {
            Method method = new Method("GetDefaultLoadMethod");

            method.Type = MethodType.List;
            method.MetaData.DisplayName = Resource.method_GetDefaultLoadMethod;

            method.InputProperties.Add(propSmartObjectName);

            method.Validation.RequiredProperties.Add(propSmartObjectName);

            method.ReturnProperties.Add(propMethodName);

            serviceObject.Methods.Create(method);
        }

		#endregion		

		#endregion
	}
}
