/*
 * Builds service object definitions from the Salesforce describe data, then links them with
 * many-to-one associations. AddServiceObjects walks the described objects, and Create fills each
 * new service object first with one property per valid field (AddProperties) and then with methods
 * (AddMethods). The method builders look properties up by field name, so properties must exist
 * before methods are added. Objects left with no properties or no methods are dropped; the rest
 * are registered on the broker's service and put in a folder. AddAssociationsChild searches that
 * registered collection, so it only finds anything after AddServiceObjects has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.SmartObjects.Services.Endpoints.Common;
using SourceCode.SmartObjects.Services.Endpoints.Common.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.Salesforce.Properties;
using SourceCode.SmartObjects.Services.Endpoints.Salesforce.RestApi.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.Salesforce.RestApi.Model;
using SourceCode.SmartObjects.Services.Endpoints.Salesforce.ServiceObjects.Converters;
using SourceCode.SmartObjects.Services.Endpoints.Salesforce.ServiceObjects.Extensions;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.Endpoints.Salesforce.ServiceObjects.Descriptors
{
    /// <summary>
    /// Turns described objects into service objects. It reads describe data and the service under
    /// construction through the broker passed in at construction and exposed as SalesforceBroker.
    /// </summary>
    internal class SObjectDescriptor : ResourceDescriptor
    {
        #region Internal Constructors

        /// <summary>
        /// The broker goes to the base class; every method below reaches the describe manager and
        /// the service's object collection through SalesforceBroker.
        /// </summary>
        internal SObjectDescriptor(Broker salesforceBroker) : base(salesforceBroker)
        {
        }

        #endregion Internal Constructors

        #region Internal Methods

        /// <summary>
        /// Adds a many-to-one association from a child service object to its parent for each
        /// single-target reference field. A link is made only when every lookup succeeds: the child
        /// and parent service objects exist by name, the parent's describe data lists a matching
        /// child relationship, and the child has a property for the field. Any failed lookup
        /// silently skips that field or object. Run this only after AddServiceObjects, since it
        /// reads the registered service objects.
        /// </summary>
        internal void AddAssociationsChild()
        {
            //ListOfSObjects
            foreach (KeyValuePair<SObject, string> childObject in SalesforceBroker.SalesforceClient.DescribeManager.GetListOfObjects())
            {
                //Get service object
                ServiceSDK.Objects.ServiceObject serviceObject = SalesforceBroker.Service.ServiceObjects
                    .FirstOrDefault(i => i.Name == childObject.Key.Name);
                // The lookup compares the registered service object's Name with the raw describe
                // name. Described objects with no equal match, including those AddServiceObjects
                // dropped, are skipped entirely.
                if (serviceObject == null)
                {
                    continue;
                }

                //Get all field reference to
                foreach (SObjectField referenceProperty in childObject.Key.Fields.Where(i => i.ReferenceTo != null && i.ReferenceTo.Count == 1))
                {
                    //Get parent object
                    string parentObjectName = referenceProperty.ReferenceTo[0];
                    // Only fields whose ReferenceTo holds exactly one entry get here, so index 0
                    // names the parent; fields that reference several object types get no
                    // association. The full object list is fetched and searched again for each
                    // such field.
                    SObject parentObject = SalesforceBroker.SalesforceClient.DescribeManager.GetListOfObjects()
                        .Where(a => a.Key.Name == parentObjectName)
                        .Select(a => a.Key)
                        .FirstOrDefault();
                    // A reference to an object that is absent from the described list gives no
                    // association.
                    if (parentObject == null)
                    {
                        continue;
                    }

                    //Get service object
                    ServiceSDK.Objects.ServiceObject parentServiceObject = SalesforceBroker.Service.ServiceObjects
                        .FirstOrDefault(i => i.Name == parentObject.Name);
                    // The parent is described but not registered, for example because it had no
                    // properties or no methods, so there is nothing to point the association at.
                    if (parentServiceObject == null)
                    {
                        continue;
                    }

                    //Get Child relation ship
                    ChildRelationship relationship = parentObject.ChildRelationships
                        .FirstOrDefault(i => i.ChildSObject == childObject.Key.Name && i.Field == referenceProperty.Name);
                    // The relationship must be declared on the parent side, with both the child
                    // object name and the referencing field name matching this field.
                    if (relationship == null)
                    {
                        continue;
                    }

                    //get the property
                    ServiceSDK.Objects.Property simpleProperty = serviceObject.Properties
                        .FirstOrDefault(i => i.Name == relationship.Field);
                    // The property name searched for is the relationship's field name, which
                    // equals this field's name. The lookup therefore fails only when the child
                    // service object has no property for the field, for instance when the field
                    // was not valid.
                    if (simpleProperty == null)
                    {
                        continue;
                    }
                    //create the assosciation
                    string associationName = $"{serviceObject.MetaData.DisplayName}.{simpleProperty.MetaData.DisplayName} {parentServiceObject.MetaData.DisplayName}.Id";
                    // ServiceObjectName here takes the parent's registered Name directly.
                    // AddAssociation instead derives the target name from a display name.
                    Association association = new Association
                    {
                        Name = FormatText.SystemName(associationName),
                        ServiceObjectName = parentServiceObject.Name,
                        AssociationMetaData = new MetaData { DisplayName = associationName },
                        AssociatedServiceObjectMetaData = new MetaData { DisplayName = parentServiceObject.MetaData.DisplayName },
                        AssociationType = AssociationType.ManyToOne
                    };
                    // Maps the child's reference property onto the parent's property named "Id";
                    // the parent side is always "Id".
                    AssociatedProperty associatedProperty = new AssociatedProperty
                    {
                        MapToPropertyName = simpleProperty.Name,
                        AssociatedPropertyName = "Id",
                    };

                    // The association is attached to the child, which is the "many" side of the
                    // many-to-one link.
                    serviceObject.Associations.Add(association);
                    association.AssociatedProperties.Add(associatedProperty);
                }
            }
        }

        /// <summary>
        /// Builds one service object per described object and registers only those with at least
        /// one property and at least one method.
        /// </summary>
        internal override void AddServiceObjects()
        {
            foreach (KeyValuePair<SObject, string> sObjectUrl in SalesforceBroker.SalesforceClient.DescribeManager.GetListOfObjects())
            {
                SObject sObject = sObjectUrl.Key;
                ServiceSDK.Objects.ServiceObject serviceObject = Create(sObject);
                // Zero properties means the object had no valid fields. Zero methods means none of
                // the capability flags or special names in AddMethods matched. Such objects are
                // neither registered nor put in a folder, and AddAssociationsChild later skips
                // them.
                if (serviceObject.Properties.Count == 0 || serviceObject.Methods.Count == 0)
                {
                    continue;
                }

                // The service's GetFolder picks the folder from the described object. The object
                // is first created in the service collection and then added to that folder.
                ServiceSDK.Objects.ServiceFolder serviceFolder = SalesforceBroker.Service.GetFolder(sObject);
                SalesforceBroker.Service.ServiceObjects.Create(serviceObject);
                serviceFolder.Add(serviceObject);
            }
        }

        #endregion Internal Methods

        #region Private Methods

        /// <summary>
        /// Adds a many-to-one association from propertyName on serviceObject to a target known only
        /// by display names. The target object name and target property name both come from
        /// FormatText.SystemName applied to the display names passed in, such as "Lead Status" and
        /// "Value". The source property is fetched with the collection indexer, so it must already
        /// exist on the object.
        /// </summary>
        private static void AddAssociation(ServiceSDK.Objects.ServiceObject serviceObject, string propertyName, string associatedServiceObjectDisplayName, string associatedPropertyDisplayName)
        {
            ServiceSDK.Objects.Property property = serviceObject.Properties[propertyName];
            // Uses the same display pattern as AddAssociationsChild: "<object display>.<property
            // display> <target display>.<target property display>".
            string associationDisplayName = $"{serviceObject.MetaData.DisplayName}.{property.MetaData.DisplayName} {associatedServiceObjectDisplayName}.{associatedPropertyDisplayName}";
            Association association = new Association
            {
                Name = FormatText.SystemName(associationDisplayName),
                ServiceObjectName = FormatText.SystemName(associatedServiceObjectDisplayName),
                AssociationMetaData = new MetaData { DisplayName = associationDisplayName },
                AssociatedServiceObjectMetaData = new MetaData { DisplayName = associatedServiceObjectDisplayName },
                AssociationType = ServiceSDK.Types.AssociationType.ManyToOne
            };
            serviceObject.Associations.Add(association);

            AssociatedProperty associatedProperty = new AssociatedProperty
            {
                MapToPropertyName = property.Name,
                AssociatedPropertyName = FormatText.SystemName(associatedPropertyDisplayName),
            };
            association.AssociatedProperties.Add(associatedProperty);
        }

        /// <summary>
        /// Builds Create. Each valid, createable field other than the Id is an input, and it is
        /// required only when the field is neither nillable nor defaulted on create. Id fields are
        /// return-only, so the caller gets the new record's Id back. Example: a createable field
        /// with Nillable false and DefaultedOnCreate true becomes an optional input.
        /// </summary>
        private static void AddMethodCreate(ServiceSDK.Objects.ServiceObject serviceObject, SObject sObject)
        {
            ServiceSDK.Objects.Method method = new ServiceSDK.Objects.Method
            {
                Name = "Create",
                MetaData =
                {
                    DisplayName = Resources.CreateMethodDisplayName
                },
                Type = ServiceSDK.Types.MethodType.Create
            };
            method.MetaData.AddEnumServiceElement(SObjectServiceObject.MethodType.Create);

            // Uses the same IsValid filter as AddProperties, so every field name added here has a
            // property of that name.
            IEnumerable<SObjectField> sObjectFields = sObject.Fields.Where(i => i.IsValid());
            foreach (SObjectField sObjectField in sObjectFields)
            {
                if (sObjectField.Createable && sObjectField.IsId() == false)
                {
                    method.InputProperties.Add(sObjectField.Name);
                    if (sObjectField.Nillable == false && sObjectField.DefaultedOnCreate == false)
                    {
                        method.Validation.RequiredProperties.Add(sObjectField.Name);
                    }
                }

                // Tested apart from the createable check, so an Id field is returned even though
                // it is never an input.
                if (sObjectField.IsId())
                {
                    method.ReturnProperties.Add(sObjectField.Name);
                }
            }

            serviceObject.Methods.Create(method);
        }

        /// <summary>
        /// Builds Delete, whose only inputs are the Id fields, each required; it declares no return
        /// properties.
        /// </summary>
        private static void AddMethodDelete(ServiceSDK.Objects.ServiceObject serviceObject, SObject sObject)
        {
            ServiceSDK.Objects.Method method = new ServiceSDK.Objects.Method
            {
                Name = "Delete",
                MetaData =
                {
                    DisplayName = Resources.DeleteMethodDisplayName
                },
                Type = ServiceSDK.Types.MethodType.Delete
            };
            // The enum marker on the method metadata tells the methods apart, beyond their names
            // and display names.
            method.MetaData.AddEnumServiceElement(SObjectServiceObject.MethodType.Delete);

            IEnumerable<SObjectField> sObjectFields = sObject.Fields.Where(i => i.IsValid());
            foreach (SObjectField sObjectField in sObjectFields)
            {
                if (sObjectField.IsId())
                {
                    method.InputProperties.Add(sObjectField.Name);
                    method.Validation.RequiredProperties.Add(sObjectField.Name);
                }
            }

            serviceObject.Methods.Create(method);
        }

        /// <summary>
        /// Builds List or ListWithoutContent. Both have the List method type and differ in name,
        /// display name and enum marker. The returns are the properties of all valid fields, with
        /// File-typed ones left out of the without-content variant. If the object has an IsDeleted
        /// field, an IncludeDeleted yes/no input is added too.
        /// </summary>
        private static void AddMethodList(ServiceSDK.Objects.ServiceObject serviceObject, SObject sObject, bool withoutContent = false)
        {
            ServiceSDK.Objects.Method method = new ServiceSDK.Objects.Method();
            if (withoutContent)
            {
                method.Name = "ListWithoutContent";
                method.MetaData.DisplayName = Resources.ListWithoutContentMethodDisplayName;
                method.MetaData.AddEnumServiceElement(SObjectServiceObject.MethodType.ListWithoutContent);
            }
            else
            {
                method.Name = "List";
                method.MetaData.DisplayName = Resources.ListMethodDisplayName;
                method.MetaData.AddEnumServiceElement(SObjectServiceObject.MethodType.List);
            }

            method.Type = ServiceSDK.Types.MethodType.List;
            // The method is registered before its property lists are filled; the lists below are
            // filled on the same method instance afterwards.
            serviceObject.Methods.Create(method);

            IEnumerable<SObjectField> sObjectFields = sObject.Fields.Where(i => i.IsValid());
            foreach (SObjectField sObjectField in sObjectFields)
            {
                // This indexer lookup relies on AddProperties having created a property named
                // after each valid field. Create guarantees that by calling AddProperties before
                // AddMethods.
                ServiceSDK.Objects.Property property = serviceObject.Properties[sObjectField.Name];

                if (property.SoType == SoType.File && withoutContent)
                {
                    continue;
                }

                method.ReturnProperties.Add(property.Name);
            }

            // This check scans all fields, not only valid ones, for one named exactly "IsDeleted".
            if (sObject.Fields.FirstOrDefault(i => i.Name.Equals("IsDeleted")) != null)
            {
                // When AddMethods builds both list variants, the first call creates the
                // IncludeDeleted property. The second call finds it by its enum marker, so both
                // list methods share one parameter.
                ServiceSDK.Objects.Property property = serviceObject.GetProperty(SObjectServiceObject.PropertyType.IncludedDeleted);
                if (property == null)
                {
                    property = new ServiceSDK.Objects.Property
                    {
                        Name = method.GetUniquePropertyName("IncludeDeleted"),
                        MetaData =
                        {
                            DisplayName = method.GetUniqueParameterDisplayName(Resources.IncludeDeletedPropertyDisplayName)
                        },
                        SoType = SoType.YesNo
                    };
                    property.MetaData.AddEnumServiceElement(SObjectServiceObject.PropertyType.IncludedDeleted);
                    serviceObject.Properties.Create(property);
                }

                // The shared property is added as an input whether it was just created or found.
                method.InputProperties.Add(property);
            }
        }

        /// <summary>
        /// Builds Load or LoadWithoutContent with the Read method type. Id fields are required
        /// inputs. Every valid field, Id included, is returned, except File-typed properties in the
        /// without-content variant.
        /// </summary>
        private static void AddMethodLoad(ServiceSDK.Objects.ServiceObject serviceObject, SObject sObject, bool withoutContent = false)
        {
            ServiceSDK.Objects.Method method = new ServiceSDK.Objects.Method();
            if (withoutContent)
            {
                method.Name = "LoadWithoutContent";
                method.MetaData.DisplayName = Resources.LoadWithoutContentMethodDisplayName;
                method.MetaData.AddEnumServiceElement(SObjectServiceObject.MethodType.LoadWithoutContent);
            }
            else
            {
                method.Name = "Load";
                method.MetaData.DisplayName = Resources.LoadMethodDisplayName;
                method.MetaData.AddEnumServiceElement(SObjectServiceObject.MethodType.Load);
            }

            method.Type = ServiceSDK.Types.MethodType.Read;
            serviceObject.Methods.Create(method);

            IEnumerable<SObjectField> sObjectFields = sObject.Fields.Where(i => i.IsValid());
            foreach (SObjectField sObjectField in sObjectFields)
            {
                ServiceSDK.Objects.Property property = serviceObject.Properties[sObjectField.Name];
                if (sObjectField.IsId())
                {
                    method.InputProperties.Add(property.Name);
                    method.Validation.RequiredProperties.Add(property.Name);
                }

                // This test comes after the Id handling, so the input and required lists are the
                // same in both variants; only the returns differ.
                if (property.SoType == SoType.File && withoutContent)
                {
                    continue;
                }

                method.ReturnProperties.Add(property.Name);
            }
        }

        /// <summary>
        /// Builds Undelete as an Execute method whose only inputs are the Id fields, each required.
        /// </summary>
        private static void AddMethodUndelete(ServiceSDK.Objects.ServiceObject serviceObject, SObject sObject)
        {
            ServiceSDK.Objects.Method method = new ServiceSDK.Objects.Method
            {
                Name = "Undelete",
                MetaData =
                {
                    DisplayName = Resources.UndeleteMethodDisplayName
                },
                Type = ServiceSDK.Types.MethodType.Execute
            };
            method.MetaData.AddEnumServiceElement(SObjectServiceObject.MethodType.Undelete);

            IEnumerable<SObjectField> sObjectFields = sObject.Fields.Where(i => i.IsValid());
            foreach (SObjectField sObjectField in sObjectFields)
            {
                if (sObjectField.IsId())
                {
                    method.InputProperties.Add(sObjectField.Name);
                    method.Validation.RequiredProperties.Add(sObjectField.Name);
                }
            }

            serviceObject.Methods.Create(method);
        }

        /// <summary>
        /// Builds Update. Id fields are required inputs, other updateable fields are optional
        /// inputs, and no return properties are declared.
        /// </summary>
        private static void AddMethodUpdate(ServiceSDK.Objects.ServiceObject serviceObject, SObject sObject)
        {
            ServiceSDK.Objects.Method method = new ServiceSDK.Objects.Method
            {
                Name = "Update",
                MetaData =
                {
                    DisplayName = Resources.UpdateMethodDisplayName
                },
                Type = ServiceSDK.Types.MethodType.Update
            };
            method.MetaData.AddEnumServiceElement(SObjectServiceObject.MethodType.Update);

            IEnumerable<SObjectField> sObjectFields = sObject.Fields.Where(i => i.IsValid());
            foreach (SObjectField sObjectField in sObjectFields)
            {
                if (sObjectField.IsId())
                {
                    method.InputProperties.Add(sObjectField.Name);
                    method.Validation.RequiredProperties.Add(sObjectField.Name);
                }
                else if (sObjectField.Updateable)
                {
                    method.InputProperties.Add(sObjectField.Name);
                }
            }

            serviceObject.Methods.Create(method);
        }

        /// <summary>
        /// Builds ConvertLead, which AddMethods adds only to the Lead object. Id is a required
        /// input and a return. Each extra parameter is then looked up by its enum marker. Only when
        /// it is absent is it created, typed, registered, added to this method's inputs or returns
        /// and, for some, associated. A property that already carries the marker is not added to
        /// this method.
        /// </summary>
        private void AddMethodConvertLead(ServiceSDK.Objects.ServiceObject serviceObject)
        {
            ServiceSDK.Objects.Method method = new ServiceSDK.Objects.Method
            {
                Name = "ConvertLead",
                MetaData =
                {
                    DisplayName = Resources.ConvertLeadDisplayName
                },
                Type = ServiceSDK.Types.MethodType.Execute
            };
            method.MetaData.AddEnumServiceElement(SObjectServiceObject.MethodType.ConvertLead);
            serviceObject.Methods.Create(method);

            // These string names assume the object has an "Id" property, as AddAssociation looks
            // it up with the indexer.
            method.InputProperties.Add("Id");
            method.Validation.RequiredProperties.Add("Id");
            method.ReturnProperties.Add("Id");
            // serviceObject.Name is passed as the target display name, so the self-association's
            // target name is FormatText.SystemName of the system name.
            AddAssociation(serviceObject, "Id", serviceObject.Name, "Id");

            ServiceSDK.Objects.Property accountProperty = serviceObject.GetProperty(SObjectServiceObject.PropertyType.AccountId);
            if (accountProperty == null)
            {
                accountProperty = new ServiceSDK.Objects.Property
                {
                    Name = method.GetUniquePropertyName("AccountId"),
                    MetaData =
                    {
                        DisplayName = method.GetUniqueParameterDisplayName(Resources.AccountIdPropertyDisplayName)
                    },
                    SoType = SoType.Text
                };
                // The .NET type name comes from the SoType through ValueConverter, the same
                // mapping AddProperty uses for field properties.
                accountProperty.Type = ValueConverter.GetDotNetType(accountProperty.SoType).FullName;
                accountProperty.MetaData.AddEnumServiceElement(SObjectServiceObject.PropertyType.AccountId);
                serviceObject.Properties.Create(accountProperty);

                method.InputProperties.Add(accountProperty.Name);
                method.ReturnProperties.Add(accountProperty.Name);
                // AccountId is both an input and a return, and it is linked to the Id of the
                // service object named from "Account".
                AddAssociation(serviceObject, accountProperty.Name, "Account", "Id");
            }

            ServiceSDK.Objects.Property contactProperty = serviceObject.GetProperty(SObjectServiceObject.PropertyType.ContactId);
            if (contactProperty == null)
            {
                contactProperty = new ServiceSDK.Objects.Property
                {
                    Name = method.GetUniquePropertyName("ContactId"),
                    MetaData =
                    {
                        DisplayName = method.GetUniqueParameterDisplayName(Resources.ContactIdPropertyDisplayName)
                    },
                    SoType = SoType.Text
                };
                contactProperty.Type = ValueConverter.GetDotNetType(contactProperty.SoType).FullName;
                contactProperty.MetaData.AddEnumServiceElement(SObjectServiceObject.PropertyType.ContactId);
                serviceObject.Properties.Create(contactProperty);

                method.InputProperties.Add(contactProperty.Name);
                // ContactId mirrors AccountId: input, return and an association to the "Contact"
                // object's Id.
                method.ReturnProperties.Add(contactProperty.Name);
                //add referenece "ContactId Contact.Id"
                AddAssociation(serviceObject, contactProperty.Name, "Contact", "Id");
            }

            ServiceSDK.Objects.Property convertedStatusProperty = serviceObject.GetProperty(SObjectServiceObject.PropertyType.ConvertedStatus);
            if (convertedStatusProperty == null)
            {
                convertedStatusProperty = new ServiceSDK.Objects.Property
                {
                    Name = method.GetUniquePropertyName("ConvertedStatus"),
                    MetaData =
                    {
                        DisplayName = method.GetUniqueParameterDisplayName(Resources.ConvertedStatusPropertyDisplayName)
                    },
                    SoType = SoType.Text
                };
                convertedStatusProperty.Type = ValueConverter.GetDotNetType(convertedStatusProperty.SoType).FullName;
                convertedStatusProperty.MetaData.AddEnumServiceElement(SObjectServiceObject.PropertyType.ConvertedStatus);
                serviceObject.Properties.Create(convertedStatusProperty);

                method.InputProperties.Add(convertedStatusProperty.Name);
                // ConvertedStatus is an input only. It is associated with the "Value" property of
                // the object named from "Lead Status".
                AddAssociation(serviceObject, convertedStatusProperty.Name, "Lead Status", "Value");
            }

            ServiceSDK.Objects.Property createOpportunityProperty = serviceObject.GetProperty(SObjectServiceObject.PropertyType.CreateOpportunity);
            if (createOpportunityProperty == null)
            {
                createOpportunityProperty = new ServiceSDK.Objects.Property
                {
                    Name = method.GetUniquePropertyName("CreateOpportunity"),
                    MetaData =
                    {
                        DisplayName = method.GetUniqueParameterDisplayName(Resources.CreateOpportunityPropertyDisplayName)
                    },
                    SoType = SoType.YesNo
                };
                // CreateOpportunity is a yes/no input with no association; OpportunityName and
                // OverwriteLeadSource below follow the same pattern.
                createOpportunityProperty.Type = ValueConverter.GetDotNetType(createOpportunityProperty.SoType).FullName;
                createOpportunityProperty.MetaData.AddEnumServiceElement(SObjectServiceObject.PropertyType.CreateOpportunity);
                serviceObject.Properties.Create(createOpportunityProperty);

                method.InputProperties.Add(createOpportunityProperty.Name);
            }

            ServiceSDK.Objects.Property opportunityNameProperty = serviceObject.GetProperty(SObjectServiceObject.PropertyType.OpportunityName);
            if (opportunityNameProperty == null)
            {
                opportunityNameProperty = new ServiceSDK.Objects.Property
                {
                    Name = method.GetUniquePropertyName("OpportunityName"),
                    MetaData =
                    {
                        DisplayName = method.GetUniqueParameterDisplayName(Resources.OpportunityNamePropertyDisplayName)
                    },
                    SoType = SoType.Text
                };
                opportunityNameProperty.Type = ValueConverter.GetDotNetType(opportunityNameProperty.SoType).FullName;
                opportunityNameProperty.MetaData.AddEnumServiceElement(SObjectServiceObject.PropertyType.OpportunityName);
                serviceObject.Properties.Create(opportunityNameProperty);

                method.InputProperties.Add(opportunityNameProperty.Name);
            }

            ServiceSDK.Objects.Property overwriteLeadSourceProperty = serviceObject.GetProperty(SObjectServiceObject.PropertyType.OverwriteLeadSource);
            if (overwriteLeadSourceProperty == null)
            {
                overwriteLeadSourceProperty = new ServiceSDK.Objects.Property
                {
                    Name = method.GetUniquePropertyName("OverwriteLeadSource"),
                    MetaData =
                    {
                        DisplayName = method.GetUniqueParameterDisplayName(Resources.OverwriteLeadSourcePropertyDisplayName)
                    },
                    SoType = SoType.YesNo
                };
                overwriteLeadSourceProperty.Type = ValueConverter.GetDotNetType(overwriteLeadSourceProperty.SoType).FullName;
                overwriteLeadSourceProperty.MetaData.AddEnumServiceElement(SObjectServiceObject.PropertyType.OverwriteLeadSource);
                serviceObject.Properties.Create(overwriteLeadSourceProperty);

                method.InputProperties.Add(overwriteLeadSourceProperty.Name);
            }

            // OwnerId is an existing field property, not created here, and is added as an input
            // every time. AddAssociation's indexer lookup needs the Lead object to have an OwnerId
            // property.
            method.InputProperties.Add("OwnerId");
            AddAssociation(serviceObject, "OwnerId", "User", "Id");

            ServiceSDK.Objects.Property sendNotificationEmailProperty = serviceObject.GetProperty(SObjectServiceObject.PropertyType.SendNotificationEmail);
            if (sendNotificationEmailProperty == null)
            {
                sendNotificationEmailProperty = new ServiceSDK.Objects.Property
                {
                    Name = method.GetUniquePropertyName("SendNotificationEmail"),
                    MetaData =
                    {
                        DisplayName = method.GetUniqueParameterDisplayName(Resources.SendNotificationEmailPropertyDisplayName)
                    },
                    SoType = SoType.YesNo
                };
                // SendNotificationEmail is another yes/no input with no association.
                sendNotificationEmailProperty.Type = ValueConverter.GetDotNetType(sendNotificationEmailProperty.SoType).FullName;
                sendNotificationEmailProperty.MetaData.AddEnumServiceElement(SObjectServiceObject.PropertyType.SendNotificationEmail);
                serviceObject.Properties.Create(sendNotificationEmailProperty);

                method.InputProperties.Add(sendNotificationEmailProperty.Name);
            }

            ServiceSDK.Objects.Property opportunityIdProperty = serviceObject.GetProperty(SObjectServiceObject.PropertyType.OpportunityId);
            if (opportunityIdProperty == null)
            {
                opportunityIdProperty = new ServiceSDK.Objects.Property
                {
                    Name = method.GetUniquePropertyName("OpportunityId"),
                    MetaData =
                    {
                        DisplayName = method.GetUniqueParameterDisplayName(Resources.OpportunityIdPropertyDisplayName)
                    },
                    SoType = SoType.Text
                };
                opportunityIdProperty.Type = ValueConverter.GetDotNetType(opportunityIdProperty.SoType).FullName;
                opportunityIdProperty.MetaData.AddEnumServiceElement(SObjectServiceObject.PropertyType.OpportunityId);
                serviceObject.Properties.Create(opportunityIdProperty);

                // OpportunityId is the only extra parameter that is return-only.
                method.ReturnProperties.Add(opportunityIdProperty.Name);
            }
        }

        /// <summary>
        /// Builds ListDeleted, with StartDate and EndDate as inputs and Id and DeletedDate as
        /// returns. AddMethods adds it only for objects that are deletable and replicateable.
        /// </summary>
        private void AddMethodListDeleted(ServiceSDK.Objects.ServiceObject serviceObject)
        {
            ServiceSDK.Objects.Method method = new ServiceSDK.Objects.Method
            {
                Name = "ListDeleted",
                MetaData =
                {
                    DisplayName = Resources.ListDeletedMethodDisplayName
                },
                Type = ServiceSDK.Types.MethodType.List
            };
            method.MetaData.AddEnumServiceElement(SObjectServiceObject.MethodType.ListDeleted);
            serviceObject.Methods.Create(method);

            // StartDate and EndDate are shared with ListUpdated through their enum markers, so one
            // pair of properties serves both methods.
            AddPropertyStartDate(serviceObject, method);
            AddPropertyEndDate(serviceObject, method);

            // The Id return is found with GetIdProperty rather than by a field name.
            ServiceSDK.Objects.Property idProperty = serviceObject.GetIdProperty();
            method.ReturnProperties.Add(idProperty.Name);

            ServiceSDK.Objects.Property deletedDateProperty = serviceObject.GetProperty(SObjectServiceObject.PropertyType.DeletedDate);
            if (deletedDateProperty == null)
            {
                deletedDateProperty = new ServiceSDK.Objects.Property
                {
                    Name = method.GetUniquePropertyName("DeletedDate"),
                    MetaData =
                    {
                        DisplayName = method.GetUniqueParameterDisplayName(Resources.DeletedDatePropertyDisplayName)
                    },
                    SoType = SoType.DateTime
                };
                deletedDateProperty.Type = ValueConverter.GetDotNetType(deletedDateProperty.SoType).FullName;
                deletedDateProperty.MetaData.AddEnumServiceElement(SObjectServiceObject.PropertyType.DeletedDate);
                serviceObject.Properties.Create(deletedDateProperty);
            }

            // Added whether the property was just created or found. In ConvertLead, by contrast, a
            // found property is left off the method.
            method.ReturnProperties.Add(deletedDateProperty);
        }

        /// <summary>
        /// Builds ListUpdated with the same date-range inputs as ListDeleted and only the Id as a
        /// return. It is added for objects that are updateable and replicateable.
        /// </summary>
        private void AddMethodListUpdated(ServiceSDK.Objects.ServiceObject serviceObject)
        {
            ServiceSDK.Objects.Method method = new ServiceSDK.Objects.Method
            {
                Name = "ListUpdated",
                MetaData =
                {
                    DisplayName = Resources.ListUpdatedMethodDisplayName
                },
                Type = ServiceSDK.Types.MethodType.List
            };
            method.MetaData.AddEnumServiceElement(SObjectServiceObject.MethodType.ListUpdated);
            serviceObject.Methods.Create(method);

            AddPropertyStartDate(serviceObject, method);
            AddPropertyEndDate(serviceObject, method);

            ServiceSDK.Objects.Property idProperty = serviceObject.GetIdProperty();
            method.ReturnProperties.Add(idProperty.Name);
        }

        /// <summary>
        /// Builds Merge for Lead, Contact and Account. AddInputProperty is passed true for Id and
        /// MergeId1 and false for MergeId2. MergeId1 and MergeId2 are wired in only when they are
        /// newly created.
        /// </summary>
        private void AddMethodMerge(ServiceSDK.Objects.ServiceObject serviceObject)
        {
            ServiceSDK.Objects.Method method = new ServiceSDK.Objects.Method
            {
                Name = "Merge",
                MetaData =
                {
                    DisplayName = Resources.MergeDisplayName
                },
                Type = ServiceSDK.Types.MethodType.Execute
            };
            method.MetaData.AddEnumServiceElement(SObjectServiceObject.MethodType.Merge);
            serviceObject.Methods.Create(method);

            // Unlike ConvertLead, inputs here go through AddInputProperty with a flag instead of
            // separate input and required lists.
            method.AddInputProperty("Id", true);

            ServiceSDK.Objects.Property mergeId1Property = serviceObject.GetProperty(SObjectServiceObject.PropertyType.MergeId1);
            if (mergeId1Property == null)
            {
                mergeId1Property = new ServiceSDK.Objects.Property
                {
                    Name = method.GetUniquePropertyName("MergeId1"),
                    MetaData =
                    {
                        DisplayName = method.GetUniqueParameterDisplayName(Resources.MergeId1PropertyDisplayName)
                    },
                    SoType = SoType.Text
                };
                mergeId1Property.Type = ValueConverter.GetDotNetType(mergeId1Property.SoType).FullName;
                mergeId1Property.MetaData.AddEnumServiceElement(SObjectServiceObject.PropertyType.MergeId1);
                serviceObject.Properties.Create(mergeId1Property);

                method.AddInputProperty(mergeId1Property.Name, true);
            }

            ServiceSDK.Objects.Property mergeId2Property = serviceObject.GetProperty(SObjectServiceObject.PropertyType.MergeId2);
            if (mergeId2Property == null)
            {
                mergeId2Property = new ServiceSDK.Objects.Property
                {
                    Name = method.GetUniquePropertyName("MergeId2"),
                    MetaData =
                    {
                        DisplayName = method.GetUniqueParameterDisplayName(Resources.MergeId2PropertyDisplayName)
                    },
                    SoType = SoType.Text
                };
                mergeId2Property.Type = ValueConverter.GetDotNetType(mergeId2Property.SoType).FullName;
                mergeId2Property.MetaData.AddEnumServiceElement(SObjectServiceObject.PropertyType.MergeId2);
                serviceObject.Properties.Create(mergeId2Property);

                method.AddInputProperty(mergeId2Property.Name, false);
            }
        }

        /// <summary>
        /// Adds methods from the describe capability flags in a fixed order: Create, the Load
        /// variants, the List variants, Update, Delete, Undelete, the name-specific ConvertLead and
        /// Merge, then the replication lists. Example: a queryable object with a file field gets
        /// ListWithoutContent before List, while one without a file field gets only List.
        /// </summary>
        private void AddMethods(ServiceSDK.Objects.ServiceObject serviceObject, SObject sObject)
        {
            // Uses the same IsValid filter and SoType mapping as AddProperty. The without-content
            // variants therefore appear only when at least one File property really exists.
            bool hasFileProperty = sObject.Fields.Any(i => i.IsValid() && SalesforceValueConverter.GetSoType(i) == SoType.File);

            if (sObject.Createable)
            {
                AddMethodCreate(serviceObject, sObject);
            }

            if (sObject.Retrieveable)
            {
                if (hasFileProperty)
                {
                    AddMethodLoad(serviceObject, sObject, true);
                }
                AddMethodLoad(serviceObject, sObject, false);
            }

            if (sObject.Queryable)
            {
                if (hasFileProperty)
                {
                    AddMethodList(serviceObject, sObject, true);
                }
                AddMethodList(serviceObject, sObject);
            }

            if (sObject.Updateable)
            {
                AddMethodUpdate(serviceObject, sObject);
            }

            if (sObject.Deletable)
            {
                AddMethodDelete(serviceObject, sObject);
            }

            if (sObject.Undeletable)
            {
                AddMethodUndelete(serviceObject, sObject);
            }

            // The name tests use the raw describe name with exact, case-sensitive comparison.
            if (sObject.Name == "Lead")
            {
                AddMethodConvertLead(serviceObject);
            }

            if (sObject.Name == "Lead" || sObject.Name == "Contact" || sObject.Name == "Account")
            {
                AddMethodMerge(serviceObject);
            }

            // Both replication lists require Replicateable, plus Updateable for ListUpdated and
            // Deletable for ListDeleted.
            if (sObject.Updateable && sObject.Replicateable)
            {
                AddMethodListUpdated(serviceObject);
            }

            if (sObject.Deletable && sObject.Replicateable)
            {
                AddMethodListDeleted(serviceObject);
            }
        }

        /// <summary>
        /// Creates one property per valid field, in the order the describe data lists the fields.
        /// </summary>
        private void AddProperties(ServiceSDK.Objects.ServiceObject serviceObject, SObject sObject)
        {
            IEnumerable<SObjectField> sObjectFields = sObject.Fields.Where(i => i.IsValid());
            foreach (SObjectField sObjectField in sObjectFields)
            {
                AddProperty(serviceObject, sObject, sObjectField);
            }
        }

        /// <summary>
        /// Builds one property from a field. File fields become a FileProperty with a Blob marker
        /// and a "blob" service property holding the field name. Name fields and ContentFileName
        /// get their own markers. The .NET type follows the SoType, and the raw field type is kept
        /// under "sobjectfieldtype".
        /// </summary>
        private void AddProperty(ServiceSDK.Objects.ServiceObject serviceObject, SObject sObject, SObjectField sObjectField)
        {
            if (sObjectField.IsValid() == false)
            {
                return;
            }

            ServiceSDK.Objects.Property property = new ServiceSDK.Objects.Property();
            SoType soType = SalesforceValueConverter.GetSoType(sObjectField);
            if (soType == SoType.File)
            {
                // The plain Property is swapped for a FileProperty before any other setting, so
                // the name, metadata and types set below land on the FileProperty.
                property = new FileProperty();
                property.MetaData.AddEnumServiceElement(SObjectServiceObject.PropertyType.Blob);
                property.MetaData.ServiceProperties.Add("blob", sObjectField.Name);
            }

            property.Name = sObjectField.Name;
            property.MetaData.DisplayName = sObjectField.GetDisplayName(sObject);
            property.MetaData.Description = sObjectField.GetDescription();
            // Because of else-if, a field recognised as the name field never also gets the
            // ContentFileName marker.
            if (sObjectField.IsName())
            {
                property.MetaData.AddEnumServiceElement(SObjectServiceObject.PropertyType.Name);
            }
            else if (sObjectField.Name == "ContentFileName")
            {
                property.MetaData.AddEnumServiceElement(SObjectServiceObject.PropertyType.ContentFileName);
            }

            property.SoType = soType;
            // Type depends on SoType being set first, so these two assignments must stay in this
            // order.
            property.Type = ValueConverter.GetDotNetType(property.SoType).FullName;

            property.MetaData.ServiceProperties.Add("sobjectfieldtype", sObjectField.Type);
            serviceObject.Properties.Create(property);
        }

        /// <summary>
        /// Finds the shared EndDate property by its enum marker or creates a DateTime one, then
        /// adds it to the method's inputs in either case.
        /// </summary>
        private void AddPropertyEndDate(ServiceSDK.Objects.ServiceObject serviceObject, ServiceSDK.Objects.Method method)
        {
            ServiceSDK.Objects.Property property = serviceObject.GetProperty(SObjectServiceObject.PropertyType.EndDate);
            if (property == null)
            {
                property = new ServiceSDK.Objects.Property
                {
                    Name = method.GetUniquePropertyName("EndDate"),
                    MetaData =
                    {
                        DisplayName = method.GetUniqueParameterDisplayName(Resources.EndDatePropertyDisplayName)
                    },
                    SoType = SoType.DateTime
                };
                property.Type = ValueConverter.GetDotNetType(property.SoType).FullName;
                property.MetaData.AddEnumServiceElement(SObjectServiceObject.PropertyType.EndDate);
                serviceObject.Properties.Create(property);
            }

            method.InputProperties.Add(property);
        }

        /// <summary>
        /// Same as AddPropertyEndDate for StartDate. ListUpdated and ListDeleted call both, so the
        /// second caller reuses the properties the first created.
        /// </summary>
        private void AddPropertyStartDate(ServiceSDK.Objects.ServiceObject serviceObject, ServiceSDK.Objects.Method method)
        {
            ServiceSDK.Objects.Property property = serviceObject.GetProperty(SObjectServiceObject.PropertyType.StartDate);
            if (property == null)
            {
                property = new ServiceSDK.Objects.Property
                {
                    Name = method.GetUniquePropertyName("StartDate"),
                    MetaData =
                    {
                        DisplayName = method.GetUniqueParameterDisplayName(Resources.StartDatePropertyDisplayName)
                    },
                    SoType = SoType.DateTime
                };
                property.Type = ValueConverter.GetDotNetType(property.SoType).FullName;
                property.MetaData.AddEnumServiceElement(SObjectServiceObject.PropertyType.StartDate);
                serviceObject.Properties.Create(property);
            }

            method.InputProperties.Add(property);
        }

        /// <summary>
        /// Creates an active service object named by GetSystemName, with Type equal to that name
        /// and the SObject marker. It stores the object's URL under "sobject" and a
        /// "DecimalMaxValue" entry in the service properties. It then adds properties before
        /// methods, because the method builders look properties up by field name.
        /// </summary>
        private ServiceSDK.Objects.ServiceObject Create(SObject sObject)
        {
            ServiceSDK.Objects.ServiceObject result = new ServiceSDK.Objects.ServiceObject
            {
                Name = sObject.GetSystemName(),
                MetaData =
                {
                    DisplayName = sObject.GetDisplayName(),
                    Description = sObject.GetDescription()
                },
                Active = true
            };
            // Type is copied from Name, so both hold the system name.
            result.Type = result.Name;
            result.MetaData.AddEnumServiceElement(SalesforceObjectType.SObject);
            result.MetaData.ServiceProperties.Add("sobject", sObject.SObjectUrls.SObject);
            result.MetaData.ServiceProperties.Add("DecimalMaxValue", 38);

            AddProperties(result, sObject);
            AddMethods(result, sObject);

            return result;
        }

        #endregion Private Methods
    }
}
