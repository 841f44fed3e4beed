using SourceCode.ComponentModel;

namespace SourceCode.Runtime.Services.Forms
{
    /// <summary>
    /// Defines constants used by the Forms services.
    /// </summary>
    public sealed class Constants
    {
        #region Constants

        /// <summary>
        /// Type name and method name used together to look up the license keys table by name.
        /// </summary>
        public const string LICENSE_SERVER_TYPE = "SourceCode.Hosting.Servers.LicenseManagement";
        public const string LICENSE_SERVER_GETLICENSEKEYSTABLEMETHOD = "GetLicenseKeysTable";

        /// <summary>
        /// The name of the Forms runtime services assembly.
        /// </summary>
        public const string ServiceAssemblyName = @"SourceCode.Runtime.Services.Forms";

        /// <summary>
        /// The standard form state name used in previous versions of Forms.
        /// </summary>
        public const string StateBaseNameBackwardsCompatibility = @"Base State";

        /// <summary>
        /// The standard form state name used in the current version of Forms.
        /// </summary>
        public const string StateBaseName = @"_base";

        #region Cache

        /// <summary>
        /// Default sliding expiration in seconds for Cache&lt;T&gt;. It can be overridden by the
        /// PDFormsCacheTimeoutSeconds app setting, and 0 or less means no sliding expiration.
        /// </summary>
        public const int CacheTimeout = 120;

        #endregion Cache

        /// <summary>
        /// Node name specifying the FileDefinition items collection.
        /// </summary>
        public const string FileDefinitionsAtom = @"FileDefinitions";

        #endregion Constants

        /// <summary>
        /// Private constructor because the class only holds constants and is never instantiated.
        /// </summary>
        private Constants() { }

        #region Property References

        /// <summary>
        /// Describes a TypeRef for Version.
        /// </summary>
        internal readonly static PropertyRef VersionPropertyRef = new PropertyRef(new TypeRef("Default", "urn:SourceCode/EnvironmentSettings/Environments", new TypeRef("Environment", "urn:SourceCode/EnvironmentSettings")), "FormsVersion", new TypeRef(DataType.Text), new ValueRef("*"));

        #endregion Property References

        #region SharePoint 2013

        /// <summary>
        /// Names used when working with SharePoint 2013 lists, fields, term sets and content types.
        /// </summary>
        public sealed class SharePoint2013
        {
            #region SharePoint 2013 Constants

            public const string Property = "Property";
            public const string SiteURL = "SiteURL";
            public const string ListId = "ListID";
            public const string ListSiteRootWebUrl = "ListSiteRootwebUrl";
            public const string TermStoreId = "TermStoreId";
            public const string TermSetId = "TermSetId";
            /// <summary>
            /// This string is matched exactly, so changing it breaks lookups against data that
            /// already holds the old name.
            /// </summary>
            public const string LookupDisplayColumnName = "K2_Int_LookupDisplayColumnName";
            public const string GetContentTypesByListIdMethod = "GetContentTypesByListId";
            public const string GetListByIdMethod = "GetListById";

            #endregion SharePoint 2013 Constants

            #region SharePoint 2013 TypeRef

            /// <summary>
            /// Base type references for SharePoint list settings and fields, both in the
            /// urn:SourceCode/SharePoint namespace.
            /// </summary>
            internal readonly static TypeRef ListSettingItemTypeBase = new TypeRef("ListSetting", "urn:SourceCode/SharePoint");
            internal readonly static TypeRef FieldItemTypeBase = new TypeRef("Field", "urn:SourceCode/SharePoint");

            #endregion SharePoint 2013 TypeRef

            private SharePoint2013() { }
        }

        #endregion SharePoint 2013

        #region Child Item Node Constants

        /// <summary>
        /// Defines constants used for nested items
        /// </summary>
        public sealed class NestedItems
        {
            /// <summary>
            /// Node name specifying the Controls collection.
            /// </summary>
            public const string ControlsItem = @"Controls";

            /// <summary>
            /// Node name specifying the Images collection.
            /// </summary>
            public const string ImagesItem = @"Images";

            /// <summary>
            /// Node name specifying the States collection.
            /// </summary>
            public const string StatesItem = @"States";

            /// <summary>
            /// Node name specifying the Rules collection.
            /// </summary>
            public const string RulesItem = @"Rules";

            /// <summary>
            /// Node name specifying the Handlers collection.
            /// </summary>
            public const string HandlersItem = @"Handlers";

            /// <summary>
            /// Node name specifying the Actions collection.
            /// </summary>
            public const string ActionsItem = @"Actions";

            /// <summary>
            /// Node name specifying the Sources collection.
            /// </summary>
            public const string SourcesItem = @"Sources";

            /// <summary>
            /// Node name specifying the Fields collection.
            /// </summary>
            public const string FieldsItem = @"Fields";

            /// <summary>
            /// Node name specifying the Conditions collection.
            /// </summary>
            public const string ConditionsItem = @"Conditions";

            /// <summary>
            /// Node name specifying the Parameters collection.
            /// </summary>
            public const string ParametersItem = @"Parameters";

            /// <summary>
            /// Private constructor because the class only holds constants and is never
            /// instantiated.
            /// </summary>
            private NestedItems() { }
        }
        #endregion

        #region Property Node Constants

        /// <summary>
        /// Defines constants used for validating specified property nodes exist, adding
        /// missing nodes, removing unknown nodes, and for generically accessing various
        /// property nodes within the providers.
        /// </summary>
        public sealed class Properties
        {
            /// <summary>
            /// Node name specifying the DisplayName tag value.
            /// </summary>
            public const string DisplayNameProperty = @"DisplayName";

            /// <summary>
            /// Node name specifying the Name tag value.
            /// </summary>
            public const string NameProperty = @"Name";

            /// <summary>
            /// Node name specifying the ID tag value.
            /// </summary>
            public const string GuidProperty = @"Guid";

            /// <summary>
            /// Node name specifying the Description tag value.
            /// </summary>
            public const string DescriptionProperty = @"Description";

            /// <summary>
            /// Node name specifying the Environment Field DefinitionID tag value.
            /// </summary>
            public const string DefinitionIDProperty = @"DefinitionID";

            /// <summary>
            /// Node name specifying the Environment Field InstanceID tag value.
            /// </summary>
            public const string InstanceIDProperty = @"InstanceID";

            /// <summary>
            /// Node name specifying the Type tag value.
            /// </summary>
            public const string TypeProperty = @"Type";

            /// <summary>
            /// Node name specifying the FontFamily tag value.
            /// </summary>
            public const string FontFamilyProperty = @"FontFamily";

            /// <summary>
            /// Node name specifying the ImageCheckSum
            /// </summary>
            public const string ImageCheckSum = @"ImageCheckSum";

            /// <summary>
            /// Node name specifying the FullName tag value.
            /// </summary>
            public const string FullNameProperty = @"FullName";

            /// <summary>
            /// Node name specifying the Group tag value.
            /// </summary>
            public const string GroupProperty = @"Group";

            /// <summary>
            /// Node name specifying the ActionType tag value.
            /// </summary>
            public const string ActionTypeProperty = @"ActionType";

            /// <summary>
            /// Node name specifying the Method tag value.
            /// </summary>
            public const string MethodProperty = @"Method";

            /// <summary>
            /// Node name specifying the SourceType tag value.
            /// </summary>
            public const string SourceTypeProperty = @"SourceType";

            /// <summary>
            /// Node name specifying the HandlerType tag value.
            /// </summary>
            public const string HandlerTypeProperty = @"HandlerType";

            /// <summary>
            /// Node name specifying the IsDefault tag value.
            /// </summary>
            public const string IsDefaultProperty = @"IsDefault";

            /// <summary>
            /// Node name specifying the IsBase tag value.
            /// </summary>
            public const string IsBaseProperty = @"IsBase";

            /// <summary>
            /// Node name specifying the View Layout tag value.
            /// </summary>
            public const string LayoutProperty = @"Layout";

            /// <summary>
            /// Node name specifying the ValidationPattern Example tag value.
            /// </summary>
            public const string ExampleProperty = @"Example";

            /// <summary>
            /// Node name specifying the ValidationPattern Message tag value.
            /// </summary>
            public const string MessageProperty = @"Message";

            /// <summary>
            /// Node name specifying the ValidationPattern Pattern tag value.
            /// </summary>
            public const string PatternProperty = @"Pattern";

            /// <summary>
            /// Node name specifying the ValidationPattern Flags tag value.
            /// </summary>
            public const string FlagsProperty = @"Flags";

            /// <summary>
            /// Private constructor because the class only holds constants and is never
            /// instantiated.
            /// </summary>
            private Properties() { }
        }

        #endregion

        /// <summary>
        /// Node names for the image XML: a root node that contains a collection node, which in turn
        /// contains item nodes.
        /// </summary>
        public sealed class Images
        {
            internal const string ROOT_NODE_NAME = "FormImage";
            internal const string COLLECTION_NODE_NAME = "Images";
            internal const string ITEM_NODE_NAME = "Image";
            private Images() { }
        }

        #region Forms Type Constants

        /// <summary>
        /// Type references that identify each kind of form item. Name and namespace together form
        /// the match key, so the exact strings matter, including the space in "Style Profile".
        /// </summary>
        public sealed class BaseTypes
        {
            private BaseTypes() { }

            internal readonly static TypeRef FormBaseType = new TypeRef("Form", @"urn:SourceCode/SmartForms");
            internal readonly static TypeRef ViewBaseType = new TypeRef("View", @"urn:SourceCode/SmartForms");
            internal readonly static TypeRef ThemeBaseType = new TypeRef("Theme", @"urn:SourceCode/SmartForms");
            internal readonly static TypeRef ControlBaseType = new TypeRef("Control", @"urn:SourceCode/SmartForms");
            internal readonly static TypeRef FontBaseType = new TypeRef("Font", @"urn:SourceCode/SmartForms");
            internal readonly static TypeRef ImageBaseType = new TypeRef("Image", @"urn:SourceCode/SmartForms");
            internal readonly static TypeRef StyleProfileBaseType = new TypeRef("Style Profile", @"urn:SourceCode/SmartForms");
            internal readonly static TypeRef ValidationPatternBaseType = new TypeRef("ValidationPattern", @"urn:SourceCode/SmartForms");
            internal readonly static TypeRef StateBaseType = new TypeRef("State", @"urn:SourceCode/SmartForms");
            internal readonly static TypeRef RuleBaseType = new TypeRef("Rule", @"urn:SourceCode/SmartForms");
            internal readonly static TypeRef HandlerBaseType = new TypeRef("Handler", @"urn:SourceCode/SmartForms");
            internal readonly static TypeRef ActionBaseType = new TypeRef("Action", @"urn:SourceCode/SmartForms");
            internal readonly static TypeRef SourceBaseType = new TypeRef("Source", @"urn:SourceCode/SmartForms");
            internal readonly static TypeRef ProcessBaseType = new TypeRef("Process", @"urn:SourceCode/Workflow");
            /// <summary>
            /// A workflow type whose parent type is Process, unlike the other base types, which
            /// have no parent.
            /// </summary>
            internal readonly static TypeRef WebWorkflowProcessBaseType = new TypeRef("Workflow", @"urn:SourceCode/Workflow", new TypeRef("Process", @"urn:SourceCode/Workflow"));
            internal readonly static TypeRef FieldBaseType = new TypeRef("Field", @"urn:SourceCode/SmartForms");
            internal readonly static TypeRef ConditionBaseType = new TypeRef("Condition", @"urn:SourceCode/SmartForms");
            internal readonly static TypeRef ParameterBaseType = new TypeRef("Parameter", @"urn:SourceCode/SmartForms");
        }
        #endregion

        #region Unknown Constants

        /// <summary>
        /// Defines constants used for adding unknown items into the file system. These
        /// items are created when writes are performed against a file and there is no
        /// corresponding item.
        /// </summary>
        public sealed class UnknownItems
        {
            /// <summary>
            /// The name of an unknown Environment Field.
            /// </summary>
            public const string EnvironmentFieldName = @"UnknownEnvironmentField";

            /// <summary>
            /// The name of an unknown Font.
            /// </summary>
            public const string FontName = @"UnknownFont";

            /// <summary>
            /// The name of an unknown Form.
            /// </summary>
            public const string FormName = @"UnknownForm";

            /// <summary>
            /// The name of an unknown Image.
            /// </summary>
            public const string ImageName = @"UnknownImage";

            /// <summary>
            /// The name of an unknown Style Profile.
            /// </summary>
            public const string StyleProfileName = @"UnknownStyleProfile";

            /// <summary>
            /// The name of an unknown SmartObject.
            /// </summary>
            public const string SmartObjectName = @"UnknownSmartObject";

            /// <summary>
            /// The name of an unknown Validation Pattern.
            /// </summary>
            public const string ValidationPatternName = @"UnknownValidationPattern";

            /// <summary>
            /// The name of an unknown View.
            /// </summary>
            public const string ViewName = @"UnknownView";

            /// <summary>
            /// Private constructor because the class only holds constants and is never
            /// instantiated.
            /// </summary>
            private UnknownItems() { }
        }
        #endregion
    }
}
