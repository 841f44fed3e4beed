/*
 * Declares the shared contracts and values of a model of items: a chain of item interfaces runs
 * from IModelItem (id, kind, owning model, parent) through INamedItem and ITypedItem to IFileItem
 * and IModel, next to sets, change and changeset tracking, XML serialization, and validation,
 * comparison, deployment and packaging hooks. Most service hooks take one context object that
 * hands back the model, the item and an IQueryContext for further lookups; since those hooks
 * return void, they answer through the context's Result or Results. Constants groups URN
 * namespaces and item-type strings by area. The enums give kinds, options and statuses, many with
 * alias names sharing one value. Nothing here has a method body, so all behaviour lives in
 * implementing types.
 */
namespace SourceCode.ComponentModel {
    using System.ComponentModel;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System;
    using System.IO;
    using System.Collections;
    using System.Reflection;
    using System.Runtime.Serialization;
    using System.Security.Cryptography.X509Certificates;
    using System.Xml;
    
    
    /// <summary>
    /// Returns the reference as the base type TypedItemRefBase, while the generic form below
    /// returns a narrower type; a class implementing both must implement at least one GetReference
    /// explicitly, because C# cannot overload a parameterless method on its return type alone.
    /// </summary>
    public interface IReferableItem {
        TypedItemRefBase GetReference();
    }
    
    /// <summary>
    /// The constraint admits TypedItemRefBase itself or any type derived from it; IModel uses this
    /// with ModelReference, which therefore has to derive from TypedItemRefBase.
    /// </summary>
    public interface IReferableItem<T>
        where T : TypedItemRefBase {
        T GetReference();
    }
    
    /// <summary>
    /// The interface list repeats everything INamedItem already brings in, so the only new member
    /// is the settable Namespace; GetModelItemsByName on IModel is constrained to this interface
    /// because it filters by a namespace as well as a name.
    /// </summary>
    public interface ITypedItem : SourceCode.ComponentModel.INamedItem, SourceCode.ComponentModel.IModelItem, System.Runtime.Serialization.ISerializable, System.ComponentModel.INotifyPropertyChanged, SourceCode.ComponentModel.IVisitable, System.IDisposable {
        string Namespace {
            get;
            set;
        }
    }
    namespace Support {
        using SourceCode.ComponentModel.Services;
        
        
        /// <summary>
        /// IsSupported returns void, so an implementer can report only through the context it is
        /// given, for example by setting the context's Result.
        /// </summary>
        public interface ISupportProductPlatform {
            void IsSupported(SourceCode.ComponentModel.Support.IProductPlatformContext context);
        }
        
        /// <summary>
        /// Listing IContext again adds nothing beyond what IModelContext already derives from, so
        /// this context carries Model, Item and QueryContext besides Result; GetHostVersion returns
        /// a System.Version, which compares field by field (major, minor, build, revision) and so
        /// orders "4.10" after "4.9".
        /// </summary>
        public interface IProductPlatformContext : SourceCode.ComponentModel.Services.IModelContext, SourceCode.ComponentModel.Services.IContext {
            ProductPlatformResult Result {
                get;
                set;
            }
            
            System.Version GetHostVersion();
        }
        
        /// <summary>
        /// Values run 0 to 4, and Cloud is a second name for 3; because two names share 3,
        /// Enum.ToString or Enum.GetName on that value may give either name, so checks should
        /// compare values rather than printed text.
        /// </summary>
        public enum ProductPlatform {
            
            Belbera = 0,
            
            Appit = 1,
            
            K2Five = 2,
            
            K2Cloud = 3,

            /// <summary>
            /// An alias adds no new value: (int)Cloud is 3, and a switch cannot hold case labels
            /// for both Cloud and the member it aliases.
            /// </summary>
            Cloud = K2Cloud,
            // The names the forms runtime service (part 251) gives, each with its own value.
            Net40 = 4,
        }
        
        /// <summary>
        /// Supported is 0, so a zero-initialized field or default(ProductPlatformResultStatus)
        /// reads as Supported until something sets another value.
        /// </summary>
        public enum ProductPlatformResultStatus {
            
            Supported = 0,
            
            NotSupported = 1,

            /// <summary>
            /// Incompatible is the same value as NotSupported, so one case label in a switch covers
            /// both names, and a second label for the other name fails to compile.
            /// </summary>
            Incompatible = NotSupported,

            /// <summary>
            /// The item runs, but the platform warns of it.
            /// </summary>
            Warning = 2,

            Failure = 3,
        }
    }
    
    namespace Collections {
        
        /// <summary>
        /// A non-generic IList of model items that is itself a named model item, so a set has an
        /// Id, a parent and a name like any member; besides INotifyCollectionChanged's
        /// CollectionChanged it adds a CollectionChanging event of the same handler type, and a
        /// Move by index.
        /// </summary>
        public interface IModelItemSet : SourceCode.ComponentModel.INamedItem, SourceCode.ComponentModel.IModelItem, System.Runtime.Serialization.ISerializable, System.ComponentModel.INotifyPropertyChanged, SourceCode.ComponentModel.IVisitable, System.IDisposable, System.Collections.IList, System.Collections.ICollection, System.Collections.IEnumerable, System.Collections.Specialized.INotifyCollectionChanged {
            
            /// <summary>
            /// Move takes two positions rather than an item; IChangeEvents.ItemMoved and
            /// IChangeManagerService.ListItemMoved carry the same oldIndex and newIndex pair and no
            /// item.
            /// </summary>
            void Move(int oldIndex, int newIndex);
            
            event System.Collections.Specialized.NotifyCollectionChangedEventHandler CollectionChanging;
        }
    }
    
    namespace Design {
        
        /// <summary>
        /// Insert is 0, so default(ChangeType) reads as an insertion (and as Create), not as None,
        /// which is 8; code that wants "no change" as a starting value has to set None explicitly.
        /// </summary>
        public enum ChangeType {
            
            Insert = 0,
            
            Remove = 1,
            
            Replace = 2,
            
            Move = 3,
            
            PropertyChange = 4,
            
            Clear = 5,
            
            /// <summary>
            /// FileContent is the kind of change reported separately for an IFileItem, the only
            /// callback in IChangeEvents that takes a file item rather than a set or a named item.
            /// </summary>
            FileContent = 6,
            
            Formatting = 7,
            // The names the web designer runtime service (part 136) gives these changes, and two of
            // its own.
            Create = Insert,
            /// <summary>
            /// ItemDelete, ArrayElementChange and ArrayElementMove share the values 1, 2 and 3 with
            /// Remove, Replace and Move, so a switch can name only one member of each pair, and
            /// ToString of those values may print either name.
            /// </summary>
            ItemDelete = Remove,
            ArrayElementChange = Replace,
            ArrayElementMove = Move,
            /// <summary>
            /// None and NestedItemDelete take the new values 8 and 9 after Formatting's 7, so
            /// unlike the aliases above they are distinct from every earlier member.
            /// </summary>
            None = 8,
            NestedItemDelete = 9,
            // The name the forms runtime service (part 251) gives a property change.
            PropertyChanged = PropertyChange,
        }
        
        /// <summary>
        /// One callback for each kind of edit: a property change on an item; insert, remove, move,
        /// replace and clear on an IModelItemSet; and a file content update. List callbacks pass
        /// the set and the index, ItemMoved passes only the two indexes, and Cleared passes only
        /// the set.
        /// </summary>
        public interface IChangeEvents {
            /// <summary>
            /// Old and new values are typed object, so value types arrive boxed and either argument
            /// can be null.
            /// </summary>
            void PropertyChanged(SourceCode.ComponentModel.INamedItem item, string propertyName, object oldValue, object newValue);
            void ItemAdded(SourceCode.ComponentModel.Collections.IModelItemSet list, SourceCode.ComponentModel.INamedItem itemAdded, int index);
            void ItemRemoved(SourceCode.ComponentModel.Collections.IModelItemSet list, SourceCode.ComponentModel.INamedItem itemRemoved, int index);
            void ItemMoved(SourceCode.ComponentModel.Collections.IModelItemSet list, int oldIndex, int newIndex);
            void ItemReplaced(SourceCode.ComponentModel.Collections.IModelItemSet list, SourceCode.ComponentModel.INamedItem oldItem, SourceCode.ComponentModel.INamedItem newItem, int index);
            void Cleared(SourceCode.ComponentModel.Collections.IModelItemSet list);
            void FileContentUpdated(SourceCode.ComponentModel.IFileItem item);
        }
        
        /// <summary>
        /// Each reporting method matches one IChangeEvents callback with the same argument list
        /// (ItemPropertyChanged to PropertyChanged, ListItemAdded to ItemAdded, ListCleared to
        /// Cleared, FileContentChanged to FileContentUpdated), and Subscribe and Unsubscribe take
        /// IChangeEvents receivers; IModel implements IChangeEvents, so a model itself can be
        /// passed to Subscribe.
        /// </summary>
        public interface IChangeManagerService : System.IDisposable {
            void Subscribe(SourceCode.ComponentModel.Design.IChangeEvents subscriber);
            void Unsubscribe(SourceCode.ComponentModel.Design.IChangeEvents subscriber);
            void ItemPropertyChanged(SourceCode.ComponentModel.INamedItem item, string propertyName, object oldValue, object newValue);
            void ListItemAdded(SourceCode.ComponentModel.Collections.IModelItemSet list, SourceCode.ComponentModel.INamedItem itemAdded, int index);
            void ListItemRemoved(SourceCode.ComponentModel.Collections.IModelItemSet list, SourceCode.ComponentModel.INamedItem itemRemoved, int index);
            void ListItemMoved(SourceCode.ComponentModel.Collections.IModelItemSet list, int oldIndex, int newIndex);
            void ItemReplaced(SourceCode.ComponentModel.Collections.IModelItemSet list, SourceCode.ComponentModel.INamedItem oldItem, SourceCode.ComponentModel.INamedItem newItem, int index);
            void ListCleared(SourceCode.ComponentModel.Collections.IModelItemSet list);
            void FileContentChanged(SourceCode.ComponentModel.IFileItem item);
        }
        
        /// <summary>
        /// Both callbacks receive the service as well as the changeset, so one subscriber
        /// registered with several services can tell which one raised the call.
        /// </summary>
        public interface IChangesetEvents {
            void CommitChangeset(SourceCode.ComponentModel.Design.IChangesetManagerService service, SourceCode.ComponentModel.Design.IModelChangeset changeset);
            void RevertChangeset(SourceCode.ComponentModel.Design.IChangesetManagerService service, SourceCode.ComponentModel.Design.IModelChangeset changeset);
        }
        
        /// <summary>
        /// Changesets are numbered by uint versions, with LatestVersion and CurrentVersion read
        /// separately; Apply and Revert each take a target version and return the changesets
        /// concerned as a collection. Enumerating the service itself yields single IModelChange
        /// items rather than changesets, and as an IServiceProvider it also answers GetService by
        /// type.
        /// </summary>
        public interface IChangesetManagerService : System.IServiceProvider, System.IDisposable, System.Collections.Generic.IEnumerable<SourceCode.ComponentModel.Design.IModelChange>, System.Collections.IEnumerable {
            void Subscribe(SourceCode.ComponentModel.Design.IChangesetEvents subscriber);
            void Unsubscribe(SourceCode.ComponentModel.Design.IChangesetEvents subscriber);
            /// <summary>
            /// Save and Load take a bare Stream, the same shape as IModelChange.Save/Load and
            /// IValidationResults.Save/Load.
            /// </summary>
            void Save(System.IO.Stream stream);
            void Load(System.IO.Stream stream);
            /// <summary>
            /// Create takes a description string, while the returned IModelChangeset exposes a
            /// Name; committing exists both here, taking the changeset, and as IModelChangeset's
            /// own parameterless Commit, read back through its Committed property.
            /// </summary>
            SourceCode.ComponentModel.Design.IModelChangeset Create(string description);
            void Commit(SourceCode.ComponentModel.Design.IModelChangeset changeset);
            System.Collections.Generic.ICollection<SourceCode.ComponentModel.Design.IModelChangeset> Apply(uint toVersion);
            System.Collections.Generic.ICollection<SourceCode.ComponentModel.Design.IModelChangeset> Revert(uint toVersion);
            /// <summary>
            /// GetChangesets has a from-only and a from-to overload; GetChanges filters by a uint
            /// item id, the same type as IModelItem.Id and IModelChange.TargetItemId, again with an
            /// optional version range.
            /// </summary>
            System.Collections.Generic.ICollection<SourceCode.ComponentModel.Design.IModelChangeset> GetChangesets(uint fromVersion);
            System.Collections.Generic.ICollection<SourceCode.ComponentModel.Design.IModelChangeset> GetChangesets(uint fromVersion, uint toVersion);
            System.Collections.Generic.ICollection<SourceCode.ComponentModel.Design.IModelChange> GetChanges(uint itemId);
            System.Collections.Generic.ICollection<SourceCode.ComponentModel.Design.IModelChange> GetChanges(uint itemId, uint fromVersion, uint toVersion);
            /// <summary>
            /// Import answers through both its bool result and an out array of InstructionResult;
            /// being an out parameter, the array must be assigned on every normal return, including
            /// when the result is false.
            /// </summary>
            bool Import(System.Collections.Generic.IEnumerable<SourceCode.ComponentModel.Design.IModelChangeset> changesets, out InstructionResult[] status);
            
            uint LatestVersion { get; }
            
            uint CurrentVersion { get; }
        }
        
        /// <summary>
        /// Execute gets only an IServiceProvider, so any service it uses has to be fetched by type
        /// through GetService, and its object result has to be cast by the caller.
        /// </summary>
        public interface IInstruction : System.Runtime.Serialization.ISerializable {
            object Execute(System.IServiceProvider provider);
        }
        
        /// <summary>
        /// One change aimed at a single item, identified by TargetItemId rather than by an object
        /// reference; Apply and Revert each take the model to act on and report through an
        /// InstructionResult, and Type gives the ChangeType.
        /// </summary>
        public interface IModelChange : System.Runtime.Serialization.ISerializable, System.IDisposable {
            
            uint TargetItemId { get; }
            
            InstructionResult Apply(SourceCode.ComponentModel.IModel model);
            
            InstructionResult Revert(SourceCode.ComponentModel.IModel model);
            
            SourceCode.ComponentModel.Design.ChangeType Type { get; }
            
            void Save(System.IO.Stream stream);
            
            void Load(System.IO.Stream stream);
        }
        
        /// <summary>
        /// An ordered IList of IModelChange, so the order of changes is visible by index; the
        /// repeated ICollection and IEnumerable entries add nothing beyond what IList brings. Apply
        /// and Revert take the model, as IModelChange's do.
        /// </summary>
        public interface IModelChangeset : System.Runtime.Serialization.ISerializable, System.IDisposable, System.Collections.Generic.IList<SourceCode.ComponentModel.Design.IModelChange>, System.Collections.Generic.ICollection<SourceCode.ComponentModel.Design.IModelChange>, System.Collections.Generic.IEnumerable<SourceCode.ComponentModel.Design.IModelChange>, System.Collections.IEnumerable {
            
            string Name { get; }
            
            bool Committed { get; }
            
            /// <summary>
            /// Status uses Design.ResultStatus, whose zero value is None, so an unset status reads
            /// as None.
            /// </summary>
            SourceCode.ComponentModel.Design.ResultStatus Status { get; }
            
            /// <summary>
            /// Merge takes another changeset of the same interface, and IsEmpty sits beside the
            /// list's own Count.
            /// </summary>
            void Merge(SourceCode.ComponentModel.Design.IModelChangeset changeset);
            
            bool IsEmpty { get; }
            
            void Commit();
            
            InstructionResult Apply(SourceCode.ComponentModel.IModel model);
            
            InstructionResult Revert(SourceCode.ComponentModel.IModel model);
        }
        
        /// <summary>
        /// The callbacks that IModelProperties.Subscribe registers; keys and values are plain
        /// strings, and a removal passes only the key.
        /// </summary>
        public interface IModelPropertyChangeEvents {
            void ModelPropertyAdded(string key, string value);
            void ModelPropertyRemoved(string key);
            void ModelPropertySet(string key, string value);
        }
        
        /// <summary>
        /// None is 0 and the default; unlike DeploymentResultStatus, where Failed and Error are one
        /// value, here Failed (2) and Error (3) are distinct and can be told apart.
        /// </summary>
        public enum ResultStatus {
            
            None = 0,
            
            Success = 1,
            
            Failed = 2,
            
            Error = 3,
        }
    }
    
    namespace Serialization {
        
        /// <summary>
        /// Two Deserialize overloads: one returns a new INamedItem read from the reader, the other
        /// reads into an item passed in. Version is an int, and every SerializationVersions value
        /// fits in it.
        /// </summary>
        public interface IXmlDeserializer {
            SourceCode.ComponentModel.INamedItem Deserialize(System.Xml.XmlReader reader);
            
            void Deserialize(System.Xml.XmlReader reader, SourceCode.ComponentModel.INamedItem item);
            
            int Version { get; }
        }
        
        /// <summary>
        /// The writing side of IXmlDeserializer; it too exposes an int Version beside its
        /// Serialize.
        /// </summary>
        public interface IXmlSerializer {
            void Serialize(System.Xml.XmlWriter writer, SourceCode.ComponentModel.INamedItem item);
            
            int Version { get; }
        }
        
        /// <summary>
        /// Beta2, Beta2TR and Beta2TR2 all share 3 and the value 2 has no name, so ToString of 3
        /// may print any of the three. Latest is the literal 9, equal to RTM_4612 but not defined
        /// from it, so a new version needs both the next number (10) and a change to Latest.
        /// </summary>
        public enum SerializationVersions {
            
            Reserved = 0,
            
            Beta1 = 1,
            
            Beta2 = 3,
            
            Beta2TR = 3,
            
            Beta2TR2 = 3,
            
            RCInternal1 = 4,
            
            RCInternal2 = 5,
            
            RCInternal3 = 6,
            
            RTM = 7,
            
            RTM_469 = 8,
            
            RTM_4612 = 9,
            
            /// <summary>
            /// Because Latest repeats 9 rather than naming RTM_4612, the two stay equal only while
            /// both literals are kept in step.
            /// </summary>
            Latest = 9,
        }
    }
    
    /// <summary>
    /// Name is settable while UniqueName has only a getter, so this interface offers no way to
    /// assign a unique name directly.
    /// </summary>
    public interface INamedItem : SourceCode.ComponentModel.IModelItem, System.Runtime.Serialization.ISerializable, System.ComponentModel.INotifyPropertyChanged, SourceCode.ComponentModel.IVisitable, System.IDisposable {
        string Name {
            get;
            set;
        }
        
        string UniqueName {
            get;
        }
    }
    
    /// <summary>
    /// Exposes an existing connection and an IsConnected flag, both read-only; the interface has no
    /// member that opens or closes the connection.
    /// </summary>
    public interface IHostServerConnectionService {
        SourceCode.Hosting.Client.BaseAPI.BaseAPIConnection BaseAPIConnection {
            get;
        }
        
        bool IsConnected {
            get;
        }
    }
    
    /// <summary>
    /// Every member in these nested classes is a const string, and C# copies const values into each
    /// assembly that uses them at compile time, so changing one takes effect elsewhere only after
    /// those assemblies are rebuilt. Namespaces are URNs built as a base plus a path segment; item
    /// types are short names, some with spaces.
    /// </summary>
    public static class Constants {
        
        public const string ComponentModelNamespace = "urn:SourceCode/ComponentModel";
        
        public const string VariableNamespace = "urn:SourceCode/ModelVariables";
        
        /// <summary>
        /// These strings equal the member names INamedItem.Name and ITypedItem.Namespace, so they
        /// can stand where a property name is needed, such as in a PropertyChangedEventArgs.
        /// </summary>
        public const string NamePropertyName = "Name";
        
        public const string NamespacePropertyName = "Namespace";
        
        public const string DisplayNamePropertyName = "DisplayName";
        
        /// <summary>
        /// The value is the upper-case "GUID", not the member name casing "Guid"; string comparison
        /// with == is ordinal and case-sensitive.
        /// </summary>
        public const string GuidPropertyName = "GUID";
        
        public const string DescriptionPropertyName = "Description";
        
        public const string IDPropertyName = "ID";
        
        public const string ParentCategoryPropertyName = "ParentCategory";
        
        public const string InternalNamePropertyName = "InternalName";
        
        /// <summary>
        /// "urn:SourceCode/Category" is a prefix of "urn:SourceCode/Categories", so a StartsWith
        /// test on CategoryBaseNamespace also matches CategoriesNamespace, while an exact
        /// comparison tells them apart.
        /// </summary>
        public static class Categories {
            
            public const string CategoryBaseNamespace = "urn:SourceCode/Category";
            
            public const string CategoriesNamespace = "urn:SourceCode/Categories";
            
            public const string CategoryItemType = "Category";
        }
        
        /// <summary>
        /// CustomEventsNamespace is the base namespace plus "/Events", so a prefix test on the base
        /// matches both.
        /// </summary>
        public static class CustomEvents {
            
            public const string CustomEventsBaseNamespace = "urn:SourceCode/EventBus";
            
            public const string CustomEventsNamespace = "urn:SourceCode/EventBus/Events";
            
            public const string CustomEventItemType = "Event";
        }

        /// <summary>
        /// The field and environment namespaces are the base plus "/Fields" and "/Environments".
        /// The base item types below are display-style strings with spaces and mixed case, and
        /// ordinal comparison would not match them in another casing. The last four constants are
        /// key strings equal to their own member names.
        /// </summary>
        public static class Environment {
            
            public const string EnvironmentSettingsBaseNamespace = "urn:SourceCode/EnvironmentSettings";

            public const string EnvironmentFieldNamespace = "urn:SourceCode/EnvironmentSettings/Fields";
            
            public const string EnvironmentFieldBaseItemType = "Field";
            
            public const string EnvironmentNamespace = "urn:SourceCode/EnvironmentSettings/Environments";

            public const string EnvironmentBaseItemType = "Environment";

            /// <summary>
            /// The item type "Category Server" here differs from Categories.CategoryItemType, which
            /// is the bare "Category".
            /// </summary>
            public const string CategoryBaseItemType = "Category Server";

            public const string MailBaseItemType = "Mail Server";

            public const string FormsBaseItemType = "SmartForms Server";

            public const string WorkflowManagementBaseItemType = "Workflow Management Server";

            public const string WorkflowServerBaseItemType = "Workflow Server";

            public const string SPSiteUrlBaseItemType = "SharePoint Site URL";

            public const string ServiceObjectBaseItemType = "ServiceObject Server";

            public const string SmoServerBaseItemType = "SmartObject Server";

            public const string ExchangeBaseItemType = "Exchange Server";

            public const string SPRecordsBaseItemType = "SharePoint Records Center";

            public const string CRMBaseItemType = "CRM Server";

            public const string FormsRuntimeUrlBaseItemType = "SmartForms Runtime URL";

            public const string FormsRuntimeSSLUrlBaseItemType = "SmartForms Runtime SSL";
            
            public const string FormsDesignerUrlBaseItemType = "SmartForms Designer URL";

            public const string WebServiceUrlBaseItemType = "Web Service URL";

            public const string WebServiceSSLUrlBaseItemType = "Web Service SSL";

            public const string MiscBaseItemType = "Miscellaneous Field";

            /// <summary>
            /// DefaultEnvironment is the plain word "Default", not a URN like the namespaces above.
            /// </summary>
            public const string DefaultEnvironment = "Default";

            public const string CoreVersion = "CoreVersion";
            
            public const string FormsVersion = "FormsVersion";
            
            public const string SharePointVersion = "SharePointVersion";

            public const string Platform = "Platform";
        }
        
        /// <summary>
        /// WorkflowFilesNamespace here has the same text as Workflows.WorkflowFilesNamespace, and
        /// FileItemType and AssemblyItemType match Workflows.WorkflowFileItemType and
        /// WorkflowAssemblyItemType; they are separate constants, so editing one leaves the other
        /// unchanged.
        /// </summary>
        public static class Files {
            
            public const string FilesBaseNamespace = "urn:SourceCode/Files";
            
            public const string FileNamespace = "urn:SourceCode/Files/File";
            
            public const string AssemblyNamespace = "urn:SourceCode/Files/Assembly";
            
            /// <summary>
            /// "urn:SourceCode/Files/Workflow" is a prefix of the assembly namespace below it, and
            /// "urn:SourceCode/Files" is a prefix of all four, so prefix tests match more than one
            /// constant.
            /// </summary>
            public const string WorkflowFilesNamespace = "urn:SourceCode/Files/Workflow";
            
            public const string WorkflowAssemblyNamespace = "urn:SourceCode/Files/Workflow/Assembly";
            
            public const string FileItemType = "File";
            
            public const string AssemblyItemType = "Assembly";
        }
        
        /// <summary>
        /// Eight kinds here have both a namespace (base plus "/Kind") and an item type; the other
        /// eight item types, from State to Parameter, have no namespace constant in this class. The
        /// style profile namespace segment is "StyleProfile", while its item type is "Style
        /// Profile" with a space.
        /// </summary>
        public static class Forms {
            
            public const string FormsBaseNamespace = "urn:SourceCode/SmartForms";
            
            public const string ViewNamespace = "urn:SourceCode/SmartForms/View";
            
            public const string FormNamespace = "urn:SourceCode/SmartForms/Form";
            
            public const string ControlNamespace = "urn:SourceCode/SmartForms/Control";
            
            public const string ImageNamespace = "urn:SourceCode/SmartForms/Image";
            
            public const string ThemeNamespace = "urn:SourceCode/SmartForms/Theme";
            
            public const string FontNamespace = "urn:SourceCode/SmartForms/Font";
            
            public const string ValidationPatternNamespace = "urn:SourceCode/SmartForms/ValidationPattern";
            
            public const string StyleProfileNamespace = "urn:SourceCode/SmartForms/StyleProfile";
            
            public const string ViewItemType = "View";
            
            public const string FormItemType = "Form";
            
            public const string ControlItemType = "Control";
            
            public const string ImageItemType = "Image";
            
            public const string ThemeItemType = "Theme";
            
            public const string FontItemType = "Font";
            
            public const string ValidationPatternItemType = "ValidationPattern";
            
            public const string StateItemType = "State";
            
            public const string RuleItemType = "Rule";
            
            public const string HandlerItemType = "Handler";
            
            public const string ActionItemType = "Action";
            
            public const string SourceItemType = "Source";
            
            /// <summary>
            /// "Field" is also the value of Environment.EnvironmentFieldBaseItemType and of a field
            /// item type in another class below, so an item-type string alone does not show which
            /// class it came from.
            /// </summary>
            public const string FieldItemType = "Field";
            
            public const string ConditionItemType = "Condition";
            
            public const string ParameterItemType = "Parameter";
            
            public const string StyleProfileItemType = "Style Profile";
        }
        
        /// <summary>
        /// IdentitiesBaseItemType is the plural "Identities", while IdentityItemType is the
        /// singular "Identity"; the three kind namespaces are the base plus a plural segment.
        /// </summary>
        public static class Identities {
            
            public const string IdentitiesBaseNamespace = "urn:SourceCode/Identities";
            
            public const string RoleNamespace = "urn:SourceCode/Identities/Roles";
            
            public const string UserNamespace = "urn:SourceCode/Identities/Users";
            
            public const string GroupNamespace = "urn:SourceCode/Identities/Groups";
            
            public const string IdentityItemType = "Identity";
            
            public const string RoleItemType = "Role";
            
            public const string UserItemType = "User";
            
            public const string GroupItemType = "Group";
            
            public const string IdentitiesBaseItemType = "Identities";
        }
        
        /// <summary>
        /// The items namespace is the base namespace plus "/Items", though it is declared first.
        /// The service instance name is a dotted type-style name rather than a URN, and "Field"
        /// recurs among other classes' item types.
        /// </summary>
        public static class SharePoint {
            
            public const string SharePointItemsNamespace = "urn:SourceCode/SharePoint/Items";
            
            public const string SharePointItemsType = "Item";
            
            public const string SharePointServerItemType = "Server";
            
            public const string SharePointBaseNamespace = "urn:SourceCode/SharePoint";
            
            public const string SharePointBaseItemType = "SharePoint";
            
            public const string SharePointListItemType = "List";
            
            public const string SharePointDocLibItemType = "DocLib";
            
            public const string SharePointListSettingsItemType = "ListSetting";
            
            public const string SharePointGeneralSettingsItemType = "GeneralSetting";
            
            public const string SharePointEventSettingsItemType = "EventSetting";
            
            public const string SharePointWorkflowSettingsItemType = "WorkflowSetting";
            
            public const string SharePointWorkflowEventItemType = "WorkflowEvent";
            
            public const string SharePointEventReceiverItemType = "EventReceiver";
            
            public const string SharePointSiteItemType = "Site";
            
            public const string SharePointFieldItemType = "Field";
            
            public const string SharePointWorkflowEventConditionalStartRuleItemType = "ConditionalStartRule";
            
            public const string SharePointWorkflowEventConditionalStartRuleFilterItemType = "Filter";
            
            public const string SharePointWorkflowEventConditionalStartRuleFilterGroupItemType = "FilterGroup";
            
            public const string SharePointServiceInstanceName = "SourceCode.SmartObjects.Services.SharePoint.SharePointService";
            
            public const string WebhookSubscriptionItemType = "WebhookSubscription";
        }
        
        /// <summary>
        /// Each namespace is the base plus a segment, and the association namespace ends in
        /// "/Association" while its item type is "SmartObject Association"; two item types here
        /// contain spaces.
        /// </summary>
        public static class SmartObjects {
            
            public const string SmartObjectsBaseNamespace = "urn:SourceCode/SmartObjects";
            
            public const string SmartObjectNamespace = "urn:SourceCode/SmartObjects/SmartObject";
            
            public const string ServiceInstanceNamespace = "urn:SourceCode/SmartObjects/ServiceInstance";
            
            public const string ServiceNamespace = "urn:SourceCode/SmartObjects/Service";
            
            public const string ServiceObjectNamespace = "urn:SourceCode/SmartObjects/ServiceObject";

            public const string SmartObjectAssociationNamespace = "urn:SourceCode/SmartObjects/Association";
            
            public const string SmartObjectDataNamespace = "urn:SourceCode/SmartObjects/SmartObjectData";
            
            public const string SmartObjectDataRowNamespace = "urn:SourceCode/SmartObjects/SmartObjectDataRow";
            
            public const string AssociationItemType = "SmartObject Association";
            
            public const string ServiceInstanceItemType = "Service Instance";

            public const string SmartObjectItemType = "SmartObject";

            public const string ServiceItemType = "Service";

            public const string PropertiesItemType = "Properties";

            public const string MethodsItemType = "Methods";

            public const string SmartObjectDataItemType = "SmartObjectData";

            public const string ServiceObjectItemType = "ServiceObject";
            
            public const string SmartObjectDataRowItemType = "SmartObjectDataRow";
        }
        
        /// <summary>
        /// A fixed name, distinct from every item type and namespace in Constants.
        /// </summary>
        public static class UnknownItems {
            
            public const string SmartObjectName = "UnknownSmartObject";
        }
        
        /// <summary>
        /// "urn:SourceCode/Workflow" is a prefix of "urn:SourceCode/Workflows" and of the wizard
        /// base namespace, so a StartsWith test on WorkflowBaseNamespace matches all of them, while
        /// WebWorkflowNamespace sits under neither.
        /// </summary>
        public static class Workflows {

            public const string WorkflowBaseNamespace = "urn:SourceCode/Workflow";

            public const string WorkflowNamespace = "urn:SourceCode/Workflows";

            public const string WebWorkflowNamespace = "urn:SourceCode/WebWorkflows";

            public const string WorkflowFilesNamespace = "urn:SourceCode/Files/Workflow";

            public const string WorkflowFileItemType = "File";

            public const string WorkflowAssemblyItemType = "Assembly";

            public const string ProcessItemType = "Process";

            public const string SubProcessItemType = "SubProcessEventItem";

            public const string WebWorkflowItemType = "Workflow";

            public const string ActivityItemType = "Activity";

            public const string EventItemType = "EventItem";

            public const string ObjectItemType = "Object";

            public const string PersistableObjectItemType = "PersistableObject";
            
            /// <summary>
            /// The base namespace is under "urn:SourceCode/Workflow/" while
            /// SmartWizardsItemNamespace is under "urn:SourceCode/Workflows/", so the two have no
            /// common prefix beyond "urn:SourceCode/Workflow".
            /// </summary>
            public static class SmartWizards {
                
                public const string SmartWizardsBaseItemType = "SmartWizard";
                
                public const string SmartWizardsBaseNamespace = "urn:SourceCode/Workflow/SmartWizard";
                
                public const string SmartWizardGridDictionaryEntryItemType = "SmartWizardGridDictionaryEntry";
                
                public const string SmartWizardDictionaryEntryItemType = "SmartWizardDictionaryEntry";
                
                public const string SmartWizardXmlDictionaryEntryItemType = "SmartWizardXmlDictionaryEntry";
                
                public const string SmartWizardXmlEntryItemType = "SmartWizardXmlEntry";
                
                public const string SmartWizardsItemNamespace = "urn:SourceCode/Workflows/SmartWizards";
            }

            /// <summary>
            /// The base namespace and base item type are entirely lower case while
            /// SmartWizardsNamespace is mixed case; with ordinal, case-sensitive comparison those
            /// strings never equal a mixed-case spelling.
            /// </summary>
            public static class SmartWizardsLegacy {
                
                public const string SmartWizardsBaseNamespace = "urn:sourcecode/componentmodel/smartwizards";
                
                public const string SmartWizardsBaseItemType = "smartwizard";
                
                public const string SmartWizardsXmlControlItemType = "SmartWizardXmlControl";
                
                public const string SmartWizardsNamespace = "urn:SourceCode/SmartWizards";
                
                public const string SmartWizardsItemRefItemType = "SmartWizardItemRef";
                
                public const string SmartWizardsXmlCtrlItemType = "WizXmlCtrl";
            }

            /// <summary>
            /// LinkedSmartObjectBaseTypeNamespace lies under Forms.FormsBaseNamespace, not under
            /// any workflow namespace, though it is declared in this class.
            /// </summary>
            public static class WebDesigner {
                
                public const string LinkedSmartObjectMemberName = "LinkedSmartObjects";
                
                public const string LinkedSmartObjectBaseTypeNamespace = "urn:SourceCode/SmartForms/LinkedSmartObject";
            }
        }
    }
    
    /// <summary>
    /// Values 0 to 18 equal the System.TypeCode members of the same names, so casting a TypeCode to
    /// DataType keeps the name for those codes; 2 (DBNull in TypeCode) and 17 have no member here.
    /// </summary>
    public enum DataType {
        Empty = 0,
        Object = 1,
        Boolean = 3,
        Char = 4,
        SByte = 5,
        Byte = 6,
        Int16 = 7,
        UInt16 = 8,
        Int32 = 9,
        UInt32 = 10,
        Int64 = 11,
        UInt64 = 12,
        Single = 13,
        Double = 14,
        Decimal = 15,
        DateTime = 16,
        String = 18,
        /// <summary>
        /// Binary to Time take 119 to 124, apart from the TypeCode range; the groups below fill 19
        /// to 42 and continue from 125 to 133.
        /// </summary>
        Binary = 119,
        GUID = 120,
        XML = 121,
        Url = 122,
        Date = 123,
        Time = 124,
        /// <summary>
        /// The names the workflow services give these kinds. Each has its own value, so a TypeRef
        /// built from one keeps its name; Guid and Xml sort before GUID and XML, so parsing either
        /// spelling without case gives Guid or Xml.
        /// </summary>
        Text = 19,
        Html = 20,
        Xml = 21,
        Guid = 22,
        BinaryData = 23,
        Enum = 24,
        // The names the deployment brokers give a yes/no and a string value, each with its own
        // value like those above.
        Bool = 25,
        NVarChar = 26,
        // The types the SharePoint runtime services (part 260) give their properties, each with
        // its own value so the names above stay those of their types; a value takes them as the
        // type each stands for.
        Int = 27,
        /// <summary>
        /// Int (27) and Number (28) are distinct values from Int32 (9) and Double (14), so a switch
        /// that handles Int32 does not catch Int.
        /// </summary>
        Number = 28,
        YesNo = 29,
        /// <summary>
        /// TrueFalse and LongText are aliases of 29 and 30, so ToString of those values may print
        /// either name.
        /// </summary>
        TrueFalse = YesNo,
        Memo = 30,
        LongText = Memo,
        Any = 31,
        // The names the web designer runtime service (part 136) gives a yes/no and a 64-bit value.
        Bit = Boolean,
        /// <summary>
        /// Bit and Long share 3 and 11 with Boolean and Int64, so once parsed they are
        /// indistinguishable from those members.
        /// </summary>
        Long = Int64,
        // The names the management controls (part 113) use, each with its own value.
        Rights = 32,
        // The variable types the management controls' variable editor offers, and the GUID type
        // of their SharePoint list settings, each with its own value.
        boolean = 33,
        /// <summary>
        /// These lower-case names are separate values from Boolean, DateTime, Guid, Int32, Int64,
        /// String and XML; only case-sensitive parsing keeps each spelling on its own value.
        /// </summary>
        datetime = 34,
        number = 35,
        real = 36,
        guid = 37,
        int32 = 38,
        int64 = 39,
        /// <summary>
        /// The @ prefix lets the C# keyword string serve as a member name; the member's name itself
        /// is "string".
        /// </summary>
        @string = 40,
        xml = 41,
        xGuid = 42,
        // The names the forms runtime service (part 251) gives, each with its own value.
        Money = 125,
        Integer = 126,
        VarChar = 127,
        UniqueIdentifier = 128,
        // The names the deployment service (part 174) uses, each with its own value.
        InDecisive = 129,
        InDeterminant = 130,
        Short = 131,
        File = 132,
        Image = 133,
    }

    /// <summary>
    /// Only three values exist: None (0), Success (1) and Fail (2); every other name is an alias,
    /// so Failure, Failed and Error are all 2 and Unknown is 0. A switch can hold just one label
    /// per value, and ToString may print any alias.
    /// </summary>
    public enum DeploymentResultStatus
    {
        None = 0,

        Success = 1,

        Fail = 2,

        Failure = Fail,

        Failed = Fail,

        Error = Fail,

        Succeeded = Success,

        Unknown = None,
        // The name the forms runtime service (part 251) gives a success.
        Successful = Success,
    }

    /// <summary>
    /// Values 0 to 4 in declared order; Root is 0 and the default.
    /// </summary>
    public enum FormalNamespaceType
    {
        Root = 0,

        Object = 1,

        Property = 2,

        Item = 3,

        Escape = 4
    }

    /// <summary>
    /// ComparisonResult items with counts and filtered views by severity. The indexer looks up by
    /// uint sourceId rather than by position, unlike IValidationResults' int index, and GetRelated
    /// takes an owner id. HasConflictsOf tests by ConflictType (optionally with a status) or by
    /// ValidationResultType (optionally with a resolution).
    /// </summary>
    public interface IComparisonResults : System.Runtime.Serialization.ISerializable, System.Collections.Generic.ICollection<ComparisonResult>, System.Collections.Generic.IEnumerable<ComparisonResult>, System.Collections.IEnumerable
    {
        int ErrorCount { get; }

        int MessageCount { get; }

        int WarningCount { get; }

        bool HasErrors { get; }

        bool HasMessages { get; }

        bool HasWarnings { get; }

        IEnumerable<ComparisonResult> Errors { get; }

        IEnumerable<ComparisonResult> Messages { get; }

        IEnumerable<ComparisonResult> Warnings { get; }

        bool HasConflictsOf(ConflictType type);

        bool HasConflictsOf(ConflictType type, ComparisonResultStatus status);

        /// <summary>
        /// The parameter name is spelled messsageType, so named arguments must use that spelling.
        /// </summary>
        bool HasConflictsOf(ValidationResultType messsageType);

        bool HasConflictsOf(ValidationResultType messsageType, ConflictResolution resolution);

        ComparisonResult this[uint sourceId] { get; }

        IEnumerable<ComparisonResult> GetRelated(uint sourceOwnerID);
    }

    /// <summary>
    /// One read-only setting; nothing on this interface changes it.
    /// </summary>
    public interface IDeployOptions
    {
        bool DeployAsSystem { get; }
    }

    public interface IDeploymentResultWriter
    {
        /// <summary>
        /// Takes any TextWriter, such as a StringWriter or Console.Out, and the results as a plain
        /// IEnumerable.
        /// </summary>
        void WriteResults(System.IO.TextWriter writer, System.Collections.Generic.IEnumerable<DeploymentResult> results);
    }

    /// <summary>
    /// The item-level form of file access: Create, OpenRead and OpenWrite take no arguments and
    /// return a Stream, while IFileStorageService does the same by URI and adds a truncate flag to
    /// OpenWrite.
    /// </summary>
    public interface IFileItem : SourceCode.ComponentModel.ITypedItem, SourceCode.ComponentModel.INamedItem, SourceCode.ComponentModel.IModelItem, System.Runtime.Serialization.ISerializable, System.ComponentModel.INotifyPropertyChanged, SourceCode.ComponentModel.IVisitable, System.IDisposable {
        System.IO.Stream Create();
        System.IO.Stream OpenRead();
        System.IO.Stream OpenWrite();
    }
    
    /// <summary>
    /// Files are named by string URIs; GetFileNames and GetDirectoryNames list a path's files and
    /// directories separately as sequences of strings.
    /// </summary>
    public interface IFileStorageService : System.IDisposable {
        System.IO.Stream Create(string fileUri);
        System.IO.Stream OpenRead(string fileUri);
        System.IO.Stream OpenWrite(string fileUri, bool truncate);

        System.Collections.Generic.IEnumerable<string> GetFileNames(string path);
        System.Collections.Generic.IEnumerable<string> GetDirectoryNames(string path);
    }
    
    /// <summary>
    /// The underlying type is long because members use bits up to 63; casting a value to int keeps
    /// only the low 32 bits. Many names are aliases, so a [Flags] value's ToString may show any of
    /// the names that share its bits.
    /// </summary>
    [System.FlagsAttribute()]
    public enum GetOptionFlags : long
    {
        None = 0,
        Properties = 1,
        Methods = 2,
        Definition = 8,
        NestedComplexTypes = 16,
        NestedProperties = 32,
        NestedMethods = 64,
        InstanceData = 128,
        PropertyReferences = 256,
        MethodReferences = 512,
        NestedComplexTypeDep = 1024,
        ComplexTypeReferences = 2048,
        /// <summary>
        /// 256 | 512 | 1024 | 2048 = 3840 (0xF00).
        /// </summary>
        References = PropertyReferences | MethodReferences | NestedComplexTypeDep | ComplexTypeReferences,
        /// <summary>
        /// 32 | 64 | 16 = 112.
        /// </summary>
        NestedMembers = NestedProperties | NestedMethods | NestedComplexTypes,
        /// <summary>
        /// 1 | 2 | 8 | 112 = 123; bit 4 is not included.
        /// </summary>
        Members = Properties | Methods | Definition | NestedMembers,
        /// <summary>
        /// 123 | 3840 | 128 = 4091. Bit 4, later taken by IncludeAnnotations, is outside All, and
        /// Default, declared further down as Members | References, is 3963, which is All without
        /// InstanceData (4091 − 128).
        /// </summary>
        All = Members | References | InstanceData,
        /// <summary>
        /// Requests of the workflow services, each its own bit, read by the services and the query
        /// contexts they are passed to.
        /// </summary>
        RecurseAll = 0x1000,
        InfoAll = 0x2000,
        IncludeItem = 0x4000,
        FromCache = 0x8000,
        FromCacheForSameSystem = 0x10000,
        FromCenterForSameSystem = 0x20000,
        IncludeAssembly = 0x40000,
        FullyPopulatedObject = 0x80000,
        IncludeLocalReferenceChildren = 0x100000,
        /// <summary>
        /// The item is built whole, as its service makes it.
        /// </summary>
        Build = 0x200000,
        /// <summary>
        /// Requests of the persistable object contexts: loading an item that is missing from its
        /// source, reporting the items of a form that are not found, and not throwing when an
        /// item's id, key or namespace is invalid (null or empty among them).
        /// </summary>
        LoadFromSourceIfMissing = 0x400000,
        ThrowIfFormNotFound = 0x800000,
        TypedPropertyNotFound = 0x1000000,
        MemberForTypeNotFound = 0x2000000,
        TypedFormNotFound = 0x4000000,
        DoNotThrowOnInvalidItemId = 0x8000000,
        DoNotThrowOnInvalidKey = 0x10000000,
        DoNotThrowOnInvalidNamespace = 0x20000000,
        /// <summary>
        /// These three aliases share bits with the DoNotThrowOnInvalid members, so setting either
        /// name sets the same bit.
        /// </summary>
        DoNotThrowOnNullOrEmptyItemId = DoNotThrowOnInvalidItemId,
        DoNotThrowOnNullOrEmptyKey = DoNotThrowOnInvalidKey,
        DoNotThrowOnNullOrEmptyNamespace = DoNotThrowOnInvalidNamespace,
        // The names the SharePoint runtime services (part 260) give these options.
        Metadata = Members,
        /// <summary>
        /// Metadata, MetaData and Meta all equal Members (123), so testing (flags &amp; Metadata)
        /// == Metadata needs all five member bits, not just one.
        /// </summary>
        MetaData = Metadata,
        Meta = Metadata,
        GetMembers = Members,
        Content = Members,
        Structure = Members,
        Property = Properties,
        IncludeProperties = Properties,
        PropertiesExpanded = NestedProperties,
        Operations = Methods,
        CategoryDefinition = Definition,
        Item = IncludeItem,
        /// <summary>
        /// String and StringValue are InstanceData (128), and Item is IncludeItem (0x4000); they
        /// add no bits.
        /// </summary>
        String = InstanceData,
        StringValue = InstanceData,
        PropertyRef = PropertyReferences,
        Reference = References,
        GetRefs = References,
        DefaultReferences = References,
        AllReferences = References,
        IncludeDependencies = References,
        ReferencesReverse = References,
        ReferenceMembers = References,
        /// <summary>
        /// From Reference to MemberReferences every name here is References (3840), so each
        /// requires the same four bits.
        /// </summary>
        MemberReferences = References,
        /// <summary>
        /// The item is looked up as the session's conflict resolutions resolve it.
        /// </summary>
        ResolveConflicting = 0x40000000,
        /// <summary>
        /// What a cache keeps of an item unless told otherwise: its members and references.
        /// </summary>
        Default = Members | References,
        // The web designer runtime service (part 136): a process with its ID property, with its
        // references, and with its annotations.
        SingleLife = Properties,
        Completelife = References,
        /// <summary>
        /// IncludeAnnotations uses the bit 4 that Members leaves out, so All does not contain it.
        /// </summary>
        IncludeAnnotations = 4,
        // The names the management controls (part 113) use, each with its own value.
        AllowNamespace = 0x80000000L,
        /// <summary>
        /// From here each member is a distinct bit from 32 upward, so none of them fits in an int.
        /// </summary>
        AllowSourceDocument = 0x100000000L,
        Dependencies = 0x200000000L,
        DependenciesWithRefsToWorkflow = 0x400000000L,
        HonorTruncateLimits = 0x800000000L,
        IgnoreWarnings = 0x1000000000L,
        IncludeChanges = 0x2000000000L,
        LoadProperties = 0x4000000000L,
        Recursive = 0x8000000000L,
        SectionBodyDefaults = 0x10000000000L,
        // The names the forms runtime service (part 251) gives these options, and its own requests, each its own bit.
        AddReferences = 0x20000000000L,
        BaseType = 0x40000000000L,
        Conditions = 0x80000000000L,
        Description = 0x100000000000L,
        DescriptionEx = 0x200000000000L,
        Events = 0x400000000000L,
        FindReferences = 0x800000000000L,
        Guids = 0x1000000000000L,
        Handlers = 0x2000000000000L,
        Hydrate = 0x4000000000000L,
        IncludeActions = 0x8000000000000L,
        IncludeCorrelationGuids = 0x10000000000000L,
        IncludeStateMethods = 0x20000000000000L,
        IncludeStateProperties = 0x40000000000000L,
        IncludeVariables = 0x80000000000000L,
        IsReferences = 0x100000000000000L,
        ReferenceGuid = 0x200000000000000L,
        ReferenceStringDisplayName = 0x400000000000000L,
        ReferenceStringName = 0x800000000000000L,
        ReferenceStringValue = 0x1000000000000000L,
        SetValues = 0x2000000000000000L,
        /// <summary>
        /// View is bit 62; together with FileDefinition at bit 63 below, this uses up the enum's 64
        /// bits.
        /// </summary>
        View = 0x4000000000000000L,
        // Its names for options above.
        AllOptions = All,
        IncludeMembers = Members,
        IncludeMethods = Methods,
        IncludeReferences = References,
        IncludeDefinition = Definition,
        FullyPopulated = FullyPopulatedObject,
        IncludeGuids = Guids,
        PopulateDetails = FullyPopulatedObject,
        BuildTypes = Build,
        IncludeMetadata = Metadata,
        UIMetadata = Metadata,
        Schema = Structure,
        Value = InstanceData,
        IncludeReferenceInfo = References,
        // The workflow deployment service (part 195): the process definition, the process file
        // (the last bit free), and every option.
        Process = Definition,
        /// <summary>
        /// long.MinValue is the sign bit (0x8000000000000000), so a value holding it is negative
        /// and comparisons such as flags &gt; 0 fail for it.
        /// </summary>
        FileDefinition = long.MinValue,
        /// <summary>
        /// ~0L is −1, every bit set, including FileDefinition's sign bit and the unnamed bit 2048's
        /// neighbours alike; (flags &amp; AllFlags) == flags holds for any value.
        /// </summary>
        AllFlags = ~0L,
    }

    /// <summary>
    /// The first seventeen members carry no initializer and so take 0 to 16 in declared order;
    /// inserting a member among them shifts every later one. From BPM the values are written out,
    /// starting at 17. File is 0 and the default.
    /// </summary>
    public enum ItemTypes { 
        File,
        FileReference,
        Model,
        PropertyReference,
        ItemContainer,
        MethodReference,
        ValueReference,
        ParameterReference,
        ListOfTypeReference,
        TypeReference,
        ComplexType,
        Method,
        Parameter,
        Property,
        Variable,
        VariableReference,
        ModelReference,
        // The names the web designer runtime service (part 136) gives these kinds.
        TypeRef = TypeReference,
        PropertyRef = PropertyReference,
        ValueRef = ValueReference,
        // The management controls (part 113) name the kinds their references and files return.
        MethodRef = MethodReference,
        VariableRef = VariableReference,
        /// <summary>
        /// FileItem is File (0), so ToString of that value may print either name.
        /// </summary>
        FileItem = File,
        // The names the management controls (part 113) use, each with its own value.
        BPM = 17,
        ChildRole = 18,
        Event = 19,
        ExtendedProperty = 20,
        Folder = 21,
        InputField = 22,
        MethodGroup = 23,
        ObjectMethod = 24,
        PackageDependency = 25,
        ParentModel = 26,
        ParentRole = 27,
        Pattern = 28,
        Relationship = 29,
        Root = 30,
        Rule = 31,
        Service = 32,
        State = 33,
        Type = 34,
        Unknown = 35,
        Value = 36,
        // The names the forms runtime service (part 251) gives, each with its own value.
        PersistableObject = 37,
        // The names the deployment service (part 174) uses, each with its own value.
        ServiceObjectMethod = 38,
        SODerivedType = 39,
        FormParameter = 40,
        Package = 41,
    }
    
    /// <summary>
    /// Values 0 to 12; Public is 0 and the default. Type and Static are separate values (3 and 9).
    /// </summary>
    public enum MemberScope {
        
        Public = 0,

        Internal = 1,

        Private = 2,

        /// <summary>
        /// The member belongs to the type rather than to its instances.
        /// </summary>
        Type = 3,
        Content = 4,
        Instance = 5,
        // The names the forms runtime service (part 251) gives, each with its own value.
        Child = 6,
        Local = 7,
        Model = 8,
        Static = 9,
        // The names the deployment service (part 174) uses, each with its own value.
        App = 10,
        External = 11,
        Argument = 12,
    }

    /// <summary>
    /// The first four members take 0 to 3 in order; the aliases None, Service and Data reuse 0 to
    /// 2, and Full to WithDependenciesNoRef continue from 4 to 8. IncludeDependencies is 0 and the
    /// default.
    /// </summary>
    public enum PackageItemMode
    {
        IncludeDependencies,

        IncludeDependenciesAsReference,
        
        DoNotIncludeDependencies,

        IncludeItemAsReference,

        /// <summary>
        /// The names the packaging gives the same values, read as flags: an item packaged whole,
        /// as a service, as data, or as both (the value of IncludeItemAsReference).
        /// </summary>
        None = IncludeDependencies,

        Service = IncludeDependenciesAsReference,

        Data = DoNotIncludeDependencies,
        // The names the management controls (part 113) use, each with its own value.
        Full = 4,
        Partial = 5,
        PartialReadOnly = 6,
        WithDependenciesAndRef = 7,
        WithDependenciesNoRef = 8,
    }

    /// <summary>
    /// The first member is 1, so default(PackagePlatform) is 0, a value with no name.
    /// </summary>
    public enum PackagePlatform
    {
        OnPremise = 1,
        Online = 2,
    }
    
    /// <summary>
    /// Unknown is 0, so an unset value reads Unknown.
    /// </summary>
    public enum PackageTool
    {
        Unknown = 0,
        MMC = 1,
        SharePoint = 2
    }

    /// <summary>
    /// References is 7 = PropertyRefs | MethodRefs | ItemRefs, while All is its own bit 512, not a
    /// union, so (flags &amp; All) tests only that bit. Name shares 64 with TypeName.
    /// </summary>
    [System.FlagsAttribute()]
    public enum QueryItemOptionFlags
    {
        None = 0,
        PropertyRefs = 1,
        MethodRefs = 2,
        ItemRefs = 4,
        References = 7,
        /// <summary>
        /// The items are looked up as the session's conflict resolutions resolve them.
        /// </summary>
        ResolveConflicting = 8,
        // The names and markings of the SharePoint runtime services (part 260).
        Property = PropertyRefs,
        PropertyRef = PropertyRefs,
        XmlEnvelope = 16,
        Namespace = 32,
        TypeName = 64,
        Name = TypeName,
        Kind = 128,
        Include = 256,
        // The web designer runtime service (part 136) looks a type up with no further options.
        Default = None,
        // The names the management controls (part 113) use, each with its own value.
        All = 0x200,
        IncludeMembership = 0x400,
        IncludeSubTypes = 0x800,
        IncludeTypeFriendlyNames = 0x1000,
    }

    [System.FlagsAttribute()]
    public enum RefactorTypes {
        
        /// <summary>
        /// No zero member is named; 3 means both Name and Namespace.
        /// </summary>
        Name = 1,
        
        Namespace = 2,
    }

    [System.FlagsAttribute()]
    public enum QueryValidationOptionsFlags
    {
        None = 0,
        /// <summary>
        /// All is the single bit 1, not a union of other flags.
        /// </summary>
        All = 1,
    }

    /// <summary>
    /// Information is 0 and the default; Failure is an alias of Error (2), while Exists,
    /// DoesNotExist and the later names each take their own value up to 10.
    /// </summary>
    public enum ValidationResultType
    {
        Information = 0,

        Warning = 1,

        Error = 2,

        /// <summary>
        /// The item differs from the one on the target in a way that needs a resolution.
        /// </summary>
        Conflict = 3,

        /// <summary>
        /// Comparison results: the item exists on the target, or it does not.
        /// </summary>
        Exists = 4,

        DoesNotExist = 5,
        // The names the management controls (part 113) use, each with its own value.
        Ready = 6,
        Success = 7,
        Target = 8,
        // The name the forms runtime service (part 251) gives an error.
        Failure = Error,
        // The names the deployment service (part 174) uses, each with its own value.
        Unresolved = 9,
        Unknown = 10,
    }

    /// <summary>
    /// Validate accepts either an IQueryContext or a single ITypedItem and returns an
    /// IValidationResults; the ValidationResults property gives a result set as well. IModel
    /// derives from this interface.
    /// </summary>
    public interface IValidationManager : System.IDisposable
    {
        IValidationResults Validate(SourceCode.ComponentModel.Services.IQueryContext item);

        IValidationResults Validate(ITypedItem item);

        IValidationResults ValidationResults { get; }
    }

    /// <summary>
    /// A collection of ValidationResult with counts and filtered views by severity; the indexer
    /// takes an int position, and RemoveItem exists beside ICollection's bool Remove. Save and Load
    /// use a bare Stream.
    /// </summary>
    public interface IValidationResults : System.Runtime.Serialization.ISerializable, System.Collections.Generic.ICollection<ValidationResult>, System.Collections.Generic.IEnumerable<ValidationResult>, System.Collections.IEnumerable
    {
        int ErrorCount { get; }

        int MessageCount { get; }

        int WarningCount { get; }

        bool HasErrors { get; }

        bool HasMessages { get; }

        bool HasWarnings { get; }

        IEnumerable<ValidationResult> Errors { get; }

        IEnumerable<ValidationResult> Messages { get; }

        IEnumerable<ValidationResult> Warnings { get; }

        ValidationResult this[int index] { get; }

        void Save(System.IO.Stream stream);

        void Load(System.IO.Stream stream);

        void RemoveItem(ValidationResult item);
    }

    /// <summary>
    /// Joins an IQueryContext, an IServiceProvider and a Model property; IModel is itself an
    /// IQueryContext as well.
    /// </summary>
    public interface IModelContainer : System.IServiceProvider, SourceCode.ComponentModel.Services.IQueryContext, System.IDisposable
    {
        IModel Model { get; }
    }

    /// <summary>
    /// Beyond being a typed item and a container, a model is an IServiceContainer (services can be
    /// added, removed and fetched by type), an IChangeEvents receiver, an IQueryContext, a
    /// validation manager and an IEnumerable of INamedItem.
    /// </summary>
    public interface IModel : SourceCode.ComponentModel.ITypedItem, SourceCode.ComponentModel.INamedItem, SourceCode.ComponentModel.IModelItem, System.Runtime.Serialization.ISerializable, System.ComponentModel.INotifyPropertyChanged, SourceCode.ComponentModel.IVisitable, System.IDisposable, SourceCode.ComponentModel.IModelItemContainer, SourceCode.ComponentModel.Design.IChangeEvents, SourceCode.ComponentModel.Services.IQueryContext, System.ComponentModel.Design.IServiceContainer, System.IServiceProvider, System.Collections.Generic.IEnumerable<SourceCode.ComponentModel.INamedItem>, System.Collections.IEnumerable, SourceCode.ComponentModel.IReferableItem<SourceCode.ComponentModel.ModelReference>, SourceCode.ComponentModel.IValidationManager
    {
        /// <summary>
        /// The class constraint makes T a reference type, which is what permits null and an as-cast
        /// for T inside an implementation.
        /// </summary>
        T GetModelItem<T>(uint id) where T : class, SourceCode.ComponentModel.INamedItem; 
        
        IEnumerable<T> GetModelItemsByName<T>(string name, string ns) where T : class, SourceCode.ComponentModel.ITypedItem;
        
        void Save(System.IO.Stream outputStream);

        IModelProperties ModelProperties { get; }

        /// <summary>
        /// Ids are uint here, as in IModelItem.Id and GetModelItem's id, ranging from 0 to
        /// 4294967295.
        /// </summary>
        uint NextId { get; }
    }
    
    /// <summary>
    /// A named item holding its children in an IModelItemSet; IModel derives from this, so a
    /// model's top-level items sit in Members.
    /// </summary>
    public interface IModelItemContainer : SourceCode.ComponentModel.INamedItem, SourceCode.ComponentModel.IModelItem, System.Runtime.Serialization.ISerializable, System.ComponentModel.INotifyPropertyChanged, SourceCode.ComponentModel.IVisitable, System.IDisposable {

        SourceCode.ComponentModel.Collections.IModelItemSet Members { get; }
    }

    /// <summary>
    /// Each model item has a uint Id, an ItemTypes kind, the model that owns it and a settable
    /// ParentItem of this same interface, linking the tree upward.
    /// </summary>
    public interface IModelItem : System.Runtime.Serialization.ISerializable, System.ComponentModel.INotifyPropertyChanged, SourceCode.ComponentModel.IVisitable, System.IDisposable {

        uint Id { get; }

        ItemTypes ItemType { get; }

        SourceCode.ComponentModel.IModel Model { get; }

        SourceCode.ComponentModel.IModelItem ParentItem { get; set; }
    }

    /// <summary>
    /// A string-to-string property map that enumerates as KeyValuePair entries; Union takes another
    /// map of the same interface, and Subscribe registers IModelPropertyChangeEvents receivers.
    /// </summary>
    public interface IModelProperties : System.Collections.Generic.IEnumerable<KeyValuePair<string, string>>, System.Collections.IEnumerable, System.Runtime.Serialization.ISerializable
    {
        void Subscribe(SourceCode.ComponentModel.Design.IModelPropertyChangeEvents subscriber);

        void Unsubscribe(SourceCode.ComponentModel.Design.IModelPropertyChangeEvents subscriber);

        string this[string propertyName] { get; set; }

        /// <summary>
        /// TryGetvalue reports presence through its bool and hands the value back through the out
        /// string.
        /// </summary>
        bool TryGetvalue(string propertyName, out string value);

        void Union(IModelProperties properties);
    }
    
    /// <summary>
    /// The true argument makes any use of this enum a compile error; its members are 0 to 5 and are
    /// not flags.
    /// </summary>
    [Obsolete("Use ComplexTypeFlags instead.", true)]
    public enum MemberAttributes {
        
        None = 0,
        
        Abstract = 1,
        
        Final = 2,
        
        Static = 3,
        
        Override = 4,
        
        Dynamic = 5,
    }
    
    /// <summary>
    /// Flags has the ComplexTypeFlags type that the obsolete MemberAttributes message points to.
    /// </summary>
    public interface IItemFlags
    {
        ComplexTypeFlags Flags { get; set; }
    }

    /// <summary>
    /// CreatePackage starts a new package and OpenPackage reads one from a stream; both return
    /// IServicePackage.
    /// </summary>
    public interface IPackageService : System.IDisposable
    {
        IServicePackage CreatePackage();

        IServicePackage OpenPackage(System.IO.Stream packageStream);
    }

    /// <summary>
    /// Items inside a package are addressed by Uri; GetStream takes a System.IO.FileMode, and Save
    /// writes to a stream with an X509Certificate2, while IsSigned reports whether the package is
    /// signed.
    /// </summary>
    public interface IServicePackage : IDisposable
    {
        bool IsSigned { get; }

        bool Remove(Uri itemUri);
        
        bool Contains(Uri itemUri);

        Stream GetStream(Uri itemUri, FileMode mode);
        void Save(Stream packageStream, X509Certificate2 certificate);
    }

    /// <summary>
    /// ExpireAll covers every entry, ExpireItem a single typed item.
    /// </summary>
    public interface ISupportCacheExpiry {
        void ExpireAll();
        
        void ExpireItem(ITypedItem item);
    }

    /// <summary>
    /// Value is a RefBase and ReturnType a TypeRef, both settable, alongside the modifiers.
    /// </summary>
    public interface IValueContainer
    {
        RefBase Value { get; set; }

        AssignableModifiers ModifierAttributes { get; set; }

        TypeRef ReturnType { get; set; }
    }

    /// <summary>
    /// Accept takes the visitor, and IVisitor.Visit receives items typed only as IVisitable;
    /// together they form the two halves of the visitor pattern.
    /// </summary>
    public interface IVisitable {

        void Accept(SourceCode.ComponentModel.IVisitor visitor);
    }

    public interface IVisitor {

        void Visit(SourceCode.ComponentModel.IVisitable item);
    }

    namespace Services {
        
        /// <summary>
        /// Like the comparison, packaging and reference-info hooks below, Validate returns void and
        /// so answers through its context: here the context's Results collection.
        /// </summary>
        public interface ISupportValidation {
            void Validate(SourceCode.ComponentModel.Services.IValidationContext context);
        }

        public interface ISupportComparison {
            void Compare(SourceCode.ComponentModel.Services.IComparisonContext context);
        }
        
        public interface ISupportPackaging {
            void Package(SourceCode.ComponentModel.Services.IPackageContext context);
        }
        
        public interface ISupportReferenceInfo {

            void GetReferenceInfo(SourceCode.ComponentModel.Services.IReferenceInfoContext context);
        }
        
        /// <summary>
        /// None is 0; UsingCurrentItem and SearchAll are the single bits 1 and 2, so 3 means both.
        /// </summary>
        [System.FlagsAttribute()]
        public enum SearchOptions {
            
            None = 0,
            
            UsingCurrentItem = 1,

            /// <summary>
            /// The service is asked in every search for the items a definition uses directly.
            /// </summary>
            SearchAll = 2,
        }
        
        public interface ISupportSearchOptions {

            SourceCode.ComponentModel.Services.SearchOptions SearchOptions { get; }
        }
        
        public interface ISupportDeployment {
            void Deploy(SourceCode.ComponentModel.Services.IDeploymentContext context);
        }
        
        /// <summary>
        /// Unlike the context-based hooks, versioning and definition lookups take a MemberRefBase
        /// and return their answer directly.
        /// </summary>
        public interface ISupportVersioning {
            ItemVersions GetItemVersions(MemberRefBase memberRef);
        }
        
        public interface ISupportDefinition {
            System.IO.Stream GetItemDefinition(MemberRefBase memberRef);
        }
        
        /// <summary>
        /// Adds a Results collection to the model context.
        /// </summary>
        public interface IValidationContext : SourceCode.ComponentModel.Services.IModelContext, SourceCode.ComponentModel.Services.IContext {
            SourceCode.ComponentModel.IValidationResults Results { get; }
        }
        
        /// <summary>
        /// Adds the model and the item being handled to the base context's QueryContext.
        /// </summary>
        public interface IModelContext : SourceCode.ComponentModel.Services.IContext {
            SourceCode.ComponentModel.IModel Model { get; }

            SourceCode.ComponentModel.ITypedItem Item { get; }
        }

        /// <summary>
        /// The root of every context here: each one carries an IQueryContext for further lookups.
        /// </summary>
        public interface IContext {
            SourceCode.ComponentModel.Services.IQueryContext QueryContext { get; }
        }

        public interface IComparisonContext : SourceCode.ComponentModel.Services.IModelContext, SourceCode.ComponentModel.Services.IContext {

            ComparisonResult Result { get; set; }
        }

        /// <summary>
        /// Result is settable while ComparisonResults is read-only, so a deployment step receives
        /// the comparison outcome and reports its own result.
        /// </summary>
        public interface IDeploymentContext : SourceCode.ComponentModel.Services.IModelContext, SourceCode.ComponentModel.Services.IContext {

            DeploymentResult Result { get; set; }

            IComparisonResults ComparisonResults { get; }
        }

        /// <summary>
        /// Pre and post steps both take the whole DeploymentPlan.
        /// </summary>
        public interface IDeploymentCollator
        {
            void PreDeploy(DeploymentPlan plan);

            void PostDeploy(DeploymentPlan plan);
        }

        /// <summary>
        /// Derives only from IContext, not IModelContext, so it has no Model or Item; it has
        /// options, package options and ModelProperties instead, and a settable ComplexType Result.
        /// </summary>
        public interface IPackageContext : SourceCode.ComponentModel.Services.IContext {

            ComplexType Result { get; set; }

            GetItemOptions Options { get; }

            PackageItemOptions PackageOptions { get; }

            IModelProperties ModelProperties { get; }
        }

        
        /// <summary>
        /// Two lookups: GetItem with GetItemOptions and FindItems with QueryItemOptions; IModel and
        /// IModelContainer implement it, and every context exposes one through QueryContext.
        /// </summary>
        public interface IQueryContext {
            
            GetItemResult GetItem(GetItemOptions options);
            
            FindItemsResult FindItems(QueryItemOptions options);
        }
        
        /// <summary>
        /// Extends IValidationContext, so it has Results as well as its own Options.
        /// </summary>
        public interface IReferenceInfoContext : SourceCode.ComponentModel.Services.IValidationContext, SourceCode.ComponentModel.Services.IModelContext, SourceCode.ComponentModel.Services.IContext {
            
            QueryValidationOptions Options { get; }
        }
    }
}
namespace SourceCode.ComponentModel.Zip {
    using System.Collections.Generic;
    using System;
    using System.IO;
    using System.ComponentModel;
    using System.Security.Cryptography;
    using System.Security.Permissions;
    using System.Diagnostics;

    /// <summary>
    /// Every type in these two Zip namespaces is internal, so only this assembly can use them.
    /// LogicalConjunction takes 0 to 3 in order, with NONE as the default. ComparisonOperator keeps
    /// each symbol, such as "&gt;=", in a DescriptionAttribute, so getting the symbol takes
    /// reflection over the enum's fields, not ToString.
    /// </summary>
    internal enum LogicalConjunction
    {
        /// <summary>The value "NONE".</summary>
        NONE,
        /// <summary>The value "AND".</summary>
        AND,
        /// <summary>The value "OR".</summary>
        OR,
        /// <summary>The value "XOR".</summary>
        XOR
    }

    /// <summary>
    /// These values select various comparison operators.
    /// </summary>
    internal enum ComparisonOperator
    {
        /// <summary>The operator is greater than.</summary>
        [Description(">")]
        GreaterThan,

        /// <summary>The operator is greater than  or equal to.</summary>
        [Description(">=")]
        GreaterThanOrEqualTo,

        /// <summary>The operator is less than.</summary>
        [Description("<")]
        LesserThan,

        /// <summary>The operator is less than or equal.</summary>
        [Description("<=")]
        LesserThanOrEqualTo,

        /// <summary>The operator is equal to.</summary>
        [Description("=")]
        EqualTo,

        /// <summary>The operator is not equal.</summary>
        [Description("!=")]
        NotEqualTo
    };

    /// <summary>
    /// Values 0, 1 and 2 in declared order; atime is the default.
    /// </summary>
    internal enum WhichTime
    {
        atime = 0,
        mtime = 1,
        ctime = 2,
    }

}
namespace SourceCode.ComponentModel.Zip.Zip {
    using System.ComponentModel;
    using System.Collections.Generic;
    using System;
    using System.IO;

    /// <summary>
    /// An enumeration of the operations to apply to the zip archive.
    /// </summary>
    internal enum AddOrUpdateAction
    {
        /// <summary>
        /// Declared out of order: AddOnly is 0, so default(AddOrUpdateAction) is AddOnly, not
        /// AddOrUpdate.
        /// </summary>
        AddOrUpdate = 1,

        AddOnly = 0,
    }

    /// <summary>
    /// Delegate invoked when the stream for the named entry has been closed.
    /// </summary>
    /// <param name="entryName">The name of the ZipEntry.</param>
    /// <param name="stream">The Stream that has been closed.</param>
    internal delegate void CloseDelegate(string entryName, System.IO.Stream stream);

    /// <summary>
    /// The compression method used on a particular entry in the ZipFile.
    /// </summary>
    internal enum CompressionMethod
    {
        /// <summary>
        /// No compression at all.
        /// </summary>
        None = 0,

        /// <summary>
        /// The Deflate compression method.
        /// </summary>
        Deflate = 8,
    }

    /// <summary>
    /// Encrypt is 0 and the default; Decrypt is 1.
    /// </summary>
    internal enum CryptoMode
    {
        Encrypt,
        Decrypt
    }

    /// <summary>
    /// The algorithm used to encrypt a particular entry.
    /// </summary>
    internal enum EncryptionAlgorithm
    {
        /// <summary>
        /// No encryption at all.
        /// </summary>
        None = 0,

        /// <summary>
        /// Traditional or Classic pkzip encryption.
        /// </summary>
        PkzipWeak = 1,

        /// <summary>
        /// Values 2 and 3 have no name, so a cast from either gives an unnamed value;
        /// Enum.IsDefined tells such values from 0, 1 and 4.
        /// </summary>
        Unsupported = 4,
    }

    /// <summary>
    /// The action to take when extracting a file that already exists.
    /// </summary>
    internal enum ExtractExistingFileAction
    {
        /// <summary>
        /// Throw an exception if extraction would overwrite an existing file.
        /// </summary>
        Throw,

        /// <summary>
        /// Overwrite an existing file if extraction would overwrite it.
        /// </summary>
        OverwriteSilently,

        /// <summary>
        /// Do nothing if extraction would overwrite an existing file. 
        /// </summary>
        DoNotOverwrite,

        /// <summary>
        /// Invoke the extract progress event if extraction would overwrite an existing file.
        /// </summary>
        InvokeExtractProgressEvent,
    }

    /// <summary>
    /// Delegate in which the application opens the stream for the named entry.
    /// </summary>
    /// <param name="entryName">The name of the ZipEntry.</param>
    /// <returns>The Stream out of which entry data can be read.</returns>
    internal delegate System.IO.Stream OpenDelegate(string entryName);

    /// <summary>
    /// Indicates the type of SFX (self-extracting zip) to produce. 
    /// </summary>
    internal enum SelfExtractorFlavor
    {
        ConsoleApplication = 0,

        WinFormsApplication = 1,
    }

    /// <summary>
    /// Takes both the local file name and the name inside the archive, so the level returned can
    /// depend on either; like the OpenDelegate, CloseDelegate and WriteDelegate types here, entries
    /// are named by plain strings.
    /// </summary>
    internal delegate SourceCode.ComponentModel.Zip.Zlib.CompressionLevel SetCompressionCallback(string localFileName, string fileNameInArchive);

    /// <summary>
    /// Delegate in which the application writes the content for the named entry.  
    /// </summary>
    /// <param name="entryName">The name of the ZipEntry.</param>
    /// <param name="stream">The stream to which the entry data should be written.</param>
    internal delegate void WriteDelegate(string entryName, Stream stream);

    /// <summary>
    ///   Options for using ZIP64 extensions when saving zip archives.
    /// </summary>
    internal enum Zip64Option
    {
        Never = 0,

        AsNecessary = 1,

        /// <summary>
        /// With no initializer, Always takes the value after AsNecessary, which is 2.
        /// </summary>
        Always,

        /// <summary>
        /// Default is Never (0), so default(Zip64Option) and Default are the same value, and
        /// ToString of 0 may print either name.
        /// </summary>
        Default = Never
    }
}
