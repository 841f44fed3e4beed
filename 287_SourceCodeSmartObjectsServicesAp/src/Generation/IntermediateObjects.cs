/*
 * Defines the intermediate model of generated artifacts. IntermediateObject carries the naming and
 * identity shared by SmartObjects, views and forms, and IntermediateArtifact adds name-to-Guid
 * maps for the definitions an artifact refers to. IntermediateSmartObject lists properties,
 * associations and default rows, and works out a primary column when none is set. IntermediateView
 * links back to a SmartObject and hands out adjusted validation groups, while IntermediateForm
 * supplies static helpers that build form system and display names from an app.
 * IntermediateProperty is a thin wrapper whose name, type and metadata live on an
 * ExtendObjectProperty.
 */
using System.Collections.Generic;
using SourceCode.Forms.Management;
using SourceCode.SmartObjects.Authoring;
using System;
using System.Linq;
using SourceCode.Data.Parsers;
using SourceCode.Forms.Authoring;
using SourceCode.Framework;
using SourceCode.Framework.Serialization;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation
{
    public class IntermediateObject
    {
        protected string _systemName;
        protected string _friendlyName;
        protected string _friendlyObjectName;

        public string SystemName;

        public string FriendlyName;

        public string FriendlyObjectName
        {
            get
            {
                // Computed lazily from ObjectName and cached; assigning null or an empty string
                // makes the next read derive it again.
                if (string.IsNullOrEmpty(_friendlyObjectName))
                {
                    _friendlyObjectName = RuleHelper.ConvertToFriendlyName(ObjectName);
                }

                return _friendlyObjectName;
            }
            set
            {
                _friendlyObjectName = value;
            }
        }

        public string ObjectName;

        public string Category;

        public Guid Guid;

        public string Description;

        public Type ClassType;

        public FrameworkType FrameworkType;

    }

    public class IntermediateArtifact : IntermediateObject
    {
        /// <summary>
        /// Each dictionary maps a name to the Guid of a definition; all five start empty, so
        /// callers can add entries without null checks.
        /// </summary>
        public Dictionary<string, Guid> EventDefinitionIds;

        public Dictionary<string, Guid> ControlDefinitionIds;

        public Dictionary<string, Guid> RequiredControlIds;

        public Dictionary<string, Guid> ExpressionDefinitionIds;

        public Dictionary<string, Guid> ParameterDefinitionIds;

        public IntermediateArtifact()
        {
            EventDefinitionIds = new Dictionary<string, Guid>();
            ControlDefinitionIds = new Dictionary<string, Guid>();
            RequiredControlIds = new Dictionary<string, Guid>();
            ExpressionDefinitionIds = new Dictionary<string, Guid>();
            ParameterDefinitionIds = new Dictionary<string, Guid>();
        }
    }

    public class IntermediateView : IntermediateArtifact
    {
        public IntermediateSmartObject ISmartObject;

        public ViewType ViewType;

        public ViewSubType ViewSubType;

        public Dictionary<string, Guid> FieldDefinitionIds;

        public string PrimaryColumnName;

        public string IDColumnName;

        public List<string> ParentObjectMappingNames;

        public string AreaItemControlTitle = string.Empty;

        /// <summary>
        /// Write-only from outside; callers read it through GetValidationGroup, which works on the
        /// result of Clone rather than on this stored field.
        /// </summary>
        private SourceCode.Forms.Authoring.ValidationGroup _validationGroup;
        public SourceCode.Forms.Authoring.ValidationGroup ValidationGroup
        {
            set
            {
                _validationGroup = value;
            }
        }

        /// <summary>
        /// When validateRequired is false, every control in the returned group has IsRequired
        /// cleared, so one stored group can serve both required and optional uses; the loop runs
        /// over the clone's Controls, not the stored group's.
        /// </summary>
        public ValidationGroup GetValidationGroup(bool validateRequired)
        {
            var clone = _validationGroup.Clone<ValidationGroup>();

            if (!validateRequired)
            {
                foreach (ValidationGroupControl control in clone.Controls)
                {
                    control.IsRequired = false;
                }
            }

            return clone;
        }

        /// <summary>
        /// Builds on the overload above, then stamps instanceId onto every control so the returned
        /// group refers to one particular view instance.
        /// </summary>
        public ValidationGroup GetValidationGroup(Guid instanceId, bool validateRequired)
        {
            var clone = GetValidationGroup(validateRequired);

            foreach (ValidationGroupControl control in clone.Controls)
            {
                control.InstanceGuid = instanceId;
            }

            return clone;
        }


        public IntermediateView()
        {
            FieldDefinitionIds = new Dictionary<string, Guid>();
            ParentObjectMappingNames = new List<string>();
            // Starts with an empty group, so GetValidationGroup has something to clone even if no
            // group is assigned later.
            this.ValidationGroup = new SourceCode.Forms.Authoring.ValidationGroup();
        }
    }

    public class IntermediateForm : IntermediateArtifact
    {
        public FormType FormType;

        /// <summary>
        /// Example: NameSpace "Apps", SystemName "Leave" and objectName "Request" give
        /// "Apps.Leave.Form.Request".
        /// </summary>
        internal static string FormatSystemName(Base.IntermediateApp iApp, string objectName)
        {
            return $"{iApp.NameSpace}.{iApp.SystemName}.Form.{objectName}";
        }

        /// <summary>
        /// A null or empty friendlyFormType adds nothing, and with checkDuplicateName set the
        /// object name is dropped when it equals the app's display name. Example: DisplayName
        /// "Leave", type "Edit" and object "Leave" give "Leave Edit Form" when checking, and "Leave
        /// Edit Leave Form" when not.
        /// </summary>
        internal static string FormatDisplayName(Base.IntermediateApp iApp, string friendlyFormType, string friendlyObjectName, bool checkDuplicateName)
        {
            var friendlyFormTypeStr = string.IsNullOrEmpty(friendlyFormType) ? string.Empty : " " + friendlyFormType;
            var objectNameStr = checkDuplicateName && iApp.DisplayName == friendlyObjectName ? "" : " " + friendlyObjectName;

            return $"{iApp.DisplayName}{friendlyFormTypeStr}{objectNameStr} Form";
        }

        /// <summary>
        /// Shorthand that never drops a duplicate object name.
        /// </summary>
        internal static string FormatDisplayName(Base.IntermediateApp iApp, string friendlyFormType, string friendlyObjectName)
        {
            return FormatDisplayName(iApp, friendlyFormType, friendlyObjectName, false);
        }

        /// <summary>
        /// Shorthand with no form type. Example: DisplayName "Leave" and object "Request" give
        /// "Leave Request Form".
        /// </summary>
        internal static string FormatDisplayName(Base.IntermediateApp iApp, string friendlyObjectName)
        {
            return FormatDisplayName(iApp, string.Empty, friendlyObjectName);
        }

        /// <summary>
        /// Guid.Empty means no registered form type has been set.
        /// </summary>
        public Guid RegisteredFormTypeId = Guid.Empty;
    }

    public class IntermediateSmartObject : IntermediateObject
    {
        private string _primaryColumn;

        public string PrimaryColumn
        {
            get
            {
                // Falls back in order: the explicit value, the first list column, the first
                // required property, the first property whose name lacks "ID", and then the first
                // property; it returns null if all of these are empty. The "ID" test is
                // case-sensitive. Example: with no list columns or required properties and
                // properties "ItemID" and "Title", the result is "Title".
                return _primaryColumn ?? ListColumns.FirstOrDefault() ?? RequiredProperties.FirstOrDefault() ??
                       Properties.FirstOrDefault(prop => !prop.Name.Contains("ID"))?.Name ??
                       Properties.FirstOrDefault()?.Name;
            }
            set
            {
                _primaryColumn = value;
            }
        }

        public List<IntermediateProperty> Properties;

        public List<IntermediateAssociation> Associations;

        public List<string> RequiredProperties;

        public List<string> ListColumns;

        public List<List<XmlValue>> DefaultValues;

        /// <summary>
        /// Maps each CRUDL operation to its default method name, e.g. Read to "Load" and List to
        /// "GetList"; callers can overwrite entries.
        /// </summary>
        public Dictionary<CRUDL, string> Methods;

        public string IDColumn;

        public string ParentObject;

        public SmartObjectDataSource DataSource;

        public int RowsRequired;

        public IntermediateSmartObject()
        {
            Properties = new List<IntermediateProperty>();
            Associations = new List<IntermediateAssociation>();
            RequiredProperties = new List<string>();
            ListColumns = new List<string>();
            DefaultValues = new List<List<XmlValue>>();
            Methods = new Dictionary<CRUDL, string>()
            {
                {CRUDL.Create, "Create" },
                {CRUDL.Read, "Load" },
                {CRUDL.Update, "Save" },
                {CRUDL.Delete, "Delete" },
                {CRUDL.List, "GetList" },
            };
        }
    }

    public class IntermediateAssociation
    {
        public string PropertyName;

        public string AssociatedPropertySystemName;

        public string AssociatedSmartObjectSystemName;

        public AssociationType Type;
    }

    public class IntermediateProperty
    {
        public ExtendObjectProperty ExtendObjectProperty;

        /// <summary>
        /// Name, DisplayName, Description, Type and ExtendType read and write straight through to
        /// ExtendObjectProperty, so replacing that field changes all of them at once.
        /// </summary>
        public string Name
        {
            get
            {
                return ExtendObjectProperty.Name;
            }
            set
            {
                ExtendObjectProperty.Name = value;
            }
        }

        public string DisplayName
        {
            get
            {
                return ExtendObjectProperty.Metadata.DisplayName;
            }
            set
            {
                ExtendObjectProperty.Metadata.DisplayName = value;
            }
        }

        public string Description
        {
            get
            {
                return ExtendObjectProperty.Metadata.Description;
            }
            set
            {
                ExtendObjectProperty.Metadata.Description = value;
            }
        }

        public PropertyDefinitionType Type
        {
            get
            {
                return ExtendObjectProperty.Type;
            }
            set
            {
                ExtendObjectProperty.Type = value;
            }
        }

        public ExtendPropertyType ExtendType
        {
            get
            {
                return ExtendObjectProperty.ExtendType;
            }
            set
            {
                ExtendObjectProperty.ExtendType = value;
            }
        }

        public bool IsSoftRequired;

        public bool IsListColumn;

        public string RelatedLookup;

        public bool showDescriptionInView;

        public IntermediateProperty()
        {
            // Created here so the pass-through properties have an object to work on from the
            // start.
            ExtendObjectProperty = new ExtendObjectProperty();
            RelatedLookup = string.Empty;
        }
    }
}
