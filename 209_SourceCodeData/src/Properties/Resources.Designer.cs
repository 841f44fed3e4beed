namespace SourceCode.Data.Properties {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static System.Resources.ResourceManager resourceMan;
        
        private static System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    System.Resources.ResourceManager temp = new System.Resources.ResourceManager("SourceCode.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cancel.
        /// </summary>
        internal static string ADP_BTN_Cancel {
            get {
                return ResourceManager.GetString("ADP_BTN_Cancel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to OK.
        /// </summary>
        internal static string ADP_BTN_OK {
            get {
                return ResourceManager.GetString("ADP_BTN_OK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Refresh.
        /// </summary>
        internal static string ADP_BTN_Refresh {
            get {
                return ResourceManager.GetString("ADP_BTN_Refresh", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Search....
        /// </summary>
        internal static string ADP_BTN_Search {
            get {
                return ResourceManager.GetString("ADP_BTN_Search", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Alias &apos;{0}&apos; is ambiguous..
        /// </summary>
        internal static string ADP_E_AmbiguousAlias {
            get {
                return ResourceManager.GetString("ADP_E_AmbiguousAlias", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to SmartObject &apos;{0}&apos; is ambiguous..
        /// </summary>
        internal static string ADP_E_AmbiguousSmartObject {
            get {
                return ResourceManager.GetString("ADP_E_AmbiguousSmartObject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Parameter &apos;{0}&apos; is not a valid argument type..
        /// </summary>
        internal static string ADP_E_ArgumentType {
            get {
                return ResourceManager.GetString("ADP_E_ArgumentType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Conversion failed when converting the {1} value &apos;{0}&apos; to data type {2}..
        /// </summary>
        internal static string ADP_E_ConvertError {
            get {
                return ResourceManager.GetString("ADP_E_ConvertError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Parameter &apos;{0}&apos; already declared..
        /// </summary>
        internal static string ADP_E_Declarations {
            get {
                return ResourceManager.GetString("ADP_E_Declarations", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Query condition &apos;{0}&apos; is not valid..
        /// </summary>
        internal static string ADP_E_InvalidCondition {
            get {
                return ResourceManager.GetString("ADP_E_InvalidCondition", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Keyword &apos;{0}&apos; is invalid..
        /// </summary>
        internal static string ADP_E_InvalidKeyword {
            get {
                return ResourceManager.GetString("ADP_E_InvalidKeyword", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to SmartObject &apos;{0}&apos; is invalid..
        /// </summary>
        internal static string ADP_E_InvalidSmartObject {
            get {
                return ResourceManager.GetString("ADP_E_InvalidSmartObject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Parameter &apos;{0}&apos; has an invalid value..
        /// </summary>
        internal static string ADP_E_InvalidValue {
            get {
                return ResourceManager.GetString("ADP_E_InvalidValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Join is invalid..
        /// </summary>
        internal static string ADP_E_JoinCondition {
            get {
                return ResourceManager.GetString("ADP_E_JoinCondition", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Join is defined more than once..
        /// </summary>
        internal static string ADP_E_JoinDuplication {
            get {
                return ResourceManager.GetString("ADP_E_JoinDuplication", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Join is invalid..
        /// </summary>
        internal static string ADP_E_JoinSyntax {
            get {
                return ResourceManager.GetString("ADP_E_JoinSyntax", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The method is not defined correctly..
        /// </summary>
        internal static string ADP_E_MethodInvalid {
            get {
                return ResourceManager.GetString("ADP_E_MethodInvalid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Method name cannot be null or empty..
        /// </summary>
        internal static string ADP_E_MethodNull {
            get {
                return ResourceManager.GetString("ADP_E_MethodNull", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to resolve method type..
        /// </summary>
        internal static string ADP_E_MethodResolve {
            get {
                return ResourceManager.GetString("ADP_E_MethodResolve", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Method &apos;{0}&apos; is not a valid type..
        /// </summary>
        internal static string ADP_E_MethodType {
            get {
                return ResourceManager.GetString("ADP_E_MethodType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Method &apos;{0}&apos; returned no results..
        /// </summary>
        internal static string ADP_E_NoResults {
            get {
                return ResourceManager.GetString("ADP_E_NoResults", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to SOCommand is not connected..
        /// </summary>
        internal static string ADP_E_NotConnected {
            get {
                return ResourceManager.GetString("ADP_E_NotConnected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Parameter {1} &apos;{0}&apos; is not a valid scalar type..
        /// </summary>
        internal static string ADP_E_NotScalarType {
            get {
                return ResourceManager.GetString("ADP_E_NotScalarType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Parameter &apos;{0}&apos; has an invalid type..
        /// </summary>
        internal static string ADP_E_ParamType {
            get {
                return ResourceManager.GetString("ADP_E_ParamType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Parameter &apos;{0}&apos; is undefined..
        /// </summary>
        internal static string ADP_E_ParamUnknown {
            get {
                return ResourceManager.GetString("ADP_E_ParamUnknown", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Parameter &apos;{0}&apos; does not have a valid value..
        /// </summary>
        internal static string ADP_E_ParamValue {
            get {
                return ResourceManager.GetString("ADP_E_ParamValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Property &apos;{0}&apos; required as query and action parameters..
        /// </summary>
        internal static string ADP_E_PropertyRequired {
            get {
                return ResourceManager.GetString("ADP_E_PropertyRequired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to resolve property type..
        /// </summary>
        internal static string ADP_E_PropertyResolve {
            get {
                return ResourceManager.GetString("ADP_E_PropertyResolve", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to SmartObject &apos;{0}&apos; is not a valid type..
        /// </summary>
        internal static string ADP_E_SmartObject {
            get {
                return ResourceManager.GetString("ADP_E_SmartObject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Parameter &apos;{0}&apos; is not a valid: {1} type..
        /// </summary>
        internal static string ADP_E_SmartParameter {
            get {
                return ResourceManager.GetString("ADP_E_SmartParameter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Syntax error &apos;{0}&apos; at &apos;{1}&apos;..
        /// </summary>
        internal static string ADP_E_SyntaxAtPosition {
            get {
                return ResourceManager.GetString("ADP_E_SyntaxAtPosition", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Syntax is invalid..
        /// </summary>
        internal static string ADP_E_SyntaxInvalid {
            get {
                return ResourceManager.GetString("ADP_E_SyntaxInvalid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Undefined or invalid binding{0}..
        /// </summary>
        internal static string ADP_E_TypeConversion {
            get {
                return ResourceManager.GetString("ADP_E_TypeConversion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to SmartParameter &apos;{0}&apos; is undefined..
        /// </summary>
        internal static string ADP_E_UndeclaredIdentifier {
            get {
                return ResourceManager.GetString("ADP_E_UndeclaredIdentifier", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to SmartMethod &apos;{0}&apos; is undefined..
        /// </summary>
        internal static string ADP_E_UndeclaredSmartMethod {
            get {
                return ResourceManager.GetString("ADP_E_UndeclaredSmartMethod", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to SmartObject &apos;{0}&apos; is undefined..
        /// </summary>
        internal static string ADP_E_UndeclaredSmartObject {
            get {
                return ResourceManager.GetString("ADP_E_UndeclaredSmartObject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to All SmartObjects.
        /// </summary>
        internal static string ADP_LBL_AllSmartObjects {
            get {
                return ResourceManager.GetString("ADP_LBL_AllSmartObjects", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Auto Alias.
        /// </summary>
        internal static string ADP_LBL_AutoAlias {
            get {
                return ResourceManager.GetString("ADP_LBL_AutoAlias", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Automatically alias imported SmartObjects and Methods using the SmartObject Name. The delimiter used to combine the SmartObject and Method should be a period. For example, &quot;Customer.List &quot;. Manually Aliased SmartObjects will override auto aliases..
        /// </summary>
        internal static string ADP_LBL_AutoAliasDescription {
            get {
                return ResourceManager.GetString("ADP_LBL_AutoAliasDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to SmartObject Behavior.
        /// </summary>
        internal static string ADP_LBL_Behaviour {
            get {
                return ResourceManager.GetString("ADP_LBL_Behaviour", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Connection.
        /// </summary>
        internal static string ADP_LBL_Connection {
            get {
                return ResourceManager.GetString("ADP_LBL_Connection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The password used to communicate with the SmartObject server..
        /// </summary>
        internal static string ADP_LBL_DescriptionPassword {
            get {
                return ResourceManager.GetString("ADP_LBL_DescriptionPassword", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The port number on the SmartObject Server..
        /// </summary>
        internal static string ADP_LBL_DescriptionPort {
            get {
                return ResourceManager.GetString("ADP_LBL_DescriptionPort", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Binds this database connection to the specified security label..
        /// </summary>
        internal static string ADP_LBL_DescriptionSecurityLabelName {
            get {
                return ResourceManager.GetString("ADP_LBL_DescriptionSecurityLabelName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to SmartObject Server.
        /// </summary>
        internal static string ADP_LBL_DescriptionServer {
            get {
                return ResourceManager.GetString("ADP_LBL_DescriptionServer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select SmartObjects...
        /// </summary>
        internal static string ADP_LBL_DescriptionSmartObjects {
            get {
                return ResourceManager.GetString("ADP_LBL_DescriptionSmartObjects", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The user ID used to communicate with the SmartObject server..
        /// </summary>
        internal static string ADP_LBL_DescriptionUserID {
            get {
                return ResourceManager.GetString("ADP_LBL_DescriptionUserID", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Direct Execution.
        /// </summary>
        internal static string ADP_LBL_DirectExecution {
            get {
                return ResourceManager.GetString("ADP_LBL_DirectExecution", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Queries and Actions defined by a stored procedure will be executed on the server instead of [SourceCode.Data.Client]..
        /// </summary>
        internal static string ADP_LBL_DirectExecutionDescription {
            get {
                return ResourceManager.GetString("ADP_LBL_DirectExecutionDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error.
        /// </summary>
        internal static string ADP_LBL_Error {
            get {
                return ResourceManager.GetString("ADP_LBL_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Localized Name.
        /// </summary>
        internal static string ADP_LBL_LocalizedName {
            get {
                return ResourceManager.GetString("ADP_LBL_LocalizedName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Password.
        /// </summary>
        internal static string ADP_LBL_Password {
            get {
                return ResourceManager.GetString("ADP_LBL_Password", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Port.
        /// </summary>
        internal static string ADP_LBL_Port {
            get {
                return ResourceManager.GetString("ADP_LBL_Port", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Search for:.
        /// </summary>
        internal static string ADP_LBL_SearchFor {
            get {
                return ResourceManager.GetString("ADP_LBL_SearchFor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Security.
        /// </summary>
        internal static string ADP_LBL_Security {
            get {
                return ResourceManager.GetString("ADP_LBL_Security", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Security Label Name.
        /// </summary>
        internal static string ADP_LBL_SecurityLabelName {
            get {
                return ResourceManager.GetString("ADP_LBL_SecurityLabelName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select All.
        /// </summary>
        internal static string ADP_LBL_SelectAll {
            get {
                return ResourceManager.GetString("ADP_LBL_SelectAll", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to SmartObjects (ordered by name):.
        /// </summary>
        internal static string ADP_LBL_SelectedSmartObjects {
            get {
                return ResourceManager.GetString("ADP_LBL_SelectedSmartObjects", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select SmartObjects.
        /// </summary>
        internal static string ADP_LBL_SelectSmartObjects {
            get {
                return ResourceManager.GetString("ADP_LBL_SelectSmartObjects", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Server.
        /// </summary>
        internal static string ADP_LBL_Server {
            get {
                return ResourceManager.GetString("ADP_LBL_Server", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to SmartObjects.
        /// </summary>
        internal static string ADP_LBL_SmartObjects {
            get {
                return ResourceManager.GetString("ADP_LBL_SmartObjects", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Categories.
        /// </summary>
        internal static string ADP_LBL_SOCategories {
            get {
                return ResourceManager.GetString("ADP_LBL_SOCategories", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Loading...
        /// </summary>
        internal static string ADP_LBL_SOLoading {
            get {
                return ResourceManager.GetString("ADP_LBL_SOLoading", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to User ID.
        /// </summary>
        internal static string ADP_LBL_UserID {
            get {
                return ResourceManager.GetString("ADP_LBL_UserID", resourceCulture);
            }
        }
    }
}
