using System;
using System.Collections.Generic;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Metadata;
using SO = SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.CRM5Entity.Definition
{
    /// <summary>
    /// Represents a CRM entity and handles the discovery of its respective fields and CRUD methods.
    /// </summary>
    internal class CRMEntity
    {
        //Attribute sorting
        class AttributeMetadataComparer : IComparer<AttributeMetadata>
        {
            /// <summary>
            /// Orders attributes by their user-localized display label, falling back to the logical
            /// name when no label exists, so an unlabelled field sorts alongside labelled ones by
            /// its raw name.
            /// </summary>
            public int Compare(AttributeMetadata x, AttributeMetadata y)
            {
                return String.Compare(x.DisplayName != null && x.DisplayName.UserLocalizedLabel != null ? x.DisplayName.UserLocalizedLabel.Label : x.LogicalName, y.DisplayName != null && y.DisplayName.UserLocalizedLabel != null ? y.DisplayName.UserLocalizedLabel.Label : y.LogicalName);
            }
        }

        //The entity metadata
        private EntityMetadata _entityMetaData;

        //The attributes returned from CRM
        private List<AttributeMetadata> _sortedAttributes;

        /// <summary>
        /// Loads the supplied attributes.
        /// </summary>
        /// <param name="metaDataService">The CRM service.</param>
        /// <param name="entityMetaData">The metadata representing the attribute.</param>
        internal void LoadAttributes(IOrganizationService metaDataService, EntityMetadata entityMetaData)
        {
            //These arrays are filled upon a selected CRM table
            _entityMetaData = entityMetaData;
            // The attributes are copied into a new list so that sorting leaves the metadata's own
            // array order untouched.
            _sortedAttributes = new List<AttributeMetadata>(entityMetaData.Attributes);
            // Every Define method and DescribeProperties walks this list, so properties and method
            // inputs come out in label order; LoadAttributes must run before any of them.
            _sortedAttributes.Sort(new AttributeMetadataComparer());
         }

        /// <summary>
        /// Creates the CRM methods.
        /// </summary>
        /// <param name="serviceObject">The service object for which to describe fields.</param>
        /// <param name="create">if set to <c>true</c> create will be generated.</param>
        /// <param name="load">if set to <c>true</c> load will be generated.</param>
        /// <param name="getlist">if set to <c>true</c> getlist will be generated.</param>
        /// <param name="update">if set to <c>true</c> update will be generated.</param>
        /// <param name="delete">if set to <c>true</c> delete will be generated.</param>
        internal void DescribeMethods(SO.ServiceObject serviceObject, bool create, bool load, bool getlist, bool update, bool delete)
        {
            if (create)
            {
                DefineCreate(serviceObject);
            }

            // Requesting either Load or GetList always defines both, because the two flags share
            // one branch.
            if (load | getlist)
            {
                DefineLoad(serviceObject);
                DefineGetList(serviceObject);
            }

            if (update)
            {
                DefineUpdate(serviceObject);
            }

            if (delete)
            {
                DefineDelete(serviceObject);
            }
        }

        /// <summary>
        /// Queue items get AddToQueue and MoveFromSourceToDestQueue in place of a plain Create, and
        /// they get no Update method at all.
        /// </summary>
        internal void DescribeQueueItems(SO.ServiceObject serviceObject, bool create, bool load, bool getlist, bool delete)
        {
            if (create)
            {
                // This adds extra properties to the service object as well as methods, so it must
                // run at most once per object, because adding the same property name twice is not
                // guarded.
                DefineAddToQueueExc(serviceObject);
            }

            if (load | getlist)
            {
                DefineLoad(serviceObject);
                DefineGetList(serviceObject);
            }

            if (delete)
            {
                DefineDelete(serviceObject);
            }
        }

        /// <summary>
        /// Defines the 'Delete' CRM method.
        /// </summary>
        /// <param name="serviceObject">The service object for which to define the method.</param>
        private void DefineDelete(SO.ServiceObject serviceObject)
        {
            SO.Method deleteMethod = new SO.Method("Delete");
            deleteMethod.Type = Services.ServiceSDK.Types.MethodType.Delete;
            deleteMethod.MetaData.DisplayName = "Delete";
            // The "PrimaryKey" service property is only set by DescribeProperties when a primary
            // attribute is met, so DescribeProperties must run before any method that reads it.
            deleteMethod.InputProperties.Add((string)serviceObject.MetaData.ServiceProperties["PrimaryKey"]);
            deleteMethod.Validation.RequiredProperties.Add((string)serviceObject.MetaData.ServiceProperties["PrimaryKey"]);
            serviceObject.Methods.Add(deleteMethod);
        }

        /// <summary>
        /// Defines the 'Update' CRM method.
        /// </summary>
        /// <param name="serviceObject">The service object for which to define the method.</param>
        private void DefineUpdate(SO.ServiceObject serviceObject)
        {
            SO.Method updateMethod = new SO.Method("Update");
            updateMethod.Type = Services.ServiceSDK.Types.MethodType.Update;
            updateMethod.MetaData.DisplayName = "Update";
            updateMethod.InputProperties.Add((string)serviceObject.MetaData.ServiceProperties["PrimaryKey"]);
            updateMethod.Validation.RequiredProperties.Add((string)serviceObject.MetaData.ServiceProperties["PrimaryKey"]);

            // Only attributes that already became properties are offered, so types left
            // unsupported by CRMAttribute never appear as method inputs.
            foreach (AttributeMetadata attributeMetadata in _sortedAttributes)
            {
                //If the property is supported, and it is not the Primary Key
                if (serviceObject.Properties.Contains(attributeMetadata.LogicalName) && attributeMetadata.LogicalName != (string)serviceObject.MetaData.ServiceProperties["PrimaryKey"])
                {
                    //If it's valid for update
                    if (attributeMetadata.IsValidForUpdate == true)
                    {
                        // Update fields are inputs only and never required, so a caller can send
                        // any subset of them along with the key.
                        updateMethod.InputProperties.Add(attributeMetadata.LogicalName);
                    }
                }
            }

            serviceObject.Methods.Add(updateMethod);
        }

        /// <summary>
        /// Defines the 'Create' CRM method.
        /// </summary>
        /// <param name="serviceObject">The service object for which to define the method.</param>
        private void DefineCreate(SO.ServiceObject serviceObject)
        {
            SO.Method createMethod = new SO.Method("Create");
            createMethod.Type = Services.ServiceSDK.Types.MethodType.Create;
            createMethod.MetaData.DisplayName = "Create";
            // Create returns only the new key; the key itself is never an input because the
            // attribute loop skips it.
            createMethod.ReturnProperties.Add((string)serviceObject.MetaData.ServiceProperties["PrimaryKey"]);

            foreach (AttributeMetadata attributeMetadata in _sortedAttributes)
            {
                //If the property is supported, and it is not the Primary Key
                if (serviceObject.Properties.Contains(attributeMetadata.LogicalName) && attributeMetadata.LogicalName != (string)serviceObject.MetaData.ServiceProperties["PrimaryKey"])
                {
                    //If it's valid for create
                    if (attributeMetadata.IsValidForCreate == true)
                    {
                        createMethod.InputProperties.Add(attributeMetadata.LogicalName);

                        // The required check is only reached for attributes with a non-empty
                        // localized label. An unlabelled attribute is never required, even when
                        // the platform marks it ApplicationRequired.
                        if (attributeMetadata.RequiredLevel != null && attributeMetadata.DisplayName != null && attributeMetadata.DisplayName.UserLocalizedLabel != null && !String.IsNullOrEmpty(attributeMetadata.DisplayName.UserLocalizedLabel.Label))
                        {
                            // The name list in checkIfRequired adds required fields that
                            // ApplicationRequired alone does not flag.
                            if (attributeMetadata.RequiredLevel.Value == AttributeRequiredLevel.ApplicationRequired || checkIfRequired(attributeMetadata.LogicalName))
                            {
                                createMethod.Validation.RequiredProperties.Add(attributeMetadata.LogicalName);
                            }
                        }

                    }
                }
            }
            serviceObject.Methods.Add(createMethod);
        }

        /// <summary>
        /// Defines the 'Load' CRM method.
        /// </summary>
        /// <param name="serviceObject">The service object for which to define the method.</param>
        private void DefineLoad(SO.ServiceObject serviceObject)
        {
            SO.Method loadMethod = new SO.Method("Load");
            loadMethod.Type = Services.ServiceSDK.Types.MethodType.Read;
            loadMethod.MetaData.DisplayName = "Load";
            loadMethod.InputProperties.Add((string)serviceObject.MetaData.ServiceProperties["PrimaryKey"]);
            loadMethod.Validation.RequiredProperties.Add((string)serviceObject.MetaData.ServiceProperties["PrimaryKey"]);

            foreach (AttributeMetadata attributeMetadata in _sortedAttributes)
            {
                //If the property is supported
                if (serviceObject.Properties.Contains(attributeMetadata.LogicalName))
                {
                    //If it's valid for read
                    if (attributeMetadata.IsValidForRead == true)
                    {
                        loadMethod.ReturnProperties.Add(attributeMetadata.LogicalName);
                    }
                }
            }
            serviceObject.Methods.Add(loadMethod);
        }

        /// <summary>
        /// Defines the 'GetList' CRM method.
        /// </summary>
        /// <param name="serviceObject">The service object for which to define the method.</param>
        private void DefineGetList(SO.ServiceObject serviceObject)
        {
            SO.Method getListMethod = new SO.Method("GetList");
            getListMethod.Type = Services.ServiceSDK.Types.MethodType.List;
            getListMethod.MetaData.DisplayName = "Get List";

            foreach (AttributeMetadata attributeMetadata in _sortedAttributes)
            {
                //If the property is supported
                if (serviceObject.Properties.Contains(attributeMetadata.LogicalName))
                {
                    //If it's valid for read
                    if (attributeMetadata.IsValidForRead == true)
                    {
                        // Every readable property is both a filter input and a returned column,
                        // with none required, so an empty call lists without filtering.
                        getListMethod.InputProperties.Add(attributeMetadata.LogicalName);
                        getListMethod.ReturnProperties.Add(attributeMetadata.LogicalName);
                    }
                }
            }
            serviceObject.Methods.Add(getListMethod);
        }

        private void DefineAddToQueueExc(SO.ServiceObject serviceObject)
        {
            // define 3 new properties (destinationqueueid, targetname, targetid)
            serviceObject.Properties.Add(CreateCustomProp("destinationqueueid", "Destination Queue", Services.ServiceSDK.Types.SoType.Guid, typeof(System.Guid)));
            // CrmType is set by hand because these properties do not come from CRM metadata and so
            // never pass through CRMAttribute, which normally adds it.
            serviceObject.Properties["destinationqueueid"].MetaData.ServiceProperties.Add("CrmType", "Uniqueidentifier");
            serviceObject.Properties.Add(CreateCustomProp("targetname", "Target Name", Services.ServiceSDK.Types.SoType.Text, typeof(string)));
            serviceObject.Properties["targetname"].MetaData.ServiceProperties.Add("CrmType", "String");
            serviceObject.Properties.Add(CreateCustomProp("targetid", "Target Id", Services.ServiceSDK.Types.SoType.Guid, typeof(System.Guid)));
            serviceObject.Properties["targetid"].MetaData.ServiceProperties.Add("CrmType", "Uniqueidentifier");

            // define 2 new methods (AddToQueue, MoveFromSourceToDestQueue)
            AddToQueue(serviceObject);
            // MoveFromSourceToDestQueue relies on destinationqueueid, targetname and targetid
            // already having been added above, so it must run after them.
            MoveFromSourceToDestQueue(serviceObject);
        }

        private void AddToQueue(SO.ServiceObject serviceObject)
        {
            SO.Method addtoQueueMethod = new SO.Method("AddToQueue");
            addtoQueueMethod.Type = Services.ServiceSDK.Types.MethodType.Execute;
            addtoQueueMethod.MetaData.DisplayName = "Add To Queue";
            addtoQueueMethod.InputProperties.Add("destinationqueueid");
            addtoQueueMethod.InputProperties.Add("targetname");
            addtoQueueMethod.InputProperties.Add("targetid");
            addtoQueueMethod.Validation.RequiredProperties.Add("destinationqueueid");
            addtoQueueMethod.Validation.RequiredProperties.Add("targetname");
            addtoQueueMethod.Validation.RequiredProperties.Add("targetid");

            foreach (AttributeMetadata attributeMetadata in _sortedAttributes)
            {
                // if the property is supported and it is NOT the primary key
                if (serviceObject.Properties.Contains(attributeMetadata.LogicalName) && attributeMetadata.LogicalName != (string)serviceObject.MetaData.ServiceProperties["PrimaryKey"])
                {
                    //if the property is valid for creation and it IS NOT the queueid or the objectid
                    if (attributeMetadata.IsValidForCreate == true && attributeMetadata.LogicalName != "queueid" && attributeMetadata.LogicalName != "objectid")
                    {
                        addtoQueueMethod.InputProperties.Add(attributeMetadata.LogicalName);
                    }
                }
            }

            serviceObject.Methods.Add(addtoQueueMethod);
        }

        private void MoveFromSourceToDestQueue(SO.ServiceObject serviceObject)
        {
            SO.Method moveFromMethod = new SO.Method("MoveFromSourceToDestQueue");
            moveFromMethod.Type = Services.ServiceSDK.Types.MethodType.Execute;
            moveFromMethod.MetaData.DisplayName = "Move From Source To Destination Queue";

            //define 1 new property (sourcequeueid) that is required for the move from method
            serviceObject.Properties.Add(CreateCustomProp("sourcequeueid", "Source Queue", Services.ServiceSDK.Types.SoType.Guid, typeof(System.Guid)));
            serviceObject.Properties["sourcequeueid"].MetaData.ServiceProperties.Add("CrmType", "Uniqueidentifier");

            moveFromMethod.InputProperties.Add("sourcequeueid");
            moveFromMethod.InputProperties.Add("destinationqueueid");
            moveFromMethod.InputProperties.Add("targetname");
            moveFromMethod.InputProperties.Add("targetid");
            moveFromMethod.Validation.RequiredProperties.Add("sourcequeueid");
            moveFromMethod.Validation.RequiredProperties.Add("destinationqueueid");
            moveFromMethod.Validation.RequiredProperties.Add("targetname");
            moveFromMethod.Validation.RequiredProperties.Add("targetid");

            foreach (AttributeMetadata attributeMetadata in _sortedAttributes)
            {
                //same rules apply for the as for the AddToQueue method above
                if (serviceObject.Properties.Contains(attributeMetadata.LogicalName) && attributeMetadata.LogicalName != (string)serviceObject.MetaData.ServiceProperties["PrimaryKey"])
                {
                    if (attributeMetadata.IsValidForCreate == true && attributeMetadata.LogicalName != "queueid" && attributeMetadata.LogicalName != "objectid")
                    {
                        moveFromMethod.InputProperties.Add(attributeMetadata.LogicalName);
                    }
                }
            }

            serviceObject.Methods.Add(moveFromMethod);
        }

        /// <summary>
        /// Describes the attribtues and their schema.
        /// </summary>
        /// <param name="serviceObject">The service object for which to describe fields.</param>
        internal void DescribeProperties(SO.ServiceObject serviceObject)
        {
            foreach (AttributeMetadata attributeMetadata in _sortedAttributes)
            {
                CRMAttribute crmAttribute = new CRMAttribute();
                // A property is primary only when its logical name equals the entity's
                // PrimaryIdAttribute, and only the first match sets the PrimaryKey service
                // property.
                crmAttribute.DescribeSchema(serviceObject, attributeMetadata, attributeMetadata.LogicalName == _entityMetaData.PrimaryIdAttribute);
            }
        }

        /// <summary>
        /// if we cannot find the crm table display name, then manually add required attributes that show in crm with *
        /// 
        /// </summary>
        /// <param name="attName"></param>
        /// <returns></returns>
        private bool checkIfRequired(String attName)
        {
            bool required = false;

            // The match ignores case. Any name not listed returns false.
            switch (attName.ToLower())
            {
                case "customerid":
                    required = true;
                    break;
                case "customeridtype":
                    required = true;
                    break;
                case "parentid":
                    required = true;
                    break;
                default:
                    required = false;
                    break;
            }

            return required;
        }

        /// <summary>
        /// Creates the custom property.
        /// </summary>
        /// <param name="Name">The name.</param>
        /// <param name="DisplayName">The Display Name</param>
        /// <param name="soType">Type of the so.</param>
        /// <param name="type">The type.</param>
        /// <returns>SO.Property.</returns>
        private SO.Property CreateCustomProp(String Name, String DisplayName, Services.ServiceSDK.Types.SoType soType, Type type)
        {
            // The description is set to an empty string, and Type takes the short CLR name, for
            // example "Guid", rather than the full name used by CRMAttribute.
            SO.Property property = new SO.Property(Name)
            {
                SoType = soType,
                Type = type.Name,
                MetaData = new SO.MetaData(DisplayName, String.Empty)
            };
            return property;
        }
    }
}
