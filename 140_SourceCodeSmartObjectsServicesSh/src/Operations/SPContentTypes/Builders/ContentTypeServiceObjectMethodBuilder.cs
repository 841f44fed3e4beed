/*
 * Builds the create and update Method definitions for one SharePoint content type and adds them to
 * a service object. It picks document methods (upload and update metadata by ID) when the list's
 * base type is a document library, and list item methods otherwise. Each method carries a
 * ContentTypeName service property, and its inputs, required inputs and returns come from the
 * field properties given to the constructor, partly through static helpers of the list item and
 * document builders. Create also rewrites the main service object's ReadOnlyContentTypes service
 * property. That property is a semicolon-separated list of content type IDs, and Create adds or
 * drops this content type's ID there based on its read-only flag.
 */
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.SharePoint.Factories;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPDocument;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPDocument.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPListItem.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Properties;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Constants;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Generics;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties.Descriptors;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.ServiceProperties;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPContentTypes.Builders
{
    /// <summary>
    /// The list, content type and field properties are fixed at construction. Create rebuilds the
    /// two methods on every call, and its ReadOnlyContentTypes update gives the same result when
    /// repeated for the same content type.
    /// </summary>
    internal class ContentTypeServiceObjectMethodBuilder : IServiceObjectMethodBuilder<IList<Method>>
    {
        IList<Property> _fieldServiceProperties;
        IK2List _k2List;
        IK2ContentType _k2ContentType;
        ServiceObject _mainServiceObject;

        internal ContentTypeServiceObjectMethodBuilder(
            ServiceObject contentItemServiceObject,
            IEnumerable<Property> fieldServiceProperties,
            IK2List k2List,
            IK2ContentType k2ContentType)
        {
            // The incoming sequence is materialised once, because every builder method below scans
            // the field properties again, by name lookups or foreach loops.
            _fieldServiceProperties = fieldServiceProperties.ToList();
            _k2List = k2List;
            _k2ContentType = k2ContentType;
            _mainServiceObject = contentItemServiceObject;
        }

        public IList<Method> Create()
        {
            List<Method> methodCollection = new List<Method>();
            Method createMethod;
            Method updateMethod;

            // The base type decides the method pair: a document library gets upload and
            // update-metadata methods, and any other base type gets create and update list item
            // methods.
            if (_k2List.GetProperty<int>(SharePointList.BaseType) == (int)Microsoft.SharePoint.Client.BaseType.DocumentLibrary)
            {
                createMethod = CreateContentTypeUploadDocumentMethod();
                updateMethod = CreateContentTypeUpdateDocumentMetadataMethod();
            }
            else
            {
                createMethod = CreateContentTypeCreateListItemMethod();
                updateMethod = CreateContentTypeUpdateListItemMethod();
            }

            // The create method is always added first and the update method second.
            methodCollection.Add(createMethod);
            methodCollection.Add(updateMethod);

            // A missing ReadOnlyContentTypes entry is treated as an empty list, so the first
            // content type processed starts the list from nothing.
            string readOnlyContentTypesValues = string.Empty;
            if (_mainServiceObject.MetaData.ServiceProperties.Contains("ReadOnlyContentTypes"))
            {
                readOnlyContentTypesValues = _mainServiceObject.MetaData.ServiceProperties["ReadOnlyContentTypes"].ToString();
            }

            // The property is written back on every call, even when the result is an empty string,
            // so an entry always exists after Create.
            _mainServiceObject.MetaData.ServiceProperties["ReadOnlyContentTypes"] = GetReadOnlyContentTypes(_k2ContentType, readOnlyContentTypesValues);

            return methodCollection;
        }

        private Method CreateContentTypeCreateListItemMethod()
        {
            string methodName, methodDisplayName;
            GetListItemContentTypeNames(false, out methodName, out methodDisplayName);

            Method method = new Method(methodName)
            {
                Type = MethodType.Create,
                Name = methodName,
                MetaData =
                {
                    DisplayName = methodDisplayName
                }
            };

            // The content type name is attached as a service property so each generated method is
            // bound to this content type.
            var contentTypeNameProperty = GetContentTypeNameServicePropertyDefinition();
            method.AddServiceProperty(contentTypeNameProperty);

            IList<Property> inputProperties = ListItemServiceObjectMethodBuilder.GetInputProperties(_fieldServiceProperties, _k2List, _k2ContentType).ToList();
            method.AddInputProperties(inputProperties);

            // Required properties are chosen from the input list built just above, so only
            // properties that are inputs of this method can be marked required.
            method.AddRequiredProperties(ListItemServiceObjectMethodBuilder.GetRequiredProperties(inputProperties));

            // Callers get back the new item's ID and its LinkToItem value.
            method.AddReturnProperty(_fieldServiceProperties.GetPropertyByName("ID"));
            method.AddReturnProperty(_fieldServiceProperties.GetPropertyByName("LinkToItem"));
            method.AddDynamicParameters();

            return method;
        }

        private Method CreateContentTypeUpdateListItemMethod()
        {
            string methodName, methodDisplayName;
            GetListItemContentTypeNames(true, out methodName, out methodDisplayName);

            Method method = new Method(methodName)
            {
                Type = MethodType.Update,
                Name = methodName,
                MetaData =
                {
                    DisplayName = methodDisplayName
                }
            };

            var contentTypeNameProperty = GetContentTypeNameServicePropertyDefinition();
            method.AddServiceProperty(contentTypeNameProperty);

            int baseTemplate = _k2List.GetProperty<int>(SharePointList.BaseTemplate);
            // External lists are keyed by BdcIdentity instead of ID, so the update method takes
            // that field as its identity. It is added as an input with the flag true and is also
            // returned.
            Property identityPropery = _fieldServiceProperties.GetPropertyByName(baseTemplate.Equals((int)Microsoft.SharePoint.Client.ListTemplateType.ExternalList) ? "BdcIdentity" : "ID");
            method.AddInputProperty(identityPropery, true);
            method.AddReturnProperty(identityPropery);

            method.AddInputProperties(ListItemServiceObjectMethodBuilder.GetInputPropertiesForUpdates(_fieldServiceProperties, _k2List, _k2ContentType));
            method.AddReturnProperty(_fieldServiceProperties.GetPropertyByName("LinkToItem"));
            method.AddDynamicParameters();

            return method;
        }

        private Method CreateContentTypeUploadDocumentMethod()
        {
            string methodName, methodDisplayName;
            GetDocumentContentTypeNames(false, out methodName, out methodDisplayName);

            Method method = new Method(methodName)
            {
                Type = MethodType.Create,
                MetaData =
                {
                    DisplayName = methodDisplayName
                }
            };

            var contentTypeNameProperty = GetContentTypeNameServicePropertyDefinition();
            method.AddServiceProperty(contentTypeNameProperty);

            // With versioning on, the caller can ask for a new version and leave comments; without
            // it, the only choice is whether to overwrite an existing document.
            if (_k2List.GetProperty<bool>(SharePointList.EnableVersioning))
            {
                method.AddInputProperty(PropertyDefinitions.CreateNewVersion, false);
                method.AddInputProperty(PropertyDefinitions.VersionComments, false);
            }
            else
            {
                method.AddInputProperty(PropertyDefinitions.OverwriteExistingDocument, false);
            }

            // Names are compared case-insensitively. FileLeafRef becomes an input with the flag
            // true, and ID, LinkFilename and LinkToItem become return properties. Any other field
            // is left to the document builder's input helper below.
            foreach (Property property in _fieldServiceProperties)
            {
                if (property.Name.Equals("FileLeafRef", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddInputProperty(property, true);
                }
                else if (property.Name.Equals("ID", StringComparison.OrdinalIgnoreCase) ||
                    property.Name.Equals("LinkFilename", StringComparison.OrdinalIgnoreCase) ||
                    property.Name.Equals("LinkToItem", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddReturnProperty(property);
                }
            }

            method.AddInputProperties(DocumentServiceObjectMethodBuilder.GetInputProperties(_fieldServiceProperties, _k2List, _k2ContentType));
            // Folder, IgnoreEmptyPayload and ContinueIfCheckedOut are added after the field
            // inputs, all with the flag false.
            method.AddInputProperty(PropertyDefinitions.Folder, false);
            method.AddInputProperty(PropertyDefinitions.IgnoreEmptyPayload, false);
            method.AddInputProperty(PropertyDefinitions.ContinueIfCheckedOut, false);

            method.AddDynamicParameters();

            // This runs after every input has been added. A required property is marked only if it
            // is already an input, so a required field that the document builder left out of the
            // inputs is skipped rather than demanded.
            IList<Property> requiredProperties = DocumentServiceObjectMethodBuilder.GetRequiredProperties(_fieldServiceProperties).ToList();
            foreach (Property requiredProperty in requiredProperties)
            {
                if (method.InputProperties.Contains(requiredProperty))
                {
                    method.AddRequiredProperty(requiredProperty);
                }
            }

            return method;
        }

        private Method CreateContentTypeUpdateDocumentMetadataMethod()
        {
            string methodName, methodDisplayName;
            GetDocumentContentTypeNames(true, out methodName, out methodDisplayName);

            Method method = new Method(methodName)
            {
                Type = MethodType.Update,
                MetaData =
                {
                    DisplayName = methodDisplayName
                }
            };

            var contentTypeNameProperty = GetContentTypeNameServicePropertyDefinition();
            method.AddServiceProperty(contentTypeNameProperty);
            // The metadata update takes the document builder's update inputs, plus the ID as the
            // key with the flag true and ContinueIfCheckedOut with the flag false.
            method.AddInputProperties(DocumentServiceObjectMethodBuilder.GetInputPropertiesForUpdates(_fieldServiceProperties, _k2List, _k2ContentType));

            Property idProperty = _fieldServiceProperties.GetPropertyByName("ID");
            method.AddInputProperty(idProperty, true);
            method.AddInputProperty(PropertyDefinitions.ContinueIfCheckedOut, false);
            method.AddDynamicParameters();

            // LinkFilename is accepted as an input with the flag false, and LinkToItem is the only
            // return property of this method.
            foreach (Property property in _fieldServiceProperties)
            {
                if (property.Name.Equals("LinkFilename", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddInputProperty(property, false);
                }
                else if (property.Name.Equals("LinkToItem", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddReturnProperty(property);
                }
            }

            return method;
        }

        /// <summary>
        /// Spaces are stripped from the resource label but not from the content type name. For
        /// example, a label "Create List Item" with content type "Task" gives the name
        /// "CreateListItemTask". The display name joins the create or update label, the content
        /// type name and the list item label with spaces.
        /// </summary>
        private void GetListItemContentTypeNames(bool isUpdateMethod, out string methodName, out string methodDisplayName)
        {
            int baseTemplate = _k2List.GetProperty<int>(SharePointList.BaseTemplate);
            string contentTypeName = _k2ContentType.GetProperty<string>(SharePointContentType.Name);
            string methodNamePartial = (isUpdateMethod) ? Resources.label_UpdateListItem : Resources.label_CreateListItem;

            methodName = $"{methodNamePartial.Replace(" ", "")}{contentTypeName}";
            methodDisplayName = $"{((isUpdateMethod) ? Resources.label_MethodNamingUpdate : Resources.label_MethodNamingCreate)} {contentTypeName} {Resources.label_MethodNamingListItem}";
        }

        /// <summary>
        /// Same naming scheme as for list items, using the upload or update-metadata-by-id label
        /// for the method name and the upload or update label for the display name.
        /// </summary>
        private void GetDocumentContentTypeNames(bool isUpdateMethod, out string methodName, out string methodDisplayName)
        {
            string contentTypeName = _k2ContentType.GetProperty<string>(SharePointContentType.Name);
            string methodNamePartial = (isUpdateMethod) ? Resources.label_UpdateDocumentMetadataById : Resources.label_UploadDocument;

            methodName = $"{methodNamePartial.Replace(" ", "")}{contentTypeName}";
            methodDisplayName = $"{((isUpdateMethod) ? Resources.label_MethodNamingUpdate : Resources.label_MethodNamingUpload)} {contentTypeName} {Resources.labe_MethodNamingDocument}";
        }

        private static void SyncMethodPropertiesForContentType(ServiceObject mainServiceObject, Method createMethod, Method updateMethod)
        {
            List<string> inputPropertiesForCreateMethod = new List<string>(createMethod.InputProperties);
            foreach (string inputProperty in inputPropertiesForCreateMethod)
            {
                if (!mainServiceObject.Properties.Contains(inputProperty))
                {
                    createMethod.InputProperties.Remove(inputProperty);
                    updateMethod.InputProperties.Remove(inputProperty);
                }
            }
        }

        private static void UpdateServiceObjectProperties(ServiceObject mainServiceObject, ServiceObject contentTypeServiceObject, Method createMethod, Method updateMethod)
        {
            List<string> inputPropertiesForCreateMethod = new List<string>(createMethod.InputProperties);
            foreach (string inputProperty in inputPropertiesForCreateMethod)
            {
                if (mainServiceObject.Properties.Contains(inputProperty))
                {
                    mainServiceObject.Properties[inputProperty].MetaData.ServiceProperties["required"] = contentTypeServiceObject.Properties[inputProperty].MetaData.ServiceProperties["required"];
                    mainServiceObject.Properties[inputProperty].MetaData.ServiceProperties["hidden"] = contentTypeServiceObject.Properties[inputProperty].MetaData.ServiceProperties["hidden"];
                }
                else
                {
                    createMethod.InputProperties.Remove(inputProperty);
                    updateMethod.InputProperties.Remove(inputProperty);
                }
            }
        }

        /// <summary>
        /// Rebuilds the semicolon list from scratch. Empty entries are dropped, and any entry equal
        /// to this content type's ID, ignoring case, is removed. The ID is then appended only when
        /// the content type is read-only. Example: "0x01A;0x01B;" with ID "0x01b" gives "0x01A;" if
        /// not read-only and "0x01A;0x01b;" if read-only. Every entry kept ends with ";", and IDs
        /// of other content types keep their order and any duplicates.
        /// </summary>
        private static string GetReadOnlyContentTypes(IK2ContentType contentType, string readOnlyContentTypes)
        {
            string newReadOnlyContentTypesValues = string.Empty;
            string contentTypeId = contentType.GetProperty<string>(SharePointContentType.Id);
            bool contentTypeReadOnly = contentType.GetProperty<bool>(SharePointContentType.ReadOnly);

            if (!string.IsNullOrEmpty(readOnlyContentTypes))
            {
                var splittedValues = readOnlyContentTypes.Split(new string[1] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string value in splittedValues)
                {
                    if (!StringComparer.OrdinalIgnoreCase.Equals(contentTypeId, value))
                    {
                        newReadOnlyContentTypesValues = $"{newReadOnlyContentTypesValues}{value};";
                    }
                }
            }

            if (contentTypeReadOnly)
            {
                newReadOnlyContentTypesValues = $"{newReadOnlyContentTypesValues}{contentTypeId};";
            }

            return newReadOnlyContentTypesValues;
        }

        /// <summary>
        /// The name is read from the content type each time, so all methods built by one instance
        /// share the same ContentTypeName value.
        /// </summary>
        private ServicePropertyDefinition GetContentTypeNameServicePropertyDefinition()
        {
            string contentTypeName = _k2ContentType.GetProperty<string>(SharePointContentType.Name);
            return ServicePropertyDefinition.GetInstance("ContentTypeName", contentTypeName);
        }
    }
}
