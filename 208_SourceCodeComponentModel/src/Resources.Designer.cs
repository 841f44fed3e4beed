namespace SourceCode.ComponentModel {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SourceCode.ComponentModel.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to An identical item was found on the server.
        /// </summary>
        internal static string ComparisonIdenticalItemFound {
            get {
                return ResourceManager.GetString("ComparisonIdenticalItemFound", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Could not determine the product platform for version {0}.
        /// </summary>
        internal static string CouldNotDeterminPlatformForVersion {
            get {
                return ResourceManager.GetString("CouldNotDeterminPlatformForVersion", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Binary
        /// </summary>
        internal static string DataTypeBinary {
            get {
                return ResourceManager.GetString("DataTypeBinary", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Boolean
        /// </summary>
        internal static string DataTypeBoolean {
            get {
                return ResourceManager.GetString("DataTypeBoolean", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Byte
        /// </summary>
        internal static string DataTypeByte {
            get {
                return ResourceManager.GetString("DataTypeByte", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Char
        /// </summary>
        internal static string DataTypeChar {
            get {
                return ResourceManager.GetString("DataTypeChar", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Date
        /// </summary>
        internal static string DataTypeDate {
            get {
                return ResourceManager.GetString("DataTypeDate", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Date Time
        /// </summary>
        internal static string DataTypeDateTime {
            get {
                return ResourceManager.GetString("DataTypeDateTime", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Decimal
        /// </summary>
        internal static string DataTypeDecimal {
            get {
                return ResourceManager.GetString("DataTypeDecimal", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Double
        /// </summary>
        internal static string DataTypeDouble {
            get {
                return ResourceManager.GetString("DataTypeDouble", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to GUID
        /// </summary>
        internal static string DataTypeGuid {
            get {
                return ResourceManager.GetString("DataTypeGuid", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Int16
        /// </summary>
        internal static string DataTypeInt16 {
            get {
                return ResourceManager.GetString("DataTypeInt16", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Int32
        /// </summary>
        internal static string DataTypeInt32 {
            get {
                return ResourceManager.GetString("DataTypeInt32", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Int64
        /// </summary>
        internal static string DataTypeInt64 {
            get {
                return ResourceManager.GetString("DataTypeInt64", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Object
        /// </summary>
        internal static string DataTypeObject {
            get {
                return ResourceManager.GetString("DataTypeObject", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to SByte
        /// </summary>
        internal static string DataTypeSByte {
            get {
                return ResourceManager.GetString("DataTypeSByte", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Single
        /// </summary>
        internal static string DataTypeSingle {
            get {
                return ResourceManager.GetString("DataTypeSingle", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to String
        /// </summary>
        internal static string DataTypeString {
            get {
                return ResourceManager.GetString("DataTypeString", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Time
        /// </summary>
        internal static string DataTypeTime {
            get {
                return ResourceManager.GetString("DataTypeTime", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to UInt16
        /// </summary>
        internal static string DataTypeUint16 {
            get {
                return ResourceManager.GetString("DataTypeUint16", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to UInt32
        /// </summary>
        internal static string DataTypeUint32 {
            get {
                return ResourceManager.GetString("DataTypeUint32", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to UInt64
        /// </summary>
        internal static string DataTypeUint64 {
            get {
                return ResourceManager.GetString("DataTypeUint64", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to URL
        /// </summary>
        internal static string DataTypeUrl {
            get {
                return ResourceManager.GetString("DataTypeUrl", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to XML
        /// </summary>
        internal static string DataTypeXml {
            get {
                return ResourceManager.GetString("DataTypeXml", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The change to '{1}' ({2}) in model '{0}' could not be applied: {3}
        /// </summary>
        internal static string ErrorChangeCouldNotBeApplied {
            get {
                return ResourceManager.GetString("ErrorChangeCouldNotBeApplied", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The changeset has already been committed.
        /// </summary>
        internal static string ErrorChangesetAllreadyCompleted {
            get {
                return ResourceManager.GetString("ErrorChangesetAllreadyCompleted", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The changeset '{0}' cannot be activated while the changeset '{1}' is active on this thread.
        /// </summary>
        internal static string ErrorChangesetCannotBeActivated {
            get {
                return ResourceManager.GetString("ErrorChangesetCannotBeActivated", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The changeset '{0}' is not the active changeset of this thread.
        /// </summary>
        internal static string ErrorChangesetCannotBeDeactivated {
            get {
                return ResourceManager.GetString("ErrorChangesetCannotBeDeactivated", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to A {0} named '{1}' already exists in '{2}'.
        /// </summary>
        internal static string ErrorDuplicatedMemberFound {
            get {
                return ResourceManager.GetString("ErrorDuplicatedMemberFound", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The item '{0}' is not part of a model.
        /// </summary>
        internal static string ErrorItemNotPartOfModel {
            get {
                return ResourceManager.GetString("ErrorItemNotPartOfModel", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The item '{0}' ({1}) was not found in model '{2}'.
        /// </summary>
        internal static string ErrorMissingModelItem {
            get {
                return ResourceManager.GetString("ErrorMissingModelItem", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The options must name an item.
        /// </summary>
        internal static string ErrorOptionItemCannotBeNull {
            get {
                return ResourceManager.GetString("ErrorOptionItemCannotBeNull", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The package is not open.
        /// </summary>
        internal static string ErrorPackageNotOpen {
            get {
                return ResourceManager.GetString("ErrorPackageNotOpen", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The model has no package service.
        /// </summary>
        internal static string ErrorPackageServiceNotFound {
            get {
                return ResourceManager.GetString("ErrorPackageServiceNotFound", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The item '{0}' cannot be added to '{1}' because it already belongs to '{2}'.
        /// </summary>
        internal static string ErrorParentAlreadySet {
            get {
                return ResourceManager.GetString("ErrorParentAlreadySet", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to A property must have a return type.
        /// </summary>
        internal static string ErrorPropertyReturnTypeCannotBeNull {
            get {
                return ResourceManager.GetString("ErrorPropertyReturnTypeCannotBeNull", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to A query context cannot search itself.
        /// </summary>
        internal static string ErrorQueryContextCannotBeTheSameInstance {
            get {
                return ResourceManager.GetString("ErrorQueryContextCannotBeTheSameInstance", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to An item of type {0} cannot be bound to an item of type {1}.
        /// </summary>
        internal static string ErrorRebindItemTypesDoNotMatch {
            get {
                return ResourceManager.GetString("ErrorRebindItemTypesDoNotMatch", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The row count must be -1 or greater.
        /// </summary>
        internal static string ErrorRowCountNumberShouldBeGreaterThanMinusOne {
            get {
                return ResourceManager.GetString("ErrorRowCountNumberShouldBeGreaterThanMinusOne", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The target item cannot be null.
        /// </summary>
        internal static string ErrorTargetItemCannotBeNull {
            get {
                return ResourceManager.GetString("ErrorTargetItemCannotBeNull", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The version is lower than the current version.
        /// </summary>
        internal static string ErrorToVersionSmallerThanCurrentVersion {
            get {
                return ResourceManager.GetString("ErrorToVersionSmallerThanCurrentVersion", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The type is not a simple type.
        /// </summary>
        internal static string ErrorTypeNotSimpleType {
            get {
                return ResourceManager.GetString("ErrorTypeNotSimpleType", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to A value of type {1} cannot be used as {0}.
        /// </summary>
        internal static string ErrorValueCannotBeCasted {
            get {
                return ResourceManager.GetString("ErrorValueCannotBeCasted", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The version is higher than the current version.
        /// </summary>
        internal static string ErrorVersionGreaterThanCurrentVersion {
            get {
                return ResourceManager.GetString("ErrorVersionGreaterThanCurrentVersion", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Items of type {0} cannot be visited.
        /// </summary>
        internal static string ErrorVisitableItemNotSupported {
            get {
                return ResourceManager.GetString("ErrorVisitableItemNotSupported", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The model was saved in a format version that is not supported.
        /// </summary>
        internal static string ExpectedVersionMismatch {
            get {
                return ResourceManager.GetString("ExpectedVersionMismatch", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to A host server connection service needs a connection.
        /// </summary>
        internal static string HostServerConnectionServiceInstantiatedWithNullBaseAPIConnection {
            get {
                return ResourceManager.GetString("HostServerConnectionServiceInstantiatedWithNullBaseAPIConnection", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The value is already set; only a new value can replace it.
        /// </summary>
        internal static string InvalidValueSet {
            get {
                return ResourceManager.GetString("InvalidValueSet", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to An item with the same name but a different definition exists on the server.
        /// </summary>
        internal static string MessageConflict {
            get {
                return ResourceManager.GetString("MessageConflict", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to A referenced item is missing.
        /// </summary>
        internal static string MessageMissingReference {
            get {
                return ResourceManager.GetString("MessageMissingReference", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The item exists on the server.
        /// </summary>
        internal static string MessageObjectFound {
            get {
                return ResourceManager.GetString("MessageObjectFound", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Ready.
        /// </summary>
        internal static string MessageReady {
            get {
                return ResourceManager.GetString("MessageReady", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The item on the server will be used.
        /// </summary>
        internal static string MessageResolvedUseExiting {
            get {
                return ResourceManager.GetString("MessageResolvedUseExiting", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to settings
        /// </summary>
        internal static string ModelSettingsElementName {
            get {
                return ResourceManager.GetString("ModelSettingsElementName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The method '{0}' is of type {1} on the server but '{2}' is of type {3} in the package.
        /// </summary>
        internal static string SODDifferentMethType {
            get {
                return ResourceManager.GetString("SODDifferentMethType", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The property '{0}' is of type {1} on the server but '{2}' is of type {3} in the package.
        /// </summary>
        internal static string SODDifferentPropType {
            get {
                return ResourceManager.GetString("SODDifferentPropType", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The object '{0}' is of type {1} on the server but '{2}' is of type {3} in the package.
        /// </summary>
        internal static string SODDifferentType {
            get {
                return ResourceManager.GetString("SODDifferentType", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The method '{0}' exists on the server but not in the package.
        /// </summary>
        internal static string SODMethMissSource {
            get {
                return ResourceManager.GetString("SODMethMissSource", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The method '{0}' exists in the package but not on the server.
        /// </summary>
        internal static string SODMethMissTarget {
            get {
                return ResourceManager.GetString("SODMethMissTarget", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The type of difference is not supported.
        /// </summary>
        internal static string SODNotSupported {
            get {
                return ResourceManager.GetString("SODNotSupported", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The property '{0}' exists on the server but not in the package.
        /// </summary>
        internal static string SODPropMissPackage {
            get {
                return ResourceManager.GetString("SODPropMissPackage", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The property '{0}' exists in the package but not on the server.
        /// </summary>
        internal static string SODPropMissTarget {
            get {
                return ResourceManager.GetString("SODPropMissTarget", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to settings.xml
        /// </summary>
        internal static string SettingsFileName {
            get {
                return ResourceManager.GetString("SettingsFileName", resourceCulture);
            }
        }
    }
}
