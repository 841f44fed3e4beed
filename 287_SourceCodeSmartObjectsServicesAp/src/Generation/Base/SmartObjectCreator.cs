/*
 * Turns an app description into in-memory SmartObject models and then publishes them to the
 * SmartObject management server. Fixed system objects (administrators, a reference counter, app
 * settings and one approver object per workflow step) are built in code. Schema-driven objects
 * come from an XmlAppObject. Every create path goes through CreateIntermediateSmartObject, which
 * files the model under the matching app component of the IntermediateApp. PublishSmartObjects
 * rewrites names, publishes each non-framework object on its own, and then calls
 * PublishAssociations to link lookups and parents in one batch. The _createdSmartObjects map from
 * system name to published Guid joins these two phases, so the individual publishes must finish
 * before associations are built.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using SourceCode.Framework.Serialization;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Services.AppWizard.Debugging;
using PropertyType = SourceCode.SmartObjects.Authoring.PropertyDefinitionType;

#endregion
namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Base
{
    /// <summary>
    /// Holds the AppCreator only for its debug output and timing. The models and the publish
    /// results live in the IntermediateApp passed to each call and in the created-objects map.
    /// </summary>
    internal class SmartObjectCreator : IDisposable
    {
        /// <summary>
        /// Supplies DebugOutput for the stopwatches and debug log in the publish methods. Dispose
        /// clears it, and after that those methods can no longer run.
        /// </summary>
        protected AppCreator _appCreator;

        /// <summary>
        /// Maps each published SmartObject system name to its server Guid. PublishSmartObject adds
        /// one entry per publish. PublishAssociations adds the framework objects and then resolves
        /// both ends of every association through this map. Dictionary.Add throws on a repeated
        /// key, so each system name can be recorded only once.
        /// </summary>
        protected Dictionary<string, Guid> _createdSmartObjects = new Dictionary<string, Guid>();

        /// <summary>
        /// Lets the caller read the map after publishing or supply one beforehand. Assigning
        /// replaces the instance, so the caller and this creator then share one dictionary and see
        /// each other's additions.
        /// </summary>
        public Dictionary<string, Guid> CreatedSmartObjects
        {
            set
            {
                _createdSmartObjects = value;
            }
            get
            {
                return _createdSmartObjects;
            }
        }

        /// <summary>
        /// Parsed into a Guid on every PublishSmartObject call to select the service instance whose
        /// create extender builds the definition.
        /// </summary>
        protected const string _smartboxGuid = "e5609413-d844-4325-98c3-db3cacbd406d";

        /// <summary>
        /// Only stores the AppCreator; nothing is modelled or published until a create or publish
        /// method is called.
        /// </summary>
        public SmartObjectCreator(AppCreator appCreator)
        {
            _appCreator = appCreator;
        }

        /// <summary>
        ///     Cleanup
        /// </summary>
        public void Dispose()
        {
            // Only the AppCreator reference is dropped; the created-objects map and the
            // IntermediateApp models are left as they are.
            _appCreator = null;
        }

        /// <summary>
        /// Builds the system objects every app receives, in a fixed order: Administrator,
        /// AppReference, AppSetting, then one approver object per workflow step. They stay
        /// in-memory models until PublishSmartObjects runs.
        /// </summary>
        public void CreateStandardSmartObjects(IntermediateApp iApp)
        {
            CreateAdministrator(iApp);
            CreateAppReference(iApp);
            // AppSetting needs the AppSettingGroup framework object to exist in iApp already. Its
            // ID column and system name become a property and the target of a child association.
            CreateAppSetting(iApp);

            // An app without a workflow gets no approver objects.
            if (iApp.Workflow != null)
            {
                foreach (IntermediateWorkflowStep step in iApp.Workflow.Steps)
                {
                    // The step's FriendlyName becomes the object's friendly name, and its
                    // SystemName becomes the object name and the ID column prefix. For example,
                    // SystemName "Manager" gives object "Manager" with key "ManagerID".
                    CreateWorkflowStep(iApp, step.FriendlyName, step.SystemName, step.DefaultValues);
                }
            }
        }

        /// <summary>
        /// Models the AppSetting object: key/value rows with a title, a memo value, a description,
        /// a soft-delete flag and a sort order. Each row is grouped under an AppSettingGroup record
        /// through a child association.
        /// </summary>
        protected void CreateAppSetting(IntermediateApp iApp)
        {
            // The group model supplies both the name of the linking Guid property and the system
            // name of the association target.
            var secondaryObject = iApp.GetFrameworkObject(FrameworkType.AppSettingGroup);

            const string objectName = "AppSetting";

            // The five-argument overload takes (name, description, type, isRequired,
            // isListColumn); the three-argument one turns both flags off. So Title, Value,
            // Description, SortBy and the group ID become list columns, and only Title, Value and
            // SortBy become required.
            var iProperties = new List<IntermediateProperty>
            {
                CreateIntermediateProperty(objectName + "ID", "Auto Generated: The key used to identify a specific record.", PropertyType.AutoGuid),
                CreateIntermediateProperty("Title", "Auto Generated: Used for the display text associated with a given Value.", PropertyType.Text, isRequired: true, isListColumn: true),
                CreateIntermediateProperty("Value", "Auto Generated: Values contained in this field is being used within the application and is needed for successful execution. Take care when altering values in this field as it may cause your application to stop functioning as expected.", PropertyType.Memo, isRequired: true, isListColumn: true),
                CreateIntermediateProperty("Description", "Auto Generated: Detailed text describing the use of the entry in the 'Value' field.", PropertyType.Memo, isRequired: false, isListColumn: true),
                CreateIntermediateProperty("IsDeleted", "Auto Generated: This field should not be set to true, leave as 'false'.", PropertyType.YesNo),
                CreateIntermediateProperty("SortBy", "Auto Generated: System value used to change the sort order for values in the relevant list views.", PropertyType.Number, isRequired: true, isListColumn: true),
                CreateIntermediateProperty(secondaryObject.IDColumn, "Auto Generated: Association key for grouping App Settings.", PropertyType.Guid, false, true)
            };

            // One child association ties each setting row to its group.
            var iAssociations = new List<IntermediateAssociation>
            {
                new IntermediateAssociation
                {
                    // The group's ID column names both ends of the link, so the AppSetting
                    // property and the property on the group object share one name.
                    PropertyName = secondaryObject.IDColumn,
                    AssociatedPropertySystemName = secondaryObject.IDColumn,
                    AssociatedSmartObjectSystemName = secondaryObject.SystemName,
                    Type = AssociationType.Child
                }
            };

            // Uses the full overload so the explicit association list is kept. The parent object
            // is an empty string and the primary column is Title.
            IntermediateSmartObject so = CreateIntermediateSmartObject(iApp,
                                                                       AppComponentType.AppSetting,
                                                                       objectName,
                                                                       objectName,
                                                                       objectName + "ID",
                                                                       "Title",
                                                                       string.Empty,
                                                                       iProperties,
                                                                       iAssociations);

            // Set after creation because the factory takes no description. The model is already
            // registered in its app component by then, and PublishSmartObjects reads Description
            // from that registered model.
            so.Description = "This SmartObject is used to configure various application values. See the Description for each entry in this SmartObject. Do not alter this object in any way.";
        }

        /// <summary>
        /// Models the AppReference object: an Autonumber key, an associated Guid and a memo. The
        /// base property factory gives the Autonumber key the Autonumber extend type.
        /// </summary>
        protected void CreateAppReference(IntermediateApp iApp)
        {
            const string objectName = "AppReference";

            // All three properties are passed isRequired false and isListColumn true, so each is a
            // list column and none is required.
            var iProperties = new List<IntermediateProperty>
            {
                CreateIntermediateProperty(objectName + "ID", "System value - do not alter.", PropertyType.Autonumber, false, true),
                CreateIntermediateProperty("AssociatedID", "System value - do not alter.", PropertyType.Guid, false, true),
                CreateIntermediateProperty("Description", "System value - do not alter.", PropertyType.Memo, false, true)
            };

            // The primary column passed here is "ID", while the key property is named
            // "AppReferenceID".
            IntermediateSmartObject so = CreateIntermediateSmartObject(iApp,
                                                                       AppComponentType.AppReference,
                                                                       objectName,
                                                                       objectName,
                                                                       objectName + "ID",
                                                                       "ID",
                                                                       iProperties);
            so.Description = "Application System object. Used to generate unique sequential 'ApplicationReference' values. Do not alter this object in any way.";
        }

        /// <summary>
        /// Models the Administrator object: a list of people keyed by an AutoGuid, with audit
        /// fields recording who created and last changed each entry, plus a soft-delete flag.
        /// </summary>
        protected void CreateAdministrator(IntermediateApp iApp)
        {
            const string objectName = "Administrator";

            // Only UniqueName is required. UniqueName, DisplayName and Description are the list
            // columns; the audit fields use the three-argument overload, which turns both flags
            // off.
            var iProperties = new List<IntermediateProperty>
            {
                CreateIntermediateProperty(objectName + "ID", "Auto Generated: The key used to identify a specific record.", PropertyType.AutoGuid),
                CreateIntermediateProperty("UniqueName", "Auto Generated: The unique (system) name of the administrator as described in your environment.", PropertyType.Text, isRequired: true, isListColumn: true),
                CreateIntermediateProperty("DisplayName", "Auto Generated: The display name of the administrator as described in your environment.", PropertyType.Text, isRequired: false, isListColumn: true),
                CreateIntermediateProperty("Description", "Auto Generated: You can add text to describe for example why this person is an administrator.", PropertyType.Memo, isRequired: false, isListColumn: true),
                CreateIntermediateProperty("CreatedByDisplayName", "Auto Generated: Indicates the human readable name of the person who created this administrator. This value is used in emails and lists in your application.", PropertyType.Text),
                CreateIntermediateProperty("CreatedByUniqueName", "Auto Generated: Indicates the system name of the person who created this administrator. System names are used to retrieve user specific detail from K2.", PropertyType.Text),
                CreateIntermediateProperty("CreatedOn", "Auto Generated: Indicates the date on which this administrator was created.", PropertyType.DateTime),
                CreateIntermediateProperty("ModifiedByDisplayName", "Auto Generated: Indicates the human readable name of the person who last updated this administrator details. This value is used in emails and lists in your application.", PropertyType.Text),
                CreateIntermediateProperty("ModifiedByUniqueName", "Auto Generated:  Indicates the system name of the person who last updated this administrator details. System names are used to retrieve user specific detail from K2.", PropertyType.Text),
                CreateIntermediateProperty("ModifiedOn", "Auto Generated: Indicates the date on which this administrator details were last updated.", PropertyType.DateTime),
                CreateIntermediateProperty("IsDeleted", "Auto Generated: If set to true (yes), indicates that a given individual is no longer an administrator. Kept for historic and audit purposes.", PropertyType.YesNo)
            };

            // UniqueName is the primary column, matching the one required property.
            IntermediateSmartObject so = CreateIntermediateSmartObject(iApp,
                                                                       AppComponentType.AppAdministrator,
                                                                       objectName,
                                                                       objectName,
                                                                       objectName + "ID",
                                                                       "UniqueName",
                                                                       iProperties);

            so.Description = "Contains a list of all people from your organization who are able to change lookup, App Setting and Administrator values in this application. Do not delete or change any of the fields in this SmartObject.";
        }

        /// <summary>
        /// Models a comment object owned by the app's root object. It needs iApp.FamilyTree to be
        /// set, which CreateSchemaIntermediateSmartObjects does when it reaches the primary object.
        /// </summary>
        protected void CreateComment(IntermediateApp iApp)
        {
            const string objectName = "Comment";
            // The root's model is found by the object name stored as FamilyTree.Name.
            IntermediateSmartObject iasParent = iApp.GetSmartObjectByObjectName(iApp.FamilyTree.Name);

            // The root's ID column is added as a plain Guid property, so each comment row carries
            // the key of the record it belongs to. No association is declared, so the short
            // factory overload supplies an empty list.
            var iProperties = new List<IntermediateProperty>
            {
                CreateIntermediateProperty(objectName + "ID", PropertyType.AutoGuid),
                CreateIntermediateProperty(iasParent.IDColumn, PropertyType.Guid),
                CreateIntermediateProperty("Description", PropertyType.Memo, isRequired: false, isListColumn: true),
                CreateIntermediateProperty("Status", PropertyType.Text, isRequired: false, isListColumn: true),
                CreateIntermediateProperty("IsDeleted", PropertyType.YesNo),
                CreateIntermediateProperty("CreatedByDisplayName", PropertyType.Text, isRequired: false, isListColumn: true),
                CreateIntermediateProperty("CreatedByUniqueName", PropertyType.Text),
                CreateIntermediateProperty("CreatedOn", PropertyType.DateTime, isRequired: false, isListColumn: true),
                CreateIntermediateProperty("ModifiedByDisplayName", PropertyType.Text),
                CreateIntermediateProperty("ModifiedByUniqueName", PropertyType.Text),
                CreateIntermediateProperty("ModifiedOn", PropertyType.DateTime)
            };

            // The friendly name is the plural "Comments", while the object name and the system
            // name use "Comment". Description is the primary column.
            CreateIntermediateSmartObject(iApp, AppComponentType.AppComment, objectName + "s", objectName, objectName + "ID", "Description", iProperties);
        }

        /// <summary>
        /// Models an attachment object tied to the root object in the same way as CreateComment. It
        /// adds a File property for the content and Name, Type and Status text fields.
        /// </summary>
        protected void CreateAttachment(IntermediateApp iApp)
        {
            const string objectName = "Attachment";

            // Like CreateComment, this depends on FamilyTree and on the root model being found by
            // its name.
            IntermediateSmartObject iasParent = iApp.GetSmartObjectByObjectName(iApp.FamilyTree.Name);

            var iProperties = new List<IntermediateProperty>
            {
                CreateIntermediateProperty(objectName + "ID", PropertyType.AutoGuid),
                CreateIntermediateProperty(iasParent.IDColumn, PropertyType.Guid),
                CreateIntermediateProperty("Title", PropertyType.Text, isRequired: false, isListColumn: true),
                CreateIntermediateProperty("Description", PropertyType.Memo, isRequired: false, isListColumn: true),
                CreateIntermediateProperty("Content", PropertyType.File),
                CreateIntermediateProperty("Name", PropertyType.Text),
                CreateIntermediateProperty("Type", PropertyType.Text),
                CreateIntermediateProperty("Status", PropertyType.Text),
                CreateIntermediateProperty("IsDeleted", PropertyType.YesNo),
                CreateIntermediateProperty("CreatedByDisplayName", PropertyType.Text, isRequired: false, isListColumn: true),
                CreateIntermediateProperty("CreatedByUniqueName", PropertyType.Text),
                CreateIntermediateProperty("CreatedOn", PropertyType.DateTime, isRequired: false, isListColumn: true),
                CreateIntermediateProperty("ModifiedByDisplayName", PropertyType.Text),
                CreateIntermediateProperty("ModifiedByUniqueName", PropertyType.Text),
                CreateIntermediateProperty("ModifiedOn", PropertyType.DateTime)
            };

            // Friendly name "Attachments", object name "Attachment", primary column Name.
            CreateIntermediateSmartObject(iApp, AppComponentType.AppAttachment, objectName + "s", objectName, objectName + "ID", "Name", iProperties);
        }

        /// <summary>
        ///     Create the authoring representation for the approval step smartobject.
        /// </summary>
        protected void CreateWorkflowStep(IntermediateApp iApp, string friendlyName, string objectName, List<List<XmlValue>> defaultValues)
        {
            // The InstanceID description embeds the header object's ID column and friendly name,
            // so iApp.HeaderSmartObject must be set before any workflow step is modelled.
            var iProperties = new List<IntermediateProperty>
            {
                CreateIntermediateProperty(objectName + "ID", "Auto Generated: The key used to identify a specific record.", PropertyType.AutoGuid),
                CreateIntermediateProperty("InstanceID", string.Format("Auto Generated: Key value associated with the current instance of an application. This value ties back to the {0} in the {1} SmartObject.", iApp.HeaderSmartObject.IDColumn, iApp.HeaderSmartObject.FriendlyName), PropertyType.Guid),
                CreateIntermediateProperty("UniqueName", "Auto Generated: The unique system name of the person assigned as an approver for this application. This value is used in the workflow when setting the destination user.", PropertyType.Text, isRequired: true, isListColumn: true),
                CreateIntermediateProperty("DisplayName", "Auto Generated: The display name of the person assigned as an approver for this application.", PropertyType.Text, isRequired: false, isListColumn: true),
                CreateIntermediateProperty("IsDeleted", "Auto Generated: If set to true (yes), indicates that a given individual is no longer a destination user and will not receive approval tasks.", PropertyType.YesNo)
            };

            // Step system names must differ from one another. Each becomes part of a SmartObject
            // system name, and that name is recorded only once in the created-objects map at
            // publish time.
            IntermediateSmartObject so = CreateIntermediateSmartObject(iApp, AppComponentType.AppWorkflow, friendlyName, objectName, objectName + "ID", "UniqueName", iProperties);
            // Replaces whatever default values the new model held with those of the workflow step.
            so.DefaultValues = defaultValues;
            so.Description = "Users specified in this SmartObject will be assigned as approvers for the " + friendlyName + " step.";
        }

        /// <summary>
        /// Central factory used by every create path. It builds the system name as
        /// NameSpace.SystemName.SmartObject.objectName, picks a category, appends the model to the
        /// app component of the given type, and fills ListColumns and RequiredProperties from the
        /// property flags. The model it returns is already registered, and later edits to it are
        /// what PublishSmartObjects reads.
        /// </summary>
        protected IntermediateSmartObject CreateIntermediateSmartObject(IntermediateApp iApp,
                                                                        AppComponentType appComponentType,
                                                                        string friendlyName,
                                                                        string objectName,
                                                                        string idColumn,
                                                                        string primaryColumn,
                                                                        string parentObject,
                                                                        List<IntermediateProperty> iProperties,
                                                                        List<IntermediateAssociation> iAssociations)
        {
            IntermediateAppComponent appComponent = iApp.AppComponents.FirstOrDefault(iac => iac.AppComponentType == appComponentType);

            if (!iApp.AppComponents.Any(iac => iac.AppComponentType == appComponentType))
            {
                iApp.AppComponents.Add(appComponent);
            }
            appComponent = iApp.AppComponents.FirstOrDefault(iac => iac.AppComponentType == appComponentType);

            // Example: NameSpace "Ns", app SystemName "Leave" and objectName "AppSetting" give
            // "Ns.Leave.SmartObject.AppSetting". Administrator, lookup, reference, setting and
            // workflow objects go under the combined Administration and SmartObjects category.
            // Every other type, such as primary or comment objects, gets the plain SmartObjects
            // category.
            var intermediateSmartObject = new IntermediateSmartObject
            {
                FriendlyName = friendlyName,
                SystemName = iApp.NameSpace + "." + iApp.SystemName + ".SmartObject." + objectName,
                IDColumn = idColumn,
                ObjectName = objectName,
                PrimaryColumn = primaryColumn,
                ParentObject = parentObject,
                Category = appComponentType == AppComponentType.AppAdministrator ||
                           appComponentType == AppComponentType.AppLookup ||
                           appComponentType == AppComponentType.AppReference ||
                           appComponentType == AppComponentType.AppSetting ||
                           appComponentType == AppComponentType.AppLookup ||
                           appComponentType == AppComponentType.AppWorkflow
                               ? iApp.FormatCategory(CategoryType.Administration, CategoryType.SmartObjects)
                               : iApp.FormatCategory(CategoryType.SmartObjects),
                Properties = iProperties,
                Associations = iAssociations
            };

            appComponent.IntermediateSmartObjects.Add(intermediateSmartObject);

            // Names are collected in property order, and one property can appear in both lists,
            // e.g. AppSetting's Title, which is both required and a list column.
            foreach (IntermediateProperty iProperty in intermediateSmartObject.Properties)
            {
                if (iProperty.IsListColumn)
                {
                    intermediateSmartObject.ListColumns.Add(iProperty.Name);
                }
                if (iProperty.IsSoftRequired)
                {
                    intermediateSmartObject.RequiredProperties.Add(iProperty.Name);
                }
            }

            return intermediateSmartObject;
        }

        /// <summary>
        /// Shorthand for objects with no parent and no explicit associations. It passes an empty
        /// parent name and a new empty association list, so the association loops in the publish
        /// methods receive a list for these objects rather than null.
        /// </summary>
        protected IntermediateSmartObject CreateIntermediateSmartObject(IntermediateApp iApp,
                                                                        AppComponentType appComponentType,
                                                                        string friendlyName,
                                                                        string objectName,
                                                                        string idColumn,
                                                                        string primaryColumn,
                                                                        List<IntermediateProperty> iProperties)
        {
            return CreateIntermediateSmartObject(iApp,
                                                 appComponentType,
                                                 friendlyName,
                                                 objectName,
                                                 idColumn,
                                                 primaryColumn,
                                                 string.Empty,
                                                 iProperties,
                                                 new List<IntermediateAssociation>());
        }

        /// <summary>
        /// Builds one model per SmartObject in the XML schema, in schema order. For each one it
        /// converts the properties and fills in standard descriptions. It collects lookup
        /// associations from relatedLookup and a child association from parentObject, checks the
        /// Master Detail rules, then registers the model and places it in iApp.FamilyTree. The tree
        /// step looks for a parent only among nodes added earlier, so a child object must follow
        /// its parent in xmlApp.smartObjects.
        /// </summary>
        internal void CreateSchemaIntermediateSmartObjects(IntermediateApp iApp, XmlAppObject xmlApp)
        {
            foreach (XmlSmartObject xmlSmartObject in xmlApp.smartObjects)
            {
                // The component type string is matched to an AppComponentType name ignoring case,
                // so "appprimary" gives AppPrimary. Enum.Parse throws when the string matches no
                // member.
                var appComponentType = (AppComponentType)Enum.Parse(typeof(AppComponentType), xmlSmartObject.detail.appComponentType, true);
                // Fresh lists per schema object, so properties and associations never carry over
                // from the previous object.
                var iProperties = new List<IntermediateProperty>();
                var iAssociations = new List<IntermediateAssociation>();
                // Stays null until a property is flagged as primary.
                string primaryColumn = null;

                foreach (XmlProperty prop in xmlSmartObject.properties)
                {
                    // Create the IntermediateProperties
                    {
                        // The schema's systemName is used as the property name directly, without
                        // the whitespace stripping applied to code-built properties.
                        var iProperty = new IntermediateProperty
                        {
                            DisplayName = prop.friendlyName,
                            Name = prop.systemName
                        };
                        // Only a description taken from the schema turns on showDescriptionInView.
                        // Texts filled in later by this method leave that flag unchanged.
                        if (!String.IsNullOrEmpty(prop.description))
                        {
                            iProperty.Description = prop.description;
                            iProperty.showDescriptionInView = true;
                        }

                        // TryParse ignores case and surrounding whitespace and outputs false when
                        // parsing fails. "True" gives true; "yes", an empty string or a missing
                        // value all give false.
                        Boolean.TryParse(prop.isRequired, out iProperty.IsSoftRequired);
                        Boolean.TryParse(prop.isListColumn, out iProperty.IsListColumn);
                        // Keeps the property's existing RelatedLookup when the schema supplies
                        // none.
                        iProperty.RelatedLookup = prop.relatedLookup ?? iProperty.RelatedLookup;
                        // k2Type names are matched exactly, including case. AutoGUID and
                        // Autonumber also get the Autonumber extend type. A name not listed here
                        // leaves Type at whatever value the new IntermediateProperty already had.
                        switch (prop.k2Type)
                        {
                        case "AutoGUID":
                            iProperty.Type = PropertyType.AutoGuid;
                            iProperty.ExtendType = ExtendPropertyType.Autonumber;
                            break;
                        case "Autonumber":
                            iProperty.Type = PropertyType.Autonumber;
                            iProperty.ExtendType = ExtendPropertyType.Autonumber;
                            break;
                        case "Date":
                            iProperty.Type = PropertyType.Date;
                            break;
                        case "DateTime":
                            iProperty.Type = PropertyType.DateTime;
                            break;
                        case "Decimal":
                            iProperty.Type = PropertyType.Decimal;
                            break;
                        case "File":
                            iProperty.Type = PropertyType.File;
                            break;
                        case "Guid":
                            iProperty.Type = PropertyType.Guid;
                            break;
                        case "HyperLink":
                            iProperty.Type = PropertyType.Hyperlink;
                            break;
                        case "Image":
                            iProperty.Type = PropertyType.Image;
                            break;
                        case "Memo":
                            iProperty.Type = PropertyType.Memo;
                            break;
                        case "MultiValue":
                            iProperty.Type = PropertyType.MultiValue;
                            break;
                        case "Number":
                            iProperty.Type = PropertyType.Number;
                            break;
                        case "Text":
                            iProperty.Type = PropertyType.Text;
                            break;
                        case "Time":
                            iProperty.Type = PropertyType.Time;
                            break;
                        case "XML":
                            iProperty.Type = PropertyType.Xml;
                            break;
                        case "YesNo":
                            iProperty.Type = PropertyType.YesNo;
                            break;
                        }

                        // For known system field names, component-specific texts replace any
                        // description from the schema. Because these texts are non-empty, the
                        // generic fallback texts below then do not apply.
                        switch (appComponentType)
                        {
                        case AppComponentType.AppPrimary:
                            switch (iProperty.Name)
                            {
                            case "State":
                                iProperty.Description = "Auto Generated: Workflows set the state to Open, Closed, Complete. You can add more or change this from the workflow if needed. This value forms part of the 'Status' field on the landing form.";
                                break;
                            case "Stage":
                                iProperty.Description = "Auto Generated: Workflows set this value in line with the active workflow activity name. This value forms part of the 'Status' field on the landing form.";
                                break;
                            case "CompletedOn":
                                iProperty.Description = "Auto Generated: Workflows set this value once the process ran to completion.";
                                break;
                            case "ApplicationReference":
                                iProperty.Description = "Auto Generated: System generated, human readable value used on the application landing form in the ID columns of list views";
                                break;
                            case "ProcessInstanceID":
                                iProperty.Description = "Auto Generated: System generated value that links your application with an associated workflow.";
                                break;
                            case "IsSubmitted":
                                iProperty.Description = "Auto Generated: System generated value to indicate that your application has started a workflow or that the data you submitted is available to others for use.";
                                break;
                            case "ApplicationID":
                                iProperty.Description = "Auto Generated: System value that can be used to link this application to another application";
                                break;
                            }
                            break;
                        case AppComponentType.AppLookup:
                            switch (iProperty.Name)
                            {
                            case "Title":
                                iProperty.Description = "Auto Generated: The display text used in drop-down lists used in your application";
                                break;
                            case "Description":
                                iProperty.Description = "Auto Generated: This value is only visible in the administration forms. You specify text to clarify the Title value added to the lookup object.";
                                break;
                            case "IsDeleted":
                                iProperty.Description = "Auto Generated: If this value is true (yes), the specific item will not be available for selection in the related dropdown list. It will still allow records associated with now deleted values to display correctly.";
                                break;
                            case "SortBy":
                                iProperty.Description = "Auto Generated: Allows you to change the sort order of Titles listed in a drop-down list";
                                break;
                            // For any other lookup field, the one named after the parent object's
                            // ID column gets a text naming the parent. This expects parentObject
                            // to name an object that is present in the schema.
                            default:
                                if (!String.IsNullOrEmpty(xmlSmartObject.detail.parentObject))
                                {
                                    XmlSmartObject parentSmo = xmlApp.smartObjects.FirstOrDefault(smo => smo.detail.systemName == xmlSmartObject.detail.parentObject);

                                    if (iProperty.Name == parentSmo.detail.idColumn)
                                    {
                                        iProperty.Description = "Auto Generated: This the ID that links this SmartObject data to the parent SmartObject, " + parentSmo.detail.friendlyName;
                                    }
                                }
                                break;
                            }
                            break;
                        }
                        // The generic texts are only a fallback: they run when neither the schema
                        // nor the component switch supplied a description. They cover the audit
                        // fields, the object's own ID column, lookup foreign keys and the parent
                        // ID column.
                        if (String.IsNullOrEmpty(iProperty.Description))
                        {
                            switch (iProperty.Name)
                            {
                            case "CreatedByUniqueName":
                                iProperty.Description = "Auto Generated: Indicates the system name of the person who created this record. System names are used to retrieve user specific detail from K2.";
                                break;
                            case "CreatedByDisplayName":
                                iProperty.Description = "Auto Generated: Indicates the human readable name of the person who created this record. This value is used in emails and lists in your application.";
                                break;
                            case "CreatedOn":
                                iProperty.Description = "Auto Generated: Indicates the date on which this record was created.";
                                break;
                            case "ModifiedByUniqueName":
                                iProperty.Description = "Auto Generated: Indicates the system name of the person who last updated this record. System names are used to retrieve user specific detail from K2.";
                                break;
                            case "ModifiedByDisplayName":
                                iProperty.Description = "Auto Generated: Indicates the human readable name of the person who last updated this record. This value is used in emails and lists in your application.";
                                break;
                            case "ModifiedOn":
                                iProperty.Description = "Auto Generated: Indicates the date on which this record was last updated.";
                                break;
                            default:
                                // The object's own ID column is checked before the lookup and
                                // parent cases, so an ID column that is also a lookup gets the key
                                // text.
                                if (iProperty.Name == xmlSmartObject.detail.idColumn)
                                {
                                    iProperty.Description = "Auto Generated: The key used to identify a specific record.";
                                }
                                else
                                {
                                    if (!String.IsNullOrEmpty(iProperty.RelatedLookup))
                                    {
                                        // The text uses the friendly name of the schema object
                                        // whose systemName equals RelatedLookup, so that object
                                        // must be present in the schema.
                                        iProperty.Description = "Auto Generated: Foreign Key ID linked to SmartObject " + xmlApp.smartObjects.FirstOrDefault(smo => smo.detail.systemName == iProperty.RelatedLookup).detail.friendlyName;
                                    }
                                    else if (!String.IsNullOrEmpty(xmlSmartObject.detail.parentObject))
                                    {
                                        // Same parent ID text as in the lookup branch, here
                                        // reached for the other component types.
                                        XmlSmartObject parentSmo = xmlApp.smartObjects.FirstOrDefault(smo => smo.detail.systemName == xmlSmartObject.detail.parentObject);
                                        if (iProperty.Name == parentSmo.detail.idColumn)
                                        {
                                            iProperty.Description = "Auto Generated: This the ID that links this SmartObject data to the parent SmartObject, " + parentSmo.detail.friendlyName;
                                        }
                                    }
                                }
                                break;
                            }
                        }
                        // Added only after all description rules have run, so the stored property
                        // carries its final text.
                        iProperties.Add(iProperty);
                    }
                    // Create the lookup associations
                    if (!String.IsNullOrEmpty(prop.relatedLookup))
                    {
                        // Each property that names a relatedLookup gets one Lookup association. It
                        // points from this property to the ID column of the referenced schema
                        // object, and the target's full system name uses the same prefix that
                        // CreateIntermediateSmartObject builds.
                        try
                        {
                            XmlSmartObject assocSmo = xmlApp.smartObjects.FirstOrDefault(smo => smo.detail.systemName == prop.relatedLookup);

                            var iAssociation = new IntermediateAssociation
                            {
                                PropertyName = prop.systemName,
                                AssociatedSmartObjectSystemName = iApp.NameSpace + "." + iApp.SystemName + ".SmartObject." + prop.relatedLookup,
                                AssociatedPropertySystemName = assocSmo.detail.idColumn,
                                Type = AssociationType.Lookup
                            };

                            iAssociations.Add(iAssociation);
                        }
                        catch (NullReferenceException)
                        {
                            // A referenced object missing from the schema leaves assocSmo null.
                            // The resulting exception is replaced by one with a schema-focused
                            // message and no inner exception.
                            throw new NullReferenceException("Lookup association data missing from schema.");
                        }
                    }

                    // The first property whose isPrimaryColumn parses to true wins; later flagged
                    // properties are ignored. For flags "false", "True", "true", the second
                    // property becomes the primary column.
                    if (String.IsNullOrEmpty(primaryColumn))
                    {
                        if (Boolean.TryParse(prop.isPrimaryColumn, out bool isPrimaryColumn) && isPrimaryColumn)
                        {
                            primaryColumn = prop.systemName;
                        }
                    }
                }

                // Master Detail apps must name a primary column on the primary object. Every
                // secondary object must declare parentObject and carry a property named after the
                // parent's ID column. Each failed check throws NullReferenceException with a
                // message naming the problem.
                if (iApp.AppType == AppType.MasterDetail)
                {
                    if (appComponentType == AppComponentType.AppPrimary && String.IsNullOrEmpty(primaryColumn))
                    {
                        throw new NullReferenceException("Missing primary SmartObject 'Primary Column' attribute in Master Detail app schema.");
                    }

                    if (appComponentType == AppComponentType.AppSecondary)
                    {
                        if (String.IsNullOrEmpty(xmlSmartObject.detail.parentObject))
                        {
                            throw new NullReferenceException("Missing secondary SmartObject 'ParentObject' attribute on '" + xmlSmartObject.detail.friendlyName + "' in Master Detail app schema.");
                        }

                        // The parent is looked up by system name across the whole schema, not only
                        // among objects already processed.
                        XmlSmartObject parentSmo = xmlApp.smartObjects.FirstOrDefault(smo => smo.detail.systemName == xmlSmartObject.detail.parentObject);
                        if (!xmlSmartObject.properties.Any(prop => prop.systemName == parentSmo.detail.idColumn))
                        {
                            throw new NullReferenceException("Missing secondary SmartObject parent ID property '" + parentSmo.detail.idColumn + "' on '" + xmlSmartObject.detail.friendlyName + "' in Master Detail app schema.");
                        }
                    }
                }

                // Any object with a parentObject gets a Child association in which both ends use
                // the parent's ID column, matching the AppSetting group link. A parent missing
                // from the schema surfaces as the rethrown exception below.
                if (!String.IsNullOrEmpty(xmlSmartObject.detail.parentObject))
                {
                    try
                    {
                        XmlSmartObject assocSmo = xmlApp.smartObjects.FirstOrDefault(smo => smo.detail.systemName == xmlSmartObject.detail.parentObject);

                        // The target name is built with the same prefix as the factory's system
                        // names, so it matches the parent's registered system name.
                        var iAssociation = new IntermediateAssociation
                        {
                            PropertyName = assocSmo.detail.idColumn,
                            AssociatedSmartObjectSystemName = iApp.NameSpace + "." + iApp.SystemName + ".SmartObject." + xmlSmartObject.detail.parentObject,
                            AssociatedPropertySystemName = assocSmo.detail.idColumn,
                            Type = AssociationType.Child
                        };

                        iAssociations.Add(iAssociation);
                    }
                    catch (NullReferenceException)
                    {
                        throw new NullReferenceException("Parent or child association data missing from schema.");
                    }
                }
                // Create the rest of the IntermediateSmartObject

                IntermediateSmartObject iSmartObject = CreateIntermediateSmartObject(iApp, appComponentType, xmlSmartObject.detail.friendlyName, xmlSmartObject.detail.systemName, xmlSmartObject.detail.idColumn, primaryColumn, xmlSmartObject.detail.parentObject, iProperties, iAssociations);
                // A null idColumn keeps the value the factory set, and null default values keep
                // the model's existing ones. RowsRequired and Description are copied as they are,
                // so a schema without a description leaves Description null.
                iSmartObject.IDColumn = xmlSmartObject.detail.idColumn ?? iSmartObject.IDColumn;
                iSmartObject.DefaultValues = xmlSmartObject.detail.defaultValues ?? iSmartObject.DefaultValues;
                iSmartObject.RowsRequired = xmlSmartObject.detail.rowsRequired;
                iSmartObject.Description = xmlSmartObject.detail.description;

                // Only the primary object starts a tree, replacing any tree set before; other
                // objects without a parentObject are never added to it.
                if (appComponentType == AppComponentType.AppPrimary)
                {
                    iApp.FamilyTree = new ChildNode(xmlSmartObject.detail.systemName);
                }
                else if (!String.IsNullOrEmpty(xmlSmartObject.detail.parentObject))
                {
                    // Children are attached only under the root or under one of the root's direct
                    // children. Example: Request is primary, Line has parent Request, and Note has
                    // parent Line, so Note lands under Line. An object whose parent is Note has no
                    // matching node to attach to.
                    if (iApp.FamilyTree.Name == xmlSmartObject.detail.parentObject)
                    {
                        iApp.FamilyTree.Children.Add(new ChildNode(xmlSmartObject.detail.systemName) { Parent = iApp.FamilyTree });
                    }
                    else
                    {
                        ChildNode parentNode = iApp.FamilyTree.Children.FirstOrDefault(node => node.Name == xmlSmartObject.detail.parentObject);

                        parentNode.Children.Add(new ChildNode(xmlSmartObject.detail.systemName) { Parent = parentNode });

                    }
                }
            }
        }

        /// <summary>
        /// Base factory that every other property overload ends in. AutoGuid and Autonumber
        /// properties are given the Autonumber extend type here.
        /// </summary>
        internal static IntermediateProperty CreateIntermediateProperty(string friendlyName, string systemName, string description, PropertyType type, bool isSoftRequired, bool isListColumn)
        {
            var iProperty = new IntermediateProperty
            {
                Name = systemName,
                DisplayName = friendlyName,
                Description = description,
                Type = type,
                IsSoftRequired = isSoftRequired,
                IsListColumn = isListColumn
            };

            // hard set auto number properties
            if (type == PropertyType.AutoGuid ||
                type == PropertyType.Autonumber)
            {
                iProperty.ExtendType = ExtendPropertyType.Autonumber;
            }
            return iProperty;
        }

        /// <summary>
        /// Derives the system name from the friendly name by deleting every match of
        /// Constants.RegexWhiteSpace. Code-built properties thus keep the friendly name for display
        /// and the compacted name for storage.
        /// </summary>
        internal static IntermediateProperty CreateIntermediateProperty(string friendlyName, string description, PropertyType type, bool isRequired, bool isListColumn)
        {
            return CreateIntermediateProperty(friendlyName, Constants.RegexWhiteSpace.Replace(friendlyName, ""), description, type, isRequired, isListColumn);
        }

        /// <summary>
        /// Same name derivation with an empty description; the comment and attachment objects use
        /// it.
        /// </summary>
        internal static IntermediateProperty CreateIntermediateProperty(string friendlyName, PropertyType type, bool isRequired, bool isListColumn)
        {
            return CreateIntermediateProperty(friendlyName, Constants.RegexWhiteSpace.Replace(friendlyName, ""), string.Empty, type, isRequired, isListColumn);
        }

        /// <summary>
        /// Neither required nor a list column, and no description.
        /// </summary>
        internal static IntermediateProperty CreateIntermediateProperty(string friendlyName, PropertyType type)
        {
            return CreateIntermediateProperty(friendlyName, type, false, false);
        }

        /// <summary>
        /// A described property that is neither required nor a list column.
        /// </summary>
        internal static IntermediateProperty CreateIntermediateProperty(string friendlyName, string description, PropertyType type)
        {
            return CreateIntermediateProperty(friendlyName, Constants.RegexWhiteSpace.Replace(friendlyName, ""), description, type, false, false);
        }

        /// <summary>
        /// Older path that rebuilds only the lookup associations for models already registered,
        /// replacing each model's association list.
        /// </summary>
        [Obsolete()]
        protected void AddIntermediateAssociations(IntermediateApp iApp, XmlAppObject xmlApp)
        {
            foreach (XmlSmartObject xmlSmartObject in xmlApp.smartObjects)
            {
                var iAssociations = new List<IntermediateAssociation>();

                foreach (XmlProperty item in xmlSmartObject.properties)
                {
                    if (item.relatedLookup != null)
                    {
                        // A relatedLookup naming no schema object leaves assocSmo null, and
                        // reading its detail then throws.
                        XmlSmartObject assocSmo = xmlApp.smartObjects.FirstOrDefault(smo => smo.detail.systemName == item.relatedLookup);

                        var iAssociation = new IntermediateAssociation
                        {
                            PropertyName = item.systemName,
                            AssociatedSmartObjectSystemName = iApp.NameSpace + "." + iApp.SystemName + "." + item.relatedLookup,
                            AssociatedPropertySystemName = assocSmo.detail.idColumn
                        };

                        iAssociations.Add(iAssociation);
                    }
                }

                var appComponentType = (AppComponentType)Enum.Parse(typeof(AppComponentType), xmlSmartObject.detail.appComponentType, true);

                // The model is found by schema component type and object name, so
                // CreateSchemaIntermediateSmartObjects must have registered it first.
                IntermediateSmartObject iSmo = iApp.AppComponents.FirstOrDefault(iac => iac.AppComponentType == appComponentType).IntermediateSmartObjects.FirstOrDefault(iSmo1 => iSmo1.ObjectName == xmlSmartObject.detail.systemName);
                iSmo.Associations = iAssociations;
            }
        }
        /// <summary>
        /// Publishes one SmartObject. An ExtendObject from the service instance chosen by
        /// _smartboxGuid is filled with the name, metadata and properties, then turned into a
        /// SmartObjectDefinition and built. The definition is logged and published under the given
        /// category. Its system name and Guid are then recorded for PublishAssociations. A system
        /// name already in the map makes Dictionary.Add throw after the server publish has already
        /// happened.
        /// </summary>
        protected Guid PublishSmartObject(string systemName,
                                          string displayName,
                                          string description,
                                          string category,
                                          List<IntermediateProperty> properties)
        {
            // Separate stopwatches let the log show build time and server publish time for each
            // object.
            Stopwatch stopwatch = _appCreator.DebugOutput.NewStopwatch();
            var smartObjectDef = new SmartObjectDefinition();

            ExtendObject extendObject = ServiceInstance.Create(ConnectionSettings.SmartObjectManagementServer
                                    .GetServiceInstanceForExtend(new Guid(_smartboxGuid), string.Empty)).GetCreateExtender();

            extendObject.Name = systemName;
            extendObject.Metadata.DisplayName = displayName;
            extendObject.Metadata.Description = description;

            foreach (IntermediateProperty iProp in properties)
            {
                // Properties are added in the order of the model's Properties list.
                extendObject.Properties.Add(iProp.ExtendObjectProperty);
            }

            // Create loads the extender into the definition and Build completes it. The XML is
            // logged and published only after both have run.
            smartObjectDef.Create(extendObject);
            smartObjectDef.Build();
            _appCreator.DebugOutput.WriteStopwatch("Build SmartObject Definition", systemName, stopwatch);
            _appCreator.DebugOutput.WriteStringToDebugLog(ArtifactType.Artefact_SMO, smartObjectDef.ToXml(), DebugOutput.GetCurrentMethod(), smartObjectDef.Name, DebugOutput.GetLineNumber(), true);
            Stopwatch stopwatch2 = _appCreator.DebugOutput.NewStopwatch();
            // The category string is passed straight to the server publish.
            ConnectionSettings.SmartObjectManagementServer.PublishSmartObject(smartObjectDef.ToXml(), category);
            _appCreator.DebugOutput.WriteStopwatch("Publish SmartObject", systemName, stopwatch2);
            // The Guid is read from the local definition once publishing has returned.
            _createdSmartObjects.Add(systemName, smartObjectDef.Guid);
            return smartObjectDef.Guid;
        }

        /// <summary>
        /// Second publishing phase. It adds the framework objects to the name-to-Guid map and
        /// fetches the current definitions of every recorded Guid from the server. It then adds an
        /// association for each pair described by the non-framework models and republishes them all
        /// in one batch. It depends on PublishSmartObject having recorded every non-framework
        /// object and on the framework models already carrying their Guids.
        /// </summary>
        protected void PublishAssociations(IntermediateApp iApp)
        {
            Stopwatch stopwatch = _appCreator.DebugOutput.NewStopwatch();
            // Build the SmartObject Definitions
            foreach (IntermediateSmartObject intermediateSmartObject in iApp.GetAppComponent(AppComponentType.AppFramework).IntermediateSmartObjects)
            {
                // This class does not publish framework objects, so their Guids come from the
                // models. A framework name already in the map makes Add throw.
                _createdSmartObjects.Add(intermediateSmartObject.SystemName, intermediateSmartObject.Guid);
            }

            // The batch is built from the server definitions of every Guid in the map, so those
            // are the objects republished at the end.
            SmartObjectDefinitionsPublish publishSmartObjects = SmartObjectDefinitionsPublish.Create(ConnectionSettings.SmartObjectManagementServer.GetSmartObjectDefinitions(_createdSmartObjects.Values.ToArray()).ToString());

            // Iterate over all the Intermediate Smart Objects to get the associations
            foreach (IntermediateAppComponent iac in iApp.AppComponents.Cast<IntermediateAppComponent>().Where(iac => iac.AppComponentType != AppComponentType.AppFramework))
            {

                foreach (IntermediateSmartObject smo in iac.IntermediateSmartObjects)
                {
                    // Null association lists are skipped; models built by the factory always
                    // receive a list.
                    if (smo.Associations != null)
                    {
                        foreach (IntermediateAssociation associatedProperty in smo.Associations)
                        {

                            // Both ends are found by Guid through the map. The dictionary indexer
                            // throws KeyNotFoundException if either system name was never
                            // recorded, for example a target that was not published.
                            SmartObjectDefinition smo1 = publishSmartObjects.SmartObjects.OfType<SmartObjectDefinition>().FirstOrDefault(i => i.Guid == _createdSmartObjects[smo.SystemName]);

                            SmartObjectDefinition smo2 = publishSmartObjects.SmartObjects.OfType<SmartObjectDefinition>().FirstOrDefault(i => i.Guid == _createdSmartObjects[associatedProperty.AssociatedSmartObjectSystemName]);

                            // A pair is linked only when the server returned both definitions;
                            // otherwise the association is skipped without an error.
                            if (smo1 != null && smo2 != null)
                            {
                                // Every association, Child and Lookup alike, is published as
                                // OneToMany from smo1 to smo2. It joins smo2's associated property
                                // to smo1's property and is named after both display names: "Line"
                                // and "Request" give "Line_Request".
                                smo1.AddAssociation(smo2, smo2.Properties[associatedProperty.AssociatedPropertySystemName], smo1.Properties[associatedProperty.PropertyName], SourceCode.SmartObjects.Authoring.AssociationType.OneToMany, smo1.DisplayName + "_" + smo2.DisplayName);
                            }
                        }
                   
                    }
                }
            }
            // Timing covers fetching the definitions and adding all associations.
            _appCreator.DebugOutput.WriteStopwatch("Build Association Definitions", "PublishAssociations()", stopwatch);
            Stopwatch stopwatch1 = _appCreator.DebugOutput.NewStopwatch();
            // One publish call carries all the definitions together with their new associations.
            ConnectionSettings.SmartObjectManagementServer.PublishSmartObjects(publishSmartObjects.ToPublishXml());
            _appCreator.DebugOutput.WriteStopwatch("Publish SmartObjects With Associations", "PublishAssociations()", stopwatch1);
        }

        /// <summary>
        /// Public entry point for publishing. Each non-framework model gets its system name,
        /// property names and association names rewritten with RegexNonAlphaNumericUnderscore, is
        /// published on its own, and receives its server Guid. Only then are the associations
        /// published. Dispose runs at the end, so one creator publishes one app one time.
        /// </summary>
        public void PublishSmartObjects(IntermediateApp iApp)
        {
            foreach (IntermediateAppComponent iac in iApp.AppComponents.Cast<IntermediateAppComponent>().Where(iac => iac.AppComponentType != AppComponentType.AppFramework))
            {
                foreach (IntermediateSmartObject intermediateSmartObject in iac.IntermediateSmartObjects)
                {
                    // Each match of RegexNonAlphaNumericUnderscore becomes an underscore before
                    // publishing. The map keys and the published names are therefore the rewritten
                    // forms.
                    intermediateSmartObject.SystemName = Constants.RegexNonAlphaNumericUnderscore.Replace(intermediateSmartObject.SystemName, "_");

                    foreach (IntermediateProperty iProperty in intermediateSmartObject.Properties)
                    {
                        // Property names are rewritten the same way, so the Properties indexers in
                        // PublishAssociations receive the same names that were published.
                        iProperty.Name = Constants.RegexNonAlphaNumericUnderscore.Replace(iProperty.Name, "_");
                    }

                    foreach (IntermediateAssociation iAssociation in intermediateSmartObject.Associations)
                    {
                        // All association names are rewritten to match the rewritten object and
                        // property names. Otherwise the dictionary lookup in PublishAssociations
                        // and the Properties indexers there would not find them.
                        iAssociation.PropertyName = Constants.RegexNonAlphaNumericUnderscore.Replace(iAssociation.PropertyName, "_");
                        iAssociation.AssociatedPropertySystemName = Constants.RegexNonAlphaNumericUnderscore.Replace(iAssociation.AssociatedPropertySystemName, "_");
                        iAssociation.AssociatedSmartObjectSystemName = Constants.RegexNonAlphaNumericUnderscore.Replace(iAssociation.AssociatedSmartObjectSystemName, "_");
                    }
                    // The Guid is stored on the model as well as in the map.
                    intermediateSmartObject.Guid = PublishSmartObject(intermediateSmartObject.SystemName, intermediateSmartObject.FriendlyName, intermediateSmartObject.Description, intermediateSmartObject.Category, intermediateSmartObject.Properties);
                }
            }

            // Must come after the loop, because associations are resolved through the Guids the
            // loop has just recorded.
            PublishAssociations(iApp);
            // Clears the AppCreator reference, so PublishSmartObject and PublishAssociations
            // cannot be used on this instance afterwards.
            Dispose();
        }
    }
}
